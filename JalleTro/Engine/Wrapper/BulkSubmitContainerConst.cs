/*
 * Holds string key names for a bulk submit container, one for each kind of value plus one marking
 * an empty value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine.Wrapper
{
    public static class BulkSubmitContainerConst
    {
        /// <summary>
        /// Changing any of these strings changes the key text wherever the constant is used.
        /// </summary>
        public const string CONTAINER_EMPTY_VALUE = "emptyValue";
        public const string CONTAINER_STRING = "stringValue";
        public const string CONTAINER_DATE = "dateValue";
        public const string CONTAINER_DATE_PARTIAL = "datePartialValue";
        public const string CONTAINER_INT = "intValue";
        public const string CONTAINER_DECIMAL = "decimalValue";
        public const string CONTAINER_REFERENCE = "referenceDataValues";
    }
}
