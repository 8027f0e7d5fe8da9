namespace JalleTro.Exceptions
{
	/// <summary>
	/// Exception raised when the key for the encrypted database is missing.
	/// </summary>
	public class MissingDbKeyException : MagnumException
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public MissingDbKeyException()
			: base(
				  $"{ExceptionGroup.M02}{"003"}",
				  "DB key is not provided")
		{ }
	}
}
