/*
 * Carries an application case identifier, a language, a list of per-life navigation models and an
 * integer last-life index.
 */
namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    public class HostApplicationFormModel
    {
        public string CaseId { get; set; }

        public string Language { get; set; }

        public IList<LifeNavigationModel> LifeList { get; set; }

        public int LastLifeIndex { get; set; }
    }
}
