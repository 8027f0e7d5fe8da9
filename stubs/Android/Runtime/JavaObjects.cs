namespace Android.Runtime
{
    /// <summary>
    /// Stands in for Android.Runtime.IJavaObject and JavaCast (Mono.Android). The Java objects of the
    /// stand-in are managed objects, so the Java cast is a managed cast.
    /// </summary>
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance)
            where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }
}
