/*
 * Declares the logging entry points: startup logging, error logging from the API and UI, software
 * info, current-API registration and a full log read-out.
 */
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Domain;

namespace JalleTro.Core
{
    public interface ILoggingManagementService
    {
        void LogStartup(string uiVersion, string apiVersion);

        void LogError(ApiErrorObject apiError);

        void LogSoftwareInfo(string uiVersion, string apiVersion, string rulebaseHash);

        void RegisterCurrentApi(string name, string args);

        ApiErrorObject SaveErrorFromUI(string message, string errorCode, string stackTrace);

        LogOutputModel GetAllLogRecords();
    }
}
