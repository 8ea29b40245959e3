/*
 * Loads localized string resources once per process. The constructor picks an active language
 * through LanguageLoader, using the language override when one is set and the default language
 * otherwise. It then builds a repository of untranslated strings and a translated repository for
 * the active language that is given the untranslated one. Other members build paths under
 * resources\translated\<active language> for the license, welcome and help files, and Help falls
 * back to the EN folder when the localized file is missing. License reads the license file, drops
 * '#' comments and replaces one brace token with a value from the untranslated strings.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using Rendavan.Environment;
using Telrevex.Nls;
using Evritra.VantageService.Utilities;

namespace Rendavan.Nls
{
	/// <summary>
	/// This class loads the nls resources.
	/// </summary>
	public class NlsResources {
        private static readonly string translatedFolder = "translated";
        private static readonly string noTranslatedFolder = "noTranslated";
        private static readonly string tsFile = "strings\\TranslatedResources.rpo";
        private static readonly string ntsFile = "strings\\NoTranslatedResources.rpo";
        private static readonly string licenseFile = "strings\\LicenseNotice.txt";
        private static readonly string welcomeFile = "strings\\welcome.rtf";
        private static readonly string welcomeNSFile = "strings\\welcomens.rtf";
        /// <summary>
        /// Computed once during static initialization from the install directory, so every path
        /// below is rooted at &lt;install&gt;\resources.
        /// </summary>
        private static readonly string resourcesDir = EnvironmentManager.InstallDirectory+"\\resources";
        private EnvironmentManager env = EnvironmentManager.Instance;
        private LanguageLoader langLoader;
        private StringRepository noTranslatedStrings;
        private StringRepository translatedStrings;
        private String activeLanguage = null;
        private static NlsResources instance = null;
        /// <summary>
        /// Passed to LanguageLoader as the mapping file in both constructor branches.
        /// </summary>
        private static readonly string mpFile = EnvironmentManager.MappingInterfacePath;
        private String lps = "";
        private const string ENGLISH_CODE="EN";
        private string pluginLanguage = string.Empty;

        /// <summary>
        /// Default constructor for NlsResources class.
        /// It loads singleton instance of NlsResources class
        /// </summary>
        private NlsResources(){
            LogUtil.Logger.Info("Starting the instance of NLS@Runtime");
            try {
                // An override of any non-zero length selects the four-argument loader, while the
                // other branch passes only the default language.
                if(env.LanguageOverride.Length > 0){
                    langLoader=new LanguageLoader(resourcesDir + "\\" + translatedFolder, mpFile,
                        env.DefaultLanguage, env.LanguageOverride);
                }else{
                    langLoader=new LanguageLoader(resourcesDir + "\\" + translatedFolder,mpFile, 
                        env.DefaultLanguage.ToString());
                }
                activeLanguage = langLoader.ActiveLanguage;
                // Copied into the environment as well, so env.ActiveLanguage matches the loader's
                // choice.
                env.ActiveLanguage = langLoader.ActiveLanguage;
                lps = langLoader.LanguageForReadmeAndLicense;
                // Needs activeLanguage to be set first, because the translated repository path is
                // built from it.
                LoadResources();
            }catch(Exception e){
                LogUtil.Logger.Error(e.Message.ToString());
                // These two exception types propagate as they are. Any other failure is wrapped in
                // LanguageNotFoundException with the original as inner exception, so callers of
                // Instance see only these two types.
                if(e is LanguageNotFoundException || e is ResourceNotLoadedException)
                    throw e;
                else
                    throw new LanguageNotFoundException("An error occured loading NLS",e);
            }
            LogUtil.Logger.Info(
                "\nThe active language is: " + langLoader.ActiveLanguage
                + "\nThe default language is: " + langLoader.DefaultLanguage
                + "\nThe OS language is: " + langLoader.OSLanguage 
                + "\nThe language loaded type is: " + langLoader.LanguageLoadedType.ToString()
                );
        }
        /// <summary>
        /// returns the instance of NlsResources class ,depends on the
        /// language used.
        /// </summary>
        public static NlsResources Instance{
            get {
                if (instance == null){
                        // If the constructor throws, instance stays null and the next access tries
                        // again.
                        instance = new NlsResources();
                }
                return instance;
            }
        }
        /// <summary>
        /// Return a repository with the strings translated.
        /// </summary>
        public StringRepository TranslatedStrings{
            get{ 
                return translatedStrings; 
            }
        }
        /// <summary>
        ///Return a repository with the non translated strings. 
        /// </summary>
        public StringRepository NoTranslatedStrings{
            get{ 
                return noTranslatedStrings; 
            }
        }
        /// <summary>
        ///Retrieve the license text.   
        /// </summary>
        public String License {
            get{
                // Rebuilt and reread on every access, for example
                // <install>\resources\translated\<lang>\strings\LicenseNotice.txt.
                return LoadLicense(
                    resourcesDir + "\\" + translatedFolder +
                    "\\" + activeLanguage +
                    "\\" + licenseFile
                    );
            }
        }
        /// <summary>
        ///Retrieve the path to the welcome help file.   
        /// </summary>
        public String WelcomeText{
            get{
                // Returns only a path and does not check whether the file exists, unlike Help.
                return resourcesDir + "\\" + translatedFolder + 
                    "\\" + activeLanguage +
                    "\\" + welcomeFile;
            }
        }

        public String WelcomeTextNoScheduler{
            get{
                return resourcesDir + "\\" + translatedFolder + 
                    "\\" + activeLanguage +
                    "\\" + welcomeNSFile;
            }
        }
		/// <summary>
		/// Retrieve the path to the help file.
		/// </summary>
		public String Help{
            get{
                String fileName=resourcesDir + "\\" + translatedFolder + 
                                            "\\" + activeLanguage + 
                                            "\\help\\" + env.HelpFileName;

                // If <install>\resources\translated\FR\help\<HelpFileName> is missing, the same
                // file under the EN folder is returned without checking that it exists.
                if(System.IO.File.Exists(fileName)){
                    return fileName;
                }else{
                    return resourcesDir + "\\" + translatedFolder + 
                                        "\\EN" +
                                        "\\help\\" + env.HelpFileName;
                }
            }
		}
        /// <summary>
		///Return the current active language.    
		/// </summary>
		public String ActiveLanguage{
			get { 
				return activeLanguage;
			}
		}
        /// <summary>
		///Return the OS UI language.
		/// </summary>
		public String OsLanguage{
            get{
                return langLoader.OSLanguage;
            }
		}
        /// <summary>
		///Return the language for History/Readme/License 
		/// </summary>
		public String LanguageForReadmeAndLicense{
            get{
                return lps;
            }
		}
        /// <summary>
        /// Get and Set the language installed in each Plugin.
        /// </summary>
        public string PluginLanguage 
        {
            get 
            { 
                return pluginLanguage; 
            }
            set 
            { 
                pluginLanguage = value; 
            }
        }
		
        /// <summary>
        /// Load the file contain the license and replace the
        /// token in it for the string corresponding. The file is
        /// executed as a file resource and is not localized.
        /// </summary>
        /// <param name="file">the license file with tokens.</param>
        /// <returns>The license text.</returns>
        private String LoadLicense(String file){
            StringBuilder buffer = null;
            string buff = null;
            StreamReader sr=null;
            try{
                buffer = new StringBuilder();
                sr = new StreamReader(file,System.Text.Encoding.Default);
                String lin="";
                while((lin = sr.ReadLine()) != null){
                    // The position of '#' is taken from the raw line before an empty line is
                    // swapped for newlines.
                    int comment = lin.IndexOf("#");
                    // An empty line becomes two newlines, which gives a paragraph break. Non-empty
                    // lines are appended with no separator, so consecutive lines run together.
                    if(lin.Equals("")){
                        lin = System.Environment.NewLine + System.Environment.NewLine;
                    }
                    // Text from the first '#' onward is dropped, so a line that starts with '#'
                    // adds nothing.
                    if(comment >= 0)
                        lin = lin.Substring(0,comment) ;
                    buffer.Append(lin);
                }
                sr.Close();
                string match = null;
                string matchKey = null;

                // Matches braces around non-whitespace text, for example "{product}", which gives
                // the key "product".
                MatchCollection matches = Regex.Matches(buffer.ToString(), @"{\S*}");
                // Only the last match survives the loop, so only that token is replaced, although
                // every occurrence of that exact text is replaced.
                foreach(Match m in matches)
                {
                    match= m.Value;
                    // An empty "{}" has length 2, so it leaves matchKey unchanged.
                    if( match.Length-2 > 0 ){
                        matchKey = match.Substring(1,match.Length-2);
                    }
                }

                // When the file contains no token, buff stays null and License returns null even
                // though the file was read.
                if(match!=null){
                    buff = buffer.ToString().Replace(match, NoTranslatedStrings[matchKey]);
                }
			}catch(Exception e){
				// After an error the method still returns buff, which is null unless the
				// replacement had already finished.
				LogUtil.Logger.Error("Error loading license file, e:"+e.Message);
            }finally{
                // Closing here also covers exceptions raised before the close inside the try
                // block.
                if(sr != null){
                    sr.Close();
                }
            }
            return buff;
		}
        
        /// <summary>
        /// Load the repositories of translated and not translated strings.
        /// </summary>
        private void LoadResources (){
            // Built first because the translated repository receives it through
            // NoTranslatedStrings as its second argument.
            noTranslatedStrings = new StringRepository(resourcesDir + "\\" + noTranslatedFolder + "\\" + ntsFile);   
            String f = resourcesDir + "\\" + translatedFolder + 
                "\\" + activeLanguage +
                "\\" + tsFile;
            // f is used only for this log line, and the same path is built again for the
            // repository below.
            LogUtil.Logger.Info("resources folder is:" + f);
            translatedStrings = new StringRepository(
                resourcesDir + "\\" + translatedFolder + 
                "\\" + activeLanguage +
                "\\" + tsFile,
                NoTranslatedStrings);
            
        }

        /// <summary>
        /// Creates the singleton, prints the environment's active language and shows the license
        /// text in a Windows Forms message box.
        /// </summary>
        public static void Main(){
            NlsResources nls = NlsResources.Instance;
            Console.WriteLine( nls.env.ActiveLanguage );
            MessageBox.Show(nls.License);
        }
    }
}
