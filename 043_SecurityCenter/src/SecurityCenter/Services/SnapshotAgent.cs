/*
 * Collects three sign-in facts into a SecuritySnapshot: whether the current user has a logon
 * password, and the status from FingerPrintReader and from FacialIdAgent. They run in that order
 * inside one try, so an exception is logged and leaves that field and every later one at their
 * initial values.
 */
using System;
using SecurityCenter.Services.WinBio;
using SecurityCenter.WinBio;
using SecurityCenterContract.DataTypes.GetSecurityInformation;
using Evritra.VantageService.Utilities.LogUtil;

namespace SecurityCenter.Services
{
    class SnapshotAgent
    {
        public SecuritySnapshot GetSnapshot()
        {
            SecuritySnapshot snapshot = new SecuritySnapshot();
            try
            {
                snapshot.SystemPasswordSetted = LogonPasswordDetector.IsCurrentUserLogonPasswordSet();
                FingerPrintReader fprReader = new FingerPrintReader();
                snapshot.FingerPrintEnabled = fprReader.GetStatus();
                FacialIdAgent facialAgent = new FacialIdAgent();
                snapshot.FacialIdEnabled = facialAgent.GetStatus();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "GetSnapshot failed, error message: " + e.Message);
            }
            return snapshot;
        }
    }
}
