/*
 * Counts of cases and rulebases, with the database size kept as text.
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
