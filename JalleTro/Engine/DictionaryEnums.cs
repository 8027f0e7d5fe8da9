/*
 * Declares the condition operators, the condition group operators and the duplicate-decision
 * kinds. Each member is tagged with its EnumMember JSON text for EnumMemberStringEnumConverter.
 * The Pascal case names after each list are aliases that share a value, so a value read as "IS"
 * equals ConditionOperator.Equal.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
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

        // Names the condition evaluator uses for the operators above
        Equal = IS,
        /// <summary>
        /// Aliases share values, so Enum.ToString on a shared value may give either name; compare
        /// values rather than names.
        /// </summary>
        NotEqual = IS_NOT,
        AnyOf = ANY_MEMBER_OF,
        AllOf = ALL_MEMBER_OF,
        NotAnyOf = NOT_IN,
        InRange = IN_RANGE,
        NotInRange = NOT_IN_RANGE,
        GreaterThan = GREATER,
        LessThan = LESS,
        LowerThanOrEqual = LESS_EQ,
        GreaterThanOrEqual = GREATER_EQ
    }

    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum ConditionGroupOperator
    {
        [EnumMember(Value = "ANY")]
        ANY,
        [EnumMember(Value = "ALL")]
        ALL,
        /// <summary>
        /// And has ALL's value, so one switch cannot list both And and ALL as case labels.
        /// </summary>
        And = ALL
    }

    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
	public enum DuplicatesDecisionType
	{
		[EnumMember(Value = "MULTIPLE")]
		MULTIPLE,
		[EnumMember(Value = "SINGLE")]
		SINGLE,

		// Names the engine code uses: a single decision per type, or duplicates that may be
		// substantially the same entry.
		One = SINGLE,
		SelectOnlyOne = SINGLE,
		TypeSeek = SINGLE,
		/// <summary>
		/// SUBSTANTIALLY_DUPLICATE_OF has MULTIPLE's value, so it reads and compares as MULTIPLE.
		/// </summary>
		SUBSTANTIALLY_DUPLICATE_OF = MULTIPLE
	}
}
