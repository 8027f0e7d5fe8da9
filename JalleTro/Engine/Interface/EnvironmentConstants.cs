namespace JalleTro.Engine.Interface
{
    public static class EnvironmentConstants
    {
        ///<summary>This index is added in order to provide a negative number index. It should
        //not be used in calculation scenarios where positive indexes are being used to get data about
        //other lives.</summary>
        public const int NEW_CASE_MOCK_LIFE_INDEX = -1;

        /// <summary>This index is used in the quick quote engine to create repeating drilldown instances.
        /// The index should not affect the calculation because we don't use the Drilldown Repeating.
        /// </summary>
        public const int UNUSED_DRILLDOWN_INDEX = -999;

        /// <summary>
        /// Calculation depth limit used by the engine.
        /// </summary>
        public const int CALCULATION_DEEPNESS = 50;

        /// <summary>
        /// Sentinel meaning no placeholder was found. It is negative so it can never clash with a
        /// valid position.
        /// </summary>
        public const int DDF_PLACEHOLDER_NOT_FOUND_POSITION = -1;
    }
}
