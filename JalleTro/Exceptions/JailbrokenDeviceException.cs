namespace JalleTro.Exceptions
{
	using System;

    /// <summary>
    /// Exception raised if the device is rooted or jailbroken.
    /// </summary>
    public class JailbrokenDeviceException : MagnumException
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public JailbrokenDeviceException()
			: base(
				  $"{ExceptionGroup.M02}017",
				  "Rooted/Jailbroken device detected. Magnum mobile won't start")
		{ }
	}
}
