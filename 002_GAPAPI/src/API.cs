using System;
using System.IO;

namespace GAPAPI
{
    /// <summary>File kinds that GAP opens.</summary>
    public static class API
    {
        /// <summary>A GAP project file (.gap4).</summary>
        public static bool IsProjectFileName(string fileName)
        {
            return HasExtension(fileName, ".gap4");
        }

        /// <summary>A template that new projects are made from (.pr4, .bl4).</summary>
        public static bool IsTemplateFileName(string fileName)
        {
            return HasExtension(fileName, ".pr4") || HasExtension(fileName, ".bl4");
        }

        private static bool HasExtension(string fileName, string extension)
        {
            return string.Equals(Path.GetExtension(fileName), extension, StringComparison.OrdinalIgnoreCase);
        }
    }
}
