using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    /// <summary>
    /// Operators are read strictly. A misspelled operator string throws during deserialization.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConditionOperator
    {
        [EnumMember(Value = "IS")]
        IS,
        [EnumMember(Value = "IS_NOT")]
        IS_NOT,
        [EnumMember(Value = "ANY_MEMBER_OF")]
        ANY_MEMBER_OF,
        [EnumMember(Value = "ALL_MEMBER_OF")]
        ALL_MEMBER_OF,
        [EnumMember(Value = "NOT_IN")]
        NOT_IN,
        [EnumMember(Value = "IN_RANGE")]
        IN_RANGE,
        [EnumMember(Value = "NOT_IN_RANGE")]
        NOT_IN_RANGE,
        [EnumMember(Value = "GREATER")]
        GREATER,
        [EnumMember(Value = "LESS")]
        LESS,
        [EnumMember(Value = "LESS_EQ")]
        LESS_EQ,
        [EnumMember(Value = "GREATER_EQ")]
        GREATER_EQ,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConditionGroupOperator
    {
        /// <summary>
        /// ANY means at least one condition in the group must hold. ALL means every condition must
        /// hold.
        /// </summary>
        [EnumMember(Value = "ANY")]
        ANY,
        [EnumMember(Value = "ALL")]
        ALL
    }

    [JsonConverter(typeof(StringEnumConverter))]
	public enum DuplicatesDecisionType
	{
		[EnumMember(Value = "MULTIPLE")]
		MULTIPLE,
		[EnumMember(Value = "SINGLE")]
		SINGLE
	}
}
