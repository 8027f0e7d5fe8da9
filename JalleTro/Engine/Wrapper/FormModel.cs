/*
 * Form element tree: every element has a Uuid, a fixed Type and a visibility flag. Questions carry
 * an answer with its error state, and sections hold child elements that the extension methods walk
 * by type.
 */
namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    public abstract class FormElementBase
    {
        public abstract FormElementType Type { get; }

        public string Uuid { get; set; }

        public bool IsVisible { get; set; }
    }

    public class FormElementQuestion : FormElementBase, IAnswerModel
    {
        public string Answer { get; set; }

        public bool HasError { get; set; }

        public string ErrorText { get; set; }

        public override FormElementType Type
        {
            get
            {
                return FormElementType.Question;
            }
        }
    }

    public class FormElementSection : FormElementBase
    {
        public IList<FormElementBase> ChildElements { get; set; }

        /// <summary>
        /// Set on instances inside repeating and inline containers; HandleInlineContainer reads it
        /// with .Value, so there it must not be null.
        /// </summary>
        public int? RepeatingIndex { get; set; }

        public bool HasError { get; set; }

        public string ErrorText { get; set; }

        public override FormElementType Type
        {
            get
            {
                return FormElementType.Section;
            }
        }
    }
}
