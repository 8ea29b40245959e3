/*
 * Fills the contract's IntelOnlineConnect record with an installed flag from
 * IntelOnlineConnectHelper. Any exception is logged, and the record is returned with IsInstalled
 * left at its initial value.
 */
using System;
using SecurityCenter.Services.IntelOnlineConnect;
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using Evritra.VantageService.Utilities.LogUtil;

namespace SecurityCenter.Services
{
    class IocAgent
    {
        public SecurityCenterContract.DataTypes.GetSecurityInformation.IntelOnlineConnect GetIocInformation()
        {
            SecurityCenterContract.DataTypes.GetSecurityInformation.IntelOnlineConnect dataToReturn = new SecurityCenterContract.DataTypes.GetSecurityInformation.IntelOnlineConnect();
            try
            {
                dataToReturn.IsInstalled = IntelOnlineConnectHelper.CheckIfIntelOnlineConnectInstalled();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "GetIocInformation failed, error message: " + e.Message);
            }
            return dataToReturn;
        }
    }
}
