/*
 * A locator with its host section definition and form section, listed in
 * ProcessQuestionModel.ActivatedDDF.
 */
namespace JalleTro.Engine.Wrapper
{
    public class ProcessActivationDDFModel
    {
        public string Locator { get; set; }

        public HostSectionDefinition Definition { get; set; }

        public FormElementSection SectionModel { get; set; }
    }
}
