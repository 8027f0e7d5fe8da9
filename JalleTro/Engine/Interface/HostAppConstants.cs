namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Fixed strings and numbers the host app exchanges with the engine.
    /// </summary>
    public static class HostAppConstants
    {
        ///<summary>Host app representation for an empty value</summary>
        public const string REFERENCE_EMPTY_VALUE = "EMPTY";

        ///<summary>Delete This Instance - Repeating instance management</summary>
        public const string REPEATING_INSTANCE_REMOVE_ANSWER = "REMOVE";

        ///<summary>Add This Instance - Repeating instance management</summary>
        public const string REPEATING_INSTANCE_ADD_ANSWER = "ADD";

        ///<summary>Host app representation for an unrecognized value</summary>
        public const string REFERENCE_UNRECOGNIZED_VALUE = "unrecognised";

        ///<summary>For working with repeatings we use the -1 index to signal that we
        //are actually inspecting all of the repeating and not just one.</summary>
        public const int EMPTY_REPEATING_INDEX = -1;

        ///<summary>Host app feeds around 200 elements but the engine actually only needs
        ///20 random values for clearMatchings. So we optimize for performance.</summary>
        public const int REFERENCE_PRELOAD_MAX_COUNT = 20;
    }
}
