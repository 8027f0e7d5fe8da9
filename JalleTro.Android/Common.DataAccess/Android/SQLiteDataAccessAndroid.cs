/*
 * Android SQLite data access that creates the database file's parent folders before the shared
 * connection setup runs.
 */
using Common.DataAccess;

namespace Common.DataAccess.Android
{
    public class SQLiteDataAccessAndroid : SQLiteDataAccess
    {
		public SQLiteDataAccessAndroid(IDbConnectionInfoProvider connectionInfo) : base(connectionInfo)
        {
        }

        public override void BeforeConnection()
        {
			// The Mkdirs result is ignored, so a folder that already exists is fine.
			new Java.IO.File(connectionInfo.FilePath).ParentFile.Mkdirs();
			base.BeforeConnection();
        }
    }
}
