/*
 * Case status values, each string spelled the same as its constant.
 */
namespace JalleTro.Engine.Interface
{
    public static class CaseStatusConstants
    {
        public const string IN_PROGRESS = "IN_PROGRESS";

        public const string NEW = "NEW";
    }
}
