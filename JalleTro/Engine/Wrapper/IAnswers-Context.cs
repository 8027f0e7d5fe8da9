using System.Collections.Generic;
using JalleTro.Engine.Interface;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// Simple interface for answer model.
    /// </summary>
    public interface IAnswerModel
    {
        /// <summary>
        /// Gets or sets the answer.
        /// </summary>
        /// <value>
        /// The answer.
        /// </value>
        string Answer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IAnswerModel"/> has error.
        /// </summary>
        /// <value>
        ///   <c>true</c> if has error; otherwise, <c>false</c>.
        /// </value>
        bool HasError { get; set; }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        /// <value>
        /// The error text.
        /// </value>
        string ErrorText { get; set; }

        /// <summary>
        /// Gets the uuid (reference to questionDefintion).
        /// </summary>
        /// <value>
        /// The uuid.
        /// </value>
        string Uuid { get; }
    }

    /// <summary>
    /// Interface, which holds required data for the answer validation.
    /// </summary>
    public interface IAnswersContext
    {
        /// <summary>
        /// Gets the answers.
        /// </summary>
        /// <value>
        /// The answers.
        /// </value>
        IList<ProcessQuestionModel> Answers { get;}

        /// <summary>
        /// Gets the case model.
        /// </summary>
        /// <value>
        /// The case model.
        /// </value>
        CaseModel CaseModel { get; }

        /// <summary>
        /// Gets the rulebase.
        /// </summary>
        /// <value>
        /// The rulebase.
        /// </value>
        IRulebaseSyncResult Rulebase { get; }

        /// <summary>
        /// Gets the index of the life.
        /// </summary>
        /// <value>
        /// The index of the life.
        /// </value>
        int LifeIndex { get;  }

        /// <summary>
        /// Gets the navigation uuid.
        /// </summary>
        /// <value>
        /// The navigation uuid.
        /// </value>
        string NavigationUuid { get;  }

        /// <summary>
        /// Sets the context data, used for the next answers validation and ALL calcs
        /// </summary>
        /// <param name="answers">The answers.</param>
        /// <param name="lifeIndex">Index of the life.</param>
        /// <param name="navigationUuid">The navigation uuid.</param>
        /// <param name="caseModel">The case model.</param>
        /// <param name="rulebase">The rulebase.</param>
        void SetContextData(IList<ProcessQuestionModel> answers, int lifeIndex, string navigationUuid, CaseModel caseModel, IRulebaseSyncResult rulebase);
    }
}
