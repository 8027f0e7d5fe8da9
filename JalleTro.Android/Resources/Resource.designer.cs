// Written by hand, not generated: the resource ids of Resources/values, as aapt numbers them.
// The embeddinator's Resource.UpdateIdValues sets them from the Java R classes at startup.
#pragma warning disable 1591

namespace JalleTro.Core.Android
{
	public partial class Resource
	{
		public partial class String
		{
			// aapt resource value: 0x7f020000
			public static int library_name = 2130837504;
		}
	}
}
#pragma warning restore 1591
