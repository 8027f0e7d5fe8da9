/*
 * Visibility change for the question at a locator; only Locator and Visibility are serialized, and
 * the inline and navigation locators stay out of the JSON.
 */
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public class ProcessQuestionModelVisibility : IProcessQuestion
    {
        public string Locator { get; set; }
        public bool Visibility { get; set; }
        [JsonIgnore]
        public string InlineLocator { get; set; }
        [JsonIgnore]
        public string NavigationLocator { get; set; }
    }
}
