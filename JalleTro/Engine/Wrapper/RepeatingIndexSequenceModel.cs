namespace JalleTro.Engine.Wrapper
{
    /// <summary>
    ///     The repeating index sequence model is used to track the number of repeating instances contained within a rulebase;
    ///     the indexes start at zero and increment by 1 for each repeating definition discovered on the rulebase.
    /// </summary>
    public class RepeatingIndexSequenceModel
    {
        /// <summary>
        ///     Index of the life this sequence relates to
        /// </summary>
        public int LifeIndex { get; set; }

        /// <summary>
        ///     Uuid of the repeating element definition this sequence relates to
        /// </summary>
        public string DefinitionUuid { get; set; }

        /// <summary>
        ///     The next repeating index
        /// </summary>
        public int NextRepeatingIndex { get; set; }
    }
}
