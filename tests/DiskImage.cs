using System;
using System.IO;
using DiscUtils;
using DiscUtils.Fat;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using DiscUtils.Streams;

namespace SafeCP.Tests
{
    /// <summary>
    /// A small disk image in a temporary file, deleted on Dispose.
    /// </summary>
    internal sealed class DiskImage : IDisposable
    {
        public string Path { get; } = System.IO.Path.GetTempFileName();

        /// <summary>
        /// An MBR disk whose first partition is FAT and second NTFS; fill writes the same files
        /// into each.
        /// </summary>
        public static DiskImage WithFatAndNtfs(Action<DiscFileSystem> fill)
        {
            var image = new DiskImage();
            using (var stream = File.Open(image.Path, FileMode.Open, FileAccess.ReadWrite))
            {
                var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 64 * 1024 * 1024);
                var table = BiosPartitionTable.Initialize(disk);
                table.Create(24 * 1024 * 1024, WellKnownPartitionType.WindowsFat, false);
                table.Create(24 * 1024 * 1024, WellKnownPartitionType.WindowsNtfs, false);
                var volumes = new VolumeManager(disk).GetLogicalVolumes();
                using (var fat = FatFileSystem.FormatPartition(disk, 0, "FAT"))
                    fill(fat);
                using (var ntfs = NtfsFileSystem.Format(volumes[1], "NTFS"))
                    fill(ntfs);
            }
            return image;
        }

        public void Dispose()
        {
            File.Delete(Path);
        }
    }
}
