// Small working replacement for the FileSystemViews control library, which no registry serves.
using System;
using System.IO;

namespace Xamarin.Forms
{
    /// <summary>
    /// A page that lists the local folder Directory, folders first, and opens a folder when it
    /// is tapped; Select and Cancel raise SelectClick and CancelClick.
    /// </summary>
    public abstract class FileSystemPage : ContentPage
    {
        private readonly FileSystemView _view = new FileSystemView();
        private string _directory;

        public string Directory
        {
            get => _directory;
            set
            {
                _directory = value;
                _view.Items.Clear();

                foreach (var folder in System.IO.Directory.EnumerateDirectories(value))
                    _view.Items.Add(FileSystemItem.Folder(folder));

                foreach (var file in System.IO.Directory.EnumerateFiles(value))
                    _view.Items.Add(FileSystemItem.File(file, (ulong)new FileInfo(file).Length));
            }
        }

        public event EventHandler SelectClick;
        public event EventHandler CancelClick;

        protected FileSystemPage()
        {
            var buttonCancel = new Button { Text = "Cancel" };
            buttonCancel.Clicked += (s, e) => CancelClick?.Invoke(this, e);
            var buttonSelect = new Button { Text = "Select" };
            buttonSelect.Clicked += (s, e) => SelectClick?.Invoke(this, e);

            _view.ItemSelected += (s, e) =>
            {
                var item = (FileSystemItem)e.SelectedItem;

                if (item.Type == FileSystemItem.ItemType.Folder)
                {
                    FolderOpened(item);
                    Directory = item.FullName;
                }
                else
                {
                    FileTapped(item);
                }
            };

            Content = new StackLayout
            {
                Children =
                {
                    _view,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { buttonCancel, buttonSelect } }
                }
            };
        }

        protected virtual void FolderOpened(FileSystemItem folder)
        {
        }

        protected virtual void FileTapped(FileSystemItem file)
        {
        }
    }

    /// <summary>
    /// Tapped files are added to SelectedItems, or taken out when tapped again.
    /// </summary>
    public class OpenFilePage : FileSystemPage
    {
        public FileSystemItems SelectedItems { get; } = new FileSystemItems();

        protected override void FileTapped(FileSystemItem file)
        {
            if (!SelectedItems.Remove(file))
                SelectedItems.Add(file);
        }
    }

    /// <summary>
    /// SelectedItem is the folder last opened, the one picked; null while none is.
    /// </summary>
    public class OpenFolderPage : FileSystemPage
    {
        public FileSystemItem SelectedItem { get; private set; }

        protected override void FolderOpened(FileSystemItem folder)
        {
            SelectedItem = folder;
        }
    }
}
