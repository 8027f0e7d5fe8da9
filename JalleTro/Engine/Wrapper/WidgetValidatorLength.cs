/*
 * Flags an answer whose character count exceeds the configured maximum; with a length of 5,
 * "abcde" passes and "abcdef" fails.
 */
namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidatorLength : WidgetValidatorBase
    {
        private readonly int length;

        public WidgetValidatorLength(int length)
        {
            this.length = length;
        }

        public override void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver)
        {
            if (model.Answer.Length > this.length)
            {
                SetErrorWithText(messageResolver.GetErrorMessageForLength(), model);
            }
        }
    }
}
