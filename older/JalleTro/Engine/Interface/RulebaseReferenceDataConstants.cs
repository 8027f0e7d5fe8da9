/*
 * Reference data key for an add button label.
 */
namespace JalleTro.Engine.Interface
{
    public static class RulebaseReferenceDataConstants
    {
        public const string BTN_LABEL_ADD = "BTN_LABEL_ADD";
    }
}
