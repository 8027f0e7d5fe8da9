/*
 * Wraps a DbStream in a UTF-8 text writer or reader that uses no byte order mark, with a large
 * default buffer that callers can override.
 */
using System.IO;
using System.Text;

namespace JalleTro.Core
{
    public static class DbStreamExtensions
    {
        private const int defaultSize = 519168;

        public static StreamWriter ToStreamWriter(this DbStream stream, int bufferSize = defaultSize)
        {
            return new StreamWriter(stream, new UTF8Encoding(false), bufferSize);
        }

        public static StreamReader ToStreamReader(this DbStream stream, int bufferSize = defaultSize)
        {
            return new StreamReader(stream, new UTF8Encoding(false), false, bufferSize);
        }
    }
}
