/*
 * Builds the error body that CommunicationProtocol.Error places in an ApiResult. ConstructApiError
 * fills a MagnumError from the exception and the current screen state, then adds the stored device
 * info, the latest stored software info and the open case model. ConstructSimpleApiError fills
 * only the exception fields and needs no services, which makes it the static fallback.
 */
using Common.Core.Extensions;
using JalleTro.Core;
using JalleTro.Domain;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using Newtonsoft.Json;
using static JalleTro.Core.CommunicationProtocol;

namespace JalleTro.Services
{
    public class ApiErrorFactory : IApiErrorFactory
    {
        private readonly ILoggingPersistedService loggingPersistedService;
        private readonly ICaseContext caseContext;
        private readonly IDeviceInfoService deviceInfoService;

        public ApiErrorFactory(ILoggingPersistedService loggingPersistedService, ICaseContext caseContext, IDeviceInfoService deviceInfoService)
        {
            this.loggingPersistedService = loggingPersistedService;
            this.caseContext = caseContext;
            this.deviceInfoService = deviceInfoService;
        }

        public ApiErrorObject ConstructApiError(MagnumException exception, string stackTrace = null)
        {
            // Screen orientation and rotation come from live hardware info, while device and
            // version info come from persisted log records.
            var hardwareInfo = deviceInfoService.GetHardwareInfo();
            // A stackTrace passed in replaces exception.ToString(), which otherwise supplies the
            // type, message and stack.
            var error = new ApiErrorObject
            {
                ErrorObject = new MagnumError
                {
                    Code = exception.GetType().Name,
                    Exception = CommunicationProtocol.Serialize(exception),
                    Message = exception.Message,
                    FullText = stackTrace ?? exception.ToString(),
                    MessageCode = exception.ErrorCode,
                    MessageParameters = exception.Parameters,
                    ScreenOrientation = hardwareInfo.ScreenOrientation,
                    ScreenRotation = hardwareInfo.ScreenRotation
                }
            };

            // With ?. a missing stored record leaves DeviceInfo or VersionInfo null, and the
            // null-ignoring settings then drop it from the JSON.
            error.DeviceInfo = loggingPersistedService.GetDeviceInfo()?.ToApiResult();
            error.VersionInfo = loggingPersistedService.GetLatestSoftwareInfo()?.ToApiResult();
            error.CaseModel = this.BuildEncodedCaseModel();
            return error;
        }

        public static ApiErrorObject ConstructSimpleApiError(MagnumException exception, string stackTrace = null)
        {
            return new ApiErrorObject
            {
                ErrorObject = new MagnumError
                {
                    Code = exception.GetType().Name,
                    Exception = CommunicationProtocol.Serialize(exception),
                    Message = exception.Message,
                    FullText = stackTrace ?? exception.ToString(),
                    MessageCode = exception.ErrorCode,
                    MessageParameters = exception.Parameters,
                }
            };
        }

        private string BuildEncodedCaseModel()
        {
            // With no current case the result is null, so CaseModel is left out of the JSON.
            if (this.caseContext.CurrentCaseModel == null) return null;
            // The case model's JSON text is converted with ConvertToBase64 and sent as a single
            // string field.
            return JsonConvert.SerializeObject(this.caseContext.CurrentCaseModel).ConvertToBase64();
        }
    }
}
