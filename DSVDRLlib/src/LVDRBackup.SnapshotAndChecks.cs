/*
 * Prepares and checks each VM backup against vCenter: it takes the backup snapshot, checks disk
 * space on the target, picks which disks to export, orders VMs for export and judges whether an
 * ESX host may register or export a VM. CreateSnapshot checks a snapshot-space limit from the
 * backup group's parameters, then starts a vCenter snapshot task with retries and a non-quiesced
 * fallback. GetDisksToExport applies the BackupItems include and exclude rows and is reused by
 * SortBySize and IsValidExportHost. IsValidExportHost also refreshes the shared bFirstDiskOnly
 * flag that GetDisksToExport and CheckDiskspace read, so the order of these calls matters.
 * UpdateProgressThread reports progress to the worker and a vCenter task, scaled by VMretries,
 * which CheckEnableRetry raises.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Vim25Api;

using Seldara.LVDR.DB;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        #region METHODS

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted literal of a
        /// DataTable.Select filter expression; for example ab'c becomes ab''c.
        /// </summary>
        private static string EscapeFilterValue(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns true when the backup can go on: on success, for templates (no snapshot taken)
        /// and when a quiesced attempt times out. Returns false for a null VM, too little snapshot
        /// space or failure. A failed quiesced snapshot is retried by a recursive call with
        /// quiesced false, which repeats the whole space check and retry loop; that call cannot
        /// recurse again because its failure takes the non-quiesced branch.
        /// </summary>
        protected bool CreateSnapshot(VirtualMachine v, bool quiesced)
        {
            if (v == null)
                return false;

            // VM-Template support
            if (v.Config != null && v.Config.template)
            {
                // Templates are skipped: no task is started, yet true is returned so the backup
                // continues.
                WriteToLog(v, "VM-Template, create snapshot disabled.", LOGLEVEL_TWO);
                return true;
            }

            // Reference to the VM for the vCenter call, built from its managed-object id.
            ManagedObjectReference moRef = new ManagedObjectReference();
            moRef.type = "VirtualMachine";
            moRef.Value = v.Value;
            ManagedObjectReference currentTask = null;

            // -1 means no limit was computed; the space check below only acts on values above -1.
            // Computed values are in KB.
            long customSnapshotSize = -1;

            // The datastore name is only used to find the datastore whose capacity feeds a
            // percentage limit; a custom snapshot directory replaces the VM's source datastore.
            string snapshotDatastoreName = SourceDatastore(v);

            if (!String.IsNullOrEmpty(CustomSnapshotDir))
                snapshotDatastoreName = LVDRComponent.FindDatastoreName(CustomSnapshotDir);

            // Reads snapfreespace for this backup group and export method. An empty value, no
            // matching row (the [0] index throws) or any other failure falls back to 2.
            string snapFreeSpaceStr = null;
            try
            {
                snapFreeSpaceStr = dp.DataSet.Parameters.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "' and " + "exportmethod='" + EscapeFilterValue(ExportMethod) + "' and name='snapfreespace'")[0]["value"].ToString();
                if (String.IsNullOrEmpty(snapFreeSpaceStr))
                    snapFreeSpaceStr = "2";
            }
            catch
            {
                snapFreeSpaceStr = "2";
            }

            try
            {
                // The value -1 switches the whole space check off.
                if (snapFreeSpaceStr != "-1")
                {
                    // The unit parameter decides how the number becomes KB: missing or GB
                    // multiplies by 1024*1024 (2 GB gives 2,097,152 KB), MB multiplies by 1024,
                    // and any other unit treats the number as a percentage of the snapshot
                    // datastore's capacity. A non-numeric value makes long.Parse throw, which is
                    // logged below and leaves the limit at -1.
                    if (dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "snapfreespaceunit") == null || (string)dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "snapfreespaceunit").Value == "GB")
                        customSnapshotSize = long.Parse(snapFreeSpaceStr) * 1024 * 1024;
                    else if ((string)dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "snapfreespaceunit").Value == "MB")
                        customSnapshotSize = long.Parse(snapFreeSpaceStr) * 1024;
                    else
                    {
                        try
                        {
                            // If no datastore in DatastoreList matches the name, the limit stays
                            // -1 and the check is skipped.
                            foreach (Datastore ds in DatastoreList)
                            {
                                if (ds.Name.ToLower() == snapshotDatastoreName.ToLower())
                                {
                                    // Refreshes the datastore's information and waits two seconds
                                    // before reading its capacity, so the figure is current.
                                    GetVimVcenter(v).RefreshDatastore(Datastore.GetMOref(ds.Id));
                                    GetVimVcenter(v).RefreshDatastoreAsync(Datastore.GetMOref(ds.Id));
                                    System.Threading.Thread.Sleep(2000);
                                    // summary.capacity is in bytes; dividing by 1024 gives KB,
                                    // then the percentage is applied. Example: 107,374,182,400
                                    // bytes / 1024 = 104,857,600 KB, times 2 / 100 = 2,097,152 KB.
                                    // Integer division truncates at each step.
                                    customSnapshotSize = (long.Parse(GetProperties(v, Datastore.GetMOref(ds.Id), new string[] { "summary.capacity" }, null)[0].ToString())) / 1024 * int.Parse(snapFreeSpaceStr) / 100;
                                    break;
                                }
                            }
                        }
                        catch (Exception ext)
                        {
                            WriteToLog(v, "ERROR: Failed to check available diskspace on snapshot location: " + ext.ToString(), LOGLEVEL_TWO);
                        }
                    }
                }
            }
            catch (Exception ext)
            {
                WriteToLog(v, "ERROR: Failed parse parameters concerning available diskspace on snapshot location: " + ext.ToString(), LOGLEVEL_TWO);
            }

            WriteToLog(v, "customSnapshotSize=" + customSnapshotSize, LOGLEVEL_TWO);

            // The limit only blocks the snapshot when it is larger than FreeDiskSpaceOnTargetKb(v,
            // true); equal values pass.
            if (snapFreeSpaceStr == "-1")
                WriteToLog(v, "Diskspace check on snapshot location disabled.", EventLogEntryType.Information, 53, true);
            else if (customSnapshotSize > -1 && customSnapshotSize > FreeDiskSpaceOnTargetKb(v, true))
            {
                WriteToLog(v, "ERROR: Not enough diskspace available to create snapshot due user set value.", EventLogEntryType.Error, 53, true);
                Elog.Add(v, 2, "Not enough diskspace available to create snapshot due user set value.");
                return false;
            }

            // From here the variable holds the snapshot directory for the log message, not a
            // datastore name.
            snapshotDatastoreName = v.Config.files.snapshotDirectory;
            if (!String.IsNullOrEmpty(CustomSnapshotDir))
            {
                // With a custom snapshot directory, the VM is reconfigured to it and a backup
                // directory is created on the VM's current host, found in hostList by the host
                // reference.
                ReconfigureSnapshotDir(v, CustomSnapshotDir);
                snapshotDatastoreName = CustomSnapshotDir;
                CreateTargetBackupDir(hostList.Find(s_ => s_.Id == v.Runtime.host.Value), v, null, true);
            }

            WriteToLog(v, "Trying to create snapshot (" + snapshotDatastoreName + ", disk.enableUUID = " + v.enableuuid + ").", LOGLEVEL_TWO);
            // Up to five attempts; a null task or an exception counts as a failed attempt. After
            // each failure the loop waits 10 seconds, while a returned task breaks out at once
            // without waiting.
            int i = 0;
            while (i < 5)
            {
                try
                {
                    if (!quiesced)
                        WriteToLog(v, "Quiescing disabled!", LOGLEVEL_TWO);
                    // AllowBackupOfVMmemory decides whether memory is included; the description
                    // carries the local creation time.
                    currentTask = GetVimVcenter(v).CreateSnapshot_Task(moRef, "Local DS-VDR Snapshot",
                                                                       "Local DS-VDR Snapshot (created: " + DateTime.Now + ").", AllowBackupOfVMmemory(v), quiesced);
                    if (currentTask != null)
                        break;
                }
                catch (Exception ext)
                {
                    WriteToLog(v, "ERROR: Exception caught in method CreateSnapshot (" + i + ", 5 ret)", EventLogEntryType.Error, 0, true);
                    WriteToLog(v, ext.ToString(), LOGLEVEL_THREE);
                }
                i++;
                //give a reconfigure a headstart 
                System.Threading.Thread.Sleep(10000);
            }

            if (currentTask != null)
            {
                object[] result = null;
                // The code reads result[0] as the task state, result[1] as a LocalizedMethodFault
                // and result[2] as the new snapshot reference.
                result = WaitForValuesVC(v, currentTask);

                if (result[0].Equals(TaskInfoState.success))
                {
                    WriteToLog(v, "SUCCESS (Create snapshot)", EventLogEntryType.Error, 0, false);
                    UpdateProgressThread(-17, v, "Snapshot created");
                    // The snapshot reference is stored on the VM and the VM is recorded in
                    // htVMsSnapshotted under its id; the Contains check keeps a second Add of the
                    // same key from throwing.
                    v.SnapshotLVDRcreatedIncaseBackupOfSnapshottedVM = (ManagedObjectReference)result[2];
                    if (!htVMsSnapshotted.Contains(v.Value))
                        htVMsSnapshotted.Add(v.Value, v);
                    return true;
                }
                else if (quiesced)
                {
                    // A fault message containing "timed out" is taken as success after a 20-second
                    // wait; any other fault, or one that cannot be read, leads to the non-quiesced
                    // retry.
                    bool timedOut = false;
                    WriteToLog(v, "WARNING: Creating a quiesced snapshot failed, trying non-quiesced snapshot.", EventLogEntryType.Error, 0, true);
                    eLog.Add(v, 5, "Creating a quiesced snapshot failed, trying non-quiesced snapshot.");
                    try
                    {
                        WriteToLog(v, "WARNING: " + ((LocalizedMethodFault)result[1]).localizedMessage, LOGLEVEL_TWO);
                        timedOut = ((LocalizedMethodFault)result[1]).localizedMessage.Contains("timed out");
                    }
                    catch
                    {
                        WriteToLog(v, "Failed to log error reason (create snapshot)", LOGLEVEL_TWO);
                    }
                    if (timedOut)
                    {
                        System.Threading.Thread.Sleep(20000);
                        WriteToLog(v, "WARNING: Create Snapshot timedout, assuming success here...", LOGLEVEL_THREE);
                        return true;
                    }
                    else
                        return CreateSnapshot(v, false);
                }
                else
                {
                    WriteToLog(v, "ERROR: Failed to create snapshot.", EventLogEntryType.Error, 0, true);
                    // The fault is cast only for logging; a failed cast or missing fault is caught
                    // and logged instead.
                    try
                    {
                        WriteToLog(v, ((LocalizedMethodFault)result[1]).localizedMessage, LOGLEVEL_TWO);
                    }
                    catch
                    {
                        WriteToLog(v, "Failed to log error reason (create snapshot)", LOGLEVEL_TWO);
                    }
                    return false;
                }
            }
            else
            {
                // Reached when all five attempts returned no task.
                WriteToLog(v, "ERROR: Failed to create snapshot.", EventLogEntryType.Error, 0, true);
                return false;
            }
        }

        /// <summary>
        /// Queues the VM for another backup run if retries are configured (VMretryCount above 0)
        /// and this VM's own count is below that limit. It works on the instance found in vmList by
        /// id, not the passed object, so the counter lives on the listed VM. Example: limit 2,
        /// count 1 becomes 2 and returns true; the next call fails since 2 is not below 2. Success
        /// raises VMretries, which enlarges the progress denominator in UpdateProgressThread.
        /// </summary>
        protected bool CheckEnableRetry(VirtualMachine v)
        {
            if (v == null)
                return false;
            if (vmList == null)
                return false;
            VirtualMachine actualVM = vmList.Find(vvv => vvv.Value == v.Value);
            if (actualVM == null)
                return false;
            if (VMretryCount > 0 && actualVM.VMretryCount < VMretryCount)
            {
                // A VM still in the queue is not added again and no retry is counted.
                if (VMsInBackupGroup.Contains(actualVM))
                    WriteToLog(actualVM, "ERRORFailed to enable retry of backup. VM still exists in queue.", LOGLEVEL_TWO);
                else
                {
                    actualVM.VMretryCount++;
                    WriteToLog(actualVM, "Setting retry request " + actualVM.VMretryCount, LOGLEVEL_TWO);
                    if (!VMsInBackupGroup.Contains(actualVM))
                        VMsInBackupGroup.Add(actualVM);
                    this.VMretries++;
                    actualVM.VMretryRequested = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Full check with logging and event-log reporting; see the overload below.
        /// </summary>
        protected bool CheckDiskspace(List<Disk> diskList, VirtualMachine v, long freeSpaceKbLeft)
        {
            return CheckDiskspace(diskList, v, freeSpaceKbLeft, false);
        }

        /// <summary>
        /// Sums the capacity of the VM disks that will be backed up and compares it with
        /// freeSpaceKbLeft, both in KB. A disk counts when no disabled-element entry exists for the
        /// id made of the VM id, two underscores and the disk key, or when its identifier equals
        /// _backupDiskScsiBusUnit. With checkForAllowedSizeOnly the result is just free greater
        /// than needed, with no logging, so equal values fail; otherwise equal values pass.
        /// </summary>
        protected bool CheckDiskspace(List<Disk> diskList, VirtualMachine v, long freeSpaceKbLeft, bool checkForAllowedSizeOnly)
        {
            int i = 0;
            long sumSpace = 0;
            foreach (Disk d in diskList)
            {
                // For smart-element VMs with First Disk Only, i counts disks already summed, so
                // the loop stops after the first counted disk; disabled disks skipped before it do
                // not advance i.
                if (_virtualMachinesInBackupGroupBySmartElement.Contains(v.Value) && bFirstDiskOnly && i > 0)
                {
                    WriteToLog(v, "First Disk Only detected. Skipping possibly other disks.", LOGLEVEL_TWO);
                    break;
                }

                if ((dp.FindDisabledElements(_backupGroup, null, v.Value + "__" + d.Key).Length == 0 || BuildDiskIdent(d) == _backupDiskScsiBusUnit))
                {
                    sumSpace += d.CapacityInKB;
                    i++;
                }
            }

            if (checkForAllowedSizeOnly)
                return freeSpaceKbLeft > sumSpace;
            else
            {
                WriteToLog(v, "Diskspace Left (kB): " + freeSpaceKbLeft + ", needed is (kB): " + sumSpace, LOGLEVEL_TWO);

                // Example: 10,000,000 KB free and disks of 6,000,000 and 5,000,000 KB need
                // 11,000,000. With DiskSpaceCheckEnabled this logs, adds an event-log entry and
                // returns false; with it disabled the shortfall is only logged and true is
                // returned.
                if (sumSpace > freeSpaceKbLeft)
                {
                    string s = "ERROR: The amount of free disk space of the target datastore is insufficient to store all specified disks for the current VM. ";
                    s += "The amount of free disk space is " + freeSpaceKbLeft + " kB, needed is " + sumSpace + " kB.\r\n";

                    WriteToLog(v, s + "\r\n", EventLogEntryType.Information, 0, DiskSpaceCheckEnabled);
                    if (DiskSpaceCheckEnabled)
                    {
                        eLog.Add(v, 2, "The amount of free disk space of the target datastore is insufficient to store all specified disks for the current VM. " +
                                       "The amount of free disk space is " + freeSpaceKbLeft + " kB, needed is " + sumSpace + " kB (" + this.BackupDatastore + " ).");
                        return false;
                    }
                    else
                        WriteToLog(v, "Diskspace check disabled", LOGLEVEL_TWO);
                }

                return true;
            }
        }

        /// <summary>
        /// Decides whether path belongs to the current backup set by comparing it with the expected
        /// backup directories for mainTimestamp, in both the BackupDir35 and BackupDirAgent
        /// layouts. For each pattern, the expected directory's text before its timestamp match is
        /// the prefix; path is valid when it starts with that prefix and its own timestamp match
        /// begins at the same index. The current timestamp pattern is tried first, then the old
        /// one. An exception is logged and gives false.
        /// </summary>
        protected bool IsValidGeneration(VirtualMachine v, string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            // Leading whitespace would make the prefix test at index 0 fail, so the path is
            // trimmed first.
            path = path.Trim();
            int pos = -1;
            try
            {
                string s = BackupDir35(v, mainTimestamp).Substring(0, Regex.Match(BackupDir35(v, mainTimestamp), LVDRComponent.timestampLocationPattern).Index);
                if (path.IndexOf(s) == 0 && Regex.Match(path, LVDRComponent.timestampLocationPattern).Index == Regex.Match(BackupDir35(v, mainTimestamp), LVDRComponent.timestampLocationPattern).Index)
                    return true;
                s = BackupDirAgent(v, mainTimestamp).Substring(0, Regex.Match(BackupDirAgent(v, mainTimestamp), LVDRComponent.timestampLocationPattern).Index);
                if (path.IndexOf(s) == 0 && Regex.Match(path, LVDRComponent.timestampLocationPattern).Index == Regex.Match(BackupDirAgent(v, mainTimestamp), LVDRComponent.timestampLocationPattern).Index)
                    return true;

                s = BackupDir35(v, mainTimestamp).Substring(0, Regex.Match(BackupDir35(v, mainTimestamp), LVDRComponent.oldTimestampLocationPattern).Index);
                if (path.IndexOf(s) == 0 && Regex.Match(path, LVDRComponent.oldTimestampLocationPattern).Index == Regex.Match(BackupDir35(v, mainTimestamp), LVDRComponent.oldTimestampLocationPattern).Index)
                    return true;
                s = BackupDirAgent(v, mainTimestamp).Substring(0, Regex.Match(BackupDirAgent(v, mainTimestamp), LVDRComponent.oldTimestampLocationPattern).Index);
                if (path.IndexOf(s) == 0 && Regex.Match(path, LVDRComponent.oldTimestampLocationPattern).Index == Regex.Match(BackupDirAgent(v, mainTimestamp), LVDRComponent.oldTimestampLocationPattern).Index)
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                WriteToLog(v, "Failed to check if current gen is valid: " + path.Length + " " + pos + "\r\n" + ex.ToString(), LOGLEVEL_TWO);
                return false;
            }
        }

        /// <summary>
        /// Reports step stepIdent of the current VM to the worker bw and, unless a stop was
        /// requested, to the vCenter task globalVCtaskState. Steps 1 to 3 map to Pre-Processing,
        /// Export and Post-Processing; -17 is a sentinel that forwards the free-text message with
        /// -17 as progress and never updates the vCenter task. Without a task state or worker
        /// nothing happens; a null VM sends only the message at 0.
        /// </summary>
        protected void UpdateProgressThread(int stepIdent, VirtualMachine v, string message)
        {
            if (globalVCtaskState == null)
                return;

            if (bw == null)
                return;

            if (v == null)
            {
                bw.ReportProgress(0, message);
                return;
            }

            // Steps are numbered across the whole run and scaled to a percentage, with retries
            // adding to the VM total. Example: 3 steps per VM, VMsRun.Count 2, step 2, 4 VMs and
            // no retries: (2 + 3*1)*100/4 = 125, then /3 = 41 with integer division.
            int progress = ((stepIdent + totalProgressStepsPerVM * (VMsRun.Count - 1)) * 100 / (VMsToRunTotal + VMretries)) / totalProgressStepsPerVM;

            // An out-of-range value is only logged; the -17 sentinel is exempt because its
            // computed value is not used as a percentage.
            if ((progress < 0 || progress > 100) && stepIdent != -17)
            {
                WriteToLog(null, "WARNING: Invalid process progress percentage: " + (progress + " stepIdent: " + stepIdent + " totalProgress: " + totalProgressStepsPerVM + " VMsRun: " + VMsRun + " VMsRunTotal: " + VMsToRunTotal + " vmRetries: " + VMretries), LOGLEVEL_THREE);
            }
            else
            {
                // Exceptions from the worker report are swallowed, so the vCenter update below
                // still runs.
                try
                {
                    if (stepIdent != -17)
                    {
                        switch (stepIdent)
                        {
                            case 1: bw.ReportProgress(progress, v.Name + " : Pre-Processing..."); break;
                            case 2: bw.ReportProgress(progress, v.Name + " : Export..."); break;
                            case 3: bw.ReportProgress(progress, v.Name + " : Post-Processing..."); break;
                            default: break;
                        }
                    }
                    else
                        bw.ReportProgress(-17, v.Name + " : " + message);
                }
                catch { }
            }

            // A stop request skips the vCenter update, as does the sentinel step.
            if (stopRequested)
                return;

            if (stepIdent == -17)
                return;

            try
            {
                // The vCenter task gets both the percentage and a description keyed as a Local
                // DS-VDR task description; exceptions from either call are logged, not thrown.
                if (progress >= 0 && progress <= 100)
                {
                    GetVimVcenter(v).UpdateProgress(globalVCtaskState, progress);

                    LocalizableMessage description = new LocalizableMessage();
                    description.key = "Local DS-VDR task description";
                    try
                    {
                        if (stepIdent != -17)
                        {
                            switch (stepIdent)
                            {
                                case 1: description.message = v.Name + " : Pre-Processing..."; break;
                                case 2: description.message = v.Name + " : Export..."; break;
                                case 3: description.message = v.Name + " : Post-Processing..."; break;
                                default: break;
                            }
                        }
                        else
                            description.message = v.Name + " : " + message;
                    }
                    catch { }
                    GetVimVcenter(v).SetTaskDescription(globalVCtaskState, description);
                }
            }
            catch (Exception ext)
            {
                WriteToLog(v, "Exception on updating custom task in vCenter (" + progress + ", " + globalVCtaskState + "): " + ext.ToString(), LOGLEVEL_TWO);
            }
        }

        /// <summary>
        /// Builds the export order: first VMs that export fully (no incremental support or no
        /// incremental base), by descending total disk size, then incremental VMs. Each VM is
        /// inserted before the first listed VM whose size is smaller, so equal sizes keep input
        /// order. Sizes come from GetDisksToExport, recomputed for every comparison.
        /// biggestVMsizeInMB is raised to the largest size seen and is not reset here.
        /// </summary>
        protected List<VirtualMachine> SortBySize(List<VirtualMachine> l)
        {
            List<VirtualMachine> vmsSortedBySize = new List<VirtualMachine>();
            long vmsize = 0;

            //Sort exporting full VMs by size
            foreach (VirtualMachine v in l)
            {
                vmsize = 0;
                if (!v.SupportsIncrementalBackup || String.IsNullOrEmpty(v.BaseVMincBmorValue))
                {
                    List<Disk> disks = GetDisksToExport(v);

                    long size = 0;
                    long subsize = 0;

                    foreach (Disk d in disks)
                    {
                        size += d.CapacityInKB;
                        // vmsize truncates each disk to whole MB before summing, while size keeps
                        // KB for the ordering.
                        vmsize += ((d.CapacityInKB) / 1024);
                    }

                    if (vmsize > biggestVMsizeInMB)
                        biggestVMsizeInMB = vmsize;

                    // Example: listed sizes 50 and 30 GB and a new 40 GB VM: 50 is not smaller, so
                    // insertAt becomes 1; 30 is smaller, so the loop breaks and the VM goes
                    // between them.
                    int insertAt = 0;
                    foreach (VirtualMachine vs in vmsSortedBySize)
                    {
                        List<Disk> subdisks = GetDisksToExport(vs);

                        subsize = 0;
                        foreach (Disk d in subdisks)
                        {
                            subsize += d.CapacityInKB;
                        }

                        if (subsize < size)
                            break;

                        insertAt++;
                    }

                    vmsSortedBySize.Insert(insertAt, v);
                    WriteToLog(null, v.Name + ": " + vmsize + " MB (full)", LOGLEVEL_TWO);
                    WriteToLog(null, "EXPORTING VM " + v.Name, LOGLEVEL_TWO);
                }
            }

            //Sort incrementals
            foreach (VirtualMachine v in l)
            {
                vmsize = 0;
                if (v.SupportsIncrementalBackup && !String.IsNullOrEmpty(v.BaseVMincBmorValue))
                {
                    List<Disk> disks = GetDisksToExport(v);

                    long size = 0;
                    long subsize = 0;

                    foreach (Disk d in disks)
                    {
                        size += d.CapacityInKB;
                    }

                    if ((size / 1024) > biggestVMsizeInMB)
                        biggestVMsizeInMB = (size / 1024);

                    int insertAt = 0;
                    foreach (VirtualMachine vs in vmsSortedBySize)
                    {
                        // VMs without incremental support stay ahead of every incremental VM;
                        // incremental VMs are compared by size only with the remaining entries.
                        if (!vs.SupportsIncrementalBackup)
                        {
                            insertAt++;
                            continue;
                        }

                        List<Disk> subdisks = GetDisksToExport(vs);

                        subsize = 0;
                        foreach (Disk d in subdisks)
                        {
                            subsize += d.CapacityInKB;

                            // Disk details are logged once per listed VM, marked by "diskdetails"
                            // in its Logged collection. The cast fails for backings that are not
                            // VirtualDiskFlatVer2BackingInfo, so the catch logs the line without
                            // the mode.
                            if (!vs.Logged.Contains("diskdetails"))
                            {
                                try
                                {
                                    WriteToLog(vs, "Disk label: " + d.Label + ", Size (GB): " + (d.CapacityInKB / 1024 / 1024) + ", backing: " + d.Backing + ", mode: " + ((VirtualDiskFlatVer2BackingInfo)d.Backing).diskMode, LOGLEVEL_TWO);
                                }
                                catch
                                {
                                    WriteToLog(vs, "Disk label: " + d.Label + ", Size (GB): " + (d.CapacityInKB / 1024 / 1024) + ", backing: " + d.Backing + ", mode: <failed to identify>", LOGLEVEL_TWO);
                                }
                                finally
                                {
                                    vs.Logged.Add("diskdetails");
                                }
                            }
                        }

                        if (subsize < size)
                            break;

                        insertAt++;
                    }

                    vmsSortedBySize.Insert(insertAt, v);
                    WriteToLog(null, v.Name + ": " + (size / 1024) + " MB (incremental)", LOGLEVEL_TWO);
                    WriteToLog(null, "EXPORTING VM " + v.Name, LOGLEVEL_TWO);
                }
            }

            // Estimated wait is the biggest VM's size in GB divided by ThroughputGBmin.
            WriteToLog(null, "Biggest VM ---> " + this.biggestVMsizeInMB + " MB, makes a total waiting time of: " + (this.biggestVMsizeInMB / 1024 / ThroughputGBmin) + " min", LOGLEVEL_TWO);

            return vmsSortedBySize;
        }

        /// <summary>
        /// Returns the disks of the VM to back up, starting from GetDiskNodes and filtered by this
        /// group's BackupItems rows for the VM. Rows whose disk does not start with '-' form an
        /// include list; when there is none, rows starting with '-' exclude the named disk. Disks
        /// are matched as "disk" + Key + ".vmdk", so "disk2001.vmdk" selects the disk with Key 2001
        /// and "-disk2001.vmdk" removes it. Smart-element VMs in First Disk Only mode keep just the
        /// first remaining disk.
        /// </summary>
        public List<Disk> GetDisksToExport(VirtualMachine v)
        {
            List<Disk> disks = GetDiskNodes(v);
            List<string> supportedDisks = new List<string>();

            foreach (LVDR_DataSet.BackupItemsRow r in DbData.DataSet.BackupItems.Rows)
            {
                if (r.ID == v.Value && r.backupGroup == this._backupGroup)
                {
                    // A row with an empty disk ends the scan for include rows; includes read
                    // before it still apply.
                    if (r.disk == "")
                        break;
                    else if (r.disk.IndexOf("-") != 0)
                    {
                        supportedDisks.Add(r.disk);
                    }
                }
            }

            if (supportedDisks.Count == 0)
            {
                foreach (LVDR_DataSet.BackupItemsRow r in DbData.DataSet.BackupItems.Rows)
                {
                    if (r.ID == v.Value && r.backupGroup == this._backupGroup && r.disk.IndexOf("-") == 0)
                    {
                        // If no disk matches, Find returns null and Remove leaves the list
                        // unchanged.
                        disks.Remove(disks.Find(d => ("disk" + d.Key + ".vmdk") == r.disk.Substring(1)));
                    }
                }
            }
            else
            {
                // Disks missing from the include list are collected first and removed afterwards,
                // since removing from disks while iterating it would throw.
                List<Disk> temp = new List<Disk>();
                foreach (Disk d in disks)
                {
                    bool match = false;
                    foreach (string s in supportedDisks)
                    {
                        if (("disk" + d.Key + ".vmdk") == s)
                            match = true;
                    }

                    if (!match)
                        temp.Add(d);
                }

                foreach (Disk d in temp)
                {
                    disks.Remove(d);
                }
            }

            if (this._virtualMachinesInBackupGroupBySmartElement.Contains(v.Value) && this.bFirstDiskOnly)
            {
                while (disks.Count > 1)
                    disks.Remove(disks[disks.Count - 1]); // removing last element only
            }

            return disks;
        }

        /// <summary>
        /// Checks whether host s can register VM v. The host state is read fresh from vCenter
        /// through GetProperties rather than from the cached s.Runtime, and the host must be
        /// connected, out of maintenance mode and powered on; each rejection is logged as warning
        /// event 17.
        /// </summary>
        protected bool IsValidRegisterHost(HostSystem s, VirtualMachine v)
        {
            //Validations:
            if (s == null)
                return false;

            if (s.Runtime == null)
                return false;

            HostRuntimeInfo hostRuntime = (HostRuntimeInfo)(GetProperties(v, HostSystem.GetMOref(s.Id), new string[] { "runtime" }, null)[0]);

            if (hostRuntime.connectionState != HostSystemConnectionState.connected)
            {
                WriteToLog(v, "Skipped register host " + s.Name +
                              " (connection state: " + hostRuntime.connectionState +
                              "): " + s.Name + " (" + s.Config.product.fullName +
                              ", " + hostRuntime.connectionState +
                              ", " + hostRuntime.powerState + ")", EventLogEntryType.Warning, 17, true);
                return false;
            }

            if (hostRuntime.inMaintenanceMode)
            {
                WriteToLog(v, "Skipped register host " + s.Name +
                              " (in maintenance mode: " + hostRuntime.inMaintenanceMode +
                              "): " + s.Name + " (" + s.Config.product.fullName +
                              ", " + hostRuntime.connectionState +
                              ", " + hostRuntime.powerState + ")", EventLogEntryType.Warning, 17, true);
                return false;
            }

            if (hostRuntime.powerState != HostSystemPowerState.poweredOn)
            {
                WriteToLog(v, "Skipped register host " + s.Name +
                              " (power state: " + hostRuntime.powerState +
                              "): " + s.Name + " (" + s.Config.product.fullName +
                              ", " + hostRuntime.connectionState +
                              ", " + hostRuntime.powerState + ")", EventLogEntryType.Warning, 17, true);
                return false;
            }

            try
            {
                int vmVersionInt;
                // Config.version is read from index 4 as a number, so "vmx-07" gives 7; hardware
                // versions above 6 need a host whose product version starts with 4 or higher.
                // Example: vmx-07 on a host at 3.5.0 is rejected. A failed TryParse accepts the
                // host, and an exception is logged and also accepts it.
                if (int.TryParse(v.Config.version.Substring(4), out vmVersionInt) && vmVersionInt > 6 && int.Parse(s.Config.product.version.Substring(0, 1)) < 4)
                {
                    WriteToLog(v, "WARNING: Invalid register host:  (" + s.Name + ") unsupported, " + v.Config.version + " " + s.Config.product.version, LOGLEVEL_TWO);
                    return false;
                }
            }
            catch (Exception ext)
            {
                WriteToLog(v, "WARNING: Failed to verify register host in virtual hardware compatibility: " + ext.ToString(), LOGLEVEL_TWO);
            }

            return true;
        }

        /// <summary>
        /// Checks whether host s can export VM v. The VM needs at least one disk to export and the
        /// host must be connected, out of maintenance mode and powered on, though an unknown power
        /// state only logs a warning. For full exports each disk's datastore must be reachable from
        /// the host and, with ForceCurrentHost, the host must be the one running the VM. The backup
        /// datastore must be reachable in every case; lst, or DatastoreList when null, supplies
        /// datastores for the disk check.
        /// </summary>
        public bool IsValidExportHost(HostSystem s, VirtualMachine v, List<Datastore> lst)
        {
            //Validations:
            if (s == null)
                return false;

            if (v == null)
                return false;

            List<Disk> disks = GetDisksToExport(v);
            if (disks.Count < 1)
                return false;

            if (s.Runtime.inMaintenanceMode)
                return false;

            if (s.Runtime.connectionState != HostSystemConnectionState.connected)
                return false;

            // unknown state occasionally occurs if vCenter needs a reboot
            if (s.Runtime.powerState == HostSystemPowerState.unknown)
                WriteToLog(v, "WARNING: Powerstate unknown detected. Probably restarting vCenter will solve this issue. Skipping powerstate check...", EventLogEntryType.Warning, 123, false);
            else if (s.Runtime.powerState != HostSystemPowerState.poweredOn)
                return false;

            List<Datastore> db = lst;
            if (db == null)
                db = this.DatastoreList;

            bool valid = true;
            try
            {
                // Refreshes the shared bFirstDiskOnly flag from the "First Disk Only" parameter; a
                // missing parameter or unparseable value leaves it false. GetDisksToExport and
                // CheckDiskspace read this flag, so calls made after this point see the new value.
                Boolean.TryParse(dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "First Disk Only").Value.Trim(), out bFirstDiskOnly);
            }
            catch
            {
                bFirstDiskOnly = false;
            }

            // Full-export condition: incremental backup suppressed or not supported, or neither an
            // incremental base reference nor a base container is set.
            if (SuppressIncrementalBackup || !v.SupportsIncrementalBackup || (string.IsNullOrEmpty(v.BaseVMincBmorValue) && string.IsNullOrEmpty(v.VmIncBaseContainer)))
            {
                // Check if target(s) visible (full export...)
                try
                {
                    foreach (Disk d in GetDisksToExport(v))
                    {
                        bool match = false;
                        foreach (Datastore ds in db) // caution: also called with datastorelist
                        {
                            // A disk without files cannot match any datastore, so it ends up
                            // marking the host invalid.
                            if (d == null || d.DiskFiles == null || d.DiskFiles.Count < 1)
                            {
                                WriteToLog(v, "WARNING: Failed to verify disk (empty diskfile): " + d.Key + " (" + d.Label + "): Creating and committing a snapshot for the VM will probably resolve the issue.", LOGLEVEL_TWO);
                                continue;
                            }

                            // The datastore is taken from the first disk file's path; only that
                            // datastore is checked for access.
                            if (LVDRComponent.FindDatastoreName(d.DiskFiles[0]) != ds.Name)
                                continue;

                            if (HasAccess(s, ds))
                            {
                                match = true;
                                break;
                            }
                        }

                        if (!match)
                        {
                            valid = false;
                            break;
                        }

                        // With First Disk Only and a VM matching the group's smart criteria, only
                        // the first disk is checked.
                        if (MatchSmartCriteria(_backupGroup, v, dp.DataSet.SmartElements.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "'")) && bFirstDiskOnly)
                            break;
                    }
                }
                catch (Exception ext)
                {
                    WriteToLog(v, "WARNING: Failed to check export host supporting a virtual disk.", EventLogEntryType.Warning, 17, false);
                    WriteToLog(v, ext.ToString(), LOGLEVEL_TWO);
                    // Any exception during the disk check makes the host invalid.
                    valid = false;
                }
                finally
                {
                    if (lst == null)
                        db = null;
                }
            }

            // Check if backup datastore(s) are visible (full + incremental export...)
            foreach (Datastore ds in DatastoreList)
            {
                // This also runs for incremental exports; a backup datastore the host cannot
                // access rejects the host at once.
                if (ds.Name != BackupDatastore)
                    continue;
                if (!HasAccess(s, ds))
                {
                    return false;
                }
            }

            if (valid && (SuppressIncrementalBackup || !v.SupportsIncrementalBackup || (string.IsNullOrEmpty(v.BaseVMincBmorValue) && string.IsNullOrEmpty(v.VmIncBaseContainer))))
            {
                // ForceCurrentHost applies only to full exports that have passed so far.
                if (ForceCurrentHost && s.Id != v.Runtime.host.Value)
                {
                    WriteToLog(v, "WARNING: Invalid export host: detected ESXi (" + s.Name + ") host not hosting the VM currently, " + s.Config.product.fullName, LOGLEVEL_THREE);
                    return false;
                }
            }

            try
            {
                int vmVersionInt;
                // Same hardware-version rule as IsValidRegisterHost; a parse exception is logged
                // and does not reject the host.
                if (int.TryParse(v.Config.version.Substring(4), out vmVersionInt) && vmVersionInt > 6 && int.Parse(s.Config.product.version.Substring(0, 1)) < 4)
                {
                    WriteToLog(v, "WARNING: Invalid export host:  (" + s.Name + ") unsupported, " + v.Config.version + " " + s.Config.product.version, LOGLEVEL_TWO);
                    return false;
                }
            }
            catch (Exception ext)
            {
                WriteToLog(v, "WARNING: Failed to verify export host in virtual hardware compatibility: " + ext.ToString(), LOGLEVEL_TWO);
            }


            return valid;
        }

        #endregion
    }
}
