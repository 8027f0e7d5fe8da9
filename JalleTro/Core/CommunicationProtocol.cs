/*
 * Defines the JSON envelope that every exported API call returns, and builds it. Success wraps
 * data. Error turns any exception into a MagnumException and asks the registered IApiErrorFactory,
 * or the static fallback, for the error object. ApiResult converts implicitly to its JSON text
 * using Settings, so module methods can return it as a string.
 */
using JalleTro.Exceptions;
using JalleTro.Exceptions.Exceptions;
using JalleTro.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Reflection;
using Common.Core.IoC;
using JalleTro.Domain;

namespace JalleTro.Core
{
    //THIS IS SHARED BETWEEN API AND UI
    public static class CommunicationProtocol
    {
        public class ApiResult
        {
            public bool Success { get; set; }
            public Object Data { get; set; }
            public ApiErrorObject ApiErrorObject { get; set; }

            /// <summary>
            /// Lets exported methods declared to return string hand back an ApiResult directly. The
            /// JSON is produced at this conversion.
            /// </summary>
            public static implicit operator string(ApiResult result)
            {
                return result.ToString();
            }

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this, Settings);
            }
        }

        public class MagnumError
        {
            /// <summary>
            /// This attribute overrides the dd.MM.yyyy format in Settings, so the timestamp keeps
            /// an ISO date and time.
            /// </summary>
            [JsonConverter(typeof(Newtonsoft.Json.Converters.IsoDateTimeConverter))]
            public DateTime Timestamp { get; set; }

            public string Code { get; set; }

            public JObject Exception { get; set; }

            public string MessageCode { get; set; }

            public string[] MessageParameters { get; set; }

            public string Message { get; set; }

            public string FullText { get; set; }

            public string ScreenOrientation { get; set; }

            public string ScreenRotation { get; set; }

            public string RulebaseUuid { get; set; }

            public string ApiMethod { get; set; }

            public string MethodArguments { get; set; }

            public string CaseModel { get; set; }
        }

        public class ApiErrorObject
        {
            public MagnumError ErrorObject { get; set; }

            public DeviceInfo DeviceInfo { get; set; }

            public VersionInfo VersionInfo { get; set; }

            public string CaseModel { get; set; }
        }

        public static ApiResult Success(object data = null)
        {
            return new ApiResult {Success = true, Data = data};
        }

        public static ApiResult Error(Exception ex)
        {
            switch (ex)
            {
                // An AggregateException, such as one from tasks, is flattened. With exactly one
                // inner exception that one is reported; otherwise the flattened aggregate is
                // reported and later wrapped as an internal exception.
                case AggregateException ae:
                    
                    var flatten = ae.Flatten();
                    if (flatten.InnerExceptions.Count == 1)
                    {
                        ex = flatten.InnerExceptions.Single();
                    }
                    else
                    {
                        ex = flatten;
                    }
                    break;

                default:
                    break;
            }
            // Any exception that is not a MagnumException is wrapped in MagnumInternalException,
            // so the error factories only receive MagnumException.
            var magnumException = ex as MagnumException ?? new MagnumInternalException(ex);
            var subTopic = LocatorService.GetInstanceSilent<IApiErrorFactory>();
            // Falls back to the static factory when no IApiErrorFactory is registered or when it
            // returns null.
            var apiErrorObject = subTopic?.ConstructApiError(magnumException) ?? ApiErrorFactory.ConstructSimpleApiError(magnumException);
            return new ApiResult { Success = false, ApiErrorObject = apiErrorObject };
        }
    #region Newtonsoft.Json override
    //
    // Summary:
    //     Used to serialize exceptions to the caller of the interop API.
    internal static JObject Serialize(MagnumException mex)
        {
            // Works because MagnumException derives directly from Exception and has no
            // other interesting properties.            
            return JObject.FromObject(mex,
                new JsonSerializer { ContractResolver = new ExceptionContractResolver(), TypeNameHandling = TypeNameHandling.Auto }
            );
        }
        // We only wish to serialize the Message property, since no other properties are
        // interesting, we have made Exception derive from the properties of that class
        // and must ensure that only the Message property is rendered.
        class ExceptionContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                // Hides every property declared by System.Exception itself, so only properties
                // declared on derived exception types are written.
                p.ShouldSerialize = instance => member.DeclaringType != typeof(Exception);
                return p;
            }
        }

        /// <summary>
        /// Null properties are omitted, so a success result has no ApiErrorObject key and an error
        /// result has no Data key.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings()
        {
            DateFormatString = "dd.MM.yyyy",
            NullValueHandling = NullValueHandling.Ignore,
        };
        #endregion Newtonsoft.Json override
    }
}
