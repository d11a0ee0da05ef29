using System.Linq;

namespace SafeCP.Core
{
    /// <summary>
    /// Opens a physical disk or disk image and holds one root node for each file system on it.
    /// </summary>
    internal class DiskReader
    {
        /// <summary>
        /// Each root is named from its partition, for example "Partition 1 (NTFS)". Recover copies
        /// the root into a folder of that name.
        /// </summary>
        public Node[] Roots { get; }

        public DiskReader(string path)
        {
            Roots = LibFs.TskFileSystem.OpenDisk(path)
                .Select(fileSystem => new Node("Partition " + fileSystem.PartitionNumber + " (" + fileSystem.TypeName + ")", fileSystem))
                .ToArray();
        }
    }
}
