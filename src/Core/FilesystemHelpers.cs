using System;
using Win32 = Alphaleonis.Win32;

namespace SafeCP.Core
{
    internal static class FilesystemHelpers
    {
        /// <summary>
        /// A failure is swallowed: the caller checks whether the directory exists afterwards.
        /// </summary>
        public static void TryCreateDirectory(string path)
        {
            try
            {
                Win32.Filesystem.Directory.CreateDirectory(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A failure is swallowed: the caller checks whether the source still exists afterwards.
        /// </summary>
        public static void TryFileMove(string source, string target)
        {
            try
            {
                Win32.Filesystem.File.Move(source, target);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For example, "dir\a.txt" with "[X]" gives "dir\a[X].txt".
        /// </summary>
        public static string AppendBeforeFileExtension(string path, string suffix)
        {
            var extension = System.IO.Path.GetExtension(path);
            return path.Substring(0, path.Length - extension.Length) + suffix + extension;
        }
    }
}
