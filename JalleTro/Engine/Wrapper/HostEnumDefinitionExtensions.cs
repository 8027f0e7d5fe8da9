/*
 * Decides whether a question widget type needs reference data options. The eight choice-style
 * widgets return true: radio, autocomplete, checkbox, toggle, tri-state, typeahead, select and
 * multi-select. Every other type returns false.
 */
namespace JalleTro.Engine.Wrapper
{
    public static class HostEnumDefinitionExtensions
    {
        /// <summary>
        ///     Whether the question type requires references
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>True or False</returns>
        public static bool DoesRequireReferenceData(this HostQuestionDefinitionType type)
        {
            // A new option-based widget type returns false until it is added to this list.
            return type == HostQuestionDefinitionType.Radio ||
                   type == HostQuestionDefinitionType.Autocomplete ||
                   type == HostQuestionDefinitionType.Checkbox ||
                   type == HostQuestionDefinitionType.Toggle ||
                   type == HostQuestionDefinitionType.TriState ||
                   type == HostQuestionDefinitionType.Typeahead ||
                   type == HostQuestionDefinitionType.Select ||
                   type == HostQuestionDefinitionType.SelectMultiple;
        }
    }
}
