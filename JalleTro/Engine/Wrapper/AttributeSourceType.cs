/*
 * Lists attribute source kinds with fixed integer values, Unknown being zero.
 */
namespace JalleTro.Engine.Wrapper
{
    public enum AttributeSourceType
    {
        Unknown = 0,
        Discolsed = 1,
        Calculated = 2,
        DDL = 3,
        Bootstrap = 4
    }
}
