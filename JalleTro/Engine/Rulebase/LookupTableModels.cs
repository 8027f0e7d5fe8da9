using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// A table that rules look values up in; row values stand in the order of the headers.
    /// </summary>
    public class LookupTableModel
    {
        public string Name { get; set; }
        public IList<LookupTableHeaderModel> Headers { get; set; }
        public IList<LookupTableRowModel> Rows { get; set; }
    }

    public class LookupTableHeaderModel
    {
        /// <summary>
        /// How the values of a column are compared.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ValueType
        {
            [EnumMember(Value = "NUMERIC")]
            Numeric,
            [EnumMember(Value = "CURRENCY")]
            Currency,
            [EnumMember(Value = "DECIMAL")]
            Decimal,
            [EnumMember(Value = "BOOLEAN")]
            Boolean,
            [EnumMember(Value = "DATE")]
            Date,
            [EnumMember(Value = "STRING")]
            String
        }

        public string Name { get; set; }

        public ValueType type { get; set; }
    }

    public class LookupTableRowModel
    {
        public IList<object> Values { get; set; }
    }
}
