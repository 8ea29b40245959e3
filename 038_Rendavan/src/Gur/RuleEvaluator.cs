using System;
using System.Collections;
using Evritra.VantageService.Utilities;
using Rendavan.Beans;
using Rendavan.Egather;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Gur
{
    /// <summary>
    /// Evaluates the rule tree of a package element (DetectInstall, Dependencies,
    /// SeverityOverride): And and Require need all their rules, Or one, Not none; a detection
    /// method is evaluated on the gathered system data. With useCoreqs, a _Coreq rule holds when
    /// the named package is among GUR2.CandidateUpdates, which then becomes a coreq update.
    /// </summary>
    public class RuleEvaluator
    {
        private readonly DetectionMethodEvaluator methodEvaluator;
        private readonly bool useCoreqs;
        private readonly ArrayList coreqUpdates = new ArrayList();

        public RuleEvaluator(EgatherParser parser, bool useCoreqs, bool isAfterInstall)
        {
            this.useCoreqs = useCoreqs;
            methodEvaluator = new DetectionMethodEvaluator(new EgatherDetectionMethods(parser, isAfterInstall));
        }

        /// <summary>
        /// failReason receives the kind of the first method that failed.
        /// </summary>
        public bool EvaluateRule(IElement element, bool isForSeverityOverride, ref bool isInboxDriver, ref string matchedHardwareId, ref string failReason, bool isFromInstallationProcess)
        {
            LogicalElement rule = null;
            if (element is DetectInstallElement)
            {
                rule = ((DetectInstallElement)element).Rule;
            }
            else if (element is DependenciesElement)
            {
                rule = ((DependenciesElement)element).Rule;
            }
            else if (element is SeverityOverrideElement)
            {
                rule = ((SeverityOverrideElement)element).Rule;
            }
            if (rule == null)
            {
                return true;
            }
            return Evaluate(rule, isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId, ref failReason);
        }

        /// <summary>
        /// The coreq updates that the evaluated _Coreq rules found; null when none.
        /// </summary>
        public Update[] GetCoreqUpdates()
        {
            return coreqUpdates.Count == 0 ? null : coreqUpdates.ToArray(typeof(Update)) as Update[];
        }

        private bool Evaluate(IRule rule, bool isForSeverityOverride, ref bool isInboxDriver, ref string matchedHardwareId, ref string failReason)
        {
            LogicalElement logical = rule as LogicalElement;
            if (logical != null)
            {
                RuleList rules = logical.Rules;
                int count = rules == null ? 0 : rules.Count;
                if (logical is OrElement)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (Evaluate(rules[i], isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId, ref failReason))
                        {
                            return true;
                        }
                    }
                    return false;
                }
                if (logical is NotElement)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (Evaluate(rules[i], isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId, ref failReason))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                for (int i = 0; i < count; i++)
                {
                    if (!Evaluate(rules[i], isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId, ref failReason))
                    {
                        return false;
                    }
                }
                return true;
            }

            if (useCoreqs && rule is _CoreqElement)
            {
                Update coreq = FindCandidate(((_CoreqElement)rule).Name);
                if (coreq != null)
                {
                    if (coreqUpdates.IndexOf(coreq) < 0)
                    {
                        coreqUpdates.Add(coreq);
                    }
                    return true;
                }
            }

            string checkInfo = string.Empty;
            bool result = methodEvaluator.EvalDetectionMethod(rule, isForSeverityOverride, ref isInboxDriver, ref matchedHardwareId, ref checkInfo);
            if (!result && string.IsNullOrEmpty(failReason))
            {
                failReason = checkInfo;
            }
            return result;
        }

        private static Update FindCandidate(string packageName)
        {
            Update[] candidates = GUR2.CandidateUpdates;
            if (candidates == null || packageName == null)
            {
                return null;
            }
            foreach (Update u in candidates)
            {
                if (u.Package != null && string.Equals(u.Package.Name, packageName, StringComparison.OrdinalIgnoreCase))
                {
                    return u;
                }
            }
            return null;
        }
    }
}
