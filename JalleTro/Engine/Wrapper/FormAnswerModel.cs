using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// One node of the answer tree, which may be a form, a section or a question, depending on
    /// Type.
    /// </summary>
    public class FormAnswerModel : FormAnswerModelBase<string, FormAnswerModel>
    {
        /// <summary>
        /// Title of the form or section
        /// </summary>
        public override string Title { get; set; }

        /// <summary>
        /// Final texts or paragraphs to put before the question is opened
        /// </summary>
        public override string Preamble { get; set; }

        public override string EntryPreamble { get; set; }

        /// <summary>
        /// Final rich text that should be put before the answer field
        /// </summary>
        public override string PreText { get; set; }

        /// <summary>
        /// Final rich text that should be put after the answer field
        /// </summary>
        public override string PostText { get; set; }

        /// <summary>
        /// Answer of the question. Only for question types.
        /// </summary>
        public override string Answer { get; set; }

        /// <summary>
        /// The full list of contained elements in this form or section.
        /// </summary>
        public override IList<FormAnswerModel> ChildElements { get; set; }
    }
}
