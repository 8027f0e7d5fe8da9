/*
 * Converts persisted log entities into the protocol objects the API sends, copying fields one to
 * one; each extension stands alone and keeps no state. Stored timestamps are turned into local
 * time on the way out.
 */
using static JalleTro.Core.CommunicationProtocol;

namespace JalleTro.Domain
{
    public static class ApiResultExtensions
    {
        public static VersionInfo ToApiResult(this SoftwareInfoEntity s)
        {
            return new VersionInfo
            {
                TimeStamp = s.TimeStamp.ToLocalTime(),
                ApiVersion = s.ApiVersion,
                UiVersion = s.UiVersion,
                RulebaseName = s.RulebaseName,
                RulebaseVersion = s.RulebaseVersion,
                RulebaseUuid = s.RulebaseUuid,
                RulebaseHash = s.RulebaseHash,
                OsVersion = s.OsVersion
            };
        }

        public static MagnumError ToApiResult(this LogErrorLogEntity s)
        {
            var o = new MagnumError();
            // ToLocalTime treats a stored value of unspecified kind as UTC, which matches the
            // UtcNow cutoffs the repositories use for retention.
            o.Timestamp = s.TimeStamp.ToLocalTime();
            o.MessageCode = s.ErrorCode;
            o.Message = s.ErrorMessage;
            o.FullText = s.StackTrace;
            o.RulebaseUuid = s.RulebaseUuid;
            // The stored comma-joined text becomes an array, so "a,b" yields ["a","b"]; a null
            // column stays null instead of throwing.
            o.MessageParameters = s.Parameters?.Split(',');
            o.ScreenOrientation = s.ScreenOrientation;
            o.ScreenRotation = s.ScreenRotation;
            o.ApiMethod = s.ApiMethod;
            o.MethodArguments = s.MethodArguments;
            o.CaseModel = s.CaseModel;
            return o;
        }

        public static DeviceInfo ToApiResult(this DeviceInfoEntity s)
        {
            return new DeviceInfo
            {
                UniqueId = s.UniqueId,
                Model = s.Model,
                Manufacturer = s.Manufacturer,
                Platform = s.Platform,
                Idiom = s.Idiom,
                DeviceName = s.DeviceName,
                ScreenWidth = s.ScreenWidth,
                ScreenHeight = s.ScreenHeight,
                ScreenDensity = s.ScreenDensity
            };
        }
    }
}
