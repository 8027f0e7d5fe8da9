/*
 * Links a form element definition to a form and an attribute, holding its condition model; IsEqual
 * compares only the three uuids, case-sensitively, ignores DefinitionModel, and needs a non-null
 * argument.
 */
namespace JalleTro.Engine.Wrapper
{
    public class FormElementDependencyModel
    {
        public string DefinitionUuid { get; set; }

        public string FormUuid { get; set; }

        public string AttributeUuid { get; set; }

        public ConditionFormElementModel DefinitionModel { get; set; }

        public bool IsEqual(FormElementDependencyModel dependencyModel)
        {
            return string.Equals(DefinitionUuid, dependencyModel.DefinitionUuid) &&
                   string.Equals(FormUuid, dependencyModel.FormUuid) &&
                   string.Equals(AttributeUuid, dependencyModel.AttributeUuid);
        }
    }
}
