/*
 * Throws MagnumInputLimitationException when input is longer than an allowed limit. The string and
 * stream overloads measure their input and pass the length to the nullable-length check.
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
            // A null length compares false under lifted operators, so absent input passes. The
            // limit goes into the exception and also into Parameters as [limitationType, limit].
            if (actualLength > allowedLength) throw new MagnumInputLimitationException(limitationType, allowedLength.ToString()) {Parameters = new []{limitationType, allowedLength.ToString()}};
        }

        public static void CheckInputLength(string content, long allowedLength, string limitationType)
        {
            CheckInputLength(content?.Length, allowedLength, limitationType);
        }

        public static void CheckInputLength(StreamReader stream, long allowedLength, string limitationType)
        {
            try
            {
                CheckInputLength(stream.BaseStream.Length, allowedLength, limitationType);
            }
            catch (MagnumInputLimitationException e)
            {
                // Rethrows the limit error so that the general catch below does not log and
                // swallow it.
                throw e;
            }
            catch (System.Exception ex)
            {
                // A stream whose length cannot be read, such as one that does not support seeking,
                // is only logged and is let through without a check.
                Logger.Warn(string.Format("Failed to get stream size! Error: {0}", ex));
            }
        }
    }
}
