/*
 * Serializable record of one ESX host as cached from the vSphere API. It keeps the host's id,
 * name, config and runtime info, and its VMs and parent as managed object references. It also
 * keeps network names, the proxy count and the time of the last successful contact. Most
 * properties pass straight through to their fields. GetMOref turns a stored id back into a
 * reference for API calls.
 */
using System;
using System.Collections.Generic;
using Vim25Api;

namespace Seldara.LVDR
{
    [Serializable()]
    public class HostSystem
    {
        protected int type = -1;
        public int RegisteredBackupsCount = 0;
        public DateTime latestSuccessfullContact;
        
        private HostConfigInfo _config;
        private string _id;
        private string _name;
        private ManagedObjectReference _parent;
        private ManagedObjectReference[] _vm;
        protected HostRuntimeInfo hri;
        public List<String> networkNames;
        private int _numberOfProxies;
        public bool forceWebservice;

        public string CurrentProxyIsoFileName = "";
        public const int HOSTSYSTEM_ESX = 0;

        /// <summary>
        /// ESX is the only host type defined here, and both constructors set it. The id is fixed at
        /// construction because Id has no setter.
        /// </summary>
        public HostSystem(string id)
        {
            type = HostSystem.HOSTSYSTEM_ESX;
            this._id = id;
            networkNames = new List<string>();
        }

        public HostSystem(string id, int type)
        {
            this.type = HostSystem.HOSTSYSTEM_ESX;
            this._id = id;
            networkNames = new List<string>();
        }

        public HostConfigInfo Config
        {
            get { return this._config; }
            set { this._config = value; }
        }

        public string Name
        {
            get { return this._name; }
            // Names longer than 128 characters are dropped silently, so the previous name stays. A
            // null value throws on Length.
            set { if (value.Length <= 128) { this._name = value; } }
        }

        public string Id
        {
            get { return this._id; }
        }

        public ManagedObjectReference[] Vm
        {
            get { return this._vm; }
            set { this._vm = value; }
        }

        public ManagedObjectReference Parent
        {
            get { return this._parent; }
            set { this._parent = value; }
        }

        public Vim25Api.HostRuntimeInfo Runtime
        {
            get
            {
                return this.hri;
            }
            set
            {
                this.hri = value;
            }
        }

        public int CountOfProxies
        {
            get { return this._numberOfProxies; }
            set { this._numberOfProxies = value; }
        }

        /// <summary>
        /// Builds a reference from an id alone, with no lookup: 'host-22' gives type 'HostSystem'
        /// and Value 'host-22'.
        /// </summary>
        public static Vim25Api.ManagedObjectReference GetMOref(string hostId)
        {
            Vim25Api.ManagedObjectReference moHost = new Vim25Api.ManagedObjectReference();

            moHost.type = "HostSystem";
            moHost.Value = hostId;

            return moHost;
        }
    }
}
