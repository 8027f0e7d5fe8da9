using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
	/// <summary>
	/// Writes the EnumMember value of a member. The rulebase enums carry extra names for the same
	/// value (the names the engine code uses), and StringEnumConverter may write one of those
	/// names instead of the EnumMember value. Only the member that carries the value has an
	/// EnumMember attribute. Reading is inherited unchanged, and it accepts every name.
	/// </summary>
	public class EnumMemberStringEnumConverter : StringEnumConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var enumMember = value?.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
				.Where(f => f.GetValue(null).Equals(value))
				.Select(f => f.GetCustomAttribute<EnumMemberAttribute>()?.Value)
				.FirstOrDefault(v => v != null);

			if (enumMember == null)
			{
				base.WriteJson(writer, value, serializer);
				return;
			}

			writer.WriteValue(enumMember);
		}
	}
}
