/*
 * Snapshots one data attribute for duplicate comparison: its definition uuid, value, disclosed
 * value, the question uuid from its first Discolsed source, and whether its name is type, ignoring
 * case.
 */
using Common.Core;
using JalleTro.Engine;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    public sealed class AttributeDuplicateHolderModel
    {
        public string Uuid { get; set; }
        public object Value { get; set; }
        public bool IsTypeAttribute { get; set; }
        public string DisclosedValue { get; set; }
        public string QuestionUuid { get; set; }
        public string LocatorInForm { get; set; }


        public AttributeDuplicateHolderModel(DataAttribute attribute)
        {
            Uuid = attribute.DefinitionUuid;
            Value = attribute.Value;
            DisclosedValue = attribute.DisclosedValue;
            // Null when no source is of the Discolsed type, so attributes filled only from other
            // sources carry no question uuid.
            QuestionUuid = attribute.Sources.FirstOrDefault(s => s.SourceType == AttributeSourceType.Discolsed)?.QuestionUuid;
            IsTypeAttribute = attribute.Name.EqualsInsensitive("type");
        }
    }
}
