namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    /// <summary>
    ///     Represents a form definition on a host.
    /// </summary>
    public class HostFormDefinition : HostBaseElementDefinition
    {
        /// <summary>
        ///     Gets or sets the child elements. Will contain questions and container elements (such as <see cref="HostSectionDefinition"/>),
        ///     which will themselves contain child elements and so on.
        /// </summary>
        /// <value>
        ///     The child elements.
        /// </value>
        public IList<HostBaseElementDefinition> ChildElements { get; set; }

        /// <summary>
        ///     <see cref="HostBaseElementDefinition.ElementType"/>
        /// </summary>
        public override HostElementDefinitionType ElementType => HostElementDefinitionType.Form;
    }
}
