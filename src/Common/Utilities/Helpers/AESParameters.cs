namespace ConetCommon.Utilities.Helpers
{
    using System.Security.Cryptography;

    /// <summary>
    /// AES settings with a key and IV.
    /// </summary>
    public class AESParameters
    {
        /// <summary>
        /// Keeps the key size, mode and padding.
        /// </summary>
        public AESParameters(KeySizeTypes keySize, CipherMode mode, PaddingMode padding)
        {
            this.KeySize = keySize;
            this.Mode = mode;
            this.Padding = padding;
        }

        /// <summary>
        /// Key sizes.
        /// </summary>
        public enum KeySizeTypes
        {
            AES_256,
        }

        public KeySizeTypes KeySize { get; }

        public CipherMode Mode { get; }

        public PaddingMode Padding { get; }

        public byte[] IV { get; set; }

        public byte[] Key { get; set; }

        /// <summary>
        /// An independent copy.
        /// </summary>
        public AESParameters Clone()
        {
            return new AESParameters(this.KeySize, this.Mode, this.Padding)
            {
                IV = (byte[])this.IV?.Clone(),
                Key = (byte[])this.Key?.Clone(),
            };
        }
    }
}
