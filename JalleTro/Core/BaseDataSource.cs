/*
 * Abstract chunked byte storage keyed by an Identifier. Subclasses report the total length, return
 * the chunks that cover a position range, and store each written blob. DbStream reads and writes
 * through it.
 */
using JalleTro.Domain;
using JalleTro.Persistance.Repositories;
using System.Collections.Generic;
using Common.Core.IoC;

namespace JalleTro.Core
{
    public abstract class BaseDataSource
    {
        protected Identifier Identifier { get; private set; }

        protected BaseDataSource(Identifier identifier)
        {
            Identifier = identifier;
        }

        public abstract int GetLength();

        public abstract IEnumerable<IDataChunk> GetChunks(int position, int count);

        public abstract void Write(byte[] blob);
    }
}
