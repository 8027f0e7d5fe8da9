/*
 * Model for processing one question answer: the locator and answer come in, and the results go
 * back out in the same object. These results are visibility, answer, navigation and section
 * changes, error state and completeness. Properties marked JsonIgnore are working state that is
 * not serialized, and the uuid properties are worked out from the locators on each read. Adding
 * and removing a section are signalled by the special answers checked in IsForSectionAdd and
 * IsForSectionRemove.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Core;
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public class ProcessQuestionModel : IAnswerModel, IProcessQuestion
    {
        /// <summary>
        /// The result lists start empty so callers can add to them without null checks; the setters
        /// can still replace them with null, which AddDuplicateValidationError allows for.
        /// </summary>
        public IList<ProcessQuestionModelVisibility> VisibilityChanges { get; set; } = new List<ProcessQuestionModelVisibility>();
        public IList<ProcessAnswerUpdate> AnswerChanges { get; set; } = new List<ProcessAnswerUpdate>();
        public IList<ProcessValidationSectionModel> SectionValidationList { get; set; } = new List<ProcessValidationSectionModel>();
        public IList<ProcessDeactivationDDFModel> DeactivatedDDF { get; set; } = new List<ProcessDeactivationDDFModel>();
        public IList<ProcessActivationDDFModel> ActivatedDDF { get; set; } = new List<ProcessActivationDDFModel>();
        public IList<ProcessNavigationUpdate> NavigationUpdates { get; set; } = new List<ProcessNavigationUpdate>();

        public string Locator { get; set; }
        public string Answer { get; set; }
        public string NavigationLocator { get; set; }
        public string ErrorText { get; set; }
        public bool HasError { get; set; }
        public CaseCompletenessModel CompletenessUpdates { get; set; }
        /// <summary>
        /// contains user inline locator
        /// </summary>
        [JsonIgnore]
        public string InlineLocator { get; set; }

        [JsonIgnore]
        public DataEntity RootEntity { get; set; }

        [JsonIgnore]
        public bool IsMultiEntityAnswer { get; set; }

        [JsonIgnore]
        public IList<DataEntity> MultiEntitiesNewlyAdded { get; set; } = new List<DataEntity>();

        [JsonIgnore]
        public bool ShouldAddFormElement { get; set; }

        [JsonIgnore]
        public bool HasSectionValidationError { get; set; }

        [JsonIgnore]
        public string EntityDefinitionUuid { get; set; }

        [JsonIgnore]
        public string AttributeDefinitionUuid { get; set; }

        /// <summary>
        /// Marks an answer given to a data reuse selector, or one left out of reuse because it is
        /// hidden; condition processing skips such answers.
        /// </summary>
        [JsonIgnore]
        public bool IsForReuseSelector { get; set; }

        /// <summary>
        /// Worked out from Locator on each read and not stored, so it follows later changes to the
        /// locator.
        /// </summary>
        [JsonIgnore]
        public string Uuid => this.GetUuid();

        [JsonIgnore]
        public string NavigationUuid => this.GetNavigationUuid();

        [JsonIgnore]
        public string InlineUuid => this.GetInlineUuid();

        /// <summary>
        /// A remove needs the answer REMOVE in any letter case and a repeater on the last locator
        /// element, so REMOVE given for a locator without one is not a remove.
        /// </summary>
        public bool IsForSectionRemove()
        {
            return Answer.EqualsInsensitive("REMOVE") && LocatorUtils.IsWithRepeater(LocatorUtils.GetLastElement(Locator));
        }

        /// <summary>
        /// Unlike the remove check, ADD is compared case-sensitively and the locator is not looked
        /// at.
        /// </summary>
        public bool IsForSectionAdd()
        {
            return string.Equals(Answer, "ADD");
        }

        public void AddVisibilityChangeModel(ProcessQuestionModelVisibility visibilityModel)
        {
            VisibilityChanges.Add(visibilityModel);
        }

        /// <summary>
        /// Toggles: an opposite entry for the same locator is cancelled and removed, otherwise the
        /// new entry is added unless a matching one is already stored. The new entry is returned even when it was not stored.
        /// </summary>
        public ProcessValidationSectionModel AddDuplicateValidationError(string locator, string errorText, bool isValid = false)
        {
            // The list can be set to null through its setter, so it is recreated before use.
            if (SectionValidationList == null)
            {
                SectionValidationList = new List<ProcessValidationSectionModel>();
            }

            var addValidation = new ProcessValidationSectionModel { ErrorText = errorText, Locator = locator, IsValid = isValid };

            // Example: with an invalid entry stored for locator L, a call with isValid true
            // removes it and stores nothing, while a repeated invalid call finds its match and
            // adds nothing. SingleOrDefault throws if more than one opposite entry exists for a
            // locator.
            var removeValidation = SectionValidationList.SingleOrDefault(s => s.Locator.Equals(locator) && s.IsValid == !isValid);
            if (removeValidation != null)
            {
                SectionValidationList.Remove(removeValidation);
            }
            else if (!SectionValidationList.Any(s => s.Locator.Equals(locator) && s.IsValid == isValid))
            {
                SectionValidationList.Add(addValidation);
            }

            return addValidation;
        }
    }
}
