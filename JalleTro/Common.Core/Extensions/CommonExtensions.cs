using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using JalleTro.Core;

namespace Common.Core.Extensions
{
    public static class CommonExtensions
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Base64 of the text's UTF-8 bytes.
        /// </summary>
        public static string ConvertToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The UTF-8 text encoded by ConvertToBase64; throws FormatException for invalid Base64.
        /// </summary>
        public static string ConvertFromBase64(this string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// A byte count as readable text in binary units, e.g. 512 gives "512 B" and 1572864
        /// gives "1.5 MB".
        /// </summary>
        public static string GetStringFromBytes(this long bytes)
        {
            double size = bytes;
            var unit = 0;
            while (Math.Abs(size) >= 1024 && unit < SizeUnits.Length - 1)
            {
                size /= 1024;
                unit++;
            }

            return size.ToString("0.##", CultureInfo.InvariantCulture) + " " + SizeUnits[unit];
        }

        /// <summary>
        /// The export name of the API method this call runs under, or null outside an API call.
        /// </summary>
        public static string GetApiMethodName()
        {
            return FindExportedCaller();
        }

        /// <summary>
        /// Lowercase hexadecimal MD5 of the file's content.
        /// </summary>
        public static string GetMD5HashFromFile(this string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return ComputeMD5(stream);
            }
        }

        /// <summary>
        /// Lowercase hexadecimal MD5 of the stream from its current position to the end. A
        /// seekable stream is put back where it was, so it can still be read afterwards; any
        /// other stream is consumed.
        /// </summary>
        public static string GetMD5HashFromStream(this Stream stream)
        {
            var position = stream.CanSeek ? stream.Position : 0;
            var hash = ComputeMD5(stream);
            if (stream.CanSeek)
            {
                stream.Position = position;
            }

            return hash;
        }

        private static string ComputeMD5(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                return Convert.ToHexStringLower(md5.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Walks up the call stack to the nearest method that carries ExportAttribute, the
        /// entry point the host called. In optimized code the JIT may have inlined that method
        /// into its caller; its frame is then missing and the result is null.
        /// </summary>
        private static string FindExportedCaller()
        {
            foreach (var frame in new StackTrace().GetFrames())
            {
                var export = frame.GetMethod()?.GetCustomAttribute<ExportAttribute>(false);
                if (export != null)
                {
                    return export.Name;
                }
            }

            return null;
        }
    }
}
