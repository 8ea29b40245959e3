using System;
using System.Runtime.InteropServices;

namespace NETWORKLIST
{
    /// <summary>
    /// TypeIdentifier lets this local type stand in for the matching Network List Manager type
    /// through COM type equivalence.
    /// </summary>
    [TypeIdentifier("dcb00d01-570f-4a9b-8d69-199fdba5723b", "NETWORKLIST.NLM_NETWORK_CATEGORY")]
    public enum NLM_NETWORK_CATEGORY
    {
        NLM_NETWORK_CATEGORY_PUBLIC,

        NLM_NETWORK_CATEGORY_PRIVATE,

        NLM_NETWORK_CATEGORY_DOMAIN_AUTHENTICATED,
    }

    [TypeIdentifier("dcb00d01-570f-4a9b-8d69-199fdba5723b", "NETWORKLIST.NLM_ENUM_NETWORK")]
    public enum NLM_ENUM_NETWORK
    {
        /// <summary>
        /// These are bit flags, and ALL (3) is CONNECTED | DISCONNECTED.
        /// </summary>
        NLM_ENUM_NETWORK_CONNECTED = 0x01,

        NLM_ENUM_NETWORK_DISCONNECTED = 0x02,

        NLM_ENUM_NETWORK_ALL = 0x03,
    }

    /// <summary>
    /// Only the members that are used are declared with their signatures; the ten members between
    /// them hold their vtable slots, so that each one used stays on its native slot, matching its
    /// DispId.
    /// </summary>
    [ComImport]
    [Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B")]
    [TypeIdentifier]
    public interface INetwork
    {
        [DispId(0x00000001)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetName();

        void SetName();
        void GetDescription();
        void SetDescription();
        void GetNetworkId();
        void GetDomainType();
        void GetNetworkConnections();
        void GetTimeCreatedAndConnected();
        void get_IsConnectedToInternet();
        void get_IsConnected();
        void GetConnectivity();

        [DispId(0x0000000c)]
        NLM_NETWORK_CATEGORY GetCategory();
    }
}
