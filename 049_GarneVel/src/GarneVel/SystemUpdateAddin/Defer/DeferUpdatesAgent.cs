/*
 * Abstract base for tracking how many more times updates may be deferred. It holds registry,
 * scheduled-task and policy dependencies, exposes the policy's defer settings as nullable
 * pass-through values, and leaves counter storage and task scheduling to subclasses. Create
 * chooses the concrete agent.
 */
using Common.telrevex_util;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Telrevex.Util;
using Rendavan.Environment;

namespace GarneVel.SystemUpdateAddin.Defer
{
    public abstract class DeferUpdatesAgent
    {
        protected readonly IRegistryQuery RegistryQuery;
        protected readonly IConfigScheduleTaskSubscription ConfigScheduleTaskSubscription;
        protected readonly IADPolicyAgentWrapper AdPolicyAgentWrapper;

        /// <summary>
        /// Each of these three is null when no policy wrapper was supplied.
        /// </summary>
        public bool? DeferUpdateEnabled => AdPolicyAgentWrapper?.DeferUpdateEnabled;

        public uint? DeferLimit => AdPolicyAgentWrapper?.DeferLimit;

        public uint? DeferTime => AdPolicyAgentWrapper?.DeferTime;

        public abstract uint? GetDeferCounter();

        public abstract uint? GetDeferAttempt();

        public abstract void DecrementDeferCounter();

        public abstract void Clear();

        public abstract void CreateTaskScheduler(string schedulerTime);

        public abstract void ClearDeferSettings();

        protected DeferUpdatesAgent(IRegistryQuery registryQuery, IConfigScheduleTaskSubscription configScheduleTaskSubscription, IADPolicyAgentWrapper aDPolicyAgentWrapper)
        {
            RegistryQuery = registryQuery;
            ConfigScheduleTaskSubscription = configScheduleTaskSubscription;
            AdPolicyAgentWrapper = aDPolicyAgentWrapper;
            // Initialize runs inside the base constructor, so an override sees these three fields
            // set but runs before any derived constructor body.
            Initialize();
        }

        public static DeferUpdatesAgent Create(IEnvironmentUtilitiesWrapper environmentUtilitiesWrapper)
        {
            DeferUpdatesAgent result = null;
            var registryQuery = new RegistryHelper();
            var configScheduleTaskSubscription = new ConfigScheduleTaskSubscription();

            // An agent is built only when one of these environment checks is true; otherwise
            // Create returns null and callers must handle that.
            if (EnvironmentUtilities.IsVantageLEInstalled() || EnvironmentManager.Instance.IsControlledByLDM())
            {
                var aDPolicyAgentWrapper = new ADPolicyAgentWrapper(registryQuery);
                result = new DeferUpdatesAgentLE(registryQuery, aDPolicyAgentWrapper, configScheduleTaskSubscription);
            }

            return result;
        }

        protected virtual void Initialize()
        {
        }
    }
}
