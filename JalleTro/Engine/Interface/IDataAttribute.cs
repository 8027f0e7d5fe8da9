/*
 * A named attribute value tied to its definition uuid.
 */
namespace JalleTro.Engine.Interface
{
    public interface IDataAttribute
    {
        string DefinitionUuid { get; set; }

        string Name { get; set; }

        object Value { get; set; }
    }
}
