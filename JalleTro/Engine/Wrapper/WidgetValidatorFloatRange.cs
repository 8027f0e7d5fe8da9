/*
 * Validates a decimal-number answer against optional inclusive bounds, choosing a full, min-only
 * or max-only range message depending on which bounds are set.
 */
using System;
using System.Globalization;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public class WidgetValidatorFloatRange : WidgetValidatorBaseRange<float?>
    {
        public WidgetValidatorFloatRange(float? min, float? max) : base(min, max)
        {
        }

        public override void Validate(ProcessQuestionModel model, IUserMessagesResolver messageResolver)
        {
            float num;

            // Commas become periods and the invariant culture is used, so "1,5" parses as 1.5
            // whatever the server culture.
            if (!float.TryParse(model.Answer.Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out num))
            {
                SetErrorWithText(messageResolver.GetErrorMessageForDecimalType(), model);
                return;
            }

            // Example with min 0 and max 10: 10.5 fails with the full range message, while 10
            // passes.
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
