/*
 * Four int edges laid out sequentially to match the native RECT structure.
 */
using System.Runtime.InteropServices;

namespace WidgetShared.Utilities
{
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
