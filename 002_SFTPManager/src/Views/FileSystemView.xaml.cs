using System;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SFTP_Manager.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileSystemView : ContentView
    {
        private bool isSelectItemsEnable;

        /// <summary>
        /// Lists Items. A tap raises ItemSelected, or in select mode adds the row to SelectedItems
        /// or removes it; leaving or entering select mode clears the selection.
        /// </summary>
        public FileSystemView()
        {
            InitializeComponent();

            listView.ItemsSource = Items;
            SelectedItems.CollectionChanged += (s, e) =>
            {
                // Clear gives no old items, so every row is let go.
                var oldItems = e.Action == NotifyCollectionChangedAction.Reset ? Items : e.OldItems;
                foreach (FileSystemItem item in oldItems ?? Array.Empty<FileSystemItem>())
                    item.IsSelected = false;
                foreach (FileSystemItem item in e.NewItems ?? Array.Empty<FileSystemItem>())
                    item.IsSelected = true;
            };
        }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public FileSystemItems Items { get; } = new FileSystemItems();
        public FileSystemItems SelectedItems { get; } = new FileSystemItems();
        public FileSystemItem SelectedItem { get; private set; }

        public bool IsSelectItemsEnable
        {
            get => isSelectItemsEnable;
            set
            {
                isSelectItemsEnable = value;
                SelectedItems.Clear();
            }
        }

        public void SelectAll()
        {
            foreach (var item in Items)
                if (!SelectedItems.Contains(item))
                    SelectedItems.Add(item);
        }

        private void listView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            listView.SelectedItem = null;
            var item = (FileSystemItem)e.Item;
            if (IsSelectItemsEnable)
            {
                if (!SelectedItems.Remove(item))
                    SelectedItems.Add(item);
                return;
            }
            SelectedItem = item;
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, Items.IndexOf(item)));
        }

        /// <summary>
        /// A row's context actions are its item's menu items, which bind to the item.
        /// </summary>
        private void viewCell_BindingContextChanged(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            cell.ContextActions.Clear();
            if (cell.BindingContext is FileSystemItem item)
                foreach (var menuItem in item.ContextMenuItems)
                    cell.ContextActions.Add(menuItem);
        }
    }
}
