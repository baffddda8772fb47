/*
 * Holds a datacenter's name and references to its parent and root folders, keyed by an Id that is
 * also the managed object value: DatacenterMor returns it unchanged, and GetMOref wraps such an id
 * in a reference of type Datacenter.
 */
using System;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// A datacenter of the inventory: its root folders for hosts and for VMs.
    /// </summary>
    [Serializable]
    public class Datacenter
    {
        public Datacenter(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Name { get; set; }
        public ManagedObjectReference Parent { get; set; }
        public ManagedObjectReference HostFolder { get; set; }
        public ManagedObjectReference VMFolder { get; set; }

        public string DatacenterMor
        {
            get { return Id; }
        }

        public static ManagedObjectReference GetMOref(string datacenterId)
        {
            return new ManagedObjectReference { type = "Datacenter", Value = datacenterId };
        }
    }
}
