using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Vim25Api;
using Seldara.LVDR;
using Seldara.LVDR.DB;

namespace Seldara.LVDR
{
    /// <summary>
    /// Serializable holder for one VM's vSphere properties plus backup state; Value is the only
    /// field set at construction, everything else stays null or default until assigned.
    /// </summary>
    [Serializable]
	public class VirtualMachine 
    {
        // Mo references
        private VirtualMachineFileLayout _layout;
        private VirtualMachineConfigInfo _config;
        private VirtualMachineRuntimeInfo _runtime;
        private VirtualMachineSnapshotInfo _snapshot;
        private ManagedObjectReference _resourcePool;
        private ManagedObjectReference[] _network;
        private VirtualMachineSummary _summary;
        private List<VirtualDisk> _diskList;
        private List<ScsiController> _scsiControllerList;
        private ManagedObjectReference _parent;

        // VLDR 
        protected GuestInfo ginf;
        protected string baseVMincBmoref;
        protected string timestamp;
        protected string vmIncBaseContainer;

        protected bool incBsupported;

        private string backupContainerPathVmfs;
        
        
        protected bool initialIncrementalBackup;
     
        // Identifies this instance
        private string _value;
        private string _proxyIp;
        protected string exportHostIp;
        /// <summary>
        /// -1 marks that the incremental base set has not been counted yet; zero is a real count.
        /// </summary>
        protected int incrementalBaseVMcount = -1;        
        protected List<string> loggingDetails = new List<string>();

        // for generations
        protected int generationsCountedInc;
        protected int generationsCountedFull;
        protected double usedSpacekBGensFull;
    
        // VM states set after snapshot to preserve for restoration in cleanup - call:backupVM
        protected string vmxfilename;
        protected ManagedObjectReference snapshotIdcreated; // if the VM was snapshotted, for details see TooltipsAndEmbeddedResourceValues::LixVmb_StanadardBackup_CreatedSnapshotOfSnappedVmResMsg

        protected ManagedObjectReference ftVM2host;
        public List<string> GenerationsVmxApi = new List<string>();
        protected string vmsnFileToBackup;
 

        /// <summary>
        /// Stays at this text unless the end of a backup is recorded, so a report built after a
        /// failed run shows the backup as broken.
        /// </summary>
        public string TimestampEnd = "<backup broken>";

        // for logging
        public const string LOG_DISKDETAILS = "diskdetails";

        // Can avoid memory backup
        protected bool skipMemBackup;
        
        /// <summary>
        /// The exact text is what LatestBackupMode returns for reporting, so changing it changes
        /// what reports show.
        /// </summary>
        public const string BACKUP_METHOD_INCREMENTAL = "incr.";
        public const string BACKUP_METHOD_FULL = "full";
        
        public bool hasDisabledDisks;

        // VLDR 5.3 related to container validatio nand retrying backup due to missing resources
        protected int countOfRetries;
        protected bool vmRetryRequested;

        private List<VmHierarchy> _originalConfig;
        private List<VmHierarchy> _modifiedConfig;
        public const string PhysicalMachineIdent = "phyMa";
     
        private string name;
        protected int noValidExportHost;
 
		public bool enableuuid;
		


        /// <summary>
        /// Empty until InitBackupModeIncremental or InitBackupModeFull is called for the cycle.
        /// </summary>
        protected string latestBackupMode = ""; //need to refer to it for reporting the used mode to provide in report via LVDR_setBackupResult

        /// <summary>
        /// Summary description for VirtualMachine.
        /// </summary>
        public VirtualMachine(string keyValue)
        {
            // Set VM identifier
            _value = keyValue;
            // Both lists start empty rather than null, so callers can add backup groups without a
            // null check.
            _originalConfig = new List<VmHierarchy>();
            _modifiedConfig = new List<VmHierarchy>();
        }

        /// <summary>
        /// Returns the backup mode used for this VM during the latest cycle
        /// </summary>
        public string LatestBackupMode
        {
            get { return latestBackupMode; }
        }

        public VirtualMachineFileLayout Layout
        {
            get { return _layout; }
            set { _layout = value; }
        }


        // after the advanced logging support added to the VM the returns the collected log
        public List<string> Logged
        {
            get { return loggingDetails; }
        }

        /// <summary>
        /// Snapshot .vmdk file to be backed up, full path
        /// </summary>
        public string CurrentVmsnFileToBackup
        {
            get { return vmsnFileToBackup; }
            set { vmsnFileToBackup = value; }
        }


        public VirtualMachineConfigInfo Config
        {
            get { return _config; }
            set { _config = value; }
        }

