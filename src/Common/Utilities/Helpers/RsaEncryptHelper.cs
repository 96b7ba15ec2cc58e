namespace ConetCommon.Utilities.Helpers
{
    using System.Security.Cryptography;

    /// <summary>
    /// RSA helpers.
    /// </summary>
    public static class RsaEncryptHelper
    {
        /// <summary>
        /// Makes a new key pair.
        /// </summary>
        public static void CreateKeys(int bits, ref RSAParameters publicKey, ref RSAParameters privateKey)
        {
            using (var rsa = RSA.Create(bits))
            {
                publicKey = rsa.ExportParameters(false);
                privateKey = rsa.ExportParameters(true);
            }
        }

        /// <summary>
        /// Decrypts with the private key, OAEP or PKCS#1 v1.5; null when it fails.
        /// </summary>
        public static byte[] DecryptToBytes(byte[] data, RSAParameters privateKey, bool oaep)
        {
            try
            {
                using (var rsa = RSA.Create(privateKey))
                {
                    return rsa.Decrypt(data, oaep ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
