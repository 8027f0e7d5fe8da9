namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    ///     Represents the reference data definition that is used to describe a set of allowable options for a question that
    ///     requires user input.
    /// </summary>
    public class HostReferenceDataDefinition
    {
        /// <summary>
        ///     Gets or sets the uuid. This is the reference data class name.
        /// </summary>
        /// <value>
        ///     The uuid.
        /// </value>
        public string Uuid { get; set; }

        /// <summary>
        ///     Gets or sets the display name. This is the name that should be presented to the user.
        /// </summary>
        /// <value>
        ///     The display name.
        /// </value>
        public string Title { get; set; }

        /// <summary>
        ///     Gets or sets the global identifier.
        /// </summary>
        /// <value>
        ///     The global identifier to be used when an answer is selected.
        /// </value>
        public string GlobalId { get; set; }
    }
}
