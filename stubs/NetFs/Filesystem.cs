// Stand-in for NetFs.Win32.Filesystem, the long-path Win32 file API that Recover copies through.
// It hands on to System.IO.
using System;
using System.IO;

namespace NetFs.Win32.Filesystem
{
    public static class Path
    {
        public static string Combine(string[] paths) => System.IO.Path.Combine(paths);
    }

    public static class Directory
    {
        public static bool Exists(string path) => System.IO.Directory.Exists(path);
        public static void CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);
        public static void SetCreationTimeUtc(string path, DateTime time) => System.IO.Directory.SetCreationTimeUtc(path, time);
        public static void SetLastWriteTimeUtc(string path, DateTime time) => System.IO.Directory.SetLastWriteTimeUtc(path, time);
        public static void SetLastAccessTimeUtc(string path, DateTime time) => System.IO.Directory.SetLastAccessTimeUtc(path, time);
    }

    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);
        public static long GetSize(string path) => new FileInfo(path).Length;
        public static Stream Create(string path) => System.IO.File.Create(path);
        public static void Move(string source, string target) => System.IO.File.Move(source, target);
        public static void SetCreationTimeUtc(string path, DateTime time) => System.IO.File.SetCreationTimeUtc(path, time);
        public static void SetLastWriteTimeUtc(string path, DateTime time) => System.IO.File.SetLastWriteTimeUtc(path, time);
        public static void SetLastAccessTimeUtc(string path, DateTime time) => System.IO.File.SetLastAccessTimeUtc(path, time);
    }
}
