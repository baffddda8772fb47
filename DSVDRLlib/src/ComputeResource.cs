using System;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// A standalone host's compute resource or a cluster, with its hosts and root resource pool.
    /// </summary>
    [Serializable]
    public class ComputeResource
    {
        public ComputeResource(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Name { get; set; }
        /// <summary>
        /// "ComputeResource" or "ClusterComputeResource", the type of its reference.
        /// </summary>
        public string Type { get; set; }
        public ManagedObjectReference ParentHostFolder { get; set; }
        public ManagedObjectReference ResourcePool { get; set; }
        public HostSystem[] Host { get; set; }
        public bool DRSenabled { get; set; }

        public bool IsCluster
        {
            get { return Type == "ClusterComputeResource"; }
        }

        public string ComputeResourceMor
        {
            get { return Id; }
        }

        public static ManagedObjectReference GetMOref(string computeResourceId)
        {
            return new ManagedObjectReference { type = "ComputeResource", Value = computeResourceId };
        }
    }
}
