/*
 * Network error that also keeps the HTTP status as an int, so NotFound is stored as 404; the code
 * still gets the M02 prefix.
 */
using System.Net;

namespace JalleTro.Exceptions
{
    public class MagnumHttpException : MagnumNetworkException
    {
    
        public int StatusCode { get; private set; }

        public MagnumHttpException(string code, string message, HttpStatusCode statusCode) : base(code, message)
        {
            StatusCode = (int)statusCode;
        }
    }

}
