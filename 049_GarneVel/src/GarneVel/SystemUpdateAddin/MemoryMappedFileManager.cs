using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Signals another process through a named memory-mapped file it created: the first byte is set to 1.
    /// </summary>
    public static class MemoryMappedFileManager
    {
        public static bool SignalMemoryMappedFile(string name)
        {
            try
            {
                using (var file = System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(name))
                using (var view = file.CreateViewAccessor(0, 1))
                {
                    view.Write(0, (byte)1);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SignalMemoryMappedFile " + name + ": " + e.Message);
                return false;
            }
        }
    }
}
