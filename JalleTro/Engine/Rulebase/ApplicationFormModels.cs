using System.Collections.Generic;
using Newtonsoft.Json;

namespace JalleTro.Engine
{
    /// <summary>
    /// The application form lists, in Index order, the forms a life goes through and the places
    /// where drill-down forms are put in.
    /// </summary>
    public class ApplicationFormModel : IdentifiableModel, HasConditionalObject
    {
        public IList<ApplicationFormElementModel> Elements { get; set; }

        [JsonProperty("formConditionalObject")]
        public ConditionalObjectModel ConditionalObject { get; set; }
    }

    public class ApplicationFormElementModel : HasConditionalObject
    {
        public string Uuid { get; set; }
        public ApplicationFormElementType Type { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// The form shown by a form element.
        /// </summary>
        public FormDefinitionModel FormDefinition { get; set; }

        /// <summary>
        /// The classifier type whose drill-down forms a drill-down element shows.
        /// </summary>
        public IdentifiableModel DrilldownClassifierType { get; set; }

        /// <summary>
        /// The title of a drill-down element.
        /// </summary>
        public TextResourceModel Theme { get; set; }

        public TextResourceModel EntryPreamble { get; set; }

        [JsonProperty("formConditionalObject")]
        public ConditionalObjectModel ConditionalObject { get; set; }
    }

    /// <summary>
    /// The drill-down forms of one classifier type. Each activation link names the classifier
    /// (the chosen reference value) that activates its forms, under an optional condition.
    /// </summary>
    public class DrillDownFormsDefinition
    {
        public IdentifiableModel ClassifierType { get; set; }
        public IList<BenefitConditionModel> Conditions { get; set; }
        public IList<FormActivationLinkModel> FormActivationLinks { get; set; }
    }

    public class FormActivationLinkModel
    {
        public IdentifiableModel Classifier { get; set; }
        public ConditionalObjectModel Condition { get; set; }
        public IList<FormDefinitionModel> Forms { get; set; }
    }
}
