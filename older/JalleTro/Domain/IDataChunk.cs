/*
 * Describes a binary blob piece with an id, position and size.
 */
namespace JalleTro.Domain
{
    public interface IDataChunk
    {
        int Id { get; }
        int Position { get; }
        int Size { get;  }
        byte[] Blob { get; }
    }
}
