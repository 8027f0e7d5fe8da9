/*
 * Passes the caller's code through unchanged, adding no group prefix.
 */
namespace JalleTro.Exceptions.Exceptions
{
    public class MagnumUIException : MagnumException
    {

        public MagnumUIException(string code, string message) : base(code, message)
        {

        }

    }
}
