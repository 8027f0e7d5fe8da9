namespace SQLitePCL
{
    /// <summary>
    /// Stands in for SQLitePCL.lib.embedded of SQLitePCLRaw 1.x, the SQLite built into the Android app.
    /// Here the SQLite is the served SQLite3MC bundle, an encrypting SQLite: Init sets its provider and
    /// freezes it, so that sqlite-net cannot switch back to a plain SQLite that ignores the key.
    /// </summary>
#pragma warning disable CS8981 // the library's own lower-case names
    public static class lib
    {
        public static class embedded
        {
            public static void Init()
            {
                Batteries_V2.Init();
                raw.FreezeProvider();
            }
        }
    }
#pragma warning restore CS8981
}
