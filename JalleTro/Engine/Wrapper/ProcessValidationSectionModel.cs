/*
 * Section validation outcome for a locator, with its validity flag and error text serialized; the
 * repeating index and the question uuid, which is read from the locator each time, are left out of
 * the JSON.
 */
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public class ProcessValidationSectionModel : IProcessQuestion
    {
        public bool IsValid { get; set; }
        public string ErrorText { get; set; }
        public string Locator { get; set; }

        [JsonIgnore]
        public string InlineLocator { get; set; }

        [JsonIgnore]
        public string NavigationLocator { get; set; }

        [JsonIgnore]
        public int RepeatingIndex { get; set; }

        [JsonIgnore]
        public string QuestionUuid => this.GetUuid();
    }
}
