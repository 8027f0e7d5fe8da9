using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// A case consist of a list of lives, with each of those containing forms.
    /// The forms can be nearly infinitively nested.
    /// 
    /// The Answer Model was made to create a schema for the production of a tableview and basic overview
    /// of a renderd case. As well as to cache answers from a <see cref="CaseModel"/>
    /// </summary>
    /// <typeparam name="T">LifeAnswerModel</typeparam>
    public abstract class CaseAnswerModelBase<T>
    {
        /// <summary>
        /// One entry per navigation model of the case, in navigation order.
        /// </summary>
        public abstract IList<T> LifeList { get; set; }

        public string CaseUuid { get; set; }
        public string CaseStatus { get; set; }
        /// <summary>
        /// Derived from the LifeStatus of every entry in LifeList.
        /// </summary>
        public CaseStatusType CaseCompleteness { get; set; }
        public string UserData { get; set; }
    }
}
