/*
 * Form element for repeating sections, reporting FormElementType.Container and holding the current
 * section instances together with a section template.
 */
using System;
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{
    public class FormElementRepeatingContainer : FormElementBase
    {
        public IList<FormElementSection> RepeatingInstances { get; set; }

        public FormElementSection SectionTemplate { get; set; }

        public override FormElementType Type
        {
            get
            {
                return FormElementType.Container;
            }
        }
    }
}
