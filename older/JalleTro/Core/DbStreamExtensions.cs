/*
 * Wraps a DbStream in a UTF-8 writer or reader that writes no byte-order mark and does not detect
 * one, with a buffer of 1024 × 507 unless another size is given.
 */
using System.IO;
using System.Text;

namespace JalleTro.Core
{
    public static class DbStreamExtensions
    {
        private const int defaultSize = 1024 * 507; // 507 Kb bufferSize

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
