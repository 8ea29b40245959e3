/*
 * Answers whether the machine is in its out-of-box quiet period, in two independent ways. One
 * reads counters from the 32-bit view of the local machine registry; the other asks a service over
 * RPC. Both return null when no answer can be obtained, so callers can tell unknown apart from
 * false.
 */
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using TalviRio.Model;
using TalviRio.AutoLaunch.Service;
using Microsoft.Win32;
using System;

namespace TalviRio.AutoLaunch.Service
{
    public class OobeAgent : IOobeAgent
    {
        public bool? ReadIsQuietTimeRegistry()
        {
            bool? isQuietTime = null;
            RegistryKey rootKey = null;
            RegistryKey oobeKey = null;
            try
            {
                rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                oobeKey = rootKey.OpenSubKey(@"SOFTWARE\Evritra\OOBE", false);
                // This counts values of any name under the key. A missing or non-numeric value
                // among the three read below throws, and the catch leaves the result null.
                if (oobeKey != null && oobeKey.GetValueNames().Length >= 3)
                {
                    int count = short.Parse(oobeKey.GetValue("OobeTimeCount").ToString());
                    int interval = short.Parse(oobeKey.GetValue("OobeTimeCountInterval").ToString());
                    int quietPeriod = short.Parse(oobeKey.GetValue("QuietPeriodMinutes").ToString());
                    // The period counts as quiet while count times interval does not exceed it.
                    // For example, count 4, interval 15 and period 60 give 60 <= 60, so true;
                    // count 5 gives 75, so false.
                    isQuietTime = count * interval <= quietPeriod;
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Debug, $"OobeAgent.ReadIsQuietTimeRegistry values: count:{count}, interval:{interval}, quietPeriod:{quietPeriod}.");
                }
                else
                {
                    LogUtil.Logger.Log(LogUtil.Logger.Level.Debug, "OobeAgent.ReadIsQuietTimeRegistry oobeKey not valid.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "OobeAgent.ReadIsQuietTimeFromRegistry error: " + ex.Message);
            }
            finally
            {
                // Keys are disposed in reverse order of opening, including when parsing throws.
                oobeKey?.Dispose();
                rootKey?.Dispose();
            }

            return isQuietTime;
        }

        /// <summary>
        /// Calls the OOBE contract's Calc-QuietPeriod command and returns IsQuietPeriod from the
        /// payload; any RPC or parsing exception is logged and yields null.
        /// </summary>
        public bool? RequestIsQuietTime()
        {
            bool? isQuietTime = null;

            try
            {
                RpcClient rpcClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                Request request = new Request
                {
                    Contract = "VantageService.OOBE",
                    Command = "Calc-QuietPeriod",
                    Payload = null
                };

                string responseJson = rpcClient.MakeRequest(request.ToJson(), null, null);

                LogUtil.Logger.Log(LogUtil.Logger.Level.Debug, "OobeAgent.RequestIsQuietTime response: " + responseJson);

                QuietPeriodResponse result = Serialization<QuietPeriodResponse>.FromJson(Response.FromJson(responseJson).Payload);
                isQuietTime = result.IsQuietPeriod;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "OobeAgent.RequestIsQuietTime error: " + ex.Message);
            }

            return isQuietTime;
        }
    }
}
