using System;
using System.Runtime.InteropServices;

namespace Rendavan.Util
{
    /// <summary>
    /// Starts a Store app by its application user model id through the Windows application
    /// activation manager (COM).
    /// </summary>
    public static class ApplicationActivationHelper
    {
        [ComImport, Guid("2e941141-7f97-4756-ba1d-9decde894a3d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IApplicationActivationManager
        {
            IntPtr ActivateApplication([In] string appUserModelId, [In] string arguments, [In] ActivateOptions options, out uint processId);
        }

        [ComImport, Guid("45BA127D-10A8-46EA-8AB7-56EA9078943C")]
        private class ApplicationActivationManager
        {
        }

        public static void ActivateApplication(string appUserModelId, string arguments, ActivateOptions options, out uint processId)
        {
            var manager = (IApplicationActivationManager)new ApplicationActivationManager();
            manager.ActivateApplication(appUserModelId, arguments, options, out processId);
        }
    }
}
