// Small working replacement for the FileSystemViews control library, which no registry serves.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace Xamarin.Forms
{
    /// <summary>
    /// A file or folder by its full name; its context menu items are shown on its row.
    /// </summary>
    public class FileSystemItem
    {
        public enum ItemType { File, Folder }

        public ItemType Type { get; }
        public string FullName { get; }
        public string Name => Path.GetFileName(FullName.TrimEnd('/', '\\'));
        public ulong Size { get; }
        public IList<MenuItem> ContextMenuItems { get; } = new List<MenuItem>();

        private FileSystemItem(ItemType type, string fullName, ulong size)
        {
            Type = type;
            FullName = fullName;
            Size = size;
        }

        public static FileSystemItem Folder(string fullName) => new FileSystemItem(ItemType.Folder, fullName, 0);

        public static FileSystemItem File(string fullName, ulong size) => new FileSystemItem(ItemType.File, fullName, size);
    }

    public class FileSystemItems : ObservableCollection<FileSystemItem>
    {
    }
}
