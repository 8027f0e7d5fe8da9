namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    /// <summary>
    ///     This class acts as a container for everything that needs to appear on the tree navigation view for the host
    /// </summary>
    public class NavigationModel
    {
        /// <summary>
        /// <see cref="PersistentApplicationData.ApplicationFormUuid"/>
        /// </summary>
        public string ApplicationFormUuid { get; set; }

        /// <summary>
        ///     Contains the full name for the life
        /// </summary>
        public string LifeFullName { get; set; }

        /// <summary>
        ///     Name of the icon associated with life
        /// </summary>
        public string LifeIcon { get; set; }

        /// <summary>
        ///     List of all the sections and form elements that should appear on the host navigation tree
        /// </summary>
        public IList<NavigationElementModel> NavigationList { get; set; }

        /// <summary>
        ///     This is the form definition for the life, contains all questions
        /// </summary>
        public HostFormDefinition FormDefinition { get; set; }

        /// <summary>
        ///     This is the navigation element model associated with the form definition
        /// </summary>
        public FormNavigationElementModel FormModel { get; set; }
    }
}
