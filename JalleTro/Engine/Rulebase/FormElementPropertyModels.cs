using System.Collections.Generic;

namespace JalleTro.Engine
{
    /// <summary>
    /// A property with a fixed value: a number, a string, a boolean or a JSON object with a
    /// "uuid" (a reference).
    /// </summary>
    public class FormElementAbsolutePropertyModel : IFormElementPropertyModel
    {
        public FormElementPropertyName Name { get; set; }
        public FormElementPropertyType Type { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// A date property whose value is the value of another attribute.
    /// </summary>
    public class FormElementDateRelativePropertyModel : IFormElementPropertyModel, IFormElementRelativePropertyModel
    {
        public FormElementPropertyName Name { get; set; }
        public FormElementPropertyType Type { get; set; }
        public string AttributeDefinitionUuid { get; set; }
    }

    /// <summary>
    /// A numeric property whose value is the value of another attribute.
    /// </summary>
    public class FormElementNumericRelativePropertyModel : IFormElementPropertyModel, IFormElementRelativePropertyModel
    {
        public FormElementPropertyName Name { get; set; }
        public FormElementPropertyType Type { get; set; }
        public string AttributeDefinitionUuid { get; set; }
    }

    /// <summary>
    /// A property whose value is a text per language code.
    /// </summary>
    public class FormElementLocalizedPropertyModel : IFormElementPropertyModel
    {
        public FormElementPropertyName Name { get; set; }
        public FormElementPropertyType Type { get; set; }
        public IDictionary<string, string> Resources { get; set; }
    }

    /// <summary>
    /// The JSON form of a localized property ("type": "TRANSLATION").
    /// </summary>
    public class FormElementTranslationPropertyModel : FormElementLocalizedPropertyModel
    {
    }
}
