/*
 * A locator and index, listed in ProcessQuestionModel.DeactivatedDDF.
 */
namespace JalleTro.Engine.Wrapper
{
    public class ProcessDeactivationDDFModel
    {
        public string Locator { get; set; }

        public int Index { get; set; }
    }
}
