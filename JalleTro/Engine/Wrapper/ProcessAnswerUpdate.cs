/*
 * New answer text for the question at a locator, collected in ProcessQuestionModel.AnswerChanges.
 */
namespace JalleTro.Engine.Wrapper
{
    public class ProcessAnswerUpdate
    {
        public string Locator { get; set; }

        public string NewAnswer { get; set; }

        public ProcessAnswerUpdate(string locator, string newAnswer)
        {
            Locator = locator;
            NewAnswer = newAnswer;
        }
    }
}
