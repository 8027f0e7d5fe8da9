namespace JalleTro.Engine.Interface
{
    /// <summary>
    /// Config key for the typeahead minimum length. The default applies when the key is absent.
    /// </summary>
    public static class RulebaseConfigConstants
    {
        ///<summary>TYPEAHEAD_MINLENGTH Config property name</summary>
        public const string TYPEAHEAD_MINLENGTH = "TYPEAHEAD_MINLENGTH";

        ///<summary>Default Typeahead Minlength</summary>
        public const int TYPEAHEAD_MINLENGTH_DEFAULT = 3;
    }
}
