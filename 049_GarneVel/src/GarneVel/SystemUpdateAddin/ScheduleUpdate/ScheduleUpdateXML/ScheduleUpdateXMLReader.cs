using Common.telrevex_util;

using Evritra.VantageService.Utilities.LogUtil;

using System;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML
{
    public enum RecommendedSwitch
    {
        ON,
        OFF
    }

    public enum ScheduleAction
    {
        NotifyUser,
        DownloadOnly,
        DownloadAndInstallAll,
        DownloadAndInstallIfNoReboot,
        // this is just a flag in xml, UI not display since update schedule will be deleted after this action is done.
        Canceled
    }

    public enum ScheduleFrequency
    {
        Weekly,
        Monthly
    }

    public enum SchedulePackageType
    {
        Critical,
        CriticalAndRecommended
    }

    // To keep consistent with what schema and UI lists.
    public enum ScheduleSwitch
    {
        ON, OFF
    }

    public enum ScheduleUpdateFilterType
    {
        Severity,
        PackageType
    }

    public interface IScheduleUpdateXMLReader
    {
        string UpdateScheduleXmlPath { get; }

        bool UpdateXml(UpdateScheduleXMLData updateScheduleXMLData);

        void CreateXML(UpdateScheduleXMLData xmlData);

        string GetUpdateScheduleXMLPluginPath();

        UpdateScheduleXMLData ReadXMLOrDefault(String xmlFile);
    }
}
