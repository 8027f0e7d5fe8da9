/*
 * Holds the outcome of validating an answer: an error flag and the text that goes with it.
 */
namespace JalleTro.Engine.Wrapper
{
    public class AnswerValidationModel : IAnswerValidationModel
    {
        public bool HasError { get; set; }
        public string ErrorText { get; set; }
    }
}
