using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Contract for processing duplicate validation states and per-question visibility changes.
    /// </summary>
    public interface IDuplicateAnswerProcessor
    {
        /// <summary>
        /// Receives the data model processor as an argument instead of holding one.
        /// </summary>
        void ProcessAnswers(IList<DuplicateValidationModel> duplicateStates, IDataModelProcessor dataModelProcessor);
        void ProcessVisibility(ProcessQuestionModelVisibility visibilityModel, ProcessQuestionModel questionModel);
    }

}
