/*
 * Resolves dot-separated form locators, whose parts are element uuids optionally followed by a
 * bracketed repeating index, against a form navigation model, and builds such locators back from
 * elements. GetElementForLocator walks the parts from the form's top-level elements down through
 * sections, inline containers and repeating container templates, switching to a numbered instance
 * when a part carries an index. The visibility and template checks call it for each locator
 * prefix. GetFormElementForLocator first picks the form, and the two builders go the other way,
 * from a parent chain or a depth-first search to a locator string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Common.Core;
using JalleTro.Eninge.Evaluator;
using JalleTro.Core.Engine.Interface.Extension;

namespace JalleTro.Engine.Wrapper
{
    public static class FormModelLocatorResolver
    {
        public static FormElementBase GetFormElementForLocator(this CaseModel caseModel, int lifeIndex, string locator,
            string inlineLocator, string navigationUuid, int? navigationIndex)
        {
            // An inline locator takes over form selection: the form uuid becomes its last uuid and
            // the index its repeating index, so navigationUuid and navigationIndex are then
            // ignored.
            bool isInlineNavigation = !String.IsNullOrEmpty(inlineLocator);
            string targetNavigationUuid = isInlineNavigation ? inlineLocator.GetLastUuid() : navigationUuid;
            int? targetNavigationIndex = isInlineNavigation
                ? inlineLocator.TryToGetRepeatingIndex()
                : navigationIndex;

            return GetElementForLocator(
                caseModel.GetFormModelByUuidAndIndex(lifeIndex, targetNavigationUuid, targetNavigationIndex), locator);
        }

        public static FormElementBase GetElementForLocator(this FormNavigationElementModel formModel, string locator, bool createMissing = false, IEngineSerializationService serializer = null)
        {
            string[] locatorParts = locator.Split('.');

            FormElementBase targetElem = null;

            for (int i = 0; i < locatorParts.Count(); i++)
            {
                var indexedLocator = locatorParts[i].Split('[', ']');

                // The list searched depends on the element matched by the previous part. A
                // repeating container reached without an index is searched through its template,
                // not its instances. At the first step, or after a part that matched nothing
                // (targetElem is then null), the form's top-level elements are searched.
                IList<FormElementBase> searchSeq =
                    targetElem is FormElementSection
                        ? ((FormElementSection) targetElem).ChildElements
                        : targetElem is FormElementInlineContainer
                            ? ((FormElementInlineContainer) targetElem).ChildElements?.OfType<FormElementBase>().ToList()
                            : targetElem is FormElementRepeatingContainer
                                ? ((FormElementRepeatingContainer) targetElem).SectionTemplate.ChildElements
                                : formModel?.FormElements;
                    
                // Only the text before the bracket is matched. SingleOrDefault throws if two
                // elements in the list share the uuid.
                targetElem = searchSeq?.SingleOrDefault(e => e.Uuid.EqualsInsensitive(indexedLocator.First()));

                if (targetElem != null && indexedLocator.Count() > 1)
                {
                    // For "A.B[2].C" the part "B[2]" splits into "B", "2" and "", so index is 2.
                    // Int32.Parse throws on non-numeric bracket text, and the index is parsed but
                    // unused when the element is not a repeating container.
                    int index = Int32.Parse(indexedLocator[1]);

                    var rc = targetElem as FormElementRepeatingContainer;
                    if (rc != null)
                    {
                        // Instances are picked by their RepeatingIndex value, not their list
                        // position, so [2] finds the section numbered 2 wherever it sits in the
                        // list. No match yields null unless createMissing is set.
                        targetElem = rc.RepeatingInstances.SingleOrDefault(r => r.RepeatingIndex == index);
                        if (targetElem == null && createMissing)
                        {
                            // The new section gets the requested index and is appended, so a later
                            // lookup of the same locator finds it instead of creating another.
                            FormElementSection newSection = rc.CreateNewSectionElementFromTemplate(serializer);
                            newSection.RepeatingIndex = index;

                            rc.RepeatingInstances.Add(newSection);
                            targetElem = newSection;
                        }
                    }
                }
            }

            return targetElem;
        }

        /// <summary>
        /// An element counts as visible only when it is found and it and every element on its
        /// locator path are visible.
        /// </summary>
        public static bool GetElementVisibilityForLocator(this FormNavigationElementModel formModel, string locator)
        {
            string[] locatorParts = locator.Split('.');

            // Every prefix is checked, from the first part to the full locator, so any hidden or
            // missing ancestor fails the whole path. For "A.B[1].C", i=2 checks both "A.B[1]" and
            // the same path with its last part passed through GetElementBeforeRepeater.
            for (int i = 1; i <= locatorParts.Length; i++)
            {
                // An indexed part passes both a repeating container and its instance, so the
                // container is looked up without the index as well.
                string path = string.Join(".", locatorParts.Take(i));
                string containerPath = string.Join(".", locatorParts.Take(i - 1).Append(LocatorUtils.GetElementBeforeRepeater(locatorParts[i - 1])));
                // A null element gives a null IsVisible, which also fails the != true test.
                if (GetElementForLocator(formModel, path)?.IsVisible != true
                    || GetElementForLocator(formModel, containerPath)?.IsVisible != true)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the locator passes a repeating container without naming an instance, so that
        /// it points into the container's template rather than at an instance.
        /// </summary>
        public static bool IsLocatorForTemplate(this FormNavigationElementModel formModel, string locator)
        {
            string[] locatorParts = locator.Split('.');

            // The last part is never tested on its own, so a locator ending at a repeating
            // container points at the container itself. For "R.S", a bracket-free "R" that
            // resolves to a repeating container makes this true.
            for (int i = 1; i < locatorParts.Length; i++)
            {
                if (!locatorParts[i - 1].Contains("[")
                    && GetElementForLocator(formModel, string.Join(".", locatorParts.Take(i))) is FormElementRepeatingContainer)
                {
                    return true;
                }
            }

            return false;
        }

        public static string BuildLocatorForDDFForm(FormNavigationElementModel mainForm, FormNavigationElementDrilldownModel destinationForm)
        {
            // No locator is built for a missing destination or for the main form itself.
            if (destinationForm == null || mainForm.Uuid.EqualsInsensitive(destinationForm.Uuid))
            {
                return null;
            }

            string resultLocator = "";

            // Each element is prepended, so the last element the sequence yields becomes the first
            // locator part.
            foreach (var formElement in mainForm.FormElements.GetParentFormElementsByElementUuid(destinationForm.ClassifierTypeUuid, destinationForm.DrilldownIndex))
            {
                string elementUuid = formElement.Uuid;
                FormElementSection section = formElement as FormElementSection;
                if (section != null)
                {
                    if (section.RepeatingIndex.HasValue)
                    {
                        // Sections with a repeating index are written as uuid[index], the form
                        // GetElementForLocator reads back.
                        elementUuid = string.Format("{0}[{1}]", elementUuid, section.RepeatingIndex.Value);
                    }
                }

                resultLocator = string.IsNullOrEmpty(resultLocator) ? elementUuid : string.Format("{0}.{1}", elementUuid, resultLocator);
            }

            return resultLocator;
        }

        public static string BuildLocatorForFormElement(FormElementBase targetElement, FormNavigationElementModel formNavigation)
        {
            // The search is depth-first and stops at the first match, in the order elements are
            // listed.
            return BuildLocatorForFormElementRecursive(targetElement, formNavigation.FormElements).Trim('.');
        }

        private static string BuildLocatorForFormElementRecursive(FormElementBase targetElement, IEnumerable<FormElementBase> formElements)
        {
            foreach (var formElement in formElements)
            {
                // Static Equals compares the two elements with their Equals method, or by
                // reference when it is not overridden.
                if (Equals(formElement, targetElement))
                {
                    return formElement.Uuid;
                }

                var section = formElement as FormElementSection;
                if (section != null && section.ChildElements != null)
                {
                    var childLocator = BuildLocatorForFormElementRecursive(targetElement, section.ChildElements);
                    if (!String.IsNullOrEmpty(childLocator))
                    {
                        return section.Uuid + @"." + childLocator;
                    }
                }

                var inlineContainer = formElement as FormElementInlineContainer;

                if (inlineContainer != null && inlineContainer.ChildElements != null)
                {
                    foreach (var inlineSection in inlineContainer.ChildElements)
                    {
                        // An inline section is written with its container's uuid first, as
                        // "container.section[index]".
                        var inlineSectionLoc = inlineContainer.Uuid + @"." + inlineSection.Uuid + @"[" + inlineSection.RepeatingIndex + @"]";

                        if (Equals(targetElement, inlineSection))
                        {
                            return inlineSectionLoc;
                        }

                        var childLoc = BuildLocatorForFormElementRecursive(targetElement, inlineSection.ChildElements);
                        if (!String.IsNullOrEmpty(childLoc))
                        {
                            return inlineSectionLoc + @"." + childLoc;
                        }
                    }
                }

                var rc = formElement as FormElementRepeatingContainer;

                if (rc != null && rc.RepeatingInstances != null)
                {
                    foreach (var repSection in rc.RepeatingInstances)
                    {
                        // A repeating instance is written with only its own uuid and index, with
                        // no container uuid before it.
                        var repSectionLoc = repSection.Uuid + @"[" + repSection.RepeatingIndex + @"]";

                        if (Equals(targetElement, repSection))
                        {
                            return repSectionLoc;
                        }

                        // A null or empty result means the target is not in this instance, so the
                        // search moves to the next instance.
                        var childLoc = BuildLocatorForFormElementRecursive(targetElement, repSection.ChildElements);
                        if (!String.IsNullOrEmpty(childLoc))
                        {
                            return repSectionLoc + @"." + childLoc;
                        }
                    }
                }
            }

            // Null tells the calling level that the target is not anywhere under these elements.
            return null;
        }
    }
}
