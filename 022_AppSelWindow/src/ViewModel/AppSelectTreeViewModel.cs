/*
 * Supplies the desktop app tree to the view. Construction starts a background load that first
 * shows any tree already built, then calls LoadApps on the shared model and publishes its root as
 * the single entry of Items. Selecting a file enables the parent window's OK button, and selecting
 * a folder disables it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using AppSelWindow.Model.Item;
using AppSelWindow.Command;

namespace AppSelWindow.ViewModel
{
    class AppSelectTreeViewModel : BaseViewMode
    {
        public MainWindowViewModel parentViewModel;
        public AppSelectTreeViewModel(MainWindowViewModel parentViewModel)
        {
            this.parentViewModel = parentViewModel;
            init();
        }

        /// <summary>
        /// Treeview item filter including View the treeview or Ok select the desktop app to System Assign
        /// </summary>
        public RelayCommand<RoutedPropertyChangedEventArgs<object>> TreeView_SelectedItemChanged
        {
            get
            {
                // Each read builds a new command. Item types other than file or folder leave the
                // button state unchanged.
                return new RelayCommand<RoutedPropertyChangedEventArgs<object>>(e => {
                    SelectedItem = e.NewValue;

                    if (e.NewValue.GetType() == typeof(FileItem))
                    {
                        FileItem fileItem = e.NewValue as FileItem;
                        if (fileItem != null)
                        {
                            parentViewModel.OkBtnIsEnabled = true;
                        }
                    }
                    else if (e.NewValue.GetType() == typeof(DirectoryItem))
                    {
                        parentViewModel.OkBtnIsEnabled = false;
                    }

                    // Marking the routed event handled stops it from bubbling further.
                    e.Handled = true;
                });
            }
        }

        /// <summary>
        /// The ItemsSource of the desktop app treeview
        /// </summary>
        private List<DirectoryItem> _Items = new List<Model.Item.DirectoryItem>();
        public List<DirectoryItem> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                // Only replacing the list raises PropertyChanged; adding to the existing list does
                // not notify the view.
                _Items = value;
                OnPropertyChanged("Items");
            }
        }

        public object SelectedItem
        {
            get;set;
        }

        private void InitStandAloneApps()
        {
            // Fills the list only when it exists and is empty, using the model's current root as
            // its single entry.
            if (Items?.Count==0)
            {
                List<DirectoryItem> list = new List<DirectoryItem>();
                list.Add(DesktopAppSelectorModel.Instance.DesktopDirectoryItem);
                Items = list;
            }
        }

        /// <summary>
        /// To Init the desktop app treeview
        /// </summary>
        private async void init()
        {
            await Task.Factory.StartNew(() =>
            {
                // Non-empty root children mean an earlier load already ran, so that tree shows at
                // once while LoadApps rebuilds it. On the first load the placeholder root is
                // empty, and this step is skipped.
                if (DesktopAppSelectorModel.Instance.DesktopDirectoryItem.Items?.Count!=0)
                {
                     InitStandAloneApps();
                }
                // Runs on a thread-pool thread, which is why the icons it builds are frozen image
                // sources. Its success flag is not checked, and the root is shown either way.
                DesktopAppSelectorModel.Instance.LoadApps();
                // The list is always rebuilt here so it shows the root that LoadApps just built.
                Items = new List<DirectoryItem> { DesktopAppSelectorModel.Instance.DesktopDirectoryItem };
            });
        }
    }
}
