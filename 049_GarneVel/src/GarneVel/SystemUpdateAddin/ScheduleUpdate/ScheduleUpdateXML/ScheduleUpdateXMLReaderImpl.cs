using System;
using System.IO;
using System.Xml.Linq;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Evritra.VantageService.Utilities.LogUtil;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML
{
    /// <summary>
    /// Reads and writes UpdateSchedule.xml (a serialized SetScheduleRequest) in the session folder;
    /// the copy beside the add-in gives the first schedule.
    /// </summary>
    public class ScheduleUpdateXMLReader : IScheduleUpdateXMLReader
    {
        private readonly IFileWrapper _File;
        private readonly IConfigScheduleTaskSubscription _ConfigScheduleTaskSubscription;

        public ScheduleUpdateXMLReader(IFileWrapper file, EnvironmentManager environmentManager, IConfigScheduleTaskSubscription configScheduleTaskSubscription)
        {
            _File = file;
            _ConfigScheduleTaskSubscription = configScheduleTaskSubscription;
            UpdateScheduleXmlPath = EnvironmentManager.GetAppDataFolder() + @"session\UpdateSchedule.xml";
        }

        public string UpdateScheduleXmlPath { get; }

        public string GetUpdateScheduleXMLPluginPath()
        {
            return Path.Combine(EnvironmentManager.InstallDirectory, "UpdateSchedule.xml");
        }

        public UpdateScheduleXMLData ReadXMLOrDefault(string xmlFile)
        {
            try
            {
                if (!string.IsNullOrEmpty(xmlFile) && _File.Exists(xmlFile))
                {
                    using (var fs = _File.Open(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        return Rendavan.Engine.Serializer.Deserialize<SetScheduleRequest>(XDocument.Load(fs).ToString()).ToUpdateScheduleXMLData();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("ReadXMLOrDefault " + xmlFile + " failed: " + e.Message);
            }
            return new UpdateScheduleXMLData();
        }

        public bool UpdateXml(UpdateScheduleXMLData updateScheduleXMLData)
        {
            try
            {
                CreateXML(updateScheduleXMLData);
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("UpdateXml failed: " + e.Message);
                return false;
            }
        }

        public void CreateXML(UpdateScheduleXMLData xmlData)
        {
            string xml = Rendavan.Engine.Serializer.Serialize(SetScheduleRequest.FromUpdateScheduleXMLData(xmlData));
            Directory.CreateDirectory(Path.GetDirectoryName(UpdateScheduleXmlPath));
            using (var fs = _File.Open(UpdateScheduleXmlPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                XDocument.Parse(xml).Save(fs);
            }
        }
    }
}
