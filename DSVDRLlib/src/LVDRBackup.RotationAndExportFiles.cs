/*
 * Performs the backup steps of a VM job: making an ".orig" copy of the vmx file before a snapshot,
 * pruning old backup generation directories, exporting the VM's metadata and disk files into a
 * timestamped backup directory, and closing the ESX sessions afterwards. CopyVmxBeforeSnapshot
 * returns either ".orig" or an empty suffix, which is the form ExportFiles35 appends to the vmx
 * path as origExtens. ExportFiles lists the source VM directory into a DataTable and passes it to
 * ExportFiles35 or ExportFilesAgent. ExportFiles35 copies the memory and metadata files through
 * ExportSingleFile, then copies each disk, and returns Disk records holding the exported paths.
 * The shared state these methods update includes eLog, htVMsHavingExcessGenerations and the
 * transfer counters succBackedUpMB_fullData and succRealTransferredMB.
 */
using System;
using System.Threading;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Management;
using System.Diagnostics;
using System.Windows.Forms;

using Vim25Api;

using Seldara;
using Seldara.LVDR;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        #region Variables and methods missed during porting from 5.2.5
        /// <summary>
        /// This method releases all remaining ESX Server sessions
        /// </summary>
        public void DisconnectExportHosts()
        {
            WriteToLog(null, "Disconnecting from ESX hosts", LOGLEVEL_TWO);
            // Each teardown step swallows its own exception, so a failed CancelAsync still lets
            // Dispose and DisposeEsxSessions run.
            try
            {
                bwGlobalVCtaskStateChecker.CancelAsync();
            }
            catch { }
            try
            {
                bwGlobalVCtaskStateChecker.Dispose();
            }
            catch { }

            DisposeEsxSessions();
        }
        /// <summary>
        /// Copies the vmx file to the same path plus ".orig" and returns ".orig" on success or ""
        /// on any failure. The first attempt goes through vCenter unless useCurrentHost is set or
        /// the vCenter version starts with "4."; in those cases it goes through the VM's current
        /// host. A failed vCenter attempt retries once through the host. The retry passes true, so
        /// it cannot recurse again.
        /// </summary>
        protected string CopyVmxBeforeSnapshot(HostSystem s, VirtualMachine vm, bool useCurrentHost)
        {
            string postfix = "";
            string vmxpath = vm.Config.files.vmPathName;

            WriteToLog(vm, "Copy vmx: " + vmxpath, LOGLEVEL_TWO);

            object[] result = null;

            // Keeps only the name after the last '/', e.g. "[ds1] web/web.vmx" gives "web.vmx".
            // With no '/', LastIndexOf returns -1 and the whole path is kept. RotateGenerations
            // later joins this name to a generation directory to unregister it.
            vm.VmxFileName = vmxpath.Substring(vmxpath.LastIndexOf("/") + 1);

            try
            {
                if (!useCurrentHost && !(GetVimVcenter(vm).RetrieveServiceContent(LVDRComponent.ServiceInstance).about.version.StartsWith("4.")))
                {
                    result = WaitForValuesVC(vm, GetVimVcenter(vm).CopyDatastoreFile_Task(GetVimVcenter(vm).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, vmxpath, Datacenter.GetMOref(FindDatacenter(vm).Id), vmxpath + ".orig", Datacenter.GetMOref(FindDatacenter(vm).Id), true, true));
                }
                else
                {
                    HostSystem currentHost = null;

                    try
                    {
                        // Looks up the VM's current host in hostList by matching Id to
                        // vm.Runtime.host.Value. An exception during the lookup ends the method
                        // with an empty suffix and an eLog entry.
                        currentHost = hostList.Find(delegate(HostSystem st) { return st.Id == vm.Runtime.host.Value; });
                    }
                    catch
                    {
                        WriteToLog(vm, "WARNING: Failed to fetch current host to copy vmx", LOGLEVEL_TWO);
                        eLog.Add(vm, 5, "Copy vmx before snapshot failed. Failed to fetch current host to copy vmx!");
                        return postfix;
                    }

                    //note: this might not work since we have not fetched the dynamic data for the host
                    WriteToLog(vm, "Trying to copy vmx file using the export host '" + currentHost.Name + "' (latest host com: " + currentHost.latestSuccessfullContact + ")", LOGLEVEL_TWO);
                    result = WaitForValues(vm, GetVim(vm, currentHost).CopyDatastoreFile_Task(GetVim(vm, currentHost).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, vmxpath, LVDRComponent.GetDefaultDatacenter(), vmxpath + ".orig", LVDRComponent.GetDefaultDatacenter(), true, true), currentHost);
                }

                // result[0] holds the task's final state; any state other than success counts as
                // failure.
                if (!result[0].Equals(TaskInfoState.success))
                {

                    string msg = "WARNING: Copy vmx before snapshot failed.";

                    if (!useCurrentHost)
                    {
                        // The host-based retry's suffix becomes this call's result. This also
                        // skips the pause below, because the inner call has already paused.
                        return CopyVmxBeforeSnapshot(s, vm, true);
                    }
                    else
                    {
                        eLog.Add(vm, 5, "Copy vmx before snapshot failed");
                        WriteToLog(vm, msg, EventLogEntryType.Warning, (int)LVDREventlogIDs.CLONE, true);
                    }
                }
                else
                {
                    WriteToLog(vm, "SUCCESS (Copy vmx before snapshot)", LOGLEVEL_TWO);
                    // Only a confirmed success yields the suffix, so the ".orig" path is used only
                    // when that file was written.
                    postfix = ".orig";
                }
                // Waits two seconds after either outcome of the final attempt before returning.
                Thread.Sleep(2000);

            }
            catch (Exception ex)
            {
                // Any exception, including one from the version check or the task wait, leaves
                // postfix empty, so the original vmx path is used.
                WriteToLog(vm, "WARNING: Failed to copy vmx file (startup)", EventLogEntryType.Warning, (int)LVDREventlogIDs.MSGS, true);
                Elog.Add(vm, 5, "Failed to copy vmx file (startup)");
                WriteToLog(vm, ex.ToString(), LOGLEVEL_TWO);
            }
            return postfix;
        }
        /// <summary>
        /// Deletes generations until exactly getGenerations(v) rows remain, always removing the row
        /// just before the last G rows. Example with G = 3 and rows r0..r4: the first pass deletes
        /// index 5-3-1 = 1 (r1) and the second deletes index 4-3-1 = 0 (r0), keeping r2, r3 and r4.
        /// A generation whose directory is used by a powered-on VM is dropped from the table but
        /// left on disk.
        /// </summary>
        protected void RotateGenerationsFailsafe(HostSystem s, VirtualMachine v)
        {
            DataTable ds = FindGenerationsSorted(s, v, null);
            if (ds == null || ds.Rows == null)
            {
                WriteToLog(v, "WARNING: No generations found", LOGLEVEL_TWO);
                return;
            }

            //not enough generations exists yet to delete
            if (ds.Rows.Count < getGenerations(v) + 1)
            {
                // This early return only fires when Count <= G, the same case in which the loop
                // below would not run, so it just adds the log line.
                WriteToLog(v, "No generations found to rotate failsafe (detected " + ds.Rows.Count.ToString() + " generations)", LOGLEVEL_TWO);
                return;
            }
            WriteToLog(v, "Detected " + ds.Rows.Count.ToString() + " generations (failsafe).", LOGLEVEL_TWO);
            foreach (DataRow row in ds.Rows)
            {
                WriteToLog(v, row[DTA_COL_DIR].ToString(), LOGLEVEL_TWO);
            }

            while (ds.Rows.Count > getGenerations(v))
            {
                // The target index is recomputed from the current row count on every pass, because
                // rows are removed from the table as the loop goes.
                WriteToLog(v, "Detected generation to delete failsafe: " + ds.Rows[(ds.Rows.Count - getGenerations(v)) - 1][DTA_COL_DIR] + " (" + ds.Rows[(ds.Rows.Count - getGenerations(v)) - 1][DTA_COL_SPACE_KB] + " kB)", LOGLEVEL_TWO);

                string genDirFs = ds.Rows[(ds.Rows.Count - getGenerations(v)) - 1][DTA_COL_DIR].ToString();
                //for safety, check if someone use the folder now, in that case, skip deletion.
                VirtualMachine vmUsingGenDir = PoweredOnVMinDir(v, genDirFs);
                if (vmUsingGenDir != null)
                {
                    WriteToLog(v, "WARNING: The VM " + vmUsingGenDir.Name + " (" + vmUsingGenDir.Runtime.powerState + ") is using the current dir. Deletion is skipped.", LOGLEVEL_TWO);
                    eLog.Add(v, 5, "The VM " + vmUsingGenDir.Name + " (" + vmUsingGenDir.Runtime.powerState + ") is using the current dir. Deletion is skipped.");
                    //we modify the reference to the DataTable to contain less entries, in order to skip unnecessary exceptions
                    ds.Rows.Remove(ds.Rows[(ds.Rows.Count - getGenerations(v)) - 1]);
                    continue;
                }
                // The VM registered from this generation's vmx is unregistered before its
                // directory is deleted.
                string vmxDirFs = FindVmxFileByDir(v, genDirFs);
                UnregisterVM(v, vmxDirFs);

                try
                {
                    // A failed delete is only logged. The row below is still removed, so the loop
                    // always ends after Count - G passes.
                    DeleteDirectory(s, v, ds.Rows[(ds.Rows.Count - getGenerations(v)) - 1][DTA_COL_DIR].ToString());
                }
                catch
                {
                    WriteToLog(v, "WARNING: Exception caught when deleting generation.", LOGLEVEL_TWO);
                }

                //we modify the reference to the DataTable to contain less entries, in order to skip unnecessary exceptions
                ds.Rows.Remove(ds.Rows[(ds.Rows.Count - getGenerations(v)) - 1]);
            }
        }
        /// <summary>
        /// Deletes at most one generation, the row at index Count - G, which makes room so that G -
        /// 1 rows remain once Count equals G. Example with G = 3: three rows deletes row 0, and
        /// four rows deletes row 1 while leaving row 0 in place. If that directory is used by a
        /// powered-on VM, nothing is deleted on this run.
        /// </summary>
        protected void RotateGenerations(HostSystem s, VirtualMachine v)
        {
            DataTable ds = FindGenerationsSorted(s, v, null);


            //Both failsafe and non-failsafe not enough generations exists yet to delete
            if (ds == null || ds.Rows == null)
            {
                WriteToLog(v, "WARNING: No generations found", LOGLEVEL_TWO);
                return;
            }

            //both failsafe and non-failsafe not enough generations exists yet to delete
            if (ds.Rows.Count < getGenerations(v))
            {
                WriteToLog(v, "No generations found to rotate non-failsafe (detected " + ds.Rows.Count.ToString() + " generations)", LOGLEVEL_TWO);
                return;
            }

            WriteToLog(v, "Detected " + ds.Rows.Count.ToString() + " generations (non-failsafe).", LOGLEVEL_TWO);

            VirtualMachine vmusing = PoweredOnVMinDir(v, ds.Rows[ds.Rows.Count - getGenerations(v)][DTA_COL_DIR].ToString());
            // Unlike the failsafe variant, an in-use directory stops the whole rotation instead of
            // moving on to another row.
            if (vmusing != null)
            {
                WriteToLog(v, "WARNING: The VM " + vmusing.Name + " (" + vmusing.Runtime.powerState + ") is using the current dir. Deletion is skipped.", EventLogEntryType.Warning, (int)LVDREventlogIDs.MSGS, false);
                eLog.Add(v, 5, "The VM " + vmusing.Name + " (" + vmusing.Runtime.powerState + ") is using the current dir. Deletion is skipped.");
                vmusing = null;
                return;
            }

            //no need to add warnings about excess generations if no extra generations exist
            if (ds.Rows.Count > getGenerations(v) + 1)
            {
                //this shall only happen if user has upgraded from low retention to higher generations,
                //so we shall not remove those generations unless they have decreased the number back to the procured number.

                //note we do not know if the generations are "dir" or log files, since now we also export log files into "sortibly-named sub-dirs inside the vm dir, so we cannot add this info
                Elog.Add(v, 6, "\r\nLocal DS-VDR detected more generations (" + (ds.Rows.Count - 1) + ") on the backup storage than generations specified (" + getGenerations(v) + ") for this Backup Group. You should delete some generations manually to free up diskspace, or move these generations to a different location to skip this message.");
                // Checked first so each VM is recorded only once in the table, keyed by v.Value.
                if (!htVMsHavingExcessGenerations.Contains(v.Value))
                {
                    htVMsHavingExcessGenerations.Add(v.Value, v);
                }
            }

            WriteToLog(v, "Detected generation to delete: " + ds.Rows[ds.Rows.Count - getGenerations(v)][DTA_COL_DIR] + " (" + ds.Rows[ds.Rows.Count - getGenerations(v)][DTA_COL_SPACE_KB] + " kB)", LOGLEVEL_TWO);

            // Builds the vmx path from the generation directory plus v.VmxFileName, the name
            // stored by CopyVmxBeforeSnapshot. The failsafe variant instead searches the directory
            // with FindVmxFileByDir.
            UnregisterVM(v, ds.Rows[ds.Rows.Count - getGenerations(v)][DTA_COL_DIR].ToString() + "/" + v.VmxFileName);

            try
            {
                // A failed delete is logged as a warning and not rethrown, so the backup run goes
                // on.
                DeleteDirectory(s, v, ds.Rows[ds.Rows.Count - getGenerations(v)][DTA_COL_DIR].ToString());
            }
            catch
            {
                WriteToLog(v, "WARNING: Exception caught when deleting generation.", EventLogEntryType.Warning, (int)LVDREventlogIDs.MSGS, false);
            }
        }
        /// <summary>
        /// Lists the directory part of vmPathName (everything before the last '/') and picks the
        /// export path by host type. A failed listing returns null, while an exception anywhere
        /// returns an empty list, so callers see the two cases differently.
        /// </summary>
        protected List<Disk> ExportFiles(HostSystem s, VirtualMachine v, List<Disk> disks, string origExtension, string vmtimestamp)
        {

            try
            {
                DataTable t = FetchFilesInDir(s, v, v.Config.files.vmPathName.Substring(0, v.Config.files.vmPathName.LastIndexOf("/")), false);

                if (t == null)
                {
                    eLog.Add(v, 2, "Failed to read source directory");
                    return null;
                }

                if (IsEsx35compatible(s))
                {
                    // A 3.5-compatible host listing fewer than four entries is treated as a bad
                    // read. The method waits 45 seconds and lists once more, then uses whatever
                    // the second listing returns.
                    if (t.Rows.Count < 4)
                    {
                        WriteToLog(v, "WARNING: Probably failed to read files from source VM directory, retrying in 45 seconds...", LOGLEVEL_TWO);
                        Thread.Sleep(45000);
                        t = FetchFilesInDir(s, v, v.Config.files.vmPathName.Substring(0, v.Config.files.vmPathName.LastIndexOf("/")), false);
                    }
                    return ExportFiles35(s, v, disks, origExtension, vmtimestamp, t);
                }
                else
                {
                    return ExportFilesAgent(s, v, disks, origExtension, vmtimestamp, t);
                }
            }
            catch (Exception ex)
            {
                WriteToLog(v, "ERROR: Exception caught in ExportFiles: " + ex.ToString(), LOGLEVEL_THREE);
            }
            return new List<Disk>();
        }
        protected List<Disk> ExportFiles35(HostSystem hs, VirtualMachine v, List<Disk> disks, string origExtens, string vmtimestamp, DataTable t)
        {
            // Convenience overload that always runs a full export rather than a memory-only one.
            return ExportFiles35(hs, v, disks, origExtens, vmtimestamp, t, false);
        }
        /// <summary>
        /// Copies one datastore file into BackupDir35(v, vmtimestamp), or into v.VmIncBaseContainer
        /// when memoryFileOnly is set, keeping the source file name. Failures are logged and eLog
        /// is updated, but nothing is thrown or returned, so callers cannot tell whether the copy
        /// succeeded.
        /// </summary>
        protected void ExportSingleFile(HostSystem hs, VirtualMachine v, string file, string extension, string vmtimestamp, bool memoryFileOnly)
        {
            ManagedObjectReference taskRef = null;
            object[] result = null;
            try
            {
                string vmx_file = file;
                // Only for the ".vmx" extension, the ".orig" part is cut from the destination
                // name. Example: source "[ds] web/web.vmx.orig" is written as "web.vmx", while the
                // copy is still read from the .orig file.
                if (extension == ".vmx" && vmx_file.Contains(".orig"))
                {
                    vmx_file = vmx_file.Substring(0, vmx_file.IndexOf(".orig"));
                }
                WriteToLog(v, "EXPORTING FILE: " + file, LOGLEVEL_TWO);

                string destFilePath = this.BackupDir35(v, vmtimestamp) + this.FindFileName(vmx_file);
                if (memoryFileOnly)
                {
                    destFilePath = v.VmIncBaseContainer + this.FindFileName(vmx_file);
                }
                WriteToLog(v, "Exporting file: '" + file + "' '" + destFilePath + "'", LOGLEVEL_TWO);
                taskRef = GetVim(v, hs).CopyDatastoreFile_Task(GetVim(v, hs).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, file, LVDRComponent.GetDefaultDatacenter(), destFilePath, LVDRComponent.GetDefaultDatacenter(), true, true);
                vmx_file = null;
                result = WaitForValues(v, taskRef, hs);
                // A null or empty result is treated as a failure, the same as a non-success state.
                if (result == null || result.Length < 1 || !result[0].Equals(TaskInfoState.success))
                {
                    string msg = "WARNING: Export failed. ";
                    eLog.Add(v, 5, "Copy failed for file: " + file);
                    WriteToLog(v, msg, EventLogEntryType.Warning, (int)LVDREventlogIDs.CLONE, true);
                    try
                    {
                        // result[1] is read as the fault. A missing element or a different type
                        // lands in the catch, which logs a fallback message.
                        LocalizedMethodFault lmf = (LocalizedMethodFault)result[1];
                        WriteToLog(v, "Export failed: " + lmf.localizedMessage, LOGLEVEL_TWO);
                    }
                    catch
                    {
                        WriteToLog(v, "\r\nError parsing result for error description", LOGLEVEL_TWO);
                    }
                }
                else
                {
                    WriteToLog(v, "SUCCESS: Exported file: " + file, LOGLEVEL_TWO);
                }
            }
            catch
            {
                WriteToLog(v, "WARNING: Catched Exception in exportFiles35...", LOGLEVEL_TWO);
            }
        }
        /// <summary>
        /// Exports the memory and snapshot files, then the fixed metadata files (skipped for
        /// memory-only runs), then every disk, and returns one Disk record per disk that was
        /// skipped or exported. Null v or hs returns null before anything is copied. vmxfile adds
        /// origExtens, so ".orig" makes the metadata come from the pre-snapshot copy.
        /// </summary>
        protected List<Disk> ExportFiles35(HostSystem hs, VirtualMachine v, List<Disk> disks, string origExtens, string vmtimestamp, DataTable t, bool memoryFileOnly)
        {

            if (v == null)
            {
                return null;
            }
            if (hs == null)
            {
                return null;
            }


            List<Disk> settings = new List<Disk>();

            string vmxfile = v.Config.files.vmPathName + origExtens;

            ManagedObjectReference taskRef = null;
            object[] result = null;

#region Export ESXi VM metadata files
            string vmdkpath = "";
            bool bContinue = false;

            if (t != null)
            {
                // Each .vmsn file is exported when backup of VMs with snapshots is allowed.
                // Otherwise it is exported only when memory backup is allowed for this VM and the
                // path contains v.CurrentVmsnFileToBackup. Paths are the vmx directory plus the
                // listed name.
                foreach (DataRow row in t.Select("dir LIKE '%.vmsn'"))
                {
                    vmdkpath = vmxfile.Substring(0, vmxfile.LastIndexOf("/") + 1) + row[DTA_COL_DIR].ToString();
                    bContinue = false;

                    if (AllowBackupOfVMsHavingSnapshot)
                    {
                        bContinue = true;
                    } 
                    else if (AllowBackupOfVMmemory(v) && !string.IsNullOrEmpty(v.CurrentVmsnFileToBackup) && vmdkpath.Contains(v.CurrentVmsnFileToBackup))
                    {
                        bContinue = true;
                    }

                    if (bContinue)
                    {
                        ExportSingleFile(hs, v, vmdkpath, ".vmsn", vmtimestamp, memoryFileOnly);
                    }
                }

                // .vmem files follow the same selection rule as .vmsn, written out directly
                // instead of through a flag.
                foreach (DataRow row in t.Select("dir LIKE '%.vmem'"))
                {
                    vmdkpath = vmxfile.Substring(0, vmxfile.LastIndexOf("/") + 1) + row[DTA_COL_DIR].ToString();

                    if (AllowBackupOfVMsHavingSnapshot)
                    {
                        ExportSingleFile(hs, v, vmdkpath, ".vmem", vmtimestamp, memoryFileOnly);
                    }
                    else if (AllowBackupOfVMmemory(v) && !string.IsNullOrEmpty(v.CurrentVmsnFileToBackup) 
                        && vmdkpath.Contains(v.CurrentVmsnFileToBackup))
                    {
                        ExportSingleFile(hs, v, vmdkpath, ".vmem", vmtimestamp, memoryFileOnly);
                    }
                }
            }

            
            //don't export these files if we're just doing a memory only backup.
            if (!memoryFileOnly)
            {
                // Each extension in singleFilesToCopy is exported only when at least one listed
                // file ends with it.
                for (int md = 0; md < singleFilesToCopy.Length; md++)
                {
                    if (t.Select("dir LIKE '%" + singleFilesToCopy[md] + "'").Length >= 1)
                    {
                        switch (singleFilesToCopy[md])
                        {
                            // Both ".vmx" and ".vmx.orig" copy vmxfile itself, which already
                            // carries origExtens, rather than the listed file name.
                            case ".vmx":
                                vmdkpath = vmxfile;
                                break;
                            case ".vmx.orig":
                                vmdkpath = vmxfile;
                                break;
                            case ".vmsd":
                                // For these extensions only the first matching listed file is
                                // exported.
                                vmdkpath = vmxfile.Substring(0, vmxfile.LastIndexOf("/") + 1) 
                                    + t.Select("dir LIKE '%" + singleFilesToCopy[md] + "'")[0][DTA_COL_DIR].ToString();
                                break;
                            case ".vmxf":
                                vmdkpath = vmxfile.Substring(0, vmxfile.LastIndexOf("/") + 1) 
                                    + t.Select("dir LIKE '%" + singleFilesToCopy[md] + "'")[0][DTA_COL_DIR].ToString();
                                break;
                            case ".vmss":
                                vmdkpath = vmxfile.Substring(0, vmxfile.LastIndexOf("/") + 1) 
                                    + t.Select("dir LIKE '%" + singleFilesToCopy[md] + "'")[0][DTA_COL_DIR].ToString();
                                // A .vmss file is not exported when the directory also holds a
                                // .vswap file. This continue applies to the for loop, so the
                                // extension is skipped.
                                if (t.Select("dir LIKE '%.vswap'").Length != 0)
                                {
                                    WriteToLog(v, "Export of suspend file is skipped due existing .vswap file.", LOGLEVEL_TWO);
                                    continue;
                                }
                                break;
                            case ".vmtx":
                                vmdkpath = vmxfile.Substring(0, vmxfile.LastIndexOf("/") + 1) 
                                    + t.Select("dir LIKE '%" + singleFilesToCopy[md] + "'")[0][DTA_COL_DIR].ToString();
                                break;
                            // Extensions not handled by the switch are skipped.
                            default:
                                continue;
                        }

                        // Passing the extension lets ExportSingleFile strip ".orig" only for
                        // ".vmx"; a ".vmx.orig" entry keeps the suffix in its destination name.
                        ExportSingleFile(hs, v, vmdkpath, singleFilesToCopy[md], vmtimestamp, false);
                    }
                }
            }
#endregion
            // The directory listing is not used past this point.
            t = null;

            // alreadyconntries is a 1-based count of every disk visited, skipped ones included. It
            // is used for the "Hard Disk N" label and the first-disk-only limit.
            int alreadyconntries = 0;
            StringCollection diskpca = null;

            Vim25Api.VirtualMachineConfigInfo snapped_vm_cfg = null;
            // When a snapshot was taken, its config is read so that disk sources can be switched
            // to the snapshot's backing files further down.
            if (v.SnapshotLVDRcreatedIncaseBackupOfSnapshottedVM != null)
            {
                snapped_vm_cfg = (Vim25Api.VirtualMachineConfigInfo)GetProperties(v, v.SnapshotLVDRcreatedIncaseBackupOfSnapshottedVM, new string[] { "config" })[0];
            }

            foreach (Disk disk in disks)
            {
                diskpca = new StringCollection();

                DateTime diskstart = DateTime.Now;

                alreadyconntries++;

                #region Jump if disk isnt allowed to process
                // Disabled disks, independent RDM disks and non-persistent flat disks are added
                // with an empty file list and nothing is copied. Other backing types are not
                // filtered here.
                if (disk.Disabled)
                {
                    LogDisabledDisk(v, disk, alreadyconntries);

                    //exclude disabled disks from export
                    settings.Add(new Disk(
                      disk.Label
                      , disk.DiskNodeIndexVmsd // BackupTarget
                      , disk.Key
                      , disk.UnitNumber
                      , disk.Controller
                      , diskpca
                      , disk.Backing
                      , disk.Summary
                      , disk.CapacityInKB));
                    continue;
                }
                if (disk.Backing is Vim25Api.VirtualDiskRawDiskMappingVer1BackingInfo)
                {
                    if (((Vim25Api.VirtualDiskRawDiskMappingVer1BackingInfo)disk.Backing).diskMode.ToLower().Contains("independent"))
                    {
                        LogDisabledDisk(v, disk, alreadyconntries);

                        settings.Add(new Disk(
                          disk.Label
                          , disk.DiskNodeIndexVmsd // BackupTarget
                          , disk.Key
                          , disk.UnitNumber
                          , disk.Controller
                          , diskpca
                          , disk.Backing
                          , disk.Summary
                          , disk.CapacityInKB));
                        continue;
                    }
                }
                if (disk.Backing is Vim25Api.VirtualDiskFlatVer2BackingInfo)
                {
                    if (((Vim25Api.VirtualDiskFlatVer2BackingInfo)disk.Backing).diskMode != "persistent")
                    {
                        LogDisabledDisk(v, disk, alreadyconntries);

                        settings.Add(new Disk(
                          disk.Label
                          , disk.DiskNodeIndexVmsd // BackupTarget
                          , disk.Key
                          , disk.UnitNumber
                          , disk.Controller
                          , diskpca
                          , disk.Backing
                          , disk.Summary
                          , disk.CapacityInKB));
                        continue;
                    }
                }

                // When a specific disk identifier is set, every other disk is skipped without
                // being added to the result.
                if (!string.IsNullOrEmpty(_backupDiskScsiBusUnit))
                {
                    if (BuildDiskIdent(disk) != _backupDiskScsiBusUnit)
                    {
                        continue;
                    }
                }
                #endregion

                #region Jump if this vm is in a Backup Group using SmartElement and bFirstDiskOnly flag is set
                // With bFirstDiskOnly set for SmartElement groups, the loop stops at the second
                // disk visited. Because skipped disks are counted too, a disabled first disk means
                // no disk is exported.
                if (_virtualMachinesInBackupGroupBySmartElement.Contains(v.Value))
                {
                    if (bFirstDiskOnly && alreadyconntries > 1)
                    {
                        break;
                    }
                }
                #endregion

                Vim25Api.VirtualDiskSpec vds = new Vim25Api.VirtualDiskSpec();
                // The target is thick unless the backing is a flat ver2 disk marked
                // thinProvisioned.
                vds.diskType = "thick";
                if ((disk.Backing as Vim25Api.VirtualDiskFlatVer2BackingInfo) != null)
                {
                    if (((Vim25Api.VirtualDiskFlatVer2BackingInfo)disk.Backing).thinProvisioned == true)
                    {
                        vds.diskType = "thin";
                    }
                }

                foreach (string s2 in disk.DiskFiles)
                {
                    string dirInclDisk = FindFileName(s2);

                    // The destination name gets a controller prefix of "scsi", "ide" or "sata",
                    // plus the bus number, "_", the unit number and "_". Example: SCSI bus 0, unit
                    // 1, "vm.vmdk" becomes "scsi0_1_vm.vmdk". A null controller gives "ide_1_"
                    // with no bus number. SATA keeps the lsiLogic adapter type.
                    string disklablePrefix = "scsi";
                    vds.adapterType = "lsiLogic";
                    if (disk.Controller == null || disk.Controller.IsIde)
                    {
                        disklablePrefix = "ide";
                        vds.adapterType = "ide";
                    }
                    else if (disk.Controller.IsSATA)
                    {
                        disklablePrefix = "sata";
                    }
                    string prefix = Convert.ToString(disklablePrefix + (disk.Controller == null ? "" : Convert.ToString(disk.Controller.BusNumber)) + "_" + disk.UnitNumber + "_");
                    // The prefix goes after the last '/', otherwise after the last '"'. If neither
                    // is found, i is -1 and the prefix goes at the start.
                    int i = dirInclDisk.LastIndexOf('/');
                    if (i < 0)
                    {
                        i = dirInclDisk.LastIndexOf('"');
                    }
                    dirInclDisk = dirInclDisk.Insert(i + 1, prefix);

                    WriteToLog(v, "Export of disk: " + s2 + " to " + BackupDir35(v, vmtimestamp) + dirInclDisk + " (" + vds.diskType + ") via " + GetVim(v, hs).Url, LOGLEVEL_TWO);

                    WriteToLog(v, "Export of disk: " + s2 + " (" + vds.diskType + ")", LOGLEVEL_TWO);
                    eLog.Add(v, 6, "\r\n\tHard Disk " + alreadyconntries + "\r\n\tPath: " + s2 + "\r\n\tSize: " + LVDRComponent.ConvertKbToGB(disk.CapacityInKB) + " GB");

                    string tid = s2;

                    ManagedObjectReference cda;
                    // Only for single-file disks with a snapshot config, the source becomes the
                    // backing file of the snapshot disk with the same Key. Multi-file disks always
                    // use their listed files.
                    if (disk.DiskFiles.Count == 1 && snapped_vm_cfg != null)
                    {
                        foreach (VirtualDevice vd in snapped_vm_cfg.hardware.device)
                        {
                            if ((vd is VirtualDisk))
                            {
                                VirtualDisk vtmpdi = (VirtualDisk)vd;
                                Vim25Api.VirtualDeviceFileBackingInfo offlineDiskBacking = vtmpdi.backing as Vim25Api.VirtualDeviceFileBackingInfo;

                                if (vtmpdi.key == disk.Key)
                                {
                                    if (offlineDiskBacking != null)
                                    {
                                        tid = offlineDiskBacking.fileName;
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The disk spec with the thick/thin type and adapter type is passed only to
                    // CopyVirtualDisk_Task; the MoveVirtualDisk_Task call receives null in that
                    // position.
                    if (useVCenterForTransfer)
                    {
                        cda = GetVim(v, hs).MoveVirtualDisk_Task(GetVim(v, hs).RetrieveServiceContent(LVDRComponent.ServiceInstance).virtualDiskManager, tid, LVDRComponent.GetDefaultDatacenter(), BackupDir35(v, vmtimestamp) + dirInclDisk, LVDRComponent.GetDefaultDatacenter(), true, true, null);

                    }
                    else
                    {
                        cda = GetVim(v, hs).CopyVirtualDisk_Task(GetVim(v, hs).RetrieveServiceContent(LVDRComponent.ServiceInstance).virtualDiskManager, tid, LVDRComponent.GetDefaultDatacenter(), BackupDir35(v, vmtimestamp) + dirInclDisk, LVDRComponent.GetDefaultDatacenter(), (Vim25Api.VirtualDiskSpec)vds, true, true);
                    }

                    WriteToLog(v, "EXPORTING FILE: " + s2, LOGLEVEL_TWO);
                    result = WaitForValues(v, cda, hs);
                    for (int resultIndex = 0; resultIndex < result.Length; resultIndex++)
                    {
                        WriteToLog(v, "result: " + result[resultIndex], LOGLEVEL_THREE);
                    }

                    DateTime diskcompl = DateTime.Now;

                    string diskruntime = diskcompl.Subtract(diskstart).ToString();
                    try
                    {
                        // TimeSpan text such as "00:12:34.5678901" has its '.' at index 8, so it
                        // is cut to "00:12:34". With days, e.g. "1.02:03:04.5", the first '.' is
                        // at index 1 and the text is kept whole.
                        int meltCutAtDecimal = diskcompl.Subtract(diskstart).ToString().IndexOf(".");
                        if (meltCutAtDecimal > 6) { diskruntime = diskcompl.Subtract(diskstart).ToString().Substring(0, meltCutAtDecimal); }
                    }
                    catch { }
                    TimeSpan diskTotalSeconds = diskcompl.Subtract(diskstart);

                    if (result != null && result.Length != 0 && result[0].Equals(TaskInfoState.success))
                    {
                        // Throughput uses the disk's full capacity, not the bytes copied. Example:
                        // 10,485,760 KB is 10240 MB, and over 512 seconds that is 20 MB/s.
                        diskruntime = diskruntime + " (" + Math.Round((disk.CapacityInKB / 1024) / diskTotalSeconds.TotalSeconds, 1) + " MB/s thick)";
                    }

                    eLog.Add(v, 6, "\r\n\tStart Time: " + diskstart + "\r\n\tEnd Time: " + diskcompl + "\r\n\tElapsed: " + diskruntime);

                    if (result == null || result.Length < 1 || !result[0].Equals(TaskInfoState.success))
                    {
                        string msg = "ERROR: Export of disk failed. ";
                        WriteToLog(v, msg, EventLogEntryType.Error, (int)LVDREventlogIDs.CLONE, true);
                        try
                        {
                            LocalizedMethodFault lmf = (LocalizedMethodFault)result[1];
                            WriteToLog(v, lmf.localizedMessage, LOGLEVEL_TWO);
                        }
                        catch
                        {
                            WriteToLog(v, "Failed to fetch failing reason.", LOGLEVEL_THREE);
                        }

                        // Without retry, the failure is recorded and the next file is tried. With
                        // retry enabled, the method returns at once, so this disk and all later
                        // disks are left out of the result.
                        if (!CheckEnableRetry(v))
                        {
                            eLog.Add(v, 2, string.Format("Failed to export Disk '{0}' ({1}).", disk.DiskFiles[0], disk.Label));
                            eLog.Add(v, 6, "\r\n\tStatus: ERROR\r\n");
                            continue;
                        }
                        else
                        {
                            return settings;
                        }
                    }
                    else
                    {
                        eLog.Add(v, 0, string.Format("Export of disk '{0}' ({1}) was backed successfully.", disk.DiskFiles[0], disk.Label));

                        eLog.Add(v, 6, "\r\n\tStatus: SUCCESS\r\n");
                        WriteToLog(v, "SUCCESS: Exported disk file.", LOGLEVEL_TWO);
                        // The exported path is recorded per file. Both counters add the disk's
                        // full capacity for each file copied successfully.
                        diskpca.Add(BackupDir35(v, vmtimestamp) + dirInclDisk);

                        succBackedUpMB_fullData += LVDRComponent.ConvertKbToMB(disk.CapacityInKB);
                        succRealTransferredMB += LVDRComponent.ConvertKbToMB(disk.CapacityInKB);
                    }

                }

                // Only disks with at least one exported file are added here. A disk whose files
                // all failed is left out, whereas skipped disks are added above with an empty
                // list.
                if (diskpca.Count > 0)
                {
                    settings.Add(new Disk(disk.Label
                      , disk.DiskNodeIndexVmsd //BackupTarget
                      , disk.Key
                      , disk.UnitNumber
                      , disk.Controller
                      , diskpca
                      , disk.Backing
                      , disk.Summary
                      , disk.CapacityInKB));
                }
            }
            return settings;
        }
        #endregion
    }
}
