/*
 * Keeps one in-memory UserData object for the plugin and stores it as XML in a file that stays
 * open for the agent's lifetime. The single instance, from Instance, loads the file once at
 * construction. Getters hand back parts of that object, and each Save method replaces one part and
 * rewrites the whole file through SaveUserDataToXmlFile. A missing, empty or unreadable file
 * leaves the defaults of a new UserData.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using RenveVel.Model;
using RenveVel.Model.MessageHistory;
using RenveVel.Model.NetworkHistory;
using System;
using System.IO;
using System.Xml;

namespace RenveVel.Services
{
    public class UserDataAgent : IUserDataAgent
    {
        private XmlDocument _userDataXmlDoc;
        /// <summary>
        /// Opened once with FileShare.ReadWrite and not closed in this class; every save rewrites
        /// this same stream.
        /// </summary>
        private FileStream _userDataXmlFs;

        private UserData _userData;

        private static UserDataAgent gUserDataAgent = null;
        private static object gLockObj = new object();

        private object _lockObj = new object();

        private UserDataAgent()
        {
            try
            {
                if (!Directory.Exists(PluginConstants.Get.DataFolder))
                {
                    Directory.CreateDirectory(PluginConstants.Get.DataFolder);
                }

                _userData = new UserData();

                _userDataXmlDoc = new XmlDocument()
                {
                    PreserveWhitespace = true,
                    XmlResolver = null                  // To avoid XmlExternalEntity attack (BDBA-928)
                };
                // OpenOrCreate makes an empty file on first run. Loading an empty stream throws
                // XmlException for the missing root element, and the catch then keeps the default
                // UserData set above.
                _userDataXmlFs = new FileStream(PluginConstants.Get.PluginUserDataPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                // XmlDocument doesn't provide properties to control DTD, so need to use XmlReader to avoid DtdProcessing
                XmlReaderSettings settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null              // To avoid XmlExternalEntity attack (BDBA-928)
                };
                // XmlReaderSettings.CloseInput defaults to false, so disposing the reader leaves
                // _userDataXmlFs open for later saves.
                using (XmlReader reader = XmlReader.Create(_userDataXmlFs, settings))
                {
                    _userDataXmlDoc.Load(reader);
                }

                if (!string.IsNullOrEmpty(_userDataXmlDoc.InnerXml))
                {
                    _userData = Serialization<UserData>.FromXml(_userDataXmlDoc.InnerXml);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("try to deserialize " + PluginConstants.Get.PluginUserDataPath + " failed, will use default value. Exception is:\n" + ex.Message + "\n inner xml is:\n" + _userDataXmlDoc.InnerXml);
            }
        }

        /// <summary>
        /// The first call runs the constructor, and with it the folder and file I/O, while holding
        /// gLockObj.
        /// </summary>
        public static UserDataAgent Instance
        {
            get
            {
                if (gUserDataAgent == null)
                {
                    lock (gLockObj)
                    {
                        if (gUserDataAgent == null)
                        {
                            gUserDataAgent = new UserDataAgent();
                        }
                    }
                }

                return gUserDataAgent;
            }
        }

        public SessionState GetLastSessionState()
        {
            // Getters return the object held in _userData itself; changes made to it reach the
            // file only with the next save of any kind.
            return _userData.State;
        }

        public void SaveSessionState(SessionState state)
        {
            _userData.State = state;
            SaveUserDataToXmlFile();
        }

        public MessageHistory GetMessageHistory()
        {
            return _userData.MessageHistory;
        }

        public void SaveMessageHistory(MessageHistory history)
        {
            _userData.MessageHistory = history;
            SaveUserDataToXmlFile();
        }

        public NetworkHistory GetNetworkHistory()
        {
            return _userData.NetworkHistory;
        }

        public void SaveNetworkHistory(NetworkHistory history)
        {
            _userData.NetworkHistory = history;
            SaveUserDataToXmlFile();
        }

        public PromoteToastState GetPromoteToastState()
        {
            return _userData.PromoteToast;
        }

        public void SavePromoteToastState(PromoteToastState promoteToast)
        {
            // Keeps the stored Interval and drops the caller's, so a stored value X with an
            // incoming Y is saved as X.
            var oldInterval = _userData.PromoteToast.Interval;
            _userData.PromoteToast = promoteToast;
            _userData.PromoteToast.Interval = oldInterval;
            SaveUserDataToXmlFile();
        }
        /// <summary>
        /// The dates are set, the data serialized and the file truncated, rewound and saved while
        /// holding _lockObj. The lock makes concurrent saves take turns, so the last write holds
        /// the newest data. DateCreated is set on the first save only.
        /// </summary>
        private void SaveUserDataToXmlFile()
        {
            lock (_lockObj)
            {
                if (!_userData.DateCreated.HasValue)
                {
                    _userData.DateCreated = DateTime.Now;
                }
                _userData.DateModified = DateTime.Now;
                // ToXml runs outside the try, so a serialization error reaches the caller. A write
                // error inside is only logged, and _userData keeps the new values in memory.
                string userData = _userData.ToXml();

                try
                {
                    // Round-trips through _userDataXmlDoc so XmlDocument.Save writes the file.
                    // SetLength(0) matters because a shorter document would otherwise leave old
                    // bytes after its end.
                    _userDataXmlDoc.LoadXml(userData);
                    _userDataXmlFs.SetLength(0);
                    _userDataXmlFs.Seek(0, SeekOrigin.Begin);
                    _userDataXmlDoc.Save(_userDataXmlFs);
                    _userDataXmlFs.Flush();
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Info($"UserDataAgent: Exception while save user date to xml file. ErrMsg: {ex.Message}");
                }
            }
        }
    }
}
