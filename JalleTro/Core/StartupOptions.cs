/*
 * Options parsed from startup JSON; DbEncryptionKey must be non-empty.
 */
namespace JalleTro.Core
{
    public class StartupOptions
    {
        public string DbEncryptionKey { get; set; }

        public string UiVersion { get; set; }
    }
}
