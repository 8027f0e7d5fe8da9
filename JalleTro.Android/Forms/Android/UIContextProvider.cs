/*
 * Keeps the current FragmentActivity and fragment container id in static fields. Every instance
 * therefore reports whatever the static setters last stored, starting from null and 0.
 */
using Android.App;
using Android.Support.V4.App;
using Android.Widget;
using JalleTro.Engine.Wrapper;

namespace JalleTro.Forms.Android
{
    class UIContextProvider : IUIContextProvider
    {
        private static FragmentActivity uiContext = null;
        private static int fragmentContainerId = 0;

		public FragmentActivity UIContext => uiContext;
        public int FragmentContainerId => fragmentContainerId;

        public static void SetUIContext(FragmentActivity ctx) => uiContext = ctx;

        public static void SetFragmentContainerId(int id) => fragmentContainerId = id;
    }
}
