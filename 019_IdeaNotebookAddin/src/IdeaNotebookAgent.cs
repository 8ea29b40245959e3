/*
 * Serves keyboard, battery and power requests from one shared agent that holds a handle to the
 * energy driver device. Keyboard calls become driver I/O controls, while battery and power calls
 * pass to BatteryAgent and PowerAgent. A reference-counted work item waits for driver signals,
 * reads the event source bits and sets named events that callers listed per monitor type.
 * Long-poll getters register a GUID-named event, report each change through a callback and answer
 * when a requested duration ends. Setters write, re-read up to ten times and then wake those
 * listeners. On ARM, an overlapped watcher task fires a custom event when the backlight changes.
 */
using Evritra.Modern.Contracts.BatteryInformation;

using Evritra.Modern.Contracts.BatteryManagement;

using Evritra.Modern.Contracts.Keyboard;

using Evritra.Modern.Contracts.Power;

using Evritra.Modern.Contracts.PowerProfile;

using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.SerializeUtil;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using IdeaNotebookAddin.ContractHandlers;
using IdeaNotebookAddin.Entry;
using IdeaNotebookAddin.ToastUtils;
using IdeaPowerAgent;

namespace IdeaNotebookAddin
{
    /// <summary>
    /// One instance serves every contract listed here, so all callers share the driver handle, the
    /// monitor request counter and the registry list. The constructor is private, and the instance
    /// is reached only through GetInstance. Several contracts declare a GetCapability method with
    /// different response types, which is why those methods are implemented explicitly below.
    /// </summary>
    internal class IdeaNotebookAgent : ISelnotraVpcEventMonitor, IBatteryInformation, IBatteryManagement, IPower, IPowerProfile, IKeyboard
    {
        /// <summary>
        /// ACPI VPC driver event name used to terminate the monitor thread.
        /// </summary>
        private static string acpiVpcDriverTerminalEventName = "D4FFFE08-33F2-4AAE-85AC-6DD0B7E21F0D_Driver_VPC_TERMINAL_EVENT";

        /// <summary>
        /// ACPI VPC driver name.
        /// </summary>
        private static string gAcpiVpcDriverName = "\\\\.\\EnergyDrv";

        public const string REGISTRY_PATH_BAT_WARRANTY_TOAST = Const.KeyAddinBatWarrantyToast;

        /// <summary>
        /// Singleton member for IdeaNotebookAgent.
        /// </summary>
        private static IdeaNotebookAgent gIdeaNotebookAgent = null;

        /// <summary>
        /// Singleton lock object.
        /// </summary>
        private static object gLockObj = new object();

        /// <summary>
        /// Lock object for <see cref="selnotraVpcEventMonitorRegistryList" />.
        /// </summary>
        private static object gLockRegistryList = new object();

        /// <summary>
        /// IOCTL code to register the VPC event.
        /// </summary>
        private const uint IoCtlEnergyDriverRegisterEvent = 0x83102128;

        /// <summary>
        /// IOCTL code to get the VPC event source (IOCTL_ENERGYDRV_GETEVENT3).
        /// </summary>
        private const uint IoCtlEnergyDriverGetEventSource3 = 0x83102124;

        /// <summary>
        /// IOCTL code to get driver information (IOCTL_ENERGYDRV_INFO).
        /// </summary>
        private const uint IoCtlEnergyDriverGetInfo = 0x831020C4;

        /// <summary>
        /// IOCTL code to query and control the keyboard.
        /// </summary>
        private const uint IoCtlEnergyDriverKeyboardBacklightControl = 0x831020E8;

        /// <summary>
        /// IOCTL code of KBLC.
        /// </summary>
        private const uint IoCtlKblC = 0x83102144;

        /// <summary>
        /// IOCTL code of KBLR.
        /// </summary>
        private const uint IoCtlKblR = 0x83102154;

        /// <summary>
        /// IOCTL code of KBLA.
        /// </summary>
        private const uint IoCtlKblA = 0x83102158;

        /// <summary>
        /// Input of the keyboard control IOCTL which queries the current keyboard status.
        /// </summary>
        private const uint KeyboardControlGetStatus = 0x02;

        /// <summary>
        /// KBLC input to get the status of a dim, low, medium and high level device.
        /// </summary>
        private const uint KblcGetDlmhStatus = 0x32;

        /// <summary>
        /// KBLC input to set dim level on a dim, low, medium and high level device.
        /// </summary>
        private const uint KblcSetDlmhDim = 0x33;

        /// <summary>
        /// KBLC input to set bright level on a dim, low, medium and high level device.
        /// </summary>
        private const uint KblcSetDlmhBright = 0x10033;

        /// <summary>
        /// KBLC input to set high level on a dim, low, medium and high level device.
        /// </summary>
        private const uint KblcSetDlmhHigh = 0x20033;

        /// <summary>
        /// Count the request of the monitor thread.
        /// </summary>
        private int eventMonitorRequestCount;

        /// <summary>
        /// A list (14 count) of the register list which contain the name of the event.
        /// </summary>
        private List<List<string>> selnotraVpcEventMonitorRegistryList;

        /// <summary>
        /// Custom SetKBL event name.
        /// </summary>
        private string strKblCustomEventName = "IdeaNotebookAddin.KeyboardBacklightChangeEvent";
        /// <summary>
        /// Holds the ARM backlight watcher task once RegisterArmKBLEvent has started it. While it
        /// is non-null, RegisterArmKBLEvent returns early instead of opening a second watcher.
        /// UnRegisterArmKBLEvent sets it back to null so that a later call can start a new one.
        /// </summary>
        private Task kblMonitoringTask;
        /// <summary>
        /// Carries the manual-reset event handle that the ARM watcher waits on. Its contents are
        /// copied into unmanaged memory for the driver, but the task and UnRegisterArmKBLEvent read
        /// EventHandle from this field. UnRegisterArmKBLEvent uses a non-zero EventHandle as its
        /// sign that a watcher was set up.
        /// </summary>
        private NativeOverlapped kblNativeOverlapped;
        /// <summary>
        /// A second device handle, opened in overlapped mode and used only by the ARM watcher and
        /// its unregister call. It is kept apart from selnotraVpcHandle, which all other I/O
        /// controls in this class use synchronously.
        /// </summary>
        private SafeFileHandle hKblEventDevice;

        /// <summary>
        /// Handle of the ACPI VPC driver.
        /// </summary>
        public IntPtr selnotraVpcHandle = IntPtr.Zero;

        /// <summary>
        /// Event used to quit the keyboard backlight monitoring task.
        /// </summary>
        public IntPtr quitEvent = IntPtr.Zero;

        /// <summary>
        /// Keeps the keyboard backlight monitoring task running.
        /// </summary>
        private bool kblEventMonitorLabel = true;
        
        #region "Constructor and Destructor"

