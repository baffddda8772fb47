using System;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// A resource pool; its parent is another pool or, for a root pool, the compute resource.
    /// </summary>
    [Serializable]
    public class ResourcePool
    {
        public ResourcePool(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Name { get; set; }
        public ManagedObjectReference Parent { get; set; }

        public string ResourcePoolMor
        {
            get { return Id; }
        }

        public static ManagedObjectReference GetMOref(string resourcePoolId)
        {
            return new ManagedObjectReference { type = "ResourcePool", Value = resourcePoolId };
        }
    }
}
