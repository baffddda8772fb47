/*
 * Decides whether one VM can get an incremental backup onto its existing backup VM, and carries it
 * out when it can. The method first sets up an Incremental helper from both hosts' credentials and
 * finds the backup VM in vCenter. It then locks the backup container, checks the backup VM's
 * state, and re-registers it on the export host when needed. After that it classifies the disk
 * changes, copies them, and handles generations. A false return abandons the incremental path, and
 * each such exit that logs a reason says a new full backup starts. A true return means the run was
 * handled, whether it succeeded or was deferred to the next schedule. Along the way the method
 * updates shared state: VMtoBackup's base reference and container, the vmList container path,
 * backupVMsList, the status custom field and eLog.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

using Vim25Api;

using Seldara.LVDR.DB;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {

        /// <summary>
        /// Returns false only where the incremental chain cannot be continued. Every other outcome
        /// returns true, including errors that wait for the next schedule; the general catch also
        /// ends in true. currentBackupStartTime is not read in this body.
        /// </summary>
        protected bool ExportIncremental(VirtualMachine VMtoBackup, HostSystem exportHostSystem, List<Disk> diskListBackupOrig, DateTime currentBackupStartTime)
        {
            // Holds the reference of the datacenter that contains the export host, not of the host
            // itself. It is passed later as the location for deleting the success marker.
            var exportHostSystemMor = Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id);

            // The current host is the one the source VM runs on now, found by matching its runtime
            // host value against the cached host list.
            HostSystem currentHostSystem = hostList.Find(ds => ds.Id == VMtoBackup.Runtime.host.Value);

            // Declared outside the try so that the finally block can delete the helper's temporary
            // files on every exit once it exists.
            Incremental incremental = null;
            List<Disk> diskListBackup = new List<Disk>();
            try
            {
                // Both the export host and the host now running the VM must give a connection. If
                // either is missing, the method returns true so that the VM is tried again at the
                // next schedule instead of falling back to a full backup.
                if (GetVim(VMtoBackup, exportHostSystem) != null && GetVim(VMtoBackup, currentHostSystem) != null)
                {
                    // The database rows supply the user names and encrypted passwords that the
                    // Incremental helper needs for each host.
                    Seldara.LVDR.DB.LVDR_DataSet.HostsRow lvDRHostCurrentHost = FindByAddress(GetIp(currentHostSystem));
                    Seldara.LVDR.DB.LVDR_DataSet.HostsRow lvDRHostExportHost = FindByAddress(GetIp(exportHostSystem));
                    WriteToLog(VMtoBackup, "\r\n------ Incremental init args -------\r\n" +
                        "Current host: \t" + currentHostSystem.Name + " (" + GetIp(currentHostSystem) + ", " + currentHostSystem.Config.product.fullName + ")\r\n" +
                        "Target host: \t" + exportHostSystem.Name + " (" + GetIp(exportHostSystem) + ", " + exportHostSystem.Config.product.fullName + ")\r\n" +
                        "Proxy: " + VMtoBackup.ProxyIp, LOGLEVEL_TWO);

                    foreach (Disk d in diskListBackupOrig)
                    {
                        // Disks with any other backing type always pass this test. Flat version 2
                        // disks pass only in "persistent" mode, so disks in the independent modes
                        // are left out of the incremental set.
                        if (!(d.Backing is VirtualDiskFlatVer2BackingInfo) || ((VirtualDiskFlatVer2BackingInfo)d.Backing).diskMode == "persistent")
                        {
                            if (!d.Disabled) // not disks with PersistenceEnabled = 0
                            {
                                // Only diskListBackup goes to the helper. diskListBackupOrig stays
                                // the full list and later receives the results copied back from
                                // diskListBackup.
                                diskListBackup.Add(d);
                                WriteToLog(VMtoBackup, "disk to backup (incB): " + d.Label + " s: " + d.baseFileSource + " t: " + d.baseFileTarget, LOGLEVEL_THREE);
                            }
                        }
                    }
                    // The helper gets both host addresses, both credential pairs, the export
                    // datacenter reference and a vCenter connection. The steps below depend on its
                    // calls running in order: InitSource, then InitTarget, then FetchLogFile, then
                    // FetchCompleteDiskList.
                    incremental = new Incremental(mainTimestamp, VMtoBackup, GetIp(currentHostSystem), GetIp(exportHostSystem), currentHostSystem, exportHostSystem, dp, _backupGroup,
                        diskListBackup, _fullLogPath, _fullLogPathTemp, lvDRHostCurrentHost.UserName, Decrypt(lvDRHostCurrentHost.Password, false), lvDRHostExportHost.UserName,
                        Decrypt(lvDRHostExportHost.Password, false), exportHostSystemMor, GetVimVcenter(VMtoBackup));
                }
                else
                {
                    WriteToLog(VMtoBackup, "Incremental backup failed: Could not connect to export host. Retry at next schedule.", LOGLEVEL_TWO);
                    eLog.Add(VMtoBackup, 2, "Failed to connect ESX");
                    return true;
                }

                // A failed source initialisation counts as temporary and returns true, so no full
                // backup is forced by it.
                if (!incremental.InitSource(VMtoBackup.ProxyIp))
                {
                    WriteToLog(VMtoBackup, "Incremental backup failed: Could not initialize. Retry at next schedule.", LOGLEVEL_TWO);
                    eLog.Add(VMtoBackup, 2, "Could not initialize (incremental)");
                    return true;
                }

                VirtualMachine vmIncBtargetVcenter = null;

                WriteToLog(VMtoBackup, "IncVmBase: " + VMtoBackup.BaseVMincBmorValue, LOGLEVEL_TWO);
                // An empty base reference has not yet ruled out an earlier backup.
                // FindIncrementalBaseVM gets a chance to recover the reference before the method
                // decides that no chain exists.
                if (string.IsNullOrEmpty(VMtoBackup.BaseVMincBmorValue))  // full case, retry detection over log file
                {
                    VMtoBackup.BaseVMincBmorValue = FindIncrementalBaseVM(VMtoBackup);
                    WriteToLog(VMtoBackup, "IncVmBase (retry): " + VMtoBackup.BaseVMincBmorValue, LOGLEVEL_TWO);
                }
                if (!string.IsNullOrEmpty(VMtoBackup.BaseVMincBmorValue))  // existing bkp, fetch obj details
                {
                    // The result is null when no base reference exists or the VM cannot be
                    // fetched. Either case leads into the branch below that gives up the
                    // incremental path.
                    vmIncBtargetVcenter = FetchIncrementalBaseVMfromVcenter(VMtoBackup);
                }
                //Check the concurrency state of the VM
                if (vmIncBtargetVcenter == null)  // target VM not found (registered on vcenter)
                {
                    // A count above zero means earlier backup generations exist but their VM
                    // cannot be found in vCenter. The chain cannot be trusted, so a full backup is
                    // forced. With a count of zero there is no earlier backup, so a full backup
                    // is started as well.
                    if (VMtoBackup.IncrementalBaseVMcount > 0)
                    {
                        WriteToLog(VMtoBackup, "WARNING: Consistency state of previous backup is unknown: Target VM not registered in vCenter (not valid " + VMtoBackup.IncrementalBaseVMcount + "). Starting new full backup.", LOGLEVEL_TWO);
                        eLog.Add(VMtoBackup, 5, "Consistency state of previous backup is unknown: Target VM not registered in vCenter (not valid " + VMtoBackup.IncrementalBaseVMcount + "). Starting new full backup.");
                        return false;
                    }
                    return false;
                }
                else
                {
                    //check if protection snapshot is present
                    if (incremental.GetLVDRProtectionSnapshot(null, VirtualMachine.GetMOref(vmIncBtargetVcenter.Value)) == null) // null cause host must be the one the vm is registered on
                    {
                        WriteToLog(VMtoBackup, "WARNING: Consistency state of previous backup is unknown: Failed to detect protection snapshot. Starting new full backup.", LOGLEVEL_TWO);
                        eLog.Add(VMtoBackup, 5, "Consistency state of previous backup is unknown: Failed to detect protection snapshot. Starting new full backup.");
                        return false;
                    }
                    WriteToLog(VMtoBackup, "VMincBase vmx path: " + vmIncBtargetVcenter.Config.files.vmPathName, LOGLEVEL_TWO);
                    // Keeps the datastore path up to and including the last slash, so "[ds1]
                    // vm/vm.vmx" becomes "[ds1] vm/". A path with no slash gives -1 + 1 = 0 and an
                    // empty container.
                    VMtoBackup.VmIncBaseContainer = vmIncBtargetVcenter.Config.files.vmPathName.Substring(
                        0, vmIncBtargetVcenter.Config.files.vmPathName.LastIndexOf("/") + 1);

                    //build/lock local dsvdr containers to avoid conflicts
                    WriteToLog(VMtoBackup, "Checking for target lock: " + VMtoBackup.VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK", LOGLEVEL_TWO);
                    // The lock is a directory inside the backup container. If it already exists,
                    // another run holds the container, and this VM is skipped with status "locked"
                    // and a true return.
                    if (FindFileOrDirectory(VMtoBackup, VMtoBackup.VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK/", false)) // check for already existing lock
                    {
                        WriteToLog(VMtoBackup, "ERROR: Detected lock file in target VM container. VM is skipped and retried at next schedule.", EventLogEntryType.Error, 123, true);
                        eLog.AddError(VMtoBackup, "Target dir is locked by another Local DS-VDR thread. VM is skipped and retried at next schedule.");
                        eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                        SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: backup is locked)", VMtoBackup.Value); return true;
                    }
                    // The lock directory is created through the export host's file manager. Any
                    // exception here is reported as a failed lock, and the method returns true
                    // without touching the backup.
                    try // take the lock on target
                    {
                        Vim25Api.ManagedObjectReference targetDCmor = Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id);
                        WriteToLog(VMtoBackup, "Trying to create target lock: " + VMtoBackup.VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK" + " dc: " + targetDCmor, LOGLEVEL_TWO);
                        GetVim(VMtoBackup, exportHostSystem).MakeDirectory(GetVim(VMtoBackup, exportHostSystem).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, VMtoBackup.VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK", GetDefaultDatacenter(), false, false);
                    }
                    catch (Exception e)
                    {
                        WriteToLog(VMtoBackup, "ERROR: Failed to create target lock: " + e.ToString(), LOGLEVEL_TWO);
                        eLog.AddError(VMtoBackup, "Failed to lock target VM container.");
                        eLog.Add(VMtoBackup, 6, "Failed to lock target VM container.");
                        return true;
                    }
                    WriteToLog(VMtoBackup, "SUCCESS (VM ready for incr. backup)", LOGLEVEL_TWO);

                    //fetch VMincBase's power state on the changing node
                    vmIncBtargetVcenter.Runtime = (VirtualMachineRuntimeInfo)GetProperties(VMtoBackup, VirtualMachine.GetMOref(vmIncBtargetVcenter.Value), new[] {
                        "runtime"
                    }, null)[0];

                    // A powered-on backup VM must not be changed, so the run is deferred rather
                    // than turned into a full backup.
                    if (vmIncBtargetVcenter.Runtime.powerState == VirtualMachinePowerState.poweredOn)
                    {
                        WriteToLog(VMtoBackup, "ERROR: Backup VM is powered-on. Backup will be tried at next schedule.", EventLogEntryType.Error, 123, true);
                        eLog.AddError(VMtoBackup, "Backup VM is powered-on.");
                        eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                        SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: backup is powered on)", VMtoBackup.Value); return true;
                    }
                    // Any connection state other than connected, such as disconnected or orphaned,
                    // also defers the run to the next schedule.
                    if (vmIncBtargetVcenter.Runtime.connectionState != VirtualMachineConnectionState.connected)
                    {
                        WriteToLog(VMtoBackup, "ERROR: Backup VM is currently unavailable: " + vmIncBtargetVcenter.Runtime.connectionState, EventLogEntryType.Error, 123, true);
                        eLog.AddError(VMtoBackup, "Backup VM is currently unavailable.");
                        eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                        SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: backup is unavailable)", VMtoBackup.Value); return true;
                    }

                    //check if we have reached maximum of possible generations per ideal chain
                    if (!incremental.InitTarget(vmIncBtargetVcenter))
                    {
                        WriteToLog(VMtoBackup, "WARNING: Failed to init Incremental to check count of max incremental generations reached...", LOGLEVEL_TWO);

                    }
                    else  // successfully fetched snapshot tree
                    {
                        // When the chain length reaches the limit, a full backup starts a new
                        // chain. For example, with NewFullGenerationForcedAfter at 10, a chain
                        // count of 10 or more returns false.
                        if (incremental.DisplaySnapshotChainTarget() >= NewFullGenerationForcedAfter)
                        {
                            WriteToLog(VMtoBackup, "Count of max incremental generations reached. Starting new full backup.", LOGLEVEL_TWO);
                            return false;
                        }
                    }

                    if (backupVMsList.Find(vb => vb.Value == vmIncBtargetVcenter.Value) != null) // found target VM in backup vm list
                    {
                        // remove this target VM from the list to avoid multiple copies of this
                        // origin VM getting returned while searching
                        backupVMsList.Remove(backupVMsList.Find(vb => vb.Value == vmIncBtargetVcenter.Value));
                    }

                    // Re-registration is needed only when the backup VM is registered on a host
                    // other than the export host. The snapshots on that VM belong to the host it
                    // is registered on.
                    if (vmIncBtargetVcenter.Runtime.host.Value != exportHostSystem.Id)
                    {
                        WriteToLog(VMtoBackup, "Reregister target VM required...", LOGLEVEL_TWO);

                        //unregister snapshot-state target VM (registered on old host, snapshots refer to state on this host)
                        if (!UnregisterVMvCenter(VMtoBackup, VirtualMachine.GetMOref(vmIncBtargetVcenter.Value)))
                        {
                            WriteToLog(VMtoBackup, "ERROR: Target VM could not be unregistered (reregister). Backup will be tried at next schedule.", LOGLEVEL_TWO);
                            eLog.AddError(VMtoBackup, "Target VM could not be unregistered (reregister).");
                            eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                            return true; //failed
                        }

                        //register VMincBase in export host environment
                        Vim25Api.ManagedObjectReference targetResPoolMor = null;
                        // The export host's parent is the compute resource whose root resource
                        // pool and DRS flag decide where the VM is registered.
                        ComputeResource targetComputeResource = computeResourceList.Find(crr => crr.Id == exportHostSystem.Parent.Value);

                        WriteToLog(VMtoBackup, targetComputeResource + " " + computeResourceList.Count + " " + exportHostSystem.Parent.Value, LOGLEVEL_TWO);

                        //search for "Local DS-VDR Backup" resPool in target compRes on vcenter
                        targetResPoolMor = GetVimVcenter(VMtoBackup).FindChild(GetVimVcenter(VMtoBackup).RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex, targetComputeResource.ResourcePool, "Local DS-VDR Backup");
                        // A "Local DS-VDR Backup" pool is created only when DRS is enabled.
                        // Without DRS and with no existing pool, the root pool is used.
                        if (targetComputeResource.DRSenabled && targetResPoolMor == null)
                        {
                            targetResPoolMor = CreateResourcePool(VMtoBackup, targetComputeResource.ResourcePool, "Local DS-VDR Backup");
                        }
                        if (targetResPoolMor == null)
                        {
                            WriteToLog(VMtoBackup, "Local DS-VDR Backup resource pool not created. Using root resource pool instead", LOGLEVEL_TWO);
                            targetResPoolMor = targetComputeResource.ResourcePool;
                        }

                        //search for "Local DS-VDR Backup" destVM folder on vcenter
                        Vim25Api.ManagedObjectReference registerVMinVMFolder = null;
                        // The custom folder is used only when it is set and lies in the export
                        // host's datacenter. Otherwise the search falls back to a folder named
                        // "Local DS-VDR Backup" there, and creates that folder if it is missing.
                        if (!String.IsNullOrEmpty(CustomVmFolderMORvalue) &&
                            folderListFull.Find(vf => vf.Id == CustomVmFolderMORvalue && IsInDatacenter(vf, FindDatacenter(exportHostSystem))) != null)
                        {
                            registerVMinVMFolder = VmFolder.GetMOref(folderListFull.Find(vf => vf.Id == CustomVmFolderMORvalue && IsInDatacenter(vf, FindDatacenter(exportHostSystem))).Id);
                        }
                         if (registerVMinVMFolder == null && folderListFull.Find(vf => vf.Name == "Local DS-VDR Backup" && IsInDatacenter(vf, FindDatacenter(exportHostSystem))) != null)
                        {
                            registerVMinVMFolder = VmFolder.GetMOref(folderListFull.Find(vf => vf.Name == "Local DS-VDR Backup" && IsInDatacenter(vf, FindDatacenter(exportHostSystem))).Id);
                        }
                        if (registerVMinVMFolder == null) // vmfolder not found in target
                        {
                            registerVMinVMFolder = CreateFolderInVC(FindDatacenter(exportHostSystem), "Local DS-VDR Backup", VMtoBackup);
                        }
                        WriteToLog(VMtoBackup, "resPool: " + targetResPoolMor + ", compres: " + targetComputeResource + ", folder: " + registerVMinVMFolder + " cRefFolder: " + CustomVmFolderMORvalue + " dsC: " + FindDatacenter(exportHostSystem).Name, LOGLEVEL_THREE);

                        //retry if failed
                        object[] regVMresults = null;
                        // Registration is tried at most three times, and each exception is
                        // followed by a 10 second pause. If all three attempts throw, about 30
                        // seconds pass and regVMresults is still null.
                        for (var retryCount = 0; retryCount < 3; retryCount++)
                        {
                            try
                            {
                                // register vm on target
                                regVMresults = WaitForValuesVC(VMtoBackup, GetVimVcenter(VMtoBackup).RegisterVM_Task(registerVMinVMFolder, vmIncBtargetVcenter.Config.files.vmPathName,
                                    vmIncBtargetVcenter.Name, false, targetResPoolMor, HostSystem.GetMOref(exportHostSystem.Id)));
                                break;
                            }
                            catch (Exception e)
                            {
                                WriteToLog(VMtoBackup, "WARNING: Caught exception at RegisterVM_Task: " + e.ToString(), LOGLEVEL_THREE);
                                System.Threading.Thread.Sleep(10 * 1000);
                            }
                        }

                        // The code reads index 0 of the task results as the task state, index 1 as
                        // the fault message on failure, and index 2, when present, as the
                        // reference of the newly registered VM.
                        if (regVMresults == null || !regVMresults[0].Equals(TaskInfoState.success)) // register task failed
                        {
                            WriteToLog(VMtoBackup, "ERROR: Failed to register target VM: " + (regVMresults == null ? "every attempt raised an exception" : ((Vim25Api.LocalizedMethodFault)(regVMresults[1])).localizedMessage), EventLogEntryType.Error, 123, true);
                            eLog.AddError(VMtoBackup, "Failed to (re-)register target VM.");
                            eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                            SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: failed to register on export host)", VMtoBackup.Value); return true;
                        }
                        // When the results include the new reference, the VM object is fetched
                        // again so that its host and snapshot data match the new registration.
                        if (regVMresults.Length > 2)
                        {
                            WriteToLog(VMtoBackup, "SUCCESS (" + ((Vim25Api.ManagedObjectReference)(regVMresults[2])).Value + ")", LOGLEVEL_TWO);
                            vmIncBtargetVcenter.Value = ((Vim25Api.ManagedObjectReference)(regVMresults[2])).Value;
                            vmIncBtargetVcenter = GetVirtualMachine(vmIncBtargetVcenter); //update host, snapinfo
                        }
                        else
                        {
                            // Without a returned reference, the new VM is looked up by its vmx
                            // datastore path in the export datacenter.
                            string mor2 = GetVimVcenter(VMtoBackup).FindByDatastorePath(GetVimVcenter(VMtoBackup).
                                RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex,
                                Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id), vmIncBtargetVcenter.Config.files.vmPathName).Value;
                            WriteToLog(VMtoBackup, "SUCCESS (" + mor2 + ")", LOGLEVEL_TWO);
                            vmIncBtargetVcenter.Value = mor2;
                        }
                        // The new reference is stored on the source VM so that later steps, such
                        // as setting the annotation after an incremental copy, address the
                        // re-registered backup VM.
                        VMtoBackup.BaseVMincBmorValue = vmIncBtargetVcenter.Value;
                    }

                    WriteToLog(VMtoBackup, "Verifying incremental conditions...", LOGLEVEL_TWO);

                    // InitTarget is run again here because the backup VM may have just been
                    // re-registered under a new reference. If this call fails, the method returns
                    // false and a full image backup runs.
                    if (!incremental.InitTarget(vmIncBtargetVcenter))
                    {
                        WriteToLog(VMtoBackup, "WARNING: Incremental backup init (target) failed. Running full image backup.", LOGLEVEL_TWO);
                        return false;
                    }
                    else
                    {
                        WriteToLog(VMtoBackup, "Incremental backup init (target) succeeded.", LOGLEVEL_TWO);

                        // When the log file cannot be fetched, none of the steps below run.
                        // Control reaches the final true return after the temp files are cleaned
                        // up.
                        if (incremental.FetchLogFile())
                        {
                            List<Disk> diskListTargetVm = incremental.FetchCompleteDiskList();
                            bool noChangesSnap = false;
                            bool firstChangesSnap = false;
                            // A null list means the disk details could not be read. The run is
                            // deferred, and the container path is recorded only when
                            // CheckEnableRetry returns false.
                            if (diskListTargetVm == null)
                            {
                                WriteToLog(VMtoBackup, "ERROR: Failed to fetch disk details on (source/target) VM. Retry at next schedule.", LOGLEVEL_TWO);
                                if (!CheckEnableRetry(VMtoBackup))
                                {
                                    eLog.Add(VMtoBackup, 2, "Failed to fetch disk details on (source/target) VM. Retry at next schedule.");
                                    vmList.Find(vvv => vvv.Value == VMtoBackup.Value).BackupContainerPathVmfs = VMtoBackup.VmIncBaseContainer;
                                }
                                return true;
                            }

                            //This loop is just to find out if there are disks with previous changeId null and current changeId not null
                            foreach (Disk dt in diskListTargetVm)
                            {
                                WriteToLog(VMtoBackup, "Current changeId: " + dt.currentChangeId + " and previous changeId: " + dt.previousChangeId, LOGLEVEL_THREE);
                                if (String.IsNullOrEmpty(dt.previousChangeId) && String.IsNullOrEmpty(dt.currentChangeId))
                                {
                                    //There are no changes on VM because both previousChangeId and currentChangeId are null
                                    WriteToLog(VMtoBackup, "Found a disk with previous changeId null and current changeId null. Probably no changes here.", LOGLEVEL_TWO);
                                    noChangesSnap = true;
                                }
                                else if (String.IsNullOrEmpty(dt.previousChangeId) && !String.IsNullOrEmpty(dt.currentChangeId))
                                {
                                    WriteToLog(VMtoBackup, "Found a disk with previous changeId null and current changeId not null.", LOGLEVEL_TWO);
                                    firstChangesSnap = true;
                                    break;
                                }
                                else if (dt.Changes == null ||
                                    (dt.Changes.changedArea == null || dt.Changes.length == 0 && dt.Changes.changedArea.Length == 0))
                                {
                                    noChangesSnap = true;
                                }
                                else
                                {
                                    noChangesSnap = false;
                                    break;
                                }
                            }
                            if (firstChangesSnap == true)
                            {
                                WriteToLog(VMtoBackup, "First time changes on VM. Running full backup.", LOGLEVEL_TWO);
                                return false;
                            }
                            // A null result is treated like a non-empty one. Either way, the disk
                            // sets of the source and the target cannot be matched, so a full
                            // backup runs.
                            List<Disk> unknownDisks = incremental.DetectMissingDisks();
                            if (unknownDisks == null || unknownDisks.Count > 0)
                            {
                                WriteToLog(VMtoBackup, "Detected missing disks at target VM. Running full backup.", LOGLEVEL_TWO);
                                return false;
                            }

                            // In the no-change case nothing is copied. The container is still
                            // recorded as the successful backup, the status becomes "OK (no
                            // change)" and the annotation records this run's timestamp.
                            if (noChangesSnap == true) // no changes on VM = success
                            {
                                WriteToLog(VMtoBackup, "SUCCESS: No changes on disk", LOGLEVEL_TWO);
                                
                                //set success container
                                vmList.Find(vvv => vvv.Value == VMtoBackup.Value).BackupContainerPathVmfs = VMtoBackup.VmIncBaseContainer;
                                eLog.Add(VMtoBackup, 0, "\r\n\tStatus: SUCCESS - No changes\r\n");
                                SetCustomField(CUST_FIELD_BACKUP_STATUS, "OK (no change)", VMtoBackup.Value);

                                //set notes on vcenter
                                var vmConfigSpec = new Vim25Api.VirtualMachineConfigSpec();
                                vmConfigSpec.annotation = "Backup from " + VMtoBackup.Timestamp + " (no change)";
                                GetVimVcenter(VMtoBackup).ReconfigVM_Task(VirtualMachine.GetMOref(vmIncBtargetVcenter.Value), vmConfigSpec);

                                // Copies the IncBStart and IncBEnd values back into the full disk
                                // list. A disk is matched by both its key and its controller bus
                                // number, and only the first match is used.
                                foreach (Disk d in diskListBackup) // backed up disks onto copymgr
                                {
                                    // transplant disk information (namely IncBstart, IncBend) from copymgr into disks from target vm
                                    foreach (Disk d_t in diskListBackupOrig)
                                    {
                                        if (d_t.Key == d.Key && d_t.Controller.BusNumber == d.Controller.BusNumber)
                                        {
                                            d_t.IncBEnd = d.IncBEnd;
                                            d_t.IncBStart = d.IncBStart;
                                            // As soon as any listed file does not end in "-" plus
                                            // six digits and ".vmdk", baseFileSource is set to the
                                            // first entry of DiskFiles. If every file matches,
                                            // baseFileSource is left unchanged.
                                            foreach (string s in d.DiskFiles)  //ignoring file names such as "Incr-2022102009-snapshot00001.vmdk" in BaseVM
                                            {
                                                if (!Regex.IsMatch(s, @"^.*\-[\d][\d][\d][\d][\d][\d]\.vmdk$"))
                                                {
                                                    d_t.baseFileSource = d.DiskFiles[0];
                                                    break;
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                                // The LogDisks result is not added to succRealTransferredMB here,
                                // because no data was transferred.
                                LogDisks(VMtoBackup, diskListBackupOrig);
                                return true;
                            }//end success - no changes

                            //perform real backup if not done yet
                            try
                            {
                                //set success container
                                vmList.Find(vvv => vvv.Value == VMtoBackup.Value).BackupContainerPathVmfs = VMtoBackup.VmIncBaseContainer;

                                //first delete any existing "Local DS-VDR Success" file
                                if (!DeleteFileVcenter(VMtoBackup, VMtoBackup.VmIncBaseContainer + VDR_SUCC_DIR, exportHostSystemMor, false))
                                {
                                    WriteToLog(VMtoBackup, "ERROR: Expected existing Local DS-VDR success file. Failed to sync/delete.", LOGLEVEL_TWO);
                                    eLog.AddError(VMtoBackup, "Expected existing Local DS-VDR success file. Failed to sync/delete. Next try at next scheduled backup.");
                                    eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                                    SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: success file missing)", VMtoBackup.Value);
                                    return true;
                                }

                                //copy data

                                //detect if fast mode can be used
                                incremental.FastMode = true;
                                if (incremental.FastMode && !incremental.SnapshotChainValid)
                                {
                                    return false;
                                }

                                //execute copy changes
                                if (incremental.FastMode == true && incremental.CopyChangesFast() == false ||
                                    incremental.FastMode == false && incremental.CopyChangesTemp() == false )
                                {
                                    WriteToLog(VMtoBackup, "ERROR: Copy changes failed. Full backup forced at next scheduled backup.", LOGLEVEL_TWO);
                                    eLog.AddError(VMtoBackup, "Copy changes failed. Full backup forced at next scheduled backup.");
                                    eLog.Add(VMtoBackup, 6, "\r\n\tStatus: ERROR\r\n");
                                    SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: copy changes)", VMtoBackup.Value);
                                    // Clearing the container and the base reference leaves the
                                    // next run with no known base VM, so it must start again from
                                    // the empty-base check.
                                    VMtoBackup.VmIncBaseContainer = null;
                                    VMtoBackup.BaseVMincBmorValue = null;
                                    CheckEnableRetry(VMtoBackup);
                                    return true;
                                }
                                //copying succeeded

                                foreach (Disk d in diskListBackup) // backed up disks onto copymgr
                                {
                                    // transplant disk information (namely incBstart & incBend) from copymgr into disks from target vm
                                    foreach (Disk d_t in diskListBackupOrig)
                                    {
                                        if (d_t.Key == d.Key && d_t.Controller.BusNumber == d.Controller.BusNumber)
                                        {
                                            d_t.IncBEnd = d.IncBEnd;
                                            d_t.IncBStart = d.IncBStart;
                                            d_t.baseFileSource = d.baseFileSource;
                                            break;
                                        }
                                    }
                                }
                                // LogDisks returns an amount that is added to the run's total of
                                // transferred data.
                                succRealTransferredMB += LogDisks(VMtoBackup, diskListBackupOrig);
                            }//end copy changes
                            catch (Exception e)
                            {
                                WriteToLog(VMtoBackup, "ERROR: Export Incremental raised exception (copy temp): " + e.ToString(), LOGLEVEL_THREE);
                                eLog.AddError(VMtoBackup, "Incremental Backup failed unexpectedly (copy data).");
                                SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: copy data)", VMtoBackup.Value);
                                VMtoBackup.VmIncBaseContainer = null;
                                VMtoBackup.BaseVMincBmorValue = null;
                                CheckEnableRetry(VMtoBackup);
                                return true;
                            }

                            try
                            {
                                UpdateProgressThread(PROGRESS_STEP_2, VMtoBackup, null); //...generation handling

                                // With FastMode true, HandleGeneration, the generation count and
                                // RotateGenerations are all skipped because of short-circuiting.
                                // With FastMode false and a single generation, HandleGeneration
                                // still runs but rotation does not.
                                if (incremental.FastMode == true || incremental.HandleGeneration()) //create snapshot0000 config
                                {
                                    if (incremental.FastMode == true || getGenerations(VMtoBackup) == 1 || incremental.RotateGenerations())
                                    {
                                        // The success marker is written only after the data and
                                        // generations are in place, which pairs with its deletion
                                        // before the copy.
                                        MarkExportSucc(exportHostSystem, VMtoBackup, VMtoBackup.Timestamp);
                                        try
                                        {
                                            // Re-registering and pruning excess backups is skipped
                                            // in fast mode. Otherwise a null result from that call
                                            // counts as a failure and is logged as a warning.
                                            if (incremental.FastMode == true || RegisterBackupVmUnregisterUnregisterExceedingBackups(VMtoBackup, exportHostSystem, VMtoBackup.Timestamp) != null)
                                            {
                                                eLog.Add(VMtoBackup, 0, "Incremental backup succeeded.");
                                                //set notes on vcenter
                                                try
                                                {
                                                    var vmConfigSpec = new Vim25Api.VirtualMachineConfigSpec();
                                                    vmConfigSpec.annotation = "Backup from " + VMtoBackup.Timestamp + " (incr.)";
                                                    // BaseVMincBmorValue already holds the new reference
                                                    // when the VM was re-registered earlier in this run.
                                                    GetVimVcenter(VMtoBackup).ReconfigVM_Task(VirtualMachine.GetMOref(VMtoBackup.BaseVMincBmorValue), vmConfigSpec);
                                                }
                                                catch
                                                {
                                                    WriteToLog(VMtoBackup, "WARNING: Creating success-flag failed", LOGLEVEL_TWO);
                                                }
                                                SetCustomField(CUST_FIELD_BACKUP_STATUS, "OK", VMtoBackup.Value);
                                                return true;
                                            }
                                            else
                                            {
                                                eLog.Add(VMtoBackup, 5, "Incremental backup failed registering backup VM.");
                                                eLog.Add(VMtoBackup, 6, "\r\n\tStatus: WARNING\r\n");
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            WriteToLog(VMtoBackup, "WARNING: Failed to register target VM in vCenter, will be picked up properly at next schedule", LOGLEVEL_TWO);
                                            WriteToLog(VMtoBackup, e.ToString(), LOGLEVEL_THREE); // exported incrementally, just not registered
                                        }
                                        return true;
                                    }
                                    else
                                    {
                                        // A rotation failure clears the base reference and
                                        // container, so the next run does not build on a chain
                                        // that may be inconsistent.
                                        VMtoBackup.VmIncBaseContainer = null;
                                        VMtoBackup.BaseVMincBmorValue = null; //remove incBaseMor so next backup will be full
                                        WriteToLog(VMtoBackup, "ERROR: Export Incremental failed (rotate generations).", LOGLEVEL_TWO);
                                        eLog.AddError(VMtoBackup, "Incremental Backup failed unexpectedly (rotate generations).");
                                        SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: rotate Generations)", VMtoBackup.Value);
                                        CheckEnableRetry(VMtoBackup);
                                        return true;
                                    }
                                }
                                else
                                {
                                    WriteToLog(VMtoBackup, "ERROR: Failed to create a new generation configuration.", LOGLEVEL_TWO);
                                    eLog.Add(VMtoBackup, 2, "Failed to create a new generation configuration.");
                                    SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB)", VMtoBackup.Value);
                                    VMtoBackup.VmIncBaseContainer = null;
                                    VMtoBackup.BaseVMincBmorValue = null; //remove incBaseMor, full next time
                                    CheckEnableRetry(VMtoBackup);
                                    return true;
                                }
                            }
                            catch (Exception e)
                            {
                                WriteToLog(VMtoBackup, "ERROR Export Incremental raised exception (handle gen): " + e.ToString(), LOGLEVEL_THREE);
                                eLog.AddError(VMtoBackup, "Incremental Backup failed unexpectedly.");
                                SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (incB: handle Generation)", VMtoBackup.Value);
                                VMtoBackup.VmIncBaseContainer = null;
                                VMtoBackup.BaseVMincBmorValue = null;
                                CheckEnableRetry(VMtoBackup);
                            }
                            return true; // returning true even for non fatal errors
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog(VMtoBackup, "ERROR: Incremental Backup failed unexpectedly, raised exception (general): " + e.ToString(), EventLogEntryType.Error, 57, true);
                eLog.AddError(VMtoBackup, "Incremental Backup failed unexpectedly.");
            }
            finally
            {
                // The finally block also runs on every early return after the helper was created,
                // so temporary files are removed on each of those paths.
                if (incremental != null)
                {
                    incremental.DeleteTempFiles();
                }
            }
            return true;
        }//end ExportIncremental

    }
}
