/*
 * Term units with the values MONTHS 0, YEARS 1 and DAYS 2.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    public enum TermUnit { MONTHS, YEARS, DAYS }
}
