/*
 * Sets out diagnostic logging: startup and software version records, error logging, saving errors
 * reported by the UI, and reading all records into one model.
 */
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Domain;

namespace JalleTro.Core
{
    public interface ILoggingManagementService
    {
        void LogStartup(string uiVersion, string apiVersion);

        void LogError(ApiErrorObject apiError);
        
        void LogSoftwareInfo(string uiVersion, string apiVersion);

        ApiErrorObject SaveErrorFromUI(string message, string errorCode, string stackTrace);

        LogOutputModel GetAllLogRecords();
    }
}
