/*
 * Contract for copying answers between two cases, for one life by external id or for all lives,
 * passing an int and a context model to a registration callback.
 */
namespace JalleTro.Engine.Wrapper
{
    public interface ICopyAnswersService
    {
        CopyAnswersModel CopyAnswers(
            ICaseContext caseContext,
            string sourceCaseId,
            string targetCaseId,
            string lifeExternalId,
            System.Action<int, CopyAnswersContextModel> registerCallbackAction);
        
        UpdateBootstrapModel CopyAnswersForAllLives(
            ICaseContext caseContext,
            string sourceCaseId,
            string targetCaseId,
            System.Action<int, CopyAnswersContextModel> registerCallbackAction);
    }
}
