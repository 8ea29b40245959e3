/*
 * Decides whether one update applies to this machine by evaluating rules from its package
 * descriptor against gathered system data held in an EgatherParser. The factory methods create an
 * instance, attach the update's package and a parser, and put the process's current directory back
 * as it was. Each evaluation method builds a RuleEvaluator over that parser and evaluates one
 * package element: DetectInstall, Dependencies or SeverityOverride. It logs the result and reports
 * exceptions as applicability metrics. When the debug setting is "YES", it also replays the
 * matching node in the GurDebugger tree. EvaluateDependencies leaves co-requisite updates in a
 * field read through CoreqUpdates, while a static candidate list shared by all instances feeds
 * GetUpdateCoreqs.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Diagnostics;

using Rendavan.Util;
using Rendavan.Environment;
using Rendavan.Beans;

using Rendavan.Egather;

using Evritra.VantageService.Utilities.LogUtil;

namespace Rendavan.Gur
{
	public class GUR2
	{
		/// <summary>
		/// Source of gathered system data; every RuleEvaluator receives it, and service version
		/// detection reads its DriverInfo directly.
		/// </summary>
		private EgatherParser egatherParser = null;
		/// <summary>
		/// Passed only to the evaluator built in EvaluateDetectInstall; no factory sets it, so
		/// callers set it through IsAfterInstall.
		/// </summary>
		private bool isAfterInstall = false;
		private Telrevex.XmlPackageProcessor.PackageElement package = null;
		/// <summary>
		/// Created only by the constructor and only when the debug setting equals "YES"; otherwise
		/// it stays null.
		/// </summary>
		private GurDebugger gD = null;
		private EnvironmentManager em = null;

		/// <summary>
		/// Reset to null at the start of every EvaluateDependencies call and refilled only when a
		/// dependency rule is actually evaluated.
		/// </summary>
		private Update[] coreqUpdates = null;

		/// <summary>
		/// Static, so one list is shared by every instance; GetUpdateCoreqs returns null while it
		/// is unset.
		/// </summary>
		private static Update[] candidateUpdates;

		public GUR2()
		{
			// The debugger is built here from EGatherParser, which is still null because no parser
			// has been assigned yet; the evaluation methods set gD.Parser before each replay.
			em = EnvironmentManager.Instance;
			if (em.DebugEnable.Equals("YES"))
			{
				gD = new GurDebugger(EGatherParser);
			}
		}

		/// <summary>
		/// Assigns the full egather snapshot and, in debug mode, starts the debugger on the
		/// descriptor file formed from LocalPath and FileName. Any exception becomes a GurException
		/// built from the stack trace text only.
		/// </summary>
		public static GUR2 CreateGur(Update update)
		{
			// Saved so it can be restored on both the success and failure paths, so that no
			// directory change made during setup reaches the caller.
			string currentDir = System.Environment.CurrentDirectory;
			GUR2 gur = new GUR2();
			try
			{
				gur.package = update.Package;
				gur.EGatherParser = EgatherManager.Egather;

				if (gur.em.DebugEnable.Equals("YES") && gur.gD != null)
				{
					gur.gD.Start(System.IO.Path.Combine(update.LocalPath, update.FileName));
				}
			}
			catch (Exception e)
			{
				System.Environment.CurrentDirectory = currentDir;
				Logger.Error("There was a problem creating the GUR2 object");

				throw new GurException(e.StackTrace);
			}

			System.Environment.CurrentDirectory = currentDir;
			return gur;
		}

		/// <summary>
		/// Uses the after-install egather snapshot and does not start the debugger; IsAfterInstall
		/// is left false here.
		/// </summary>
		public static GUR2 CreateGurAfterInstall(Update update)
		{
			string currentDir = System.Environment.CurrentDirectory;
			GUR2 gur = new GUR2();
			try
			{
				gur.package = update.Package;
				gur.EGatherParser = EgatherManager.EgatherAfterInstall;
			       	
			}
			catch (Exception e)
			{
				System.Environment.CurrentDirectory = currentDir;
				Logger.Error("There was a problem creating the GUR2 object after install");

				throw new GurException(e.StackTrace);
			}

			System.Environment.CurrentDirectory = currentDir;
			return gur;
		}

		/// <summary>
		/// When bFullEgather is false, no parser is assigned, and the instance holds only the
		/// package until EGatherParser is set.
		/// </summary>
		public static GUR2 CreateGur(Update update, bool bFullEgather = true)
		{
			string currentDir = System.Environment.CurrentDirectory;
			GUR2 gur = new GUR2();
			try
			{
				gur.package = update.Package;

				if ( bFullEgather == true)
				{
					gur.EGatherParser = EgatherManager.Egather;
				}

				if (gur.em.DebugEnable.Equals("YES"))
				{
					gur.gD.Start(System.IO.Path.Combine(update.LocalPath, update.FileName));
				}
			}
			catch (Exception e)
			{
				System.Environment.CurrentDirectory = currentDir;
				Logger.Error("There was a problem creating the GUR2 object");

				throw new GurException(e.StackTrace);
			}

			System.Environment.CurrentDirectory = currentDir;
			return gur;
		}

		/// <summary>
		/// Points an existing instance at a different update's package, and in debug mode restarts
		/// the debugger on that update's descriptor file.
		/// </summary>
		public void SetXmlDescriptor(Update ud)
		{
			package = ud.Package;
			if (em.DebugEnable.Equals("YES"))
			{
				gD.Start(System.IO.Path.Combine(ud.LocalPath, ud.FileName));
			}
		}

        public bool EvaluateDetectVersion(string InstalledVersion)
        {
            Logger.Info("Evaluating rule");
            bool evalRes = false;
            try
            {
                // The check is only whether a version string was found: "1.2.3" gives true and ""
                // gives false.
                evalRes = !(string.Empty == InstalledVersion);
            }
            catch (Exception ex)
            {
                Logger.Error("Error evaluating rule, e:" + ex.Message);
                evalRes = false;
            }

            Logger.Info("Rule result: " + evalRes.ToString());

            // Replays the "DetectVersion" node of the debug tree and overwrites its status with
            // the result computed above. Each node's exception is logged and swallowed, so debug
            // output never changes the value returned.
            if (em.DebugEnable.Equals("YES"))
            {
                gD.Parser = EGatherParser;
                for (int i = 0; i < gD.root.GetSons().Length; i++)
                {
                    try
                    {
                        if (gD.root.GetSons()[i].Id.Equals("DetectVersion"))
                        {
                            gD.EvaluateNode(gD.root.GetSons()[i], this.package.compatiblePackage);
                            gD.root.GetSons()[i].Status = evalRes;
                            gD.root.GetSons()[i].Eval = evalRes.ToString();
                            string result = System.Environment.NewLine + "-" + gD.root.Id + System.Environment.NewLine + gD.root.GetSons()[i].SonsString(1, 2);
                            gD.LogIt(result);
                        }
                    }
                    catch (Exception giex)
                    {
                        Logger.Error("GurDebugger DetectVersion Exception!!!\n" + giex.Message + "\n" + giex.StackTrace);
                    }
                }
            }
            return evalRes;
        }

		/// <summary>
		/// Picks a detection strategy from the package's DetectVersion type and tries its entries
		/// in order. It returns an empty string when the element is missing, when no entry yields a
		/// version, or when an exception is caught. showflag is written only when the element
		/// exists.
		/// </summary>
		public string GetInstalledVersion(ref bool showflag)
		{
			string result = string.Empty;
            Telrevex.XmlPackageProcessor.DetectVersionElement dv = package.DetectVersion;
            Telrevex.XmlPackageProcessor.DetectVersionType detecttype;
            try
            {            
                if (dv != null)
                {
                    showflag = dv.ShowFlag;
                    detecttype = dv.Type;
                    switch (detecttype)
				    {
					    case Telrevex.XmlPackageProcessor.DetectVersionType.File: //"file"
						    for (int i = 0; i < dv.DetectFileVersion.Length; i++)
						    {
							    StringBuilder outputSB = new StringBuilder();
							    string filepath = Update.Substitute(dv.DetectFileVersion[i].FilePath);
							    // Falls back when the path has the exact uppercase text and no
							    // file exists there. For example, a missing "C:\PROGRAM FILES
							    // (X86)\x\a.dll" is retried as "C:\program files\x\a.dll"; Replace
							    // is case-sensitive, so other spellings are left alone.
							    if ((filepath.Contains("PROGRAM FILES (X86)")) && (!File.Exists(filepath)))
							    {
								    filepath = filepath.Replace("PROGRAM FILES (X86)", "program files");
							    }

							    filepath = PathExpander.getExpandedPath(filepath);

							    // A version that is found is stored on the entry itself. If the
							    // lookup fails, any version already on the entry is still used by
							    // the check below.
							    if (VersionUtilities.GetVersionByFile(filepath, outputSB))
							    {
								    dv.DetectFileVersion[i].Version = outputSB.ToString();
							    }

							    if (dv.DetectFileVersion[i].Version != null && dv.DetectFileVersion[i].Version.Length > 0)
							    {
								    result = dv.DetectFileVersion[i].Version;
								    break;
							    }
						    }
						    break;
					    case Telrevex.XmlPackageProcessor.DetectVersionType.Inf: //"inf"
						    for (int i = 0; i < dv.DetectInfVersion.Length; i++)
						    {
							    StringBuilder outputVersionSB = new StringBuilder();
							    StringBuilder outputDateSB = new StringBuilder();

							    String pnpid = dv.DetectInfVersion[i].PnPID;
							    bool isDriverTooOld = false;
							    if (VersionUtilities.GetVersionAndDateByPnPID(pnpid, outputVersionSB, outputDateSB, ref isDriverTooOld))
							    {
								    dv.DetectInfVersion[i].Version = outputVersionSB.ToString();
							    }

							    if (dv.DetectInfVersion[i].Version != null && dv.DetectInfVersion[i].Version.Length > 0)
							    {
								    // A found version still ends the loop even when the driver is
								    // judged too old. The result is then forced to empty, and
								    // later entries are not tried.
								    if (isDriverTooOld)
								    {
									    result = String.Empty;
								    }
								    else
								    {
									    result = dv.DetectInfVersion[i].Version;
								    }
								    break;
							    }
						    }
						    break;
					    case Telrevex.XmlPackageProcessor.DetectVersionType.Registry:
						    for (int i = 0; i < dv.DetectRegistryVersion.Length; i++)
						    {
							    String key = dv.DetectRegistryVersion[i].Key;
							    string valueName = dv.DetectRegistryVersion[i].ValueName;
							    // The key text is split by helpers into the root to open and the
							    // subkey location. The first non-empty value wins and is written
							    // back to its entry.
							    string openKey = RegistryDetectionMethods.getOpenKey(key);
							    string keyLocation = RegistryDetectionMethods.getKeyLocation(key);
							    String version = RegistryDetectionMethods.GetRegistryValueAsString(openKey, keyLocation, valueName);
							    if (version != null && !String.Empty.Equals(version))
							    {
								    dv.DetectRegistryVersion[i].Version = version;
								    result = version;
								    break;
							    }
						    }
						    break;
					    case Telrevex.XmlPackageProcessor.DetectVersionType.Service:
						    // The break inside only leaves the driver scan, so later
						    // DetectServiceVersion entries are still scanned, and a later match
						    // replaces the result. Nothing is written back to the entries here.
						    for (int i = 0; i < dv.DetectServiceVersion.Length; i++)
						    {
							    EgatherParser.DriverInformation[] driverInformations = egatherParser.DriverInfo;
							    foreach (EgatherParser.DriverInformation driverInfo in driverInformations)
							    {
								    if (String.Compare(dv.DetectServiceVersion[i].ServiceName, driverInfo.ServiceName, true, CultureInfo.InvariantCulture) == 0)
								    {
									    if (!String.Empty.Equals(driverInfo.ServiceVersion))
									    {
									        // The version is normalised so that "6, 1, 7600, 0"
									        // becomes "6.1.7600.0".
									        result = driverInfo.ServiceVersion.Replace(",", ".").Replace(" ","");
									        break;
									    }
								    }
							    }
						    }
						    break;

					    default:
						    break;
				    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error get installed version, e:" + ex.Message);
                // Reports an applicability metric naming the element, the detect type, the
                // exception type and message, the update id and the first title description; the
                // method still returns whatever result held so far.
                MetricEventFactory.ApplicabilityExceptionTaskParams taskparam = new MetricEventFactory.ApplicabilityExceptionTaskParams();

                taskparam.ElementName = "DetectVersion";
                detecttype = dv.Type;
                taskparam.DetectMethod = detecttype.ToString();
                taskparam.ExceptionInfo = ex.GetType().ToString() + "," + ex.Message;
                taskparam.UpdateId = package.Id;
                taskparam.UpdateName = package.Title.Descs[0].Value;

                NewMetricCollection.ApplicabilityException(taskparam);
            }

			return result;
		}

		/// <summary>
		/// Uses the DetectInstall rule when the package has one. Otherwise the dependencies decide
		/// the answer inverted: the update counts as installed when its dependencies fail.
		/// </summary>
		public bool DetectInstall(ref string matchedHardwareId, bool logFailReason = false)
		{
			bool evalRes = false;
			if (IsExistDetectInstall())
			{
				//we need to add the ref parameter anyway here
				if (EvaluateDetectInstall(ref matchedHardwareId, false, logFailReason))
				{
					evalRes = true;
				}
			}
			else
			{
				// No co-requisites are tried in this fallback, because the third argument to the
				// evaluator-backed call is true and useCoreqs is the first parameter; here
				// useCoreqs is true but the installation-process flag is false.
				if (!EvaluateDependencies(true, ref matchedHardwareId, false, logFailReason))
				{
					evalRes = true;
				}
			}
			return evalRes;
		}

		public bool IsExistDetectInstall()
		{
            Telrevex.XmlPackageProcessor.DetectInstallElement detectInstall = package.DetectInstall;
            // True only when both the element and its Rule are present; an empty rule still counts
            // as existing.
            if (detectInstall != null && detectInstall.Rule !=null)
				return true;
			else
				return false;
		}

		public bool EvaluateDetectInstall(ref string matchedHardwareId, bool isFromInstallationProcess = false, bool logFailReason = false)
		{
			Logger.Info("Evaluating rule");
			bool evalRes = false;
			try
			{
				// Cleared before evaluation and again after a failure, so the metric reports only
				// the detect method recorded during this call.
				EnvironmentManager.Instance.CurrentDetectMethod = string.Empty;
				RuleEvaluator re = new RuleEvaluator(egatherParser, false, isAfterInstall);
				Telrevex.XmlPackageProcessor.DetectInstallElement detectInstall = package.DetectInstall;
				if (detectInstall != null && detectInstall.Rule != null)
				{
					// A Require rule with no child rules is skipped, so the result stays false
					// here, whereas EvaluateDependencies keeps true for the same case.
					if (detectInstall.Rule.RuleType != Telrevex.XmlPackageProcessor.RuleType.Require || 
                        detectInstall.Rule.Rules.Count > 0)
					{
						bool isInboxDriver = false;
						string failReason = string.Empty;
						evalRes = re.EvaluateRule(detectInstall, false, ref isInboxDriver, ref matchedHardwareId, ref failReason, isFromInstallationProcess);
						// The failure reason is logged only when the rule failed, logging was
						// requested and a reason was produced.
						if (!evalRes & logFailReason && !string.IsNullOrEmpty(failReason))
						{
							KeyProcessLogger.Instance.LogFailInfo("Failed " + failReason, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error evaluating rule, e:" + ex.Message);
				evalRes = false;
				if (this.package != null)
				{
					MetricEventFactory.ApplicabilityExceptionTaskParams taskparam = new MetricEventFactory.ApplicabilityExceptionTaskParams();

					taskparam.ElementName = "DetectInstall";
					taskparam.DetectMethod = EnvironmentManager.Instance.CurrentDetectMethod;
					taskparam.ExceptionInfo = ex.GetType().ToString() + "," + ex.Message;
					taskparam.UpdateId = package.Id;
					taskparam.UpdateName = package.Title.Descs[0].Value;

					NewMetricCollection.ApplicabilityException(taskparam);
				}
				EnvironmentManager.Instance.CurrentDetectMethod = string.Empty;
			}

			Logger.Info("Rule result: " + evalRes.ToString());

			if (em.DebugEnable.Equals("YES"))
			{

				gD.Parser = EGatherParser;
				for (int i = 0; i < gD.root.GetSons().Length; i++)
				{
					try
					{
						// Matches only the "DetectInstall" node, and only when a package is
						// loaded, because the replay reads package.compatiblePackage.
						if (gD.root.GetSons()[i].Id.Equals("DetectInstall") && package != null)
						{
							gD.EvaluateNode(gD.root.GetSons()[i], this.package.compatiblePackage);
							gD.root.GetSons()[i].Status = evalRes;
							gD.root.GetSons()[i].Eval = evalRes.ToString();
							string result = System.Environment.NewLine + "-" + gD.root.Id + System.Environment.NewLine + gD.root.GetSons()[i].SonsString(1, 2);
							gD.LogIt(result);
						}
					}
					catch (Exception giex)
					{
						Logger.Error("GurDebugger DetectInstall Exception!!!\n" + giex.Message + "\n" + giex.StackTrace);
					}
				}
			}
			return evalRes;
		}

        /// <summary>
        /// Evaluates the SeverityOverride rule with the second evaluator flag set, and reports the
        /// inbox-driver finding through isInboxDriver. The matched device id is discarded, and
        /// exceptions give false without a metric.
        /// </summary>
        public bool EvaluateSeverityOverride(ref bool isInboxDriver)
        {
            Logger.Info("Evaluating rule");
            bool evalRes = false;
            try
            {
                RuleEvaluator re = new RuleEvaluator(egatherParser, false, false);
                Telrevex.XmlPackageProcessor.SeverityOverrideElement severityOverride = package.SeverityOverride;
                if (severityOverride != null && severityOverride.Rule != null)
                {
                    if (severityOverride.Rule.RuleType != Telrevex.XmlPackageProcessor.RuleType.Require || 
                        severityOverride.Rule.Rules.Count > 0)
                    {
                        string matchedDeviceId = string.Empty;
                        string failReason = string.Empty;
                        evalRes = re.EvaluateRule(severityOverride, true, ref isInboxDriver, ref matchedDeviceId, ref failReason, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error evaluating rule, e:" + ex.Message);
                evalRes = false;
            }

            Logger.Info("Rule result: " + evalRes.ToString());

            if (em.DebugEnable.Equals("YES"))
            {

                gD.Parser = EGatherParser;
                for (int i = 0; i < gD.root.GetSons().Length; i++)
                {
                    try
                    {
                        if (gD.root.GetSons()[i].Id.Equals("SeverityOverride"))
                        {
                            gD.EvaluateNode(gD.root.GetSons()[i], this.package.compatiblePackage);
                            gD.root.GetSons()[i].Status = evalRes;
                            gD.root.GetSons()[i].Eval = evalRes.ToString();
                            string result = System.Environment.NewLine + "-" + gD.root.Id + System.Environment.NewLine + gD.root.GetSons()[i].SonsString(1, 2);
                            gD.LogIt(result);
                        }
                    }
                    catch (Exception giex)
                    {
                        Logger.Error("GurDebugger SeverityOverride Exception!!!\n" + giex.Message + "\n" + giex.StackTrace);
                    }
                }
            }
            return evalRes;
        }

		/// <summary>
		/// The setter rejects null with a NullReferenceException; the getter returns null while no
		/// parser has been assigned.
		/// </summary>
		public EgatherParser EGatherParser
		{
			get
			{
				return egatherParser;
			}
			set
			{
				if( value == null )
				{
					throw new NullReferenceException("Parser cannot be null");
				}

				egatherParser = value;
			}
		}

		public bool IsAfterInstall
		{
			get
			{
				return isAfterInstall;
			}
			set
			{
				isAfterInstall = value;
			}
		}

	
		public Update[] CoreqUpdates
		{
			get 	{ return coreqUpdates; }
		}

		/// <summary>
		/// Starts at true, so a missing Dependencies element, a missing rule or an empty Require
		/// rule all mean the dependencies are satisfied; only an exception forces false. useCoreqs
		/// is handed to the evaluator so it can collect co-requisite updates.
		/// </summary>
		public bool EvaluateDependencies(bool useCoreqs, ref string matchedHardwareId, bool isFromInstallationProcess = false, bool logFailReason = false)
		{
			Logger.Info("Evaluating rule");
			coreqUpdates = null;
			bool evalRes = true;
			try
			{
				EnvironmentManager.Instance.CurrentDetectMethod = string.Empty;

				RuleEvaluator re = new RuleEvaluator(egatherParser, useCoreqs, false);
				Telrevex.XmlPackageProcessor.DependenciesElement dep = package.Dependencies;

				if (dep != null && dep.Rule != null)
				{
					if (dep.Rule.RuleType != Telrevex.XmlPackageProcessor.RuleType.Require || 
                        dep.Rule.Rules.Count > 0)
					{
						bool isInboxDriver = false;
						string failReason = string.Empty;
						evalRes = re.EvaluateRule(dep, false, ref isInboxDriver, ref matchedHardwareId, ref failReason, isFromInstallationProcess);
                        if (!evalRes & logFailReason && !string.IsNullOrEmpty(failReason))
						{
							KeyProcessLogger.Instance.LogFailInfo("Failed " + failReason, null);
						}
						// Captured whether the rule passed or failed, and read afterwards through
						// CoreqUpdates.
						coreqUpdates = re.GetCoreqUpdates();
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error evaluating rule, e:" + ex.Message);
				evalRes = false;
				if (this.package != null)
				{
					MetricEventFactory.ApplicabilityExceptionTaskParams taskparam = new MetricEventFactory.ApplicabilityExceptionTaskParams();

					taskparam.ElementName = "Dependencies";
					taskparam.DetectMethod = EnvironmentManager.Instance.CurrentDetectMethod;
					taskparam.ExceptionInfo = ex.GetType().ToString() + "," + ex.Message;
					taskparam.UpdateId = package.Id;
					taskparam.UpdateName = package.Title.Descs[0].Value;

					NewMetricCollection.ApplicabilityException(taskparam);
				}
				EnvironmentManager.Instance.CurrentDetectMethod = string.Empty;
			}
			Logger.Info("Rule result: " + evalRes.ToString());

			if (em.DebugEnable.Equals("YES"))
			{
				// One try wraps the whole loop, so an exception on one node stops the replay of
				// any nodes after it; gD is checked for null first.
				try
				{
					if (gD != null)
					{
						gD.Parser = EGatherParser;
						for (int i = 0; i < gD.root.GetSons().Length; i++)
						{
							if (gD.root.GetSons()[i].Id.Equals("Dependencies") && package != null)
							{
								gD.EvaluateNode(gD.root.GetSons()[i], this.package.compatiblePackage);
								gD.root.GetSons()[i].Status = evalRes;
								gD.root.GetSons()[i].Eval = evalRes.ToString();
								string result = System.Environment.NewLine + "-" + gD.root.Id + System.Environment.NewLine + gD.root.GetSons()[i].SonsString(1, 2);
								gD.LogIt(result);
							}
						}
					}
				}
				catch (Exception dex)
				{
					Logger.Error("GurDebugger Dependecies Exception!!!\n" + dex.Message + "\n" + dex.StackTrace);
				}
			}
			return evalRes;
		}

		//get all dependency updates of the input update
		public static Update[] GetUpdateCoreqs(Update update)
		{
			// Returns null when the candidate list is unset, when the loader yields no names, or
			// when no candidate matches. Otherwise it returns at most one update per coreq name.
			if (candidateUpdates != null)
			{
				ArrayList coreqsList = new ArrayList();

				//the depencecies defined in the update may be more than one, so we create more than one coreq in GUR
				string[] coreqNames = new CoreqLoader(update.LocalPath + update.FileName).CoreqNames;
				if (coreqNames != null)
				{
					//use the candidate update list, make sure we can find all dependency updates of the input update
					foreach (string name in coreqNames)
					{
						foreach (Update u in candidateUpdates)
						{
							// Skips the update itself and updates already collected, and compares
							// names without regard to case. The break keeps the first match per
							// name, so names "Net" and "NET" add a single update unless a second
							// candidate has the same name.
							if (u != update && u.Package.Name.ToLower() == name.ToLower() && coreqsList.IndexOf(u) < 0)
							{
								coreqsList.Add(u);
								break;
							}
						}
					}

					return coreqsList.Count <= 0 ? null : coreqsList.ToArray(typeof(Update)) as Update[];
				}
				else
				{
					return null;
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Replacing this list affects GetUpdateCoreqs for every instance, since the field is
		/// static.
		/// </summary>
		public static Update[] CandidateUpdates
		{
			get
			{
				return candidateUpdates;
			}
			set
			{
				candidateUpdates = value;
			}
		}		
	}
}
