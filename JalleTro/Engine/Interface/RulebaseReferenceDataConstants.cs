/*
 * A reference data key whose string equals its constant name.
 */
namespace JalleTro.Engine.Interface
{
    public static class RulebaseReferenceDataConstants
    {
        ///<summary>BTN_LABEL_ADD Reference Data Name</summary>
        public const string BTN_LABEL_ADD = "BTN_LABEL_ADD";
    }
}
