using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
	/// <summary>
	/// This converter extends StringEnumConverter so that reading never throws for the two
	/// property-name enums. Writing is inherited from EnumMemberStringEnumConverter.
	/// </summary>
	public class TolerantStringToEnumConverter : EnumMemberStringEnumConverter
	{
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Any exception from the base reader is caught here, whether it comes from an unknown
			// name or a wrong token type.
			try
			{
				return base.ReadJson(reader, objectType, existingValue, serializer);
			}
			catch (Exception)
			{
				// Only these two enum types have a fallback value. Other enums that use this
				// converter get null.
				if (objectType == typeof(RulebasePropertyTypeName))
				{
					return RulebasePropertyTypeName.UNRECOGNIZED;
				}
				if (objectType == typeof(FormElementPropertyName))
				{
					return FormElementPropertyName.UNRECOGNIZED;
				}
				return null;
			}
		}
	}
}
