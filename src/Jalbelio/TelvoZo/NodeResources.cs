/*
 * Wraps the list of ResourceOptions a node wants preloaded. A null list is replaced by an empty
 * one, so Count and GetResources never see null.
 */
using System.Collections.Generic;

namespace Jalbelio.TelvoZo
{
    /// <summary>
    /// The resources a navigation node asks the splash to preload.
    /// </summary>
    public class NodeResources
    {
        private List<ResourceOptions> resources;

        public NodeResources()
        {
            resources = new List<ResourceOptions>();
        }

        public NodeResources(List<ResourceOptions> resources)
        {
            this.resources = resources ?? new List<ResourceOptions>();
        }

        public int Count
        {
            get { return resources.Count; }
        }

        public List<ResourceOptions> GetResources()
        {
            // Returns the held list itself, not a copy, so a caller that changes it changes this
            // object.
            return resources;
        }
    }
}
