/*
 * Shared shape of one node in the answer tree, which can be a form, section, container or
 * question. TResource sets the type of every text and of the answer, and TChild sets the type of
 * the nested children.
 */
using System.Collections.Generic;

namespace JalleTro.Engine.Wrapper
{

    public abstract class FormAnswerModelBase<TResource, TChild>
    {
        public abstract TResource Title { get; set; }
        public abstract TResource Preamble { get; set; }
        public abstract TResource EntryPreamble { get; set; }
        public abstract TResource PreText { get; set; }
        public abstract TResource PostText { get; set; }
        public abstract TResource Answer { get; set; }
        public string Uuid { get; set; }
        public FormAnswerType Type { get; set; }
        public string Icon { get; set; }
        public bool IsOptional { get; set; }
        public abstract IList<TChild> ChildElements { get; set; }
    }

}
