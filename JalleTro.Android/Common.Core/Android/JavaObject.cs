namespace Common.Core.Android
{
    /// <summary>
    /// Base of the managed classes that native code creates and calls through their registered Java
    /// name.
    /// </summary>
    public class JavaObject : Java.Lang.Object
    {
    }
}
