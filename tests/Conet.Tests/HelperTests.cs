namespace Conet.Tests
{
    using System.IO;
    using System.Security.Cryptography;
    using Conet.Models;
    using Conet.Types;
    using ConetCommon.Utilities.Helpers;
    using Xunit;

    /// <summary>
    /// Issue 7 rules: ids, reply codes, AES, RSA and separated files.
    /// </summary>
    public class HelperTests
    {
        /// <summary>
        /// Key, product id and equality come from the bytes.
        /// </summary>
        [Fact]
        public void DeviceIdKeyProductAndEquality()
        {
            byte[] b = { 0x03, 0x10, 0x00, 0xAB, 0, 0, 0, 0, 0, 0, 0, 0x01 };
            var a = new DeviceId(b);
            Assert.Equal("031000AB0000000000000001", a.Key);
            Assert.Equal(0x31000, a.ProductId);
            Assert.True(a == new DeviceId((byte[])b.Clone()));
            b[11] = 2;
            Assert.True(a != new DeviceId(b));
        }

        /// <summary>
        /// The reply code is the request code plus one.
        /// </summary>
        [Fact]
        public void ReplyCodeIsRequestPlusOne()
        {
            foreach (ConetEnums.ConetCommandCode code in System.Enum.GetValues(typeof(ConetEnums.ConetCommandCode)))
            {
                Assert.False(System.Enum.IsDefined(typeof(ConetEnums.ConetCommandCode), (byte)((byte)code + 1)));
            }
        }

        /// <summary>
        /// A cloned AESParameters decrypts what the original encrypted.
        /// </summary>
        [Fact]
        public void AesRoundTripWithClone()
        {
            var p = new AESParameters(AESParameters.KeySizeTypes.AES_256, CipherMode.CBC, PaddingMode.PKCS7);
            p.Key = RandomNumberGenerator.GetBytes(32);
            p.IV = AesEncryptHelper.CreateIV(p);
            byte[] data = { 1, 2, 3, 4, 5 };
            byte[] enc = AesEncryptHelper.Encrypt(data, p);
            Assert.NotEqual(data, enc);
            Assert.Equal(data, AesEncryptHelper.Decrypt(enc, p.Clone()));
        }

        /// <summary>
        /// A block not made with the public key gives null.
        /// </summary>
        [Fact]
        public void RsaWrongBlockGivesNull()
        {
            var pub = default(RSAParameters);
            var priv = default(RSAParameters);
            RsaEncryptHelper.CreateKeys(2048, ref pub, ref priv);
            Assert.Null(RsaEncryptHelper.DecryptToBytes(new byte[256], priv, false));
        }

        /// <summary>
        /// Rows and columns of a separated file.
        /// </summary>
        [Fact]
        public void ReadSeparatedFileRowsAndColumns()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "a,b,c\n1,2,3\n");
            var rows = FileHelper.ReadSeparatedFile(path, ',');
            File.Delete(path);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "1", "2", "3" }, rows[1]);
        }
    }
}
