/*
 * Static flag stored in Storage under "IsNetworkSafety", with a default of false. Setting a
 * different value saves it and raises OnCurrentNetworkSafeChanged on the thread pool. Storage must
 * be assigned before the flag is read or set.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BrivoRix.Common
{
    public class NetworkIsSafeManager
    {
        public static event Action OnCurrentNetworkSafeChanged;

        public static IStorage Storage { get; set; }

        public static bool IsNetworkSafety
        {
            get { return Storage.GetState("IsNetworkSafety", false); }
            set
            {
                // Setting the stored value again does nothing: no write and no event.
                if (Storage.GetState("IsNetworkSafety",false)!= value)
                { 
                    Storage.SetState("IsNetworkSafety", value);
                    // Task.Run runs the handlers asynchronously, so the setter does not wait
                    // for features to refresh.
                    var handler = OnCurrentNetworkSafeChanged;
                    if (handler != null) Task.Run(handler);
                }
            }
        }
    }
}
