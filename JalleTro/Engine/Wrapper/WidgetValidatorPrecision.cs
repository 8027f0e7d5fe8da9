/*
 * Limits the number of digits after the first period; for "12.345" the period is at 2, giving 6 -
 * 1 - 2 = 3 decimals, which fails a precision of 2.
 */
using System;

namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidatorPrecision : WidgetValidatorBase
    {
        private readonly int precision;

        public WidgetValidatorPrecision(int precision)
        {
            this.precision = precision;
        }

        public override void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver)
        {
            int startIndexPeriod = model.Answer.IndexOf('.');

            if ((startIndexPeriod > 0 ? model.Answer.Length - 1 - startIndexPeriod : 0) > precision)
            {
                SetErrorWithText(messageResolver.GetPrecisionError(precision.ToString()), model);
            }
        }
    }
}
