namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    ///     Container for information associated with an element on the formdefinition navigation tree
    /// </summary>
    public class NavigationElementModel
    {
        /// <summary>
        ///     Uuid of the underlying form element
        /// </summary>
        public string Uuid { get; set; }

        /// <summary>
        /// TItle of the item to be used in display
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The name of the icon associated with this element
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// The overall progress for the element, incomplete, not started, locked, skipped or completed
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// The type of element in collection
        /// </summary>
        public NavigationElementModelType Type { get; set; }

        /// <summary>
        /// The index for this item. Index's are only provided for repeating sections.
        /// </summary>
        public int? Index { get; set; }
    }
}
