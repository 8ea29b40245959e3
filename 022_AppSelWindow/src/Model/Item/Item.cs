using System;
using System.Drawing;
using AppSelWindow.AppSelectInterface;
using AppSelWindow.ViewModel;
using System.Windows.Media;

namespace AppSelWindow.Model.Item
{
    /// <summary>
    /// Base class for menu item
    /// </summary>
    public class Item : BaseViewMode
    {
        /// <summary>
        /// Properties from fileItems 
        /// </summary>
        private bool isLastChild;
        private bool isExpanded;
        private Guid imageKey;
        private System.Windows.Media.ImageSource iconSource;
        private System.Drawing.Image image;

        protected AppType _type;
        protected ItemType _itemType;

        /// <summary>
        /// Name is shown in the tree; Path is what gets launched, the shortcut when it has
        /// arguments, else the target exe.
        /// </summary>
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Set only when the shortcut has arguments; then it holds the target exe.
        /// </summary>
        public string ArgsPath { get; set; }
        public AppType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Item Type including system.IO.Directory and system.IO.File 
        /// </summary>
        public ItemType ItemType
        {
            get
            {
                return _itemType;
            }
            set
            {
                _itemType = value;
            }
        }

        public string DisplayIcon
        {
            get;set;
        }

        /// <summary>
        /// Icon of type ImageSource
        /// </summary>
        public ImageSource Icon
        {
            get
            {
                return iconSource;
            }

            set
            {
                iconSource = value;
            }
        }

        /// <summary>
        /// Icon of type Image
        /// </summary>
        public Image Image
        {
            get
            {
                return image;
            }

            set
            {
                image = value;
            }
        }

        /// <summary>
        /// The Id for add each Item
        /// </summary>
        public Guid ImageKey
        {
            // The GUID is the key of this item's image in the shared ImageList.
            get { return imageKey; }
            set { imageKey = value; }
        }

        /// <summary>
        /// Set by ReArrange on the last item of each level.
        /// </summary>
        public bool IsLastChild
        {
            get { return isLastChild; }
            set { isLastChild = value; }
        }

        /// <summary>
        /// Get or set whether the directory expands or not
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            // Only IsExpanded raises a change notification, so the view follows later changes only
            // to it.
            set
            {
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        public Item()
        {
        }
    }
}
