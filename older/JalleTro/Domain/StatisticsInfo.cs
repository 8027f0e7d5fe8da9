/*
 * Holds counts of cases and rulebases plus a database size, which is kept as text.
 */
namespace JalleTro.Domain
{
    public class StatisticsInfo
    {
        public int NumberOfCases { get; set; }
        public int NumberOfRulebases { get; set; }
        public string DatabaseSize { get; set; }
    }
}
