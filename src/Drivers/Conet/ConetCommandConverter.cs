namespace Conet.Drivers.Conet
{
    using System.Text;
    using global::Conet.Types;

    /// <summary>
    /// Maps the device's character codes to encodings.
    /// </summary>
    public static class ConetCommandConverter
    {
        static ConetCommandConverter()
        {
            // Shift_JIS is not in .NET's default set of encodings.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Encoding of a character code.
        /// </summary>
        public static Encoding GetEncoding(ConetEnums.CharacterCodes code)
        {
            return Encoding.GetEncoding("shift_jis");
        }
    }
}
