/*
 * Named attribute linked to a definition uuid, holding an untyped value.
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
