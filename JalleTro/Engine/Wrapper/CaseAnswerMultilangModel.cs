/*
 * Multilingual answer model for a case. Each life holds forms, and each form holds child elements
 * of the same type. Every text and answer is a list of TranslatedText pairs, each with a language
 * code and its text.
 */
using JalleTro.Engine.Wrapper.Extensions;
using System.Collections.Generic;
using System.Diagnostics;

namespace JalleTro.Engine.Wrapper
{

    public class CaseAnswerMultilangModel : CaseAnswerModelBase<LifeAnswerMultilangModel>
    {
        public override IList<LifeAnswerMultilangModel> LifeList { get; set; }
    }

    public class LifeAnswerMultilangModel : LifeAnswerModelBase<FormAnswerMultilangModel>
    {
        public override IList<FormAnswerMultilangModel> Forms { get; set; }
    }

    /// <summary>
    /// The second type argument makes ChildElements a list of this same class, so sections and
    /// containers can nest to any depth.
    /// </summary>
    public class FormAnswerMultilangModel : FormAnswerModelBase<IList<TranslatedText>, FormAnswerMultilangModel>
    {
        public override IList<TranslatedText> Title { get; set; }
        public override IList<TranslatedText> Preamble { get; set; }
        public override IList<TranslatedText> EntryPreamble { get; set; }
        public override IList<TranslatedText> PreText { get; set; }
        public override IList<TranslatedText> PostText { get; set; }
        public override IList<TranslatedText> Answer { get; set; }
        public override IList<FormAnswerMultilangModel> ChildElements { get; set; }

    }

    /// <summary>
    /// The debugger shows each entry as its language code and text, joined by a semicolon.
    /// </summary>
    [DebuggerDisplay("{Lang};{Text}")]
    public class TranslatedText
    {
        public string Lang { get; set; }
        public string Text { get; set; }
    }
}
