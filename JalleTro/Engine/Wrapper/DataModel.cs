/*
 * Data-entity tree holding a case's disclosed data: containers group repeating entity instances,
 * entities hold attributes and child entities, and each attribute keeps the sources its value came
 * from. Every subclass of DataEntityBase reports a fixed Type, and JsonDataEntityConverter chooses
 * between the two entity classes from a "type" value when reading JSON.
 */
namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;
    using System.Linq;

    using JalleTro.Engine.Interface;

    using Newtonsoft.Json;

    public abstract class DataEntityBase : IDataEntity
    {
        public abstract DataEntityType Type { get; }

        public string DefinitionUuid { get; set; }

        public string Name { get; set; }
    }

    public class DataEntityContainer : DataEntityBase
    {
        public override DataEntityType Type
        {
            get
            {
                return DataEntityType.Container;
            }
        }

        public IList<DataEntity> RepeatingInstances { get; set; }

        public bool IsSingleDuplicateDecision { get; set; }
    }

    public class DataEntity : DataEntityBase
    {
        public override DataEntityType Type
        {
            get
            {
                return DataEntityType.Entity;
            }
        }

        #region Fields

        public int? RepeatableIndex { get; set; }
        
        public string ExternalAttributeName { get; set; }

        public IList<DataAttribute> Attributes { get; set; }

        public IList<DataEntityBase> ChildEntities { get; set; }

        #endregion

        public DataEntity() { } 

        /// <summary>
        /// Shallow copy: Name, DefinitionUuid and RepeatableIndex are copied, Attributes and
        /// ChildEntities share the source's lists, and ExternalAttributeName is left null.
        /// </summary>
        public DataEntity(DataEntity entity)
        {
            this.Name = entity.Name;
            this.DefinitionUuid = entity.DefinitionUuid;
            this.RepeatableIndex = entity.RepeatableIndex;
            this.Attributes = entity.Attributes;
            this.ChildEntities = entity.ChildEntities;
        }

        /// <summary>
        /// Empty means no attributes and no child entities, with a null list counting the same as
        /// an empty one.
        /// </summary>
        public bool IsEmpty()
        {
            return (Attributes == null || !Attributes.Any()) && (ChildEntities == null || !ChildEntities.Any());
        }
    }

    public class DataAttribute : IDataAttribute
    {
        public string DefinitionUuid { get; set; }

        public string Name { get; set; }

        public AttributeDataType DataType { get; set; }

        public object Value { get; set; }

        public IList<DataAttributeSource> Sources { get; set; }

        /// <summary>
        /// Derived from Sources and so not written to JSON: the first source with a non-empty
        /// DisclosedValue wins, and the result is null when none has one. Sources must not be null.
        /// </summary>
        [JsonIgnore]
        public string DisclosedValue
        {
            get
            {
                return Sources.FirstOrDefault(s => !string.IsNullOrEmpty(s.DisclosedValue))?.DisclosedValue;
            } 
        }

        /// <summary>
        /// Copies the attribute with only its first source, copied field by field; Sources needs at
        /// least one entry or First throws. Value keeps the same object reference rather than a
        /// copy.
        /// </summary>
        public static DataAttribute CreateCopy(DataAttribute attribute)
        {
            var source = attribute.Sources.First();
            return new DataAttribute()
                       {
                           DefinitionUuid = attribute.DefinitionUuid,
                           Name = attribute.Name,
                           DataType = attribute.DataType,
                           Value = attribute.Value,
                           Sources = new List<DataAttributeSource>()
                                     {
                                         new DataAttributeSource
                                             {
                                                 QuestionUuid = source.QuestionUuid,
                                                 DisclosedValue = source.DisclosedValue,
                                                 EmptyValue = source.EmptyValue,
                                                 SourceType = source.SourceType
                                             }
                                     }
                       };
        }
    }

    public class DataAttributeSource
    {
        public string QuestionUuid { get; set; }

        /// <summary>
        /// In JSON this value is read and written under the name "DictionaryPhrase".
        /// </summary>
        [JsonProperty(PropertyName = "DictionaryPhrase")]
        public string DisclosedValue { get; set; }

        public AttributeSourceType SourceType { get; set; }

        public bool EmptyValue { get; set; }
    }
}
