/*
 * Describes a labelled range with a UUID; IsInRange takes an untyped object, so each
 * implementation decides which inputs it accepts.
 */
namespace JalleTro.Engine
{
    public interface IAttributeRangeModel
    {
        AttributeRangeType Type { get; set; }

        string Uuid { get; set; }

        string Label { get; set; }

        bool IsInRange(object input);
    }
}
