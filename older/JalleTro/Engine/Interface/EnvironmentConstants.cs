namespace JalleTro.Engine.Interface
{
    public static class EnvironmentConstants
    {
        /// <summary>
        /// Negative index used as a life index for a new case that has no real life yet.
        /// </summary>
        public const int NEW_CASE_MOCK_LIFE_INDEX = -1;

        /// <summary>
        /// Sentinel value chosen so that it cannot collide with a real drill-down index.
        /// </summary>
        public const int UNUSED_DRILLDOWN_INDEX = -999;

        /// <summary>
        /// Calculation deepness multiplied by 2 - so each calculation can trigger 2 levels of nested calculations
        /// The aim is to simulate javascript Promise behaviour where nested calculations are waiting for their turn on UI thread
        /// Some calculations produce not an exact result depending on this constant - especially recursive calculations
        /// For real hardware can be much higher. E.g. 10000
        /// UI rendering performance can depend a lot on this
        /// </summary>
        public const int CALCULATION_DEEPNESS = 50;

        public const int DDF_PLACEHOLDER_NOT_FOUND_POSITION = -1;
    }
}
