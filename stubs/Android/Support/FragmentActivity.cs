namespace Android.Support.V4.App
{
    /// <summary>
    /// Stands in for Android.Support.V4.App.FragmentActivity (Xamarin.Android.Support.Fragment): the
    /// activity the native UI hands to UIContextProvider, which only keeps it.
    /// </summary>
    public class FragmentActivity : Java.Lang.Object
    {
    }
}
