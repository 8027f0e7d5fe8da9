/*
 * Named data entity linked to a definition uuid.
 */
namespace JalleTro.Engine.Interface
{
    public interface IDataEntity
    {
        string DefinitionUuid { get; set; }

        string Name { get; set; }
    }
}
