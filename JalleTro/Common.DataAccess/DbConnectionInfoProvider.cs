namespace Common.DataAccess
{
    /// <summary>
    /// Where the database file lives and the key it is encrypted with.
    /// </summary>
    public interface IDbConnectionInfoProvider
    {
        string FilePath { get; }

        string EncryptionKey { get; }
    }

    public class DbConnectionInfoProvider : IDbConnectionInfoProvider
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public string EncryptionKey { get; set; }
    }
}
