/*
 * Tests the database manager on real encrypted SQLite files, each test working in its own
 * temporary folder that the constructor creates and Dispose deletes. Stores come from Open, which
 * joins a file path and a key, so two stores in one test can use different keys. Fill puts one row
 * into each of the seven tables named in Tables. The tests then check one of three things: that
 * opening creates every table, which tables Erase empties, or how TransferData copies rows, ids
 * and blobs from one store into another.
 */
using System;
using System.IO;
using System.Linq;
using Common.DataAccess;
using JalleTro.Core;
using JalleTro.Domain;
using Xunit;

namespace JalleTro.Tests
{
    public class DbManagerTests : IDisposable
    {
        /// <summary>
        /// The order matters: the Erase test compares the row counts by position against this
        /// array, so the first three entries are the tables expected to be emptied.
        /// </summary>
        private static readonly string[] Tables =
        {
            nameof(RulebaseSyncEntity), nameof(CaseModelEntity), nameof(StreamPartEntity), nameof(DeviceInfoEntity),
            nameof(LogErrorLogEntity), nameof(SoftwareInfoEntity), nameof(DeviceSessionEntity)
        };

        /// <summary>
        /// xUnit creates a new class instance for each test, so the Guid in "N" format gives every
        /// test a folder of its own and no database files are shared.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jalletro-tests-" + Guid.NewGuid().ToString("N"));

        static DbManagerTests()
        {
            // The encrypting SQLite must be in place before the first connection.
            SQLitePCL.Batteries_V2.Init();
            // Freezing the provider keeps later SetProvider calls from replacing the one Init
            // chose.
            SQLitePCL.raw.FreezeProvider();
        }

        public DbManagerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the database files the test left in the folder.
            Directory.Delete(folder, true);
        }

        private SQLiteDataAccess Open(string name, string key)
        {
            return new SQLiteDataAccess(new DbConnectionInfoProvider { FilePath = Path.Combine(folder, name), EncryptionKey = key });
        }

        private static int Count(SQLiteDataAccess store, string table)
        {
            // Only names taken from Tables are passed here, since the name goes straight into the
            // SQL text.
            return store.PerformScalarQuery("SELECT COUNT(*) FROM " + table);
        }

        /// <summary>One row in every table; the session points at the device and software rows by id.</summary>
        private static void Fill(SQLiteDataAccess store)
        {
            store.Add(new RulebaseSyncEntity { RulebaseUuid = "rb-1", Uuid = Guid.NewGuid(), CreateDate = DateTime.Now });
            store.Add(new CaseModelEntity { Uuid = "case-1", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            store.Add(new StreamPartEntity { SessionId = Guid.NewGuid(), Blob = new byte[] { 1, 2, 3 }, Size = 3 });
            var device = new DeviceInfoEntity { UniqueId = "device-1" };
            store.Add(device);
            store.Add(new LogErrorLogEntity { ErrorCode = "M01001", TimeStamp = DateTime.Now });
            var software = new SoftwareInfoEntity { RulebaseUuid = "rb-1", TimeStamp = DateTime.Now };
            store.Add(software);
            // The session uses the Id values that the two Adds above left on device and software,
            // so it has to be added after both of them.
            store.Add(new DeviceSessionEntity { DeviceInfoId = device.Id, SoftwareInfoId = software.Id, TimeStamp = DateTime.Now });
        }

        [Fact]
        public void SetupCreatesEveryTable()
        {
            // Opening a store runs DbManager.Setup.
            using (var store = Open("setup.db", "key-1"))
            {
                var tables = store.Query<TableName>("SELECT name AS Name FROM sqlite_master WHERE type = 'table'").Select(t => t.Name);

                // Assert.Subset takes the superset first, so this only requires every name in
                // Tables to exist; extra tables that SQLite keeps are allowed.
                Assert.Subset(tables.ToHashSet(), Tables.ToHashSet());
            }
        }

        [Fact]
        public void EraseResetsRulebaseCaseAndStreamTablesAndKeepsTheOthers()
        {
            using (var store = Open("erase.db", "key-1"))
            {
                Fill(store);

                new DbManager(store).Erase();

                // The rulebase sync, case model and stream part tables must drop to 0 rows, while
                // the other four keep the single row Fill added.
                Assert.Equal(new[] { 0, 0, 0, 1, 1, 1, 1 }, Tables.Select(t => Count(store, t)));
            }
        }

        [Fact]
        public void TransferDataCopiesEveryTableKeepingTheIds()
        {
            using (var from = Open("from.db", "key-1"))
            using (var to = Open("to.db", "key-2"))
            {
                // A removed first device gives the source device the id 2, which the session refers to.
                from.Add(new DeviceInfoEntity { UniqueId = "removed" });
                // This relies on the first row in a new file getting id 1, so the device that Fill
                // adds afterwards gets id 2.
                from.Remove(from.Find<DeviceInfoEntity>(1));
                Fill(from);
                // A target row with a source id is replaced by the source row.
                to.Add(new CaseModelEntity { Uuid = "target-case", CreateDate = DateTime.Now, UpdateDate = DateTime.Now });

                new DbManager(to).TransferData(from, to);

                Assert.Equal(Tables.Select(t => Count(from, t)), Tables.Select(t => Count(to, t)));
                var session = to.AsEnumerable<DeviceSessionEntity>().Single();
                // The session stores the source device id 2, so finding "device-1" under that id
                // in the target shows that ids were kept and not renumbered.
                Assert.Equal("device-1", to.Find<DeviceInfoEntity>(session.DeviceInfoId).UniqueId);
                // The target's own case had id 1 before the transfer; after it, id 1 holds the
                // source's "case-1".
                Assert.Equal("case-1", to.Find<CaseModelEntity>(1).Uuid);
                Assert.Equal(new byte[] { 1, 2, 3 }, to.AsEnumerable<StreamPartEntity>().Single().Blob);
            }
        }

        /// <summary>
        /// Row type for the sqlite_master query, which aliases the name column as Name so it maps
        /// onto this property.
        /// </summary>
        public class TableName
        {
            public string Name { get; set; }
        }
    }
}
