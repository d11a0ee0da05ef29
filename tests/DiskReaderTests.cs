using System;
using System.IO;
using System.Linq;
using DiscUtils;
using SafeCP.Core;
using Xunit;

namespace SafeCP.Tests
{
    public class DiskReaderTests
    {
        internal static readonly DateTime Written = new DateTime(2020, 5, 17, 8, 30, 0, DateTimeKind.Utc);
        internal static readonly byte[] Photo = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

        internal static void Fill(DiscFileSystem fileSystem)
        {
            fileSystem.CreateDirectory(@"bdir");
            fileSystem.CreateDirectory(@"adir\nested");
            Write(fileSystem, @"adir\nested\deep.txt", new byte[10]);
            Write(fileSystem, @"adir\note.txt", new byte[5]);
            Write(fileSystem, @"bdir\inside.txt", new byte[20]);
            Write(fileSystem, @"zeta.txt", new byte[1536]);
            Write(fileSystem, @"photo.jpg", Photo);
            Write(fileSystem, @"alpha.bin", new byte[1]);
            fileSystem.SetLastWriteTimeUtc(@"zeta.txt", Written);
            fileSystem.SetAttributes(@"alpha.bin", FileAttributes.Hidden | FileAttributes.System);
        }

        private static void Write(DiscFileSystem fileSystem, string path, byte[] data)
        {
            using (var stream = fileSystem.OpenFile(path, FileMode.Create, FileAccess.Write))
                stream.Write(data, 0, data.Length);
        }

        [Fact]
        public void BrowsesEachFileSystemAsMainWindowDoes()
        {
            using (var image = DiskImage.WithFatAndNtfs(Fill))
            {
                var reader = new DiskReader(image.Path);

                Assert.Equal(new[] { "Partition 1 (FAT)", "Partition 2 (NTFS)" }, reader.Roots.Select(r => r.Name));
                foreach (var root in reader.Roots)
                {
                    // NTFS holds a hidden system folder of its own.
                    root.EnsureChildrenLoaded();
                    var children = root.Children.Where(n => n.Name != "System Volume Information").ToList();
                    Assert.Equal(new[] { "adir", "bdir", "alpha.bin", "photo.jpg", "zeta.txt" }, children.Select(n => n.Name));
                    Assert.Equal(root.Directories.Count + 3, root.Children.Count);

                    var adir = children[0];
                    adir.EnsureChildrenLoaded();
                    Assert.Equal(new[] { "nested", "note.txt" }, adir.Children.Select(n => n.Name));
                    var nested = adir.Children[0];
                    nested.EnsureChildrenLoaded();
                    Assert.Equal(@"\" + root.Name + @"\adir\nested\deep.txt", Assert.Single(nested.Children).Path);

                    // An unloaded folder keeps its expander in the folder tree.
                    adir.EnsureChildrenUnloaded();
                    Assert.Same(Node.PlaceholderNode, Assert.Single(adir.Directories));

                    var zeta = children[4];
                    Assert.Equal(1536, zeta.Length);
                    Assert.Equal("1.5 KB", zeta.LengthString);
                    Assert.Equal("", nested.LengthString);
                    Assert.Equal(Written, zeta.ModifiedTimeStamp.ToUniversalTime());
                    Assert.False(zeta.IsFileImage);

                    var photo = children[3];
                    Assert.True(photo.IsFileImage);
                    using (var stream = photo.OpenStream())
                    {
                        var data = new byte[stream.Length];
                        Assert.Equal(data.Length, stream.Read(data, 0, (int)stream.Length));
                        Assert.Equal(Photo, data);
                    }
                }
            }
        }

        [Fact]
        public void DiskWithoutFileSystemHasNoRoots()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[1024 * 1024]);
                Assert.Empty(new DiskReader(path).Roots);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
