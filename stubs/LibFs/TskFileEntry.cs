// Stand-in for LibFs (see TskFileSystem.cs): a file, handed on to DiscUtils.
using System;
using DiscUtils;

namespace LibFs
{
    public class TskFileEntry
    {
        internal DiscFileInfo Info { get; }

        internal TskFileEntry(DiscFileInfo info)
        {
            Info = info;
        }

        public string Name => Info.Name;
        public long Size => Info.Length;
        public DateTime CreationTime => Info.CreationTimeUtc;
        public DateTime LastWriteTime => Info.LastWriteTimeUtc;
        public DateTime LastAccessTime => Info.LastAccessTimeUtc;
    }
}
