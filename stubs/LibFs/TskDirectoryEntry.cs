// Stand-in for LibFs (see TskFileSystem.cs): a directory, handed on to DiscUtils.
using System;
using System.Linq;
using DiscUtils;

namespace LibFs
{
    public class TskDirectoryEntry
    {
        private readonly TskFileSystem fileSystem;
        private readonly DiscDirectoryInfo info;

        internal TskDirectoryEntry(TskFileSystem fileSystem, DiscDirectoryInfo info)
        {
            this.fileSystem = fileSystem;
            this.info = info;
        }

        public string Name => info.Name;
        public long Address => fileSystem.GetAddress(info);
        public DateTime CreationTime => info.CreationTimeUtc;
        public DateTime LastWriteTime => info.LastWriteTimeUtc;
        public DateTime LastAccessTime => info.LastAccessTimeUtc;

        public void GetEntries(out TskDirectoryEntry[] directories, out TskFileEntry[] files)
        {
            // DiscUtils lists no "." or ".." entries.
            directories = info.GetDirectories().Select(d => new TskDirectoryEntry(fileSystem, d)).ToArray();
            files = info.GetFiles().Select(f => new TskFileEntry(f)).ToArray();
        }
    }
}
