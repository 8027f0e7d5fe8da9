/*
 * Rule kinds, in which Static is another name for CALCULATION's value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    public enum RuleType
    {
        DECISION,
        CALCULATION,
        Static = CALCULATION
    }
}
