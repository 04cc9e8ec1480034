using System;
using System.IO;

namespace aries.@extension
{
    public static class PathExtension
    {
        /// <summary>
        /// Gives the full path with one kind of directory separator and no trailing separator,
        /// for example "C:/agent/bin/../logs/" becomes "C:\agent\logs" on Windows. A root such as
        /// "C:\" or "/" keeps its separator. Surrounding blanks and double quotes are removed.
        /// Null stays null and an empty or blank value gives "", so an unset path stays unset. A
        /// value that cannot be resolved keeps its text, with only separators and the trailing
        /// separator changed.
        /// </summary>
        public static string NormalizePath(this string path)
        {
            if (path == null) return null;

            string text = path.Trim().Trim('"').Trim();
            if (text.Length == 0) return string.Empty;

            try
            {
                text = Path.GetFullPath(text);
            }
            catch (Exception)
            {
            }

            char separator = Path.DirectorySeparatorChar;
            text = text.Replace(Path.AltDirectorySeparatorChar, separator);

            int rootLength = 0;
            try
            {
                rootLength = Path.GetPathRoot(text)?.Length ?? 0;
            }
            catch (Exception)
            {
            }

            // Keep at least one character, so a lone separator stays as it is.
            int end = text.Length;
            while (end > rootLength && end > 1 && text[end - 1] == separator)
            {
                end--;
            }
            return text.Substring(0, end);
        }
    }
}
