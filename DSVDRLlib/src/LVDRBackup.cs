/*
 * Runs the vCenter side of a backup group. It reads the group's settings and backup items from a
 * DataProvider dataset and works out which VMs belong to the group, either named directly or
 * matched by smart elements through the inventory parent chain. After a backup it registers the
 * copy as a VM in vCenter, commits the program's snapshots, and unregisters surplus backup VMs. It
 * also manages export proxies and offers path, escaping and free-space helpers. Every constructor
 * chains to the one-argument one, which calls Init before anything else so the DataProvider and
 * thread lists exist. Export threads share htRegisterHostCount, MsDisabledDisks and
 * IPaddressesProxyGlobal, so code that changes them takes a lock on them.
 */
using System;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Management;

using Seldara.LVDR;

using Vim25Api;
using System.ComponentModel;
using System.Data;
using System.Net;
using System.Text.RegularExpressions;
using Seldara.LVDR.DB;

namespace Seldara.LVDR
{
	[Serializable()]
	public partial class LVDRBackup : LVDRVcCom
	{
		#region fields
		public const string INSTANT_BG_NAME = "LVDRInstant";

        /// <summary>
        /// Read through FirstDiskSpecified; starts false.
        /// </summary>
        private bool bFirstDiskOnly = false;
        
        /// <summary>
        /// Holds the Value ids (strings, not VirtualMachine objects) of the VMs that joined the
        /// group only through a smart element. FetchVMsToBackup replaces it on each call, and its
        /// log step tests membership with Contains(v.Value).
        /// </summary>
        protected System.Collections.ArrayList _virtualMachinesInBackupGroupBySmartElement;
        /// <summary>
        /// Rebuilt by FetchVMsToBackup, and each VM appears only once. Backup item rows come first
        /// in row order, then smart element matches in vmList order.
        /// </summary>
        protected List<VirtualMachine> VMsInBackupGroup;
        /// <summary>
        /// Set only by the run-now constructor; null for the other construction paths.
        /// </summary>
        protected string _runNowValue = null;
        
        /// <summary>
        /// Holds the disk given to the single-VM constructor, and is null on every other path.
        /// </summary>
        protected string _backupDiskScsiBusUnit = null;
        
        protected Hashtable htIncbWriteEsxHostsInUse;
        protected Hashtable htIncbProxiesInUse;
        /// <summary>
        /// Created empty by the one-argument constructor, so every constructor path has a table
        /// here.
        /// </summary>
        protected Hashtable VMsRun;
        protected Hashtable htProxyGroupLatestIp;
        private int VMsToRunTotal = 0;
        private int VMretries = 0;
        BackgroundWorker bw;
        protected Hashtable VMsRunningBackup = null;
        
        /// <summary>
        /// DestroyProxies removes the IP of each proxy it deleted from this table, under a lock on
        /// the table, and skips that step when the table is null.
        /// </summary>
        protected Hashtable IPaddressesProxyGlobal;
        
        protected bool forceAllDiskInstantBackup;
        
        protected bool bDanglingThreads = false;
        
        protected bool bExceptionExportHostsExceeded = false;
        
        protected int totalWarnings = 0;
        protected int totalErrors = 0;
        
        /// <summary>
        /// Also the pause in milliseconds between the polls of WaitForPendingBackupThreads.
        /// </summary>
        protected const int TIMEOUT_VIX_GUESTINFO = 15000;
        /// <summary>
        /// Returned as is by ExportFormat.
        /// </summary>
        protected string exportFormat = null;
        #region GLOBAL log vars
        protected StringBuilder glob_sumLogVMs;
		protected StringBuilder glob_sumLogPMs;
		protected StringBuilder glob_backupLog;
		protected StringBuilder glob_errLogVMs;
        protected StringBuilder glob_VMtimeline;
		protected StringBuilder glob_errLogPMs;
		protected StringBuilder glob_warLogVMs;
		protected StringBuilder glob_warLogPMs;		
		/// <summary>
		/// Returned by GetErrorLog; starts as an empty string rather than null.
		/// </summary>
		protected string glob_finalErrorMsg = "";
        /// <summary>
        /// GetError reports an error only when this equals ERROR, using string value equality.
        /// </summary>
        private string glob_finalStateTxt;
        /// <summary>
        /// Returned by GetErrorMsg; null until something sets it.
        /// </summary>
        private string glob_errorGlobalDetails;
		#endregion
        #region customField related strings
        /// <summary>
        /// Names of vCenter custom fields. SetCustomField takes one of them as its field, and
        /// creates a VM field of that name when vCenter has none.
        /// </summary>
        public const string CUST_FIELD_LASTBACKUP = "Last Local DS-VDR backup";
        public const string CUST_FIELD_LASTSUCCBACKUP = "Last successful Local DS-VDR backup";
        public const string CUST_FIELD_LASTSUCCBACKUPGRP = "Last successful Local DS-VDR backup group";
        public const string CUST_FIELD_BACKUP_STATUS = "Local DS-VDR backup status";
        #endregion
        #region Global Text Variables
        public const string SCHED_RUNNOW = "scheduleRunNow";
        protected const string DTA_COL_DIR = "dir";
		protected const string DTA_COL_SPACE_KB = "spaceinkb";
		protected const string DTA_COL_SUCC = "hassuccfile";
		public const string	LVDRvCenterExtensionKey = "LVDR";
		#endregion
		#endregion

        protected Hashtable htVMsHavingExcessGenerations = new Hashtable();
        protected Hashtable htDeletedGenerations = new Hashtable();
        protected Hashtable htDeleteGenerationFailed = new Hashtable();
        /// <summary>
        /// Keyed by VM Value. CommitSnapshotsStep removes a VM only after all its commits
        /// succeeded, and the registration step removes a freshly snapshotted backup VM right away.
        /// </summary>
        protected Hashtable htVMsSnapshotted = new Hashtable();
        /// <summary>
        /// Proxies that ProxyAvailable chooses from. DestroyProxies deletes them and then clears
        /// the list.
        /// </summary>
        protected List<VirtualMachine> exportProxiesIncB = new List<VirtualMachine>();
        public const string TXT_CONSISTENCY_ERROR_INCB = "Consistency state of previous backup is unknown: ";

        #region initialization
        /// <summary>
        /// Base constructor, and every other constructor runs it first. The group must be assigned
        /// before masterLogFile and Init, because both use it.
        /// </summary>
        public LVDRBackup(string backupGroup)
        {
            _backupGroup = backupGroup;
            _VMvalueBackup = null;
            _backupDiskScsiBusUnit = null;
            masterLogFile = mainTimestamp + "-" + _backupGroup;
            // Init creates the DataProvider for _backupGroup and the export lists, so it has to
            // come before any code that reads the dataset.
            this.Init();
            // Datastore searches are case-sensitive and list folders first, and results carry file
            // size and type but not modification time or owner.
            esxspec.searchCaseInsensitive = false;
            esxspec.searchCaseInsensitiveSpecified = true;
            esxspec.sortFoldersFirst = true;
            esxspec.sortFoldersFirstSpecified = true;
            fileQflags.fileSize = true;
            fileQflags.fileType = true;
            fileQflags.modification = false;
            fileQflags.fileOwner = false;
            fileQflags.fileOwnerSpecified = true;
            esxspec.details = fileQflags;
            VMsRun = new Hashtable();
            // Plain concatenation, so InstallDir must end with a path separator; with "C:\App\"
            // the name becomes "C:\App\VCBexportLVDR.bat".
            LVDRVCBwrapperFilename = Props.GetAppSettings("InstallDir") + LVDRVCBwrapperFilename;
        }
        /// <summary>
        /// Takes over the inventory lists of the manager's object for the same group, after the
        /// one-argument constructor has run. The cast throws if that entry is not an LVDRBackup.
        /// </summary>
        public LVDRBackup(string backupGroup, LVDRManager tm) : this(backupGroup)
        {
            LVDRBackup backupRunNow = (LVDRBackup)tm.VC[backupGroup];
            datacenterList = backupRunNow.DatacenterList;
            hostFolderList = backupRunNow.HostFolderListFull;
            hostList = backupRunNow.HostList;
            folderList = backupRunNow.FolderList;
            computeResourceList = backupRunNow.ComputeResourceList;
            ResourcePoolList = backupRunNow.ResourcePoolList;
            vmList = backupRunNow.VmList;
        }
        public LVDRBackup(string backupGroup, string runNowVal) : this(backupGroup)
        {
            _runNowValue = runNowVal;
            _backupDiskScsiBusUnit = null;  
        }
        public LVDRBackup(string backupGroup, string vmValue, string diskScsiBusUnit) : this(backupGroup)
        {
            _VMvalueBackup = vmValue;
            _backupDiskScsiBusUnit = diskScsiBusUnit;            
        }
        /// <summary>
        /// Calling it again replaces the export host and thread lists and the DataProvider, so
        /// their earlier contents are dropped.
        /// </summary>
        public void Init()
        {
            exportHosts = new List<HostSystem>();
            exportThreads = new System.Collections.Generic.List<object>();
            exportThreadsForwarded = new System.Collections.Generic.List<object>();
            dp = new DataProvider(_backupGroup);
            SetLogPath();
            _virtualMachinesInBackupGroupBySmartElement = new ArrayList();
        }
		/// <summary>
		/// Makes one retry after a 20 second pause. A second failure is only logged, so a caller
		/// gets no exception even when no inventory was loaded.
		/// </summary>
		public void GetSingleInventory()
		{
			try
			{
				GetInventory();
			}
			catch (Exception exc)
			{
				WriteToLog((VirtualMachine)null, "ERROR: Failed to load (single) inventory (" + _service + "): " + exc.ToString(), LOGLEVEL_TWO);
				try
				{
					Thread.Sleep(20000);
					GetInventory();
				}
				catch (Exception exc2)
				{
					WriteToLog((VirtualMachine)null, "ERROR: Failed to load (single) inventory (retry): " + exc2.ToString(), LOGLEVEL_TWO);
				}
			}
		}
        #endregion

        public string GetErrorMsg()
        {
            return glob_errorGlobalDetails; 
        }

        public bool GetError()
        {
            if (glob_finalStateTxt == ERROR) 
            {
                return true;
            }
            return false;           
        }

