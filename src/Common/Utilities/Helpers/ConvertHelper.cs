namespace ConetCommon.Utilities.Helpers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    /// <summary>
    /// Conversions to strings.
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// Decodes bytes with the given encoding.
        /// </summary>
        public static string ToString(byte[] bytes, Encoding encoding)
        {
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// The plain text of a secure string.
        /// </summary>
        public static string ToString(SecureString secure)
        {
            IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try
            {
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
