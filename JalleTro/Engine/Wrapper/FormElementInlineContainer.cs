/*
 * Form element for an inline container, reporting FormElementType.InlineContainer and holding a
 * classifier type uuid, inline instance numbers and child sections.
 */
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public class FormElementInlineContainer : FormElementBase
    {
        public string ClassifierTypeUuid { get; set; }

        public IList<int> InlineInstances { get; set; }

        public IList<FormElementSection> ChildElements { get; set; }

        public override FormElementType Type
        {
            get
            {
                return FormElementType.InlineContainer;
            }
        }
    }
}
