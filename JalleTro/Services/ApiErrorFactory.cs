/*
 * Builds the ApiErrorObject returned to API callers for a MagnumException. ConstructApiError fills
 * the error from the exception and adds screen state, persisted device info, the newest software
 * info and the current case model, pulling each from its injected service at call time.
 * ConstructSimpleApiError fills only the exception fields and needs no instance.
 */
using Common.Core.CommunicationProtocol;
using Common.Core.Extensions;
using JalleTro.Core;
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Domain;
using JalleTro.Engine;
using JalleTro.Engine.Wrapper;
using JalleTro.Exceptions;
using JalleTro.Services;
using Newtonsoft.Json;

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
            // Read before the error is built, so orientation and rotation reflect the screen when
            // the error is created.
            HardwareInfo hardwareInfo = deviceInfoService.GetHardwareInfo();

            // A caller-supplied stackTrace replaces exception.ToString() in FullText; Timestamp is
            // local time, like the persisted timestamps converted by ToApiResult.
            ApiErrorObject apiError = new ApiErrorObject
            {
                ErrorObject = new CommunicationProtocol.MagnumError
                {
                    Timestamp = System.DateTime.Now,
                    Code = exception.GetType().Name,
                    Exception = Serialize(exception),
                    Message = exception.Message,
                    FullText = stackTrace ?? exception.ToString(),
                    MessageCode = exception.ErrorCode,
                    MessageParameters = exception.Parameters,
                    ScreenOrientation = hardwareInfo.ScreenOrientation,
                    ScreenRotation = hardwareInfo.ScreenRotation
                }
            };
            // Both stay null when nothing has been persisted yet, because ?. skips ToApiResult on
            // a null entity.
            apiError.DeviceInfo = loggingPersistedService.GetDeviceInfo()?.ToApiResult();
            apiError.VersionInfo = loggingPersistedService.GetLatestSoftwareInfo()?.ToApiResult();
            apiError.CaseModel = BuildEncodedCaseModel();
            return apiError;
        }

        public static ApiErrorObject ConstructSimpleApiError(MagnumException exception, string stackTrace = null)
        {
            // Leaves the device, version, case model and screen fields unset, so it works without
            // the injected services.
            return new ApiErrorObject
            {
                ErrorObject = new CommunicationProtocol.MagnumError
                {
                    Timestamp = System.DateTime.Now,
                    Code = exception.GetType().Name,
                    Exception = Serialize(exception),
                    Message = exception.Message,
                    FullText = stackTrace ?? exception.ToString(),
                    MessageCode = exception.ErrorCode,
                    MessageParameters = exception.Parameters
                }
            };
        }

        public string BuildEncodedCaseModel()
        {
            // Null when no case is open; otherwise the model is serialized to JSON and passed
            // through ConvertToBase64.
            return caseContext.CurrentCaseModel == null ? null : JsonConvert.SerializeObject(caseContext.CurrentCaseModel).ConvertToBase64();
        }
    }
}
