/*
 * Keeps the WMI copies of dock data in line with the shared DockDevice instance. UpdateDockWMIInfo
 * first makes sure the DockDevice, DockInfo and DockManager classes exist. It then writes the
 * present dock into the DockDevice and DockInfo classes or, with no dock, deletes the stored
 * DockDevice rows and clears the in-memory dock state. The device step runs before the info step
 * because it reports whether the stored device row already matched this dock, which decides
 * whether DockInfo's Date is refreshed. The by-id methods read one record by key, change selected
 * fields and save it back over the old one.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using Rendavan.Util;

namespace Rendavan.WMI.Dock
{
    public class DockWMIManager
    {
        private static DockWMIManager instance;

        public static DockWMIManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DockWMIManager();
                }
                return instance;
            }
        }
        /// <summary>
        /// CreateClass does nothing for a class that already exists, so this runs on every update
        /// without rebuilding anything.
        /// </summary>
        public void CreateDockAllClass()
        {
            CrudWMIRepository<DockDevice> dockRepository = new CrudWMIRepository<DockDevice>();
            dockRepository.CreateClass();
            CrudWMIRepository<DockInfo> dockInfoRepository = new CrudWMIRepository<DockInfo>();
            dockInfoRepository.CreateClass();
            CrudWMIRepository<DockManager> dockManagerRepository = new CrudWMIRepository<DockManager>();
            dockManagerRepository.CreateClass();
        }
        public void UpdateDockWMIInfo(ref string dockId)
        {
            try
            {
                CreateDockAllClass();
                DockDevice dockDevice = DockDevice.GetInstance();
                if (dockDevice != null && !string.IsNullOrEmpty(dockDevice.DockId))
                {
                    // dockId is written only when a dock with a non-empty id is present; otherwise
                    // the caller's value is left as it was.
                    dockId = dockDevice.DockId;
                    bool isExistDockDeviceWMIInfo = false;
                    // The flag starts false and is set true only when the stored device row has
                    // the same DockId.
                    UpdateDockDeviceWMIInfo(dockDevice, ref isExistDockDeviceWMIInfo);
                    UpdateDockInfoWMIInfo(dockDevice, isExistDockDeviceWMIInfo);
                }
                else
                {
                    // Only DockDevice rows are deleted; DockInfo records of earlier docks stay in
                    // WMI.
                    DeleteAllDockDeviceWMIInfo();
                    DockDevice.Clear();
                    USBDevInfo.Instance.Clear();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Update Dock WMI Info exception: " + e.Message);
            }
        }

        private void UpdateDockDeviceWMIInfo(DockDevice dockDevice, ref bool isExistDockDeviceWMIInfo)
        {
            try
            {
                CrudWMIRepository<DockDevice> repository = new CrudWMIRepository<DockDevice>();
                var list = repository.FindAll();
                if (dockDevice != null)
                {
                    // Only the first stored row is compared. FindAll gives an empty list on error,
                    // which takes the replace path below.
                    if (list != null && list.Count > 0 && list[0].DockId == dockDevice.DockId)
                    {
                        isExistDockDeviceWMIInfo = true;
                        // The stored firmware version only moves up. Version compares part by part
                        // as numbers, so stored 1.2.3 with incoming 1.10.0 is replaced, while
                        // incoming 1.2.0 is ignored. An empty incoming version keeps the stored
                        // one, and an empty stored one takes whatever comes in. Text that Version
                        // cannot parse throws; the outer catch logs it and nothing is saved.
                        if (!string.IsNullOrEmpty(list[0].FWVersion) && !string.IsNullOrEmpty(dockDevice.FWVersion))
                        {
                            Version curDockVersion = new Version(list[0].FWVersion);
                            if (new Version(dockDevice.FWVersion) > curDockVersion)
                            {
                                list[0].FWVersion = dockDevice.FWVersion;
                            }
                        }
                        else if (string.IsNullOrEmpty(list[0].FWVersion))
                        {
                            list[0].FWVersion = dockDevice.FWVersion;
                        }
                        list[0].MACAddress = dockDevice.MACAddress;
                        list[0].MachineType = dockDevice.MachineType;
                        list[0].SerialNumber = dockDevice.SerialNumber;
                        // A non-empty AvailableFWVersion from the device replaces the stored
                        // value; otherwise the stored value is kept.
                        list[0].AvailableFWVersion = string.IsNullOrEmpty(dockDevice.AvailableFWVersion) ? list[0].AvailableFWVersion : dockDevice.AvailableFWVersion;
                        bool result = repository.Save(list);
                        LogUtil.Logger.Info($"Add DockDevice WMI Info result: {result}, DockId {dockDevice.DockId}");

                    }
                    else
                    {
                        // A different or missing stored dock is replaced. Every row is deleted
                        // before the current device is saved, so the class holds one dock at a
                        // time.
                        repository.DeleteAll();
                        bool result = repository.Save(dockDevice);
                        LogUtil.Logger.Info($"Add DockDevice WMI Info result: {result}, DockId {dockDevice.DockId}");

                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Update DockDevice WMI Info exception: " + e.Message);
            }
        }
        private void UpdateDockInfoWMIInfo(DockDevice dockDevice, bool isExistDockDeviceWMIInfo)
        {
            try
            {
                if (dockDevice != null)
                {
                    DockInfo dockInfo = DockInfo.GetDockInfo(dockDevice);
                    if (dockInfo != null)
                    {
                        CrudWMIRepository<DockInfo> repository = new CrudWMIRepository<DockInfo>();
                        // FindById returns a blank DockInfo on a miss, so an empty DockId marks a
                        // dock with no record yet.
                        var dockInfoInDb = repository.FindById(dockInfo.DockId);
                        if (!string.IsNullOrEmpty(dockInfoInDb?.DockId))
                        {
                            if (!string.IsNullOrEmpty(dockInfoInDb.FWVersion) && !string.IsNullOrEmpty(dockInfo.FWVersion))
                            {
                                Version curDockVersion = new Version(dockInfoInDb.FWVersion);
                                if (new Version(dockInfo.FWVersion) > curDockVersion)
                                {
                                    dockInfoInDb.FWVersion = dockInfo.FWVersion;
                                }
                            }
                            else if (string.IsNullOrEmpty(dockInfoInDb.FWVersion))
                            {
                                dockInfoInDb.FWVersion = dockInfo.FWVersion;
                            }

                            // Date is refreshed only when the device row was newly written,
                            // meaning the dock changed or was first seen. MACAddress, MachineType
                            // and SerialNumber of an existing record are not updated here.
                            if (!isExistDockDeviceWMIInfo)
                            {
                                dockInfoInDb.Date = dockInfo.Date;
                            }
                            repository.Save(dockInfoInDb);
                            LogUtil.Logger.Info($"Update DockInfo WMI Info: DockId: {dockDevice.DockId}");
                        }
                        else
                        {
                            // A first record for this dock carries the fresh Date; its null
                            // follow-up fields are written as empty text.
                            repository.Save(dockInfo);
                            LogUtil.Logger.Info($"Add DockInfo WMI Info: DockId: {dockDevice.DockId}");
                        }
                    }

                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Add DockInfo WMI Info exception: " + e.Message);
            }
        }
        private void DeleteAllDockDeviceWMIInfo()
        {
            try
            {
                CrudWMIRepository<DockDevice> repository = new CrudWMIRepository<DockDevice>();
                // The DockDevice class itself and all DockInfo rows stay in place.
                repository.DeleteAll();
                LogUtil.Logger.Info("Delete all DockDevice WMI Info");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Delete all DockDevice WMI Info exception: " + e.Message);
            }
        }

        public void UpdateDockInfoWMIInfoByDockId(string DockId, string lastUpdateOn = null, bool? latestFirmwareFlag = null, string availableFWVersion = null)
        {
            try
            {
                CrudWMIRepository<DockInfo> repository = new CrudWMIRepository<DockInfo>();
                var dockInfoInDb = repository.FindById(DockId);
                // Null arguments leave the stored values as they are, and only a record that
                // already exists is changed.
                if (!string.IsNullOrEmpty(dockInfoInDb?.DockId))
                {
                    dockInfoInDb.LastUpdateOn = lastUpdateOn ?? dockInfoInDb.LastUpdateOn;
                    dockInfoInDb.AvailableFWVersion = availableFWVersion ?? dockInfoInDb.AvailableFWVersion;
                    // Together these two lines copy the flag only when it has a value: true sets
                    // true, false sets false, and null leaves the stored flag, so a stored false
                    // with null passed stays false.
                    dockInfoInDb.LatestFirmwareFlag = latestFirmwareFlag == true ? true : dockInfoInDb.LatestFirmwareFlag;
                    dockInfoInDb.LatestFirmwareFlag = latestFirmwareFlag == false ? false : dockInfoInDb.LatestFirmwareFlag;
                    repository.Save(dockInfoInDb);
                   
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Update DockInfo WMI Info by Dock Id {DockId} exception {e.Message}:");
            }
        }

        public void UpdateDockDeviceWMIInfoByDockId(string DockId, string availableFWVersion)
        {
            try
            {
                CrudWMIRepository<DockDevice> repository = new CrudWMIRepository<DockDevice>();
                DockDevice dockDevice = repository.FindById(DockId);
                if(!string.IsNullOrEmpty(dockDevice?.DockId))
                {
                    // The value is written even when null, which the converter stores as empty
                    // text.
                    dockDevice.AvailableFWVersion = availableFWVersion;
                    repository.Save(dockDevice);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Update DockDevice WMI Info by Dock Id {DockId} exception {e.Message}:");
            }
        }

        public void ResetDockInfoWMIInfoByDockId(string DockId)
        {
            try
            {
                CrudWMIRepository<DockInfo> repository = new CrudWMIRepository<DockInfo>();
                DockInfo dockInfo = repository.FindById(DockId);
                if (!string.IsNullOrEmpty(dockInfo?.DockId))
                {
                    // Null fields are saved as empty text; LatestFirmwareFlag then reads back as
                    // null and AvailableFWVersion as an empty string.
                    dockInfo.AvailableFWVersion = null;
                    dockInfo.LatestFirmwareFlag = null;
                    repository.Save(dockInfo);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Reset DockInfo WMI Info by Dock Id {DockId} exception {e.Message}:");
            }
        }

        public void ResetDockDeviceWMIInfoByDockId(string DockId)
        {
            try
            {
                CrudWMIRepository<DockDevice> repository = new CrudWMIRepository<DockDevice>();
                DockDevice dockDevice = repository.FindById(DockId);
                if (!string.IsNullOrEmpty(dockDevice?.DockId))
                {
                    // Only the device record's AvailableFWVersion is cleared;
                    // ResetDockInfoWMIInfoByDockId resets the DockInfo record separately.
                    dockDevice.AvailableFWVersion = null;
                    repository.Save(dockDevice);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"Reset DockDevice WMI Info by Dock Id {DockId} exception {e.Message}:");
            }
        }
    }
}
