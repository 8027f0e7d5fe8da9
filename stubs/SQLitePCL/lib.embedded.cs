namespace SQLitePCL.lib
{
    /// <summary>
    /// Stands in for SQLitePCL.lib.embedded of SQLitePCLRaw 1.x, the SQLite built into the Android app.
    /// Here the SQLite is the served SQLite3MC bundle, an encrypting SQLite: Init sets its provider and
    /// freezes it, so that sqlite-net cannot switch back to a plain SQLite that ignores the key.
    /// </summary>
#pragma warning disable CS8981 // the library's own lower-case name
    public static class embedded
#pragma warning restore CS8981
    {
        public static void Init()
        {
            Batteries_V2.Init();
            raw.FreezeProvider();
        }
    }
}
