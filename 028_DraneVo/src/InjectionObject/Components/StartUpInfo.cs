/*
 * A plain property bag visible to COM, holding startup timings as long values and launch details
 * as strings. It computes nothing, and its values are set by whoever holds it.
 */
using DraneVo;

namespace DraneVo.InjectionObject.Components
{
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class StartUpInfo
    {
        public long AppStartTime { get; set; }

        public long CertpinTime { get; set; }

        public long DomloadedTime { get; set; }

        public long NavigationStartingTime { get; set; }

        public string ToastMsgName { get; set; }

        public string LaunchParms { get; set; }

        public string LaunchType { get; set; }
    }
}
