/*
 * Pairs a form element property name with its FormElementPropertyType, such as ABSOLUTE or
 * TRANSLATION.
 */
namespace JalleTro.Engine
{
    public interface IFormElementPropertyModel
    {
        FormElementPropertyName Name { get; set; }
        FormElementPropertyType Type { get; set; }
    }
}
