using System;

namespace Rendavan.Util
{
    /// <summary>
    /// Options of IApplicationActivationManager.ActivateApplication (ACTIVATEOPTIONS).
    /// </summary>
    [Flags]
    public enum ActivateOptions
    {
        None = 0x00000000,
        NonePackageName = None,
        DesignMode = 0x00000001,
        NoErrorUI = 0x00000002,
        NoSplashScreen = 0x00000004,
        PreventForegroundActivation = 0x02000000
    }
}
