using Android.Runtime;

namespace Java.Lang
{
    /// <summary>
    /// Stands in for Java.Lang.Object (Mono.Android), the base of every managed Java object.
    /// </summary>
    public class Object : IJavaObject
    {
    }
}
