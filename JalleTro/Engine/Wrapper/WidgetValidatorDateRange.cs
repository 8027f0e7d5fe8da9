/*
 * Validates a date answer against optional bounds. The answer is normalized as a partial date and
 * parsed with the default formats, then flagged when it is unparsable or outside the range.
 */
using System;
using Common.Core;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidatorDateRange : WidgetValidatorBaseRange<DateTime?>
    {
        public WidgetValidatorDateRange(DateTime? min, DateTime? max) : base(min, max)
        {
        }

        public override void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver)
        {
            var normalizedAnswer = FormAnswerNormalizer.NormalizePartialDate(model.Answer);

            var parsedAnswer = DateUtils.ParseDateWithDefaultFormats(normalizedAnswer);

            if (!parsedAnswer.HasValue)
            {
                SetErrorWithText(messageResolver.GetErrorMessageForDateType(), model);
                return;
            }

            // One range message serves all bound cases; a null bound formats as an empty string.
            var error = messageResolver.GetRangeError(min.ToString(), max.ToString());

            // Both bounds are inclusive: an answer equal to min or max passes.
            if (min != null && max != null)
            {
                if (parsedAnswer < min || parsedAnswer > max)
                {
                    SetErrorWithText(error, model);
                }
            }
            else if (min != null
                    && parsedAnswer < min)
            {
                SetErrorWithText(error, model);
            }
            else if (max != null
                     && parsedAnswer > max)
            {
                SetErrorWithText(error, model);
            }
        }
    }
}
