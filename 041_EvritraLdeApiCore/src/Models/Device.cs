/*
 * Device bundles an Id and Name with four lists: tests, tools, and two lists of InfoResources
 * key/value pairs called infos and resources. The constructor sets Id and Name, then passes each
 * optional list to its Add method. Callers read the lists only through the read-only properties.
 */
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class Device : ModelCommonProperties
    {
        List<Test> _test = new List<Test>();
        List<Tool> _tools = new List<Tool>();
        List<InfoResources> _infos = new List<InfoResources>();
        List<InfoResources> _resources = new List<InfoResources>();
        /// <summary>
        /// Each call wraps whatever list the field holds at that moment, so a view taken before an
        /// Add call keeps showing the old list.
        /// </summary>
        public IReadOnlyList<Tool> Tools => _tools.AsReadOnly();
        public IReadOnlyList<Test> Tests => _test.AsReadOnly();
        public IReadOnlyList<InfoResources> Infos => _infos.AsReadOnly();
        public IReadOnlyList<InfoResources> Resources => _resources.AsReadOnly();

        public Device(string id, string name, List<Test> tests = null, List<Tool> tools = null, List<InfoResources> infos = null, List<InfoResources> resources = null)
        {
            Id = id;
            Name = name;
            AddTests(tests);
            AddTools(tools);
            AddResources(resources);
            AddInfos(infos);
        }

        /// <summary>
        /// Despite the name, this replaces rather than appends: a non-null argument becomes a fresh
        /// copy, so later edits to the caller's list are not seen here. Null keeps the current
        /// list, which starts out empty. The three Add methods below follow the same rule.
        /// </summary>
        public void AddTests(List<Test> tests = null)
        {
            if (tests != null)
            {
                this._test = new List<Test>(tests);
            }
        }

        public void AddTools(List<Tool> tools = null)
        {
            if (tools != null)
            {
                this._tools = new List<Tool>(tools);
            }
        }

        public void AddInfos(List<InfoResources> infos = null)
        {
            if (infos != null)
            {
                this._infos = new List<InfoResources>(infos);
            }
        }

        public void AddResources(List<InfoResources> resources = null)
        {
            if (resources != null)
            {
                this._resources = new List<InfoResources>(resources);
            }
        }
    }
}
