/*
 * Pairs old and new completeness values, for the whole case and for the current life.
 */
namespace JalleTro.Engine.Wrapper
{
    public class CaseCompletenessModel
    {
        public CaseStatusType CaseCompletenessOld { get; set; }
        public CaseStatusType CaseCompletenessNew { get; set; }

        public LifeStatusType CurrentLifeCompletenessOld { get; set; }
        public LifeStatusType CurrentLifeCompletenessNew { get; set; }
    }
}
