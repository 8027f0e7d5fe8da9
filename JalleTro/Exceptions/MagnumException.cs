/*
 * Defines the common base for these exceptions and the group prefixes that their error codes start
 * with. Each subclass builds ErrorCode by joining an ExceptionGroup value to a three-digit suffix.
 * C# turns the enum into its member name, so ExceptionGroup.M02 + "006" gives "M02006". The
 * abstract intermediate classes fix the group once, so their subclasses pass only the suffix.
 * Parameters is optional data that some subclasses fill from their constructor arguments.
 */
using Common.Core.Exceptions;

namespace JalleTro.Exceptions
{

    /// <summary>
    /// Member names are copied verbatim into error codes, so renaming a member changes the text of
    /// every code built from it.
    /// </summary>
    public enum ExceptionGroup
    {
        M01,
        M02,
        M03,
        M04,
        M05,
        M06
    }

    public abstract class MagnumException : CommonException
    {
        /// <summary>
        /// Set once by the constructor and read-only afterwards; it holds the full code, including
        /// the group prefix.
        /// </summary>
        public string ErrorCode { get; private set; }
        /// <summary>
        /// Stays null unless a subclass assigns it; CaseNotFoundException, for example, stores the
        /// case id here.
        /// </summary>
        public string[] Parameters { get; set; }

        protected MagnumException(string code, string error) : base(error)
        {
            ErrorCode = code;
        }

        protected MagnumException(string code, string error, System.Exception innerException) : base(error, innerException)
        {
            ErrorCode = code;
        }

    }


    public class MagnumInternalException : MagnumException
    {
        /// <summary>
        /// These are suffixes only: the two-argument constructors prepend M01, so
        /// NO_FORM_MODEL_FOR_INDEX becomes "M01003".
        /// </summary>
        public const string NO_FORM_MODEL_FOR_INDEX = "003";
        public const string CONDITION_ARGUMENTS = "010";
        public const string DATE_FORMAT = "020";

        /// <summary>
        /// Wraps any exception under the fixed code "M01001" with a generic message, and keeps the
        /// cause as InnerException.
        /// </summary>
        public MagnumInternalException(System.Exception innerException) : base(ExceptionGroup.M01 + "001", "Internal error occurred.", innerException)
        {

        }

        public MagnumInternalException(string code, string error) : base(ExceptionGroup.M01 + code, error)
        {
        }

        public MagnumInternalException(string code, string error, System.Exception innerException) : base(ExceptionGroup.M01 + code, error, innerException)
        {
        }
    }

    public class MagnumNotInitializedException : MagnumException
    {
        public MagnumNotInitializedException() : base(ExceptionGroup.M02 + "001", "Not initialized") { }
    }

    public class CaseNotFoundException : MagnumException
    {
        public string CaseId { get; private set; }

        public CaseNotFoundException(string caseId) : base(ExceptionGroup.M02 + "006", $"Case with CaseID = '{caseId}' was not found.")
        {
            CaseId = caseId;
            Parameters = new[] { caseId };
        }
    }

    public class DuplicateCaseIdException : MagnumException
    {
        public string CaseId { get; private set; }

        public DuplicateCaseIdException(string caseId) : base(ExceptionGroup.M02 + "007", $"Duplicate CaseID: '{caseId}'.")
        {
            CaseId = caseId;
            Parameters = new[] { caseId };
        }
    }

    public class InvalidDbKeyException : MagnumException
    {
        public InvalidDbKeyException(System.Exception innerException) : base(ExceptionGroup.M02 + "002", "Provided DB key doesn't match.", innerException) { }
    }

    public class LanguageNotFoundException : MagnumException
    {
        public string Language { get; private set; }

        public LanguageNotFoundException(string language) : base(ExceptionGroup.M02 + "009", $"Unknown language: {language}")
        {
            Language = language;
            Parameters = new string[] { language };
        }
    }

    public abstract class MagnumBootstrapException : MagnumException
    {
        /// <summary>
        /// Prepends M03, so subclasses pass only the suffix; for example, "003" yields "M03003".
        /// </summary>
        protected MagnumBootstrapException(string code, string error) : base(ExceptionGroup.M03 + code, error) { }

        protected MagnumBootstrapException(string code, string error, System.Exception innerException) : base(ExceptionGroup.M03 + code, error, innerException) { }
    }

}
