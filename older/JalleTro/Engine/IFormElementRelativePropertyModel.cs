/*
 * Exposes one settable string, the UUID of an attribute definition.
 */
namespace JalleTro.Engine
{
    public interface IFormElementRelativePropertyModel
    {
        string AttributeDefinitionUuid { get; set; }
    }
}
