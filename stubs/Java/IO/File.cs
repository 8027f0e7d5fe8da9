namespace Java.IO
{
    /// <summary>
    /// Stands in for Java.IO.File (Mono.Android) over the file system of this machine.
    /// </summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath => global::System.IO.Path.GetFullPath(Path);

        /// <summary>
        /// As in Java, null when the path names no parent, e.g. "a.db" or "/".
        /// </summary>
        public File ParentFile
        {
            get
            {
                var parent = global::System.IO.Path.GetDirectoryName(Path);
                return string.IsNullOrEmpty(parent) ? null : new File(parent);
            }
        }

        /// <summary>
        /// As in Java, true only when the folder was created; a folder that already exists, or that
        /// cannot be created, gives false.
        /// </summary>
        public bool Mkdirs()
        {
            if (global::System.IO.Directory.Exists(AbsolutePath))
                return false;

            try
            {
                global::System.IO.Directory.CreateDirectory(AbsolutePath);
                return true;
            }
            catch (global::System.IO.IOException)
            {
                return false;
            }
            catch (global::System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
