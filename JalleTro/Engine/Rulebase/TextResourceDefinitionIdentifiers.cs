using JalleTro.Engine.Interface;

namespace JalleTro.Engine
{
    /// <summary>
    /// Fixed texts that stand for something other than an answer.
    /// </summary>
    public static class TextResourceDefinitionIdentifiers
    {
        /// <summary>
        /// The first part of a dictionary answer whose phrase is not in the dictionary, e.g.
        /// "unrecognised;free text".
        /// </summary>
        public const string ANSWER_UNRECOGNIZED = HostAppConstants.REFERENCE_UNRECOGNIZED_VALUE;
    }
}
