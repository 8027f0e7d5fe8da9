/*
 * Lists month, year and day units; it has no JSON converter attribute of its own.
 */
namespace JalleTro.Engine
{
    public enum TermUnit
    {
        MONTHS,
        YEARS,
        DAYS
    }
}
