/*
 * Stores the list of available plugin updates and the time of the last update check as files in a
 * session folder under the application data directory, all through one lazily created instance.
 * Loading reads the JSON file and falls back to the binary file only when the JSON file is absent.
 * Either format fills two dictionaries that map package id to update and update back to id, and
 * their counts are then compared. A failed load empties both dictionaries and deletes the file it
 * read. Saving writes JSON to a temporary file, deletes both older files and renames the temporary
 * file into place; the check time is saved the same way as a tick count.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using Rendavan.Environment;
using Rendavan.Beans;
using System.Collections;
using Telrevex.Util;
using Newtonsoft.Json;

namespace Rendavan.Engine
{
    public class PluginDataBase
    {
        /// <summary>
        /// Created on the first read of Instance and then reused for every later call.
        /// </summary>
        private static PluginDataBase instance = null;

        /// <summary>
        /// Private, so the only instance is the one handed out by Instance.
        /// </summary>
        private PluginDataBase()
        {
        }

        public static PluginDataBase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PluginDataBase();
                }

                return instance;
            }
        }

        private const string jsonDbFile = "available_updates.json";
        /// <summary>
        /// Read only when the JSON file is missing; SavePluginDatabase deletes it on every
        /// successful save, so later loads use JSON.
        /// </summary>
        private const string dbFile = "pluginupdates.ser";
        /// <summary>
        /// Written in full before being renamed to jsonDbFile, so the real file is replaced only
        /// after serialization succeeds.
        /// </summary>
        private const string dbFileTemp = "available_updates_temp.json";
        private const string checkUpdateFile = "checkUpdateFile.ser";
        private const string checkUpdateFileTemp = "checkUpdateFile_temp.ser";
        /// <summary>
        /// File names are appended to this path by plain string concatenation, so the trailing
        /// backslash is what separates the folder from the file name.
        /// </summary>
        private string dbDirectory = EnvironmentManager.GetAppDataFolder()+ @"session\";

        /// <summary>
        /// Both dictionaries must be non-null, because the loader adds to them. They are filled in
        /// place and never reassigned. Load errors are handled inside LoadSerializedDataBase, so
        /// the catch here only sees failures from checking or opening the file.
        /// </summary>
        public void GetPluginDataBase(ref Dictionary<string, Update> availableupdateList, ref Dictionary<Update, string> availableupdateListBackup)
        {
            try
            {
                //判断json是否存在，如果存在，就使用json文件恢复任务
                //如果json文件不存在，就使用二进制文件恢复任务
                string dbFilePath = dbDirectory + jsonDbFile;
                // Suppose only pluginupdates.ser exists: the binary path is chosen. If both files
                // exist, JSON wins. If neither exists, the path stays the JSON one, the
                // File.Exists check below fails and the dictionaries stay untouched.
                if (!File.Exists(dbDirectory + jsonDbFile) && File.Exists(dbDirectory + dbFile))
                {
                    dbFilePath = dbDirectory + dbFile;
                }
                if (File.Exists(dbFilePath))
                {
                    FileStream file = new FileStream(dbFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    // A zero-length file counts as no data. The stream is closed here because
                    // otherwise LoadSerializedDataBase closes it.
                    if (file.Length > 0)
                    {
                        LoadSerializedDataBase(file, ref availableupdateList, ref availableupdateListBackup);
                    }
                    else
                    {
                        file.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("The plugindatabase exception. e:" + e.Message);
                throw e;
            }
        }

        /// <summary>
        /// Picks the format by comparing the stream's path with the binary file's path, not by
        /// looking at the content. It owns the stream and closes it on both paths. Any failure,
        /// including a count mismatch, is logged, not rethrown. The caller then gets empty
        /// dictionaries, and the file that failed is deleted.
        /// </summary>
        private void LoadSerializedDataBase(FileStream file, ref Dictionary<string, Update> availableupdateList, ref Dictionary<Update, string> availableupdateListBackup)
        {
            Hashtable[] tables = null;
            try
            {
                if (file.Name.Equals(dbDirectory + dbFile))
                {
                    //Deserialize the data from disk
                    BinaryFormatter formatter = new BinaryFormatter()
                    {
                        Binder = new DeserializationBinder() //Name in memory binding
                    };
                    // The binary data is an array of two Hashtables: index 0 maps id to Update,
                    // and index 1 maps Update to id. A duplicate key makes Add throw, which lands
                    // in the catch.
                    tables = (Hashtable[])formatter.Deserialize(file);

                    foreach (DictionaryEntry entry in tables[0])
                    {
                        availableupdateList.Add(entry.Key.ToString(), (Update)entry.Value);
                    }

                    foreach (DictionaryEntry entry in tables[1])
                    {
                        availableupdateListBackup.Add((Update)entry.Key, entry.Value.ToString());
                    }
                }
                else
                {
                    using (var sr = new StreamReader(file))
                    {
                        // The JSON holds only a flat array of updates, and the reverse map is
                        // rebuilt from each Package.Id. If the text is the literal null, updates
                        // is null and the foreach throws into the catch.
                        Update[] updates = JsonConvert.DeserializeObject<Update[]>(sr.ReadToEnd());

                        foreach (Update update in updates)
                        {
                            if (update != null && update.Package?.Id != null)
                            {
                                // Adding to both maps together keeps their counts equal. A
                                // repeated id throws on the first Add, which discards the whole
                                // load.
                                availableupdateList.Add(update.Package.Id, update);
                                availableupdateListBackup.Add(update, update.Package.Id);
                            }
                        }

                    }
                }
               
                file.Close();

                // Runs after the file is closed, so a mismatch is thrown into the catch below,
                // which clears the maps and deletes the file.
                DetectPluginUpdateData(availableupdateList, availableupdateListBackup);

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("An error ocurred while loading the plugin data base, e:" + e.Message);
                availableupdateList?.Clear();
                availableupdateListBackup?.Clear();
                if (file != null)
                {
                    file.Close();
                }
                // Deleting a bad JSON file means the next load falls back to the binary file if
                // one still exists. Deleting a bad binary file means the next load finds nothing.
                RecoverDataBase(file.Name);
            }
        }

        /// <summary>
        /// Compares only the counts, not the contents. For example, 3 ids against 2 updates throws
        /// with both counts in the message, and a null dictionary throws before any count is read.
        /// </summary>
        public void DetectPluginUpdateData(Dictionary<string, Update> availableupdateList, Dictionary<Update, string> availableupdateListBackup)
        {
            if (availableupdateList == null || availableupdateListBackup == null)
            {
                throw new Exception("There is no plugin data to load");
            }
            if (availableupdateList.Count != availableupdateListBackup.Count)
            {
                throw new Exception(string.Format("There is error plugin data to load AvailableupdateList.Count: {0}, AvailableupdateListBackup.Count: {1}", availableupdateList.Count, availableupdateListBackup.Count));
            }

        }

        /// <summary>
        /// Errors from the delete are logged and swallowed, so a failed load never turns into a
        /// second exception.
        /// </summary>
        private void RecoverDataBase (string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Cannot delete paused updates, e:" + e.Message);
            }
        }

        /// <summary>
        /// Only availableupdateList.Values is written, and the reverse dictionary is not saved,
        /// because loading rebuilds it from Package.Id. Any failure is wrapped in a new Exception
        /// that carries only the original message.
        /// </summary>
        public void SavePluginDatabase(Dictionary<string, Update> availableupdateList, Dictionary<Update, string> availableupdateListBackup)
        {
            FileStream fsDbFileTemp = null;

            try
            {
                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

                // FileMode.Create truncates a temporary file left over from an earlier run.
                fsDbFileTemp = new FileStream(dbDirectory + dbFileTemp, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                using (var sw = new StreamWriter(fsDbFileTemp))
                {
                    string updatedb_json = JsonConvert.SerializeObject(availableupdateList.Values);
                    sw.Write(updatedb_json);
                }

                // Disposing the StreamWriter has already closed the stream. Setting it to null
                // keeps the finally block from closing it again.
                fsDbFileTemp.Close();
                fsDbFileTemp = null;
                // Removing the binary file makes JSON the only source for later loads. The JSON
                // file is deleted first because File.Move throws when the target already exists.
                File.Delete(dbDirectory + dbFile);
                File.Delete(dbDirectory + jsonDbFile);
                File.Move(dbDirectory + dbFileTemp, dbDirectory + jsonDbFile);
            }
            catch (Exception e)
            {
                throw new Exception("Error saving the plugin database " + e.Message);
            }
            finally
            {
                if (fsDbFileTemp != null)
                {
                    fsDbFileTemp.Close();
                }
            }
        }

        /// <summary>
        /// 保存最后检查时间
        /// </summary>
        public void SaveCheckUpdateHistoy()
        {
            // Uses the same temp-file-then-rename steps as SavePluginDatabase. The file holds
            // DateTime.Now.Ticks as decimal text, despite the .ser extension.
            FileStream fsDbFileTemp = null;

            try
            {
                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

                fsDbFileTemp = new FileStream(dbDirectory + checkUpdateFileTemp, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                using (var sw = new StreamWriter(fsDbFileTemp))
                {
                    sw.Write(DateTime.Now.Ticks);
                }

                fsDbFileTemp.Close();
                fsDbFileTemp = null;
                File.Delete(dbDirectory + checkUpdateFile);
                File.Move(dbDirectory + checkUpdateFileTemp, dbDirectory + checkUpdateFile);
            }
            catch (Exception e)
            {
                throw new Exception("Error saving the check update history " + e.Message);
            }
            finally
            {
                if (fsDbFileTemp != null)
                {
                    fsDbFileTemp.Close();
                }
            }
        }

        /// <summary>
        /// 获取最后检查时间
        /// </summary>
        public long GetCheckUpdateHistoys()
        {
            // DateTime.MinValue.Ticks is 0. That value is returned when the file is missing, empty
            // or unparsable, meaning no check was ever recorded.
            long checkUpdateHistory = DateTime.MinValue.Ticks;
            LogUtil.Logger.Info("get checkUpdateFile from file: checkUpdateFile.ser");
            try
            {
                if (File.Exists(dbDirectory + checkUpdateFile))
                {
                    FileStream file = new FileStream(dbDirectory + checkUpdateFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    if (file.Length > 0)
                    {
                        try
                        {
                            using (var sr = new StreamReader(file))
                            {
                                // Text that long.Parse cannot read, such as a non-numeric string,
                                // goes to the inner catch. There the file is deleted and 0 is
                                // returned instead of an error.
                                checkUpdateHistory = long.Parse(sr.ReadToEnd().ToString());
                            }
                            file.Close();
                        }
                        catch (Exception e)
                        {
                            LogUtil.Logger.Error("An error ocurred while loading the plugin data base, e:" + e.Message);
                            if (file != null)
                            {
                                file.Close();
                            }
                            RecoverDataBase(file.Name);
                        }

                    }
                    else
                    {
                        file.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("The plugindatabase exception. e:" + e.Message);
                // Only failures to check or open the file reach this catch and are rethrown; parse
                // failures were already handled above.
                throw e;
            }
            return checkUpdateHistory;
        }
    }
}
