/*
 * Builds copy-case exceptions whose code is the M06 group value followed by a three-digit suffix,
 * normally one of the constants below.
 */
namespace JalleTro.Exceptions
{
	/// <summary>
	/// Base exception for copy case.
	/// </summary>
	public class MagnumCopyCaseException : MagnumException
	{
		public const string LIFE_DOES_NOT_EXIST = "001";
		public const string DIFFERENT_RUELBASES = "002";
		public const string DIFFERENT_CASE_IDS = "003";
		public const string DIFFERENT_LANGUAGES = "004";

		/// <summary>
		/// Any error string is appended unchanged; passing DIFFERENT_CASE_IDS yields the M06 value
		/// followed by 003.
		/// </summary>
		public MagnumCopyCaseException(string error, string message)
			: base($"{ExceptionGroup.M06}{error}", message)
		{ }
	}
}
