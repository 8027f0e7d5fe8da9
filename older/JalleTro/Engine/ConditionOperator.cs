/*
 * Lists the operators a condition may carry: IS and IS_NOT, the membership tests ANY_MEMBER_OF,
 * ALL_MEMBER_OF and NOT_IN, the two range tests, and four ordered comparisons. Each EnumMember
 * text matches its member name, so a condition stored as "LESS_EQ" reads back as
 * ConditionOperator.LESS_EQ.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ConditionOperator
    {
        [System.Runtime.Serialization.EnumMember(Value = "IS")]
        IS,
        [System.Runtime.Serialization.EnumMember(Value = "IS_NOT")]
        IS_NOT,
        [System.Runtime.Serialization.EnumMember(Value = "ANY_MEMBER_OF")]
        ANY_MEMBER_OF,
        [System.Runtime.Serialization.EnumMember(Value = "ALL_MEMBER_OF")]
        ALL_MEMBER_OF,
        [System.Runtime.Serialization.EnumMember(Value = "NOT_IN")]
        NOT_IN,
        /// <summary>
        /// Numbers follow declaration order, so IN_RANGE is 5; inserting a member above it shifts
        /// the number of every member after the insertion.
        /// </summary>
        [System.Runtime.Serialization.EnumMember(Value = "IN_RANGE")]
        IN_RANGE,
        [System.Runtime.Serialization.EnumMember(Value = "NOT_IN_RANGE")]
        NOT_IN_RANGE,
        [System.Runtime.Serialization.EnumMember(Value = "GREATER")]
        GREATER,
        [System.Runtime.Serialization.EnumMember(Value = "LESS")]
        LESS,
        [System.Runtime.Serialization.EnumMember(Value = "LESS_EQ")]
        LESS_EQ,
        [System.Runtime.Serialization.EnumMember(Value = "GREATER_EQ")]
        GREATER_EQ
    }
}
