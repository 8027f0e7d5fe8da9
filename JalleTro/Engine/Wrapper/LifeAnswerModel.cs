using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Answers of a single life within a case; the life at index 0 is the owner.
    /// </summary>
    public class LifeAnswerModel : LifeAnswerModelBase<FormAnswerModel>
    {
        /// <summary>
        /// The case consists of one or more forms, each with their own life assignment. The determination of the number and type of forms is performed
        /// based on the product configuration in the booststrap.
        /// </summary>
        public override IList<FormAnswerModel> Forms { get; set; }
    }
}
