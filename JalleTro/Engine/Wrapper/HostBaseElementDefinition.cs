namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    /// <summary>
    ///     Represents the base element definition. This will be passed up to the host to allow the host to display the UI.
    /// </summary>
    public abstract class HostBaseElementDefinition
    {
        /// <summary>
        ///     Gets the type of the element.
        /// </summary>
        /// <value>
        ///     The type of the element.
        /// </value>
        public abstract HostElementDefinitionType ElementType { get; }

        /// <summary>
        ///     Gets or sets the uuid. This is the alias for the underlying business object "class"
        /// </summary>
        /// <value>
        ///     The uuid.
        /// </value>
        public string Uuid { get; set; }

        /// <summary>
        ///     Gets or sets the title.
        /// </summary>
        /// <value>
        ///     The title.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        ///     Gets or sets the preamble.
        /// </summary>
        /// <value>
        ///     The preamble.
        /// </value>
        public string Preamble { get; set; }

        /// <summary>
        ///     Gets or sets the help text.
        /// </summary>
        /// <value>
        ///     The help text.
        /// </value>
        public string HelpText { get; set; }

        /// <summary>
        ///     Gets or sets the properties.
        /// </summary>
        /// <value>
        ///     The properties.
        /// </value>
        public IList<IHostFormElementProperty> Properties { get; set; }
    }
}