        public VirtualMachineRuntimeInfo Runtime
        {
            get { return _runtime; }
            set { _runtime = value; }
        }

        /// <summary>
        /// Gets or sets the LVDR generation count values for procesing to intersect with the full backup
        /// LVDR_Incremental_Backup()
        /// </summary>
        public int GenerationsCountedIncremental
        {
            get { return generationsCountedInc; }

            set { generationsCountedInc = value; }
        }

        /// <summary>
        /// Gets or sets the LVDR generation count values for procesing to intersect with the incrmental backup
        /// LVDR_Incremental_Backup()
        /// </summary>
        public int GenerationsCountedFull
        {
            get { return generationsCountedFull; }

            set { generationsCountedFull = value; }
        }


        public GuestInfo GuestInfo
        {
            get { return ginf; }
            set { this.ginf = value; }
        }

        public Vim25Api.ManagedObjectReference FaultToleranceSecondaryVmHost
        {
            get { return ftVM2host; }
            set { ftVM2host = value; }
        }
   
        /// <summary>
        /// Requests that the memory files of the VM are skipped during backup
        /// </summary>
        public bool SkipMemoryBackup
        {
            get { return skipMemBackup; }
            set { skipMemBackup = value; }
        }

        /// <summary>
        /// The snapshot created in case the VM was snapshotted before for details see TooltipsAndEmbeddedResourceValues::LixVmb_StanadardBackup_CreatedSnapshotOfSnappedVmResMsg
        /// </summary>
        public ManagedObjectReference SnapshotLVDRcreatedIncaseBackupOfSnapshottedVM
        {
            get { return snapshotIdcreated; }
            set { snapshotIdcreated = value; }
        }

        public VirtualMachineSnapshotInfo Snapshot
        {
            get { return _snapshot; }
            set { _snapshot = value; }
        }

        public bool SupportsIncrementalBackup
        {
            get { 
		     // A template always reports no incremental support, whatever was stored in
		     // incBsupported.
		     if (Config != null && Config.template) return false;  // if this is a template not VM, not virtual disks, no file fragmantation issue
			
			 // Falls back to the stored flag when Config is null or the VM is not a template.
			 return incBsupported; 
			}
            set { incBsupported = value; }
        }

        /// <summary>
        ///  Summary information
        /// </summary>
        public VirtualMachineSummary Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }

        /// <summary>
        /// internal string identifying this resource
        /// </summary>
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public string VmxFileName
        {
            get { return vmxfilename; }
            set { vmxfilename = value; }
        }

        public ManagedObjectReference ResourcePool
        {
            get { return _resourcePool; }
            set { _resourcePool = value; }
        }

        // network refs
        public ManagedObjectReference[] Network
        {
            get { return _network; }
            set { _network = value; }
        }


