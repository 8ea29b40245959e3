using System;

namespace IdeaNotebookAddin
{
    /// <summary>
    /// The shared VPC driver event monitor: callers start it (reference-counted), register named
    /// wait handles per event type, and are signalled when the driver reports that event.
    /// </summary>
    public interface ISelnotraVpcEventMonitor : IDisposable
    {
        int StartSelnotraVpcEventMonitorThread();

        int StopSelnotraVpcEventMonitorThread();

        SelnotraVpcEventRegistryResult RegisterSelnotraVpcEvent(SelnotraVpcEventMonitorType eventType, string ewhName);

        SelnotraVpcEventRegistryResult UnregisterSelnotraVpcEvent(SelnotraVpcEventMonitorType eventType, string ewhName);

        SelnotraVpcEventRegistryResult NotifySelnotraEvent(SelnotraVpcEventMonitorType eventType);
    }
}
