namespace JalleTro.Exceptions
{
    public class CaseImportIdMismatchException : MagnumRuleBaseException
    {
        public CaseImportIdMismatchException(string expectedCaseId, string actualCaseId) : base(ExceptionGroup.M02 + "016", $"Case Ids do not match '{expectedCaseId}' and '{actualCaseId}'")
        {
        }
    }
}
