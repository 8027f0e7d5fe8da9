/*
 * Builds an ApiErrorObject from a MagnumException, with an optional stack trace that defaults to
 * null.
 */
using static JalleTro.Core.CommunicationProtocol;
using JalleTro.Exceptions;

namespace JalleTro.Services
{
    public interface IApiErrorFactory
    {
        ApiErrorObject ConstructApiError(MagnumException exception, string stackTrace = null);
    }
}
