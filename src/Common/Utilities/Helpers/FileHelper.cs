namespace ConetCommon.Utilities.Helpers
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Reads a text file as rows of fields split at the separator.
        /// </summary>
        public static List<string[]> ReadSeparatedFile(string path, char separator)
        {
            return File.ReadAllLines(path).Select(line => line.Split(separator)).ToList();
        }
    }
}
