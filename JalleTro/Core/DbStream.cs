/*
 * A forward-only Stream over a BaseDataSource, used to store and reread the text pushed during a
 * chunked rulebase sync. Writes copy the given slice and pass it on as one blob. Reads ask the
 * source for the chunks covering Position, copy them out in order and advance Position.
 */
using Common.Core.IoC;
using JalleTro.Domain;
using JalleTro.Persistance.Repositories;
using System;
using System.IO;
using System.Linq;

namespace JalleTro.Core
{
    public class DbStream : Stream
    {
        private readonly BaseDataSource adapter;
        /// <summary>
        /// Computed on first use and then reused, so writes made later through the same stream do
        /// not change Length.
        /// </summary>
        private Lazy<int> len;

        public static void RemoveAllFormPartsByGuid( Guid guid)
        {
            LocatorService.Instance<StreamPartRepository>().Cleanup(guid);
        }

        public static DbStream Open(BaseDataSource adapter)
        {
            return new DbStream(adapter);
        }

        public DbStream(BaseDataSource adapter)
        {
            this.adapter = adapter;
            len = new Lazy<int>(adapter.GetLength);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return len.Value; }
        }

        public override long Position { get; set; }

        public override void Flush()
        {
            //not implemented
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
            {
                return 0;
            }

            // offset is an index into buffer; the data is copied into the buffer starting there.
            if (Position >= Length)
            {
                return 0;
            }
                

            var rows = adapter.GetChunks((int)Position, count);

            // No chunk at the current position is treated as the end of data.
            if (rows.FirstOrDefault() == null)
            {
                return 0;
            }

            var remainder = count;
            // from
            var bufferOffset = 0;

            // Example: two 10-byte chunks at positions 0 and 10, with Position 5 and count 8. The
            // first gives sourceOffset 5 and copies 5 bytes, so Position becomes 10. The second
            // gives sourceOffset 0 and copies min(3, 10) = 3. The method returns 8.
            foreach (var item in rows)
            {
                var sourceOffset = 0;
                if (item.Position < Position)
                {
                    sourceOffset = (int)Position - item.Position;
                }

                var copyLength = Math.Min(remainder, item.Size - sourceOffset);
                Array.Copy(item.Blob, sourceOffset, buffer, offset + bufferOffset, copyLength);
                bufferOffset = bufferOffset + copyLength;
                remainder = remainder - copyLength;
                Position = Position + copyLength;
            }
            return bufferOffset;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // An empty write stores no chunk.
            if (count == 0)
            {
                return;
            }

            // Copies only the requested slice into a new array, because the source receives the
            // whole array it is given.
            var b = new byte[count];
            Array.Copy(buffer, offset, b, 0, count);
            adapter.Write(b);
        }
    }
}
