/*
 * Validates an integer answer: it must parse as a long, then lie within the optional inclusive
 * bounds, with the message chosen by which bounds are set.
 */
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidatorNumberRange : WidgetValidatorBaseRange<long?>
    {
        public WidgetValidatorNumberRange(long? min, long? max) : base(min, max)
        {
        }

        public override void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver)
        {
            long num;

            // long.TryParse here uses the current culture and rejects decimals, so "3.0" fails as
            // a type error before any range check.
            if (!long.TryParse(model.Answer, out num))
            {
                SetErrorWithText(messageResolver.GetErrorMessageForIntType(), model);
                return;
            }

            if (min != null && max != null)
            {
                if (num < min || num > max)
                {
                    SetErrorWithText(messageResolver.GetFullRangeError(min.ToString(), max.ToString()), model);
                }
            }
            else if (min != null
                     && num < min)
            {
                SetErrorWithText(messageResolver.GetMinRangeError(min.ToString()), model);
            }
            else if (max != null
                     && num > max)
            {
                SetErrorWithText(messageResolver.GetMaxRangeError(max.ToString()), model);
            }
        }
    }
}
