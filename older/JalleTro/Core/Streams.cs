/*
 * Stores stream bytes as database parts grouped by a session Guid. DbDataSource appends each
 * written blob as a part at the running end offset and, for reads, loads the list of parts once
 * and returns those overlapping a requested range. Part bytes are fetched per part on first access
 * and released after the part has been found out of range twice while loaded. Identifier carries
 * the session Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalleTro.Domain;
using JalleTro.Persistance.Repositories;
using Common.Core.IoC;

namespace JalleTro.Core
{
    public abstract class BaseDataSource
    {
        public abstract int GetLength();

        public abstract IEnumerable<IDataChunk> GetChunks(int position, int count);

        public abstract void Write(byte[] blob);

        protected Identifier Identifier { get; private set; }

        protected BaseDataSource(Identifier identifier)
        {
            Identifier = identifier;
        }
    }

    public class DbDataSource : BaseDataSource
    {
        private StreamPartRepository repository;

        /// <summary>
        /// Lazy, so the stored total for the session is read once per source and later writes
        /// through it do not change GetLength.
        /// </summary>
        private Lazy<int> sizeTotal;

        private List<Wrapper> parts;

        private byte[] getData(int id)
        {
            return repository.GetData(id);
        }

        public DbDataSource(Identifier identifier)
            : base(identifier)
        {
            repository = LocatorService.Instance<StreamPartRepository>();
            sizeTotal = new Lazy<int>(() =>
            {
                return repository.GetSize(identifier.SessionId);
            });
        }

        public override IEnumerable<IDataChunk> GetChunks(int position, int count)
        {
            if (parts == null)
            {
                // The part list is loaded on the first read and reused afterwards; the bytes come
                // later through getData.
                var items = repository.GetParts(Identifier.SessionId);
                parts = new List<Wrapper>(items.Select(i => new Wrapper(i, getData)));
            }

            // The Where is deferred, so IsInRange, with its side effect on loaded blobs, runs each
            // time the result is enumerated.
            return parts.Where(i => i.IsInRange(position, count));
        }

        public override int GetLength()
        {
            return sizeTotal.Value;
        }

        public bool Keep { get; set; }

        private int? position;

        public override void Write(byte[] blob)
        {
            var size = blob.Length;
            // The first write starts at the size already stored, then position advances by each
            // blob: with 1000 bytes stored, a 300-byte write goes at 1000 and the next at 1300.
            if (position == null)
            {
                position = GetLength();
            }

            var from = position.Value;
            repository.Insert(new StreamPartEntity()
            {
                SessionId = Identifier.SessionId,
                Position = from,
                Blob = blob,
                Size = size,
                Keep = Keep
            });

            position = position + size;
        }

        public static void Cleanup()
        {
            var repository = LocatorService.Instance<StreamPartRepository>();
            repository.Cleanup();
        }

        private class Wrapper : Domain.IDataChunk
        {
            /// <summary>
            /// Counts out-of-range checks while the blob is loaded; it is not reset by an in-range
            /// check.
            /// </summary>
            private int counter;

            private byte[] blob;

            // Lazy load
            public byte[] Blob
            {
                get
                {
                    return blob ?? (blob = f(Id));
                }
            }

            public int Id { get; private set; }

            public int Position { get; private set; }

            public int Size { get; private set; }

            public int NextPosition { get; private set; }

            private readonly Func<int, byte[]> f;

            public Wrapper(IDataChunk chunk, Func<int, byte[]> f)
            {
                this.f = f;
                Position = chunk.Position;
                Size = chunk.Size;
                Id = chunk.Id;
                NextPosition = Position + Size;
            }

            public bool IsInRange(int position, int size)
            {
                var to = position + size;
                var from = position;
                // Half-open overlap test: a part covering 0 to 100 and a request at 100 for 50
                // give 0 < 150, but 100 > 100 is false, so it is out of range.
                if (this.Position < to && this.NextPosition > from)
                {
                    return true;
                }
                else
                {
                    CheckBlobState();
                    return false;
                }
            }

            private void CheckBlobState()
            {
                if (blob == null)
                {
                    return;
                }
                // The second out-of-range check while loaded drops the blob, so the next Blob
                // access fetches it again.
                counter++;
                if (counter > 1)
                {
                    counter = 0;
                    blob = null;
                }
            }
        }
    }

    public class Identifier
    {
        public Identifier(Guid sessionId)
        {
            SessionId = sessionId;
        }

        public Guid SessionId { get; private set; }

        public override string ToString()
        {
            return SessionId.ToString();
        }
    }
}
