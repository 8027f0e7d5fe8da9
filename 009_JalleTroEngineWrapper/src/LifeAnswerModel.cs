using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Answers of a single life within a case; the life at index 0 is the owner.
    /// </summary>
    public class LifeAnswerModel
    {
        /// <summary>
        /// Sequential index number of this life in the prefill. The first index must be 0 and the matching life must have role Owner.
        /// </summary>
        public int LifeIndex { get; set; }

        /// <summary>
        /// The reference that was assigned to this life in the request.
        /// </summary>
        public string ExternalId { get; set; }

        /// <summary>
        /// Current status of the life.
        /// </summary>
        public LifeStatusType LifeStatus { get; set; }

        /// <summary>
        /// Standardized human name for the life in question.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Reference to an image, known to the client component to put next to this life to identify it.
        /// Note: identification icons can be managed by the generic applicant form system baseline configuration and can be
        /// referenced by either a key or a URI.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The case consists of one or more forms, each with their own life assignment. The determination of the number and type of forms is performed
        /// based on the product configuration in the booststrap.
        /// </summary>
        public IList<FormAnswerModel> Forms { get; set; }
    }
}