        public ManagedObjectReference Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }


        public string ExportHostIp
        {
            get { return exportHostIp; }
            set { exportHostIp = value; }
        }

        public List<VirtualDisk> Disks
        {
            get { return _diskList; }
            set { _diskList = value; }
        }

        /// <summary>
        /// Available after LVDR_PrepareIncrBackup()
        /// A count of the vms in the base vm container. This is needed by LVDR-Engine to determine whether a number of generations by date restriction fits to the incremental or not
        /// So if the restriction = 1, but container has already 2 reports that this VM had incremental backup file, we need to return as full backup
        /// -1 means the incr set has not being created or LVDR_PrepareIncrBackup was not yet called - it is informational , not required for VM - it is for the vSphere Backup Host
        /// </summary>
        public int IncrementalBaseVMcount
        {
            get { return incrementalBaseVMcount; }
            set { incrementalBaseVMcount = value; }
        }

        public void InitBackupModeIncremental()
        {
            // Only the mode changes here; the incremental base values are kept so the incremental
            // run can use them.
            latestBackupMode = BACKUP_METHOD_INCREMENTAL;
        }

        /// <summary>
        /// Clears all incremental related containers to make sure the old values won't not be used the next times
        /// </summary>
        public void InitBackupModeFull()
        {
            // A full backup must not pick up the base VM, container path or base container left
            // over from an earlier incremental cycle, so all three are cleared.
            latestBackupMode = BACKUP_METHOD_FULL;
            this.BaseVMincBmorValue = null;
            this.BackupContainerPathVmfs = null;
            this.VmIncBaseContainer = null;
        }

        public bool InitialIncrementalBackup
        {
            get { return this.initialIncrementalBackup; }
            set { this.initialIncrementalBackup = value; }
        }


        public List<ScsiController> ScsiControllers
        {
            get { return _scsiControllerList; }
            set { _scsiControllerList = value; }
        }

        /// <summary>
        /// This property, usually, has the same content as Value, but the contents
        /// are more user-friendly, or easier for VCB to process.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }


        public string UUID
        {
            get { if (Config != null) return Config.uuid;

            // Returns an empty string rather than null while Config is not loaded.
            return string.Empty;
            }
        }

        /// <summary>
        /// This property does have a value until LVDR_Incremental_Backup() is called - calculation via LVDR_setBackupResult()
        /// </summary>
        public double UsedSpaceKbGensFull
        {
            get { return usedSpacekBGensFull; }
            set { usedSpacekBGensFull = value; }
        }

        public string Timestamp
        {
            get { return timestamp; }
            set { timestamp = value; }
        }

        public List<VmHierarchy> OriginalConfig
        {
            get { return _originalConfig; }
            set { _originalConfig = value; }
        }

        public List<VmHierarchy> ModifiedConfig
        {
            get { return _modifiedConfig; }
            set { _modifiedConfig = value; }
        }

        /// <summary>
        /// Built fresh on every read from the VM's extraConfig, so changes to the returned
        /// collection are not kept.
        /// </summary>
        public System.Collections.Specialized.StringCollection BackupGroups
        {
            get {
                
                // When Config or extraConfig is null the result is an empty collection, not null.
                StringCollection ret = new StringCollection();

                if (_config != null && _config.extraConfig != null)
                {
                    for (int i = 0; i < _config.extraConfig.Length; i++)
                    {
                        // Only keys of the form backup.group.<digits> match, for example
                        // backup.group.3; backup.group.x and backup.group.3.a do not.
                        string pattern = "^backup\\.group\\.[0-9]+$";
                        string key = _config.extraConfig[i].key;
                        // The value is converted before the key is tested, so a null value on any
                        // extraConfig entry throws, even one whose key does not match.
                        string value = _config.extraConfig[i].value.ToString();
                        if (System.Text.RegularExpressions.Regex.IsMatch(key, pattern))
                        { 
                         // The same group name is added again if it appears under several keys.
                         ret.Add(value);
                        }
                    }
                }
                return ret;
            }
        }

        public string BackupContainerPathVmfs
        {
            get { return backupContainerPathVmfs; }
            set { backupContainerPathVmfs = value; }
        }

        /// <summary>
        /// Builds a reference from the id alone; nothing checks that such a VM exists.
        /// </summary>
        public static ManagedObjectReference GetMOref(string Value)
        {
            return new ManagedObjectReference
            {
                type = "VirtualMachine",
                Value = Value
            };
        }

        public static string GeneratePhysicalId(LVDR_DataSet.PhysicalMachineRow r)
        {
            // The prefix keeps physical machine ids apart from VM references, for example row id
            // 12 gives "phyMa12".
            return PhysicalMachineIdent + r.id;
        }

        /// <summary>
        /// The value of Bmor container - useful for incremental backup, returned to LVDR Engine for reporting in data base
        /// </summary>
        public string BaseVMincBmorValue
        {
            get { return baseVMincBmoref; }
            set { baseVMincBmoref = value; }
        }


        /// <summary>
        /// The value of Bmor container - useful for incremental backup, returned to LVDR Engine for reporting in data base
        /// </summary>
        public string VmIncBaseContainer
        {
            get { return vmIncBaseContainer; }
            set { vmIncBaseContainer = value; }
        }


        /// <summary>
        /// The value of the ESXi host that will be used to proxy (export to nfs) for this VM
        /// </summary>
        public string ProxyIp
        {
            get { return _proxyIp; }
            set { _proxyIp = value; }
        }

        /// <summary>
        /// The option of Local DS i.e exporting from a single host (local and registered on vCenter inventory)
        /// The options of VADP proxied vDR - skipping if the export to the host is not possible
        /// </summary>
        public int NoValidExportHostCount
        {
            get { return noValidExportHost; }
            set { noValidExportHost = value; }
        }

        public int VMretryCount
        {
            get { return countOfRetries; }
            set { countOfRetries = value; }
        }

        public bool VMretryRequested
        {
            get { return vmRetryRequested; }
            set { vmRetryRequested = value; }
        }

        /// <summary>
        /// Creates the proxy VM used for exporting
        /// </summary>
        public static ManagedObjectReference CreateProxyVM(string vmName, VimBinding vCenter, Datastore datastore, string network, ManagedObjectReference resourcePoolRef, ManagedObjectReference vmFolderRef, ManagedObjectReference hostRef, string fullPathToProxyIso)
        {
            // ide controller
            VirtualDeviceConfigSpec ideDeviceSpec = new VirtualDeviceConfigSpec();
            // Each device spec is an add, and operationSpecified must be true or the operation is
            // not sent in the request.
            ideDeviceSpec.operation = VirtualDeviceConfigSpecOperation.add;
            ideDeviceSpec.operationSpecified = true;
            VirtualIDEController ide = new VirtualIDEController();
            ide.busNumber = 0;
            // Key 200 is the IDE controller that the CD-ROM is attached to through controllerKey
            // 201 below.
            ide.key = 200;
            ideDeviceSpec.device = ide;

            // scsi controller
            VirtualLsiLogicController scsi = new VirtualLsiLogicController();
            scsi.busNumber = 0;
            scsi.key = 1;
            scsi.sharedBus = VirtualSCSISharing.noSharing;
            VirtualDeviceConfigSpec scsiDeviceSpec = new VirtualDeviceConfigSpec();
            scsiDeviceSpec.operation = VirtualDeviceConfigSpecOperation.add;
            scsiDeviceSpec.operationSpecified = true;
            scsiDeviceSpec.device = scsi;

            // cdrom
            VirtualDeviceConfigSpec cdDeviceSpec = null;

            cdDeviceSpec = new VirtualDeviceConfigSpec();
            cdDeviceSpec.operation = VirtualDeviceConfigSpecOperation.add;
            cdDeviceSpec.operationSpecified = true;
            VirtualCdrom cd = new VirtualCdrom();
            VirtualCdromIsoBackingInfo cdBacking = new VirtualCdromIsoBackingInfo();
            cdBacking.datastore = Datastore.GetMOref(datastore.Id);
            cdBacking.fileName = fullPathToProxyIso;
            cd.backing = cdBacking;
            cd.key = 20;
            // 201 is the key vSphere normally gives the second IDE controller, which this spec
            // never adds; the value of 200 above does not match it.
            cd.controllerKey = 201;
            cd.controllerKeySpecified = true;
            // Specified flags must be set next to each value type field, or unitNumber and
            // controllerKey are left out of the request.
            cd.unitNumberSpecified = true;
            cd.unitNumber = 0;
            cdDeviceSpec.device = cd;

            // network
            VirtualDeviceConfigSpec networkDeviceSpec = new VirtualDeviceConfigSpec();
            networkDeviceSpec.operation = VirtualDeviceConfigSpecOperation.add;
            networkDeviceSpec.operationSpecified = true;
            VirtualEthernetCard net = new VirtualPCNet32();
            VirtualEthernetCardNetworkBackingInfo nicBacking = new VirtualEthernetCardNetworkBackingInfo();
            nicBacking.deviceName = network;
            // Lets vSphere assign the MAC address.
            net.addressType = "generated";
            net.backing = nicBacking;
            net.connectable = new VirtualDeviceConnectInfo();
            net.connectable.connected = true;
            net.connectable.startConnected = true;
            net.key = 4;
            networkDeviceSpec.device = net;

            // device specs
            VirtualDeviceConfigSpec[] devConfigSpec = null;
            
            // The CD-ROM refers to the IDE controller by key, so these keys must stay the same as
            // the ones set above.
            devConfigSpec = new VirtualDeviceConfigSpec[4] 
                { ideDeviceSpec, cdDeviceSpec, networkDeviceSpec, scsiDeviceSpec };
            

            // vmconfig
            VirtualMachineConfigSpec vmSpec = new VirtualMachineConfigSpec();
            vmSpec.deviceChange = devConfigSpec;
            vmSpec.name = vmName;
            // The creation time in the annotation comes from the local clock of the machine
            // running this code, for example 2024-01-31-1405.
            vmSpec.annotation = "Local DS-VDR Proxy, created " + System.DateTime.Now.ToString("yyyy-MM-dd-HHmm");
            vmSpec.memoryMB = 512L;
            vmSpec.memoryMBSpecified = true;
            vmSpec.numCPUs = 1;
            vmSpec.numCPUsSpecified = true;
            vmSpec.guestId = "debian5Guest";
            VirtualMachineFileInfo fInfo = new VirtualMachineFileInfo();
            // Only the datastore name in brackets is given, so vSphere picks the folder and the
            // .vmx file name, based on the VM name.
            fInfo.vmPathName = "[" + datastore.Name + "]";
            vmSpec.files = fInfo;
            // Sets hardware version 7 with the debian5Guest guest type; the host must support this
            // version.
            vmSpec.version = "vmx-07";

            // Returns the task reference at once; the VM is created on the given host when the
            // task finishes, and the caller must wait for it.
            return vCenter.CreateVM_Task(vmFolderRef, vmSpec, resourcePoolRef, hostRef);
        }
    }
}
