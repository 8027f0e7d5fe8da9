namespace Java.IO
{
    /// <summary>
    /// Stands in for Java.IO.IOException (Mono.Android). Like the Java exception, it is not a
    /// System.IO.IOException.
    /// </summary>
    public class IOException : global::System.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
