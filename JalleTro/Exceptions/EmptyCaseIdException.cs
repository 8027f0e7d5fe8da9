/*
 * Reports an empty case id under the fixed error code "M02011".
 */
namespace JalleTro.Exceptions

{
    public class EmptyCaseIdException : MagnumException
    {
        public EmptyCaseIdException() : base(ExceptionGroup.M02 + "011", "Empty CaseID!") { }
    }
}
