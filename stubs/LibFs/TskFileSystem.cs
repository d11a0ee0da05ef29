// Stand-in for LibFs, the Sleuth Kit binding that SafeCP reads disks through. It hands on to
// DiscUtils: FAT and NTFS, on a disk or disk image with an MBR or GPT partition table or none.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using DiscUtils;
using DiscUtils.Streams;
using Microsoft.Win32.SafeHandles;

namespace LibFs
{
    /// <summary>
    /// One file system on a disk. Directories are found again by the address that it gave them
    /// when they were listed.
    /// </summary>
    public class TskFileSystem
    {
        private readonly DiscFileSystem fileSystem;
        private readonly List<DiscDirectoryInfo> directories = new List<DiscDirectoryInfo>();
        private readonly Dictionary<string, long> addresses = new Dictionary<string, long>();

        /// <summary>
        /// The partition's number on its disk, counted from 1.
        /// </summary>
        public int PartitionNumber { get; }

        /// <summary>
        /// For example "NTFS" or "FAT".
        /// </summary>
        public string TypeName { get; }

        static TskFileSystem()
        {
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Fat.FatFileSystem).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Ntfs.NtfsFileSystem).Assembly);
        }

        private TskFileSystem(DiscFileSystem fileSystem, int partitionNumber, string typeName)
        {
            this.fileSystem = fileSystem;
            PartitionNumber = partitionNumber;
            TypeName = typeName;
        }

        /// <summary>
        /// Opens every file system that is found on the physical disk (\\.\PHYSICALDRIVEn) or disk
        /// image at path.
        /// </summary>
        public static List<TskFileSystem> OpenDisk(string path)
        {
            Stream stream;
            if (path.StartsWith(@"\\.\"))
            {
                var device = new DeviceStream(path);
                stream = new AligningStream(SparseStream.FromStream(device, Ownership.Dispose), Ownership.Dispose, device.SectorSize);
            }
            else
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            var volumes = new VolumeManager(new DiscUtils.Raw.Disk(stream, Ownership.Dispose)).GetLogicalVolumes();
            var fileSystems = new List<TskFileSystem>();
            for (int i = 0; i < volumes.Length; ++i)
            {
                foreach (var info in FileSystemManager.DetectFileSystems(volumes[i]))
                {
                    var fileSystem = info.Open(volumes[i]);
                    // Hidden and system files are listed too, as the Sleuth Kit lists them.
                    if (fileSystem is DiscUtils.Ntfs.NtfsFileSystem ntfs)
                    {
                        ntfs.NtfsOptions.HideHiddenFiles = false;
                        ntfs.NtfsOptions.HideSystemFiles = false;
                    }
                    fileSystems.Add(new TskFileSystem(fileSystem, i + 1, info.Name));
                }
            }
            return fileSystems;
        }

        public TskDirectoryEntry OpenRootDirectory()
        {
            return new TskDirectoryEntry(this, fileSystem.Root);
        }

        /// <summary>
        /// The directory is found by its address alone.
        /// </summary>
        public TskDirectoryEntry OpenDirectory(long address, string parentPath, string name)
        {
            return new TskDirectoryEntry(this, directories[(int)address]);
        }

        internal long GetAddress(DiscDirectoryInfo directory)
        {
            if (!addresses.TryGetValue(directory.FullName, out long address))
            {
                address = directories.Count;
                directories.Add(directory);
                addresses.Add(directory.FullName, address);
            }
            return address;
        }

        /// <summary>
        /// A physical disk reports no length to FileStream, so it is asked for its geometry; its
        /// reads must be whole sectors, which the AligningStream around it sees to.
        /// </summary>
        private class DeviceStream : FileStream
        {
            private const int IOCTL_DISK_GET_DRIVE_GEOMETRY_EX = 0x700A0;

            private readonly long length;

            public int SectorSize { get; }

            public DeviceStream(string path) : base(Open(path), FileAccess.Read, 1)
            {
                // DISK_GEOMETRY_EX: BytesPerSector in the high half of the third 8 bytes, then
                // DiskSize.
                var geometry = new long[8];
                if (!DeviceIoControl(SafeFileHandle, IOCTL_DISK_GET_DRIVE_GEOMETRY_EX, IntPtr.Zero, 0, geometry, 64, out _, IntPtr.Zero))
                    throw new Win32Exception();
                SectorSize = (int)(geometry[2] >> 32);
                length = geometry[3];
            }

            private static SafeFileHandle Open(string path)
            {
                var handle = CreateFile(path, 0x80000000, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero);
                if (handle.IsInvalid)
                    throw new Win32Exception();
                return handle;
            }

            public override long Length => length;

            [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            private static extern SafeFileHandle CreateFile(string path, uint access, FileShare share, IntPtr security, FileMode mode, uint flags, IntPtr template);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool DeviceIoControl(SafeFileHandle device, int code, IntPtr input, int inputSize, [Out] long[] output, int outputSize, out int returned, IntPtr overlapped);
        }
    }
}
