/*
 * Reports two case ids that do not match, with error code "M02016" and both ids in the message.
 */
namespace JalleTro.Exceptions
{
    public class CaseImportIdMismatchException : MagnumException
    {
        public CaseImportIdMismatchException(string expectedCaseId, string actualCaseId) : base(ExceptionGroup.M02 + "016", $"Case Ids do not match '{expectedCaseId}' and '{actualCaseId}'")
        {
        }
    }
}
