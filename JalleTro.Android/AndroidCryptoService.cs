using System.Security.Cryptography;
using System.Text;
using Common.Core;

namespace JalleTro.Core.Android
{
    /// <summary>
    /// SHA-1 of the UTF-8 bytes of a text, as lower-case hex (40 characters).
    /// </summary>
    public class AndroidCryptoService : ICryptoService
    {
        public string ComputeSha1(string text)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }
    }
}
