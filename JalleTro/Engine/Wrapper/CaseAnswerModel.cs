using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Answer snapshot of a whole case, holding one entry per life.
    /// </summary>
    public class CaseAnswerModel : CaseAnswerModelBase<LifeAnswerModel>
    {
        /// <summary>
        /// The first life is always the owner
        /// </summary>
        public override IList<LifeAnswerModel> LifeList { get; set; }
    }
}
