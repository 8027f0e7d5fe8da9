/*
 * Stores one chunk of a byte stream: SessionId groups the chunks, Position and Size place each
 * one, and Blob holds its bytes. Rows with Keep set survive StreamPartRepository.Cleanup().
 */
using System;
using Common.Core.Repositories;

namespace JalleTro.Domain
{
    public class StreamPartEntity : Entity, IDataChunk
    {
        [SQLite.Net.Attributes.Indexed]
        [Indexed]
        public Guid SessionId { get; set; }
        public int Position { get; set; }
        public int Size { get; set; }
        public byte[] Blob { get; set; }
        public bool Keep { get; set; }
    }
}
