/*
 * Holds the store packages for the store tab and the item selected among them. The constructor
 * starts a background task that loads the packages into the shared UAPAppSelectorModel.Instance
 * and then points Packages at that model's collection. Selecting an item records it and enables
 * the parent's OK button.
 */
using AppSelWindow.Command;
using AppSelWindow.Model.UAPApp;
using AppSelWindow.View;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;

namespace AppSelWindow.ViewModel
{
    class StoreAppListViewModel : BaseViewMode
    {
        #region Private Fields

        public MainWindowViewModel parentViewModel;

        ObservableCollection<PackageView> _Packages;
        #endregion

        #region Public Properties

        /// <summary>
        /// A change with nothing added returns early, so deselection leaves SelectedItem and the OK
        /// button as they are; Handled is set only when an item was added.
        /// </summary>
        public RelayCommand<SelectionChangedEventArgs> TreeView_SelectedItemChanged
        {
            get => new RelayCommand<SelectionChangedEventArgs>((param) =>
            {
                if (param.AddedItems.Count == 0)
                {
                    return;
                }
                SelectedItem = param.AddedItems[0];
                parentViewModel.OkBtnIsEnabled = true;
                param.Handled = true;
            });
        }

        public ObservableCollection<PackageView> Packages
        {
            get => _Packages;
            set
            {
                _Packages = value;
                OnPropertyChanged(nameof(Packages));
            }
        }

        public object SelectedItem { get; set; }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Asks the model for directory items only when it has no packages yet, and assigns
        /// Packages only while this list is missing or empty, so repeated calls do not replace a
        /// filled collection.
        /// </summary>
        private void InitStoreApps()
        {
            BitmapImage tmp = new BitmapImage(new Uri(UAPAppSelectorModel.Instance.StoreApplicationIcon, UriKind.Absolute));
            if (UAPAppSelectorModel.Instance.Packages.Count == 0)
            {
                UAPAppSelectorModel.Instance.GetDirectoryItem();
            }
            if (Packages == null || Packages.Count == 0)
            {
                Packages = UAPAppSelectorModel.Instance.Packages;
            }
        }
        #endregion
        /// <summary>
        /// Because this is async void, the constructor does not wait for the load, and an exception
        /// inside the task surfaces on the awaiting context rather than in the constructor.
        /// </summary>
        private async void init()
        {
            await Task.Factory.StartNew(() =>
                 {
                    // The condition is also true when Packages is null, because null compared with
                    // 0 is not equal.
                    if (UAPAppSelectorModel.Instance.Packages?.Count != 0)
                     {
                         InitStoreApps();
                     }

                     // LoadApps runs after any early InitStoreApps call; the second call then
                     // assigns Packages only if the list was still empty.
                     UAPAppSelectorModel.Instance.LoadApps();
                     InitStoreApps();
                 });
        }


        public StoreAppListViewModel(MainWindowViewModel parentViewModel)
        {
            this.parentViewModel = parentViewModel;

            init();
        }
    }
}
