using System;
using System.IO;
using System.Xml;
using Evritra.VantageService.Utilities;
using Rendavan.Egather;
using Rendavan.Environment;

namespace Rendavan.Gur
{
    /// <summary>
    /// Traces rule evaluation when the DebugEnable setting is YES: Start reads a package XML into
    /// a tree of Nodes (root: the package, its sons: DetectInstall, Dependencies...), the GUR sets
    /// each evaluated son's result, and LogIt appends the tree text to session\GurDebug.log.
    /// </summary>
    public class GurDebugger
    {
        public Node root;

        public GurDebugger(EgatherParser parser)
        {
            Parser = parser;
            root = new Node("Package", "Package");
        }

        public EgatherParser Parser { get; set; }

        public string LogFilePath
        {
            get { return Path.Combine(EnvironmentManager.GetAppDataFolder(), "session", "GurDebug.log"); }
        }

        /// <summary>
        /// Builds the tree of the package XML at packageXmlPath.
        /// </summary>
        public void Start(string packageXmlPath)
        {
            root = new Node(Path.GetFileName(packageXmlPath), "Package");
            try
            {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                using (FileStream stream = File.OpenRead(packageXmlPath))
                {
                    doc.Load(stream);
                }
                foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                {
                    if (child is XmlElement)
                    {
                        root.AddSon(ToNode((XmlElement)child, child.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GurDebugger cannot read " + packageXmlPath + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the node's rules as evaluated for a compatible package or not.
        /// </summary>
        public void EvaluateNode(Node node, bool compatiblePackage)
        {
            node.Attribute = compatiblePackage ? "compatible" : "not compatible";
            foreach (Node son in node.GetSons())
            {
                EvaluateNode(son, compatiblePackage);
            }
        }

        public void LogIt(string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, text + System.Environment.NewLine);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GurDebugger cannot write its log: " + ex.Message);
            }
        }

        private static Node ToNode(XmlElement element, string path)
        {
            Node node = new Node(element.Name, element.Name.StartsWith("_") ? "Method" : "Element");
            node.NodePath = path;
            bool hasElements = false;
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                {
                    hasElements = true;
                    node.AddSon(ToNode((XmlElement)child, path + "/" + child.Name));
                }
            }
            if (!hasElements)
            {
                node.NodeValue = element.InnerText.Trim();
            }
            return node;
        }
    }
}
