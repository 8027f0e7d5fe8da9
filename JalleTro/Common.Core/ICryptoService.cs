namespace Common.Core
{
    /// <summary>
    /// Hashes used in submitted data.
    /// </summary>
    public interface ICryptoService
    {
        /// <summary>
        /// The SHA-1 digest of the text's UTF-8 bytes, as lowercase hexadecimal (40 characters).
        /// </summary>
        string ComputeSha1(string text);
    }
}
