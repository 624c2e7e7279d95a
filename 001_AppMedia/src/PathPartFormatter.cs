using System.IO;

namespace App.Media {
    /// <summary>
    /// Makes a name usable as one part of a file path: every character not allowed in a file
    /// name becomes '_'.
    /// </summary>
    internal static class PathPartFormatter {
        internal static string Format(string name) {
            foreach (char invalid in Path.GetInvalidFileNameChars())
                name = name.Replace(invalid, '_');
            return name;
        }
    }
}
