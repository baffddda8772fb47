/*
 * Holds a vApp's inventory data as a serializable record whose Id is fixed at construction while
 * every other property is set afterwards. VirtualAppMor simply returns Id, and GetMOref turns an
 * id into a reference typed "VirtualApp".
 */
using System;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// A vApp: its configuration, its child pools and vApps (ResourcePool) and the vApp that holds
    /// its backups.
    /// </summary>
    [Serializable]
    public class VirtualApp
    {
        public VirtualApp(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Name { get; set; }
        public ManagedObjectReference Parent { get; set; }
        public VAppConfigInfo VappConfigInfo { get; set; }
        public VirtualAppSummary Summary { get; set; }
        public ResourceConfigSpec[] ResourceConfigurationSpec { get; set; }
        public ManagedObjectReference[] ResourcePool { get; set; }
        public VirtualApp BackupVapp { get; set; }

        public string VirtualAppMor
        {
            get { return Id; }
        }

        /// <summary>
        /// Static, so a reference can be built from a stored id without an instance; for an
        /// existing object, GetMOref(app.VirtualAppMor) gives the same reference.
        /// </summary>
        public static ManagedObjectReference GetMOref(string virtualAppId)
        {
            return new ManagedObjectReference { type = "VirtualApp", Value = virtualAppId };
        }
    }
}
