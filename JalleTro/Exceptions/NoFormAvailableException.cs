/*
 * Takes no arguments, always carries the code "M02010" and leaves Parameters null.
 */
namespace JalleTro.Exceptions
{

    public class NoFormAvailableException : MagnumException
    {
        public NoFormAvailableException() : base(ExceptionGroup.M02 + "010", "No valid form for provided data was found.") { }


    }
}
