/*
 * Keeps a process-wide store of update records in two hashtables keyed by the update id
 * concatenated with its package version: a temporary map for records stored by Add or moved to
 * PICK_LIST or TO_INSTALL, and a permanent map for the other statuses. The first read of Instance
 * builds the object and loads the session folder's JSON file, or the binary file when only that
 * exists. It then reloads each permanent record's package from its XML file, repairs statuses left
 * mid-operation and expires old deferrals. Many public mutators end with SaveDatabase, which
 * writes both maps to a scratch file and renames it over the JSON file. ChangeStatus moves a
 * record between maps when its status crosses the PICK_LIST/TO_INSTALL boundary, and
 * ShutDownDataBase saves and resets the singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Rendavan.Beans;
using Rendavan.Engine.DataBaseExceptions;
using Rendavan.Environment;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using XmlPackageProcessor = Telrevex.XmlPackageProcessor;

namespace Rendavan.Engine
{

    /// <summary>
    /// Represents the Database. This class is implemented as singleton
    /// </summary>
    public class DataBase
    {
        #region Constructor / Singleton Member     
        /// <summary>
        /// Datbase instance
        /// </summary>
        static DataBase instance = null;

        /// <summary>
        /// Whether the temporary updates are cleared when the database is cleaned.
        /// </summary>
        public static bool bClear = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataBase"/> class.
        /// </summary>
        private DataBase()
        {
        }

        /// <summary>
        /// Gets the DataBase instance.
        /// </summary>
        public static DataBase Instance
        {
            // Lazily creates the single instance on first read; later reads return the same object
            // until ShutDownDataBase sets it back to null.
            get
            {
                if (instance == null)
                {
                    instance = new DataBase();                    
                    // Loads the store from disk; an exception rethrown by InitializeDataBase
                    // propagates out of this getter.
                    instance.InitializeDataBase();
                }      
                return instance;
            }
        }


        #endregion

        #region Member Variables
        /// <summary>
        /// Permanent map: string key of update id plus package version, Update value; holds every
        /// status except PICK_LIST and TO_INSTALL.
        /// </summary>
        IDictionary updateValues;      
        /// <summary>
        /// Also filled by Add for NEW and TO_INSTALL records; CleanDatabase empties it when bClear
        /// is true.
        /// </summary>
        IDictionary updateValuesTemp;//save the package which is in pick list but not notified.
        /// <summary>
        /// Binary store, read only when no JSON file exists and deleted on each successful save.
        /// </summary>
        const string dbFile = "updates.ser";
        /// <summary>
        /// JSON store holding a two-element array: permanent map first, temporary map second.
        /// </summary>
        const string jsonDbFile = "updates.json";
        /// <summary>
        /// Scratch file that SaveDatabase writes completely before renaming it to the JSON name, so
        /// the JSON file is replaced only by fully written content.
        /// </summary>
        const string dbFileTemp = "updates_temp.ser";

        /// <summary>
        /// Ends with a backslash so every path below is built by plain concatenation with the file
        /// names.
        /// </summary>
        string dbDirectory = EnvironmentManager.GetAppDataFolder() + "session" + @"\";
        #endregion

        #region Auxiliar Methods
        /// <summary>
        /// Recovers the data base.
        /// </summary>
        private void RecoverDataBase(string file)
        {

            // Deletes a store file that failed to load so the next start begins with an empty
            // store; failures are only logged.
            try
            {
                // When the loader passes the empty name, File.Delete throws and the catch below
                // only logs it.
                File.Delete(file);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Unable to delete the file, e:" + e.Message);
            }
        }
        /// <summary>
        /// Loads the serialized data base from file.
        /// </summary>
        private void LoadSerializedDataBase(FileStream file)
        {
            try
            {
                // The format is chosen by file name: the JSON name is parsed as JSON, any other
                // file as binary.
                if (Path.GetFileName(file.Name).Equals(jsonDbFile))
                {
					// Disposing the reader also closes the FileStream, so the later Close has
					// nothing left to release.
					using (StreamReader sr = new StreamReader(file))
					{
						// Expects an array of at least two objects in the order SaveDatabase
						// writes; a shorter array throws and is handled by the catch below.
						var deserialized = JsonConvert.DeserializeObject<Dictionary<string, Update>[]>(sr.ReadToEnd());
						// Copies the typed dictionary into a Hashtable so both formats end up in
						// the same map type.
						updateValues = new Hashtable(deserialized[0].ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
						updateValuesTemp = new Hashtable(deserialized[1].ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
					}
                }
                else
                {
                    BinaryFormatter binFormat = new BinaryFormatter();
                    // Type lookup during deserialization goes through DeserializationBinder.
                    binFormat.Binder = new DeserializationBinder();
                    // Binary layout is an object array whose first two elements are the permanent
                    // and temporary Hashtables.
                    object[] updateArrayValues = (object[])binFormat.Deserialize(file);
                    updateValues = (Hashtable)updateArrayValues[0];
                    updateValuesTemp = (Hashtable)updateArrayValues[1];
                }
                
                file.Close();

                // Rebuilds package data from XML for the permanent map only, dropping records
                // whose XML is missing or fails signature checks.
                LoadUpdateData();
            }
            catch (Exception e)
            {
                // Any parse, cast or load failure ends here; maps keep whatever was assigned
                // before the failure, and the caller still runs CheckDatabase and
                // ChangeDeferredStatus, which may save that state.
                LogUtil.Logger.Error("An error ocurred while loading the data base, e:" + e.Message);

                string currentFile = @"";

                if (file != null)
                {
                    // Name holds the full path of the opened file, so RecoverDataBase deletes the
                    // exact file that failed.
                    currentFile = file.Name;
                    file.Close();
                }

                RecoverDataBase(currentFile);
            }
        }

        /// <summary>
        /// Initializes the data base.
        /// </summary>
        private void InitializeDataBase()
        {
            LogUtil.Logger.Info("Initializing the DataBase from file: " + dbFile);
            FileStream fs = null;

            try
            {
                // Start with empty maps so a missing, empty or unreadable file leaves a usable
                // empty store.
                updateValues = new Hashtable();
                updateValuesTemp = new Hashtable();

                if (!Directory.Exists(dbDirectory))
                {
                    Directory.CreateDirectory(dbDirectory);
                }

				// Once a save has run, the binary file is deleted and the JSON file exists, so
				// later starts always take the JSON branch.
				if (File.Exists(dbDirectory + dbFile) && !File.Exists(dbDirectory + jsonDbFile))
				{
					fs = new FileStream(dbDirectory + dbFile, FileMode.Open);
				}
				else
				{
					// OpenOrCreate creates an empty JSON file when none exists, which then takes
					// the zero-length branch below.
					fs = new FileStream(dbDirectory + jsonDbFile, FileMode.OpenOrCreate);
				}
                
                // A zero-length file means nothing to load; status repair and deferral expiry are
                // skipped entirely.
                if (fs.Length > 0)
                {
                    LoadSerializedDataBase(fs);
                    // Repairs interrupted statuses right after loading, before deferral expiry
                    // runs against the loaded data.
                    CheckDatabase();
                }
                else
                {
                    fs.Close();
                    return;
                }
                // May call ChangeStatus for each expired deferral, and each such call saves the
                // store.
                ChangeDeferredStatus();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("The database could not be initialized. e:" + e.Message);
                // Closes the stream only when it was opened before the failure.
                if (fs != null)
                {
                    fs.Close();
                }
                throw e; // Follows the contract, and ensures that it won't cause further access to a bad state
            }
        }

        private void CheckDatabase()
        {
            try
            {
                //if the min install date of to_install updates is later than install date expired in updateconstants.xml 
                //or this install date is earlier than the installed updates, we should recover the status in database to the correct one before the interruption.
                //because if power off, service can't modify the status to correct one, update stays in to_install status forever.
                LogUtil.Logger.Info("start check database!");
                // TO_INSTALL records are searched in the temporary map, and the list holds clones.
                IList to_install = GetUpdateWithStatus(UpdateStatus.TO_INSTALL);
                if (to_install != null && to_install.Count > 0)
                {
                    LogUtil.Logger.Info("have to_install updates!");
                    // Converts the ArrayList of clones into a typed array so InstallDate can be
                    // read directly.
                    Update[] to_install_updates = ((ArrayList)to_install).ToArray(typeof(Update)) as Update[];
                    if (to_install_updates != null && to_install_updates.Length > 0)
                    {
                        // Finds the earliest install date; for dates 500, 300 and 800 the loop
                        // leaves 300.
                        long mininstalldate = to_install_updates[0].InstallDate;
                        foreach (Update up in to_install_updates)
                        {
                            if (mininstalldate > up.InstallDate)
                            {
                                mininstalldate = up.InstallDate;
                            }
                        }
                            
                        // Every permanent record installed at or after that earliest date is
                        // checked for an unfinished status.
                        RestoreDatabaseToCorrectStatus(mininstalldate);
                    }
                }

            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception in CheckDatabase: " + e.Message.ToString());
            }
        }

        private void RestoreDatabaseToCorrectStatus(long mininstalldate)
        {
            try
            {
                if (updateValues == null)
                {
                    return;
                }
                // Walks the permanent map only; changing Status on a stored value does not alter
                // the map, so the enumeration stays valid.
                foreach (DictionaryEntry update in updateValues)
                {
                    // With a minimum of 300, a record dated 450 is checked and one dated 200 keeps
                    // its status.
                    if (((Update)update.Value).InstallDate >= mininstalldate)
                    {
                        switch (((Update)update.Value).Status)
                        {
                            // An interrupted INSTALLING record is marked successful, while
                            // INSTALLING_REBOOT, DOWNLOADING and DECLINING map to failed, failed
                            // and canceled.
                            case UpdateStatus.INSTALLING:
                                ((Update)update.Value).Status = UpdateStatus.INSTALL_SUCCESSFUL;
                                break;
                            case UpdateStatus.INSTALLING_REBOOT:
                                ((Update)update.Value).Status = UpdateStatus.INSTALL_FAILED;
                                break;
                            case UpdateStatus.DOWNLOADING:
                                ((Update)update.Value).Status = UpdateStatus.DOWNLOAD_FAILED;
                                break;
                            case UpdateStatus.DECLINING:
                                ((Update)update.Value).Status = UpdateStatus.CANCELED;
                                break;
                            // All other statuses are already final and stay unchanged.
                            default:
                                break;
                        }
                    }
                }
                // Persists the corrected statuses; errors are logged by the catch and do not reach
                // CheckDatabase.
                SaveDatabase();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception in RestoreDatabaseToCorrectStatus: " + e.Message.ToString());
            }
        }

        /// <summary>
        /// Saves the database.
        /// </summary>
        private void SaveDatabase()
        {
            FileStream fs = null;

            try
            {
                // Copies both Hashtables into typed dictionaries so JsonConvert writes
                // string-keyed JSON objects; a non-string key or non-Update value makes a cast
                // throw, and nothing is written.
                Dictionary<string, Update> permanentUpdates = new Dictionary<string, Update>();
                Dictionary<string, Update> tempUpdates = new Dictionary<string, Update>();

                foreach (DictionaryEntry pair in (Hashtable)updateValues)
                {
                    permanentUpdates.Add((string)pair.Key, (Update)pair.Value);
                }

                foreach (DictionaryEntry pair in (Hashtable)updateValuesTemp)
                {
                    tempUpdates.Add((string)pair.Key, (Update)pair.Value);
                }

                // Element order must match LoadSerializedDataBase: permanent map at index 0,
                // temporary at index 1.
                Dictionary<string, Update>[] serialized = { permanentUpdates, tempUpdates };

                // FileMode.Create truncates any scratch file left from an earlier failed save.
                using (fs = new FileStream(dbDirectory + dbFileTemp, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
					using (StreamWriter sw = new StreamWriter(fs))
					{
						string json = JsonConvert.SerializeObject(serialized);
						sw.Write(json);
					}
				}

				// File.Delete does nothing for a missing file; removing the JSON file first lets
				// File.Move succeed, because Move throws when the destination already exists.
				File.Delete(dbDirectory + dbFile);
				File.Delete(dbDirectory + jsonDbFile);
				// The scratch file becomes the only store, so the next start reads JSON.
				File.Move(dbDirectory + dbFileTemp, dbDirectory + jsonDbFile);

            }
            catch (Exception e)
            {
                // A failed save only logs, so the in-memory maps can differ from disk until the
                // next successful save.
                LogUtil.Logger.Error("Error saving the database, e:" + e.Message);
            }
            finally
            {
                // The using block has already disposed the stream, so this Close has nothing left
                // to release.
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Shuts down the data base.
        /// </summary>
        public void ShutDownDataBase()
        {
            // Order matters: the temporary map is cleared and packages are dropped before the
            // save, so neither goes into the file.
            LogUtil.Logger.Info("Shutting down the DataBase, saving any data into file: " + dbFile);

            try
            {
                // Release all resources and save the data base      
                CleanDatabase();

                // Sets Package to null on every permanent record; LoadUpdateData rebuilds it from
                // XML on the next load.
                DeleteUpdateXmlInformation();                

                SaveDatabase();
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Error shutting down the database, e:"+e.Message);
            }
            finally
            {
                // Runs even if saving failed, so the next Instance read creates a new object and
                // reloads from disk.
                instance = null;
            }
        }

        /// <summary>
        /// Adds a new update into the data base
        /// </summary>
        public void Add(Update updateInfo)
        {
            // The record must also carry a Package, since the key reads its Version.
            if (updateInfo == null)
            {
                throw new ArgumentNullException("The update information cannot be null");
            }
            
            // Only NEW and TO_INSTALL records may be added, and both go to the temporary map.
            switch (updateInfo.Status)
            {
                case UpdateStatus.NEW:
                case UpdateStatus.TO_INSTALL:
                    {
                        // Key example: id A12 with version 1.0 gives A121.0; a record already
                        // stored under the key is kept and the new one ignored, but the store is
                        // still saved.
                        if (!updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
                        {
                            updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
                        }
                        break;
                    }
                default:
                    {
                        // Any other status throws before anything is stored or saved.
                        throw new UpdateStatusNotSupportedException("The status '" + updateInfo.Status.ToString() + "' is not supported");
                    }
            }

            SaveDatabase();
        }

        /// <summary>
        /// Deletes the specified update from the data base
        /// </summary>
        public void Delete(Update updateInfo)
        {
            // A null record is ignored without saving.
            if (updateInfo == null)
            {
                return;
            }

            // The map is chosen by the status of the passed object, not the stored one; removing a
            // missing key from a Hashtable does nothing.
            if (updateInfo.Status == UpdateStatus.TO_INSTALL || updateInfo.Status == UpdateStatus.PICK_LIST)
            {
                updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
            }
            else if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
            {
                updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
            }

            // Saves even when no entry was removed.
            SaveDatabase();
        }

        /// <summary>
        /// clean the temp database 
        /// </summary>
        public void CleanDatabase()
        {
            // The static switch lets temporary records survive shutdown; when false,
            // ShutDownDataBase saves them too.
            if (bClear)
            {
                updateValuesTemp.Clear();
            }
        }
       
        /// <summary>
        /// Change the status of the specified update
        /// </summary>
        public void ChangeStatus(Update updateInfo, UpdateStatus status)
        {
            if (updateInfo == null)
            {
                throw new ArgumentNullException("The update information cannot be null");
            }
            
            // The temporary map is checked first; a key present in neither map changes nothing and
            // nothing is saved.
            LogUtil.Logger.Info("change update " + updateInfo.Id + " status to " + status.ToString());
            if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
            {
                UpdateStatus oldStatus = ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status;
                // A target status outside PICK_LIST and TO_INSTALL moves the record to the
                // permanent map.
                if (status != UpdateStatus.PICK_LIST && status != UpdateStatus.TO_INSTALL)      
                {
                    ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
                    // The caller's object gets the new status and becomes the permanent value,
                    // replacing the stored temporary object.
                    updateInfo.Status = status;
                    // Removes any older permanent entry first, since Hashtable.Add throws on a
                    // duplicate key.
                    if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
                    {
                        updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
                    }
                    updateValues.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
                    updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);    
                }
                else if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
                {
                    
                    //function to manage the change to delete or setStatus according to updateInfo status 
                    ManageDeclined(updateInfo); 
                }
                else
                {
                    ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).Status = status;
                    // Target is PICK_LIST or TO_INSTALL and no permanent copy exists, so the
                    // record stays in the temporary map with its new status.
                    updateInfo.Status = status;
                    
                }
                 
                // Saves after every change made in the temporary branch.
                SaveDatabase();
             }
             else if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
             {
                
                    // Moving a permanent record to PICK_LIST or TO_INSTALL transfers the caller's
                    // object into the temporary map.
                    if (status == UpdateStatus.PICK_LIST || status == UpdateStatus.TO_INSTALL)
                    {
                        ((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status = status;
                        updateInfo.Status = status;
                        if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
                        {
                            updateValuesTemp.Remove(updateInfo.Id + updateInfo.Package.Version);
                        }
                        // The older temporary entry was removed just above, so this Add cannot hit
                        // a duplicate key.
                        updateValuesTemp.Add(updateInfo.Id + updateInfo.Package.Version, updateInfo);
                        updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
                    }
                    else
                    {
                        // DEFERRED stamps the current time in ticks, which ChangeDeferredStatus
                        // later compares with the validity span.
                        if (status == UpdateStatus.DEFERRED)
                        {
                            ((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).DeferredDate = DateTime.Now.Ticks;    
                        }
                        ((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status = status;
                        // Keeps the caller's copy in step with the stored record.
                        updateInfo.Status = status;
                    }
                
                // Saves after every change made in the permanent branch.
                SaveDatabase();
              }             
            
            }

        /// <summary>
        /// function to manage the change to delete or setStatus according to updateInfo status 
        /// </summary>
        private void ManageDeclined(Update updateInfo)
        {
            // Drops the permanent copy only when it is DECLINED; the temporary entry and its
            // status stay as they were.
            try
            {
                // Any exception here, such as a missing entry leaving a null value, is swallowed.
                if (((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).Status == UpdateStatus.DECLINED) {
                    updateValues.Remove(updateInfo.Id + updateInfo.Package.Version);
                }
            }
            catch (Exception e) { };
        }
        /// <summary>
        /// change all the status of deferred updates to expired if it has expired.
        /// </summary>
        public void ChangeDeferredStatus()
        {
            // Reads clones from the permanent map, so status changes below do not disturb this
            // loop.
            IList upds = GetUpdateWithStatus(UpdateStatus.DEFERRED);
            foreach (Update upd in upds)
            {
                DateTime deferredDate = new DateTime(upd.DeferredDate);
                // Valid_TimeSpan is parsed as days; deferred on day 1 with span 7 expires once now
                // is past day 8, and a parse failure throws out of this method.
                if (DateTime.Compare(deferredDate.AddDays(double.Parse(EnvironmentManager.Instance.Valid_TimeSpan)), DateTime.Now) < 0)
                {
                    // The clone's key finds the permanent record, which becomes EXPIRED; each call
                    // saves the store.
                    ChangeStatus(upd, UpdateStatus.EXPIRED);
                }
            }
        }

        /// <summary>
        /// Removes those updates with Expired and Not Supported status
        /// </summary>
        public void DeleteExpiredAndNotSupportedUpdates()
        {
            try
            {
                // Both statuses are searched in the permanent map and returned as clones.
                IList updsExpired = GetUpdateWithStatus(UpdateStatus.EXPIRED);
                IList updsNotSupported = GetUpdateWithStatus(UpdateStatus.NOT_SUPPORTED);

                ArrayList allupds = new ArrayList(updsExpired);
                allupds.AddRange(updsNotSupported);

                foreach (Update upd in allupds)
                {
                    // The clone's status routes Delete to the permanent map, and each Delete saves
                    // separately.
                    Delete(upd);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Cannot delete expired and not supported updates, e:" + e.Message);
            }
        }

        /// <summary>
        /// Change install date of specified update
        /// </summary>
        public void ChangeInstallDate(Update updateInfo, bool changeTemp = false)
        {
            // The flag selects the map; a key missing from that map changes nothing and does not
            // save.
            if (!changeTemp)
            {
                if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
                {
                    LogUtil.Logger.Info(" Change install date to: " + updateInfo.InstallDate.ToString());
                    ((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).InstallDate = updateInfo.InstallDate;
                    SaveDatabase();
                }
            }
            else
            {
                if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
                {
                    LogUtil.Logger.Info(" Change install date to: " + updateInfo.InstallDate.ToString());
                    ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).InstallDate = updateInfo.InstallDate;
                    SaveDatabase();
                }
            }
        }

        /// <summary>
        /// Change HardwareId of specified update
        /// </summary>
        public void ChangeHardwareId(Update updateInfo, bool changeTemp = false)
        {
            // Same map selection as ChangeInstallDate; only HardwareId is copied onto the stored
            // record.
            if (!changeTemp)
            {
                if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
                {
                    LogUtil.Logger.Info(" Change HardwareId to: " + updateInfo.HardwareId);
                    ((Update)updateValues[updateInfo.Id + updateInfo.Package.Version]).HardwareId = updateInfo.HardwareId;
                    SaveDatabase();
                }
            }
            else
            {
                if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
                {
                    LogUtil.Logger.Info(" Change HardwareId to: " + updateInfo.HardwareId);
                    ((Update)updateValuesTemp[updateInfo.Id + updateInfo.Package.Version]).HardwareId = updateInfo.HardwareId;
                    SaveDatabase();
                }
            }
        }

        /// <summary>
        /// Retrieves the specified update from the data base
        /// </summary>
        public Update GetUpdate(Update updateInfo)
        {
            if (updateInfo == null)
            {
                throw new ArgumentNullException("The update information cannot be null");
            }

            Update item = null;

            // When a key is in both maps, the temporary entry wins.
            if (updateValuesTemp.Contains(updateInfo.Id + updateInfo.Package.Version))
            {
                item = updateValuesTemp[updateInfo.Id + updateInfo.Package.Version] as Update;
            }
            else if (updateValues.Contains(updateInfo.Id + updateInfo.Package.Version))
            {
                item = updateValues[updateInfo.Id + updateInfo.Package.Version] as Update;
            }

            // Also null when the stored value is not an Update, since the as casts yield null.
            if (item == null)
            {
                throw new UpdateNotFoundException("The update " + updateInfo + "' was not found in the database");
            }

            // Returns a clone, so changes to it reach the store only through methods such as
            // ChangeStatus.
            return item.CloneUpdate();
        }

        /// <summary>
        /// Retrieves the collection of updates that have the specified status
        /// </summary>
        public IList GetUpdateWithStatus(UpdateStatus status)
        {
            IList updatesFound = new ArrayList();
            IDictionary update = new Hashtable();

            // PICK_LIST and TO_INSTALL search the temporary map; any other status, NEW included,
            // searches only the permanent map.
            if (status == UpdateStatus.PICK_LIST || status == UpdateStatus.TO_INSTALL)
            {
                update = updateValuesTemp;
            }
            else
            {
                update = updateValues;
            }
            foreach (DictionaryEntry pair in update)
            {
                Update upd = (Update)pair.Value;
                if (upd.Status == status)
                {
                    // Matches are cloned; an empty list is returned when nothing matches.
                    updatesFound.Add(upd.CloneUpdate());
                }
            }

            return updatesFound;
        }

        /// <summary>
        /// Load packager object for each update obtained
        /// </summary>
        public void LoadUpdateData()
        {
            // Null guard; the store's own constructor path always assigns a map before this point.
            if (updateValues == null)
            {
                LogUtil.Logger.Info("There is no data to load");
                return;
            }

            //List that keeps the updates that have no valid XML package information
            IList updatesInvalid = new ArrayList();
            IDictionary validUpdatesInfo = new Hashtable();
            foreach (DictionaryEntry pair in updateValues)
            {
                Update update = (Update)pair.Value;
                
                if (update != null)
                {
                    try
                    {
                        // Path is LocalPath and FileName joined without a separator.
                        string xmlFile = update.LocalPath + update.FileName;
                        // A name shorter than two characters after trimming, or a file absent on
                        // disk, marks the record invalid.
                        if(xmlFile == null || xmlFile.Trim().Length < 2 || !File.Exists(xmlFile))
                        {
                            // Records are collected and removed after the loop, because removing
                            // from a Hashtable during enumeration throws.
                            updatesInvalid.Add(pair);
                            continue;
                        }
                        
                        LogUtil.Logger.Error("Loading the Update: " + xmlFile);
                        using (PackageProcessor outL1Processor = new PackageProcessor())
                        {
                            outL1Processor.File = xmlFile;
                            string contents = File.ReadAllText(xmlFile, System.Text.Encoding.UTF8);

                            Evritra.CertificateValidation.XMLFileValidator validator = new Evritra.CertificateValidation.XMLFileValidator();
                            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                            // Keeps whitespace as written, since signature checks depend on the
                            // exact document text.
                            xmlDoc.PreserveWhitespace = true;
                            // With no resolver, external entities and DTDs referenced by the XML
                            // are not fetched.
                            xmlDoc.XmlResolver = null;
                            xmlDoc.LoadXml(contents);

                            var status = validator.GetTrustStatus(xmlDoc.OuterXml);
                            //If we have digital signature in update info xml, but signature is invalid, delete the update and do not process.
                            //In case the info xml is re-written with malware input
                            if (EnvironmentManager.Instance.PackageSignature && status != Evritra.CertificateValidation.TrustStatus.SUCCESS)
                            {
                                LogUtil.Logger.Info(string.Format("Fail to validate {0}. Cannot process package because the xml file digital signature is invalid", xmlFile));
                                // Removes the record's whole local folder recursively before
                                // dropping the record.
                                Directory.Delete(update.LocalPath, true);
                                updatesInvalid.Add(pair);
                                continue;
                            }
                            // The file is read a second time as a stream for the package processor
                            // after the text-based validation.
                            using (FileStream fs = new FileStream(xmlFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                outL1Processor.LoadFromFile(fs);
                            }

                            // Update the package
                            update.Package = outL1Processor.Package;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure affects only this record: it is logged and the record stays
                        // with its previous Package.
                        LogUtil.Logger.Error("Unable to load the update" + update.LocalPath + update.FileName + "e:" + e.Message);
                    }
                }
            }

            // Removes the collected invalid records without saving; the next save persists the
            // removal.
            foreach (DictionaryEntry pair in updatesInvalid)
            {
                updateValues.Remove(pair.Key);
            }
        }
        
        private void DeleteUpdateXmlInformation()
        {
            IList updatesInvalid = new ArrayList();
            IDictionary validUpdatesInfo = new Hashtable();
            // Only the permanent map is touched; temporary records keep their packages.
            foreach (DictionaryEntry pair in updateValues)
            {
                Update update = (Update)pair.Value;

                if (update != null)
                {
                    LogUtil.Logger.Error("Processing the Update: " + update.Id);
                    // Update the package
                    update.Package = null;
                }
            }            
        }

        /// <summary>
        /// Reload the difference between updvals and the database.
        /// </summary>
        public void ReloadUpdates(Update[] updArr)
        {
            // Adds records whose key is missing from the permanent map, keeps existing ones, and
            // does not save.
            foreach (Update upd in updArr)
            {
                if (!updateValues.Contains(upd.Id + upd.Package.Version))
                {
                    updateValues.Add(upd.Id + upd.Package.Version, upd);
                }
            }
        }

        /// <summary>
        ///Removes those updates with install pause and install cancel status in two replace procedure,reached max times.
        /// </summary>
        public void DeletePauseUpdates()
        {
            try
            {
                // Both paused statuses are searched in the permanent map and returned as clones.
                IList update_install_pause_cancel = GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL);
                IList update_install_pause_cancel_deferred = GetUpdateWithStatus(UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);

                ArrayList allupds = new ArrayList(update_install_pause_cancel);
                allupds.AddRange(update_install_pause_cancel_deferred);

                foreach (Update upd in allupds)
                {
                    // Moving them to PICK_LIST puts them in the temporary map, where CleanDatabase
                    // can drop them at shutdown.
                    ChangeStatus(upd, UpdateStatus.PICK_LIST);
                }
            }
            catch (Exception e)
            {
                // A failure partway leaves earlier records already moved and saved.
                LogUtil.Logger.Error("Cannot delete paused updates, e:" + e.Message);
            }
        }
        #endregion
    }
}
