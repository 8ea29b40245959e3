/*
 * A leaf node in the desktop app tree: it marks itself as a File in the constructor and reports
 * fixed 16×16 icon sizes and a row height.
 */
namespace AppSelWindow.Model.Item
{
    /// <summary>
    /// File Item in the Tree 
    /// </summary>
    public class FileItem : Item
    {
        /// <summary>
        /// Demension property
        /// </summary>
        const int DesktopFileGridHeight = 20;
        const int DesktopNodeIconWidth = 16;
        const int DesktopNodeIconHeight = 16;

        public FileItem()
        {
            _itemType = ItemType.File;
        }

        public int GridHeight
        {
            get
            {
                // Only desktop items get a height of 20; any other AppType gives 0.
                if (_type == AppSelectInterface.AppType.Desktop)
                {
                    return DesktopFileGridHeight;
                }

                return 0;
            }
        }


        public int IconHeight
        {
            get
            {
                return DesktopNodeIconHeight;
            }
        }

        public int IconWidth
        {
            get
            {
                return DesktopNodeIconWidth;
            }
        }
    }
}