        /// <summary>
        /// Initializes a new instance of the <see cref="IdeaNotebookAgent"/> class.
        /// </summary>
        private IdeaNotebookAgent()
        {
            // Initialize the driver handle when create IdeaNotebookAgent instance.
            this.selnotraVpcHandle = NativeHelper.CreateFile(gAcpiVpcDriverName, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
            // A failed open is only logged. The handle keeps the invalid value, and CheckHandle
            // tries to reopen the device on its next call, so building the singleton never throws
            // because the driver is missing.
            if (this.selnotraVpcHandle == Const.InvalidHandleValue)
            {
                LogUtil.Logger.Info(string.Format("Get handler to device {0} failed with error code {1}", gAcpiVpcDriverName, Marshal.GetLastWin32Error()));
            }
        }

        #endregion

        #region "IieaNotebookAgent Public APIs - includes Singleton instance"

        /// <summary>
        /// Get the singleton instance.
        /// </summary>
        /// <returns>
        /// Return the singleton instance.
        /// </returns>
        public static IdeaNotebookAgent GetInstance()
        {
            // The constructor opens the driver device, so creation must happen only once. Holding
            // the lock through the null check makes concurrent first callers all receive the same
            // instance and the same handle.
            lock (gLockObj)
            {
                if (gIdeaNotebookAgent == null)
                {
                    gIdeaNotebookAgent = new IdeaNotebookAgent();
                }

                return gIdeaNotebookAgent;
            }
        }

        /// <summary>
        /// Check the driver handle and try to recreate it when it is invalid.
        /// </summary>
        /// <returns>
        /// Whether the handle is valid.
        /// </returns>
        public bool CheckHandle()
        {
            // Two values count as unusable: IntPtr.Zero, which Dispose leaves after a successful
            // close, and the invalid handle value, which a failed open returns. In either case the
            // device is opened again.
            if (Const.InvalidHandleValue == this.selnotraVpcHandle || this.selnotraVpcHandle == IntPtr.Zero)
            {
                this.selnotraVpcHandle = NativeHelper.CreateFile(gAcpiVpcDriverName, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, FileAttributes.Normal, IntPtr.Zero);
                // The log line is written after the reopen attempt, whether or not that attempt
                // succeeded. The return statement below reports the real result.
                LogUtil.Logger.Info("Invalid vpc handler, attempt to recreate");
            }

            // Reports whether the handle is usable after any reopen attempt. If the driver cannot
            // be opened, the result is false and the field keeps the failed value for the next
            // call to retry.
            return !(Const.InvalidHandleValue == this.selnotraVpcHandle) && !(this.selnotraVpcHandle == IntPtr.Zero);
        }

        #endregion

        #region "ISelnotraVpcEventMonitor APIs"

        /// <summary>
        /// This methos is used to start monitor thread, only the first request can take effect.
        /// </summary>
        /// <returns>
        /// The total request count now.
        /// </returns>
        public int StartSelnotraVpcEventMonitorThread()
        {
            // The value returned is the counter read after the increment. A caller that gets 1 was
            // the first requester, and GetAllSettings, GetBacklight, GetFnLock and the setters use
            // that value to decide whether to call Stop afterwards.
            this.SelnotraVpcEventMonitorThread(true);

            return this.eventMonitorRequestCount;
        }

        /// <summary>
        /// This method is used to stop monitor thread, only count down to 0 can stop the thread.
        /// </summary>
        /// <returns>
        /// The total request count now.
        /// </returns>
        public int StopSelnotraVpcEventMonitorThread()
        {
            // Stopping only decrements the counter; the worker ends only when the count reaches
            // zero or below. For example, with two starts outstanding, one stop leaves the count
            // at 1 and the monitor keeps running.
            this.SelnotraVpcEventMonitorThread(false);

            return this.eventMonitorRequestCount;
        }

        /// <summary>
        /// Register the specified event name.
        /// </summary>
        /// <param name="eventType">
        /// The event type.
        /// </param>
        /// <param name="ewhName">
        /// The event name which will be captured.
        /// </param>
        /// <returns>
        /// The edit result.
        /// </returns>
        public SelnotraVpcEventRegistryResult RegisterSelnotraVpcEvent(
            SelnotraVpcEventMonitorType eventType,
            string ewhName)
        {
            // Adds a named event to the list for one monitor type. The monitor sets that event by
            // name whenever the driver reports that type, so the caller must already have created
            // an event with this name.
            return this.OperateOnSelnotraVpcEventRegisterList(OperationType.Register, eventType, ewhName);
        }

        /// <summary>
        /// Unregister the specified event name.
        /// </summary>
        /// <param name="eventType">
        /// The event type.
        /// </param>
        /// <param name="ewhName">
        /// The event name which will be captured.
        /// </param>
        /// <returns>
        /// The edit result.
        /// </returns>
        public SelnotraVpcEventRegistryResult UnregisterSelnotraVpcEvent(
            SelnotraVpcEventMonitorType eventType,
            string ewhName)
        {
            // Removes the name from that type's list. A name that is not present only causes a log
            // entry, and the result is still Success.
            return this.OperateOnSelnotraVpcEventRegisterList(OperationType.UnRegister, eventType, ewhName);
        }

        /// <summary>
        /// Notify the specified event manually.
        /// </summary>
        /// <param name="eventType">
        /// The event type which will be notified.
        /// </param>
        /// <returns>
        /// The edit result.
        /// </returns>
        public SelnotraVpcEventRegistryResult NotifySelnotraEvent(SelnotraVpcEventMonitorType eventType)
        {
            // The Notify branch ignores the name, so the empty GUID text is passed only to fill
            // the parameter. Every event registered under eventType is set, just as if the driver
            // had reported a change.
            return this.OperateOnSelnotraVpcEventRegisterList(OperationType.Notify, eventType, Guid.Empty.ToString());
        }
        #endregion

        #region "IDispose interface"

        /// <summary>
        /// Release the driver handle.
        /// </summary>
        public void Dispose()
        {
            // Releases the driver handle right away and suppresses finalization. Only
            // selnotraVpcHandle is closed here; the ARM watcher handles are released by
            // UnRegisterArmKBLEvent.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        protected virtual void Dispose(bool disposing)
        {
            // A handle that was never opened, or that was already closed, has nothing to release.
            // This also makes a second Dispose call do nothing.
            if (this.selnotraVpcHandle == IntPtr.Zero || this.selnotraVpcHandle == Const.InvalidHandleValue)
            {
                return;
            }

            if (disposing)
            {
                // The field is cleared only when CloseHandle succeeds. After a failed close the
                // handle stays set, and a later Dispose tries again.
                if (NativeHelper.CloseHandle(this.selnotraVpcHandle))
                {
                    this.selnotraVpcHandle = IntPtr.Zero;
                }
            }
        }
        #endregion

        #region "Private methods"

        // Control the SELNOTRA VPC event monitor thread manually.
        // Set start to true to start the thread, while set it to be false will decrease the inner counter, only count to 0 will terminate the VPC event monitor thread.
        private void SelnotraVpcEventMonitorThread(bool start)
        {
            // Every exception in both the start and the stop path is logged here and not rethrown.
            // Start and Stop therefore report only the counter and never raise an error to the
            // request handlers.
            try
            {
                if (start)
                {
                    // The increment is atomic, so exactly one of several concurrent starters sees
                    // 1 and sets up the worker. Starters that see 2 or more only add to the count.
                    int requestCount = Interlocked.Increment(ref this.eventMonitorRequestCount);

                    // Make sure the VPC event monitor thread could be created only at first time.
                    if (requestCount == 1 && KeyboardHandler.CheckHandle())
                    {
                        // These are declared outside the try so that the finally block can dispose
                        // whichever events were created, if setup fails before the work item takes
                        // them over.
                        ManualResetEvent eventManualResetEvent = null;
                        EventWaitHandle eventTerminalEvent = null;

                        try
                        {
                            eventManualResetEvent = new ManualResetEvent(false);
                            // A named manual-reset event. The stop path creates or opens it by the
                            // same name and sets it, which gives the worker a signal that stays
                            // set until the worker sees it.
                            eventTerminalEvent = new EventWaitHandle(false, EventResetMode.ManualReset, acpiVpcDriverTerminalEventName);

                            // The structure hands the driver the raw handle of the unnamed
                            // manual-reset event, with DueTime 0. The worker treats that event
                            // being set as a driver notification.
                            RegisterEvent registerEvent = new RegisterEvent
                            {
                                HEvent = eventManualResetEvent.SafeWaitHandle.DangerousGetHandle(),
                                DueTime = 0
                            };

                            // If the driver rejects the registration, no list is built and no work
                            // item is queued, and the finally block disposes both events.
                            // Registration calls then return MonitorNotStart, unless an earlier
                            // successful start already built the list, since the list is never set
                            // back to null.
                            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverRegisterEvent, ref registerEvent, IntPtr.Zero, 0))
                            {
                                // Reset the event monitor registry list when a thread is to start up
                                lock (gLockRegistryList)
                                {
                                    // Every monitor type gets one list of event names.
                                    // OperateOnSelnotraVpcEventRegisterList checks this count to
                                    // decide whether the monitor has started. Any earlier
                                    // registrations are dropped whenever the thread is set up
                                    // again.
                                    this.selnotraVpcEventMonitorRegistryList = new List<List<string>>((int)SelnotraVpcEventMonitorType.SelnotraVpcEventMonitorTypeMaxCount);
                                    for (var i = 0; i < (int)SelnotraVpcEventMonitorType.SelnotraVpcEventMonitorTypeMaxCount; i++)
                                    {
                                        this.selnotraVpcEventMonitorRegistryList.Add(new List<string>());
                                    }
                                }

                                // The array order is the contract with the lambda: index 0 is the
                                // terminal event and index 1 is the driver event. The same order
                                // is used in the WaitAny array below, where the returned index
                                // picks the branch.
                                ThreadPool.QueueUserWorkItem((object o) =>
                                {
                                    // The using blocks make the worker the owner of both events,
                                    // so they are disposed when the loop ends on a terminal signal
                                    // or an exception.
                                    using (EventWaitHandle terminalEvent = (EventWaitHandle)((WaitHandle[])o)[0])
                                    using (ManualResetEvent manualResetEvent = (ManualResetEvent)((WaitHandle[])o)[1])
                                    {
                                        try
                                        {
                                            while (true)
                                            {
                                                // The start time is taken before the wait, so the
                                                // check further down measures the wait plus the
                                                // processing of the event source.
                                                DateTime waitingBegin = DateTime.Now;
                                                // The wait times out after three seconds. When more
                                                // than one handle is signalled, WaitAny returns the
                                                // lowest index, so a pending terminal request wins
                                                // over a driver event.
                                                int signaledIndex = WaitHandle.WaitAny(new WaitHandle[] { terminalEvent, manualResetEvent }, 3000);
                                                // Index 0 is the named terminal event.
                                                // StopSelnotraVpcEventMonitorThread sets it once the
                                                // request count reaches zero.
                                                if (signaledIndex == 0)
                                                {
                                                    LogUtil.Logger.Info("SelnotraVpcEventMonitor.SelnotraVpcEventMonitorThread Received terminal event, will closed.");
                                                    break;
                                                }
                                                else if (signaledIndex == 1)
                                                {
                                                    // The handle field is read each time an event
                                                    // arrives, so this call uses the handle as it stands
                                                    // at that moment.
                                                    this.CheckVpcEventSourceAndNotify(this.selnotraVpcHandle);

                                                    // Reset the event to a nonsignaled state.
                                                    manualResetEvent.Reset();

                                                    // Example: if the wait began at t=0 and the driver
                                                    // event was handled by t=2.5 s, the elapsed time
                                                    // exceeds two seconds and battery data is also
                                                    // refreshed. An event handled at t=0.3 s only
                                                    // triggers the event-source check.
                                                    if (DateTime.Now - waitingBegin > TimeSpan.FromSeconds(2))
                                                    {
                                                        // This is possible caused by WIN+L or resume from sleep.
                                                        this.RetrieveBatteryInformationAndNotify();
                                                    }
                                                }
                                                else if (signaledIndex == WaitHandle.WaitTimeout)
                                                {
                                                    // This occurs when system enters suspended mode (WaitForSingleObject returns WAIT_TIMEOUT)
                                                    this.RetrieveBatteryInformationAndNotify();
                                                }
                                                else
                                                {
                                                    // Only two handles are waited on with a timeout, so
                                                    // any other index is unexpected. It is logged and
                                                    // the loop continues waiting.
                                                    LogUtil.Logger.Warn(string.Format("SelnotraVpcEventMonitor.SelnotraVpcEventMonitorThread Received unknown event arrange index \"{0}\".", signaledIndex));
                                                }
                                            } ////while
                                        }
                                        catch (Exception ex)
                                        {
                                            // An exception ends the loop for good. The using
                                            // blocks then dispose both events, and the request
                                            // counter is left as it was.
                                            LogUtil.Logger.Error("Exception in event monitor thread: " + ex.Message);
                                        }
                                    }
                                }, new WaitHandle[] { eventTerminalEvent, eventManualResetEvent });

                                // Objects are now owned by the monitoring thread  - Avoid dispose
                                eventManualResetEvent = null;
                                eventTerminalEvent = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Setup failures such as event creation or queueing errors are logged.
                            // The finally block then disposes whichever event still belongs to
                            // this method.
                            LogUtil.Logger.Error("Exception during event monitor setup: " + ex.Message);
                        }
                        finally
                        {
                            // After a successful hand-off both locals are null, so these calls do
                            // nothing. They release the events only when the work item was not
                            // queued.
                            eventManualResetEvent?.Dispose();
                            eventTerminalEvent?.Dispose();
                        }
                    }
                }
                else
                {
                    // The decrement is atomic. When the result is 1 or more, another requester
                    // still needs the monitor, and nothing else happens.
                    int requestCount = Interlocked.Decrement(ref this.eventMonitorRequestCount);
                    if (requestCount <= 0)
                    {
                        // This resets the counter to zero only if it still holds the value just
                        // read. Example: an extra stop with the count at 0 decrements it to -1,
                        // the exchange sets it back to 0, and the next start then sees 1 and sets
                        // up the worker again.
                        Interlocked.CompareExchange(ref this.eventMonitorRequestCount, 0, requestCount);
                        // The terminal event need to be created previously to monitor thread so can be opened normally.
                        // The terminal thread wait for terminal event to terminate monitor thread and it can make thread quit placidly.
                        using (EventWaitHandle eventTerminalEvent = new EventWaitHandle(false, EventResetMode.ManualReset, acpiVpcDriverTerminalEventName))
                        {
                            // Setting the named event wakes the worker at index 0, and the worker
                            // leaves its loop. The using block closes only this method's own
                            // handle to the event.
                            eventTerminalEvent.Set();
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logs both the message and the stack trace. The caller still receives the counter
                // value from the Start or Stop wrapper.
                LogUtil.Logger.Error("SelnotraVpcEventMonitorThread has an exception, message: " + exception.Message + ", stack trace: " + exception.StackTrace);
            }
        }
        
        /// <summary>
        /// Notify the events which is registered for, and delete the unused one.
        /// </summary>
        /// <param name="eventType">
        /// Specified the event type.
        /// </param>
        private void NotifyEventsAndDeleteUnused(SelnotraVpcEventMonitorType eventType)
        {
            // This is the same lock that registration edits take, so names cannot be added or
            // removed mid-scan. The Notify path reaches this method while already holding the
            // lock, which is allowed because C# lock is re-entrant on the same thread.
            lock (gLockRegistryList)
            {
                // The loop walks backwards so that RemoveAt(i) never shifts an entry that has not
                // been visited yet. Example: with [a, b, c] and c gone, index 2 is removed, and
                // then b at index 1 and a at index 0 are still checked.
                for (int i = this.selnotraVpcEventMonitorRegistryList[(int)eventType].Count - 1; i >= 0; i -= 1)
                {
                    EventWaitHandle eventWaitHandle;
                    // Opening by name succeeds only while some handle to that event still exists.
                    // Names whose owners have disposed their events therefore drop out of the list
                    // here, including names left behind when a waiter never reached its unregister
                    // call.
                    if (EventWaitHandle.TryOpenExisting(this.selnotraVpcEventMonitorRegistryList[(int)eventType][i], out eventWaitHandle))
                    {
                        // The long-poll waiters create auto-reset events, so one Set releases one
                        // WaitAny call in that waiter. The handle opened here is disposed at once
                        // because it is used only to signal.
                        eventWaitHandle.Set();
                        eventWaitHandle.Dispose();
                    }
                    else
                    {
                        this.selnotraVpcEventMonitorRegistryList[(int)eventType].RemoveAt(i);
                    }
                }
            }
        }

        // The following methods from driver IOCTL will be used to get VPC event source:
        // IOCTL_ENERGYDRV_GETEVENT3
        // It can be used to know what the VPC event source is. Need to call with some information.
        // IOCTL_ENERGYDRV_INFO
        // It can be used to know what the VPC event source is. Doesn't need to call with some information.
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        private void CheckVpcEventSourceAndNotify(IntPtr handle)
        {
            // This bit mask is filled by the GETEVENT3 control. Each tested bit below selects one
            // monitor type to notify.
            uint eventSource = 0;
            // This flag stops the backlight listeners from being notified twice when both the
            // GETEVENT3 bit and the older INFO bit report the same change.
            bool isSetKblEventNotified = false;

            // If the first query fails, no listener is notified for this driver signal. The worker
            // still resets its event and waits for the next one.
            if (!NativeHelper.DoDeviceIoControl(handle, IoCtlEnergyDriverGetEventSource3, IntPtr.Zero, 0, ref eventSource))
            {
                LogUtil.Logger.Error(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify IOCTL_ENERGYDRV_GETEVENT3 failed, GetLastError() = {0}", Marshal.GetLastWin32Error()));
                return;
            }

            // 0x1000 KBLC_EVENT_BLC_CHANGE	The keyboard backlight has been reorganized by other programs or shortcut keys.        
            if ((eventSource & 0x1000) > 0)
            {
                LogUtil.Logger.Info(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify Notified by Keyboard backlight status change (new), IOCTL_ENERGYDRV_GETEVENT3 event source code is 0x{0:X8}", eventSource));
                isSetKblEventNotified = true;
                // This wakes every waiter registered for KeyboardBacklightStatus, such as the
                // GetBacklight and GetAllSettings long polls.
                this.NotifyEventsAndDeleteUnused(SelnotraVpcEventMonitorType.KeyboardBacklightStatus);
            }

            // This API only be used on old systems.
            // Old systems will not call GETEVENT3 under some circumstances, if backlight is changed, event will not be notified, so we need to call INFO this time.
            // It can be used to know what the VPC event source is. Doesn't need to call with some information.
            if ((eventSource & 0x00000002) > 0)
            {
                // This second mask comes from the INFO control. Its bits are read with meanings of
                // their own, so bit 0x20 means battery over temperature here but touchpad in
                // eventSource below.
                UInt32 eventSource2 = 0;
                uint eventSourceInfoType = (uint)EInfoType.EGetVpcEventSource;

                // Call the method again to get event source.
                if (!NativeHelper.DoDeviceIoControl(handle, IoCtlEnergyDriverGetInfo, ref eventSourceInfoType, ref eventSource2))
                {
                    // A failed INFO query skips only the three INFO-based notifications. The
                    // touchpad check below still runs on the first mask.
                    LogUtil.Logger.Error(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify IOCTL_ENERGYDRV_INFO failed, GetLastError() = {0}", Marshal.GetLastWin32Error()));
                }
                else
                {
                    // 0x00000002 KEYBOARD_BACKLIGHT_STATUS CHANGE
                    if (!isSetKblEventNotified && (eventSource2 & 0x00000002) > 0)
                    {
                        LogUtil.Logger.Info(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify Notified by Keyboard backlight status change (old), IOCTL_ENERGYDRV_INFO event source code is 0x{0:X8}", eventSource2));
                        // Example: eventSource 0x1002 notifies backlight listeners through the new
                        // path and sets the flag. If eventSource2 then has bit 0x2 set, this
                        // branch is skipped, but its 0x20 and 0x08 bits are still checked.
                        this.NotifyEventsAndDeleteUnused(SelnotraVpcEventMonitorType.KeyboardBacklightStatus);
                    }

                    // Battery over temperature
                    if ((eventSource2 & 0x00000020) > 0)
                    {
                        LogUtil.Logger.Info(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify Notified by battery over temperature, IOCTL_ENERGYDRV_INFO event source code is 0x{0:X8}", eventSource2));
                        // This wakes listeners registered for BatteryOverTemp. It is checked
                        // independently of the backlight bit, so one INFO result can wake several
                        // monitor types.
                        this.NotifyEventsAndDeleteUnused(SelnotraVpcEventMonitorType.BatteryOverTemp);
                    }

                    // Adapter status change
                    if ((eventSource2 & 0x00000008) > 0)
                    {
                        LogUtil.Logger.Info(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify Notified by adapter status change, IOCTL_ENERGYDRV_INFO event source code is 0x{0:X8}", eventSource2));
                        // This wakes listeners registered for AdapterStatus. It is the third
                        // independent INFO bit test.
                        this.NotifyEventsAndDeleteUnused(SelnotraVpcEventMonitorType.AdapterStatus);
                    }
                }
            }

            // Touchpad Enabled/Disabled By Indicator Hotkey
            if ((eventSource & 0x00000020) > 0 || (eventSource & 0x00000400) > 0)
            {
                LogUtil.Logger.Info(string.Format("SelnotraVpcEventMonitor.CheckVpcEventSourceAndNotify Notified by touchpad status change, IOCTL_ENERGYDRV_GETEVENT3 event source code is 0x{0:X8}", eventSource));
                // Either GETEVENT3 bit wakes the touchpad listeners. Example: eventSource 0x0420
                // sets both bits, and the listeners are still notified only once.
                this.NotifyEventsAndDeleteUnused(SelnotraVpcEventMonitorType.TouchpadStatus);
            }
        }

        private void RetrieveBatteryInformationAndNotify()
        {
        }

        /// <summary>
        /// Operate on SelnotraVpcEventRegisterList.
        /// </summary>
        /// <param name="operation">
        /// The operation type.
        /// </param>
        /// <param name="eventType">
        /// The event type.
        /// </param>
        /// <param name="ewhName">
        /// The event name.
        /// </param>
        /// <returns>
        /// The edit result.
        /// </returns>
        private SelnotraVpcEventRegistryResult OperateOnSelnotraVpcEventRegisterList(
            OperationType operation,
            SelnotraVpcEventMonitorType eventType,
            string ewhName)
        {
            // The whole operation runs under the registry lock, including the readiness check. A
            // monitor restart that replaces the list cannot interleave with an edit.
            lock (gLockRegistryList)
            {
                try
                {
                    // The list exists with all slots only after a successful driver registration
                    // in the start path. Before that, every operation returns MonitorNotStart, and
                    // long polls then wake only on their initial signal and their timeout.
                    if (this.selnotraVpcEventMonitorRegistryList == null || this.selnotraVpcEventMonitorRegistryList.Count < (int)SelnotraVpcEventMonitorType.SelnotraVpcEventMonitorTypeMaxCount)
                    {
                        LogUtil.Logger.Warn("SelnotraVpcEventMonitor.EditSelnotraVpcEventRegisterList failed, monitor thread not start now.");
                        return SelnotraVpcEventRegistryResult.MonitorNotStart;
                    }

                    int typeIndex = (int)eventType;
                    string eventName = ewhName;

                    // An enum value cast from an integer can fall outside the list. Any index
                    // below 0 or at or above the maximum count is rejected as Unknown instead of
                    // throwing.
                    if (typeIndex < 0 || typeIndex >= (int)SelnotraVpcEventMonitorType.SelnotraVpcEventMonitorTypeMaxCount)
                    {
                        LogUtil.Logger.Warn("SelnotraVpcEventMonitor.EditSelnotraVpcEventRegisterList index out of range");
                        return SelnotraVpcEventRegistryResult.Unknown;
                    }

                    switch (operation)
                    {
                        case OperationType.Register:
                            // Make sure the ewhName is unique in the specified monitor type list.
                            if (this.selnotraVpcEventMonitorRegistryList[typeIndex].Contains(eventName) == false)
                            {
                                this.selnotraVpcEventMonitorRegistryList[typeIndex].Add(eventName);
                            }
                            else
                            {
                                LogUtil.Logger.Warn("SelnotraVpcEventMonitor.SelnotraVpcEventMonitorThread event \"" + eventName + "\" already exist.");
                            }

                            break;

                        case OperationType.UnRegister:
                            // Make sure there is already a registered event name.
                            if (this.selnotraVpcEventMonitorRegistryList[typeIndex].Contains(eventName))
                            {
                                // Remove deletes the first match. Because Register keeps names
                                // unique per type, that removes the only copy.
                                this.selnotraVpcEventMonitorRegistryList[typeIndex].Remove(eventName);
                            }
                            else
                            {
                                LogUtil.Logger.Warn("SelnotraVpcEventMonitor.SelnotraVpcEventMonitorThread event \"" + eventName + "\" cannot find.");
                            }

                            break;

                        case OperationType.Notify:
                            // Setting the events happens under the lock already held, and names of
                            // vanished events are pruned during the same pass.
                            this.NotifyEventsAndDeleteUnused((SelnotraVpcEventMonitorType)typeIndex);
                            break;
                    }

                    // Success is also returned after a duplicate register or a missing unregister,
                    // because those cases are only logged.
                    return SelnotraVpcEventRegistryResult.Success;
                }
                catch (Exception exception)
                {
                    LogUtil.Logger.Warn("SelnotraVpcEventMonitor.EditSelnotraVpcEventRegisterList failed,  ex = \"" + exception.Message + "\", unknown reason.");
                    // Any exception inside the edit, such as one from opening an event, becomes
                    // Unknown. The lock is released when the lock block exits.
                    return SelnotraVpcEventRegistryResult.Unknown;
                }
            }
        }
        #endregion
       
        #region "IBatteryInformation APIs"

        /// <summary>
        /// Get the information of battery capability.
        /// </summary>
        /// <returns>
        /// Return the battery capability.
        /// </returns>
        Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse IBatteryInformation.GetCapability()
        {
            // Explicit implementation is needed because IBatteryInformation, IBatteryManagement,
            // IPower and IPowerProfile each declare GetCapability with a different return type.
            // Callers reach each one through the matching interface.
            return BatteryAgent.GetInstance().GetBatteryInformationCapability();
        }

        /// <summary>
        /// Get the information of battery.
        /// </summary>
        /// <returns>
        /// Return the battery information.
        /// </returns>
        public BatteryInformationResponse GetBatteryInformation()
        {
            return BatteryAgent.GetInstance().GetBatteryInformation();
        }
        #endregion

        #region "IBatteryManagement APIs"

        /// <summary>
        /// Get the information of battery management capability.
        /// </summary>
        /// <returns>
        /// Return the battery management capability.
        /// </returns>
        Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse IBatteryManagement.GetCapability()
        {
            // The battery management capability comes from BatteryAgent as well, but through a
            // separate query from the battery information capability above.
            return BatteryAgent.GetInstance().GetBatteryManagementCapability();
        }

        /// <summary>
        /// Get the information of battery status.
        /// </summary>
        /// <returns>
        /// Return the battery status.
        /// </returns>
        public BatteryMgmtResponse GetBatteryStatus()
        {
            return BatteryAgent.GetInstance().GetBatteryStatus();
        }

        /// <summary>
        /// Get the information of battery charge mode.
        /// </summary>
        /// <returns>
        /// Return the battery charge mode.
        /// </returns>
        public BatteryMgmtResponse GetBatteryChargeMode()
        {
            return BatteryAgent.GetInstance().GetBatteryChargeMode();
        }

        /// <summary>
        /// Set the information of battery charge mode.
        /// </summary>
        /// <param name="request">
        /// The battery charge mode request.
        /// </param>
        /// <returns>
        /// Return the response of operation result.
        /// </returns>
        public BatteryMgmtResponse SetBatteryChargeMode(BatteryMgmtRequest request)
        {
            return BatteryAgent.GetInstance().SetBatteryChargeMode(request);
        }

        /// <summary>
        /// Get the existence of battery temporary mode.
        /// </summary>
        /// <returns>
        /// Return the existence of battery temporary mode.
        /// </returns>
        public BatteryMgmtResponse GetBatteryTemporaryMode()
        {
            return BatteryAgent.GetInstance().GetBatteryTemporaryMode();
        }

        /// <summary>
        /// Get the information of test charge mode.
        /// </summary>
        /// <returns>
        /// Return the battery charge mode.
        /// </returns>
        public BatteryMgmtResponse GetBatteryNightChargeMode()
        {
            return BatteryAgent.GetInstance().GetBatteryNightChargeMode();
        }

        /// <summary>
        /// Set the information of test charge mode.
        /// </summary>
        /// <param name="request">
        /// The night charge mode request.
        /// </param>
        /// <returns>
        /// Return the response of operation result.
        /// </returns>
        public BatteryMgmtResponse SetBatteryNightChargeMode(BatteryMgmtRequest request)
        {
            return BatteryAgent.GetInstance().SetBatteryNightChargeMode(request);
        }

        /// <summary>
        /// Restore the night charge mode back to default setting.
        /// </summary>
        public void RestoreNightChargeMode()
        {
            BatteryAgent.GetInstance().RestoreNightChargeMode();
        }

        /// <summary>
        /// Restore the charge mode back to default setting.
        /// </summary>
        public void RestoreChargeMode()
        {
            BatteryAgent.GetInstance().RestoreChargeMode();
        }

        /// <summary>
        /// Check whether Vantage is installed.
        /// </summary>
        /// <returns>
        /// Installed or not.
        /// </returns>
        public bool IsVantageInstalled()
        {
            return BatteryAgent.GetInstance().IsVantageInstalled();
        }

        /// <summary>
        /// Check whether Vantage or its light edition is installed.
        /// </summary>
        /// <returns>
        /// Installed or not.
        /// </returns>
        public bool IsVantageOrLeInstalled()
        {
            return BatteryAgent.GetInstance().IsVantageOrLeInstalled();
        }
        #endregion

        #region "IPower APIs"

        /// <summary>
        /// Get the information of power capability.
        /// </summary>
        /// <returns>
        /// Return the power capability.
        /// </returns>
        Evritra.Modern.Contracts.Power.CapabilityResponse IPower.GetCapability()
        {
            // The power capability is answered by PowerAgent, the same agent that handles the ITS
            // mode and power plan calls below.
            return PowerAgent.GetInstance().GetPowerCapability();
        }

        /// <summary>
        /// Get all power setting.
        /// </summary>
        /// <returns>
        /// Return the response which contains power setting.
        /// </returns>
        public PowerSettingsResponse GetAllPowerSettings()
        {
            return PowerAgent.GetInstance().GetAllPowerSettings();
        }

        /// <summary>
        /// Get the information of geek mode.
        /// </summary>
        /// <param name="request">
        /// The request which contains key and value.
        /// </param>
        /// <returns>
        /// Return the response of operation result.
        /// </returns>
        public PowerSettingsResponse GetITSMode(PowerSettingsRequest request)
        {
            return PowerAgent.GetInstance().GetITSMode(request);
        }

        /// <summary>
        /// Set the information of geek mode.
        /// </summary>
        /// <param name="request">
        /// The request which contains key and value.
        /// </param>
        /// <returns>
        /// Return the response of operation result.
        /// </returns>
        public PowerSettingsResponse SetITSMode(PowerSettingsRequest request)
        {
            return PowerAgent.GetInstance().SetITSMode(request);
        }
        
        /// <summary>
        /// Set the information of geek mode auto transition
        /// </summary>
        /// <param name="request">
        ///   The request which contains key and value.
        /// </param>
        /// <returns>
        ///   Return the response of operation result.
        /// </returns>
        public PowerSettingsResponse SetITSAutoTransition(PowerSettingsRequest request)
        {
            return PowerAgent.GetInstance().SetITSAutoTransition(request);
        }
        

        #endregion

        #region "IPowerProfile"

        /// <summary>
        /// Get the information of power profile capability.
        /// </summary>
        /// <returns>
        /// Return the power profile capability.
        /// </returns>
        Evritra.Modern.Contracts.PowerProfile.CapabilityResponse IPowerProfile.GetCapability()
        {
            // The power profile capability also comes from PowerAgent, through a different query
            // from IPower.GetCapability.
            return PowerAgent.GetInstance().GetPowerProfileCapability();
        }

        /// <summary>
        /// Get power plan.
        /// </summary>
        /// <returns>
        /// Return the power plan.
        /// </returns>
        public PowerProfileResponse GetPowerPlan()
        {
            return PowerAgent.GetInstance().GetPowerPlan();
        }

        /// <summary>
        /// Set power plan.
        /// </summary>
        /// <param name="request">
        /// The power plan request.
        /// </param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void SetPowerPlan(PowerProfileRequest request)
        {
            PowerAgent.GetInstance().SetPowerPlan(request);
        }

        /// <summary>
        /// Get USB charging mode.
        /// </summary>
        /// <returns>
        /// Return the power plan.
        /// </returns>
        public PowerProfileResponse GetUSBChargingMode()
        {
            return PowerAgent.GetInstance().GetUSBChargingMode();
        }

        public PowerProfileResponse SetUSBChargingMode(PowerProfileRequest request)
        {
            return PowerAgent.GetInstance().SetUSBChargingMode(request);
        }

        /// <summary>
        /// Restore power contract value to default, including:
        ///   Charge mode
        ///   Geek mode and its auto transition
        ///   Battery warranty toast
        ///   Keyboard FnLock
        ///   Keyboard Backlight
        /// </summary>
        public void RestoreDefault()
        {
            // The auto-transition setting is restored before geek mode itself, so the mode's
            // default is applied last.
            PowerAgent.GetInstance().ItsAutoTransRestoreDefault();
            PowerAgent.GetInstance().GeekModeRestoreDefault();

            // Resets the battery warranty toast state that BatWarrantyToastUtils keeps.
            BatWarrantyToastUtils.RegBatWarrantyToastRestoreDefault();

            // The FN lock default is set on, through SetFnLockStatus with its read-back loop, so
            // this step can take about half a second when the driver is slow to confirm.
            KeyboardHandler.FnLockStatusRestoreDefault();
            // Clears backlight reserve and sets the auto-dim control to always-on where the
            // current values differ. Missing capabilities leave the backlight untouched.
            KeyboardHandler.KeyboardBacklightRestoreDefault();

            BatteryAgent.GetInstance().BatteryChargeModeRestoreDefault();

            // The charge mode is read again after the restore, so listeners of the custom event
            // receive the restored value rather than the old one.
            EventUtils.FireCustomEvent(EventUtils.CustomEventType.ChargeModeChangeEvent, GetBatteryChargeMode().ToJson());

            //NightCharge reset after chcharge mode 
            BatteryMgmtHandler.RestoreBatteryNightChargeMode();
        }
        #endregion

        #region "MigrateRegistry"

        /// <summary>
        /// Migrate old registry to addin namespace.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public static void MigrateRegistry()
        {
            // Any exception ends the migration silently. The flag written further down is set
            // before any value is copied, so every later call returns at the flag check, whether
            // or not this run finished.
            try
            {
                RegistryKey localRootKey = Registry.CurrentUser;
                // Opens the new per-user key for writing, creating it if needed, because the
                // migration flag is written to it.
                RegistryKey addinRegistryKey = localRootKey.CreateSubKey("SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin", true);
                if (addinRegistryKey == null)
                {
                    LogUtil.Logger.Info("Null addinRegistryKey");

                    localRootKey.Close();

                    return;
                }

                object registryMigrated = addinRegistryKey.GetValue("RegistryMigrated");

                // The migration counts as done when the value exists and converts to an integer
                // above zero. A value of 0 or a missing value lets the migration run.
                if (registryMigrated != null && Convert.ToInt32(registryMigrated) > 0)
                {
                    LogUtil.Logger.Info("Previously registry already migrated");

                    addinRegistryKey.Close();

                    localRootKey.Close();

                    return;
                }

                // Writing the flag first makes the migration run at most once per user profile.
                addinRegistryKey.SetValue("RegistryMigrated", 1, RegistryValueKind.DWord);

                const string PluginDataKey = "SOFTWARE\\Evritra\\ImController\\PluginData\\IdeaNotebookPlugin";
                // The old key is opened writable because every value copied from it is then
                // deleted. If the key does not exist, there is nothing to migrate and all keys are
                // closed.
                RegistryKey pluginRegistryKey = localRootKey.OpenSubKey(PluginDataKey, true);
                if (pluginRegistryKey == null)
                {
                    LogUtil.Logger.Info("Null pluginRegistryKey");

                    addinRegistryKey.Close();

                    localRootKey.Close();

                    return;
                }

                object readOsSessionChangeEvent = pluginRegistryKey.GetValue("ImController.Privilege.ReceiveEvents");

                // A value of exactly 1 is cleared to 0, and session change events are registered
                // through the add-in entry instead.
                if (readOsSessionChangeEvent != null && Convert.ToInt32(readOsSessionChangeEvent) == 1)
                {
                    pluginRegistryKey.SetValue("ImController.Privilege.ReceiveEvents", 0);
                    AddinEntry.RegisterUndelayedSessionChangeEvents();
                }

                LogUtil.Logger.Info(@"Migrating registries");
                object chargeMode = pluginRegistryKey.GetValue("BatteryChargeMode");

                if (chargeMode != null)
                {
                    LogUtil.Logger.Info(@"Migrating BatteryChargeMode");
                    // The charge mode is stored as an expandable string holding the old value's
                    // text, and then it is removed from the old key.
                    addinRegistryKey.SetValue("BatteryChargeMode", chargeMode.ToString(), RegistryValueKind.ExpandString);
                    pluginRegistryKey.DeleteValue("BatteryChargeMode");
                }

                object chargeModeSetByUser = pluginRegistryKey.GetValue("ChargeModeSetByUser");

                if (chargeModeSetByUser != null)
                {
                    LogUtil.Logger.Info(@"Deleting ChargeModeSetByUser");
                    // This value is not copied. It is read, deleted, and, when it equals 1, it
                    // causes the same session change registration as the privilege flag above.
                    int userChangeChargeMode = Convert.ToInt32(chargeModeSetByUser);
                    pluginRegistryKey.DeleteValue("ChargeModeSetByUser");

                    if (userChangeChargeMode == 1)
                    {
                        AddinEntry.RegisterUndelayedSessionChangeEvents();
                    }
                }

                // This value and the next one are only deleted, despite the migrate wording in the
                // log lines.
                if (pluginRegistryKey.GetValue("ITSAutoTransitionToastTimes") != null)
                {
                    LogUtil.Logger.Info(@"Migrating ITSAutoTransitionToastTimes");
                    pluginRegistryKey.DeleteValue("ITSAutoTransitionToastTimes");
                }

                if (pluginRegistryKey.GetValue("ITSATLastDisplayTime") != null)
                {
                    LogUtil.Logger.Info(@"Migrating ITSATLastDisplayTime");
                    pluginRegistryKey.DeleteValue("ITSATLastDisplayTime");
                }

                // The warranty subkey is built from PluginDataKey, so it lies under the same old
                // key. If it is missing, the migration stops after the charge values.
                const string PluginWarrantyKey = PluginDataKey + "\\BatWarranty\\Toast";
                RegistryKey pluginWarrantyKey = localRootKey.OpenSubKey(PluginWarrantyKey, true);
                if (pluginWarrantyKey == null)
                {
                    LogUtil.Logger.Info("Null pluginWarrantyKey");

                    pluginRegistryKey.Close();

                    addinRegistryKey.Close();

                    localRootKey.Close();

                    return;
                }

                const string AddinWarrantyKey = "SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin\\BatWarranty\\Toast";
                // The destination warranty key is opened writable, or created if absent, under the
                // new add-in key.
                RegistryKey addinWarrantyKey = localRootKey.CreateSubKey(AddinWarrantyKey, true);
                if (addinWarrantyKey == null)
                {
                    LogUtil.Logger.Info("Null addinWarrantyKey");

                    pluginWarrantyKey.Close();

                    pluginRegistryKey.Close();

                    addinRegistryKey.Close();

                    localRootKey.Close();

                    return;
                }

                object warrantyId = pluginWarrantyKey.GetValue("Id");

                if (warrantyId != null)
                {
                    LogUtil.Logger.Info(@"Migrating battery warranty Id");
                    // Types are normalized while copying: Id and NeverCallApi become DWORD
                    // integers and LastDisplayTime becomes a QWORD. A value that cannot be
                    // converted throws, and the outer catch ends the migration.
                    addinWarrantyKey.SetValue("Id", Convert.ToInt32(warrantyId), RegistryValueKind.DWord);
                    pluginWarrantyKey.DeleteValue("Id");
                }

                object warrantyTime = pluginWarrantyKey.GetValue("LastDisplayTime");

                if (warrantyTime != null)
                {
                    LogUtil.Logger.Info(@"Migrating battery warranty LastDisplayTime");
                    addinWarrantyKey.SetValue("LastDisplayTime", Convert.ToInt64(warrantyTime), RegistryValueKind.QWord);
                    pluginWarrantyKey.DeleteValue("LastDisplayTime");
                }

                object warrantyNeverApi = pluginWarrantyKey.GetValue("NeverCallApi");

                if (warrantyNeverApi != null)
                {
                    LogUtil.Logger.Info(@"Migrating battery warranty NeverCallApi");
                    addinWarrantyKey.SetValue("NeverCallApi", Convert.ToInt32(warrantyNeverApi), RegistryValueKind.DWord);
                    pluginWarrantyKey.DeleteValue("NeverCallApi");
                }

                // Child keys are closed before their parents, and every early return above closes
                // the keys it had opened in the same order.
                addinWarrantyKey.Close();

                pluginWarrantyKey.Close();

                pluginRegistryKey.Close();

                addinRegistryKey.Close();

                localRootKey.Close();
            }
            catch (Exception)
            {
                // no-op
            }
        }
        #endregion

        #region "IKeyboard - PrimeKey related API implementation"

        /// <summary>
        /// Builds the keyboard capability list, in which the presence of a key signals support and
        /// each value is the text False. When the driver handle cannot be opened, the list is
        /// returned empty.
        /// </summary>
        public Evritra.Modern.Contracts.Keyboard.CapabilityResponse GetCapabilityResponse()
        {
            var capabilityResponse = new Evritra.Modern.Contracts.Keyboard.CapabilityResponse { List = new CapabilityList() };

            if (!IdeaNotebookAddin.ContractHandlers.KeyboardHandler.CheckHandle())
            {
                return capabilityResponse;
            }

            // The backlight key is added when IsSupportBacklight, through either the KBLC levels
            // or the older status control, reports support.
            if (KeyboardHandler.IsSupportBacklight())
            {
                var capability = new Capability
                {
                    key = KeyboardContractConstants.Get.ValueKeyboardBacklightControl,
                    value = XMLBoolean.False.ToString()
                };

                capabilityResponse.List.Items.Add(capability);
            }

            // A single top-row capability bit adds two keys, prime key and FN lock, because both
            // come from the same driver status word.
            if (KeyboardHandler.IsSupportTopRowFunctions())
            {
                // Add Prime Key status capability.
                var capability = new Capability
                {
                    key = KeyboardContractConstants.Get.ValuePrimeKey,
                    value = XMLBoolean.False.ToString()
                };

                capabilityResponse.List.Items.Add(capability);

                // Add FN Lock status capability.
                capability = new Capability
                {
                    key = KeyboardContractConstants.Get.ValueFnLockStatus,
                    value = XMLBoolean.False.ToString()
                };

                capabilityResponse.List.Items.Add(capability);
            }

            return capabilityResponse;
        }

        /// <summary>
        /// Sends one KBLC input code and returns the value the driver leaves in bytesReturned.
        /// UInt32.MaxValue is the failure result, and callers such as GetKblLevels test for it
        /// before decoding the value.
        /// </summary>
        public uint GetKblOutput(uint input)
        {
            uint kblInput = input;
            uint bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(
                    this.selnotraVpcHandle,
                    IoCtlKblC,
                    ref kblInput,
                    ref bytesReturned))
            {
                return bytesReturned;
            }
            else
            {
                // The last error is captured before any logging call can overwrite it. Both log
                // lines are written on the failure path.
                int iErrCode = Marshal.GetLastWin32Error();
                LogUtil.Logger.Info($"GetKblOutput failed, error code: {iErrCode}");
            }

            LogUtil.Logger.Info("Do not support KBLC");
            return UInt32.MaxValue;
        }

        /// <summary>
        /// Works the same way as GetKblOutput but uses the KBLR control. Failure returns
        /// UInt32.MaxValue without logging an error code.
        /// </summary>
        public uint GetKBLROutput(uint input)
        {
            uint kblrInput = input;
            uint bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(
                    this.selnotraVpcHandle,
                    IoCtlKblR,
                    ref kblrInput,
                    ref bytesReturned))
            {
                return bytesReturned;
            }

            LogUtil.Logger.Info("Do not support KBLR");
            return UInt32.MaxValue;
        }

        public bool DoesSupportBacklightReserve()
        {
            // Support requires the capability query to return exactly SUPPORT_GET_SET. A failed
            // call (MaxValue) or any other capability value both mean not supported.
            uint kblr_output = KeyboardHandler.GetKBLROutput((uint)KblrInput.KBLR_GET_CAPABILITY);
            if (UInt32.MaxValue == kblr_output)
                return false;
            else if (kblr_output != (uint)KblrCapability.SUPPORT_GET_SET)
                return false;

            return true;
        }

        /// <summary>
        /// Returns three states: null when unsupported or for an unrecognized status, false for
        /// IsTmp and true for IsSave. Each call re-queries the capability before reading the
        /// status.
        /// </summary>
        public bool? GetBacklightReserve()
        {
            if (!DoesSupportBacklightReserve())
                return null;

            uint kblr_output = KeyboardHandler.GetKBLROutput((uint)KblrInput.KBLR_GET_STATUS);
            if (kblr_output == (uint)KblrStatus.IsTmp)
                return false;
            else if (kblr_output == (uint)KblrStatus.IsSave)
                return true;

            return null;
        }

        public bool SetBacklightReserve(bool save)
        {
            if (!DoesSupportBacklightReserve())
            {
                return false;
            }

            // The return value of the set call is ignored. Success is judged only by the polling
            // below.
            KeyboardHandler.GetKBLROutput(save ? (uint)KblrInput.KBLR_SET_SAVE : (uint)KblrInput.KBLR_SET_TMP);

            // The status is re-read up to ten times with 50 ms pauses, which is about half a
            // second at most. Each pass issues a capability query and a status query through
            // GetBacklightReserve.
            for (int i = 0; i < 10; ++i)
            {
                bool? reservedVar = GetBacklightReserve();

                if (reservedVar == save)
                {
                    return true;
                }

                Thread.Sleep(50);
            }

            return false;
        }

        /// <summary>
        /// KBLA counterpart of GetKblOutput. It returns the driver's value, or UInt32.MaxValue on
        /// failure.
        /// </summary>
        public uint GetKBLAOutput(uint input)
        {
            uint kblaInput = input;
            uint bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(
                    this.selnotraVpcHandle,
                    IoCtlKblA,
                    ref kblaInput,
                    ref bytesReturned))
            {
                return bytesReturned;
            }

            LogUtil.Logger.Info("Do not support KBLA");
            return UInt32.MaxValue;
        }

        public bool IsSupportBacklightAutoDim()
        {
            // Disable KLBA for ND since some model may claim to support but not
            if (IsARMDevice())
            {
                return false;
            }

            // The capability must equal SUPPORT_GET_SET exactly. As with KBLR, a failed call
            // returns MaxValue and is treated as unsupported.
            uint kbla_output = KeyboardHandler.GetKBLAOutput((uint)KblaInput.KBLA_GET_CAPABILITY);
            if (UInt32.MaxValue == kbla_output)
                return false;
            else if (kbla_output != (uint)KblaCapability.SUPPORT_GET_SET)
                return false;

            return true;
        }

        /// <summary>
        /// The mapping is inverted relative to the status names: IsAutoDim gives false and
        /// IsAlwaysOn gives true. Any other reply, or no support, gives null.
        /// </summary>
        public bool? GetBacklightAutoDimStatus()
        {
            if (!IsSupportBacklightAutoDim())
                return null;

            uint kbla_output = KeyboardHandler.GetKBLAOutput((uint)KblaInput.KBLA_GET_STATUS);
            if (kbla_output == (uint)KblaStatus.IsAutoDim)
                return false;
            else if (kbla_output == (uint)KblaStatus.IsAlwaysOn)
                return true;

            return null;
        }

        public bool SetBacklightAutoDim(bool enable)
        {
            if (!IsSupportBacklightAutoDim())
            {
                return false;
            }

            // true is sent as KBLA_SET_ALWAYSON and false as KBLA_SET_AUTODIM. This matches the
            // inverted mapping of GetBacklightAutoDimStatus, so the poll below compares like with
            // like.
            KeyboardHandler.GetKBLAOutput(enable ? (uint)KblaInput.KBLA_SET_ALWAYSON : (uint)KblaInput.KBLA_SET_AUTODIM);

            for (int i = 0; i < 10; ++i)
            {
                bool? reservedVar = this.GetBacklightAutoDimStatus();

                if (reservedVar == enable)
                {
                    return true;
                }

                Thread.Sleep(50);
            }

            return false;
        }

        /// <summary>
        /// Applies each auto-dim setting in the payload, and the payload's error code reflects only
        /// the last True or False value applied. The outer ErrorCode is Success whenever the list
        /// had items, while an empty or missing list gives GeneralFailure in both places.
        /// </summary>
        public Response SetBacklightAutoDim(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                if (!KeyboardHandler.CheckHandle())
                {
                    return new Response
                    {
                        Type = ResponseType.SingleResponse,
                        Payload = (new CommonResponse { ErrorCode = ErrorCodeType.NoCapability.ToString() }).ToJson(),
                        ErrorCode = (int)ErrorCodeType.NoCapability,
                        ErrorDesc = ErrorCodeType.NoCapability.ToString()
                    };
                }

                // A parse exception reaches the catch below, and RequestDispatcher.HandleException
                // builds the response from it.
                var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);
                if (request?.List?.Items?.Count > 0)
                {
                    bool bRet = false;
                    foreach (var setting in request.List.Items)
                    {
                        if (setting.key == KeyboardContractConstants.Get.ValueKeyboardBacklightAutoDimStatus)
                        {
                            // Values are compared case-insensitively with "True" and "False". Any
                            // other text leaves bRet unchanged, so a list holding only such values
                            // reports GeneralFailure.
                            if (setting.value.Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                bRet = this.SetBacklightAutoDim(true);
                            }
                            else if (setting.value.Equals(false.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                bRet = this.SetBacklightAutoDim(false);
                            }
                        }
                    }

                    return new Response
                    {
                        Type = ResponseType.SingleResponse,
                        Payload = (new CommonResponse { ErrorCode = bRet ? ErrorCodeType.Success.ToString() : ErrorCodeType.GeneralFailure.ToString() }).ToJson(),
                        ErrorCode = (int)ErrorCodeType.Success,
                        ErrorDesc = ErrorCodeType.Success.ToString()
                    };
                }

                response.Type = ResponseType.SingleResponse;
                response.Payload = new CommonResponse { ErrorCode = ErrorCodeType.GeneralFailure.ToString() }.ToJson();
                response.ErrorCode = (int)ErrorCodeType.GeneralFailure;
                response.ErrorDesc = ErrorCodeType.GeneralFailure.ToString();
            }
            catch (System.Exception e)
            {
                return RequestDispatcher.HandleException(e);
            }

            return response;
        }

        public uint GetKblLevels()
        {
            // In the KBLC capability reply, bit 0 marks a valid answer and the upper bits give the
            // level count. Example: reply 0x7 has bit 0 set and 7 >> 1 = 3, a four-level device;
            // reply 0x6 has bit 0 clear and becomes MaxValue.
            uint ret = KeyboardHandler.GetKblOutput((uint)KblcInput.KBLC_CAP);
            if (ret != UInt32.MaxValue)
            {
                if ((ret & 1) == 1)
                {
                    ret = ret >> 1;
                }
                else
                {
                    LogUtil.Logger.Info("KBLC_GET_CAPABILITY Failed");
                    ret = UInt32.MaxValue;
                }
            }

            // The result is 0 to 3 from a valid reply, some higher count if the driver reports
            // one, or UInt32.MaxValue when the KBLC control failed or its valid bit was clear.
            return ret;
        }

        /// <summary>
        /// Check system's backlight control capability.
        /// </summary>
        /// <returns>
        /// Capable or not.
        /// </returns>   
        public bool IsSupportBacklight()
        {
            // The KBLC level query is tried first. The older keyboard control is asked only when
            // that query gives MaxValue.
            uint keyboardCap = KeyboardHandler.GetKblLevels();
            uint level_control_in = KeyboardControlGetStatus;
            uint bytesReturned = 0;

            if (keyboardCap != UInt32.MaxValue)
            {
                // Level counts 1, 2 and 3 all mean the backlight can be controlled, while 0 and
                // any other count mean it cannot. The older control is not consulted in those
                // cases.
                if (keyboardCap == 0x01)
                {
                    ////Only support on/off.
                    return true;
                }
                else if (keyboardCap == 0x02)
                {
                    ////Support off, low, high levels.
                    return true;
                }
                else if (keyboardCap == 0x03)
                {
                    ////Support off, low, medium, high levels.
                    return true;
                }
                else if (keyboardCap == 0x00)
                {
                    ////Not support keyboard backlight control
                    LogUtil.Logger.Info("Not support keyboard backlight control");
                    return false;
                }
                else
                {
                    ////error occurs or it doesn't support
                    return false;
                }
            }
            else if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref level_control_in, ref bytesReturned))
            {
                // Check old system reply.
                LogUtil.Logger.Info("Old HALS method ");
                // The older control returns a status word in which the
                // SUPPORT_KBD_BACKLIGHT_CONTROL bits must all be set.
                return (bytesReturned & (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL) == (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL;
            }
            else
            {
            LogUtil.Logger.Error(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
            return false;
            }
        }

        /// <summary>
        /// Check system's prime key and FN lock capabilities.
        /// </summary>
        /// <returns>
        /// Capable or not.
        /// </returns>   
        public bool IsSupportTopRowFunctions()
        {
            // Top-row support is read only from the older keyboard control, never from KBLC. A
            // failed call counts as unsupported.
            uint level_control_in = KeyboardControlGetStatus;
            uint bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref level_control_in, ref bytesReturned))
            {
                return (bytesReturned & (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS) == (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS;
            }
            else
            {
                LogUtil.Logger.Error(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
                return false;
            }
        }

        #endregion

        #region "IKeyboard internal APIs"

        /// <summary>
        /// Get keyboard capabilities.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of all settings.
        /// </returns>
        public Response GetCapability(string payload, Action<Response> progressCallback = null)
        {
            // The payload and callback are not used. The response is the capability list from
            // GetCapabilityResponse, serialized to JSON.
            try
            {
                var capabilityResponse = KeyboardHandler.GetCapabilityResponse();
                
                var response =  new Response { ErrorCode = (int)ErrorCodeType.Success, ErrorDesc = ErrorCodeType.Success.ToString(), Payload = capabilityResponse.ToJson(), Type = ResponseType.SingleResponse };

                return response;
            }
            catch (System.Exception e)
            {
                return IdeaNotebookAddin.Entry.RequestDispatcher.HandleException(e);
            }
        }

        /// <summary>
        /// Get keyboard settings.
        /// </summary>
        /// <returns>
        /// Keyboard settings.
        /// </returns>
        public KeyboardSettingsResponse GetKeyboardSettings()
        {
            // Builds up to four settings: backlight level and status, then prime key and FN lock.
            // Each pair is added only when its driver query succeeded, and when the handle cannot
            // be opened the list is empty.
            var response = new Evritra.Modern.Contracts.Keyboard.KeyboardSettingsResponse { List = new SettingList() };

            if (!KeyboardHandler.CheckHandle())
            {
                return response;
            }

            var backLightLevelSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightLevel,
                value = ErrorCodeType.NoCapability.ToString()
            };

            var backLightStatusSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightStatus,
                value = ErrorCodeType.NoCapability.ToString()
            };

            var primeKeySetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValuePrimeKey,
                errorCode = ErrorCodeType.NoCapability.ToString()
            };

            var fnLockSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueFnLockStatus,
                errorCode = ErrorCodeType.NoCapability.ToString()
            };

            // The variable first holds the level count and is then reused for the raw status
            // reply. The branches below test the count before it is overwritten.
            uint ret = KeyboardHandler.GetKblLevels();
            uint ioctrl_in = KeyboardControlGetStatus;
            uint bytesReturned = 0;
            if (ret != UInt32.MaxValue)
            {
                if (ret == 0x01 || ret == 0x02 || ret == 0x03)
                {
                    // In this response the level setting is enabled True and the status setting
                    // enabled False. GetBacklightStatus sets both to False for the same device.
                    backLightLevelSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.True;
                    backLightStatusSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.False;

                    if (ret == 0x01)
                    {
                        // Device only support on and off level.
                        backLightLevelSetting.value = BacklightMaxLevelType.OnOff.ToString();

                        // Get KBLC_External_GET_STATUS
                        ret = KeyboardHandler.GetKblOutput((uint)KblcInput.KBLC_External_GET_STATUS);
                        // Bit 0 of the status reply marks it as valid, and the level sits in the
                        // low 15 bits after shifting. Example: reply 0x3 gives 1, Bright; reply
                        // 0x1 gives 0, Dim.
                        if ((ret & 1) == 1)
                        {
                            ret = ret >> 1;
                            if ((ret & 0x00007fff) == 0)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Dim.ToString();
                            }
                            else if ((ret & 0x00007fff) == 1)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Bright.ToString();
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                        }
                    }
                    else if (ret == 0x02)
                    {
                        // Device support dim, low and high level.
                        backLightLevelSetting.value = BacklightMaxLevelType.DimLowBright.ToString();

                        // Get KBLC_External_GET_DLH_STATUS
                        ret = KeyboardHandler.GetKblOutput((uint)KblcInput.KBLC_External_GET_DLH_STATUS);
                        if ((ret & 1) == 1)
                        {
                            ret = ret >> 1;
                            // On three-level devices the shifted value maps 0 to Dim, 1 to Bright
                            // and 2 to High. Other values keep the initial NoCapability text.
                            if ((ret & 0x00007fff) == 0)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Dim.ToString();
                            }
                            else if ((ret & 0x00007fff) == 1)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Bright.ToString();
                            }
                            else if ((ret & 0x00007fff) == 2)
                            {
                                backLightStatusSetting.value = BacklightLevelType.High.ToString();
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                        }
                    }
                    else if (ret == 0x03)
                    {
                        // Device support dim, low, medium and high level.
                        backLightLevelSetting.value = BacklightMaxLevelType.DimLowMediumHigh.ToString();

                        // Get the dim, low, medium and high level status
                        ret = KeyboardHandler.GetKblOutput(KblcGetDlmhStatus);
                        if ((ret & 1) == 1)
                        {
                            ret = ret >> 1;
                            // The four-level status carries a flag that, after the shift, must
                            // appear as bit 0x8000 before the level is read. Example: reply
                            // 0x10007 has bit 0 set, shifts to 0x8003, and the low bits 3 give
                            // Medium.
                            if ((ret & 0x00008000) == 0x00008000)
                            {
                                if ((ret & 0x00007fff) == 0)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.Dim.ToString();
                                }
                                else if ((ret & 0x00007fff) == 1)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.Bright.ToString();
                                }
                                else if ((ret & 0x00007fff) == 2)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.High.ToString();
                                }
                                else if ((ret & 0x00007fff) == 3)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.Medium.ToString();
                                }
                            }
                            else
                            {
                                // A valid reply without the 0x8000 flag reports NotSupported
                                // instead of a level.
                                backLightStatusSetting.value = BacklightLevelType.NotSupported.ToString();
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                        }
                    }
                }
                else if (ret == 0x00)
                {
                    // A level count of 0 marks both settings as NoCapability. A count above 3
                    // skips both branches, so the settings keep their initial values without an
                    // error code.
                    backLightLevelSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.True;
                    backLightLevelSetting.value = BacklightMaxLevelType.NoCapability.ToString();
                    backLightStatusSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.True;
                }

                // The backlight pair is added in every KBLC case, including the no-capability
                // ones.
                response.List.Items.Add(backLightLevelSetting);
                response.List.Items.Add(backLightStatusSetting);
            }
            else if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref bytesReturned))
            {
                // Keyboard backlight is supported.
                if ((bytesReturned & (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL) == (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL)
                {
                    backLightLevelSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.True;
                    backLightLevelSetting.value = BacklightMaxLevelType.OnOff.ToString();
                    backLightStatusSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.False;
                    // Under the older control, a set KEYBOARD_CONTROL_BACKLIGHT bit means Bright
                    // and a clear bit means Dim.
                    backLightStatusSetting.value = ((bytesReturned & (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT) == (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT) ? BacklightLevelType.Bright.ToString() : BacklightLevelType.Dim.ToString();
                }
                else
                {
                    backLightLevelSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.True;
                    backLightLevelSetting.value = BacklightMaxLevelType.NoCapability.ToString();
                    backLightStatusSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.True;
                }

                response.List.Items.Add(backLightLevelSetting);
                response.List.Items.Add(backLightStatusSetting);
            }
            else
            {
                // When both the KBLC and the older control fail, no backlight settings are added
                // at all. The prime key and FN lock query below still runs.
                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
            }
            
            // Both variables are passed by reference to the driver calls above, so they are reset
            // before the next status query.
            ioctrl_in = KeyboardControlGetStatus;
            bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref bytesReturned))
            {
                // Top row function keys(prime key and FN lock) are supported.
                if ((bytesReturned & (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS) == (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS)
                {
                    primeKeySetting.errorCode = ErrorCodeType.Success.ToString();
                    primeKeySetting.enabled = XMLBoolean.True;

                    // Prime key ISN NOT reverse.
                    if ((bytesReturned & (uint)KeyboardControl.KEYBOARD_CONTROL_PRIME_KEY_REVERSE) == 0)
                    {
                        // A clear KEYBOARD_CONTROL_PRIME_KEY_REVERSE bit reports ToFn, and a set
                        // bit reports Normal.
                        primeKeySetting.value = PrimeKeyType.ToFn.ToString();
                    }
                    else
                    {
                        primeKeySetting.value = PrimeKeyType.Normal.ToString();
                    }

                    fnLockSetting.errorCode = ErrorCodeType.Success.ToString();
                    fnLockSetting.enabled = XMLBoolean.False;

                    // The FN lock value is inverted: a set KEYBOARD_CONTROL_FN_LOCK bit reports
                    // False and a clear bit reports True. SetFnLockStatus and GetFnLockStatus read
                    // the bit the same way.
                    if ((bytesReturned & (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK) == (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK)
                    {
                        fnLockSetting.value = XMLBoolean.False.ToString();
                    }
                    else
                    {
                        fnLockSetting.value = XMLBoolean.True.ToString();
                    }
                }
                else
                {
                    primeKeySetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    primeKeySetting.enabled = XMLBoolean.True;
                    fnLockSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    fnLockSetting.enabled = XMLBoolean.True;
                }

                response.List.Items.Add(primeKeySetting);
                // The two top-row settings are added only when the status query succeeded, both as
                // Success or both as NoCapability.
                response.List.Items.Add(fnLockSetting);
            }
            else
            {
                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
            }
            
            return response;
        }

        /// <summary>
        /// Get all keyboard settings.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of all settings.
        /// </returns>
        public Response GetAllSettings(string payload, Action<Response> progressCallback = null)
        {
            Response response = new Response();

            try
            {
                // Monitor event thread always start
                var isMonitoringStarted = (this.StartSelnotraVpcEventMonitorThread() == 1);
                try
                {
                    // With no payload items, or no parseable duration, the method skips the long
                    // poll and returns the current settings at once.
                    var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);
                    if (request != null)
                    {
                        int? itemsCount = request.List?.Items?.Count;
                        if (itemsCount > 0)
                        {
                            // First throws when no item has the IntermediateDuration key. The
                            // inner catch below then returns the current settings with Success. A
                            // value TryParse rejects, such as null or text that is not a time
                            // span, is only logged.
                            if (TimeSpan.TryParse(
                                request.List.Items.First(setting => setting.key == KeyboardContractConstants.Get.ValueIntermediateDuration).value,
                                out TimeSpan delay))
                            {
                                // A fresh GUID gives this request its own named event, so
                                // concurrent long polls do not wake one another.
                                var guid = Guid.NewGuid();
                                // The event is created already signalled and auto-reset, so the
                                // first WaitAny returns 0 at once and the callback sends the
                                // current state before any change occurs.
                                using (EventWaitHandle eventWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, guid.ToString()))
                                {
                                    // Monitor the backlight and FN lock events.
                                    this.RegisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardBacklightStatus, guid.ToString());
                                    this.RegisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardFnLockStatus, guid.ToString());

                                    // The source cancels itself after the parsed delay, which
                                    // signals its token's wait handle. Example: a value of
                                    // "00:00:30" ends the poll after 30 seconds.
                                    var hSource = new CancellationTokenSource(delay);
                                    var eventHandleArray = new WaitHandle[2] { eventWaitHandle, hSource.Token.WaitHandle };
                                    while (true)
                                    {
                                        // There is no timeout here, because the token handle ends
                                        // the loop. If a change and the deadline are both pending,
                                        // index 0 wins, so the last update is reported before the
                                        // poll finishes.
                                        int iRetVal = WaitHandle.WaitAny(eventHandleArray);
                                        if (iRetVal == 0)
                                        {
                                            if (progressCallback != null)
                                            {
                                                try
                                                {
                                                    // Exceptions from the callback are swallowed and the
                                                    // loop keeps waiting, so a caller that dropped the
                                                    // request still holds this thread until the delay
                                                    // expires.
                                                    progressCallback.Invoke(new Response
                                                    {
                                                        Type = ResponseType.EnumEvent,
                                                        Payload = (KeyboardHandler.GetKeyboardSettings()).ToJson(),
                                                        ErrorCode = (int)ErrorCodeType.Success,
                                                        ErrorDesc = ErrorCodeType.Success.ToString()
                                                    });
                                                }
                                                catch (System.Exception)
                                                {
                                                    LogUtil.Logger.Info("request has been canceled");
                                                }
                                            }
                                        }
                                        else if (iRetVal == 1)
                                        {
                                            LogUtil.Logger.Info("GetAllSettings CancellationTokenSource trigged. Macro was deactivated, or backlight was called");
                                            response.Type = ResponseType.SingleResponse;
                                            // These fields are assigned again after the loop by a
                                            // fresh read, so the final payload comes from that
                                            // later read.
                                            response.Payload = (KeyboardHandler.GetKeyboardSettings()).ToJson();
                                            response.ErrorCode = (int)ErrorCodeType.Success;
                                            response.ErrorDesc = ErrorCodeType.Success.ToString();
                                            break;
                                        }
                                    }

                                    // The timer source is disposed and both registrations are
                                    // removed before the using block closes the event. If an
                                    // exception skips this, the names are pruned later once their
                                    // event no longer exists.
                                    hSource.Dispose();

                                    this.UnregisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardFnLockStatus, guid.ToString());
                                    this.UnregisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardBacklightStatus, guid.ToString());
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info("exception no result can be instanced");
                            }
                        }
                    }

                    response.Type = ResponseType.SingleResponse;
                    // This is the common exit for the long poll, the skipped poll and the
                    // parse-failure path, and it always takes a new snapshot of the settings.
                    response.Payload = (KeyboardHandler.GetKeyboardSettings()).ToJson();
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                }
                catch
                {
                    // Any exception in parsing or polling is turned into a Success response that
                    // carries the current settings, not an error.
                    response.Type = ResponseType.SingleResponse;
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                    response.Payload = (KeyboardHandler.GetKeyboardSettings()).ToJson();
                }
                finally
                {
                    // Only callers that were not the first starter decrement the counter, matching
                    // the rule described at the start call.
                    if (!isMonitoringStarted)
                    {
                        this.StopSelnotraVpcEventMonitorThread();
                    }
                }
            }
            catch (System.Exception e)
            {
                // Reached only if building a response in the catch or finally blocks throws.
                return IdeaNotebookAddin.Entry.RequestDispatcher.HandleException(e);
            }

            return response;
        }

        /// <summary>
        /// Get keyboard backlight setting.
        /// </summary>
        /// <returns>
        /// Keyboard backlight's settings.
        /// </returns>
        public KeyboardSettingsResponse GetBacklightStatus()
        {
            // Returns the backlight view: level, status, reserve, the CVDSP flag, auto-dim
            // capability and auto-dim status. Each call issues several driver queries and a
            // registry read, and on ARM it may also start the backlight watcher.
            var response = new Evritra.Modern.Contracts.Keyboard.KeyboardSettingsResponse { List = new SettingList() };

            if (!KeyboardHandler.CheckHandle())
            {
                return response;
            }

            var backLightLevelSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightLevel,
                value = ErrorCodeType.NoCapability.ToString()
            };

            var backLightStatusSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightStatus,
                value = ErrorCodeType.NoCapability.ToString()
            };

            var backLightReserveSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightReserve,
                value = ErrorCodeType.NoCapability.ToString()
            };

            // The CVDSP flag comes from a registry sensor type check and is always reported with
            // Success.
            var isCVDSPSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueIsCVDSP,
                value = IsCVDSP().ToString(),
                errorCode = ErrorCodeType.Success.ToString()
            };

            var backLightDimSetting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightAutoDimCapability,
                value = IsSupportBacklightAutoDim().ToString(),
                errorCode = ErrorCodeType.Success.ToString()
            };

            // GetBacklightAutoDimStatus checks support again itself, so this adds another
            // capability query after the one just made for the capability setting.
            bool? dimStatus = this.GetBacklightAutoDimStatus();
            var backLightDimSettingStatus = new Setting
            {
                key = KeyboardContractConstants.Get.ValueKeyboardBacklightAutoDimStatus,
                value = (dimStatus != null)? dimStatus.ToString() : "NoCapability",
                errorCode = ErrorCodeType.Success.ToString()
            };

            uint ret = KeyboardHandler.GetKblLevels();
            uint ioctrl_in = KeyboardControlGetStatus;
            uint bytesReturned = 0;
            if (ret != UInt32.MaxValue)
            {
                if (ret == 0x01 || ret == 0x02 || ret == 0x03)
                {
                    backLightLevelSetting.errorCode = ErrorCodeType.Success.ToString();
                    // Here the level setting is reported with enabled False, unlike
                    // GetKeyboardSettings, which reports True for the same device.
                    backLightLevelSetting.enabled = XMLBoolean.False;
                    backLightStatusSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.False;

                    if (ret == 0x01)
                    {
                        // Device only support on and off level.
                        backLightLevelSetting.value = BacklightMaxLevelType.OnOff.ToString();

                        // Get KBLC_External_GET_STATUS
                        ret = KeyboardHandler.GetKblOutput((uint)KblcInput.KBLC_External_GET_STATUS);
                        if ((ret & 1) == 1)
                        {
                            ret = ret >> 1;
                            // The same decode as in GetKeyboardSettings: the valid bit is checked,
                            // the value is shifted right by one, and the low 15 bits give 0 for
                            // Dim and 1 for Bright.
                            if ((ret & 0x00007fff) == 0)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Dim.ToString();
                            }
                            else if ((ret & 0x00007fff) == 1)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Bright.ToString();
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                        }
                    }
                    else if (ret == 0x02)
                    {
                        // Device support dim, low and high level.
                        backLightLevelSetting.value = BacklightMaxLevelType.DimLowBright.ToString();

                        // Get KBLC_External_GET_DLH_STATUS
                        ret = KeyboardHandler.GetKblOutput((uint)KblcInput.KBLC_External_GET_DLH_STATUS);
                        if ((ret & 1) == 1)
                        {
                            ret = ret >> 1;
                            // For three-level devices the shifted value maps 0 to Dim, 1 to Bright
                            // and 2 to High.
                            if ((ret & 0x00007fff) == 0)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Dim.ToString();
                            }
                            else if ((ret & 0x00007fff) == 1)
                            {
                                backLightStatusSetting.value = BacklightLevelType.Bright.ToString();
                            }
                            else if ((ret & 0x00007fff) == 2)
                            {
                                backLightStatusSetting.value = BacklightLevelType.High.ToString();
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                        }
                    }
                    else if (ret == 0x03)
                    {
                        // Device support dim, low, medium and high level.
                        backLightLevelSetting.value = BacklightMaxLevelType.DimLowMediumHigh.ToString();

                        // Get the dim, low, medium and high level status
                        ret = KeyboardHandler.GetKblOutput(KblcGetDlmhStatus);
                        if ((ret & 1) == 1)
                        {
                            ret = ret >> 1;
                            // For four-level devices the shifted flag 0x8000 must be set. Then 0
                            // gives Dim, 1 Bright, 2 High and 3 Medium, and without the flag the
                            // status is NotSupported.
                            if ((ret & 0x00008000) == 0x00008000)
                            {
                                if ((ret & 0x00007fff) == 0)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.Dim.ToString();
                                }
                                else if ((ret & 0x00007fff) == 1)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.Bright.ToString();
                                }
                                else if ((ret & 0x00007fff) == 2)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.High.ToString();
                                }
                                else if ((ret & 0x00007fff) == 3)
                                {
                                    backLightStatusSetting.value = BacklightLevelType.Medium.ToString();
                                }
                            }
                            else
                            {
                                backLightStatusSetting.value = BacklightLevelType.NotSupported.ToString();
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                        }
                    }
                }
                else if (ret == 0x00)
                {
                    backLightLevelSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.True;
                    backLightLevelSetting.value = BacklightMaxLevelType.NoCapability.ToString();
                    backLightStatusSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.True;
                }

                // The level setting is added before the ARM check so that the check reads the
                // value just decided. The status setting follows right after.
                response.List.Items.Add(backLightLevelSetting);

                if (IsARMDevice())
                {
                    // Both enum members are named NoCapability, so their text is the same.
                    // Registration happens only when a level count of 1 to 3 set the value to
                    // OnOff, DimLowBright or DimLowMediumHigh. RegisterArmKBLEvent returns early
                    // when its task already exists, so repeated queries start one watcher.
                    if (!string.Equals(backLightLevelSetting.value, BacklightMaxLevelType.NoCapability.ToString()))
                    {
                        LogUtil.Logger.Info("Register the event for backlight status on ARM");
                        RegisterArmKBLEvent();
                    }
                }

                response.List.Items.Add(backLightStatusSetting);
            }
            else if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref bytesReturned))
            {
                // Keyboard backlight is supported.
                if ((bytesReturned & (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL) == (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL)
                {
                    backLightLevelSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.False;
                    backLightLevelSetting.value = BacklightMaxLevelType.OnOff.ToString();
                    backLightStatusSetting.errorCode = ErrorCodeType.Success.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.False;
                    // The older control gives only on or off, read from the
                    // KEYBOARD_CONTROL_BACKLIGHT bit, and the level is reported as OnOff.
                    backLightStatusSetting.value = ((bytesReturned & (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT) == (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT) ? BacklightLevelType.Bright.ToString() : BacklightLevelType.Dim.ToString();
                }
                else
                {
                    backLightLevelSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightLevelSetting.enabled = XMLBoolean.True;
                    backLightLevelSetting.value = BacklightMaxLevelType.NoCapability.ToString();
                    backLightStatusSetting.errorCode = ErrorCodeType.NoCapability.ToString();
                    backLightStatusSetting.enabled = XMLBoolean.True;
                }

                response.List.Items.Add(backLightLevelSetting);
                response.List.Items.Add(backLightStatusSetting);
            }
            else
            {
                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
            }

            // The reserve setting is always added. A null result, whether unsupported or
            // unrecognized, becomes NoCapability in both value and error code.
            bool? backlightReserveStatus = this.GetBacklightReserve();
            if (backlightReserveStatus != null)
            {
                backLightReserveSetting.value = backlightReserveStatus.ToString();
                backLightReserveSetting.errorCode = ErrorCodeType.Success.ToString();
            }
            else
            {
                backLightReserveSetting.value = ErrorCodeType.NoCapability.ToString();
                backLightReserveSetting.errorCode = ErrorCodeType.NoCapability.ToString();
            }

            // The last four settings are appended in a fixed order after the backlight pair, even
            // when the backlight queries failed.
            response.List.Items.Add(backLightReserveSetting);
            response.List.Items.Add(isCVDSPSetting);
            response.List.Items.Add(backLightDimSetting);
            response.List.Items.Add(backLightDimSettingStatus);

            return response;
        }

        /// <summary>
        /// Get backlight status.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of set result.
        /// </returns>
        public Response GetBacklight(string payload, Action<Response> progressCallback = null)
        {
            // Long poll for backlight status only. It follows the same start and stop rules,
            // initial signal and timer as GetAllSettings. SyncKeyboardBacklightStatus calls it
            // with a null payload and no callback, and every path then returns the current
            // backlight status.
            Response response = new Response();
            try
            {
                var isMonitoringStarted = (this.StartSelnotraVpcEventMonitorThread() == 1);
                try
                {
                    var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);
                    if (request != null)
                    {
                        int? itemsCount = request.List?.Items?.Count;
                        if (itemsCount > 0)
                        {
                            if (TimeSpan.TryParse(
                                request.List.Items.First(setting => setting.key == KeyboardContractConstants.Get.ValueIntermediateDuration).value,
                                out TimeSpan delay))
                            {
                                 var guid = Guid.NewGuid();
                                 using (EventWaitHandle eventWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, guid.ToString()))
                                 {
                                     // Register the guid for monitoring.
                                     this.RegisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardBacklightStatus, guid.ToString());
                                     var hSource = new CancellationTokenSource(delay);
                                     var eventHandleArray = new WaitHandle[2] { eventWaitHandle, hSource.Token.WaitHandle };
                                     while (true)
                                     {
                                         int iRetVal = WaitHandle.WaitAny(eventHandleArray);
                                         if (iRetVal == 0)
                                         {
                                             if (progressCallback != null)
                                             {
                                                 try
                                                 {
                                                     progressCallback.Invoke(new Response
                                                     {
                                                         Type = ResponseType.EnumEvent,
                                                         Payload = (KeyboardHandler.GetBacklightStatus()).ToJson(),
                                                         ErrorCode = (int)ErrorCodeType.Success,
                                                         ErrorDesc = ErrorCodeType.Success.ToString()
                                                     });
                                                 }
                                                 catch (System.Exception)
                                                 {
                                                     LogUtil.Logger.Info("request has been canceled");
                                                 }
                                             }
                                         }
                                         else if (iRetVal == 1)
                                         {
                                             // The response set here is overwritten after the loop
                                             // with a fresh GetBacklightStatus read.
                                             LogUtil.Logger.Info("GetBacklight CancellationTokenSource trigged. Macro was deactivated, or backlight was called");
                                             response.Type = ResponseType.SingleResponse;
                                             response.ErrorCode = (int)ErrorCodeType.Success;
                                             response.ErrorDesc = ErrorCodeType.Success.ToString();
                                             response.Payload = (KeyboardHandler.GetBacklightStatus()).ToJson();
                                             break;
                                         }
                                     }

                                     hSource.Dispose();

                                     this.UnregisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardBacklightStatus, guid.ToString());
                                 }
                             }
                             else
                             {
                                 LogUtil.Logger.Info("exception no result can be instanced");
                             }
                        }
                    }

                    response.Type = ResponseType.SingleResponse;
                    // Every path returns Success with the current backlight view as payload.
                    response.Payload = (KeyboardHandler.GetBacklightStatus()).ToJson();
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                }
                catch
                {
                    response.Type = ResponseType.SingleResponse;
                    response.Payload = (KeyboardHandler.GetBacklightStatus()).ToJson();
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                }
                finally
                {
                    // The counter rule matches GetAllSettings: a non-first caller undoes its
                    // start.
                    if (!isMonitoringStarted)
                    {
                        this.StopSelnotraVpcEventMonitorThread();
                    }
                }
            }
            catch (System.Exception e)
            {
                return IdeaNotebookAddin.Entry.RequestDispatcher.HandleException(e);
            }

            return response;
        }

        /// <summary>
        /// Set keyboard backlight.
        /// </summary>
        /// <param name="request">
        /// The request which contains setting to be set.
        /// </param>
        /// <returns>
        /// Set result.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public CommonResponse SetBacklightStatus(KeyboardSettingsRequest request)
        {
            // The result starts as GeneralFailure and becomes Success only when a read-back
            // matches the requested level. Settings are tried in order, and the first setting
            // whose write is accepted ends the foreach, whether or not it was confirmed.
            var errorCode = ErrorCodeType.GeneralFailure;
            var currentBacklightStatus = BacklightLevelType.Dim;

            if (!KeyboardHandler.CheckHandle())
            {
                return new CommonResponse
                {
                    ErrorCode = errorCode.ToString()
                };
            }

            foreach (var setting in request.List.Items)
            {
                if (setting.key == KeyboardContractConstants.Get.ValueKeyboardBacklightStatus)
                {
                    // The handle is checked again here because CheckHandle's result above does not
                    // stop this loop from running per setting.
                    if (this.selnotraVpcHandle != IntPtr.Zero && this.selnotraVpcHandle != Const.InvalidHandleValue)
                    {
                        uint ioctrl_in = 0;
                        // The level count decides which input codes are used. MaxValue sends the
                        // request down the older keyboard control path further below.
                        uint ireturn = KeyboardHandler.GetKblLevels();
                        uint ioctrl_in_getstatus = KeyboardControlGetStatus;
                        uint bytesReturned_getstatus = 0;
                        if (ireturn != UInt32.MaxValue)
                        {
                            // On/off devices take SET_DARK for Dim and SET_LIGHT for Bright. Any
                            // other text skips this setting and moves on to the next one.
                            if (ireturn == 0x01)
                            {
                                // Device only support on and off level.
                                if (setting.value.Equals(BacklightLevelType.Dim.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ioctrl_in = (uint)KblcInput.KBLC_External_SET_DARK;
                                }
                                else if (setting.value.Equals(BacklightLevelType.Bright.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ioctrl_in = (uint)KblcInput.KBLC_External_SET_LIGHT;
                                }
                                else
                                {
                                    LogUtil.Logger.Info("SetBacklightStatus received unsupport back light level value: " + setting.value);
                                    continue;
                                }

                                // Bit 0 of the reply shows the driver accepted the write. Only
                                // then does the read-back loop run.
                                if ((KeyboardHandler.GetKblOutput(ioctrl_in) & 1) == 1)
                                {
                                    // Try to verify if the control is really work, have anther GetKblOutput to confirm if the command is work.
                                    for (int i = 0; i < 10; i++)
                                    {
                                        ioctrl_in = (uint)KblcInput.KBLC_External_GET_STATUS;
                                        ireturn = KeyboardHandler.GetKblOutput(ioctrl_in);
                                        if ((ireturn & 1) == 1)
                                        {
                                            ireturn = ireturn >> 1;
                                            if ((ireturn & 0x00007fff) == 0)
                                            {
                                                currentBacklightStatus = BacklightLevelType.Dim;
                                            }
                                            else if ((ireturn & 0x00007fff) == 1)
                                            {
                                                currentBacklightStatus = BacklightLevelType.Bright;
                                            }

                                            if (currentBacklightStatus.ToString().Equals(setting.value, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                errorCode = ErrorCodeType.Success;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                                        }

                                        Thread.Sleep(50);
                                    }

                                    // This break leaves the foreach, so settings after the first
                                    // accepted write are never applied.
                                    break;
                                }
                                else
                                {
                                    // A rejected write moves on to the next setting in the list
                                    // without confirming anything.
                                    LogUtil.Logger.Info("KBLC_SET_STATUS Failed");
                                }
                            }
                            else if (ireturn == 0x02)
                            {
                                // Device support dim, low and high level.
                                if (setting.value.Equals(BacklightLevelType.Dim.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Three-level devices take the External SET_DIM, SET_BRIGHT
                                    // and SET_HIGH codes.
                                    ioctrl_in = (uint)KblcInput.KBLC_External_SET_DIM;
                                }
                                else if (setting.value.Equals(BacklightLevelType.Bright.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ioctrl_in = (uint)KblcInput.KBLC_External_SET_BRIGHT;
                                }
                                else if (setting.value.Equals(BacklightLevelType.High.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ioctrl_in = (uint)KblcInput.KBLC_External_SET_HIGH;
                                }
                                else
                                {
                                    LogUtil.Logger.Info("SetBacklightStatus received unsupport backlight level value: " + setting.value);
                                    continue;
                                }

                                // If this write is rejected there is no log, and the loop simply
                                // moves on to the next setting.
                                if ((KeyboardHandler.GetKblOutput(ioctrl_in) & 1) == 1)
                                {
                                    // Try to verify if the control is really work, have anther GetKblOutput to confirm if the command is work.
                                    for (int i = 0; i < 10; i++)
                                    {
                                        ioctrl_in = (uint)KblcInput.KBLC_External_GET_DLH_STATUS;
                                        ireturn = KeyboardHandler.GetKblOutput(ioctrl_in);
                                        if ((ireturn & 1) == 1)
                                        {
                                            ireturn = ireturn >> 1;
                                            // The read-back uses the DLH status code and the same
                                            // 0 to 2 decode as the getters. An unknown value keeps
                                            // the previous currentBacklightStatus.
                                            if ((ireturn & 0x00007fff) == 1)
                                            {
                                                currentBacklightStatus = BacklightLevelType.Bright;
                                            }
                                            else if ((ireturn & 0x00007fff) == 2)
                                            {
                                                currentBacklightStatus = BacklightLevelType.High;
                                            }
                                            else if ((ireturn & 0x00007fff) == 0)
                                            {
                                                currentBacklightStatus = BacklightLevelType.Dim;
                                            }

                                            if (currentBacklightStatus.ToString().Equals(setting.value, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                errorCode = ErrorCodeType.Success;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                                        }

                                        Thread.Sleep(50);
                                    }

                                    break;
                                }
                            }
                            else if (ireturn == 0x03)
                            {
                                // Device support dim, low, medium and high level.
                                ioctrl_in = KblcGetDlmhStatus;
                                // Four-level devices read their status before writing. Bit 0x10000
                                // of the raw reply is the same flag the getters test as 0x8000
                                // after the shift (0x10000 >> 1 = 0x8000). When it is clear, the
                                // write is refused and the log reports the keyboard as disabled.
                                ireturn = KeyboardHandler.GetKblOutput(ioctrl_in);
                                if ((ireturn & 0x00010000) == 0x00010000)
                                {
                                    if (setting.value.Equals(BacklightLevelType.Dim.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        // Dim, Bright and High use the class's DLMH set constants,
                                        // while Medium uses the External SET_MEDIUM code from
                                        // KblcInput.
                                        ioctrl_in = KblcSetDlmhDim;
                                    }
                                    else if (setting.value.Equals(BacklightLevelType.Bright.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        ioctrl_in = KblcSetDlmhBright;
                                    }
                                    else if (setting.value.Equals(BacklightLevelType.High.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        ioctrl_in = KblcSetDlmhHigh;
                                    }
                                    else if (setting.value.Equals(BacklightLevelType.Medium.ToString(), StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        ioctrl_in = (uint)KblcInput.KBLC_External_SET_MEDIUM;
                                    }
                                    else
                                    {
                                        LogUtil.Logger.Info("SetBacklightStatus received unsupported backlight level value: " + setting.value);
                                        continue;
                                    }

                                    if ((KeyboardHandler.GetKblOutput(ioctrl_in) & 1) == 1)
                                    {
                                        // Try to verify if the control is really work, have anther GetKblOutput to confirm if the command is work.
                                        for (int i = 0; i < 10; i++)
                                        {
                                            ioctrl_in = KblcGetDlmhStatus;
                                            ireturn = KeyboardHandler.GetKblOutput(ioctrl_in);
                                            if ((ireturn & 1) == 1)
                                            {
                                                ireturn = ireturn >> 1;
                                                // Without the flag the status becomes NotSupported,
                                                // which never matches a requested level, so the loop
                                                // runs all ten passes.
                                                if ((ireturn & 0x00008000) == 0x00008000)
                                                {
                                                    if ((ireturn & 0x00007fff) == 1)
                                                    {
                                                        currentBacklightStatus = BacklightLevelType.Bright;
                                                    }
                                                    else if ((ireturn & 0x00007fff) == 2)
                                                    {
                                                        currentBacklightStatus = BacklightLevelType.High;
                                                    }
                                                    else if ((ireturn & 0x00007fff) == 3)
                                                    {
                                                        currentBacklightStatus = BacklightLevelType.Medium;
                                                    }
                                                    else if ((ireturn & 0x00007fff) == 0)
                                                    {
                                                        currentBacklightStatus = BacklightLevelType.Dim;
                                                    }
                                                }
                                                else
                                                {
                                                    currentBacklightStatus = BacklightLevelType.NotSupported;
                                                }

                                                if (currentBacklightStatus.ToString().Equals(setting.value, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    errorCode = ErrorCodeType.Success;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                LogUtil.Logger.Info("KBLC_GET_STATUS Failed");
                                            }

                                            Thread.Sleep(50);
                                        }

                                        // As on the other devices, once the driver accepts a
                                        // write, this break ends processing of the whole request.
                                        break;
                                    }
                                }
                                else
                                {
                                    LogUtil.Logger.Info("Cannot set backlight when keyboard is disabled");
                                }
                            }
                            else if (ireturn == 0x00)
                            {
                                LogUtil.Logger.Info(string.Format("SetBacklightStatus received NoCapability when checking current backlight status, uRet=0x{0:X}", bytesReturned_getstatus));
                            }
                        }
                        else if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in_getstatus, ref bytesReturned_getstatus))
                        {
                            // In the older control path the status query has just succeeded, and
                            // it served only to confirm that the control works. The write sends
                            // BACKLIGHT_OFF for Dim and BACKLIGHT_ON for Bright.
                            ioctrl_in = 0;
                            if (setting.value.Equals(BacklightLevelType.Dim.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                ioctrl_in = (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT_OFF;
                            }
                            else if (setting.value.Equals(BacklightLevelType.Bright.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                ioctrl_in = (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT_ON;
                            }
                            else
                            {
                                LogUtil.Logger.Info("SetBacklightStatus received unsupported backlight level value: " + setting.value);
                                continue;
                            }

                            bytesReturned_getstatus = 0;
                            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref bytesReturned_getstatus))
                            {
                                // Try to verify if the control is really work, have anther GetKblOutput to confirm if the command is work.
                                for (int i = 0; i < 10; i++)
                                {
                                    ioctrl_in_getstatus = KeyboardControlGetStatus;
                                    bytesReturned_getstatus = 0;
                                    // The status is reset to Dim before each read. A Dim request
                                    // can match only after a successful read that shows the
                                    // capability bit with the backlight bit clear.
                                    currentBacklightStatus = BacklightLevelType.Dim;
                                    if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in_getstatus, ref bytesReturned_getstatus))
                                    {
                                        if ((bytesReturned_getstatus & (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL) == (uint)KeyboardCapability.SUPPORT_KBD_BACKLIGHT_CONTROL)
                                        {
                                            currentBacklightStatus = ((bytesReturned_getstatus & (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT) == (uint)KeyboardControl.KEYBOARD_CONTROL_BACKLIGHT) ? BacklightLevelType.Bright : BacklightLevelType.Dim;
                                            if (currentBacklightStatus.ToString().Equals(setting.value, StringComparison.InvariantCultureIgnoreCase))
                                            {
                                                errorCode = ErrorCodeType.Success;
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            LogUtil.Logger.Info(string.Format("SetBacklightStatus received NoCapability when checking current backlight status, uRet=0x{0:X}", bytesReturned_getstatus));
                                        }
                                    }
                                    else
                                    {
                                        LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
                                    }

                                    // If loop still not leave, wait 50ms then continue.
                                    Thread.Sleep(50);
                                }

                                // Here too, an accepted write ends the foreach, whether or not the
                                // read-back confirmed it.
                                break;
                            }
                            else
                            {
                                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("SetBacklightStatus received unsupported setting key value: " + setting.key);
                }
            }

            return new CommonResponse
            {
                ErrorCode = errorCode.ToString()
            };
        }

        /// <summary>
        /// Set backlight status.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of set result.
        /// </returns>
        public Response SetBacklight(string payload, Action<Response> progressCallback = null)
        {
            // Applies the backlight request, then wakes backlight listeners so open long polls
            // push the new state. The notify runs even when the write failed, and it is ignored
            // when the monitor list is not ready.
            Response response = new Response();
            try
            {
                // Monitor event thread always start
                var isMonitoringStarted = (this.StartSelnotraVpcEventMonitorThread() == 1);
                try
                {
                    var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);

                    response.Type = ResponseType.SingleResponse;
                    // The payload holds SetBacklightStatus's own result, while the outer ErrorCode
                    // reports Success. A null request throws inside that call and reaches the
                    // outer catch.
                    response.Payload = this.SetBacklightStatus(request).ToJson();
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();

                    this.NotifySelnotraEvent(SelnotraVpcEventMonitorType.KeyboardBacklightStatus);
                }
                finally
                {
                    // The counter handling is the same as in the getters, so a set issued first
                    // leaves the monitor running for later long polls.
                    if (!isMonitoringStarted)
                    {
                        this.StopSelnotraVpcEventMonitorThread();
                    }
                }
            }
            catch (System.Exception e)
            {
                return IdeaNotebookAddin.Entry.RequestDispatcher.HandleException(e);
            }

            return response;
        }

        /// <summary>
        /// Set keyboard backlight reserve.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of set result.
        /// </returns>
        public Response SetBacklightReserve(string payload, Action<Response> progressCallback = null)
        {
            // Applies each reserve setting in the payload, with the same rules as the auto-dim
            // setter: "True" and "False" are matched case-insensitively and the last one applied
            // decides the payload's error code.
            Response response = new Response();
            try
            {
                if (!KeyboardHandler.CheckHandle())
                {
                    return new Response
                    {
                        Type = ResponseType.SingleResponse,
                        Payload = (new CommonResponse { ErrorCode = ErrorCodeType.NoCapability.ToString() }).ToJson(),
                        ErrorCode = (int)ErrorCodeType.NoCapability,
                        ErrorDesc = ErrorCodeType.NoCapability.ToString()
                    };
                }

                var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);
                if (request?.List?.Items?.Count > 0)
                {
                    bool bRet = false;
                    foreach (var setting in request.List.Items)
                    {
                        if (setting.key == KeyboardContractConstants.Get.ValueKeyboardBacklightReserve)
                        {
                            if (setting.value.Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                bRet = this.SetBacklightReserve(true);
                            }
                            else if (setting.value.Equals(false.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                bRet = this.SetBacklightReserve(false);
                            }
                        }
                    }

                    // The outer ErrorCode is Success whenever the list had items. The real outcome
                    // is in the payload's CommonResponse.
                    return new Response
                    {
                        Type = ResponseType.SingleResponse,
                        Payload = (new CommonResponse { ErrorCode = bRet? ErrorCodeType.Success.ToString() : ErrorCodeType.GeneralFailure.ToString() }).ToJson(),
                        ErrorCode = (int)ErrorCodeType.Success,
                        ErrorDesc = ErrorCodeType.Success.ToString()
                    };
                }

                response.Type = ResponseType.SingleResponse;
                response.Payload = (new CommonResponse { ErrorCode = ErrorCodeType.GeneralFailure.ToString() }).ToJson();
                response.ErrorCode = (int)ErrorCodeType.GeneralFailure;
                response.ErrorDesc = ErrorCodeType.GeneralFailure.ToString();
            }
            catch (System.Exception e)
            {
                return RequestDispatcher.HandleException(e);
            }

            return response;
        }

        /// <summary>
        /// Get keyboard prime and FN lock key status.
        /// </summary>
        /// <returns>
        /// Result of prime key values.
        /// </returns>
        public KeyboardSettingsResponse GetPrimeKeySetting()
        {
            // Returns one prime key setting, which starts as NoCapability and is still added when
            // the handle or the status query fails.
            var response = new Evritra.Modern.Contracts.Keyboard.KeyboardSettingsResponse { List = new SettingList() };

            var setting = new Setting
            {
                key = KeyboardContractConstants.Get.ValuePrimeKey,
                errorCode = ErrorCodeType.NoCapability.ToString(),
            };

            // Check handle of this thread.
            if (!KeyboardHandler.CheckHandle())
            {
                response.List.Items.Add(setting);
                
                return response;
            }

            uint ioctrl_in = KeyboardControlGetStatus;
            uint bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref bytesReturned))
            {
                // Top row function keys(prime key and FN lock) are supported.
                if ((bytesReturned & (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS) == (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS)
                {
                    setting.errorCode = ErrorCodeType.Success.ToString();
                    setting.enabled = XMLBoolean.True;

                    // Prime key ISN NOT reverse.
                    if ((bytesReturned & (uint)KeyboardControl.KEYBOARD_CONTROL_PRIME_KEY_REVERSE) == 0)
                    {
                        setting.value = PrimeKeyType.ToFn.ToString();
                    }
                    else
                    {
                        setting.value = PrimeKeyType.Normal.ToString();
                    }
                }
                else
                {
                    setting.errorCode = ErrorCodeType.NoCapability.ToString();
                    setting.enabled = XMLBoolean.True;
                }
            }
            else
            {
                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
            }

            response.List.Items.Add(setting);

            return response;
        }

        /// <summary>
        /// Get prime key status.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of setting.
        /// </returns>
        public Response GetPrimeKey(string payload, Action<Response> progressCallback = null)
        {
            // The payload and callback are not used. The response wraps GetPrimeKeySetting's
            // single setting in JSON.
            try
            {
                var primeKeyResponse = KeyboardHandler.GetPrimeKeySetting();

                var response = new Response { ErrorCode = (int)ErrorCodeType.Success, ErrorDesc = ErrorCodeType.Success.ToString(), Payload = primeKeyResponse.ToJson(), Type = ResponseType.SingleResponse };
                
                return response;
            }
            catch (System.Exception e)
            {
                return RequestDispatcher.HandleException(e);
            }
        }
        #endregion

        #region "IKeyboard - FN Lock related API"

        /// <summary>
        /// Returns one FN lock setting. On a successful status query the value is inverted from the
        /// KEYBOARD_CONTROL_FN_LOCK bit, and a failed query leaves the setting at NoCapability.
        /// </summary>
        public KeyboardSettingsResponse GetFnLockStatus()
        {
            var response = new Evritra.Modern.Contracts.Keyboard.KeyboardSettingsResponse { List = new SettingList() };

            var setting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueFnLockStatus,
                errorCode = ErrorCodeType.NoCapability.ToString()
            };

            // Check handle of this thread.
            if (!KeyboardHandler.CheckHandle())
            {
                response.List.Items.Add(setting);
                
                return response;
            }

            uint ioctrl_in = KeyboardControlGetStatus;
            uint bytesReturned = 0;

            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref bytesReturned))
            {
                // Success is set as soon as the query succeeds. The top-row check below changes it
                // back to NoCapability when the capability bit is missing.
                setting.errorCode = ErrorCodeType.Success.ToString();
                setting.enabled = XMLBoolean.False;

                // Top row function keys(prime key and FN lock) are supported.
                if ((bytesReturned & (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS) == (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS)
                {
                    setting.errorCode = ErrorCodeType.Success.ToString();
                    setting.enabled = XMLBoolean.False;

                    // FN lock ISN NOT locked.
                    if ((bytesReturned & (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK) == (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK)
                    {
                        // A set lock bit reports False and a clear bit reports True, the same
                        // inversion used when writing.
                        setting.value = XMLBoolean.False.ToString();
                    }
                    else
                    {
                        setting.value = XMLBoolean.True.ToString();
                    }
                }
                else
                {
                    setting.errorCode = ErrorCodeType.NoCapability.ToString();
                    setting.enabled = XMLBoolean.True;
                }
            }
            else
            {
                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
            }

            response.List.Items.Add(setting);

            return response;
        }

        /// <summary>
        /// Get FN lock status.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of setting.
        /// </returns>
        public Response GetFnLock(string payload, Action<Response> progressCallback = null)
        {
            // Long poll for FN lock only. It uses the same counter, initial signal, timer and
            // snapshot-on-exit rules as GetBacklight, and registers only the FN lock type.
            Response response = new Response();
            try
            {
                var isMonitoringStarted = (this.StartSelnotraVpcEventMonitorThread() == 1);
                try
                {
                    var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);
                    if (request != null)
                    {
                        int? itemsCount = request.List?.Items?.Count;
                        if (itemsCount > 0)
                        {
                            if (TimeSpan.TryParse(
                                request.List.Items.First(setting => setting.key == KeyboardContractConstants.Get.ValueIntermediateDuration).value,
                                out TimeSpan delay))
                            {
                                var guid = Guid.NewGuid();
                                using (EventWaitHandle eventWaitHandle = new EventWaitHandle(true, EventResetMode.AutoReset, guid.ToString()))
                                  {
                                      // Monitor the FN lock events.
                                      this.RegisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardFnLockStatus, guid.ToString());

                                      var hSource = new CancellationTokenSource(delay);
                                      var eventHandleArray = new WaitHandle[2] { eventWaitHandle, hSource.Token.WaitHandle };
                                      while (true)
                                      {
                                          int iRetVal = WaitHandle.WaitAny(eventHandleArray);
                                          if (iRetVal == 0)
                                          {
                                              if (progressCallback != null)
                                              {
                                                  try
                                                  {
                                                      progressCallback.Invoke(new Response
                                                      {
                                                          Type = ResponseType.EnumEvent,
                                                          Payload = (KeyboardHandler.GetFnLockStatus()).ToJson(),
                                                          ErrorCode = (int)ErrorCodeType.Success,
                                                          ErrorDesc = ErrorCodeType.Success.ToString()
                                                      });
                                                  }
                                                  catch (System.Exception)
                                                  {
                                                      LogUtil.Logger.Info("request has been canceled");
                                                  }
                                              }
                                          }
                                          else if (iRetVal == 1)
                                          {
                                              LogUtil.Logger.Info("GetFnLock CancellationTokenSource trigged. Macro was deactivated, or backlight was called");
                                              response.Type = ResponseType.SingleResponse;
                                              response.ErrorCode = (int)ErrorCodeType.Success;
                                              response.ErrorDesc = ErrorCodeType.Success.ToString();
                                              // The response set here is replaced after the loop
                                              // by a fresh GetFnLockStatus read.
                                              response.Payload = (KeyboardHandler.GetFnLockStatus()).ToJson();
                                              break;
                                          }
                                      }

                                      hSource.Dispose();

                                      this.UnregisterSelnotraVpcEvent(SelnotraVpcEventMonitorType.KeyboardFnLockStatus, guid.ToString());
                                  }
                             }
                             else
                             {
                                 LogUtil.Logger.Info("exception no result can be instanced");
                             }
                        }
                    }

                    response.Type = ResponseType.SingleResponse;
                    // Every path, including the catch below, answers Success with the current FN
                    // lock view.
                    response.Payload = (KeyboardHandler.GetFnLockStatus()).ToJson();
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                }
                catch
                {
                    response.Type = ResponseType.SingleResponse;
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();
                    response.Payload = (KeyboardHandler.GetFnLockStatus()).ToJson();
                }
                finally
                {
                    if (!isMonitoringStarted)
                    {
                        this.StopSelnotraVpcEventMonitorThread();
                    }
                }
            }
            catch (System.Exception e)
            {
                return IdeaNotebookAddin.Entry.RequestDispatcher.HandleException(e);
            }

            return response;
        }

        /// <summary>
        /// Set FN lock status.
        /// </summary>
        /// <param name="request">
        /// The request which contains setting to be set.
        /// </param>
        /// <returns>
        /// Set result.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public CommonResponse SetFnLockStatus(KeyboardSettingsRequest request)
        {
            // Unlike the backlight setter, this method does not stop after the first accepted
            // write, so every FN lock setting in the list is applied. A single confirmed write is
            // enough for an overall Success, because the error code is never reset.
            var errorCode = ErrorCodeType.GeneralFailure;

            if (!KeyboardHandler.CheckHandle())
            {
                return new CommonResponse
                {
                    ErrorCode = errorCode.ToString()
                };
            }

            foreach (var setting in request.List.Items)
            {
                if (setting.key == KeyboardContractConstants.Get.ValueFnLockStatus)
                {
                    uint ioctrl_in = 0;

                    // Values are matched exactly and case-sensitively against the XMLBoolean
                    // names. Other text is skipped, while the read-back comparison below ignores
                    // case.
                    if (setting.value == XMLBoolean.False.ToString())
                    {
                        ioctrl_in = (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK_OFF;
                    }
                    else if (setting.value == XMLBoolean.True.ToString())
                    {
                        ioctrl_in = (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK_ON;
                    }
                    else
                    {
                        continue;
                    }

                    uint iRet = 0;

                    // The write goes through the older keyboard control with FN_LOCK_OFF or
                    // FN_LOCK_ON, and the driver's reply to the write itself is not inspected.
                    if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref iRet))
                    {
                        // Try to verify if the control is really work, have anther GetKblOutput to confirm if the command is work.
                        for (int i = 0; i < 10; i++)
                        {
                            ioctrl_in = KeyboardControlGetStatus;
                            iRet = 0;
                            if (NativeHelper.DoDeviceIoControl(this.selnotraVpcHandle, IoCtlEnergyDriverKeyboardBacklightControl, ref ioctrl_in, ref iRet))
                            {
                                if ((iRet & (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS) == (uint)KeyboardCapability.SUPPORT_TOP_ROW_FUNCTIONS)
                                {
                                    // FN Lock ISN NOT enable.
                                    string currentStatus = ((iRet & (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK) == (uint)KeyboardControl.KEYBOARD_CONTROL_FN_LOCK) ? XMLBoolean.False.ToString() : XMLBoolean.True.ToString();
                                    if (currentStatus.Equals(setting.value, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        errorCode = ErrorCodeType.Success;
                                        break;
                                    }
                                }
                                else
                                {
                                    LogUtil.Logger.Info(string.Format("SetFnLockStatus received NoCapability when checking current Fn Lock status, uRet=0x{0:X}", iRet));
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
                            }

                            // If loop still not leave, wait 50ms then continue.
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        LogUtil.Logger.Info(string.Format("DeviceIoControl failed with error code {0}", Marshal.GetLastWin32Error()));
                    }
                }
            }

            return new CommonResponse
            {
                ErrorCode = errorCode.ToString()
            };
        }

        /// <summary>
        /// Set FN lock status.
        /// </summary>
        /// <param name="payload">
        /// The payload which contains configuration.
        /// </param>
        /// <param name="progressCallback">
        /// Callback progress.
        /// </param>
        /// <returns>
        /// Response of set result.
        /// </returns>
        public Response SetFnLock(string payload, Action<Response> progressCallback = null)
        {
            // Applies the FN lock request, then notifies FN lock listeners so that open long polls
            // report the change. The counter rule matches SetBacklight.
            Response response = new Response();
            try
            {
                // Monitor event thread always start
                var isMonitoringStarted = (this.StartSelnotraVpcEventMonitorThread() == 1);
                try
                {
                    var request = Serialization<KeyboardSettingsRequest>.FromJson(payload);

                    response.Type = ResponseType.SingleResponse;
                    // The payload carries SetFnLockStatus's result, while the outer ErrorCode
                    // reports Success. A null request throws and reaches the outer catch.
                    response.Payload = KeyboardHandler.SetFnLockStatus(request).ToJson();
                    response.ErrorCode = (int)ErrorCodeType.Success;
                    response.ErrorDesc = ErrorCodeType.Success.ToString();

                    this.NotifySelnotraEvent(SelnotraVpcEventMonitorType.KeyboardFnLockStatus);
                }
                finally
                {
                    if (!isMonitoringStarted)
                    {
                        this.StopSelnotraVpcEventMonitorThread();
                    }
                }
            }
            catch (System.Exception e)
            {
                return IdeaNotebookAddin.Entry.RequestDispatcher.HandleException(e);
            }

            return response;
        }

        /// <summary>
        /// Restore FN Lock to default value which is "ON"
        /// </summary>
        public void FnLockStatusRestoreDefault()
        {
            // Build request to turn "ON" the Fn Lock
            var setting = new Setting
            {
                key = KeyboardContractConstants.Get.ValueFnLockStatus,
                value = XMLBoolean.True.ToString(),
                enabled = XMLBoolean.False
            };

            // A one-item list is built because SetFnLockStatus accepts only a full request object.
            var settingList = new SettingList
            {
                Items = new List<Setting> { setting }
            };

            var request = new KeyboardSettingsRequest
            {
                List = settingList
            };

            // The outcome is known only from the returned error code, so any failure is logged,
            // not thrown.
            string setResponse = KeyboardHandler.SetFnLockStatus(request).ErrorCode;

            LogUtil.Logger.Info(setResponse.Equals(ErrorCodeType.Success.ToString()) ?
                "FnLock status restored default" : "Failed to restore FnLock status");
        }

        /// <summary>
        /// Restore back light status to factory default, including back light level and auto dim settings.
        /// </summary>
        public void KeyboardBacklightRestoreDefault()
        {
            // Current values are read through the backlight status query. An empty response means
            // nothing can be restored.
            var response = KeyboardHandler.GetBacklightStatus();
            if (response == null || response.List == null || response.List.Items == null || response.List.Items.Count == 0)
            {
                return;
            }

            // The defaults "False" for reserve and "True" for auto-dim match the restored state,
            // so a missing key leads to no change.
            int receivedSettingCount = 0;
            string backlightReserveValue = false.ToString();
            string autoDimValue = true.ToString();

            // Extract backlight and auto dim setting values from query response
            foreach (var setting in response.List.Items)
            {
                if (setting.key.Equals(KeyboardContractConstants.Get.ValueKeyboardBacklightReserve))
                {
                    backlightReserveValue = setting.value;
                    ++receivedSettingCount;
                }

                if (setting.key.Equals(KeyboardContractConstants.Get.ValueKeyboardBacklightAutoDimStatus))
                {
                    autoDimValue = setting.value;
                    ++receivedSettingCount;
                }

                // The scan stops once both keys have been seen.
                if (receivedSettingCount >= 2)
                {
                    break;
                }
            }

            // Reserve is changed only when it currently reads True. NoCapability text matches
            // neither branch.
            if (backlightReserveValue.Equals(true.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                this.SetBacklightReserve(false);
                LogUtil.Logger.Info("Backlight reserve restored default");
            }

            // A current auto-dim status of False means KblaStatus.IsAutoDim, so
            // SetBacklightAutoDim(true) sends KBLA_SET_ALWAYSON, the state this method treats as
            // the default.
            if (autoDimValue.Equals(false.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                this.SetBacklightAutoDim(true);
                LogUtil.Logger.Info("Backlight AutoDim30s restored default");
            }

        }

        #endregion

        #region "IEC task"
        /// <summary>
        /// Check AC status.
        /// </summary>
        /// <returns></returns>
        public bool IsACIn()
        {
            return BatteryAgent.GetInstance().IsACIn();
        }

        /// <summary>
        /// Reads a sensor type value from the local machine hive with read-only access. Only the
        /// value 4 gives true; a missing key or value gives false.
        /// </summary>
        public static bool IsCVDSP()
        {
            RegistryKey localRootKey = Registry.LocalMachine;
            const string HPDkey = "SYSTEM\\CurrentControlSet\\Services\\SmartSense\\Parameters\\HPD";
            RegistryKey hpdkey_parameter = localRootKey.OpenSubKey(HPDkey, false);

            if (hpdkey_parameter == null)
            {
                localRootKey.Close();
                return false;
            }

            object sensorType = hpdkey_parameter.GetValue("SensorType");

            hpdkey_parameter.Close();
            localRootKey.Close();

            // Convert.ToUInt32 accepts both a DWORD value and numeric text, so either stored form
            // can satisfy the check.
            return sensorType != null && 0x00000004 == Convert.ToUInt32(sensorType);
        }

        /// <summary>
        /// Reports whether SetSessionLogonTag has stored a positive SessionLogonExecuted value
        /// under the add-in key. A missing key or value reports false.
        /// </summary>
        public static bool DoesSessionLogonTagExist()
        {
            bool logonTagExisted = false;

            RegistryKey localRootKey = Registry.CurrentUser;

            const string PSaddinkey = "SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin";

            RegistryKey PSaddinKeyResult = localRootKey.OpenSubKey(PSaddinkey, false);

            if (PSaddinKeyResult == null)
            {
                localRootKey.Close();

                return logonTagExisted;
            }

            object regValue = PSaddinKeyResult.GetValue(@"SessionLogonExecuted");

            PSaddinKeyResult.Close();

            localRootKey.Close();

            logonTagExisted = (regValue != null) && (Convert.ToInt32(regValue) > 0);

            return logonTagExisted;
        }

        /// <summary>
        /// Creates the add-in key if needed and stores 1, which DoesSessionLogonTagExist then reads
        /// as true. It returns false only when the key cannot be created.
        /// </summary>
        public static bool SetSessionLogonTag()
        {
            RegistryKey localRootKey = Registry.CurrentUser;

            const string PSaddinkey = "SOFTWARE\\Evritra\\VantageService\\AddinData\\IdeaNotebookAddin";

            RegistryKey PSaddinKeyResult = localRootKey.CreateSubKey(PSaddinkey);

            if (PSaddinKeyResult == null)
            {
                localRootKey.Close();

                return false;
            }

            PSaddinKeyResult.SetValue(@"SessionLogonExecuted", 1, RegistryValueKind.DWord);

            localRootKey.Close();
            PSaddinKeyResult.Close();

            return true;
        }

        /// <summary>
        /// The comparison ignores case but requires the whole text to match. "arm" counts as ARM,
        /// while "ARM64" does not.
        /// </summary>
        public static bool IsARMDevice()
        {
            return string.Equals(Device.Processor.ProcessorArchitecture , "ARM", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Sets quitEvent through the native helper. While the field is IntPtr.Zero, the method
        /// only logs its entry.
        /// </summary>
        public void TriggerKLBLMonitoringTaskQuitEvent()
        {
            LogUtil.Logger.Info("TriggerKLBLMonitoringTaskQuitEvent Entry");
            if (quitEvent != IntPtr.Zero)
            {
                LogUtil.Logger.Info("Trigger KLBLMonitoringTask Quit Event");
                KblEventNativeHelper.SetEvent(quitEvent);
            }
        }

        private void RegisterArmKBLEvent()
        {
            // The watch control code is local because only this method issues it. The matching
            // unwatch code lives in UnRegisterArmKBLEvent.
            const uint IOCTL_WATCH_KBL_EVENT = 0x83102160;
            // A non-null task means a watcher already exists, so repeated backlight queries on ARM
            // do not open more device handles.
            if (kblMonitoringTask != null)
            {
                LogUtil.Logger.Info("RegisterArmKBLEvent - kblMonitoringTask exist. Skip it!");
                return;
            }

            // Initialize the OVERLAPPED structure and event
            kblNativeOverlapped = new NativeOverlapped();
            // The lambda captures this local to hold the last value read from the driver.
            uint changeData = 0;

            // Open handle to device driver
            this.hKblEventDevice = KblEventNativeHelper.CreateFile(
                gAcpiVpcDriverName,
                0xC0000000, // GENERIC_READ | GENERIC_WRITE
                (uint)FileShare.None,
                IntPtr.Zero,
                (uint)FileMode.Open,
                0x40000000, // FILE_FLAG_OVERLAPPED
                IntPtr.Zero);

            // On failure the task field stays null, so the next backlight query tries again.
            if (hKblEventDevice.IsInvalid)
            {
                LogUtil.Logger.Info($"RegisterArmKBLEvent - Failed to open device (Error: {Marshal.GetLastWin32Error()})");
                return;
            }

            // Create an event for overlapped I/O
            IntPtr eventHandle = KblEventNativeHelper.CreateEvent(IntPtr.Zero, true, false, null);
            if (eventHandle == IntPtr.Zero)
            {
                LogUtil.Logger.Info($"RegisterArmKBLEvent - Failed to create event (Error: {Marshal.GetLastWin32Error()})");
                // The device handle is closed so that a failed attempt does not keep the exclusive
                // open.
                hKblEventDevice.Close();
                return;
            }
            kblNativeOverlapped.EventHandle = eventHandle;
            // The flag is set to true again here, so a watcher started after an earlier unregister
            // keeps running.
            kblEventMonitorLabel = true;
            // The driver writes the overlapped structure and the change value after
            // DeviceIoControl returns, so both sit in unmanaged memory that the garbage collector
            // does not move. The task frees them when it ends.
            IntPtr pOverlapped = Marshal.AllocHGlobal(Marshal.SizeOf<NativeOverlapped>());
            // A copy of the structure, including the event handle, goes into the unmanaged block
            // the driver uses. Later changes to the field are not seen by the driver.
            Marshal.StructureToPtr(kblNativeOverlapped, pOverlapped, false);
            IntPtr pChangeData = Marshal.AllocHGlobal(sizeof(uint));
            Marshal.WriteInt32(pChangeData, 0);

            // Run monitoring in a separate task
            kblMonitoringTask = Task.Run(() =>
            {
                // The flag is read only between iterations. When UnRegisterArmKBLEvent clears it,
                // a task blocked in the wait below exits after that wait returns.
                while (kblEventMonitorLabel)
                {
                    try
                    {
                        // Prepare input data with event handle
                        var eventData = new KblEventNativeHelper.EventData { eventHandle = kblNativeOverlapped.EventHandle };

                        // Call DeviceIoControl (asynchronous)
                        bool result = KblEventNativeHelper.DeviceIoControl(
                                hKblEventDevice,
                                IOCTL_WATCH_KBL_EVENT,
                                ref eventData,
                                (uint)Marshal.SizeOf<KblEventNativeHelper.EventData>(),
                                pChangeData,
                                sizeof(uint),
                                IntPtr.Zero,
                                pOverlapped
                            );

                        // ERROR_IO_PENDING is the expected result of an overlapped request. Any
                        // other failure ends the watcher.
                        if (!result && (Marshal.GetLastWin32Error() != KblEventNativeHelper.ERROR_IO_PENDING))
                        {
                            LogUtil.Logger.Info($"RegisterArmKBLEvent - DeviceIoControl failed (Error: {Marshal.GetLastWin32Error()})");
                            break;
                        }

                        // Wait for event notification
                        uint waitResult = KblEventNativeHelper.WaitForSingleObject(kblNativeOverlapped.EventHandle, KblEventNativeHelper.INFINITE);

                        if (waitResult == KblEventNativeHelper.WAIT_OBJECT_0)
                        {
                            // Get operation result
                            result = KblEventNativeHelper.GetOverlappedResult(
                                    hKblEventDevice,
                                    pOverlapped,
                                    out _,  // bytesReturned
                                    true    // bWait
                                );

                            if (!result)
                            {
                                LogUtil.Logger.Info($"RegisterArmKBLEvent - GetOverlappedResult failed (Error: {Marshal.GetLastWin32Error()})");
                                break;
                            }
                            // The value is read from the unmanaged buffer the driver filled, not
                            // from the local that was passed to the call.
                            changeData = (uint)Marshal.ReadInt32(pChangeData);
                            
                            LogUtil.Logger.Info($"RegisterArmKBLEvent - Event Change Detected: {changeData}");
                            // Only a change value of 1 fires the UI sync. Other values are just
                            // logged, and the loop issues the next request.
                            if(changeData == 1)
                            {
                                // Do the sync work
                                SyncKeyboardBacklightStatus();
                            }
                            // Reset event for next wait
                            KblEventNativeHelper.ResetEvent(kblNativeOverlapped.EventHandle);
                        }
                        else
                        {
                            // Any wait result other than WAIT_OBJECT_0 ends the watcher.
                            LogUtil.Logger.Info($"RegisterArmKBLEvent - Wait failed (Error: {Marshal.GetLastWin32Error()}).");
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception also ends the loop and falls through to the cleanup below.
                        LogUtil.Logger.Info("RegisterArmKBLEvent - Exception in monitoring loop: " +  ex.Message + ".");
                        break;
                    }
                }
                // Both unmanaged blocks are freed on every exit from the loop. The task field
                // stays set, so RegisterArmKBLEvent keeps skipping until UnRegisterArmKBLEvent
                // clears it.
                Marshal.FreeHGlobal(pChangeData);
                Marshal.FreeHGlobal(pOverlapped);
            });
        }

        public void UnRegisterArmKBLEvent()
        {
            LogUtil.Logger.Info("UnRegisterArmKBLEvent - Entry");
            
            // The unregister work runs on a pool task, and the caller waits for it at most ten
            // seconds before returning either way.
            Task.Run(() =>
            {
                LogUtil.Logger.Info("UnRegisterArmKBLEvent - Start Unregister");
                // A zero event handle means RegisterArmKBLEvent never got far enough to create its
                // event, so there is nothing to release.
                if (kblNativeOverlapped.EventHandle != IntPtr.Zero)
                {
                    LogUtil.Logger.Info("UnRegisterArmKBLEvent - Have valid EventHandle");

                    const uint IOCTL_UNWATCH_KBL_EVENT = 0x83102164;

                    // Ask thread to exit while loop
                    kblEventMonitorLabel = false;

                    // Send unregister command to driver
                    uint changeData = 0;
                    // The handle was opened for overlapped I/O, so the call is given an OVERLAPPED
                    // structure by reference.
                    var dummyOverlapped = new NativeOverlapped();

                    KblEventNativeHelper.EventData eventData = new KblEventNativeHelper.EventData { eventHandle = kblNativeOverlapped.EventHandle };
                    bool result = KblEventNativeHelper.DeviceIoControl(
                            hKblEventDevice,
                            IOCTL_UNWATCH_KBL_EVENT,
                            ref eventData,
                            (uint)Marshal.SizeOf(eventData),
                            ref changeData,
                            sizeof(uint),
                            IntPtr.Zero,
                            ref dummyOverlapped
                        );

                    // A failed unwatch call is only logged. The resources are still released
                    // below.
                    if (!result)
                    {
                        LogUtil.Logger.Info($"UnRegisterArmKBLEvent - DeviceIoControl failed (Error: {Marshal.GetLastWin32Error()})");
                    }

                    // Close event handle
                    LogUtil.Logger.Info("UnRegisterArmKBLEvent - Resource release");
                    // The task reference is dropped, which lets a later backlight query start a
                    // new watcher even before the old task has finished.
                    kblMonitoringTask = null;
                    KblEventNativeHelper.CloseHandle(kblNativeOverlapped.EventHandle);
                    hKblEventDevice.Close();
                }
                else
                {
                    LogUtil.Logger.Info("UnRegisterArmKBLEvent - No available eventID. Skip it.");
                }
            }).Wait(TimeSpan.FromSeconds(10));
        }
        /// <summary>
        /// Runs on the watcher task after the driver reports a change. It fires the custom event
        /// named in strKblCustomEventName, carrying a fresh backlight snapshot so the UI can
        /// refresh.
        /// </summary>
        private void SyncKeyboardBacklightStatus()
        {
            LogUtil.Logger.Info("----------Sync KeyboardBacklightStatus to UI-------");

            // Fire custom event to notify UI so UI can re-query
            var notifyEvent = new Event
            {
                Name = this.strKblCustomEventName,
                EventArgs = this.GetBacklight(null).ToJson()
            };
            LogUtil.Logger.Info($"SyncKeyboardBacklightStatus EventArgs: {notifyEvent.EventArgs}");
            // The payload is the JSON of GetBacklight(null). That call also increments the monitor
            // request counter, and decrements it again unless it was the first requester.
            Evritra.VantageService.Utilities.EventHub.EventHelper.FireCustomEvent(notifyEvent);
        }
        #endregion

        /// <summary>
        /// Battery information data.
        /// </summary>
        public struct InfoData
        {
            public EInfoType InfoType;
            public uint DataCount;
            public uint[] Data;
        }

        /// <summary>
        /// Input of the driver event registration.
        /// </summary>
        public struct RegisterEvent
        {
            /// <summary>
            /// The driver receives this layout through IoCtlEnergyDriverRegisterEvent: an event
            /// handle for it to signal and a due time, which the start path sets to 0.
            /// </summary>
            public IntPtr HEvent;
            public long DueTime;
        }
    }
}
