/*
 * Derives completeness from navigation progress: a life is complete when none of its navigation
 * elements is below 100, and a case is complete when every life is.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper
{
    public static class CaseStatusBuilder
    {
        public static CaseStatusType GetStatusForCase(IList<LifeStatusType> lifeStatuses)
        {
            // All is true on an empty list, so a case with no lives counts as complete.
            var lifeNavigationWithNoProgress = lifeStatuses.All(l => l == LifeStatusType.Complete);
            return lifeNavigationWithNoProgress ? CaseStatusType.Complete : CaseStatusType.Incomplete;
        }

        public static LifeStatusType GetStatusForLife(CaseModel caseModel, int lifeIndex)
        {
            // Single throws unless exactly one navigation model has this life index. An empty
            // navigation list makes the life complete.
            var navigationForLife = caseModel.NavigationModels.Single(n => n.LifeIndex == lifeIndex).NavigationModel.NavigationList;
            if (!navigationForLife.Any(n => n.Progress < 100))
            {
                return LifeStatusType.Complete;
            }

            return LifeStatusType.Incomplete;
        }

        public static CaseStatusType GetStatusForCase(CaseModel caseModel)
        {
            return GetStatusForCase(caseModel.NavigationModels.Select(a => GetStatusForLife(caseModel, a.LifeIndex)).ToList());
        }
    }
}
