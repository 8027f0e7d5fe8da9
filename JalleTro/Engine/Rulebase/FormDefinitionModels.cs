using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace JalleTro.Engine
{
    /// <summary>
    /// A rulebase item known by its uuid and name. Other models point at such an item (a classifier
    /// type, a reference data type, a risk area) with a plain instance of this class.
    /// </summary>
    public class IdentifiableModel
    {
        public string Uuid { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The base of every element of a form definition. The JSON "elementType" decides which
    /// subclass is read (see JsonRulebaseSectionQuestionConverter); an element type without a
    /// registered subclass is read as this class.
    /// </summary>
    public class FormElementDefinitionModel : IdentifiableModel
    {
        public int Index { get; set; }
        public FormElementDefinitionType ElementType { get; set; }
        public TextResourceModel Title { get; set; }
        public TextResourceModel Preamble { get; set; }
        public TextResourceModel EntryPreamble { get; set; }
        public TextResourceModel HelpText { get; set; }
        public IList<IFormElementPropertyModel> Properties { get; set; } = new List<IFormElementPropertyModel>();

        /// <summary>
        /// Throws InvalidCastException when the element is not a question.
        /// </summary>
        public QuestionDefinitionModel AsQuestionDefinition()
        {
            return (QuestionDefinitionModel)this;
        }

        /// <summary>
        /// Throws InvalidCastException when the element is not a section.
        /// </summary>
        public SectionDefinitionModel AsSectionDefinition()
        {
            return (SectionDefinitionModel)this;
        }
    }

    /// <summary>
    /// An element whose visibility is decided by a condition.
    /// </summary>
    public class ConditionFormElementModel : FormElementDefinitionModel, HasConditionalObject
    {
        [JsonProperty("formConditionalObject")]
        public ConditionalObjectModel ConditionalObject { get; set; }
    }

    public class SectionDefinitionModel : ConditionFormElementModel
    {
        public IList<FormElementDefinitionModel> ChildDefinitions { get; set; } = new List<FormElementDefinitionModel>();

        /// <summary>
        /// A repeating section is shown once per instance of its entity.
        /// </summary>
        public bool Repeating { get; set; }

        public bool InLine { get; set; }
        public string ClassifierTypeUuid { get; set; }
        public string EntityDefinitionUuid { get; set; }

        /// <summary>
        /// The first element at any depth, in document order, that matches; null children are
        /// passed over.
        /// </summary>
        internal FormElementDefinitionModel FindDefinition(Func<FormElementDefinitionModel, bool> predicate)
        {
            foreach (var definition in ChildDefinitions.Where(c => c != null))
            {
                if (predicate(definition))
                {
                    return definition;
                }

                var result = (definition as SectionDefinitionModel)?.FindDefinition(predicate);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }

    public class QuestionDefinitionModel : ConditionFormElementModel
    {
        /// <summary>
        /// The data model attribute that the answer is stored in.
        /// </summary>
        public string AttributeDefinitionUuid { get; set; }

        public FormElementDataType DataType { get; set; }
        public bool Optional { get; set; }
        public TextResourceModel PreText { get; set; }
        public TextResourceModel PostText { get; set; }

        /// <summary>
        /// Limits the offered reference data to the listed items; null offers all of them.
        /// </summary>
        public IList<ReferenceDataSubsetModel> ReferenceDataSubset { get; set; }

        /// <summary>
        /// The uuids of all subsets together, or null when the question has no subset, which
        /// means every item of the reference data is allowed.
        /// </summary>
        public IList<string> GetUuidListFromSubset()
        {
            if (ReferenceDataSubset == null || !ReferenceDataSubset.Any())
            {
                return null;
            }

            return ReferenceDataSubset.SelectMany(s => s.Uuids).ToList();
        }
    }

    /// <summary>
    /// A selector that offers the already entered instances of an entity so that their answers
    /// can be copied into the questions of the same section.
    /// </summary>
    public class ReusableDataSelectorModel : FormElementDefinitionModel
    {
        public string EntityDefinitionUuid { get; set; }

        /// <summary>
        /// The attributes taken over from the chosen instance; those with PresentValue make up the
        /// title of each option.
        /// </summary>
        public IList<ReusableDataSelectorAttributeModel> Attributes { get; set; }
    }

    public class ReusableDataSelectorAttributeModel
    {
        public string AttributeDefinitionUuid { get; set; }
        public bool PresentValue { get; set; }
    }

    /// <summary>
    /// A whole form: its main section holds the elements. Bootstrap, base and drill-down forms all
    /// have this shape and are told apart by Type.
    /// </summary>
    public class FormDefinitionModel : ConditionFormElementModel
    {
        public SectionDefinitionModel MainSection { get; set; }
        public FormDefinitionType Type { get; set; }

        /// <summary>
        /// The entity definition the form fills in.
        /// </summary>
        public string EntityUuid { get; set; }

        /// <summary>
        /// The classifier type of a drill-down form.
        /// </summary>
        public IdentifiableModel Theme { get; set; }

        /// <summary>
        /// Whether the answer with this uuid is given to a data reuse selector. The element is
        /// looked up in this form first and then in the whole rulebase, where the forms shown
        /// inline in this one are; it comes back in definition.
        /// </summary>
        public bool IsQuestionForReuse(SyncResult rulebase, string elementUuid, out FormElementDefinitionModel definition)
        {
            definition = MainSection.FindDefinition(d => string.Equals(d.Uuid, elementUuid, StringComparison.OrdinalIgnoreCase))
                         ?? rulebase.GetElementDefinitionByElementUuid(elementUuid);
            return definition is ReusableDataSelectorModel;
        }

        /// <summary>
        /// Whether the value may be given to the element: a question with a reference data subset
        /// takes only values of that subset (a "uuid;text" value is checked by its uuid); any other
        /// value is allowed, and so is any value for an element that is not a question of this form.
        /// </summary>
        public bool IsValueAllowedForFormElement(string elementUuid, string value)
        {
            var question = MainSection.FindDefinition(d => string.Equals(d.Uuid, elementUuid, StringComparison.OrdinalIgnoreCase)) as QuestionDefinitionModel;
            var allowedUuids = question?.GetUuidListFromSubset();
            if (allowedUuids == null || string.IsNullOrEmpty(value))
            {
                return true;
            }

            var uuid = value.Split(';').First();
            return allowedUuids.Any(u => string.Equals(u, uuid, StringComparison.OrdinalIgnoreCase));
        }
    }
}
