/*
 * Finds elements of a host form definition by UUID and casts generic elements to section or
 * question definitions. GetElementForUuid starts a recursive search over the form's child
 * elements, descending only into section definitions. The cast helpers do not check the element's
 * type first.
 */
using System.Collections.Generic;
using Common.Core;

namespace JalleTro.Engine.Wrapper
{
    public static class HostModelsExtensions
    {
        public static HostBaseElementDefinition GetElementForUuid(this HostFormDefinition form, string uuid)
        {
            return GetElementRecursive(form.ChildElements, uuid);
        }

        /// <summary>
        /// Throws InvalidCastException when the element is not a section.
        /// </summary>
        public static HostSectionDefinition AsSectionDefinition(this HostBaseElementDefinition element)
        {
            return (HostSectionDefinition)element;
        }

        /// <summary>
        /// Throws InvalidCastException when the element is not a question.
        /// </summary>
        public static HostQuestionDefinition AsQuestionDefinition(this HostBaseElementDefinition element)
        {
            return (HostQuestionDefinition)element;
        }

        /// <summary>
        /// The search is depth-first and pre-order: an element is tested before its children, so
        /// the first match in document order wins. Null is returned when nothing matches, including
        /// for an empty list.
        /// </summary>
        private static HostBaseElementDefinition GetElementRecursive(IList<HostBaseElementDefinition> elements, string uuid)
        {
            foreach (HostBaseElementDefinition elem in elements)
            {
                if (elem.Uuid.EqualsInsensitive(uuid))
                {
                    return elem;
                }

                HostSectionDefinition formSection = elem as HostSectionDefinition;

                if (formSection != null)
                {
                    HostBaseElementDefinition foundElement = GetElementRecursive(formSection.ChildElements, uuid);

                    if (foundElement != null)
                    {
                        return foundElement;
                    }
                }
            }

            return null;
        }
    }
}
