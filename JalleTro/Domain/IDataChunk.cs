/*
 * Describes a chunk of a byte blob by id, position and size.
 */
namespace JalleTro.Domain
{
    public interface IDataChunk
    {
        int Id { get; }
        int Position { get; }
        int Size { get; }
        byte[] Blob { get; }
    }
}
