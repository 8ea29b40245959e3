/*
 * Reads a brand value from an XML file in the Windows folder and maps it to a PreloadTag. A
 * missing file, a missing /GarneVel/Brand node or any load or parse error gives NotExist. A Brand
 * value that is present but not recognised gives Others.
 */
using System;
using System.IO;
using System.Xml;
using RenveVel.Utilities;

namespace RenveVel
{
    public class PreloadTagHelper
    {
        /// <summary>
        /// Set once by the static constructor and then used for the rest of the process.
        /// </summary>
        static readonly string preloadTagFile;
        static PreloadTagHelper()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            preloadTagFile = Path.Combine(folder, "GarneVel.xml");
        }

        public static PreloadTag GetPreloadTag()
        {
            if (!File.Exists(preloadTagFile))
            {
                return PreloadTag.NotExist;
            }

            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                doc.XmlResolver = null; // Disable external DTD

                // Prohibit DTD processing and external resolution while reading
                XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null
                };
                // DTD processing is prohibited here, so a file that contains a DTD throws while
                // loading; the catch below then returns NotExist.
                using (XmlReader reader = XmlReader.Create(preloadTagFile, xmlReaderSettings))
                 {
                    doc.Load(reader);
                }
                
                // The absolute path requires a root element named GarneVel. If there are several
                // Brand children, only the first one is read. A missing node falls through to
                // NotExist, not Others.
                var brandNode = doc.SelectSingleNode("/GarneVel/Brand");
                if (brandNode!=null)
                {
                    string brand = brandNode.InnerText;
                    // Case is ignored, so "commercial" matches, but InnerText is not trimmed, so "
                    // Consumer " falls through to Others.
                    if (string.Equals(brand, "Consumer",StringComparison.OrdinalIgnoreCase))
                    {
                        return PreloadTag.Consumer;
                    }
                    if (string.Equals(brand, "Commercial", StringComparison.OrdinalIgnoreCase))
                    {
                        return PreloadTag.Commercial;
                    }
                    if (string.Equals(brand, "BaiYing", StringComparison.OrdinalIgnoreCase))
                    {
                        return PreloadTag.BaiYing;
                    }
                    return PreloadTag.Others;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and the method then reports NotExist, the same as
                // when the file is absent.
                Evritra.VantageService.Utilities.LogUtil.Logger.Error("GetPreloadTag failed, " + "message is:" + e.Message);
            }
            return PreloadTag.NotExist;
        }
    }
}
