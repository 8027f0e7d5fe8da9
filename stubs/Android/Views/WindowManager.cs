using Android.Runtime;

namespace Android.Views
{
    /// <summary>
    /// Stands in for Android.Views.IWindowManager, Display and SurfaceOrientation (Mono.Android): the
    /// window service of the stand-in context, whose default display is in its natural rotation.
    /// </summary>
    public interface IWindowManager : IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
    }

    public enum SurfaceOrientation
    {
        Rotation0 = 0,
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}
