namespace ConetCommon.Utilities.Helpers
{
    using System.Security.Cryptography;

    /// <summary>
    /// AES helpers.
    /// </summary>
    public static class AesEncryptHelper
    {
        /// <summary>
        /// A new random IV of the block size.
        /// </summary>
        public static byte[] CreateIV(AESParameters parameters)
        {
            return RandomNumberGenerator.GetBytes(16);
        }

        /// <summary>
        /// Encrypts with the parameters' key, IV, mode and padding.
        /// </summary>
        public static byte[] Encrypt(byte[] data, AESParameters parameters)
        {
            using (var aes = Create(parameters))
            {
                return aes.EncryptCbc(data, parameters.IV, parameters.Padding);
            }
        }

        /// <summary>
        /// Decrypts with the parameters' key, IV, mode and padding.
        /// </summary>
        public static byte[] Decrypt(byte[] data, AESParameters parameters)
        {
            using (var aes = Create(parameters))
            {
                return aes.DecryptCbc(data, parameters.IV, parameters.Padding);
            }
        }

        private static Aes Create(AESParameters parameters)
        {
            var aes = Aes.Create();
            aes.Key = parameters.Key;
            return aes;
        }
    }
}
