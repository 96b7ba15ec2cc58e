namespace ConetCommon.Utilities.Helpers
{
    using System;

    /// <summary>
    /// Byte array helpers.
    /// </summary>
    public static class ByteHelper
    {
        /// <summary>
        /// Copies length bytes from offset.
        /// </summary>
        public static byte[] GetSubArray(byte[] source, long offset, long length)
        {
            var result = new byte[length];
            Array.Copy(source, offset, result, 0, length);
            return result;
        }
    }
}
