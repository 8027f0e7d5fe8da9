/*
 * Builds API error objects from exceptions with an optional stack trace, plus an encoded case
 * model string.
 */
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Exceptions;

namespace JalleTro.Services
{
    public interface IApiErrorFactory
    {
        ApiErrorObject ConstructApiError(MagnumException exception, string stackTrace = null);
        string BuildEncodedCaseModel();
    }
}