        public string GetErrorLog()
        {
            return glob_finalErrorMsg;
        }

        /// <summary>
        /// Gives true when the path is not registered in vCenter, because there is then nothing to
        /// unregister. It gives false for an empty path, a failed unregister, or any exception.
        /// </summary>
        protected bool UnregisterVM(VirtualMachine v, string fullApiPathToVmx)
        {
            if (string.IsNullOrEmpty(fullApiPathToVmx))
            {
                WriteToLog(v, "UnregisterVM (vmx-path is empty): " + fullApiPathToVmx, LOGLEVEL_TWO);
                return false;
            }
            fullApiPathToVmx = ConvertLinuxPathToAPIformat(fullApiPathToVmx);
            WriteToLog(v, "UnregisterVM: " + fullApiPathToVmx, LOGLEVEL_TWO);

            bool bresult = false;
            ManagedObjectReference MORvmx = null;
            try
            {
                // The lookup is limited to the datacenter that currentDatacenterMap holds for v,
                // so a VM registered in another datacenter counts as not registered.
                MORvmx = GetVimVcenter(v).FindByDatastorePath(
                    GetVimVcenter(v).RetrieveServiceContent(ServiceInstance).searchIndex,
                    Datacenter.GetMOref(currentDatacenterMap[v].Id), fullApiPathToVmx);

                if (MORvmx == null)
                {
                    WriteToLog(v, "Generation '" + fullApiPathToVmx + "' not registered in vCenter", LOGLEVEL_TWO);
                    bresult = true;
                }
                else
                {
                    bresult = this.UnregisterVMvCenter(v, MORvmx);                    
                }
                if (!bresult)
                {
                    WriteToLog(v, "WARNING: Failed to unregister backup VM", LOGLEVEL_TWO);
                    return false;
                }
            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNINGUnregisterVM failed.", LOGLEVEL_TWO);
                WriteToLog(v, e.ToString(), LOGLEVEL_THREE);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Checks every pair of inventory VMs (n² checks): c is unregistered when its name contains
        /// the group name and it is a backup of v for this group. Exceptions are swallowed and the
        /// result is always true, so failures show only in the log.
        /// </summary>
        public bool UnregisterAllBackupVMsForGroup()
        {
            List<VirtualMachine> VMs = new List<VirtualMachine>();
            WriteToLog((VirtualMachine)null, "Detecting previous backups (all) in vCenter to unregister...", LOGLEVEL_TWO);
            VMs = GetVmsInVc(null);
            WriteToLog((VirtualMachine)null, "Detecting previous backups (all), VMs: " + VMs.Count, LOGLEVEL_TWO);
            bool res = false;
            foreach (VirtualMachine v in VMs)
            {
                foreach (VirtualMachine c in VMs)
                {
                    // Reset for each candidate, so a swallowed exception leaves it false and leads
                    // to the error line below.
                    res = false;
                    if (c.Name.Contains(_backupGroup))
                    {
                        try
                        {
                            if (!IsLVDRBackupOfVMfromCurrentBackupGroup(c, v))
                            {
                                continue;
                            }
                            // Runs the check a second time only to put its result in the log line.
                            WriteToLog((VirtualMachine)null, "Unregister: " + c.Config.files.vmPathName + " " + IsLVDRBackupOfVMfromCurrentBackupGroup(c, v).ToString() + " " + _backupGroup + " " + v.Name + " " + c.Name, LOGLEVEL_THREE);
                            res = UnregisterVMvCenter(null, VirtualMachine.GetMOref(c.Value));                            
                        }
                        catch { }
                        if (!res) WriteToLog((VirtualMachine)null, "ERROR: Unregister all for group failed.", LOGLEVEL_THREE);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Collects the registered backup VMs of orig's generation folders, sorts them by name, and
        /// unregisters from the front of that list. It stops when at most the register count minus
        /// one remain, leaving room for the backup about to be registered. A null orig or no
        /// generations gives true.
        /// </summary>
        public bool UnregisterExceedingBackupVMs(VirtualMachine orig)
        {
            WriteToLog(orig, "Detecting previous backups in vCenter to unregister...", LOGLEVEL_TWO);
            if (orig == null)
            {
                return true;
            }
            VimBinding vim = GetVimVcenter(orig);
            if (orig.GenerationsVmxApi == null || orig.GenerationsVmxApi.Count < 1)
            {
                // Generations are loaded only when orig has none yet. When there are still none
                // after the load, there is nothing to unregister.
                FindGenerationsSorted(null, orig, vim);
                if (orig.GenerationsVmxApi == null || orig.GenerationsVmxApi.Count < 1)
                {
                    return true;
                }
            }
            int j = 0;
            string vmx = null; VirtualMachine v = null;
            List<VirtualMachine> VMsToUnregService = new List<VirtualMachine>();
            foreach (string c in orig.GenerationsVmxApi)
            {
                WriteToLog(orig, c, LOGLEVEL_THREE);

                vmx = null; v = null;
                // Generation folders without a vmx file are skipped with no log line.
                if (!string.IsNullOrEmpty(vmx = FindVmxFileByDir(orig, c)))
                {
                    WriteToLog(orig, vmx, LOGLEVEL_THREE);

                    try
                    {
                        ManagedObjectReference MORvmx = null;

                        if ((MORvmx = vim.FindByDatastorePath(
                                 vim.RetrieveServiceContent(ServiceInstance).searchIndex,
                                 Datacenter.GetMOref(currentDatacenterMap[orig].Id), vmx)) != null)
                        {
                            v = GetVirtualMachine(new VirtualMachine(MORvmx.Value));
                        }

                        // Both a failed lookup and an unregistered vmx skip the folder, so only
                        // VMs that vCenter knows enter the list.
                        if (v == null)
                        {
                            WriteToLog(orig, "VM not registered at (" + currentDatacenterMap[orig].Name + ")", LOGLEVEL_THREE);
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        WriteToLog(orig, "WARNINGUnregisterVM failed.", LOGLEVEL_TWO);
                        continue;
                    }

                    // Insertion sort that keeps the list ascending by string.CompareTo. For
                    // ["a","c"] and "b", j stops at 1 and gives ["a","b","c"]; an equal name goes
                    // after the existing one.
                    if (VMsToUnregService.Count == 0)
                    {
                        VMsToUnregService.Add(v);
                    }
                    else
                    {
                        for (j = 0; j < VMsToUnregService.Count; j++)
                        {
                            if (VMsToUnregService[j].Name.CompareTo(v.Name) > 0)
                            {
                                break;
                            }
                        }
                        VMsToUnregService.Insert(j, v);
                    }
                    WriteToLog(orig, "Detected generation registered in vCenter: " + v.Name, LOGLEVEL_TWO);
                }
            }
            int k = 0;
            // With GenerationsRegister 1 the bound is 0, so every found VM is handled. With 2 and
            // three found VMs, two are handled and one stays.
            while (VMsToUnregService.Count > 0 && VMsToUnregService.Count > getRegisterGenerationCount(orig) - 1)
            {
                k = 0;
                // Up to three tries per VM. A message containing "deleted" drops the VM and sets k
                // to 3, which also ends the outer loop below. Other exceptions wait 7 seconds and
                // try again.
                while (k < 3)
                {
                    try
                    {
                        try
                        {
                            WriteToLog(orig, "Trying to unregister '" + VMsToUnregService[0].Name + "': " + ((VirtualMachineConfigInfo)GetProperties(orig, VirtualMachine.GetMOref(VMsToUnregService[0].Value), new string[] { "config" }, null)[0]).files.vmPathName, LOGLEVEL_TWO);
                        }
                        catch
                        {
                            WriteToLog(orig, "Trying to unregister '" + VMsToUnregService[0].Name, LOGLEVEL_TWO);
                        }

                        // A powered-on VM is left registered but is still removed from the list
                        // below, so it counts as handled.
                        if (((VirtualMachineRuntimeInfo)GetProperties(orig, VirtualMachine.GetMOref(VMsToUnregService[0].Value), new string[] { "runtime" }, null)[0]).powerState == VirtualMachinePowerState.poweredOff)
                        {
                            UnregisterVMvCenter(orig, VirtualMachine.GetMOref(VMsToUnregService[0].Value));
                        }
                        else
                        {
                            WriteToLog(orig, "WARNING: Skipped to unregister backup VM '" + VMsToUnregService[0].Name + "' (powered-on)", EventLogEntryType.Warning, 17, true);
                        }

                        VMsToUnregService.Remove(VMsToUnregService[0]);
                        // With an initial incremental backup the method gives false after the
                        // first handled VM, whatever the unregister result was.
                        if (orig.InitialIncrementalBackup)
                        {
                            WriteToLog(orig, "Failed to Unregister exceeding backup, IntialIncrementalBackup: " + orig.InitialIncrementalBackup, LOGLEVEL_THREE);
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        if (e.Message.Contains("deleted"))
                        {
                            k = 3;
                            VMsToUnregService.Remove(VMsToUnregService[0]);
                            break;
                        }

                        if (VMsToUnregService.Count > 0)
                        {
                            WriteToLog(orig, "WARNING: Failed to unregister backup VM '" + VMsToUnregService[0].Name + "'", EventLogEntryType.Warning, 17, true);
                        }
                        WriteToLog(orig, e.ToString(), LOGLEVEL_TWO);
                        k++;
                        Thread.Sleep(7000);
                        continue;
                    }
                    break;
                }
                // k above 2 means the retries ran out or the VM was gone, and the remaining VMs
                // are left as they are.
                if (k > 2) break;
            }
            // Counts as success only when nothing is left to unregister or at most the allowed
            // count minus one remain. Stopping early through retries or the initial incremental
            // path gives false.
            if (VMsToUnregService.Count == 0 || VMsToUnregService.Count <= getRegisterGenerationCount(orig) - 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Register backup VM
        /// </summary>
        /// <param name="origVm">Source virtual machine</param>
        /// <param name="exportHost">Export host</param>
        /// <param name="vmtimestamp">Timestamp of the backup</param>
        /// <returns>Host the backup was registered on, or null</returns>
        private HostSystem RegisterBackupVmUnregisterUnregisterExceedingBackups(VirtualMachine origVm, HostSystem exportHost, string vmtimestamp)
        {
            if (exportHost == null)
            {
                eLog.Add(origVm, 5, "Export host not set, skipping registration of backup.");
                WriteToLog(origVm, "WARNING: Export host not set, skipping registration of backup.", LOGLEVEL_TWO);
                return null;
            }
            HostSystem ExportHostNew = null;
            WriteToLog(origVm, "Beginning registration of the backup in vCenter", LOGLEVEL_TWO);
            ManagedObjectReference _mor_task_reg = null;
            // Default vmx path inside this run's backup folder. An incremental base container
            // replaces it further down.
            string vcPath = BackupDir35(origVm, vmtimestamp) + FindFileName(origVm.Config.files.vmPathName);
            string vcName;
            // Name rules: one generation gives "LVDR_" plus the VM name. Otherwise the timestamp
            // is appended, and the name is shortened so the total is 80. A 70-character name with
            // a 15-character timestamp gives 91 (the 6 counts "LVDR_" and "_"), so 11 characters
            // are cut and 5+59+1+15 = 80.
            if (getGenerations(origVm) == 1)
            {
                vcName = "LVDR_" + origVm.Name;
            }
            else
            {
                int length = origVm.Name.Length + vmtimestamp.Length + 6;
                if (length > 80)
                {
                    vcName = "LVDR_" + origVm.Name.Substring(0, origVm.Name.Length - (length - 80)) + "_" + vmtimestamp;
                }
                else
                {
                    vcName = "LVDR_" + origVm.Name + "_" + vmtimestamp;
                }
            }
            // An initial incremental backup always uses the name without a timestamp, overriding
            // the rule above.
            if (origVm.InitialIncrementalBackup) vcName = "LVDR_" + origVm.Name;
            try
            {
                #region find ComputeResource and Datacenter and ResourcePools and VM health status validation
                ComputeResource exportComputeResource = null;
                Datacenter exportDatacenter = null;
                exportDatacenter = FindDatacenter(exportHost);
                // The compute resource is the one whose id equals the host's parent. A missing one
                // is only logged; reading its ResourcePool below then throws into the catch, which
                // returns null.
                exportComputeResource = computeResourceList.Find(crr => crr.Id == exportHost.Parent.Value);

                if (exportComputeResource == null)
                {
                    WriteToLog(origVm, "ERROR: Could not find the ComputeResource.", LOGLEVEL_TWO);
                }
                if (exportDatacenter == null)
                {
                    WriteToLog(origVm, "ERROR: Could not find the DataCenter.", LOGLEVEL_TWO);
                    WriteToLog(origVm, "FATAL ERROR: RegisterBackupVM failed to fetch the register-task in vCenter.", EventLogEntryType.Error, 11, true);
                    return null;
                }
                #endregion            
                WriteToLog(origVm, "Register hosts (ESX) detected: " + htRegisterHostCount.Count, LOGLEVEL_THREE);
                // A RegisterHost setting with no candidate hosts means registration is skipped
                // instead of falling back to the export host.
                if (!string.IsNullOrEmpty(RegisterHost) && htRegisterHostCount.Count == 0)
                {
                    eLog.Add(origVm, 5, "Register host not set, skipping registration of backup.");
                    WriteToLog(origVm, "WARNING: Register host not set, skipping registration of backup.", EventLogEntryType.Warning, 17, false);
                    return null;
                }
                #region find export host from register hosts
                if (!string.IsNullOrEmpty(RegisterHost))
                {
                    try
                    {
                        // The lock makes the choice of a register host by backup count one step at
                        // a time across export threads. Compute resource and datacenter are then
                        // worked out again for the chosen host.
                        lock (htRegisterHostCount)
                        {
                            exportHost = FindRegistrationHost(origVm, htRegisterHostCount);

                            if (exportHost == null)
                            {
                                WriteToLog(origVm, "WARNING: Could not detect a valid register host. Skipping registration.", LOGLEVEL_TWO);
                                eLog.Add(origVm, 5, "Could not detect a valid register host. Skipping registration.");
                                return null;
                            }
                            exportComputeResource = computeResourceList.Find(crr => crr.Id == exportHost.Parent.Value);
                            exportDatacenter = FindDatacenter(exportHost);
                        }

                    }
                    catch (Exception e)
                    {
                        // A failure while choosing is only logged, and the export host and its
                        // datacenter from above stay in use.
                        WriteToLog(origVm, "WARNING: RegisterHost mode 'export host': Catched exception on counting backups registered per export host: " + e.ToString(), LOGLEVEL_TWO);
                    }
                }
                #endregion
                WriteToLog(origVm, "Selected register host is '" + exportHost.Name + "' (" + exportDatacenter.Name + ")", LOGLEVEL_TWO);
                #region verify if VM and ESX vHW version compatibility             
                try
                {
                    int vm_vHW;
                    // Config.version has the form "vmx-NN", so Substring(4) gives "08" → 8, which
                    // is above 7. A host version "4.1.0" has first digit 4 < 5, so registration is
                    // skipped. A parse error on the host version is logged and registration goes
                    // on.
                    if (int.TryParse(origVm.Config.version.Substring(4), out vm_vHW) &&
                        vm_vHW > 7 &&
                        int.Parse(exportHost.Config.product.version.Substring(0, 1)) < 5)
                    {
                        eLog.Add(origVm, 5, "Registration in vCenter skipped: ESX invalid for backup VM (vHW version > 7)");
                        WriteToLog(origVm, "WARNING: Invalid register host:  (" + exportHost.Name + ") unsupported, " + origVm.Config.version + " " + exportHost.Config.product.version, LOGLEVEL_TWO);
                        return null;
                    }
                }
                catch (Exception verify)
                {
                    WriteToLog(origVm, "WARNING: Failed to verify export host in virtual hardware compatibility: " + verify.ToString(), LOGLEVEL_TWO);
                }
                #endregion
                GetVim(origVm, exportHost);
                try //for log only...
                {
                    WriteToLog(origVm, "Host " + exportHost.Name + " belongs to datacenter " + exportDatacenter.Name + ", registering VM.", LOGLEVEL_TWO);
                }
                catch { }

                #region vmFolder Management
                ManagedObjectReference VmFolder_mor = null;


                // Folder order: the custom folder id if that folder is in the export host's
                // datacenter, else a folder named "Local DS-VDR Backup" in that datacenter, else a
                // newly created one.
                if (!string.IsNullOrEmpty(CustomVmFolderMORvalue) &&
                    folderListFull.Find(vf => vf.Id == CustomVmFolderMORvalue && IsInDatacenter(vf, FindDatacenter(exportHost))) != null)
                {
                    VmFolder_mor = VmFolder.GetMOref(folderListFull.Find(vf => vf.Id == CustomVmFolderMORvalue && IsInDatacenter(vf, FindDatacenter(exportHost))).Id);
                }
                if (VmFolder_mor == null &&
                    folderListFull.Find(vf => vf.Name == "Local DS-VDR Backup" && IsInDatacenter(vf, FindDatacenter(exportHost))) != null)
                {
                    VmFolder_mor = VmFolder.GetMOref(folderListFull.Find(vf => vf.Name == "Local DS-VDR Backup" && IsInDatacenter(vf, FindDatacenter(exportHost))).Id);
                }
                if (VmFolder_mor == null)
                {
                    VmFolder_mor = CreateFolderInVC(exportDatacenter, "Local DS-VDR Backup", origVm);
                }
                #endregion
                WriteToLog(origVm, "folder: " + CustomVmFolderMORvalue + " " + VmFolder_mor, LOGLEVEL_TWO);
               

                ManagedObjectReference resPool_mor = null; ManagedObjectReference resPool_mor_lvdr = null;
                // resPool_mor is null just above, so this branch runs. It takes the compute
                // resource's root pool and looks for a child pool named "Local DS-VDR Backup".
                if (resPool_mor == null || resourcePoolList.Find(p => p.Id == resPool_mor.Value) == null)
                {
                    resPool_mor = exportComputeResource.ResourcePool;
                    resPool_mor_lvdr = GetVimVcenter(origVm).FindChild(GetVimVcenter(origVm).RetrieveServiceContent(ServiceInstance).searchIndex, resPool_mor, "Local DS-VDR Backup");
                    // The child pool is created only on a DRS-enabled compute resource. Without
                    // one, the root pool is used.
                    if (exportComputeResource.DRSenabled)
                    {
                        if (resPool_mor_lvdr == null)
                        {
                            resPool_mor_lvdr = CreateResourcePool(origVm, resPool_mor, "Local DS-VDR Backup");      // if DRS enabled then create new RP
                        }
                    }
                    if (resPool_mor_lvdr == null)
                    {
                        resPool_mor_lvdr = resPool_mor;
                    }
                }
                else
                {
                    resPool_mor_lvdr = resPool_mor;
                }

                // For an incremental backup the vmx in the base container is registered: the
                // container followed by the source vmx's file name after its last "/".
                if (!string.IsNullOrEmpty(origVm.VmIncBaseContainer))
                {
                    // subsitute vmx in folder to register
                    vcPath = origVm.VmIncBaseContainer + origVm.Config.files.vmPathName.Substring(origVm.Config.files.vmPathName.LastIndexOf("/") + 1);
                    WriteToLog(origVm, "Trying to register target VM of incremental backup " + vcPath, LOGLEVEL_TWO);
                }
                else
                {
                    WriteToLog(origVm, "Trying to register the new virtual machine on " + vcPath, LOGLEVEL_TWO);
                }

                WriteToLog(origVm, "vmFolder: " + VmFolder_mor + ", resPool: " + resPool_mor_lvdr, LOGLEVEL_TWO);
                try { WriteToLog(origVm, "vmFolder: " + FolderListFull.Find(vf => vf.Id == VmFolder_mor.Value).Name, LOGLEVEL_TWO); }
                catch { }
                try { WriteToLog(origVm, "resPool: " + resourcePoolList.Find(vf => vf.Id == resPool_mor_lvdr.Value).Name, LOGLEVEL_TWO); }
                catch { }

                // catch and irgnore (!) incremental base VM reg task
                try
                {
                    // A VM in the target folder with the same name, or the same name plus "
                    // (orphaned)", is unregistered first, ignoring case, so the new registration
                    // can take the name. Any failure here is ignored.
                    foreach (VirtualMachine v in GetVmsInVc(VmFolder_mor))
                    {
                        if (v.Name.ToLower() == vcName.ToLower() || v.Name.ToLower() == (vcName + " (orphaned)").ToLower())
                        {
                            WriteToLog(origVm, "Register backup VM: Detected a VM '" + v.Name + "' with same name, trying to unregister...", LOGLEVEL_THREE);
                            if (v.Config == null)
                            {
                                v.Config = ((VirtualMachineConfigInfo)GetProperties(origVm, VirtualMachine.GetMOref(v.Value), new string[] { "config" }, null)[0]);
                            }
                            if (UnregisterVM(origVm, v.Config.files.vmPathName))
                            {
                                WriteToLog(origVm, "SUCCESS (Unregister existing VM with same name)", LOGLEVEL_THREE);
                            }
                        }
                    }
                }
                catch { }
                #region vappback
                VirtualApp regVapp = null;
                // Uses the first vApp that holds the VM: its existing backup vApp, else a new one,
                // else one found by name in vAppBackupList. If all of these are null, registration
                // falls back to folder and pool below.
                if (AllowBackupOfVapps)
                {
                    foreach (VirtualApp va in vAppList)
                    {
                        if (IsInVapp(va, origVm))
                        {
                            WriteToLog(origVm, "vapp: " + va.Name, LOGLEVEL_TWO);
                            if (va.BackupVapp == null)
                            {
                                regVapp = CreateVapp(origVm, exportHost, va.Name, VmFolder_mor, resPool_mor_lvdr);
                            }
                            else
                            {
                                regVapp = va.BackupVapp;
                            }
                            if (regVapp != null)
                            {
                                break;
                            }
                            else
                            {
                                regVapp = vAppBackupList.Find(vA_ => vA_.Name == "Local DS-VDR_" + va.Name + "_" + _backupGroup);
                            }
                            break;
                        }
                    }
                }
                #endregion
                #region registration
                if (regVapp != null)
                {
                    WriteToLog(origVm, "Registration on vApp... (" + regVapp + ")", LOGLEVEL_TWO);
                    // Registering into a vApp places the VM on the host of the resource pool that
                    // is the vApp's parent, not on exportHost.
                    _mor_task_reg = GetVimVcenter(origVm).RegisterChildVM_Task(VirtualApp.GetMOref(regVapp.Id), vcPath, vcName, HostSystem.GetMOref(FindHostSystem(resourcePoolList.Find(rP_ => rP_.Id == regVapp.Parent.Value)).Id));
                }
                else
                {
                    _mor_task_reg = GetVimVcenter(origVm).RegisterVM_Task(VmFolder_mor, vcPath, vcName, false, resPool_mor_lvdr, HostSystem.GetMOref(exportHost.Id));
                }
                #endregion
            }
            catch (Exception e)
            {
                string ErrBackupStatus = "FATAL ERROR: Registration of the backup virtual machine in vCenter failed. Reason: " + e;
                eLog.Add(origVm, 2, "Registration of the backup virtual machine in vCenter failed. Reason: " + e.Message);
                WriteToLog(origVm, ErrBackupStatus, EventLogEntryType.Error, 11, true);
                WriteToLog(origVm, "Folder: " + VcFolderName + "\r\nTarget Dir (vmx): " + vcPath + "\r\nName: " + vcName + "\r\nHost: " + exportHost.Name, LOGLEVEL_TWO);
                return null;
            }
            if (_mor_task_reg != null)
            {
                // The code reads the task values as [0] state, [1] fault and [2] result; on
                // success [2] is the new VM's reference.
                object[] regTaskVals = WaitForValuesVC(origVm, _mor_task_reg);

                if (regTaskVals[0].Equals(TaskInfoState.success))
                {
                    // Raises the count that register-host selection reads.
                    exportHost.RegisteredBackupsCount++;
                    WriteToLog(origVm, "SUCCESS (Register VM in vCenter)", LOGLEVEL_TWO);
                    ManagedObjectReference _mor_vm = (ManagedObjectReference)regTaskVals[2];
                    // The new VM's id is kept on the source VM as its incremental base for later
                    // runs.
                    origVm.BaseVMincBmorValue = _mor_vm.Value;
                    #region Fix dvPortGroup network issues for datastores on DVS
                    // Set only on success, so a null return means nothing was registered.
                    ExportHostNew = exportHost;
                    GetVirtualMachine(origVm);
                    if (origVm.Network != null)
                    {
                        foreach (ManagedObjectReference net in origVm.Network)
                        {
                            // if distr. virtual switch network then reconfigure each to exportHost: net.Value is 'key'
                            if (!net.Value.ToString().ToLower().Contains("group"))  // net.Value contains key
                            {
                                WriteToLog(origVm, "Fixing dvPortGroup - skipping network config: " + net.Value, LOGLEVEL_THREE);
                            }
                            else
                            {
                                foreach (VirtualEthernetCard vdev in FindEthernetDevicesForDVS(origVm, net)) // net.Value contains key: https://www.vmware.com/support/developer/vc-sdk/visdk41pubs/ApiReference/vim.dvs.PortConnection.html
                                {
                                    WriteToLog(origVm, "Found a DVS on the new virtual machine: " + vdev.deviceInfo.label, LOGLEVEL_THREE);
                                    VirtualMachineConfigSpec vmConfig = new VirtualMachineConfigSpec();
                                    VirtualDeviceConfigSpec spec = new VirtualDeviceConfigSpec();
                                    spec.operation = VirtualDeviceConfigSpecOperation.edit;
                                    spec.fileOperation = VirtualDeviceConfigSpecFileOperation.replace;
                                    spec.operationSpecified = true;
                                    ((VirtualEthernetCardDistributedVirtualPortBackingInfo)vdev.backing).port.portKey = "";
                                    spec.device = vdev;

                                    VirtualDeviceConfigSpec[] deviceChangeArr ={ spec };
                                    vmConfig.deviceChange = deviceChangeArr;
                                    try
                                    {
                                        regTaskVals = WaitForValuesVC(origVm, GetVimVcenter(origVm).ReconfigVM_Task(_mor_vm, vmConfig));
                                        if (regTaskVals != null && regTaskVals.Length > 0 && regTaskVals[0].Equals(TaskInfoState.success))
                                        {
                                            WriteToLog(origVm, "Reconfigured the DVS on the new virtual machine.", LOGLEVEL_THREE);
                                        }
                                        else
                                        {
                                            // When the task values are null this cast throws, and
                                            // the catch below logs it as a warning.
                                            LocalizedMethodFault fault = (LocalizedMethodFault)regTaskVals[1];
                                            WriteToLog(origVm, "WARNING: Could not reconfigure the DVS on the new virtual machine. " + fault.localizedMessage, LOGLEVEL_THREE);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        WriteToLog(origVm, "WARNING: Failed to reconfigure DVS settings: " + e.ToString(), LOGLEVEL_THREE);
                                        eLog.Add(origVm, 5, "Failed to reconfigure DVS settings.");
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    VirtualMachine v_new = new VirtualMachine(_mor_vm.Value); GetVirtualMachine(v_new);
                    // Order: snapshot the new VM, remove it from htVMsSnapshotted, rewrite its
                    // vmsd file, re-register it (ReRegisterVM may replace v_new through ref), then
                    // revert. Without memory backup the temporary snapshot is removed at the end.
                    if (AllowBackupOfVMsHavingSnapshot || AllowBackupOfVMmemory(origVm))
                    {
                        CreateSnapshot(v_new, QuiescingEnabled);
                        htVMsSnapshotted.Remove(v_new.Value);
                        FixVmsdFile(exportHost, origVm, null, origVm.Timestamp, true, AllowBackupOfVMmemory(origVm), origVm.Runtime.powerState == VirtualMachinePowerState.suspended);
                        ReRegisterVM(ref v_new, exportHost);
                        RevertTargetToLastestLVDRSnapshot(v_new, exportHost, true);
                        if (!AllowBackupOfVMmemory(origVm))
                        {
                            RemoveTempLVDRSnapshot(v_new);
                        }
                    }
                }
                else
                {
                    LocalizedMethodFault fault = (LocalizedMethodFault)regTaskVals[1];
                    string ErrBackupStatus = "FATAL ERROR: Registration of the backup virtual machine in vCenter failed. Reason: " + fault.localizedMessage;
                    eLog.Add(origVm, 2, "Registration of the backup virtual machine in vCenter failed. Reason: " + fault.localizedMessage);
                    WriteToLog(origVm, ErrBackupStatus, EventLogEntryType.Error, 11, true);
                }
            }
            else
            {
                WriteToLog(origVm, "FATAL ERROR: RegisterBackupVM failed to fetch the register-task in vCenter.", EventLogEntryType.Error, 11, true);
            }
            return ExportHostNew;
        }

        #region LVDR related methods
        /// <summary>
        /// File names and endings used for backup-folder deletion, with the success marker first.
        /// The longer endings such as "-flat.vmdk" come before ".vmdk".
        /// </summary>
        protected readonly string[] knownFilesDeletion = { 
                                                           "DSVDRsucc", 
                                                           "-ctk.vmdk", 
                                                           "-flat.vmdk", 
                                                           "-s",
                                                           ".vmdk", 
                                                           ".nvram", 
                                                           ".vmx", 
                                                           ".vmx.orig", 
                                                           ".vmxf", 
                                                           ".vmsd",
                                                           ".vmss", 
                                                           ".vmtx",				// templates
                                                           ".vdr", 
                                                           ".vmsn",
                                                           ".vmx~",
                                                           ".hlog",
                                                           ".vmtm", 				// template
                                                           ".vmem"					// memory backup files
					                                       };

        protected readonly string[] singleFilesToCopy = { 
                                                           ".vmx.orig", 
                                                           ".vmss", 
                                                           ".vmxf", 
                                                           ".vmtx", 
                                                           ".vmsd"
					                                       };
        
        /// <summary>
        /// File search specification for datastore browser
        /// </summary>
        private HostDatastoreBrowserSearchSpec esxspec = new HostDatastoreBrowserSearchSpec();
        /// <summary>
        /// File query flags
        /// </summary>
        private FileQueryFlags fileQflags = new FileQueryFlags();

        /// <summary>
        /// file that contains list of file in bob form queried by proxy (xml)
        /// </summary>
        protected string BOBFileName = "files.vdr";
        /// <summary>
        /// Main config file
        /// </summary>
        protected string ConfigFile = "conf.vdr";
        /// <summary>
        /// Config file generated by the proxy
        /// </summary>
        protected string BobConfigFile = "bobconf.vdr";

        /// <summary>
        /// Path/name of VCB instant restore wrapper script file 
        /// </summary>
        protected string LVDRVCBwrapperFilename = "VCBexportLVDR.bat";
        #endregion

        /// <summary>
        /// A 'long' running background worker to poll the task state of a global vCenter service task
        /// </summary>
        protected BackgroundWorker bwGlobalVCtaskStateChecker = new BackgroundWorker();
        protected long biggestVMsizeInMB = 10000L;
        protected int waitMultiplier = 1;
        protected string validBackupSetup_Message = "";

        /// <summary>
        /// Tracks the global vCenter task status VimApi.TaskInfoState (.success, .running etc.)
        /// </summary>
        protected ManagedObjectReference globalVCtaskState = null;
        protected bool proxiesInitiated = false;
        /// <summary>
        /// Indicates whether the vCenter has been selected as transportation target
        /// </summary>
        protected bool useVCenterForTransfer = false;
        protected bool sourceVMCloned = false;
        protected HostSystem exportToHost = null;
        #region fields
        protected bool disableIncrementalBackup = false;
        protected List<object> exportThreads = null;
        protected List<object> exportThreadsForwarded = null;
        protected bool parallelExport = false;
        protected VirtualMachine lastVMrun = null;
        #endregion


        #region query state and progress
        public const string SCHEDULED_RUN_SKIPPED_DUE_CONCURRENCY = "skipped0";
        #endregion

        protected bool isStopped = false;
        private int totalProgressStepsPerVM = 3;
        private int PROGRESS_STEP_0 = 1;
        private int PROGRESS_STEP_1 = 2;
        private int PROGRESS_STEP_2 = 3;
        #region Generations vmdk/vmx count deletion
        protected bool failSafeRotation = true; // 94602
        protected int excessVMs = -1;
        #endregion
        Hashtable MsDisabled = new Hashtable();

        Hashtable MsWarning = new Hashtable();
        Hashtable MsError = new Hashtable();
        Hashtable VMsOnSnapshot = new Hashtable();
        /// <summary>
        /// Candidate register hosts. An empty list together with a RegisterHost setting stops
        /// registration; writers lock on the list, and RegisterHostNames joins its names.
        /// </summary>
        List<HostSystem> htRegisterHostCount = new List<HostSystem>();
        private Hashtable m_mapSnapshotMemoryFilename = new Hashtable();

        #region state of a run
        protected string _VMvalueBackup;
        /// <summary>
        /// countOfRetries starts at 3, and SetCountOfWebServiceRetries replaces it from the group
        /// setting. VMGenerations is the fallback count that getGenerations passes on.
        /// </summary>
        protected int countOfRetries = 3, loginErrorVcenter = 0, VMGenerations = 0;
        protected long disabledBytesByDiskInKb = 0;
        protected double succRealTransferredMB = 0, succBackedUpMB_fullData = 0;
        protected bool skipSnapshotBackup = false;
        /// <summary>VMs (and physical machines' drives) of which disks were left out as disabled.</summary>
        protected Hashtable MsDisabledDisks = new Hashtable();
        /// <summary>The folder that marks a backup folder as complete.</summary>
        public const string VDR_SUCC_DIR = "DSVDRsucc";
        #endregion

        #region settings of the backup group
        LVDR_DataSet.HostsRow VcHostRow
        {
            // Queries the dataset again on each read. A group missing from BackupGroups makes
            // FindByName return null, and the read throws.
            get { return dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(_backupGroup).VcHost); }
        }

        public DataTable BackupGroups { get { return dp.DataSet.BackupGroups; } }
        public string BackupGroup { get { return _backupGroup; } }
        public string VcUser { get { return VcHostRow.UserName; } }
        /// <summary>The vCenter's password as stored (encrypted).</summary>
        public string VcPwd { get { return VcHostRow.Password; } }
        public string VcenterIP { get { return VcHostRow.Address; } }
        public string ExportFormat { get { return exportFormat; } }
        public bool RotateGenerationsMode { get { return failSafeRotation; } }
        public bool FirstDiskSpecified { get { return bFirstDiskOnly; } }

        /// <summary>The licensee named in the report; null when no licence is known.</summary>
        public string Company
        {
            get
            {
                try
                {
                    // Any exception, including having no licence, gives null.
                    return License.GetPurchasedLicense().GetCompany();
                }
                catch
                {
                    return null;
                }
            }
        }

        public bool HasSmartElements
        {
            // The group name is escaped before it goes into the filter, so a quote in the name
            // does not break the query.
            get { return dp.DataSet.SmartElements.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "'").Length > 0; }
        }

        /// <summary>"[ds] folder" for the snapshots of the group's VMs; null: each VM's own folder.</summary>
        public string CustomSnapshotDir { get { return GroupParameter(DataProvider.PARAMETERNAME_SNAPSHOTDIR); } }
        /// <summary>The VC folder setting, taken as the id of the folder for the backup VMs where one has it.</summary>
        public string CustomVmFolderMORvalue { get { return GroupParameter(DataProvider.PARAMETERNAME_VCFOLDERNAME); } }
        /// <summary>
        /// ?? replaces only null, so an empty setting stays empty and does not become the default.
        /// </summary>
        public string VcFolderName { get { return GroupParameter(DataProvider.PARAMETERNAME_VCFOLDERNAME) ?? DEFAULT_VDR_BACKUP_VMFOLDER; } }
        /// <summary>IPs of hosts not to export with, joined by ExportHostListDelimiter.</summary>
        public string DisabledExportHost { get { return GroupParameter(DataProvider.PARAMETERNAME_DISABLEDEXPORTHOST); } }
        /// <summary>A datacenter or cluster id, or host ids ("id__name") joined by ExportHostListDelimiter.</summary>
        public string RegisterHost { get { return GroupParameter(DataProvider.PARAMETERNAME_REGISTERHOST); } }
        /// <summary>
        /// Names in list order joined by ", "; an empty list gives "".
        /// </summary>
        public string RegisterHostNames { get { return String.Join(", ", htRegisterHostCount.ConvertAll(h => h.Name)); } }

        /// <summary>The newest proxy iso (lvdrepx*.iso) of the install folder; null when there is none.</summary>
        public string LatestProxyIsoFileName
        {
            get
            {
                try
                {
                    // Newest means the greatest file name in ordinal order, not the latest file
                    // date.
                    List<string> isos = new List<string>(Directory.GetFiles(Props.GetAppSettings("InstallDir"), "lvdrepx*.iso")).ConvertAll(Path.GetFileName);
                    isos.Sort(StringComparer.Ordinal);
                    return isos.Count > 0 ? isos[isos.Count - 1] : null;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Defaults: snapshots, vApps, early parallel runs and suppressed incremental backups are
        /// off when unset. The disk space check, vCenter registration and dangling thread handling
        /// are on.
        /// </summary>
        public bool AllowBackupOfVMsHavingSnapshot { get { return GroupFlag(DataProvider.PARAMETERNAME_ALLOWSNAPSHOTS, false); } }
        public bool AllowBackupOfVapps { get { return GroupFlag(DataProvider.PARAMETERNAME_BACKUPVAPP, false); } }
        public bool DiskSpaceCheckEnabled { get { return !GroupFlag(DataProvider.PARAMETERNAME_SKIP_DISKSPACE_CHECK, false); } }
        public bool EarlyParallelExecution { get { return GroupFlag(DataProvider.PARAMETERNAME_EARLYPARALLELEXEC, false); } }
        /// <summary>Drop an export thread that made no progress for long (RunBackup).</summary>
        public bool HandleDanglingSshThreads { get { return GroupFlag("handledanglingsshthreads", true); } }
        public bool RegisterVC { get { return GroupFlag(DataProvider.PARAMETERNAME_REGISTERVC, true); } }
        public bool SuppressIncrementalBackup { get { return GroupFlag(DataProvider.PARAMETERNAME_SUPPRESSINCB, false); } }
        /// <summary>Export jobs at a time per export host: 1, or the setting (2 unset) with parallel export.</summary>
        public int JobsPerExportHost { get { return parallelExport ? Math.Max(1, GroupNumber(DataProvider.PARAMETERNAME_JOBSPEREXPORTHOST, 2)) : 1; } }
        /// <summary>Incremental backups in a row before a full one is forced; unset: never.</summary>
        public int NewFullGenerationForcedAfter { get { return GroupNumber(DataProvider.PARAMETERNAME_NEWFULGENAFTER, int.MaxValue); } }
        public int VMretryCount { get { return GroupNumber(DataProvider.PARAMETERNAME_VM_RETRY_COUNT, 0); } }
        /// <summary>VMs at least this big (GB) start only on an export host with no job running; 0: off.</summary>
        public int CriticalVmSizeInGB { get { return GroupNumber(DataProvider.PARAMETERNAME_CRITICALVMSIZE, 0); } }
        /// <summary>The expected export speed (GB per minute, at least 1) that the wait limits are worked out from.</summary>
        public int ThroughputGBmin { get { return Math.Max(1, GroupNumber(DataProvider.PARAMETERNAME_THROUGHPUTGB, 1)); } }

        /// <summary>The group backs up VM memory, and the VM (when given) is in a state that has memory to back up.</summary>
        public bool AllowBackupOfVMmemory(VirtualMachine v)
        {
            // With v null only the group flag counts. A VM flagged SkipMemoryBackup gets false
            // even when the group enables it.
            return GroupFlag(DataProvider.PARAMETERNAME_BACKUPMEMORY, false) && (v == null || !v.SkipMemoryBackup);
        }

        protected void SetCountOfWebServiceRetries()
        {
            // 3 when the group has no setting.
            countOfRetries = GroupNumber(DataProvider.PARAMETERNAME_WEBSERVICERETRIES, 3);
        }

        /// <summary>
        /// The generations kept of the VM: maxGen of its backup item in the group (a physical machine's item
        /// is keyed by its address, the Name), else, for the clone of a VM, the VM's count (VMGenerations),
        /// else the group's Generations setting; at least 1.
        /// </summary>
        protected int getGenerations(VirtualMachine v)
        {
            // A physical machine's backup item is keyed by its Name. Any other VM's item is keyed
            // by its Value id.
            string id = v.Value != null && v.Value.StartsWith(VirtualMachine.PhysicalMachineIdent) ? v.Name : v.Value;
            return ItemGenerations(id, VMGenerations);
        }

        /// <summary>How many backup VMs of the VM stay registered in vCenter (GenerationsRegister, 1 unset).</summary>
        protected int getRegisterGenerationCount(VirtualMachine v)
        {
            // v does not change the result: the count is group-wide, and
            // UnregisterExceedingBackupVMs keeps one fewer than this.
            return GroupNumber(DataProvider.PARAMETERNAME_GENERATIONSREGISTER, 1);
        }
        #endregion

        #region VMs of the group
        /// <summary>
        /// Fills VMsInBackupGroup with the VMs of the group (null: this one): those named by its backup items
        /// (whole VM or single disks, included or excluded "-disk") and those its smart elements take in
        /// (listed in VirtualMachinesInBackupGroupBySmartElement, backup VMs left out). Disabled VMs stay in
        /// (RunBackup reports them). Each VM's datacenter goes to the map. For a run (log) each VM's
        /// incremental base is looked up.
        /// </summary>
        public void FetchVMsToBackup(string backupGroup, bool log)
        {
            backupGroup = backupGroup ?? _backupGroup;
            VMsInBackupGroup = new List<VirtualMachine>();
            _virtualMachinesInBackupGroupBySmartElement = new ArrayList();
            // Each row's ID is matched to a Value in vmList, and rows whose VM is not in the
            // inventory are skipped silently. The row's datacenter name is matched without regard
            // to case.
            foreach (LVDR_DataSet.BackupItemsRow r in dp.DataSet.BackupItems.Select("backupGroup='" + EscapeFilterValue(backupGroup) + "'"))
            {
                VirtualMachine v = vmList.Find(m => m.Value == r.ID);
                if (v != null && !VMsInBackupGroup.Contains(v))
                {
                    VMsInBackupGroup.Add(v);
                    AddVmDatacenter(v, datacenterList.Find(d => String.Equals(d.Name, r.datacenter, StringComparison.OrdinalIgnoreCase)));
                }
            }
            DataRow[] smart = dp.DataSet.SmartElements.Select("backupgroup='" + EscapeFilterValue(backupGroup) + "'");
            foreach (VirtualMachine v in vmList)
            {
                // Smart elements never pull in backup VMs (by name) or VMs already taken in. The
                // datacenter is found by walking up from the VM's parent folder.
                if (!VMsInBackupGroup.Contains(v) && !IsLVDRBackupVmName(v) && MatchSmartCriteria(backupGroup, v, smart))
                {
                    VMsInBackupGroup.Add(v);
                    _virtualMachinesInBackupGroupBySmartElement.Add(v.Value);
                    AddVmDatacenter(v, datacenterList.Find(d => IsBelow(d.Id, v.Parent, true)));
                }
            }
            if (log)
            {
                foreach (VirtualMachine v in VMsInBackupGroup)
                {
                    WriteToLog(null, "\t" + v.Name + (_virtualMachinesInBackupGroupBySmartElement.Contains(v.Value) ? " (smart element)" : ""), LOGLEVEL_TWO);
                    // Finding the incremental base happens only when log is true, so a
                    // listing-only call leaves BaseVMincBmorValue unchanged.
                    v.BaseVMincBmorValue = FindIncrementalBaseVM(v);
                }
            }
        }

        void AddVmDatacenter(VirtualMachine v, Datacenter d)
        {
            // A null datacenter leaves any earlier map entry for the VM in place.
            if (d != null)
            {
                currentDatacenterMap[v] = d;
            }
        }

        /// <summary>
        /// True when one of the rows (type, referenceKey: SmartElements or DisabledElements) takes in the VM:
        /// the VM itself, its host, cluster, datacenter, vApp, resource pool, VM or host folder (also deeper
        /// down), a datastore of its files, or a display-name pattern (* and ?, case ignored).
        /// </summary>
        public bool MatchSmartCriteria(string backupGroup, VirtualMachine v, DataRow[] elements)
        {
            // The first matching row decides, and rows with an unknown type never match.
            foreach (DataRow r in elements)
            {
                string key = r["referenceKey"].ToString();
                // DATACENTER goes through the folder walk because ParentOf leads from a VM folder
                // up to its datacenter. DATASTORE needs a datastore with the key id whose name
                // equals one of the VM's datastore URL names. DISPLAYNAMEMATCH turns "web*" into
                // "^web.*$", which matches "Web01"; "db?" matches "db1" but not "db12".
                bool match = r["type"].ToString() switch
            {
                DataProvider.VM or DataProvider.TEMPLATE => v.Value == key,
                DataProvider.HOST => v.Runtime != null && v.Runtime.host.Value == key,
                DataProvider.CLUSTER => IsInCluster(key, v),
                    DataProvider.DATACENTER or DataProvider.VMFOLDER => IsInVmFolder(key, v, true),
                    DataProvider.HOSTFOLDER => IsInHostFolder(key, v, true),
                    DataProvider.RESOURCEPOOL => IsInResourcePool(key, v, true),
                    DataProvider.VAPP => IsInVapp(vAppList.Find(a => a.Id == key), v),
                    DataProvider.DATASTORE => v.Config != null && v.Config.datastoreUrl != null && Array.Exists(v.Config.datastoreUrl, u => DatastoreList.Exists(d => d.Id == key && d.Name == u.name)),
                    DataProvider.DISPLAYNAMEMATCH => Regex.IsMatch(v.Name, "^" + Regex.Escape(key).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase),
                    _ => false
                };
                if (match)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when a disabled smart element of the group (a DisabledElements row with a type) takes in the VM.</summary>
        public bool IsSmartDisabled(VirtualMachine v, string backupGroup)
        {
            // Type<>'' keeps only typed rows, so plain disabled VM rows are not treated as smart
            // elements here.
            return MatchSmartCriteria(backupGroup, v, dp.DataSet.DisabledElements.Select("BackupGroup='" + EscapeFilterValue(backupGroup) + "' AND Type<>''"));
        }

        public bool IsSmartDisabled(VirtualMachine v)
        {
            return IsSmartDisabled(v, _backupGroup);
        }

        /// <summary>The parent of a folder, resource pool, vApp, compute resource or datacenter of the inventory.</summary>
        ManagedObjectReference ParentOf(string id)
        {
            // Lists are searched in a fixed order: VM folders, host folders, pools, vApps, compute
            // resources (through ParentHostFolder), then datacenters. An id found in none of them
            // gives null, which ends the walk in IsBelow.
            VmFolder f = folderListFull.Find(x => x.Id == id) ?? hostFolderList.Find(x => x.Id == id);
            ResourcePool p = resourcePoolList.Find(x => x.Id == id);
            VirtualApp a = vAppList.Find(x => x.Id == id);
            ComputeResource c = computeResourceList.Find(x => x.Id == id);
            Datacenter d = datacenterList.Find(x => x.Id == id);
            return f != null ? f.Parent : p != null ? p.Parent : a != null ? a.Parent : c != null ? c.ParentHostFolder : d != null ? d.Parent : null;
        }

        /// <summary>True when mor is the object id or, when recursive, lies below it.</summary>
        bool IsBelow(string id, ManagedObjectReference mor, bool recursive)
        {
            // The test starts with mor itself; without recursive only mor is compared. Example: a
            // VM in folder F1 under the datacenter's VM folder under datacenter D walks F1 → VM
            // folder → D, so it is below D.
            for (; mor != null; mor = recursive ? ParentOf(mor.Value) : null)
            {
                if (mor.Value == id)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsInResourcePool(string poolId, VirtualMachine v, bool recursive)
        {
            return IsBelow(poolId, v.ResourcePool, recursive);
        }

        public bool IsInVmFolder(string folderId, VirtualMachine v, bool recursive)
        {
            return IsBelow(folderId, v.Parent, recursive);
        }

        /// <summary>The VM's host sits (with its compute resource) in the host folder.</summary>
        public bool IsInHostFolder(string folderId, VirtualMachine v, bool recursive)
        {
            HostSystem s = v.Runtime == null ? null : GetVmHost(v);
            // The walk starts at the host folder that holds the host's compute resource, so the
            // compute resource id itself never matches.
            return s != null && IsBelow(folderId, ParentOf(s.Parent.Value), recursive);
        }

        public bool IsInCluster(string clusterId, VirtualMachine v)
        {
            return v.Runtime != null && IsInCluster(clusterId, GetVmHost(v));
        }

        public bool IsInVapp(VirtualApp a, VirtualMachine v)
        {
            // Starting from the VM's resource pool and walking up also finds vApps nested in other
            // vApps or pools.
            return a != null && IsBelow(a.Id, v.ResourcePool, true);
        }

        public bool IsInDatacenter(VmFolder f, Datacenter d)
        {
            return f != null && d != null && IsBelow(d.Id, VmFolder.GetMOref(f.Id), true);
        }

        public bool IsInDatacenter(HostSystem s, Datacenter d)
        {
            return s != null && d != null && IsBelow(d.Id, s.Parent, true);
        }

        /// <summary>A host of the datacenter mounts the datastore.</summary>
        public bool IsInDatacenter(Datastore ds, Datacenter d)
        {
            // True when any mounting host is in the datacenter. A mount whose host is not in
            // hostList counts as false.
            return ds.Hosts != null && Array.Exists(ds.Hosts, m => IsInDatacenter(hostList.Find(h => h.Id == m.key.Value), d));
        }

        public bool HasAccess(HostSystem s, Datastore ds)
        {
            return s != null && ds != null && ds.Hosts != null && Array.Exists(ds.Hosts, m => m.key.Value == s.Id);
        }
        #endregion

        #region paths and files
        /// <summary>"[ds] dir/vm.vmx" gives "vm.vmx".</summary>
        public string FindFileName(string path)
        {
            // Takes whichever comes later, the last "/" or the "]". "[ds] vm.vmx" has no slash, so
            // it cuts after "]" and trims to "vm.vmx".
            return path.Substring(Math.Max(path.LastIndexOf('/'), path.IndexOf(']')) + 1).Trim();
        }

        /// <summary>"[ds] dir/vm.vmx" gives "dir/vm.vmx", the path within the datastore.</summary>
        public string FindFilePath(string path)
        {
            // Without "]" IndexOf gives -1, so the whole path comes back with leading blanks
            // trimmed.
            return path.Substring(path.IndexOf(']') + 1).TrimStart();
        }

        /// <summary>"[ds] dir/vm_1.vmdk" gives "vm_1".</summary>
        public string FindFileBaseName(string path)
        {
            string name = FindFileName(path);
            // Only the last extension goes: "vm.vmx.orig" gives "vm.vmx". A name without a dot
            // comes back whole.
            return name.LastIndexOf('.') < 0 ? name : name.Substring(0, name.LastIndexOf('.'));
        }

        protected string SourceDatastore(VirtualMachine v)
        {
            return FindDatastoreName(v.Config.files.vmPathName);
        }

        /// <summary>Escapes the characters the ESX shell would read; * and ? stay wildcards.</summary>
        public string EscapeCharsSSH(string s)
        {
            // Puts a backslash before whitespace and shell characters. "my vm (1)" becomes "my\
            // vm\ \(1\)".
            return Regex.Replace(s, @"([\s()&;|<>'""`$!#\\\[\]{}])", @"\$1");
        }

        /// <summary>Escapes each part of a datastore path for a /folder URL.</summary>
        public string EscapeCharsUrl(string s)
        {
            // Slashes stay as separators: "my vm/a&b.iso" becomes "my%20vm/a%26b.iso".
            return String.Join("/", Array.ConvertAll(s.Split('/'), Uri.EscapeDataString));
        }

        /// <summary>Makes a name's wildcard characters (* ? [ ]) match any one character in a datastore search pattern.</summary>
        public string EscapeCharsPattern(string s)
        {
            // "vm[1]" becomes "vm?1?", which also matches the literal name in a search.
            return Regex.Replace(s, @"[*?\[\]]", "?");
        }

        /// <summary>
        /// The source disk's path with the controller, bus and unit before its file name
        /// ("vm/disk.vmdk" on SCSI 0:1 gives "vm/scsi0_1_disk.vmdk"): the name FixVmxFileLine gives the copy.
        /// </summary>
        protected string BuildTargetVmdkName(VirtualMachine v, string sourceFilePath, Disk disk)
        {
            // Any controller that is not IDE or SATA counts as SCSI. A path without "/" gives
            // index 0, so the prefix goes at the start.
            string bus = disk.Controller.IsIde ? "ide" : disk.Controller.IsSATA ? "sata" : "scsi";
            return sourceFilePath.Insert(sourceFilePath.LastIndexOf('/') + 1, bus + disk.Controller.BusNumber + "_" + disk.UnitNumber + "_");
        }

        protected long FreeDiskSpaceOnTargetKb(VirtualMachine v)
        {
            return FreeDiskSpaceOnTargetKb(null, v, false);
        }

        protected long FreeDiskSpaceOnTargetKb(VirtualMachine v, bool snapshotLocation)
        {
            return FreeDiskSpaceOnTargetKb(null, v, snapshotLocation);
        }

        protected long FreeDiskSpaceOnTargetKb(HostSystem s, VirtualMachine v)
        {
            return FreeDiskSpaceOnTargetKb(s, v, false);
        }

        /// <summary>
        /// Free kB on the backup datastore, or (snapshotLocation) on the one the VM's snapshot goes to: read
        /// with vmkfstools over SSH on a host not reached by the API only, else from the datastore's summary
        /// through vCenter; -1 when it cannot be read.
        /// </summary>
        protected long FreeDiskSpaceOnTargetKb(HostSystem s, VirtualMachine v, bool snapshotLocation)
        {
            // The snapshot location is the datastore of CustomSnapshotDir when that is set, else
            // the VM's source datastore.
            string name = !snapshotLocation ? BackupDatastore : String.IsNullOrEmpty(CustomSnapshotDir) ? SourceDatastore(v) : FindDatastoreName(CustomSnapshotDir);
            try
            {
                // SSH is used only when a host is given and it is not ESX 3.5 compatible. Every
                // other case reads through vCenter.
                if (s != null && !IsEsx35compatible(s))
                {
                    string output = "", error = "";
                    GetSSH(v, s).SendCommand("vmkfstools -P " + EscapeCharsSSH(VMFS_VOLUMES_DIR + name), ref output, ref error);
                    return CalcFreeSpaceInKb(output);
                }
                ManagedObjectReference ds = Datastore.GetMOref(DatastoreList.Find(d => d.Name == name).Id);
                // The refresh comes first so summary.freeSpace is current. Bytes are divided by
                // 1024 to give kB: 10,737,418,240 bytes gives 10,485,760 kB.
                GetVimVcenter(v).RefreshDatastore(ds);
                return long.Parse(GetProperties(v, ds, new string[] { "summary.freeSpace" })[0].ToString()) / 1024;
            }
            catch (Exception e)
            {
                // Callers must handle -1; a datastore name missing from DatastoreList also ends
                // here.
                WriteToLog(v, "WARNING: Failed to read the free space of " + name + ": " + e.Message, LOGLEVEL_THREE);
                return -1;
            }
        }
        #endregion

        #region backup flow
        /// <summary>
        /// Sets the vCenter custom field (an attribute of every VM, made when missing) of the VM. A fault of
        /// the vCenter reaches the caller.
        /// </summary>
        public void SetCustomField(string field, string value, string vmValue)
        {
            VimBinding vim = GetVimVcenter(null);
            ManagedObjectReference cfm = vim.RetrieveServiceContent(ServiceInstance).customFieldsManager;
            // A null field array counts as no fields. The definition is matched by exact name, and
            // a new one is made for the VirtualMachine type.
            CustomFieldDef def = Array.Find(GetProperties(null, cfm, new string[] { "field" })[0] as CustomFieldDef[] ?? new CustomFieldDef[0], f => f.name == field)
                                 ?? vim.AddCustomFieldDef(cfm, field, "VirtualMachine", null, null);
            vim.SetField(cfm, VirtualMachine.GetMOref(vmValue), def.key, value);
        }

        /// <summary>
        /// Commits (removes into the disks) the snapshots this program took of the VM since the given time;
        /// true when all went, and the VM then leaves htVMsSnapshotted.
        /// </summary>
        protected bool CommitSnapshotsStep(VirtualMachine v, DateTime since)
        {
            bool ok = true;
            try
            {
                List<VirtualMachineSnapshotTree> snapshots = new List<VirtualMachineSnapshotTree>();
                // Depth-first: children are collected before their parent, so removals run from
                // the leaves upward.
                void Collect(VirtualMachineSnapshotTree[] trees)
                {
                    foreach (VirtualMachineSnapshotTree t in trees ?? new VirtualMachineSnapshotTree[0])
                    {
                        Collect(t.childSnapshotList);
                        if (t.name.StartsWith(DataProvider.SNAPSHOT_NAME) && t.createTime >= since)
                        {
                            snapshots.Add(t);
                        }
                    }
                }
                VirtualMachineSnapshotInfo info = GetProperties(v, VirtualMachine.GetMOref(v.Value), new string[] { "snapshot" })[0] as VirtualMachineSnapshotInfo;
                Collect(info == null ? null : info.rootSnapshotList);
                foreach (VirtualMachineSnapshotTree t in snapshots)
                {
                    WriteToLog(v, "Committing snapshot '" + t.name + "' (" + t.createTime + ")", LOGLEVEL_TWO);
                    // removeChildren is false, so each call removes only that snapshot. Its
                    // children are already in the list ahead of it.
                    object[] result = WaitForValuesVC(v, GetVimVcenter(v).RemoveSnapshot_Task(t.snapshot, false, true, true));
                    // One failed removal makes the result false, but the loop goes on with the
                    // others.
                    ok &= result != null && TaskInfoState.success.Equals(result[0]);
                }
            }
            catch (Exception e)
            {
                WriteToLog(v, "ERROR: Committing snapshots failed: " + e.Message, LOGLEVEL_TWO);
                ok = false;
            }
            if (ok)
            {
                htVMsSnapshotted.Remove(v.Value);
            }
            return ok;
        }

        protected bool CommitAllSnapshots(VirtualMachine v)
        {
            // DateTime.MinValue takes in every snapshot whose name carries the program's prefix,
            // whatever its age.
            return CommitSnapshotsStep(v, DateTime.MinValue);
        }

        /// <summary>Collects the finished export threads; unless once, waits until none runs.</summary>
        protected void WaitForPendingBackupThreads(bool once)
        {
            while (true)
            {
                // Drains every thread that has finished before checking whether any are left.
                while (DetectFinishedExportThread())
                {
                }
                if (once || exportThreads.Count == 0)
                {
                    return;
                }
                // If no thread ever finishes, this loop does not return.
                Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
            }
        }

        /// <summary>Logs the vCenter's recent tasks on the VM vm.</summary>
        protected void PrintTasksForVM(VirtualMachine v, VirtualMachine vm)
        {
            try
            {
                // Only the task manager's recentTask list is read, and a task's info is skipped
                // when its entity is not vm.
                foreach (ManagedObjectReference task in GetProperties(v, GetVimVcenter(v).RetrieveServiceContent(ServiceInstance).taskManager, new string[] { "recentTask" })[0] as ManagedObjectReference[] ?? new ManagedObjectReference[0])
                {
                    TaskInfo info = (TaskInfo)GetProperties(v, task, new string[] { "info" })[0];
                    if (info.entity != null && info.entity.Value == vm.Value)
                    {
                        WriteToLog(v, "Task on the VM: " + info.descriptionId + " (" + info.state + ")", LOGLEVEL_TWO);
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNING: Failed to list the VM's tasks: " + e.Message, LOGLEVEL_THREE);
            }
        }

        /// <summary>Reports a disk left out of the backup (disabled or independent) and counts its size.</summary>
        protected void LogDisabledDisk(VirtualMachine v, Disk disk, int number)
        {
            WriteToLog(v, "Hard disk " + number + " (" + disk.Label + ") is not backed up (disabled or independent).", LOGLEVEL_TWO);
            eLog.Add(v, 6, "\r\n\tHard Disk " + number + "\r\n\tLabel: " + disk.Label + "\r\n\tSize: " + ConvertKbToGB(disk.CapacityInKB) + " GB\r\n\tStatus: DISABLED\r\n");
            // The lock keeps the running total right across parallel export threads. Each call
            // adds the disk's size again, while the VM is listed only once, by Value.
            lock (MsDisabledDisks)
            {
                disabledBytesByDiskInKb += disk.CapacityInKB;
                MsDisabledDisks[v.Value] = v;
            }
        }

        /// <summary>Reports the disks of an incremental backup with their changes; gives the changes' total in MB.</summary>
        protected double LogDisks(VirtualMachine v, List<Disk> disks)
        {
            double mb = 0;
            for (int i = 0; i < disks.Count; i++)
            {
                // kB divided by 1024: 1536 kB gives 1.5 MB. The disk numbers follow list position,
                // starting at 1.
                mb += disks[i].ChangesTransferredInKb / 1024.0;
                eLog.Add(v, 6, "\r\n\tHard Disk " + (i + 1) + "\r\n\tLabel: " + disks[i].Label + "\r\n\tSize: " + ConvertKbToGB(disks[i].CapacityInKB) + " GB\r\n\tStart Time: " + disks[i].IncBStart
                         + "\r\n\tEnd Time: " + disks[i].IncBEnd + "\r\n\tChanges: " + Math.Round(disks[i].ChangesTransferredInKb / 1024.0, 1) + " MB\r\n");
            }
            WriteToLog(v, "Changes transferred: " + Math.Round(mb, 1) + " MB", LOGLEVEL_TWO);
            return mb;
        }
        #endregion

        #region proxies and vCenter objects
        /// <summary>
        /// The IP of a deployed export proxy on the host that no running export uses; null when there is none.
        /// Without proxy deployment (no ProxyGroup rows) the host's own IP: its session carries the data.
        /// </summary>
        protected string ProxyAvailable(HostSystem s)
        {
            // An empty ProxyGroup table means no proxies are deployed, so the host's own IP is
            // given.
            if (dp.DataSet.ProxyGroup.Rows.Count < 1)
            {
                return GetIp(s);
            }
            foreach (VirtualMachine proxy in exportProxiesIncB)
            {
                string ip = GetProxyIp(proxy);
                // Each export thread entry is a List<object> whose first item is a List<object>
                // holding the exported VM first. A proxy is free when no running export uses its
                // ProxyIp.
                if (proxy.Runtime.host.Value == s.Id && !String.IsNullOrEmpty(ip)
                        && !exportThreads.Exists(t => ((VirtualMachine)((List<object>)((List<object>)t)[0])[0]).ProxyIp == ip))
                {
                    return ip;
                }
            }
            return null;
        }

        /// <summary>Powers off and deletes the run's export proxies and frees their IPs.</summary>
        protected void DestroyProxies()
        {
            foreach (VirtualMachine proxy in exportProxiesIncB)
            {
                string ip = GetProxyIp(proxy);
                // An IP is freed only when its proxy was actually destroyed. The list below is
                // cleared in every case.
                if (DestroyProxyVMvCenter(GetVirtualMachine(proxy)) && ip != null && IPaddressesProxyGlobal != null)
                {
                    lock (IPaddressesProxyGlobal)
                    {
                        IPaddressesProxyGlobal.Remove(ip);
                    }
                }
            }
            exportProxiesIncB.Clear();
        }

        /// <summary>Puts the install folder's newest proxy iso into the datastore's lvdrepx folder (HTTP PUT through vCenter).</summary>
        protected bool UploadLatestProxyIso(Datacenter d, string datastoreName)
        {
            string iso = LatestProxyIsoFileName;
            if (iso == null)
            {
                return false;
            }
            try
            {
                VimBinding vim = GetVimVcenter(null);
                // The service URL loses its last path part and gets "/folder/lvdrepx/" plus the
                // iso name. The datacenter and datastore go in as escaped query values, and the
                // vCenter session cookie authenticates the PUT.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(vim.Url.Substring(0, vim.Url.LastIndexOf("/")) + "/folder/lvdrepx/" + EscapeCharsUrl(iso)
                                         + "?dcPath=" + Uri.EscapeDataString(d.Name) + "&dsName=" + Uri.EscapeDataString(datastoreName));
                request.Method = "PUT";
                request.CookieContainer = vim.CookieContainer;
                using (Stream upload = request.GetRequestStream())
                {
                    using (FileStream file = File.OpenRead(Props.GetAppSettings("InstallDir") + iso))
                    {
                        file.CopyTo(upload);
                    }
                }
                // Reading the response finishes the upload. A failed status raises a WebException,
                // which gives false.
                request.GetResponse().Close();
                WriteToLog(null, "Uploaded proxy iso " + iso + " to " + datastoreName, LOGLEVEL_TWO);
                return true;
            }
            catch (Exception e)
            {
                WriteToLog(null, "WARNING: Failed to upload proxy iso " + iso + " to " + datastoreName + ": " + e.Message, LOGLEVEL_TWO);
                return false;
            }
        }

        /// <summary>Makes a resource pool below parent; null when that fails.</summary>
        protected ManagedObjectReference CreateResourcePool(VirtualMachine v, ManagedObjectReference parent, string name)
        {
            try
            {
                ManagedObjectReference pool = GetVimVcenter(v).CreateResourcePool(parent, name, CreateResourceConfigSpec());
                // Added to the local list so later lookups find the pool without reloading the
                // inventory.
                resourcePoolList.Add(new ResourcePool(pool.Value) { Name = name, Parent = parent });
                WriteToLog(v, "Created resource pool '" + name + "'", LOGLEVEL_TWO);
                return pool;
            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNING: Failed to create resource pool '" + name + "': " + e.Message, LOGLEVEL_TWO);
                return null;
            }
        }

        /// <summary>Makes a VM folder below parent; null when that fails.</summary>
        protected ManagedObjectReference CreateVmFolder(VirtualMachine v, ManagedObjectReference parent, string name)
        {
            try
            {
                ManagedObjectReference folder = GetVimVcenter(v).CreateFolder(parent, name);
                // Added to folderListFull for the same reason, so the folder checks in
                // registration see it at once.
                folderListFull.Add(new VmFolder(folder.Value) { Name = name, Parent = parent });
                WriteToLog(v, "Created VM folder '" + name + "'", LOGLEVEL_TWO);
                return folder;
            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNING: Failed to create VM folder '" + name + "': " + e.Message, LOGLEVEL_TWO);
                return null;
            }
        }

        /// <summary>
        /// Makes the vApp that holds the backups of a vApp's VMs ("Local DS-VDR_" + vApp + "_" + group) in the
        /// pool and folder, and sets it as the vApp's BackupVapp; null when that fails.
        /// </summary>
        protected VirtualApp CreateVapp(VirtualMachine v, HostSystem s, string vAppName, ManagedObjectReference folder, ManagedObjectReference pool)
        {
            string name = "Local DS-VDR_" + vAppName + "_" + _backupGroup;
            try
            {
                VirtualApp backupVapp = new VirtualApp(GetVimVcenter(v).CreateVApp(pool, name, CreateResourceConfigSpec(), new VAppConfigSpec(), folder).Value) { Name = name, Parent = pool };
                vAppBackupList.Add(backupVapp);
                // Every vApp of that name gets the new BackupVapp, not only the one asked for.
                vAppList.FindAll(a => a.Name == vAppName).ForEach(a => a.BackupVapp = backupVapp);
                WriteToLog(v, "Created vApp '" + name + "' for the backups on " + s.Name, LOGLEVEL_TWO);
                return backupVapp;
            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNING: Failed to create vApp '" + name + "': " + e.Message, LOGLEVEL_TWO);
                return null;
            }
        }
        #endregion

        #region VCB proxies
        /// <summary>A drive ("X: size / free GB") a VCB proxy can export to: any but the letters kept for mounting.</summary>
        public static bool IsValidVCBdrive(string disk)
        {
            // Only the first two characters are compared: "D: 100 / 50 GB" gives "D:", which is
            // valid unless it is in driveLettersAvailable.
            return disk != null && Regex.IsMatch(disk, "^[A-Za-z]:") && Array.IndexOf(driveLettersAvailable, disk.Substring(0, 2).ToUpper()) < 0;
        }

        /// <summary>The VMware Consolidated Backup products installed on the proxy (read over WMI), each after "-- ".</summary>
        public string FetchVCBexportVersion(string host, string user, string password)
        {
            // Uses the given credentials for the remote WMI namespace. With no matching product
            // the result is an empty string.
            ManagementScope scope = new ManagementScope(@"\\" + host + @"\root\cimv2", new ConnectionOptions { Username = user, Password = password });
            string versions = "";
            foreach (ManagementObject product in new ManagementObjectSearcher(scope, new ObjectQuery("select Name, Version from Win32_Product where Name like '%Consolidated Backup%'")).Get())
            {
                versions += "-- " + product["Name"] + " " + product["Version"];
            }
            return versions;
        }

        /// <summary>Runs a command of the Windows command line (cmd /c) and gives its output.</summary>
        protected string RunWindowsCommandLineCommand(VirtualMachine v, string command, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("cmd.exe", "/c " + command + " " + arguments)
            {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true, StandardOutputEncoding = VCBconsoleTextEndcoding
            };
            using (Process p = Process.Start(info))
            {
                // The output is all of standard output followed by all of standard error, not
                // interleaved. The exit code is only logged.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                WriteToLog(v, command + " " + arguments + ": exit code " + p.ExitCode, LOGLEVEL_THREE);
                return output;
            }
        }
        #endregion
    }

    /// <summary>The network settings of an export proxy, from its ProxyGroup row.</summary>
    public class ProxyNetConfig
    {
        public IPAddress Ip, NetMask, Gateway;
        public string Network, Datastore;
    }

    /// <summary>Event ids of the Windows event log entries.</summary>
    public enum LVDREventlogIDs { CLONE = 14, MSGS = 15 }

    public enum eidlog { SendAndLogErrorDS = 16 }
}
