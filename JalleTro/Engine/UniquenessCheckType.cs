/*
 * Dictionary uniqueness check kinds, tagged with EnumMember JSON texts for
 * EnumMemberStringEnumConverter.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace JalleTro.Engine
{
    #region Dictionary enums

    [JsonConverter(typeof(EnumMemberStringEnumConverter))]
    public enum UniquenessCheckType
    {
        [EnumMember(Value = "CLASSIFIER_AND_PHRASE")]
        CLASSIFIER_AND_PHRASE,
        [EnumMember(Value = "CLASSIFIER")]
        CLASSIFIER,
        /// <summary>
        /// MatchAll has CLASSIFIER's value, so both names compare equal.
        /// </summary>
        MatchAll = CLASSIFIER
    }

    #endregion Dictionary enums
}
