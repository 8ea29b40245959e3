/*
 * A folder node in the desktop app tree: it holds child items, marks itself as a Directory in the
 * constructor, and reports fixed 16×16 icon sizes with a row height derived from them.
 */
using System.Collections.Generic;

namespace AppSelWindow.Model.Item
{
    /// <summary>
    /// Directory Item is Diectory node in the Tree
    /// </summary>
    public class DirectoryItem : Item
    {
        private const int NormalDirectoryNodeIconWidth = 16;
        private const int NormalDirectoryNodeIconHeight = 16;

        /// <summary>
        /// Starts as an empty list, but the setter accepts any list, including null.
        /// </summary>
        public List<Item> Items
        {
            get; set;
        }

        public DirectoryItem()
        {
            Items = new List<Item>();
            _itemType = ItemType.Directory;
        }

        public int DirHeight
        {
            get
            {
                // The icon height plus 5, so 21 with the 16-pixel icon.
                return IconHeight + 5;
            }
        }

        public int IconWidth
        {
            get
            {
                return NormalDirectoryNodeIconWidth;
            }
        }

        public int IconHeight
        {
            get
            {
                return NormalDirectoryNodeIconHeight;
            }
        }
    }
}
