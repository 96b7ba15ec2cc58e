namespace ConetCommon.Utilities.Helpers
{
    using System.Security.Cryptography;

    /// <summary>
    /// Hash helpers.
    /// </summary>
    public static class HashAlgorithmHelper
    {
        /// <summary>
        /// Hash algorithms.
        /// </summary>
        public enum HashAlgorithmTypes
        {
            SHA256,
        }

        /// <summary>
        /// Digest of the bytes.
        /// </summary>
        public static byte[] ComputeHashToBytes(byte[] data, HashAlgorithmTypes type)
        {
            return SHA256.HashData(data);
        }
    }
}
