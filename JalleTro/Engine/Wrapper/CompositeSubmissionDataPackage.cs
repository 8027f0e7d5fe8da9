/*
 * Shapes one submission as JSON, with device data first and then the submission data. Device data
 * records when and by whom the case was submitted, plus nested hardware and software details.
 * Alongside those objects it carries string forms of the same details and a software hash. Every
 * property has a JsonProperty Order, so Newtonsoft writes properties in that numbered sequence
 * rather than in declaration order.
 */
using Newtonsoft.Json;

namespace JalleTro.Engine.Wrapper
{
    public class CompositeSubmissionDataPackage
    {
        /// <summary>
        /// Orders 1 and 2 put device data ahead of submission data in the written JSON; renumbering
        /// changes the output text.
        /// </summary>
        [JsonProperty(Order = 1)]
        public DeviceData DeviceData { get; set; }
        
        [JsonProperty(Order = 2)]
        public SubmissionDataPackage SubmissionData { get; set; }
    }

	public class DeviceHardware
	{
        [JsonProperty(Order = 1)]
		public string Model { get; set; }

        [JsonProperty(Order = 2)]
        public string Manufacturer { get; set; }

        [JsonProperty(Order = 3)]
        public string Platform { get; set; }

        [JsonProperty(Order = 4)]
        public string Idiom { get; set; }

        [JsonProperty(Order = 5)]
        public string DeviceName { get; set; }

        /// <summary>
        /// Screen width, height and density are strings, so whoever fills them decides the number
        /// formatting.
        /// </summary>
        [JsonProperty(Order = 6)]
        public string ScreenWidth { get; set; }

        [JsonProperty(Order = 7)]
        public string ScreenHeight { get; set; }

        [JsonProperty(Order = 8)]
        public string ScreenDensity { get; set; }
	}

	public class DeviceSoftware
	{
        [JsonProperty(Order = 1)]
		public string ApiVersion { get; set; }

        [JsonProperty(Order = 2)]
        public string UiVersion { get; set; }

        [JsonProperty(Order = 3)]
        public string RulebaseName { get; set; }

        [JsonProperty(Order = 4)]
        public string RulebaseVersion { get; set; }

        [JsonProperty(Order = 5)]
        public string RulebaseUuid { get; set; }

        [JsonProperty(Order = 6)]
        public string OsVersion { get; set; }
	}

    public class DeviceData
    {
        [JsonProperty(Order = 1)]
        public System.DateTime Submitted { get; set; }

        [JsonProperty(Order = 2)]
        public string SubmittedBy { get; set; }

        [JsonProperty(Order = 3)]
        public string ExternalCaseId { get; set; }

        [JsonProperty(Order = 4)]
        public string Identifier { get; set; }

        /// <summary>
        /// This plain string is written just before the structured DeviceHardware object; the same
        /// pattern holds for software attributes and DeviceSoftware.
        /// </summary>
        [JsonProperty(Order = 5)]
        public string DeviceHardwareAttributes { get; set; }

        [JsonProperty(Order = 6)]
        public DeviceHardware DeviceHardware { get; set; }

        [JsonProperty(Order = 7)]
        public string DeviceSoftwareHash { get; set; }

        [JsonProperty(Order = 8)]
        public string DeviceSoftwareAttributes { get; set; }

        [JsonProperty(Order = 9)]
        public DeviceSoftware DeviceSoftware { get; set; }
    }
}
