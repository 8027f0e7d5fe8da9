using Android.Support.V4.App;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// The activity of the native UI and the id of the view that holds its fragments.
    /// </summary>
    public interface IUIContextProvider
    {
        FragmentActivity UIContext { get; }

        int FragmentContainerId { get; }
    }
}
