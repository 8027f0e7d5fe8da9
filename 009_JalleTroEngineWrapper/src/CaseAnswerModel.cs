using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Answer snapshot of a whole case, holding one entry per life.
    /// </summary>
    public class CaseAnswerModel
    {
        /// <summary>
        /// A unique identifier for the case.
        /// </summary>
        public string CaseUuid { get; set; }

        /// <summary>
        /// Current status of the case.
        /// </summary>
        public string CaseStatus { get; set; }

        /// <summary>
        /// Current case completenestatus.
        /// Note: this field is of type integer in the XML-schema to avoid a coupling between the Host XSD and WS (or other) consumers of the WS.
        /// </summary>
        public CaseStatusType CaseCompleteness { get; set; }

        /// <summary>
        /// The first life is always the owner
        /// </summary>
        public IList<LifeAnswerModel> LifeList { get; set; }

        /// <summary>
        /// Key value pairs of system specific properties as used by the server component for specific functions. The meaning of undefined
        /// keys and values are undefined but should have no impact on processing the response when new keys and values are added.
        /// </summary>
        public string UserData { get; set; }
    }
}
