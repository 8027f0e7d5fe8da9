/*
 * Base for answer validators: subclasses check a question's answer and flag it through
 * SetErrorWithText, which sets HasError and replaces any earlier ErrorText.
 */
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public abstract class WidgetValidatorBase : IWidgetValidator
    {
        public abstract void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver);

        protected void SetErrorWithText(string text, ProcessQuestionModel model)
        {
            model.HasError = true;
            model.ErrorText = text;
        }
    }
}
