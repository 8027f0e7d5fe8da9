/*
 * Static helpers that each append one drilldown change to a ProcessQuestionModel answer. A
 * deactivation records the locator and drilldown index, an activation records the inline section
 * model with its section definition, and a visibility change records the visibility flag with a
 * built locator.
 */
namespace JalleTro.Engine.Wrapper
{
    public static class DrilldownAnswerBuilder
    {
        /// <summary>
        /// An index of -999 marks a drilldown that is not repeatable, so visibility changes for it
        /// are skipped.
        /// </summary>
        private const int ActionTagNotAvailableDDFIndex = -999;

        public static void BuildDeactivationAnswerForDDF(ProcessQuestionModel answer, FormNavigationElementDrilldownModel deactivatedDDF, string inlineLocator)
        {
            var deactivationModel = new ProcessDeactivationDDFModel
            {
                Locator = inlineLocator,
                Index = deactivatedDDF.DrilldownIndex
            };
            
            answer.DeactivatedDDF.Add(deactivationModel);
        }

        public static void BuildActivationAnswerForDDF(ProcessQuestionModel answer, FormNavigationElementDrilldownModel activatedDDF, HostSectionDefinition activatedDDFDefinition, string inlineLocator)
        {
            var activationModel = new ProcessActivationDDFModel
            {
                Locator = inlineLocator,
                SectionModel = activatedDDF.GetInlineSectionFromFormModel(),
                Definition = activatedDDFDefinition
            };
            
            answer.ActivatedDDF.Add(activationModel);
        }

        public static void BuildVisibilityAnswerForDDF(ProcessQuestionModel answer, FormNavigationElementDrilldownModel visibilityDDF, string inlineLocator)
        {
            if (visibilityDDF.DrilldownIndex == ActionTagNotAvailableDDFIndex)
            {
                // non-repeatable DDF, we dont process visibility changes here as its not needed - 
                // the visibility question is set to yes or no, and is processed like any other
                // question.
                return;
            }
            var visibilityModel = new ProcessQuestionModelVisibility();
            {
                visibilityModel.Visibility = visibilityDDF.IsVisible;
                // Example: locator "a.b", uuid "x" and index 2 give "a.b.x[2]".
                visibilityModel.Locator = string.Format("{0}.{1}[{2}]", inlineLocator, visibilityDDF.Uuid, visibilityDDF.DrilldownIndex);
            };
            
            answer.VisibilityChanges.Add(visibilityModel);
        }
    }
}
