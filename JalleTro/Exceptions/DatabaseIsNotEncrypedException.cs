namespace JalleTro.Exceptions
{
	/// <summary>
	/// Exception raised when the database is not encrypted.
	/// </summary>
	public class DatabaseIsNotEncrypedException : MagnumException
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public DatabaseIsNotEncrypedException()
			: base(
				  $"{ExceptionGroup.M02}018",
				  "Database is not encrypted.")
		{ }
	}
}
