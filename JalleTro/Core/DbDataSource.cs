/*
 * Stores a byte stream for one session id as a series of parts in StreamPartRepository and reads
 * them back by position. Write appends each blob as a new part placed after the current end.
 * GetChunks loads the part list once and returns wrappers that fetch a part's bytes only when Blob
 * is read. Each wrapper drops those bytes again after range checks pass over the part twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Core.IoC;
using JalleTro.Domain;
using JalleTro.Persistance.Repositories;

namespace JalleTro.Core
{
    public class DbDataSource : BaseDataSource
    {
        public DbDataSource(Identifier identifier) : base(identifier)
        {
            this.repository = LocatorService.Instance<StreamPartRepository>();

            // The total size is read from the repository on first use and then cached. GetLength
            // keeps returning this value after writes, because Write tracks its own position
            // instead.
            this.sizeTotal = new Lazy<int>(() => this.repository.GetSize(identifier.SessionId));
        }

        private StreamPartRepository repository;

        private Lazy<int> sizeTotal;

        private List<Wrapper> parts;

        private int? position;

        public bool Keep { get; set; }

        /// <summary>
        /// The first write starts at the stored length, and later writes continue from the end of
        /// the previous blob. Example: with 100 bytes stored, blobs of 40 and 10 bytes go in at
        /// positions 100 and 140, leaving position at 150.
        /// </summary>
        public override void Write(byte[] blob)
        {
            var blobSize = blob.Length;
            if (!this.position.HasValue) this.position = this.GetLength();

            var blobPosition = this.position.Value;

            this.repository.Insert(new StreamPartEntity
            {
                SessionId = this.Identifier.SessionId,
                Position = blobPosition,
                Blob = blob,
                Size = blobSize,
                Keep = this.Keep
            });

            this.position += blobSize;
        }

        private byte[] getData(int id) => this.repository.GetData(id);

        /// <summary>
        /// The part list is loaded on the first call and reused, so parts written after that are
        /// not returned by this instance. A part is returned when it overlaps the range from
        /// position up to position plus count.
        /// </summary>
        public override IEnumerable<IDataChunk> GetChunks(int position, int count)
        {
            if (this.parts == null)
                this.parts = new List<Wrapper>(
                    this.repository.GetParts(this.Identifier.SessionId)
                        .Select(i => new Wrapper(i, this.getData))
                );

            return this.parts.Where(i => i.IsInRange(position, count));
        }

        public override int GetLength() => this.sizeTotal.Value;

        public static void Cleanup()
        {
            LocatorService.Instance<StreamPartRepository>().Cleanup();
        }

        private class Wrapper : IDataChunk
        {
            public Wrapper(IDataChunk chunk, Func<int, byte[]> loadBlob)
            {
                this.loadBlob = loadBlob;

                this.Position = chunk.Position;
                this.Size = chunk.Size;
                this.Id = chunk.Id;
                this.NextPosition = this.Position + this.Size;
            }

            private int counter;

            private byte[] blob;

            private readonly Func<int, byte[]> loadBlob;
            public byte[] Blob => this.blob ?? (this.blob = this.loadBlob(this.Id));

            public int Id { get; private set; }

            public int Position { get; private set; }

            public int Size { get; private set; }

            public int NextPosition { get; private set; }

            /// <summary>
            /// Half-open overlap test, where the part covers Position up to but not including
            /// NextPosition. Example: a part at 100 of size 50 matches a request at 140 for 20, but
            /// not one at 150. A miss also counts toward releasing the loaded blob.
            /// </summary>
            public bool IsInRange(int position, int size)
            {
                var otherEnd = position + size;
                var otherStart = position;

                if (this.Position < otherEnd && this.NextPosition > otherStart) return true;

                this.CheckBlobState();

                return false;
            }

            /// <summary>
            /// Frees the cached bytes on the second miss after they were loaded. Nothing happens
            /// while the blob is unloaded, and a hit does not reset the count.
            /// </summary>
            private void CheckBlobState()
            {
                if (this.blob == null) return;

                this.counter++;

                if (this.counter > 1)
                {
                    this.counter = 0;
                    this.blob = null;
                }
            }
        }
    }
}
