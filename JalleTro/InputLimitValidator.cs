/*
 * Rejects input longer than a limit by throwing MagnumInputLimitationException; the string and
 * stream overloads reduce to the length overload.
 */
using System.IO;
using Common.Core.Logging;
using JalleTro.Exceptions;

namespace JalleTro
{
    public class InputLimitValidator
    {
        private static readonly ILogger Logger = LogManager.GetLogger<InputLimitValidator>();

        public static void CheckInputLength(long? actualLength, long allowedLength, string limitationType)
        {
            // This is a lifted comparison, so a null length is never greater and null input
            // passes; with allowedLength 100, a length of 101 throws and 100 passes.
            if (actualLength > allowedLength)
            {
                throw new MagnumInputLimitationException(limitationType, allowedLength.ToString())
                {
                    Parameters = new[] { limitationType, allowedLength.ToString() }
                };
            }
        }

        public static void CheckInputLength(string content, long allowedLength, string limitationType)
        {
            CheckInputLength(content?.Length, allowedLength, limitationType);
        }

        public static void CheckInputLength(StreamReader stream, long allowedLength, string limitationType)
        {
            // If the stream's length cannot be read, the check is skipped with a warning, while a
            // limit breach still propagates to the caller.
            try
            {
                CheckInputLength(stream.BaseStream.Length, allowedLength, limitationType);
            }
            catch (MagnumInputLimitationException e)
            {
                throw e;
            }
            catch (System.Exception e)
            {
                Logger.Warn($"Failed to get stream size! Error: {e}");
            }
        }
    }
}
