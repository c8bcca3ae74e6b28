// Small working replacement for the FileSystemViews control library, which no registry serves.
using System;

namespace Xamarin.Forms
{
    /// <summary>
    /// A list with a row for each item. A tap raises ItemSelected, also on the row already
    /// selected; while IsSelectItemsEnable is on, it also adds the item to SelectedItems or takes
    /// it out.
    /// </summary>
    public class FileSystemView : ContentView
    {
        private bool _isSelectItemsEnable;

        public FileSystemItems Items { get; } = new FileSystemItems();
        public FileSystemItems SelectedItems { get; } = new FileSystemItems();
        public FileSystemItem SelectedItem { get; private set; }

        public bool IsSelectItemsEnable
        {
            get => _isSelectItemsEnable;
            set
            {
                _isSelectItemsEnable = value;
                SelectedItems.Clear();
            }
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public FileSystemView()
        {
            var listView = new ListView { ItemsSource = Items, ItemTemplate = new DataTemplate(CreateCell) };
            listView.ItemTapped += (s, e) =>
            {
                var item = (FileSystemItem)e.Item;

                if (IsSelectItemsEnable && !SelectedItems.Remove(item))
                    SelectedItems.Add(item);

                SelectedItem = item;
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, Items.IndexOf(item)));
            };
            Content = listView;
        }

        public void SelectAll()
        {
            SelectedItems.Clear();

            foreach (var item in Items)
                SelectedItems.Add(item);
        }

        private static Cell CreateCell()
        {
            var cell = new TextCell();
            cell.SetBinding(TextCell.TextProperty, nameof(FileSystemItem.Name));
            cell.BindingContextChanged += (s, e) =>
            {
                cell.ContextActions.Clear();

                if (cell.BindingContext is FileSystemItem item)
                    foreach (var menuItem in item.ContextMenuItems)
                        cell.ContextActions.Add(menuItem);
            };
            return cell;
        }
    }
}
