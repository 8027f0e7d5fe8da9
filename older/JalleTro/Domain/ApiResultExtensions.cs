/*
 * Maps stored log entities onto the objects sent in API error reports and log output. The three
 * ToApiResult overloads copy fields one to one, with two changes: the software-info timestamp is
 * converted to local time, and the error entry's comma-separated parameters become an array.
 */
using JalleTro.Core;
using static JalleTro.Core.CommunicationProtocol;

namespace JalleTro.Domain
{
    public static class ApiResultExtensions
    {
        public static VersionInfo ToApiResult(this SoftwareInfoEntity s)
        {
            // ToLocalTime treats a value of Unspecified kind as UTC, so a timestamp read back
            // without kind information is shifted by the device's offset.
            return new VersionInfo
            {
                TimeStamp = s.TimeStamp.ToLocalTime(),
                ApiVersion = s.ApiVersion,
                UiVersion = s.UiVersion,
                RulebaseName = s.RulebaseName,
                RulebaseVersion = s.RulebaseVersion,
                RulebaseUuid = s.RulebaseUuid,
                OsVersion = s.OsVersion
            };
        }

        public static MagnumError ToApiResult(this LogErrorLogEntity s)
        {
            // Code and Exception stay unset, and under the null-ignoring settings they are dropped
            // from the JSON.
            return new MagnumError
            {
                MessageCode = s.ErrorCode,
                Message = s.ErrorMessage,
                FullText = s.StackTrace,
                MessageParameters = s.Parameters?.Split(new []{','}),
                ScreenOrientation = s.ScreenOrientation,
                ScreenRotation = s.ScreenRotation
            };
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
