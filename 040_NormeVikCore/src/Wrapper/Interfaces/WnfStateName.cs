using System.Runtime.InteropServices;

namespace NormeVik.Core.Wrapper.Interfaces
{
    /// <summary>
    /// Represents a Windows Notification Facility (WNF) state name.
    /// </summary>
    /// <remarks>
    /// This struct is used to uniquely identify a WNF state within the system.
    /// It contains two 32-bit unsigned integers (Data[0] and Data[1]) that together form the full identifier.
    /// </remarks>
    public struct WnfStateName
    {
        /// <summary>
        /// Gets or sets the state name data as an array of two 32-bit unsigned integers.
        /// This forms the WNF state identifier.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public uint[] Data;

        /// <summary>
        /// Always allocates a fresh two-element array; a struct built with the default constructor
        /// has Data set to null instead.
        /// </summary>
        public WnfStateName(uint data1, uint data2)
        {
            Data = new uint[2] { data1, data2 };  // Initialize Data array in constructor
        }
    }
}
