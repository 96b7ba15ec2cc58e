namespace ConetCommon.Utilities.Helpers
{
    using System.Security.Cryptography;

    /// <summary>
    /// RSA public key formats.
    /// </summary>
    public static class RsaPublicKeyConverter
    {
        /// <summary>
        /// The public key as a PKCS#1 RSAPublicKey DER.
        /// </summary>
        public static byte[] ToPkcs1DerFormat(RSAParameters publicKey)
        {
            using (var rsa = RSA.Create(publicKey))
            {
                return rsa.ExportRSAPublicKey();
            }
        }
    }
}
