/*
 * Two case status strings, each equal to its own constant name.
 */
namespace JalleTro.Engine.Interface
{
    public static class CaseStatusConstants
    {
        public const string IN_PROGRESS = "IN_PROGRESS";
        public const string NEW = "NEW";
    }
}
