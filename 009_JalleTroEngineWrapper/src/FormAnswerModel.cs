using System.Collections.Generic;
using JalleTro.Engine;

namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    /// One node of the answer tree, which may be a form, a section or a question, depending on
    /// Type.
    /// </summary>
    public class FormAnswerModel
    {
        /// <summary>
        /// Type for this element.
        /// </summary>
        public FormAnswerType Type { get; set; }

        /// <summary>
        /// Reference to an image, known to the client component to put next to the form to identify it
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Title of the form or section
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Final texts or paragraphs to put before the question is opened
        /// </summary>
        public string Preamble { get; set; }

        /// <summary>
        /// Final rich text that should be put before the answer field
        /// </summary>
        public string PreText { get; set; }

        /// <summary>
        /// Final rich text that should be put after the answer field
        /// </summary>
        public string PostText { get; set; }

        /// <summary>
        /// Answer of the question. Only for question types.
        /// </summary>
        public string Answer { get; set; }

        /// <summary>
        /// Identifies that the question should be optional, and client can present a UI element to chocie wether this question should be entered or not.
        /// </summary>
        public bool IsOptional { get; set; }

        /// <summary>
        /// The full list of contained elements in this form or section.
        /// </summary>
        public IList<FormAnswerModel> ChildElements { get; set; }
    }
}
