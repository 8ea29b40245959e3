/*
 * Serializes all gatherer runs behind one lock and caches their parsed reports in static fields,
 * so callers across the process share results instead of rerunning the gatherer. Each public
 * property or method passes a type key to GetEgatherParser. That method either returns a cached
 * parser or runs the matching EgatherExecutor method and stores the result. Complete and
 * after-install runs share the eParser slot and the bFullExecuted flag, so whichever runs first
 * satisfies requests for both. InvalidateEgather clears the cached reports so the next request
 * reruns the gatherer.
 */
using System;
using Evritra.VantageService.Utilities;

namespace Rendavan.Egather
{
    public class EgatherManager
    {
        private static EgatherExecutor eExecutor = null;

        /// <summary>
        /// Shared by complete and after-install results; nothing records which of the two runs
        /// filled it.
        /// </summary>
        private static EgatherParser eParser = null;

        private static EgatherParser eParserMinimal = null;

        private static EgatherParser eParserAllHardwareId = null;

        /// <summary>
        /// Holds only the latest single-id result; it is overwritten on every request and never
        /// returned from cache.
        /// </summary>
        private static EgatherParser eParserOneHardwareId = null;
        //lockobject for lock the EgatherExecutor
        private static Object completeLock = new Object();

        private const string EGATHER_COMPLETE = "COMPLETE";

        private const string EGATHER_MINIMAL = "MINIMAL";

        private const string EGATHER_AFTER_INSTALL = "AFTERINSTALL";

        private const string EGATHER_ALL_HARDWAREID = "ALLHARDWAREID";

        private const string EGATHER_ONE_HARDWAREID = "ONEHARDWAREID";

        private const string EGATHER_FIRMWARE = "FIRMWARE";

        /// <summary>
        /// Set after the first complete or after-install run and never reset, so from then on the
        /// cache check for those keys depends only on eParser being non-null.
        /// </summary>
        private static bool bFullExecuted = false;

        /// <summary>
        /// Runs once before first use; the null assignments repeat the field defaults.
        /// </summary>
        static EgatherManager()
        {
            eExecutor = new EgatherExecutor();
            eParser = null;
            eParserMinimal = null;
        }

        public static EgatherParser Egather
        {
            get
            {
                return GetEgatherParser(EGATHER_COMPLETE);
            }
        }

        public static EgatherParser EgatherMinimal
        {
            get
            {
                return GetEgatherParser(EGATHER_MINIMAL);
            }
        }

        public static EgatherParser EgatherAfterInstall
        {
            get
            {
                return GetEgatherParser(EGATHER_AFTER_INSTALL);
            }
        }

        public static EgatherParser EgatherAllHardwareId
        {
            get
            {
                return GetEgatherParser(EGATHER_ALL_HARDWAREID);
            }
        }

        public static EgatherParser EgatherOneHardwareId(string hardwareId)
        {
            return GetEgatherParser(EGATHER_ONE_HARDWAREID, hardwareId);
        }

        public static EgatherParser EgatherFirmware
        {
            get
            {
                return GetEgatherParser(EGATHER_FIRMWARE);
            }
        }

        /// <summary>
        /// Holding completeLock across the whole run makes a concurrent caller wait and then
        /// receive the cached parser instead of starting a duplicate run. Example: two threads read
        /// Egather at once; the first runs the complete gather, and the second then finds eParser
        /// set and bFullExecuted true and returns the same parser.
        /// </summary>
        private static EgatherParser GetEgatherParser(string type, string hardwareId = null)
        {
            EgatherParser ret = null;
            //lock the process
            lock (completeLock)
            {
                // The static constructor already creates eExecutor and nothing clears it, so this
                // branch acts only as a guard.
                if (eExecutor == null)
                {
                    eExecutor = new EgatherExecutor();
                }
                try
                {
                    switch (type)
                    {
                        case EGATHER_MINIMAL:
                            if (eParserMinimal != null)
                                return eParserMinimal;
                            else
                            {
                                LogUtil.Logger.Info("Running egather minimal start.....");
                                ret = eParserMinimal = eExecutor.ExecuteEgatherMinimal();
                                LogUtil.Logger.Info("Running egather minimal end.....");
                            }
                            break;
                        case EGATHER_COMPLETE:
                            // A cached after-install result also satisfies this check, since both
                            // keys write eParser.
                            if (eParser != null && bFullExecuted)
                                return eParser;
                            else
                            {
                                LogUtil.Logger.Info("Running egather complete start.....");
                                ret = eParser = eExecutor.ExecuteEgatherComplete();
                                LogUtil.Logger.Info("Running egather complete end.....");
                                bFullExecuted = true;
                            }
                            break;
                        case EGATHER_AFTER_INSTALL:
                            if (eParser != null && bFullExecuted)
                                return eParser;
                            else
                            {
                                LogUtil.Logger.Info("Running egather after install start.....");
                                ret = eParser = eExecutor.ExecuteEgatherAfterInstall();
                                LogUtil.Logger.Info("Running egather after install end.....");
                                bFullExecuted = true;
                            }
                            break;
                        case EGATHER_ALL_HARDWAREID:
                            if (eParserAllHardwareId != null)
                                return eParserAllHardwareId;
                            else
                            {
                                LogUtil.Logger.Info("Running egather all hardwareid start.....");
                                ret = eParserAllHardwareId = eExecutor.ExecuteEgatherAllHardwareId();
                                LogUtil.Logger.Info("Running egather all hardwareid end.....");
                            }
                            break;
                        case EGATHER_ONE_HARDWAREID:
                            // Not served from cache, because the result depends on the hardwareId
                            // argument.
                            eParserOneHardwareId = null;
                            LogUtil.Logger.Info(string.Format("Running egather hardwareid {0} start.....", hardwareId));
                            ret = eParserOneHardwareId = eExecutor.ExecuteEgatherOneHardwareId(hardwareId);
                            LogUtil.Logger.Info(string.Format("Running egather hardwareid {0} end.....", hardwareId));
                            break;
                        // Firmware results are never stored, so each read of EgatherFirmware
                        // reruns the gatherer.
                        case EGATHER_FIRMWARE:
                            LogUtil.Logger.Info("Running egather firmware start.....");
                            ret = eExecutor.ExecuteEgatherFirmware();
                            LogUtil.Logger.Info("Running egather firmware end.....");
                            break;
                        // Unknown keys behave like COMPLETE; the public members only ever pass the
                        // private constants.
                        default:
                            if (eParser != null && bFullExecuted)
                                return eParser;
                            else
                            {
                                LogUtil.Logger.Info("Running egather complete start.....");
                                ret = eParser = eExecutor.ExecuteEgatherComplete();
                                LogUtil.Logger.Info("Running egather complete end.....");
                                bFullExecuted = true;
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // When a run throws, the cache field is not assigned, so it keeps its previous
                    // value and the next request tries the run again.
                    LogUtil.Logger.Error("Unable to execute egather");
                    throw e;
                }

                return ret;
            }
        }

        /// <summary>
        /// bFullExecuted stays true, but with eParser null the complete and after-install checks
        /// fail and rerun anyway; the single-id slot is left alone since it is never read as a
        /// cache.
        /// </summary>
        public static void InvalidateEgather()
        {
            lock (completeLock)
            {
                if (eParser != null)
                {
                    eParser = null;
                }
                if (eParserMinimal != null)
                {
                    eParserMinimal = null;
                }
                if (eParserAllHardwareId != null)
                {
                    eParserAllHardwareId = null;
                }
            }
        }
    }
}
