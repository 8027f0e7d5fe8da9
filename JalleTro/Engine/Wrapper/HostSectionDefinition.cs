namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a section definition that will be present on the host
    /// </summary>
    public class HostSectionDefinition : HostBaseElementDefinition
    {
        /// <summary>
        /// When true, the section may occur several times and its navigation entries carry an
        /// index.
        /// </summary>
        public bool IsRepeating { get; set; }

        public string Icon { get; set; }

        /// <summary>
        /// Nested questions and sections, in the same shape as the form's child elements.
        /// </summary>
        public IList<HostBaseElementDefinition> ChildElements { get; set; }

        /// <summary>
        /// Kept as a uuid string; it is passed through without being resolved here.
        /// </summary>
        public string ClassifierTypeUuid { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance is inline.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is inline; otherwise, <c>false</c>.
        /// </value>
        public bool IsInline { get; set; }

        /// <summary>
        ///     Gets or sets the index of the inline.
        /// </summary>
        /// <value>
        ///     The index of the inline.
        /// </value>
        public int? InlineIndex { get; set; }

        /// <summary>
        ///     <see cref="HostBaseElementDefinition.ElementType" />
        /// </summary>
        public override HostElementDefinitionType ElementType => HostElementDefinitionType.Section;
    }
}
