// Stand-in for the Windows Runtime type Windows.UI.ViewManagement.UISettings (Windows only), used by 028_DraneVo.
// The text scale factor is 1 (no scaling set on this machine); it never changes.
using System;
using Windows.Foundation;

namespace Windows.UI.ViewManagement
{
    public sealed class UISettings
    {
        public double TextScaleFactor => 1.0;

        public event TypedEventHandler<UISettings, object> TextScaleFactorChanged;
    }
}
