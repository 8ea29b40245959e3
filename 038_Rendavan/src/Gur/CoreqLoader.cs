/*
 * Reads an XML descriptor file and collects the name attribute of every _Coreq element in it, in
 * document order. The constructor does all the work: it stores the path, parses the file into an
 * XPathDocument and fills the array that CoreqNames returns. GetMultipleValues turns the XPath
 * matches into a stable array of navigators. If the file does not exist, an error is logged and
 * CoreqNames stays null.
 */
using System;
using System.IO;
using System.Xml.XPath;

using Evritra.VantageService.Utilities.LogUtil;


namespace Rendavan.Gur
{
	/// <summary>
	/// CoreqLoader loads coreq names from descriptor file.
	/// </summary>
	public class CoreqLoader
	{
        readonly private string file;
	    /// <summary>
	    /// Set only when the descriptor file exists; GetMultipleValues reads it, so it must be
	    /// assigned before that method runs.
	    /// </summary>
	    private XPathDocument doc;
        private string[] coreqNames;

		/// <summary>
		/// Constructor of CoreqLoader.
		/// </summary>
		/// <param name="decriptorPath">
		/// path of the descriptor file.
		/// </param>
        public CoreqLoader(string decriptorPath)
        {
            file = decriptorPath;
            LoadDescriptorCoreqs();
        }

        /// <summary>
        /// Null when the descriptor file was missing; otherwise one entry per _Coreq element, which
        /// can be a zero-length array.
        /// </summary>
        public string[] CoreqNames
        {
            get
            {
                return coreqNames;
            }
        }

        private void LoadDescriptorCoreqs()
        {  
            string xPath;
            FileInfo fileinfo = new FileInfo(file);
            if (fileinfo.Exists)
            {   
                doc = new XPathDocument(file);
                // get coreq elements
                xPath = "//_Coreq";
                XPathNavigator[] coreqs = GetMultipleValues(xPath);

                coreqNames = new string[coreqs.Length];
                for (int i = 0; i < coreqs.Length; i++)
                {
                    // The attribute is looked up in the element's own namespace URI, so a name
                    // attribute in a different namespace is not picked up.
                    coreqNames[i] = coreqs[i].GetAttribute("name", coreqs[i].NamespaceURI);
                }
            }
            else 
            {
                LogUtil.Logger.Error("can not find descriptor!");
            }
        }

        /// <summary>
        /// Copies every node matched by xPath into an array in document order, sized by the
        /// iterator's Count before the walk starts.
        /// </summary>
        private XPathNavigator[] GetMultipleValues(string xPath)
        {
            // navigate the file
            XPathNavigator nav = doc.CreateNavigator();

            // compile the xpath
            XPathExpression expt = nav.Compile(xPath);

            // retrieve the values
            XPathNodeIterator nodeIterator = nav.Select(expt);
            XPathNavigator[] result = new XPathNavigator[nodeIterator.Count];
            // CurrentPosition is 0 before the first MoveNext and 1 after it, hence index-1; with
            // three matches slots 0, 1 and 2 are filled and the loop stops when the position
            // reaches 3.
            while (nodeIterator.CurrentPosition < nodeIterator.Count)
            {
                nodeIterator.MoveNext();
                int index = nodeIterator.CurrentPosition;
                // The iterator reuses Current as it advances, so each match is cloned to keep it
                // pointing at its own node.
                XPathNavigator Navigator = nodeIterator.Current.Clone();
                result[index-1] = Navigator;
            }
            return result;
        }

		/// <summary>
		/// Entrance of the whole application.
		/// </summary>
		/// <param name="args">
		/// Command line arguments.
		/// </param>
        public static void Main(string[] args)
        {
            string xpath = "D:\\coreq\\pBE4B_Package A\\pBE4B_Package A.xml";
            // Runs the loader once against a fixed descriptor path and reads back the collected
            // names.
            CoreqLoader loader = new CoreqLoader(xpath);
            String[] manys = loader.CoreqNames;
        }
	}
}
