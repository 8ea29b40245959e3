/*
 * Host events are handled here. Every process-monitor event tries to close an open logo-selection
 * dialog found by its title. A device change tells WmiHandler whether the device arrived (1) or
 * not (0).
 */
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using SelveZo.ContractHandlers;
using SelveZo.PayloadTypes;
using SelveZo.SystemUtil;
using System;

namespace SelveZo.Entry.Dispatcher
{
    public static class EventDispatcher
    {
        /// <summary>
        /// When this is null or empty, CloseLogoDlg sets a default title once, and later calls keep
        /// using it.
        /// </summary>
        public static string LogoSelectDialogTitle { get; set; }

        public static void CloseLogoDlg()
        {
            if (string.IsNullOrEmpty(LogoSelectDialogTitle))
            {
                LogoSelectDialogTitle = "Insert Picture - Evritra Vantage";
            }
            // "#32770" is the standard Windows dialog window class. A zero handle means no
            // matching dialog is open, so nothing is closed.
            IntPtr hwnd = WindowsHelper.FindWindow("#32770", LogoSelectDialogTitle);
            LogUtil.Logger.Info($"OnProcMonEvent close logo select dialog. title: {LogoSelectDialogTitle} handle: {hwnd}");
            if (hwnd != IntPtr.Zero)
            {
                WindowsHelper.CloseWindow(hwnd);
            }
        }

        public static void OnProcMonEvent(ProcessMonitorEventArgs eventArgs)
        {
            CloseLogoDlg();
        }

        public static void OnDeviceChange(DeviceChangeEventArgs eventArgs)
        {
            LogUtil.Logger.Info($"Device {eventArgs.DeviceName} changed: {eventArgs.Trigger}");
            // Arrival maps to 1; removal and every other trigger map to 0.
            WmiHandler.NotifyDGPUStatus((uint)(eventArgs.Trigger == DeviceChangeEventArgs.DeviceChangeType.Arrival ? 1 : 0));
        }
    }
}
