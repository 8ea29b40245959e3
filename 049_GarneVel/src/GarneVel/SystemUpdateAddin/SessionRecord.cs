using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GarneVel.SystemUpdateAddin.Wrappers;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Named values kept for later runs in session\SessionRecord.xml (&lt;Records&gt;&lt;Record Name="..."&gt;value&lt;/Record&gt;).
    /// </summary>
    public static class SessionRecord
    {
        public static string RecordFilePath => EnvironmentManager.GetAppDataFolder() + @"session\SessionRecord.xml";

        public static void SetRecord(string name, string value, IFileWrapper file, IXDocumentWrapper xDocument)
        {
            XDocument doc = null;
            if (file.Exists(RecordFilePath))
            {
                using (var stream = file.Open(RecordFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var reader = new StreamReader(stream))
                {
                    doc = xDocument.Parse(reader.ReadToEnd());
                }
            }
            if (doc?.Root == null)
            {
                doc = new XDocument(new XElement("Records"));
            }
            XElement record = doc.Root.Elements("Record").FirstOrDefault(e => (string)e.Attribute("Name") == name);
            if (record == null)
            {
                record = new XElement("Record", new XAttribute("Name", name));
                doc.Root.Add(record);
            }
            record.Value = value ?? string.Empty;
            Directory.CreateDirectory(Path.GetDirectoryName(RecordFilePath));
            xDocument.Save(doc, RecordFilePath);
        }
    }
}
