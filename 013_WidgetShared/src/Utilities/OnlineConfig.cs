using System;
using Windows.Foundation;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// The widget window's answers to config requests: all configs as one object, and one value
    /// by key. The window sets them once it has its config.
    /// </summary>
    public static class OnlineConfig
    {
        public static Func<IAsyncOperation<object>> HandleGetAllConfig { get; set; }

        public static Func<string, IAsyncOperation<string>> HandleGetConfig { get; set; }
    }
}
