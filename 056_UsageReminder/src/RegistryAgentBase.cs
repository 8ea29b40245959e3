/*
 * Gives settings agents one container at a path their subclass supplies, building it level by
 * level when missing and seeding a new container from a legacy location. The constructor creates a
 * RegistrySystem and calls the virtual GetRegistry, which takes the current path sections from the
 * subclass and passes CopyFromLegacy as the step to run on a new container. The resulting
 * _container backs GetRegistryValue and SetRegistryValues, which treat a null container as empty
 * and unwritable.
 */
using Evritra.Modern.Utilities.Services;
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.IO;
using System.Text;

namespace UsageReminder
{
    public abstract class RegistryAgentBase : IRegistryAgent
    {
        protected readonly IContainer _container;
        protected readonly IContainerSystem _iContainerSystem;

        /// <summary>
        /// Both abstract path overrides run here, during base construction and before any derived
        /// constructor body, so they must not rely on state that a subclass sets in its own
        /// constructor.
        /// </summary>
        protected RegistryAgentBase()
        {
            _iContainerSystem = new RegistrySystem();
            _container = GetRegistry();
        }

        /// <summary>
        /// Copies every value of source into target through its string form, then creates each
        /// subcontainer by name under target and recurses, so the whole tree below source is
        /// reproduced.
        /// </summary>
        protected static void CopySubContainer(IContainer source, IContainer target)
        {
            var values = source.GetValues(false);
            foreach (IContainerValue v in values)
            {
                target.SetValue(v.GetName(), v.GetValueAsString());

            }

            var names = source.GetSubContainerNames();

            foreach (string name in names)
            {
                target.CreateSubContainer(name);
                IContainer subTarget = target.GetSubContainer(name);
                CopySubContainer(source.GetSubContainer(name), subTarget);

            }
        }
        /// <summary>
        /// Returns null for null or empty sections, and returns an existing container as is,
        /// without running initialMethod.
        /// </summary>
        protected IContainer GetRegistry(Action<IContainer> initialMethod, params string[] pathSections)
        {
            if (pathSections == null || pathSections.Length == 0)
            {
                return null;
            }

            IContainer container;

            var containerPath = Path.Combine(pathSections);

            container = _iContainerSystem.LoadContainer(containerPath);


            if (container != null)
            {
                return container;
            }

            // Builds the path one section at a time, each with a trailing separator: for A, B, C
            // it loads A\, creates B under it and loads A\B\, then creates C and loads A\B\C\. The
            // first section is only loaded, never created, and a failed load ends the walk with
            // null.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < pathSections.Length; i++)
            {
                sb.Append(pathSections[i]);
                sb.Append(Path.DirectorySeparatorChar);
                if (i != 0)
                {
                    container.CreateSubContainer(pathSections[i]);
                }
                container = _iContainerSystem.LoadContainer(sb.ToString());
                if (container == null) break;
            }

            // initialMethod runs only on a container built here, so legacy data is copied once,
            // when the new location first appears.
            if (container != null && initialMethod != null)
            {
                initialMethod(container);
            }

            return container;
        }

        protected abstract string[] GetPathSections();
        protected abstract string[] GetLegacyPathSections();

        protected virtual IContainer GetRegistry()
        {
            var pathSections = GetPathSections();
            return GetRegistry(CopyFromLegacy, pathSections);
        }

        protected void CopyFromLegacy(IContainer targetContainer)
        {
            string[] pathSections = GetLegacyPathSections();
            IContainer theContainerLegacy = _iContainerSystem.LoadContainer(Path.Combine(pathSections));
            if (theContainerLegacy != null)
            {
                CopySubContainer(theContainerLegacy, targetContainer);
            }
        }

        public string GetRegistryValue(string registryName)
        {
            string registryvalue = string.Empty;
            if (_container != null)
            {
                IContainerValue value = _container.GetValue(registryName);
                registryvalue = value != null ? value.GetValueAsString() : registryvalue;
            }

            return registryvalue;
        }

        /// <summary>
        /// Loads the AD root container anew on each call; it is neither cached in _container nor
        /// migrated.
        /// </summary>
        public Evritra.Modern.Utilities.Services.Wrappers.Settings.IContainer GetADRegistry()
        {
            return _iContainerSystem.LoadContainer(Constants.ADRegistryRoot);
        }
        public bool SetRegistryValues(string notificationId, string current)
        {
            bool status = false;

            if (_container != null)
            {
                status = _container.SetValue(notificationId, current);
            }

            return status;
        }
    }
}
