/*
 * Models one entry of a file system read through the LibFs wrappers as a tree node that UI
 * bindings can watch through PropertyChanged. A root is built from a file system and a name, and
 * each directory node reads its entries lazily. EnsureChildrenLoaded swaps a shared placeholder
 * child for real directory and file nodes, and EnsureChildrenUnloaded puts the placeholder back.
 * Check state is tri-state: UpdateChildren pushes a value down the loaded subtree, and
 * UpdateAncestors recomputes each ancestor from its children. New children copy their parent's
 * check state when they are loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace SafeCP.Core
{
    internal class Node : INotifyPropertyChanged
    {
        private static List<string> FileAudioExts = new List<string>() { ".aif", ".cda", ".ogg", ".mp3", ".wav", ".wma", ".midi", ".mid", ".aac", ".mpa" };
        private static List<string> FileBin = new List<string>() { ".dll", ".ocx", ".bin", ".dat", ".ico", ".cur", ".sys", ".chm" };
        private static List<string> FileExeExts = new List<string>() { ".exe", ".com", ".bat", ".cmd", ".cpl", ".msi", ".ps1" };
        private static List<string> FileImageExts = new List<string>() { ".bmp", ".dib", ".gif", ".ico", ".jpg", ".jpeg", ".jp2", ".pbm", ".png", ".rle", ".tga", ".tif", ".tiff", ".dng", ".cr2", ".crw", ".raf", ".dcr", ".mrw", ".nef", ".orf", ".pef", ".srf" };
        private static List<string> FileIsoExts = new List<string>() { ".dmg", ".iso", ".toast", ".vcd" };
        private static List<string> FilePdfExts = new List<string>() { ".pdf", ".ps" };
        private static List<string> FileRtfExts = new List<string>() { ".rtf", ".doc", ".docx" };
        private static List<string> FileTableExts = new List<string>() { ".csv", ".xls", ".xlsx" };
        private static List<string> FileTextExts = new List<string>() { ".txt", ".ini", ".log", ".sql" };
        private static List<string> FileVideoExts = new List<string>() { ".mp4", ".wmv", ".avi", ".3gp", ".mov", ".mpg", ".mpeg", ".mkv", ".m4v", ".flv" };
        private static List<string> FileWebExts = new List<string>() { ".url", ".htm", ".html", ".xml" };
        private static List<string> FileZipExts = new List<string>() { ".7z", ".arj", ".rar", ".tar.gz", ".tgz", ".z", ".zip", ".cab", ".tar" };

        /// <summary>
        /// One shared instance is put into Children and Directories of unloaded directories.
        /// UpdateChildren recognises it by reference and skips it, so its check state is never
        /// changed through the tree.
        /// </summary>
        public static readonly Node PlaceholderNode = new Node();
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Slash-separated path relative to the root, with no leading or trailing slash except what
        /// the root name itself holds.
        /// </summary>
        public string RawPath { get; }
        private LibFs.TskFileSystem FileSystem { get; }
        private LibFs.TskDirectoryEntry Directory { get; }

        private LibFs.TskFileEntry File { get; }

        public string Name { get; }
        public Node Parent { get; }
        public List<Node> Children { get; } = new List<Node>();
        public List<Node> Files { get; } = new List<Node>();
        public List<Node> Directories { get; } = new List<Node>();
        /// <summary>
        /// Set only by the file constructor, so it stays 0 for directories, the root and the
        /// placeholder.
        /// </summary>
        public long Length { get; }

        /// <summary>
        /// Example: RawPath "vol/a/b.txt" becomes "\vol\a\b.txt".
        /// </summary>
        public string Path => "\\" + RawPath.Replace("/", "\\");

        /// <summary>
        /// When neither a file nor a directory entry is held, as for the root and the placeholder,
        /// the current time is returned. The same applies to the two timestamps below.
        /// </summary>
        public DateTime CreatedTimeStamp => File != null ? File.CreationTime :
            Directory != null ? Directory.CreationTime : DateTime.Now;

        public DateTime ModifiedTimeStamp => File != null ? File.LastWriteTime :
            Directory != null ? Directory.LastWriteTime : DateTime.Now;

        public DateTime AccessedTimeStamp => File != null ? File.LastAccessTime :
            Directory != null ? Directory.LastAccessTime : DateTime.Now;

        public bool IsChildrenLoaded { get; private set; } = false;

        public bool IsRoot { get { return Parent == null; } }
        /// <summary>
        /// The root and the placeholder both have no parent, so both count as directories here.
        /// </summary>
        public bool IsDirectory { get { return Parent == null || Directory != null; } }
        public bool IsFile { get { return File != null; } }

        private bool IsExt(List<string> list, string name)
        {
            // Uses the lowercased extension of the node's own Name. For example, "Photo.JPG" gives
            // ".jpg", which is in the image list.
            var ext = System.IO.Path.GetExtension(Name).ToLower();
            return list.Contains(ext);
        }

        private bool __FUTURE_IsExt(List<string> list, string name)
        {
            return false;
        }

        public bool IsFileAudio { get { return __FUTURE_IsExt(FileAudioExts, Name); } }
        public bool IsFileBin { get { return __FUTURE_IsExt(FileBin, Name); } }
        public bool IsFileExe { get { return __FUTURE_IsExt(FileExeExts, Name); } }
        public bool IsFileImage { get { return IsExt(FileImageExts, Name); } }
        public bool IsFileIso { get { return __FUTURE_IsExt(FileIsoExts, Name); } }
        public bool IsFilePdf { get { return __FUTURE_IsExt(FilePdfExts, Name); } }
        public bool IsFileRtf { get { return __FUTURE_IsExt(FileRtfExts, Name); } }
        public bool IsFileTable { get { return __FUTURE_IsExt(FileTableExts, Name); } }
        public bool IsFileText { get { return __FUTURE_IsExt(FileTextExts, Name); } }
        public bool IsFileVideo { get { return __FUTURE_IsExt(FileVideoExts, Name); } }
        public bool IsFileWeb { get { return __FUTURE_IsExt(FileWebExts, Name); } }
        public bool IsFileZip { get { return __FUTURE_IsExt(FileZipExts, Name); } }

        public string LengthString
        {
            get
            {
                // Directories show an empty size rather than "0".
                return IsDirectory ? "" : PresentationHelpers.GetByteSizeText(Length, false);
            }
        }

        public string LengthStringInBytes
        {
            get
            {
                // "N0" uses the current culture's group separators and no decimals. For example,
                // 1234567 becomes "1,234,567" in en-US.
                return Length.ToString("N0");
            }
        }

        public string RecoverMenuItemText
        {
            get
            {
                return "Recover '" + Name + "'...";
            }
        }

        #region Selected

        /// <summary>
        /// Assigning through this setter raises no event. Only Select notifies listeners.
        /// </summary>
        public bool IsSelected { get; set; }

        public void Select()
        {
            IsSelected = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
        }

        #endregion

        #region Expanded

        public bool IsExpanded { get; set; }

        public void Expand()
        {
            IsExpanded = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
        }

        /// <summary>
        /// Raises the notification for the current IsExpanded value without changing it. This lets
        /// a value assigned through the plain setter reach listeners.
        /// </summary>
        public void UpdateExpandedBinding()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
        }

        #endregion

        #region SelectSecondary

        public bool IsSelectedSecondary { get; set; }

        public void SelectSecondary()
        {
            IsSelectedSecondary = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelectedSecondary"));
        }
        #endregion

        #region Checked Event

        public bool? IsChecked { get; protected set; }

        public void SetIsChecked(bool? isChecked)
        {
            IsChecked = isChecked;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked"));
        }

        /// <summary>
        /// The flags start from this node's own state and are only ever cleared, never set again,
        /// while climbing. A node that is null, or any child that is null or mixed, makes the level
        /// above null. Each ancestor becomes true only if this node and all children at every level
        /// so far are true. Example: if this node is checked and a sibling is unchecked, both flags
        /// end up false, so the parent and every ancestor above it become null.
        /// </summary>
        public void UpdateAncestors()
        {
            var node = this;

            bool isChecked = node.IsChecked ?? false;
            bool isUnchecked = !(node.IsChecked ?? true);

            node = node.Parent;
            while (node != null)
            {
                foreach (var child in node.Children)
                {
                    if (child.IsChecked == null)
                    {
                        isChecked = isUnchecked = false;
                    }
                    else
                    {
                        if (child.IsChecked == true)
                        {
                            isUnchecked = false;
                        }
                        else
                        {
                            isChecked = false;
                        }
                    }
                }

                if (isChecked)
                {
                    node.SetIsChecked(true);
                }
                else if (isUnchecked)
                {
                    node.SetIsChecked(false);
                }
                else
                {
                    node.SetIsChecked(null);
                }

                node = node.Parent;
            }
        }

        /// <summary>
        /// Works depth-first over the children already loaded only. Children not yet loaded pick up
        /// the value later from their parent in EnsureChildrenLoaded.
        /// </summary>
        public void UpdateChildren(bool isChecked)
        {
            foreach (var child in Children)
            {
                if (child != PlaceholderNode)
                {
                    child.SetIsChecked(isChecked);
                    child.UpdateChildren(isChecked);
                }
            }
        }

        #endregion

        /// <summary>
        /// Used only for PlaceholderNode. It has no file system, entry or parent.
        /// </summary>
        private Node()
        {
            RawPath = "";
            Name = "";
            Parent = null;
            IsChecked = false;
        }

        public Node(Node parent, LibFs.TskFileEntry file)
        {
            FileSystem = parent.FileSystem;
            File = file;
            Name = file.Name;
            Parent = parent;
            // Trim removes the leading slash when the parent's RawPath is empty. For example, "" +
            // "/" + "a" gives "a" and not "/a".
            RawPath = (parent.RawPath + "/" + file.Name).Trim('/');
            Length = file.Size;
            IsChecked = false;
        }

        public Node(Node parent, LibFs.TskDirectoryEntry directory)
        {
            FileSystem = parent.FileSystem;
            Directory = directory;
            Name = directory.Name;
            Parent = parent;
            RawPath = (parent.RawPath + "/" + directory.Name).Trim('/');
            // A new directory starts with the placeholder so that it looks expandable before its
            // entries are read.
            Directories.Add(PlaceholderNode); // Placeholder so to draw the expanding arrow
            Children.Add(PlaceholderNode); // Placeholder so to draw the expanding arrow
            IsChecked = false;
        }

        public Node(string name, LibFs.TskFileSystem fileSystem)
        {
            FileSystem = fileSystem;
            Name = name;
            Parent = null;
            RawPath = name;
            Directories.Add(PlaceholderNode); // Placeholder so to draw the expanding arrow
            Children.Add(PlaceholderNode); // Placeholder so to draw the expanding arrow
            IsChecked = false;
        }

        /// <summary>
        /// Files and the placeholder also end up marked as loaded, with their lists left unchanged.
        /// If opening the directory returns null, the node is still marked loaded and keeps only
        /// its placeholder, so it is not retried until EnsureChildrenUnloaded runs.
        /// </summary>
        public void EnsureChildrenLoaded()
        {
            if (!IsChildrenLoaded)
            {
                if (IsDirectory)
                {
                    // A non-root directory is reopened by its address together with the parent's
                    // path and its own name.
                    LibFs.TskDirectoryEntry directory = IsRoot ? FileSystem.OpenRootDirectory() : FileSystem.OpenDirectory(Directory.Address, Parent.RawPath, Directory.Name);
                    if (directory != null)
                    {                   
                        var directories = new List<Node>();
                        LibFs.TskDirectoryEntry[] rawDirectories;
                        LibFs.TskFileEntry[] rawFiles;
                        directory.GetEntries(out rawDirectories, out rawFiles);
                        
                        foreach (var rawDirectory in rawDirectories)
                        {
                            var node = new Node(this, rawDirectory);
                            // The child copies the parent's state, which may be null. No event is
                            // raised because nothing is subscribed to the new node yet.
                            node.IsChecked = IsChecked;
                            directories.Add(node);
                        }

                        var files = new List<Node>();
                        foreach (var rawFile in rawFiles)
                        {
                            var node = new Node(this, rawFile);
                            node.IsChecked = IsChecked;
                            files.Add(node);
                        }

                        // Names are compared with string.CompareTo, which is culture-sensitive.
                        // Directories and files are sorted separately.
                        directories.Sort((Node a, Node b) => { return a.Name.CompareTo(b.Name); });
                        files.Sort((Node a, Node b) => { return a.Name.CompareTo(b.Name); });

                        // The lists are filled only after sorting, so Children holds all
                        // directories first and then all files, in the same order as Directories
                        // and Files.
                        Children.Clear();
                        Directories.Clear();
                        Files.Clear();
                        Children.AddRange(directories);
                        Directories.AddRange(directories);
                        Children.AddRange(files);
                        Files.AddRange(files);

                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Children"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Directories"));
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Files"));
                    }
                }
                IsChildrenLoaded = true;
            }
        }

        /// <summary>
        /// Drops the loaded child nodes along with any check or expand state they held, and puts
        /// back the single placeholder. The next EnsureChildrenLoaded builds new nodes from the
        /// file system.
        /// </summary>
        public void EnsureChildrenUnloaded()
        {
            if (IsChildrenLoaded)
            {
                Children.Clear();
                Directories.Clear();
                Files.Clear();

                Directories.Add(PlaceholderNode); // Placeholder so to draw the expanding arrow
                Children.Add(PlaceholderNode); // Placeholder so to draw the expanding arrow

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Children"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Directories"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Files"));

                IsChildrenLoaded = false;
            }
        }

        /// <summary>
        /// Each call returns a new stream that this node does not keep, so the caller has to
        /// dispose it. Directories, the root and the placeholder get null.
        /// </summary>
        public Stream OpenStream()
        {
            if (File != null)
            {
                return(new LibFs.TskFileStream(File));
            }
            else
            {
                return null;
            }
        }
    }
}
