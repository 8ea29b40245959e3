/*
 * Decides whether a process, given by pid or defaulting to this process's parent, counts as
 * trusted. A pid with a package family name, or this process itself, passes directly. Any other
 * process has its executable path resolved twice and compared, is checked for being a reparse
 * point, is held open with read-only sharing through FileLocker, has its path resolved again, and
 * is then passed to the file signature check. Positive results are cached per pid for 30 minutes
 * in a shared dictionary, and any exception during the checks yields false.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Evritra.CertificateValidation;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.ProcessUtil;
using Evritra.VantageService.Utilities.WinRTHelper;
using Microsoft.Win32.SafeHandles;

namespace GestureMuteAlert.Utils
{
    public static class ProcTrustedStatusHelper
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern SafeFileHandle CreateFile(
            string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile
        );

        public static bool IsAssemblyTrusted(string filePath, out string debugInfo)
        {
            // Null or empty paths are rejected before the validator runs.
            if (string.IsNullOrEmpty(filePath))
            {
                debugInfo = "empty filepath for Validation, returning false";
                return false;
            }

            var sw = Stopwatch.StartNew();
            var fileTrust = FileValidator.GetTrustStatus(filePath);
            sw.Stop();

            LogUtil.Logger.Trace($"FileValidation on {filePath} cost: {sw.ElapsedMilliseconds} ms Trust:{fileTrust}");

            debugInfo = $"fileTrust status to {filePath}:{fileTrust}";

            // Only TrustStatus.Trusted counts as trusted. Any other status is false.
            return fileTrust == TrustStatus.Trusted;
        }

        /// <summary>
        /// Maps each pid to the time of its last positive check and that result; a failed check
        /// removes the entry rather than storing false.
        /// </summary>
        private static readonly ConcurrentDictionary<uint, Tuple<DateTime, bool>> ProcTrust = new ConcurrentDictionary<uint, Tuple<DateTime, bool>>();

        public static uint GetCallerProcessId()
        {
            var currentPid = Process.GetCurrentProcess().Id;
            var query = $"SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {currentPid}";

            using (var searcher = new ManagementObjectSearcher(query))
            {
                using (var searchCollection = searcher.Get())
                {
                    // Only the first row is read; when no row matches, the method returns 0.
                    foreach (var processRow in searchCollection)
                    {
                        return Convert.ToUInt32(processRow["ParentProcessId"]);
                    }
                }
            }

            return 0;
        }

        public static bool IsTrusted(uint pid = 0)
        {
            // Pid 0 means no pid was given, so the parent of this process is used instead.
            if (pid == 0)
            {
                pid = GetCallerProcessId();
            }

            if (pid == 0)
            {
                return false;
            }

            // This call sits outside the try, so a pid whose process has exited throws to the
            // caller.
            var callerProcess = Process.GetProcessById((int)pid);
            LogUtil.Logger.Info($"caller pid:{pid}, name: {callerProcess.ProcessName}");
            if (ProcTrust.ContainsKey(pid) && ProcTrust[pid].Item2)
            {
                var lastTime = ProcTrust[pid].Item1;
                // A cached positive result younger than 30 minutes skips every check: an entry
                // made 29 minutes ago is reused, while one made 31 minutes ago is checked again.
                if (lastTime.AddMinutes(30) > DateTime.Now)
                {
                    LogUtil.Logger.Info($"pid({pid}) is called less than 30 minutes");
                    return true;
                }
            }

            var result = false;
            try
            {
                // A non-null package family name from WinRtUtil is enough to cache the pid as
                // trusted.
                if (WinRtUtil.GetPackageFamilyName(pid) != null)
                {
                    ProcTrust[pid] = new Tuple<DateTime, bool>(DateTime.Now, true);
                }
                else
                {
                    if (pid == Process.GetCurrentProcess().Id)
                    {
                        ProcTrust[pid] = new Tuple<DateTime, bool>(DateTime.Now, true);
                    }
                    else
                    {
                        var stopWatch = Stopwatch.StartNew();
                        using (new DisposeAction(() =>
                        {
                            LogUtil.Logger.Info($"validate client cost: {stopWatch.ElapsedMilliseconds}");
                        }))
                        {
                            // 获取建立RPC连接时的路径
                            var connectPath = Path.GetFullPath(ProcessHelper.GetProcessFullPath(pid));
                            // 获取当前进程的路径
                            var currentPath = Path.GetFullPath(ProcessHelper.GetProcessFullPath2((int)pid));
                            // The two path lookups must agree, ignoring case; a mismatch or a null
                            // second path returns false without touching the cache.
                            if (currentPath == null || !currentPath.Equals(connectPath, StringComparison.OrdinalIgnoreCase))
                            {
                                LogUtil.Logger.Warn($"FileMove attack detected!!");
                                return false;
                            }

                            // A file that is a reparse point, such as a symbolic link, is
                            // rejected.
                            if (((File.GetAttributes(currentPath) & FileAttributes.ReparsePoint) != 0))
                            {
                                LogUtil.Logger.Warn($"Symbolic attack detected!!");
                                return false;
                            }

                            // The handle is held during the recheck and the signature validation,
                            // so other opens asking for write or delete access fail in between.
                            using (new FileLocker(currentPath))
                            {
                                // The path is resolved again while the file is held, so a change
                                // made before locking is caught.
                                if (!Path.GetFullPath(ProcessHelper.GetProcessFullPath2((int)pid)).Equals(connectPath, StringComparison.OrdinalIgnoreCase))
                                {
                                    // 文件移动后替换
                                    LogUtil.Logger.Warn($"File move attack detected!!");
                                    return false;
                                }

                                var checkTrusted = IsAssemblyTrusted(currentPath, out _);
                                if (checkTrusted)
                                {
                                    // A failed check is not cached and removes any earlier entry, so the next call checks again.
                                    ProcTrust[pid] = new Tuple<DateTime, bool>(DateTime.Now, checkTrusted);
                                }
                                else
                                {
                                    ProcTrust.TryRemove(pid, out _);
                                }
                            }
                        }
                    }
                }

                // Reached after every branch that did not return early; a missing entry means the
                // check failed.
                if (ProcTrust.ContainsKey(pid))
                {
                    result = ProcTrust[pid].Item2;
                }
                else
                {
                    LogUtil.Logger.Warn("cannot find pid in the trust list");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // FileLocker throws FileNotFoundException or FileBlockedException, and the path
                // lookups may throw; all of these end here as false.
                LogUtil.Logger.Error("Exception:" + ex.Message);
                result = false;
            }

            return result;
        }

        public class FileLocker : IDisposable
        {
            private const uint FileGenericRead = 0x80000000;
            private const uint FileShareRead = 0x00000001;
            private const uint OpenExisting = 0x3;
            private const uint FileAttributeNormal = 0x80;
            private readonly SafeFileHandle _handle;

            /// <summary>
            /// Opens the file for reading and shares only reading, so other opens that want write
            /// or delete access fail until Dispose.
            /// </summary>
            public FileLocker(string path)
            {
                if (!File.Exists(path))
                {
                    LogUtil.Logger.Error($"{path} does not exist on system");
                    throw new FileNotFoundException($"{path} does not exist on system");
                }

                _handle = CreateFile(
                    path,
                    FileGenericRead,
                    FileShareRead,
                    IntPtr.Zero,
                    OpenExisting,
                    FileAttributeNormal,
                    IntPtr.Zero);
                // An invalid handle means the open failed, and the caller sees a
                // FileBlockedException.
                if (_handle == null || _handle.IsInvalid)
                {
                    LogUtil.Logger.Error($"{path} is likely blocked by Anti-Virus");
                    throw new FileBlockedException($"{path} is likely blocked by Anti-Virus");
                }
            }

            public void Dispose()
            {
                _handle?.Dispose();
            }
        }

        public class FileBlockedException : Exception
        {
            public FileBlockedException(string message) : base(message)
            {
            }
        }
    }
}
