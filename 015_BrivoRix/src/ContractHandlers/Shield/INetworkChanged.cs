/*
 * Contract for being notified that the network has changed.
 */
using BrivoRix.PayloadTypes;
namespace BrivoRix.ContractHandlers.Shield
{
    public interface INetworkChanged
    {
        void NotifyNetworkChanged();
    }
}
