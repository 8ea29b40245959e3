/*
 * Reads and writes Windows local application settings below a slash-separated path relative to the
 * local settings root. Every call resolves the path again through GetContainerFromPath. That
 * method walks each segment with CreateContainer, either creating missing containers (Always) or
 * only opening existing ones (Existing). Sub-container methods work on the direct children of this
 * path, and GetSubContainer returns a new wrapper with the longer path. GetValues, SetValue and
 * DeleteValue create the path if it is missing, while GetValue and the child queries only open it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Storage;

namespace DraneVo.Features.Storage
{
    internal sealed class SettingsContainer
    {
        /// <summary>
        /// An empty string means the local settings root; otherwise a path such as "a/b".
        /// </summary>
        private readonly string _relativeContainerPath;

        private ApplicationDataContainer _rootContainer;

        public SettingsContainer(string relativePath)
        {
            _rootContainer = ApplicationData.Current.LocalSettings;
            // A blank or whitespace path is stored as empty, so the instance targets the root.
            _relativeContainerPath = string.IsNullOrWhiteSpace(relativePath)
                ? string.Empty
                : relativePath;
        }

        #region Ops for container

        /// <summary>
        /// Create a sub container if it does not exist.
        /// </summary>
        public bool CreateSubContainer(string containerName)
        {
            var returnValue = false;
            // With an empty path the string is "/x": splitting gives "" and "x", the empty segment
            // is skipped, and root/x is created. With path "a" both a and a/x are created. The
            // result is true whenever a container comes back.
            var subContainer = GetContainerFromPath(_relativeContainerPath + "/" + containerName, true);

            if (subContainer != null)
            {
                returnValue = true;
            }

            return returnValue;
        }

        public bool DeleteSubContainer(string containerName)
        {
            var returnValue = false;
            // The name is resolved as a child of this container's path.
            var settingsContainer = GetCurrentContainer();

            if (settingsContainer != null && settingsContainer.Containers != null
                && settingsContainer.Containers.ContainsKey(containerName))
            {
                // Only a direct child of the current container can be deleted; a missing name
                // returns false.
                settingsContainer.DeleteContainer(containerName);
                returnValue = true;
            }

            return returnValue;
        }

        public SettingsContainer GetSubContainer(string containerName)
        {
            SettingsContainer returnValue = null;

            // A wrapper is returned only when a key of this container's children matches.
            var subContainer = GetCurrentContainer()?.Containers?.Where(x => x.Key == containerName);
            if (subContainer != null && subContainer.Any())
            {
                returnValue = new SettingsContainer(_relativeContainerPath + "/" + containerName);
            }

            return returnValue;
        }

        /// <summary>
        /// Lists the child containers of the container at this instance's path.
        /// </summary>
        public IEnumerable<string> GetSubContainerNames()
        {
            var returnValue = new List<string>();
            var subContainerKeys = GetCurrentContainer()?.Containers?.Keys;

            if (subContainerKeys != null)
            {
                // The keys are copied into a new list, so the caller gets a snapshot of the
                // children.
                foreach (var key in subContainerKeys)
                {
                    returnValue.Add(key);
                }
            }

            return returnValue;
        }

        #endregion Ops for container

        #region Ops for key/value

        /// <summary>
        /// Get Value
        /// </summary>
        public object GetValue(string valueName)
        {
            object returnValue = null;
            // This lookup does not create the path, and it yields null for an empty path, so an
            // instance at the root finds no values here.
            var currentContainer = GetContainerFromPath(_relativeContainerPath);
            if (currentContainer != null && currentContainer.Values != null && currentContainer.Values.Any())
            {
                foreach (var settingPair in currentContainer.Values)
                {
                    // Keys are compared ordinally and case-sensitively in a linear scan; the first
                    // match wins, and a missing key gives null.
                    if (settingPair.Key.Equals(valueName))
                    {
                        returnValue = settingPair.Value;
                        break;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Get Values
        /// </summary>
        public IDictionary<string, object> GetValues()
        {
            var returnValue = new Dictionary<string, object>();
            // Reading with creation on means this call also creates any missing containers along
            // the path.
            var currentContainer = GetContainerFromPath(_relativeContainerPath, true);
            if (currentContainer != null && currentContainer.Values != null)
            {
                foreach (var settingPair in currentContainer.Values)
                {
                    returnValue.Add(settingPair.Key, settingPair.Value);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Set Value
        /// </summary>
        public bool SetValue(string valueName, object theValue)
        {
            var returnValue = false;
            var currentContainer = GetContainerFromPath(_relativeContainerPath, true);
            // A blank name or a null value is rejected with false; a valid call overwrites any
            // value already stored under the name.
            if (currentContainer != null && !string.IsNullOrWhiteSpace(valueName) && theValue != null)
            {
                returnValue = true;
                if (currentContainer.Values != null)
                {
                    currentContainer.Values[valueName] = theValue;
                }
                return returnValue;
            }

            return returnValue;
        }

        public bool DeleteValue(string valueName)
        {
            var returnValue = false;
            var currentContainer = GetContainerFromPath(_relativeContainerPath, true);
            if (currentContainer != null)
            {
                // False when the key is absent or the container has no Values.
                returnValue = currentContainer.Values?.Remove(valueName) ?? false;
            }

            return returnValue;
        }

        #endregion Ops for key/value

        #region Helper Methods

        /// <summary>
        /// An empty or whitespace path yields null rather than the root, which GetCurrentContainer
        /// handles itself.
        /// </summary>
        private ApplicationDataContainer GetContainerFromPath(string path, bool createIfDoesNotExist = false)
        {
            ApplicationDataContainer returnValue = null;

            if (path != null && !string.IsNullOrWhiteSpace(path))
            {
                var containers = path.Split('/');
                if (containers.Any())
                {
                    returnValue = _rootContainer;

                    foreach (var containerName in containers)
                    {
                        // Leading, trailing or doubled slashes produce empty segments, which are
                        // skipped, so "/a//b" walks a then b.
                        if (!string.IsNullOrWhiteSpace(containerName))
                        {
                            if (createIfDoesNotExist)
                            {
                                returnValue = returnValue
                                    .CreateContainer(
                                        containerName, ApplicationDataCreateDisposition.Always);
                            }
                            else
                            {
                                returnValue = returnValue
                                    .CreateContainer(
                                        containerName, ApplicationDataCreateDisposition.Existing);
                            }
                        }
                    }
                }
            }

            return returnValue;
        }

        private ApplicationDataContainer GetCurrentContainer()
        {
            // The root is used directly for a blank path, since GetContainerFromPath returns null
            // for one; other paths are only opened, never created.
            return string.IsNullOrWhiteSpace(_relativeContainerPath)
                ? _rootContainer
                : GetContainerFromPath(_relativeContainerPath);
        }

        #endregion Helper Methods
    }
}
