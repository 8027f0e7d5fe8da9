/*
 * Network errors take the M02 prefix, which many other exceptions here also use, so a suffix of
 * "006" would produce the same code as CaseNotFoundException.
 */
namespace JalleTro.Exceptions
{
    public class MagnumNetworkException: MagnumException
    {
        public MagnumNetworkException(string code, string message) : base(ExceptionGroup.M02 + code, message) { }
        
        public MagnumNetworkException(string code, string message, System.Exception inner) : base(ExceptionGroup.M02 + code, message, inner) { }
    }
}
