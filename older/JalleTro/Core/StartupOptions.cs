/*
 * Settings read from the startup JSON: database encryption key and UI version.
 */
namespace JalleTro.Core
{
    public class StartupOptions
    {
        public string DbEncryptionKey { get; set; }

        public string UiVersion { get; set; }
    }
}
