using System;
using System.IO;
using System.Linq;
using GarneVel.CoreAddin.PayloadTypes.DeviceInfo;
using Evritra.VantageService.Utilities.Contract;

namespace GarneVel.CoreAddin.ContractHandlers.DeviceInfo.CommandHandlers
{
    /// <summary>
    /// Lists the fixed drives that are ready, with their format, size and free space.
    /// </summary>
    public static class DiskInfoCommand
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            var diskInfo = new DiskInfo
            {
                Disks = DriveInfo.GetDrives()
                    .Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                    .Select(d => new PhysicalDisk { Name = d.Name, Format = d.DriveFormat, TotalSizeInBytes = d.TotalSize, FreeSizeInBytes = d.TotalFreeSpace })
                    .ToList()
            };
            return new Response { ErrorCode = 0, Payload = diskInfo.ToJson() };
        }
    }
}
