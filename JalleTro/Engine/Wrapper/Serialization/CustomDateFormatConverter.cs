using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine.Wrapper.Serialization
{
    /// <summary>
    /// Convertor class to provide formated date for serialization.
    /// It enquires Convertor internal date format, which should be injected as a constructor
    /// argument.
    /// </summary>

    public class CustomDateFormatConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Injeting format at the constructor level
        /// </summary>
        /// <param name="format">Date format</param>
        public CustomDateFormatConverter([NotNull]string format)
        {
            // This replaces the default ISO format with the given pattern. A null format makes
            // Json.NET fall back to its default.
            DateTimeFormat = format;
        }
    }
}
