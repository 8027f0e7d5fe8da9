/*
 * Checks that entities saved through the SQLite data access layer end up in an encrypted file and
 * can be read back with the same key. It also checks that a write from another thread waits for an
 * open transaction and is kept after that transaction rolls back. Each test gets its own temporary
 * folder, which is removed recursively in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Common.DataAccess;
using JalleTro.Domain;
using JalleTro.Persistance.Repositories;
using Xunit;

namespace JalleTro.Tests
{
    public class DataAccessTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID for each instance keeps tests from sharing database files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jalletro-tests-" + Guid.NewGuid().ToString("N"));

        static DataAccessTests()
        {
            // The encrypting SQLite must be in place before the first connection.
            SQLitePCL.Batteries_V2.Init();
            // Freezing makes later calls that try to set a different provider have no effect.
            SQLitePCL.raw.FreezeProvider();
        }

        public DataAccessTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void RepositoryStoresAndReadsEntityInEncryptedDatabase()
        {
            var path = Path.Combine(folder, "store.db");
            var connectionInfo = new DbConnectionInfoProvider { FilePath = path, EncryptionKey = "first-key" };

            using (var dataAccess = new SQLiteDataAccess(connectionInfo))
            {
                new LogMagnumInfoRepository(dataAccess).Add(new SoftwareInfoEntity
                {
                    TimeStamp = DateTime.UtcNow,
                    RulebaseName = "Generic",
                    RulebaseVersion = "1.2",
                    RulebaseHash = "0cc175b9c0f1b6a831c399e269772661"
                });
            }

            // A plain SQLite file begins with the ASCII text "SQLite format 3", so any other first
            // 15 bytes mean the file contents were encrypted.
            var header = Encoding.ASCII.GetString(File.ReadAllBytes(path).Take(15).ToArray());
            Assert.NotEqual("SQLite format 3", header);

            // Reopening with the same key shows the encrypted file can be read back, not just
            // written.
            using (var dataAccess = new SQLiteDataAccess(connectionInfo))
            {
                var repository = new LogMagnumInfoRepository(dataAccess);
                var stored = repository.GetLatestMagnumInfo();

                Assert.False(repository.IsEmpty());
                Assert.False(stored.IsNew());
                Assert.Equal("Generic", stored.RulebaseName);
                Assert.Equal("1.2", stored.RulebaseVersion);
                Assert.Equal("0cc175b9c0f1b6a831c399e269772661", stored.RulebaseHash);
            }
        }

        [Fact]
        public void AWriteFromAnotherThreadWaitsForATransactionAndOutlivesItsRollback()
        {
            using (var dataAccess = new SQLiteDataAccess(new DbConnectionInfoProvider { FilePath = Path.Combine(folder, "transaction.db"), EncryptionKey = "first-key" }))
            {
                var other = new Thread(() => dataAccess.Add(new LogErrorLogEntity { ErrorCode = "other thread", TimeStamp = DateTime.UtcNow }));

                dataAccess.RunInTransation(() =>
                {
                    dataAccess.Add(new LogErrorLogEntity { ErrorCode = "rolled back", TimeStamp = DateTime.UtcNow });
                    other.Start();
                    // The bounded wait gives the other thread time to try its insert while the
                    // transaction is still open, without hanging if that insert is blocked.
                    other.Join(500);
                    throw new InvalidOperationException();
                });
                // An unbounded wait ensures the other thread's insert is finished before the rows
                // are read.
                other.Join();

                // Only the other thread's row may remain, so the insert made inside the
                // transaction must have been discarded.
                Assert.Equal(new[] { "other thread" }, dataAccess.AsEnumerable<LogErrorLogEntity>().Select(e => e.ErrorCode));
            }
        }
    }
}
