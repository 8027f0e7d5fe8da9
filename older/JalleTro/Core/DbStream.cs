/*
 * Presents the parts stored for one session as a forward-only Stream: Write stores each buffer as
 * a new part through the data source, and Read collects the parts overlapping the current position
 * and copies their bytes out. Position only moves through Read; Seek and SetLength are
 * unsupported.
 */
using System;
using System.IO;
using System.Linq;
using JalleTro.Persistance.Repositories;
using Common.Core.IoC;

namespace JalleTro.Core
{
    public class DbStream : Stream
    {
        private readonly BaseDataSource adapter;
        /// <summary>
        /// Lazy, so the source's length is fetched once, on first use of Length.
        /// </summary>
        private Lazy<int> len;

        public static void RemoveAllFormPartsByGuid(Guid guid)
        {
            var repo = LocatorService.Instance<StreamPartRepository>();
            repo.Cleanup(guid);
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
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
            {
                return 0;
            }
            // offset is treated as a buffer index; the data is copied into the buffer starting
            // there.
            if (Position >= Length)
            {
                return 0;
            }
            // The query is deferred and enumerated twice, by FirstOrDefault and by the foreach;
            // finding no overlapping part ends the read with 0.
            var chunks = adapter.GetChunks((int)Position, count);
            if (chunks.FirstOrDefault() == null)
            {
                return 0;
            }

            var remind = count;
            int shift = 0;
            foreach (var chunk in chunks)
            {
                int start = 0;
                // A part that starts before Position is entered partway: Position 10 and a part at
                // 8 of size 6 give start 2 and at most 4 bytes copied, leaving Position at 14.
                if (chunk.Position < Position)
                {
                    start = (int)Position - chunk.Position;
                }
                int copy = Math.Min(remind, chunk.Size - start);
                Array.Copy(chunk.Blob, start, buffer, offset + shift, copy);
                shift += copy;
                remind -= copy;
                Position = Position + copy;
            }

            return shift;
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
            if (count == 0)
            {
                return;
            }
            // The slice is copied into its own array so the stored part does not share the
            // caller's buffer.
            var blob = new byte[count];
            Array.Copy(buffer, offset, blob, 0, count);
            adapter.Write(blob);
        }
    }
}
