/*
 * Picks one roll-out component per name from stacks of offers, using a percentage gate plus a
 * per-app cache of earlier decisions so a device's outcome holds as the percentage grows. Select
 * walks every name, and PickLastValidComponent pops offers, last pushed first, until ShouldUse
 * accepts one. ShouldUse finds or creates the cached UpdateCandidate keyed by a hash of Filter and
 * Version. ShouldPick rolls only for newly added percentage, and CacheCandidates is called once
 * after every name is done.
 */
using GarneVel.ConfigService.ConfigService.Entity;
using GarneVel.Utilities.CVHelper.Validation;
using Evritra.VantageService.ContractHandler.DeviceFilter.Hypothesis.Roll;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using System.Collections.Generic;

namespace GarneVel.ConfigService.ConfigService.Algorithm
{
    public class ComponentsSelector
    {
        /// <summary>
        /// Shared by every Select call on this instance, so decisions recorded in one call are read
        /// back in later ones.
        /// </summary>
        private readonly UpdateCandidateManager _candidateManager;

        public ComponentsSelector(string appId)
        {
            _candidateManager = new UpdateCandidateManager(appId);
        }

        /// <summary>
        /// Pops from the caller's stacks; an empty input gives an empty result, and CacheCandidates
        /// is still called.
        /// </summary>
        public Dictionary<string, AbRollOutComponent> Select(Dictionary<string, Stack<AbRollOutComponent>> newSubscriptions)
        {
            var selectedComponents = new Dictionary<string, AbRollOutComponent>();
            foreach (var newComponentStack in newSubscriptions)
            {
                var componentName = newComponentStack.Key;
                var componentStack = newComponentStack.Value;
                var candidate = PickLastValidComponent(componentName, componentStack);
                selectedComponents[componentName] = candidate;
            }
            _candidateManager.CacheCandidates();
            return selectedComponents;
        }

        private static bool AmILucky(float luckyNum, float total)
        {
            using (var rand = new SecuredRandomGenerator())
            {
                // Scaling by 1000 keeps three decimals before truncation: AmILucky(30, 80)
                // compares a draw bounded by 80000 against 30000.
                var luckyInt = (int)(luckyNum * 1000);
                var totalInt = (int)(total * 1000);
                return rand.Next(totalInt) < luckyInt;
            }
        }

        private AbRollOutComponent PickLastValidComponent(string componentName, Stack<AbRollOutComponent> componentStack)
        {
            // Offers still on the stack after an early return are never added here.
            var evaluatedIds = new List<string>();
            var candidateCache = _candidateManager.GetCandidates(componentName);
            // The action keeps only cache entries whose ids were evaluated in this call and passes
            // that subset to UpdateCandidates, leaving out offers that were not reached.
            using (new DisposeAction(new System.Action(() =>
            {
                var recordedCandidates = new Dictionary<string, UpdateCandidate>();
                foreach (var evaluatedId in evaluatedIds)
                {
                    if (candidateCache.TryGetValue(evaluatedId, out var recordedCandidate))
                    {
                        recordedCandidates[evaluatedId] = recordedCandidate;
                    }
                }
                _candidateManager.UpdateCandidates(componentName, recordedCandidates);
            })))
            {
                while (componentStack.Count > 0)
                {
                    var candidate = componentStack.Pop();
                    // The key ignores Percent, so the same Filter and Version keep their recorded
                    // decision when the percentage changes.
                    var candidateId = CvHelper.GetStringHash(new string[] { candidate.Filter, candidate.Version });
                    evaluatedIds.Add(candidateId);
                    if (ShouldUse(candidate, candidateCache, candidateId))
                    {
                        return candidate;
                    }
                }
            }
            // Reached when the stack is empty or every offer was rejected.
            return new AbRollOutComponent()
            {
                Name = componentName,
                Version = "0.0.0.0",
                Percent = 100,
                IsRollback = false
            };
        }

        private bool ShouldUse(AbRollOutComponent candidate, Dictionary<string, UpdateCandidate> candidateCache, string componentId)
        {
            // Illegal offers return before any cache access, so they are never recorded.
            if (IsIllegalComponent(candidate))
            {
                Logger.Warn(candidate.Name + ": Illegal component or action!!!");
                return false;
            }

            if (!candidateCache.TryGetValue(componentId, out var enrolled))
            {
                enrolled = new UpdateCandidate()
                {
                    Version = candidate.Version,
                    Filter = candidate.Filter,
                    Percent = candidate.Percent,
                    Picked = ShouldPick(null, candidate)
                };
            }
            // For a fresh record the two percentages are equal, so this returns the roll above
            // instead of rolling again; for an existing record it applies any increase.
            enrolled.Picked = ShouldPick(enrolled, candidate);
            candidateCache[componentId] = enrolled;
            return enrolled.Picked;
        }

        private bool ShouldPick(UpdateCandidate evaluatedCandidate, AbRollOutComponent candidate)
        {
            // No record counts as 0 percent; a null Percent on either side counts as 100.
            var prePercent = evaluatedCandidate == null ? 0 : evaluatedCandidate.Percent ?? 100;
            var currentPercent = candidate.Percent ?? 100;
            // A same or lower percentage keeps the earlier decision (false if none), so lowering
            // never drops a picked device.
            if (prePercent >= currentPercent)
            {
                return evaluatedCandidate?.Picked ?? false;
            }
            else
            {
                if (evaluatedCandidate != null)
                {
                    // Stores the higher percentage so the next increase is measured from here.
                    evaluatedCandidate.Percent = candidate.Percent;
                    if (evaluatedCandidate.Picked) return true;
                }
                // Raising 20 to 50 gives gray 30 and chances 80, a 37.5% roll; 20% + 80% × 37.5% =
                // 50%. chances is at least 1 because prePercent < currentPercent ≤ 100 once
                // IsIllegalComponent has passed.
                var gray = currentPercent - prePercent;
                var chances = 100 - prePercent;
                return AmILucky(gray, chances);
            }
        }

        private bool IsIllegalComponent(AbRollOutComponent component)
        {
            // A null Percent makes every comparison false, so it counts as legal and is later
            // treated as 100.
            return component.Percent < 0 || component.Percent > 100 || (component.IsRollback && component.Percent < 100);
        }
    }
}
