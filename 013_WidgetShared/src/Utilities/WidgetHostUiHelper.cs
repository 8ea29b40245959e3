/*
 * Decides whether the web UI packages an entry needs are present and records the zip path of the
 * newest version of each package. The entry's UiGroup comes from the "WidgetUIConfig" cloud
 * setting, and its entry and sub-app names become a found/not-found map. ui-Versions.json in the
 * bundled offline folder and the latest upgrade folder is scanned to mark names and keep the
 * highest version per name, and names still missing can be excused only by their checkMethod. The
 * single shared instance rebuilds ListUiFilelocationPath during IsUiResourceOk, so read it after
 * that call.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WidgetShared.Model;

namespace WidgetShared.Utilities
{
    public class WidgetHostUiHelper
    {
        private WidgetHostUiHelper()
        {
            ListUiFilelocationPath = new List<string>();
        }

        private static readonly WidgetHostUiHelper Instance = new WidgetHostUiHelper();

        public static WidgetHostUiHelper GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Holds one zip path per package name found in any ui-Versions.json, not only the checked
        /// entry's names; a failed entry lookup leaves the previous paths in place.
        /// </summary>
        public List<string> ListUiFilelocationPath { get; private set; }
    
        /// <summary>
        /// Presence is checked first, and check methods are consulted only when something is
        /// missing; any exception yields false.
        /// </summary>
        public bool IsUiResourceOk(string entry = "containerwidget")
        {
            try
            {
                var entryUI = new UiGroup();
                if(!ReadEntryGroup(entry, ref entryUI))
                {
                    return false;
                }

                Dictionary<string, bool> dicUiFilelocationType = GenUiFileNameDict(entryUI);
                // Must run before CheckUISpecialFlag, because it marks the found names in the
                // shared dictionary that the special check reads.
                bool isNewUiExisted = SelectLatestVersionUI(dicUiFilelocationType);
                if(!isNewUiExisted)
                {
                    isNewUiExisted = CheckUISpecialFlag(entryUI, dicUiFilelocationType);
                }

                LogUtil.Logger.Info(string.Format("Check ui resource result: {0}", isNewUiExisted));
                return isNewUiExisted;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while IsUIResourceOK, entry: " + entry + ". ErrMsg: " + e.Message);
            }

            return false;
        }

        //item1: name, item2: check-method
        private Tuple<string, string> FindUiInfoByName(string name, UiGroup entryUI)
        {
            // The entry name is matched before sub-apps, ordinal and case-sensitive; an unknown
            // name yields two empty strings, which the special check rejects.
            if(entryUI.Entry?.Equals(name) == true)
            {
                return Tuple.Create(name, entryUI.CheckMethod);
            }

            foreach(var subItem in entryUI.SubApps)
            {
                if(subItem.Name?.Equals(name) == true)
                {
                    return Tuple.Create(subItem.Name, subItem.CheckMethod);
                }
            }

            return Tuple.Create(string.Empty, string.Empty);
        }

        /// <summary>
        /// Only the "amo" method can excuse a missing package, and only when AmoAgent reports IsAmo
        /// false; "entry", "required", unknown or empty values give false. Matching ignores case
        /// through ToLower.
        /// </summary>
        private bool IsPassedOfMissingUiBySpecialMethod(string name, string checkMethodName)
        {
            if(string.IsNullOrEmpty(checkMethodName) || string.IsNullOrEmpty(name))
            {
                return false;
            }

            var loweredMethod = checkMethodName.ToLower();
            var result = false;
            switch(loweredMethod)
            {
                case "entry":
                    result = false;
                    break;
                case "required":
                    result = false;
                    break;
                case "amo":
                    if(!AmoAgent.GetInstance().IsAmo)
                    {
                        result = true;
                    }
                    break;
            }

            return result;
        }

        private string CheckAndCompleteKey(string key)
        {
            if(string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            // Appends "widget" unless the key already ends with it: "bhmc" becomes "bhmcwidget",
            // "bhmcwidget" stays, and "widgetx" (found at 0, not 1) becomes "widgetxwidget".
            var indexOfWidget = key.LastIndexOf("widget");
            if(indexOfWidget == -1 || indexOfWidget != key.Length - 6) // 6 is length of 'widget'
            {
                return key + "widget";
            }

            return key;
        }

        private Dictionary<string, bool> GenUiFileNameDict(UiGroup entryUI)
        {
            // Every name starts unfound; Add throws on a duplicate or on a sub-app named like the
            // entry, and IsUiResourceOk then returns false. Names must already end in "widget" to
            // match the completed keys from ui-Versions.json.
            var dicUiFilelocationType = new Dictionary<string, bool> { { entryUI.Entry, false } };
            foreach(var subApp in entryUI.SubApps)
            {
                dicUiFilelocationType.Add(subApp.Name, false);
            }

            return dicUiFilelocationType;
        }

        private bool CheckUISpecialFlag(UiGroup entryUI, Dictionary<string, bool> dicUiFilelocationType)
        {
            // Returns false at the first unfound name its check method does not excuse, and true
            // when all are excused.
            var unfoundedUis = from ui in dicUiFilelocationType where ui.Value == false select ui;
            foreach(var unfoundUi in unfoundedUis)
            {
                var uiInfo = FindUiInfoByName(unfoundUi.Key, entryUI);
                if(!IsPassedOfMissingUiBySpecialMethod(uiInfo.Item1, uiInfo.Item2))
                {
                    LogUtil.Logger.Info("UI zip [" + uiInfo.Item1 + "] don't found, and do not passed by check method [" + uiInfo.Item2 + "]");
                    return false;
                }

                LogUtil.Logger.Info("UI zip [" + uiInfo.Item1 + "] don't found, but passed by check method [" + uiInfo.Item2 + "]");
            }

            return true;
        }

        private bool SelectLatestVersionUI(Dictionary<string, bool> dicUiFilelocationType)
        {
            ListUiFilelocationPath.Clear();

            // The upgrade folder is optional; the bundled offline folder under the widget host
            // directory is always scanned.
            var offlineFolder = WebUIUpdateHelper.GetInstance().GetLatestFolder();
            LogUtil.Logger.Info("Offline Upgrade Folder is " + offlineFolder);
            var upgradeAppList = new List<WebApp>();
            if(!string.IsNullOrEmpty(offlineFolder))
            {
                upgradeAppList = GetWebAppListFromUIVersionJson(offlineFolder);
            }

            var offlinepath = Path.Combine(PathUtil.GetWidgetHostDir(), "offline");
            var appList = GetWebAppListFromUIVersionJson(offlinepath);

            // Upgrade entries come after bundled ones and replace them only on a strictly higher
            // version, so an equal version keeps the bundled zip; Version compares numerically,
            // e.g. 1.10.0 beats 1.9.0.
            appList.AddRange(upgradeAppList);

            var webappDictionary = new Dictionary<string, WebApp>();

            foreach(var item in appList)
            {
                if(!webappDictionary.ContainsKey(item.Name) || webappDictionary[item.Name].Version < item.Version)
                {
                    webappDictionary[item.Name] = item;
                    // This indexer also adds JSON names the config does not list; they are set
                    // true and so never make the All check fail.
                    dicUiFilelocationType[item.Name] = true;
                }
            }

            ListUiFilelocationPath = webappDictionary.Values.Select(item => item.Path).ToList();
            return dicUiFilelocationType.All(pair => pair.Value);
        }

        private List<WebApp> GetWebAppListFromUIVersionJson(string folderPath)
        {
            var list = new List<WebApp>();
            try
            {
                // A missing file gives an empty list; a parse error is logged and whatever was
                // collected before it is returned.
                var path = Path.Combine(folderPath, "ui-Versions.json");
                if(!File.Exists(path))
                {
                    return list;
                }

                var data = File.ReadAllText(path);
                var items = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);

                foreach(var item in items)
                {
                    var key = CheckAndCompleteKey(item.Key);

                    // ui version files are named as pattern : wui-[key]+"widget"+".zip"
                    // ex : wui-bhmcwidget.zip
                    var widgetpath = Path.Combine(folderPath, "wui-" + key + ".zip");
                    // The value must be a JSON string that Version parses, e.g. "1.2.3"; a JSON
                    // number deserializes as a non-string, so "as string" gives null and the
                    // package is skipped, as it is when the zip is absent.
                    if(Version.TryParse(item.Value as string, out var version) && File.Exists(widgetpath))
                    {
                        list.Add(new WebApp { Name = key, Path = widgetpath, Version = version });
                    }
                }
            }
            catch(Exception exp)
            {
                LogUtil.Logger.Error("Analysis ui version. error: " + exp.Message);
            }

            return list;
        }

        /// <summary>
        /// Sets up the add-in environment with "BatteryWidgetAddin" if cloud settings are absent,
        /// then parses the XML and takes the first group whose entry matches exactly; entryUI is
        /// assigned only on success.
        /// </summary>
        private bool ReadEntryGroup(string entry, ref UiGroup entryUI)
        {
            if(AddinEnvironment.CloudSettings == null)
            {
                AddinEnvironment.Setup("BatteryWidgetAddin");
            }

            if(AddinEnvironment.CloudSettings == null)
            {
                LogUtil.Logger.Info("Parse AddinManifest settings, but WidgetUIConfig do not exist.");
                return false;
            }

            if(!AddinEnvironment.CloudSettings.ContainsKey("WidgetUIConfig"))
            {
                LogUtil.Logger.Info("Parse AddinManifest settings, but WidgetUIConfig do not exist.");
                return false;
            }

            var uiConfig = AddinEnvironment.CloudSettings["WidgetUIConfig"];
            var entries = Serialization<UiGroups>.FromXml(uiConfig);
            var result = entries.Groups.Where(x => x.Entry.Equals(entry)).ToList();
            if(!result.Any())
            {
                LogUtil.Logger.Info("Parse AddinManifest settings,  WidgetUIConfig do not have entry[" + entry + "].");
                return false;
            }

            entryUI = result[0];
            return true;
        }

        /// <summary>
        /// One package found on disk: completed name, parsed version and zip path.
        /// </summary>
        private class WebApp
        {
            public string Name { get; set; }
            public Version Version { get; set; }
            public string Path { get; set; }
        }
    }
}
