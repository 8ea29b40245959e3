/*
 * Starts a helper executable in the user's session and watches, on a background task, for a
 * sign-out signal carried by a named mutex. The constructor takes ownership of one randomly named
 * global mutex, checks the helper's signature, and passes both mutex names to the helper as
 * arguments. The watcher waits for the second mutex to appear, then waits to acquire it; acquiring
 * it normally ends the watch quietly, while finding it abandoned raises OnUserSignout. Dispose
 * releases the owned mutex, waits for the helper to exit and only then cancels the watcher.
 */
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.ProcessUtil;
using NormeVik.Core.Utils;
using NormeVik.Engine.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace NormeVik.Engine.Services
{
    internal class SystemInUseNotifier : IDisposable
    {
        private readonly Mutex mutex;
        private readonly Process process;
        private bool alreadyDisposed;
        /// <summary>
        /// A new GUID for each instance keeps two notifiers from sharing a sign-out mutex name; the
        /// Global\ prefix makes the name visible across sessions.
        /// </summary>
        private readonly string userSignoutMutexName = $@"Global\NSIU-{Guid.NewGuid()}";
        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

        public event EventHandler OnUserSignout;

        public SystemInUseNotifier()
        {
            var mutexName = $@"Global\NSIU-{Guid.NewGuid()}";

            using (var _ = new ImpersonateHelper())
            {
                // initialOwner is true, so the constructing thread holds this mutex until Dispose
                // releases it.
                mutex = new Mutex(true, mutexName);
            }

            string executableFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly()?.Location ?? string.Empty), "NotifySystemInUseLegacy.exe");
            // If this check throws, construction fails after the mutex has been created but before
            // any process is launched.
            FileSecurityUtils.ThrowIfNotSignedByEvritra(executableFullPath);

            using (var processLauncher = new ProcessLauncher())
            {
                // The helper receives the owned mutex name, then the sign-out mutex name,
                // separated by a space.
                process = processLauncher.LaunchUserProcess(executableFullPath, $"{mutexName} {userSignoutMutexName}", null, false, false);
            }

            // The task is not awaited; CheckUserSignout catches its own exceptions.
            _ = Task.Run(() => CheckUserSignout(cancellationTokenSource.Token), cancellationTokenSource.Token);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        ~SystemInUseNotifier()
        {
            Dispose(false);
        }

        /// <summary>
        /// alreadyDisposed turns repeated calls into no-ops; the finalizer path (disposing false)
        /// touches no managed objects and only sets the flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (this.alreadyDisposed)
                return;

            if (disposing)
            {
                if (mutex != null)
                {
                    mutex.ReleaseMutex();
                    mutex.Dispose();
                }
                if (process != null)
                {
                    // Blocks until the helper exits, with no timeout; the watcher keeps running
                    // until the cancellation below.
                    process.WaitForExit();
                    process.Dispose();
                }
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }

            this.alreadyDisposed = true;
        }

        private void CheckUserSignout(CancellationToken cancellationToken)
        {
            Mutex mutex = null;
            bool mutexExists = false;

            try
            {
                Logger.Log(Logger.Level.Info, $"[CheckUserSignout] Start checking for user sign-out...");
                while (!mutexExists)
                {
                    // Polling once a second means cancellation is noticed up to about one second
                    // late.
                    cancellationToken.ThrowIfCancellationRequested();
                    mutexExists = Mutex.TryOpenExisting(userSignoutMutexName, out mutex);
                    if (!mutexExists)
                    {
                        Logger.Log(Logger.Level.Info, $"[CheckUserSignout] Mutex does not exist yet. Retrying...");
                        Thread.Sleep(1000);
                    }
                }

                Logger.Log(Logger.Level.Info, $"[CheckUserSignout] Mutex exists! Waiting for the sign-out event...");
                // The 30-second timeout lets the loop check for cancellation between waits.
                while (!mutex.WaitOne(30000))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Logger.Log(Logger.Level.Info, $"[CheckUserSignout] waiting...");
                }
                Logger.Log(Logger.Level.Info, $"[CheckUserSignout] The mutex has been signalized, so that means no sign-out occurred!");
            }
            catch (OperationCanceledException)
            {
                Logger.Log(Logger.Level.Info, $"[CheckUserSignout] Operation has been canceled!");
            }
            catch (AbandonedMutexException)
            {
                Logger.Log(Logger.Level.Info, $"[CheckUserSignout] The mutex has been abandoned! Notifying that a sign-out is about to occur...");
                // WaitOne throws AbandonedMutexException when the owning thread ended without
                // releasing the mutex; this is the only path that raises OnUserSignout, and it
                // runs on the background thread.
                OnUserSignout?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, $"[CheckUserSignout] An unexpected error has occurred: {e.Message}");
                LoggerUtils.LogStackTraceIfDebug(e);
            }
            finally
            {
                // Disposes only the local handle opened above, which hides the mutex field of the
                // same name.
                mutex?.Dispose();
            }
        }
    }
}
