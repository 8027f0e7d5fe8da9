/*
 * A stored chunk of a session's data: Position and Size mark its span, Blob holds its bytes, and
 * Cleanup() drops rows whose Keep is false.
 */
using Common.Core.Repositories;
using System;

namespace JalleTro.Domain
{
    public class StreamPartEntity : Entity, IDataChunk
    {
        [Common.Core.Repositories.Indexed]
        [SQLite.Indexed]
        public Guid SessionId { get; set; }

        public int Position { get; set; }

        public int Size { get; set; }

        public byte[] Blob { get; set; }

        public bool Keep { get; set; }
    }
}
