namespace JalleTro.Engine.Wrapper
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents the widget, data and general properties of a question that is to be displayed to the user.
    /// </summary>
    public class HostQuestionDefinition : HostBaseElementDefinition
    {
        /// <summary>
        ///     Gets or sets the type of the widget.
        /// </summary>
        /// <value>
        ///     The type of the widget.
        /// </value>
        public HostQuestionDefinitionType WidgetType { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this <see cref="HostQuestionDefinition" /> is optional.
        /// </summary>
        /// <value>
        ///     <c>true</c> if is optional; otherwise, <c>false</c>.
        /// </value>
        public bool IsOptional { get; set; }

        /// <summary>
        ///     Gets or sets the reference data.
        /// </summary>
        /// <value>
        ///     The reference data.
        /// </value>
        public IList<HostReferenceDataDefinition> ReferenceData { get; set; }

        /// <summary>
        ///     Gets or sets the post text.
        /// </summary>
        /// <value>
        ///     The post text.
        /// </value>
        public string PostText { get; set; }

        /// <summary>
        ///     Gets or sets the pre text.
        /// </summary>
        /// <value>
        ///     The pre text.
        /// </value>
        public string PreText { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this instance requires post processing.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance requires post processing; otherwise, <c>false</c>.
        /// </value>
        public bool RequiresPostProcessing { get; set; }

        /// <summary>
        ///     <see cref="HostBaseElementDefinition.ElementType" />
        /// </summary>
        public override HostElementDefinitionType ElementType => HostElementDefinitionType.Question;
    }
}
