namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    /// <summary>
    /// A case has one of these for each life index, and UpdateForms looks it up by that index.
    /// </summary>
    public class FormNavigationModel
    {
        public int LifeIndex { get; set; }

        public IList<FormNavigationElementModel> FormElementNavigation { get; set; }
    }

    public class FormNavigationElementModel
    {
        public string Uuid { get; set; }

        public IList<FormElementBase> FormElements { get; set; }

        /// <summary>
        /// A page is visible when created; false for a hidden page; drilldown pages with false
        /// here are removed by ClearDDFs.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public virtual NavigationElementModelType Type => NavigationElementModelType.Base;

        /// <summary>
        /// The locator that finds this page again: the uuid, followed by the index for a
        /// drilldown page, as in "uuid[2]".
        /// </summary>
        public string BuildNavigationLocator()
        {
            return this is FormNavigationElementDrilldownModel drilldown ? $"{Uuid}[{drilldown.DrilldownIndex}]" : Uuid;
        }
    }

    /// <summary>
    /// A drill-down page is identified within its life index by ClassifierTypeUuid together with
    /// DrilldownIndex. Host pages point to it through InlineInstances.
    /// </summary>
    public class FormNavigationElementDrilldownModel : FormNavigationElementModel
    {
        public string ClassifierTypeUuid { get; set; }

        public int DrilldownIndex { get; set; }
        
        public string DisclosedTitle { get; set; }

        public string ActivationQuestionSource { get; set; }

        public override NavigationElementModelType Type
        {
            get
            {
                return NavigationElementModelType.Drilldown;
            }
        }
    }
}
