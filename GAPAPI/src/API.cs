using System;
using System.IO;

namespace GAPAPI
{
    /// <summary>Where a GAP process is reached, and the kinds of file that GAP opens.</summary>
    public static class API
    {
        /// <summary>The address at which the GAP process with this id serves its WCF API.</summary>
        public static string Uri(int processId)
        {
            return $"net.pipe://localhost/GAPAPI-{processId}";
        }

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
