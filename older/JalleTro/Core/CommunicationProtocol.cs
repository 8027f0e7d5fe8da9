/*
 * Packs API results and errors into ApiResult objects that convert to JSON strings. Success
 * carries a payload. Error unwraps aggregate exceptions and wraps anything that is not a
 * MagnumException. It then builds the error body with the IApiErrorFactory from the locator, or
 * with the static simple builder when none is returned. Settings shapes the JSON of every
 * ApiResult, and Serialize turns an exception into a JObject without the members that
 * System.Exception itself declares.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Common.Core.IoC;
using JalleTro.Domain;
using JalleTro.Exceptions;
using System;
using System.Linq;
using System.Reflection;
using JalleTro.Services;
using System.Collections.ObjectModel;

namespace JalleTro.Core
{
    public static class CommunicationProtocol
    {
        public static ApiResult Success(object data = null)
        {
            return new ApiResult { Success = true, Data = data };
        }

        public static ApiResult Error(Exception ex)
        {
            // Flatten merges nested aggregates. A single remaining inner exception replaces the
            // aggregate, so the report names the real cause: a task that failed with one
            // TimeoutException reports that TimeoutException, while two inner errors keep the
            // flattened aggregate.
            var exception = ex as AggregateException;
            if (exception != null)
            {
                exception = exception.Flatten();
                ReadOnlyCollection<Exception> innerExceptions = exception.InnerExceptions;
                ex = innerExceptions.Count == 1 ? innerExceptions.Single() : exception;
            }

            // Any other exception, including an aggregate kept above, is wrapped in
            // MagnumInternalException, so both factories always receive a MagnumException.
            var mex = ex as MagnumException ?? new MagnumInternalException(ex);
            // If the locator yields null or the factory returns null, the service-free simple
            // builder produces the error object instead.
            var errorObject = LocatorService.GetInstanceSilent<IApiErrorFactory>()?.ConstructApiError(mex) ??
                ApiErrorFactory.ConstructSimpleApiError(mex);
            return new ApiResult { Success = false, ApiErrorObject = errorObject };
        }

        public class ApiResult
        {
            public bool Success { get; set; }
            public object Data { get; set; }
            public ApiErrorObject ApiErrorObject { get; set; }

            public static implicit operator string(ApiResult result)
            {
                return result.ToString();
            }

            public override string ToString()
            {
                // Null properties are left out, so a success result has no ApiErrorObject key and
                // an error result has no Data key.
                return JsonConvert.SerializeObject(this, settings: CommunicationProtocol.Settings);
            }
        }

        public class MagnumError
        {
            public string Code { get; set; }
            public JObject Exception { get; set; }
            public string MessageCode { get; set; }
            public string[] MessageParameters { get; set; }
            public string Message { get; set; }
            public string FullText { get; set; }
            public string ScreenOrientation { get; set; }
            public string ScreenRotation { get; set; }
        }

        public class ApiErrorObject
        {
            public MagnumError ErrorObject { get; set; }
            public DeviceInfo DeviceInfo { get; set; }
            public VersionInfo VersionInfo { get; set; }
            public string CaseModel { get; set; }
        }

        /// <summary>
        /// DateFormatString applies only to DateTime values without their own converter; properties
        /// marked with IsoDateTimeConverter, such as VersionInfo.TimeStamp, are written by that
        /// converter instead.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            DateFormatString = "dd.MM.yyyy",
            NullValueHandling = NullValueHandling.Ignore
        };

        internal static JObject Serialize(MagnumException mex)
        {
            // TypeNameHandling.Auto writes a $type entry wherever a value's runtime type differs
            // from its declared type, so nested objects keep their concrete type names.
            return JObject.FromObject(mex, new JsonSerializer
            {
                ContractResolver = new ExceptionContractResolver(),
                TypeNameHandling = TypeNameHandling.Auto
            });
        }

        private class ExceptionContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Every member declared directly on System.Exception, such as Message, StackTrace
                // and InnerException, is skipped, leaving the members added by derived exception
                // types; message and full text travel separately in MagnumError.
                property.ShouldSerialize = instance => member.DeclaringType != typeof(Exception);
                return property;
            }
        }
    }
}
