/*
 * Builds the backup copy of a virtual machine and tidies up after it. FixVmxFileLine rewrites one
 * line of a source VMX configuration: it returns null to drop the line, a changed line, or the
 * line as it was. ExportAndDisconnect is the per-VM worker: it takes a List<object> holding the VM
 * and, optionally, the target host, and calls Export. If RegisterVC is off it unregisters the
 * backup VM, and on failure it marks the VM as failed and commits leftover snapshots. Its finally
 * block restores fault tolerance and the snapshot directory, removes the run lock and logs sizes
 * and generations. UnregisterVMvCenter makes up to four unregister attempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Web.Services.Protocols;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;


namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Callers drop the line when null comes back. The checks run in order, so an earlier rule
        /// wins: for example "ethernet0.dvs.switchId" is kept by the switchid check before the
        /// broader ethernet dvs rule can drop it. foundDVS is never set or read here.
        /// </summary>
        protected string FixVmxFileLine(VirtualMachine v, string line, List<Disk> disks, ref bool foundDVS)
        {
            if (string.IsNullOrEmpty(line))
            {
                return null;
            }

            // Drops any line with "uuid" anywhere in it, in any letter case, not only at the
            // start, so the copy carries none of the source's UUID entries.
            if (line.ToLower().IndexOf("uuid") > -1)
                return null;

            if (line.ToLower().IndexOf("annotation") == 0)
                return null;

            if (line.ToLower().IndexOf("backupinprogress") == 0)
                return null;

            if (line.ToLower().IndexOf("backup.group.") == 0)
                return null;

            if (line.ToLower().IndexOf("workingdir") == 0)
                return null;

            // The two dots match any two characters, so "ethernet0.startConnected" matches. The
            // match is case sensitive on the raw line, and every matching line is dropped so that
            // only the forced value added below remains.
            string patternNic = @"^ethernet..startConnected.*$";
            if (Regex.IsMatch(line, patternNic))
            {
                return null;
            }

            if (line.ToLower().Contains("dvs.switchid"))
            {
                return line;
            }

            patternNic = @"^ethernet..dvs.*$";
            if (Regex.IsMatch(line, patternNic))
            {
                return null;
            }
            WriteToLog(v, line, LOGLEVEL_THREE);

            // Matched against the lowercased line, so "TRUE" also matches. Example:
            // 'ethernet0.present = "TRUE"' returns itself plus 'ethernet0.startConnected =
            // "false"', which leaves the copy's adapter disconnected at power on. The two lines
            // are joined by CRLF and end with LF.
            patternNic = @"^ethernet..present = ""true"".*$";
            if (Regex.IsMatch(line.ToLower(), patternNic))
            {
                return line + "\r\n" + line.Substring(0, line.IndexOf(".present")) + ".startConnected = \"" + "false" + "\"\n";
            }

            if (line.ToLower().IndexOf("displayname") == 0)
            {
                return "displayName = \"Backup_of_" + v.Name + "\"";
            }

            // The prefix tests are case sensitive. The loop takes the first disk whose "bus:unit"
            // prefix and controller type match the line. If that disk is disabled or has a flat
            // backing whose mode is not "persistent", the loop stops with theDisk still null, so
            // the line passes through unchanged.
            if (line.IndexOf("sata") == 0 || line.IndexOf("scsi") == 0 || line.IndexOf("ide") == 0)
            {
                Disk theDisk = null;
                foreach (Disk tmpD in disks)
                {
                    if (line.IndexOf("scsi" + tmpD.Controller.BusNumber + ":" + tmpD.UnitNumber) == 0 && tmpD.Controller.IsSCSI)
                    {
                        if (tmpD.Disabled)
                        {
                            break;
                        }
                        else if (tmpD.Backing is Vim25Api.VirtualDiskFlatVer2BackingInfo
                            && (tmpD.Backing as Vim25Api.VirtualDiskFlatVer2BackingInfo).diskMode != "persistent")
                        {
                            break;
                        }
                        {
                            theDisk = tmpD;
                            break;
                        }
                    }
                    else if (theDisk == null && line.IndexOf("ide" + tmpD.Controller.BusNumber + ":" + tmpD.UnitNumber) == 0 && tmpD.Controller.IsIde)
                    {
                        if (tmpD.Disabled)
                        {
                            break;
                        }
                        else if (tmpD.Backing is Vim25Api.VirtualDiskFlatVer2BackingInfo
                            && (tmpD.Backing as Vim25Api.VirtualDiskFlatVer2BackingInfo).diskMode != "persistent")
                        {
                            break;
                        }
                        {
                            theDisk = tmpD;
                            break;
                        }
                    }
                    else
                    {
                        if (theDisk == null && line.IndexOf("sata" + tmpD.Controller.BusNumber + ":" + tmpD.UnitNumber) == 0 && tmpD.Controller.IsSATA)
                        {
                            if (tmpD.Disabled)
                            {
                                break;
                            }
                            else if (tmpD.Backing is Vim25Api.VirtualDiskFlatVer2BackingInfo
                                && (tmpD.Backing as Vim25Api.VirtualDiskFlatVer2BackingInfo).diskMode != "persistent")
                            {
                                break;
                            }
                            {
                                theDisk = tmpD;
                                break;
                            }
                        }
                    }
                }

                // "filename" must appear after position 0, so only "xxxN:M.fileName" style entries
                // are rewritten. Lines for disks that were not chosen stay as they are.
                if (theDisk != null && theDisk.DiskFiles.Count > 0 && line.ToLower().IndexOf("filename") > 0)
                {
                    // Takes the text from just after the first quote to the end of the line,
                    // closing quote included, then the part between the last '/' and ".vmdk".
                    // Example: 'scsi0:1.fileName = "/vmfs/volumes/ds1/vm/vm_1.vmdk"' gives "vm_1",
                    // and with no '/' start becomes -1 and the same result follows.
                    int start = line.IndexOf("\"");
                    int end = line.Length - 1;
                    string diskName = line.Substring(start + 1, end - start);
                    start = diskName.LastIndexOf('/');
                    end = diskName.LastIndexOf(".vmdk");
                    diskName = diskName.Substring(start + 1, end - start - 1);
                    // Prefixes the base name with controller, bus and unit, for example
                    // "scsi0_1_vm_1", which is the start of the file name this disk has among
                    // DiskFiles.
                    if (theDisk.Controller.IsIde)
                    {
                        diskName = "ide" + theDisk.Controller.BusNumber + "_" + theDisk.UnitNumber + "_" + diskName;
                    }
                    else if (theDisk.Controller.IsSATA)
                    {
                        diskName = "sata" + theDisk.Controller.BusNumber + "_" + theDisk.UnitNumber + "_" + diskName;
                    }
                    else
                    {
                        diskName = "scsi" + theDisk.Controller.BusNumber + "_" + theDisk.UnitNumber + "_" + diskName;
                    }
                    // Takes the first DiskFiles entry whose file name starts with the prefix and
                    // writes only that bare name into a fresh fileName line. If none matches, the
                    // original line falls through to the return at the end.
                    foreach (string diskFileName in theDisk.DiskFiles)
                    {
                        if (diskFileName.Substring(diskFileName.LastIndexOf("/") + 1).StartsWith(diskName))
                        {
                            if (theDisk.Controller.IsIde)
                            {
                                return "ide" + theDisk.Controller.BusNumber + ":" + theDisk.UnitNumber + ".fileName = \""
                                    + diskFileName.Substring(diskFileName.LastIndexOf("/") + 1) + "\"";
                            }
                            else if (theDisk.Controller.IsSATA)
                            {
                                return "sata" + theDisk.Controller.BusNumber + ":" + theDisk.UnitNumber + ".fileName = \""
                                    + diskFileName.Substring(diskFileName.LastIndexOf("/") + 1) + "\"";
                            }
                            else
                            {
                                return "scsi" + theDisk.Controller.BusNumber + ":" + theDisk.UnitNumber + ".fileName = \""
                                    + diskFileName.Substring(diskFileName.LastIndexOf("/") + 1) + "\"";
                            }
                        }
                    }
                }
            }
            return line;
        }

        /// <summary>
        /// args must be a List&lt;object&gt; with the VirtualMachine at index 0. Index 1, if
        /// present, must be the target HostSystem, which the lock file cleanup uses to find the
        /// datacenter.
        /// </summary>
        protected void ExportAndDisconnect(object args)
        {
            string tempSnapshotDir = null;
            VirtualMachine backupVm = null;
            // Memory profile (+)
            try
            {
                // The process counters are in bytes, and dividing twice by 1024 gives MB to one
                // decimal. Any failure is swallowed so that logging never blocks a backup.
                WriteToLog(null, "Mem usage: " + Math.Round(((System.Diagnostics.Process.GetCurrentProcess().PeakWorkingSet64 / 1024f) / 1024f), 1) + " MB (used max), "
                                + Math.Round(((System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / 1024f) / 1024f), 1) + " MB (current), "
                                + Math.Round(((System.Diagnostics.Process.GetCurrentProcess().PrivateMemorySize64 / 1024f) / 1024f), 1) + " MB (max priv. mem alloc.), "
                                + exportThreads.Count + " export threads running (JobsPhost: " + JobsPerExportHost + ")", LOGLEVEL_TWO);
            }
            catch { }
            // Memory profile (-)

            if (loginErrorVcenter > 20)
            {
                WriteToLog(null, "ERROR: -----> S T O P >>> Too many vCenter login errors. Stopping Backup!", LOGLEVEL_TWO);
                // Only raises the shared stop flag. This method still goes on to call Export.
                stopRequested = true;
            }

            try
            {
                backupVm = (args as List<object>)[0] as VirtualMachine;

                // The current snapshot directory is saved here so that the finally block can put
                // it back after a custom snapshot directory was used.
                tempSnapshotDir = backupVm.Config.files.snapshotDirectory;
                // When the caller passed only the VM, the default export host is appended in
                // place, so the later code that reads index 1 sees it.
                if ((args as List<object>).Count < 2 && exportToHost != null)
                {
                    (args as List<object>).Add(exportToHost);
                }
                try
                {
                    WriteToLog(null, "Backup start: VM: " + backupVm.Name + " target-ESX: (" + ((args as List<object>)[1] as HostSystem).Name + ")", LOGLEVEL_TWO);
                }
                catch
                {
                    WriteToLog(null, "Backup start: VM: " + backupVm.Name + " target-ESX: (<<failed to cast from input>>)", LOGLEVEL_TWO);
                }
                try
                {
                    // Show user session count before start
                    string mor = "<vm not fetched>: ";
                    if (backupVm != null)
                    {
                        mor = backupVm.Name + ": ";
                    }

                    // Reads the length of the session manager's sessionList only for the log. Any
                    // failure, including a null property result, is ignored.
                    int cnt = (GetProperties(backupVm, GetVimVcenter(backupVm).RetrieveServiceContent(ServiceInstance).sessionManager, new string[] { "sessionList" }, null)[0] as Vim25Api.UserSession[]).Length;
                    WriteToLog(null, "Running export now: " + mor + "vCenter User Sessions: " + cnt, LOGLEVEL_TWO);
                }
                catch { }
                Export(args);

                #region unregister VM from vCenter, if the setting RegisterVC is disabled
                // With vCenter registration turned off, the backup VM made by Export is
                // unregistered again. It is found through its stored base MOR value, and a warning
                // is logged when that value is empty.
                if (!RegisterVC)
                {
                    if (String.IsNullOrEmpty(backupVm.BaseVMincBmorValue))
                    {
                        WriteToLog(backupVm, "WARNING: Failed to detect backup VM to unregister.", LOGLEVEL_TWO);
                    }
                    else
                    {
                        UnregisterVMvCenter(backupVm, VirtualMachine.GetMOref(backupVm.BaseVMincBmorValue));
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                // Explicit hard fail end event to DSA if the ExportAndDisconnect crashes
                try
                {
                    // Event type 2 records the hard failure for this VM. Each reporting step has
                    // its own try so that one failing report does not stop the rest of the
                    // cleanup.
                    eLog.Add(backupVm, 2, "Unexpectedly interrupted (Export exception caught)");
                }
                catch { }
                try
                {
                    WriteToLog(backupVm, "Error occurred when running backup group (exception thrown by Export): " + _backupGroup + ".\r\n\r\n" + e.ToString(), LOGLEVEL_TWO);
                }
                catch { }
                #region set vCenter backup status field to abort
                if (backupVm != null)
                {
                    SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (General error)", backupVm.Value);
                }
                #endregion

                #region commit all snapshots if there are any leftover snapshots from crash
                try
                {
                    // Leftover snapshots are committed only when the settings do not allow backing
                    // up VMs that have snapshots. A failure here is logged and does not propagate.
                    if (GetNumberOfSnapshots(backupVm as VirtualMachine) > 0
                                    && !AllowBackupOfVMsHavingSnapshot)
                    {
                        CommitAllSnapshots(backupVm);
                    }
                }
                catch (Exception ex)
                {
                    WriteToLog(backupVm, "ERROR: Failed to fetch/commit snapshots when handling exception in ExportAndDisconnect:\r\n" + ex.ToString(), LOGLEVEL_THREE);
                }
                #endregion
            }
            finally
            {
                #region Reset the backup status
                if (backupVm != null)
                {
                    WriteToLog(backupVm, "FT VM get: " + backupVm.FaultToleranceSecondaryVmHost, LOGLEVEL_TWO);

                    // A set FaultToleranceSecondaryVmHost is taken as fault tolerance having been
                    // on for this VM, so it is turned back on.
                    if (!(backupVm.FaultToleranceSecondaryVmHost == null))
                    {
                        TurnOnFaultTolerance(backupVm);
                    }

                    if (!string.IsNullOrEmpty(backupVm.ProxyIp))
                    {
                        // Wraps the proxy IP in '+' characters; an empty or null value is left
                        // untouched.
                        backupVm.ProxyIp = "+" + backupVm.ProxyIp + "+";
                    }
                    // Runs only on a retry count of 0 or one equal to the configured VMretryCount,
                    // which the code treats as the last try. The VM leaves the running list only
                    // then.
                    if (backupVm.VMretryCount == 0 || backupVm.VMretryCount == VMretryCount)
                    {
                        // last try! - will we end this now successfully? Then report the target VM size to show usage!
                        try
                        {
                            VMsRunningBackup.Remove(backupVm.Value);
                            WriteToLog(backupVm, "Removed VM from global unlock list.", LOGLEVEL_THREE);

                            double sizeCheckBytes = PrintTargetVMSize(backupVm);

                            if (sizeCheckBytes > 0)
                            {
                                // The value from PrintTargetVMSize is divided by 1024*1024 and
                                // logged with a "GB" label, rounded to one decimal; for example
                                // 5242880 becomes 5. Zero or a negative result skips the size
                                // report.
                                sizeCheckBytes = Math.Round(sizeCheckBytes / (1024 * 1024), 1);
                                WriteToLog(backupVm, "Current used target VM container disk space used: " + sizeCheckBytes + " GB", LOGLEVEL_TWO);
                                string genStr = "";
                                if (backupVm.GenerationsCountedIncremental > 0)
                                {
                                    genStr = " (Generation count: " + backupVm.GenerationsCountedIncremental + ")";
                                }
                                eLog.Add(backupVm, 6, "\r\n\tBackup VM size: " + sizeCheckBytes + " GB" + genStr);
                            }

                            #region generation count info
                            WriteToLog(backupVm, "Count of generations detected (full): " + backupVm.GenerationsCountedFull + " (" + Math.Round((backupVm.UsedSpaceKbGensFull / (1024 * 1024)), 1) + " GB)", LOGLEVEL_TWO);
                            eLog.Add(backupVm, 6, "\r\n\tGenerations detected (full): " + backupVm.GenerationsCountedFull + " (" + Math.Round((backupVm.UsedSpaceKbGensFull / (1024 * 1024)), 1) + " GB)");

                            // A VM with incremental generations that holds more full generations
                            // than getGenerations allows is recorded once, keyed by its MOR value.
                            // The Contains check keeps a second run from adding a duplicate key.
                            if (backupVm.GenerationsCountedIncremental > 0
                                && backupVm.GenerationsCountedFull > getGenerations(backupVm)
                                )
                            {
                                if (sizeCheckBytes > 0)
                                {
                                    eLog.Add(backupVm, 6, "\r\n\r\nLocal DS-VDR detected more than one incremental backup VM container folder. Please remove older generation folders to free diskspace.");
                                }
                                if (!htVMsHavingExcessGenerations.Contains(backupVm.Value))
                                {
                                    htVMsHavingExcessGenerations.Add(backupVm.Value, backupVm);
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            WriteToLog(null, "ERROR: Handling ExportAndDisconnect failed: " + ex.ToString(), LOGLEVEL_THREE);
                        }
                    }
                }
                #endregion
                #region Reconfigure snapshot dir if it was a custom snapshot directory used
                UpdateProgressThread(-17, (args as List<object>)[0] as VirtualMachine, "Finished export, final cleanup");

                // Restores the snapshot directory saved at the start. If the VM could not be read
                // before that point, the saved value is null.
                if (CustomSnapshotDir != null && CustomSnapshotDir != "")
                {
                    WriteToLog((args as List<object>)[0] as VirtualMachine, "Reconfiguring temp snapshot dir from '" + CustomSnapshotDir + "' to '" + tempSnapshotDir + "'", LOGLEVEL_THREE);
                    ReconfigureSnapshotDir((args as List<object>)[0] as VirtualMachine, tempSnapshotDir);
                    WriteToLog((args as List<object>)[0] as VirtualMachine, SUCCESS, LOGLEVEL_THREE);
                }
                #endregion

                #region Reset the renamed target VMX and remove the lock file (from leftover rename config)
                try
                {
                    WriteToLog(((args as List<object>)[0] as VirtualMachine), "Trying to delete the source target lock file '" + ((args as List<object>)[0] as VirtualMachine).VmIncBaseContainer, LOGLEVEL_TWO);

                    // The concatenation equals the bare lock name only when VmIncBaseContainer is
                    // null or empty, so deletion is tried only with a real container path. A
                    // failure, including a missing host at index 1, is caught and logged.
                    if (((args as List<object>)[0] as VirtualMachine).VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK" != "Local DS-VDR_BACKUPRUN_LOCK")
                    {
                        WriteToLog(((args as List<object>)[0] as VirtualMachine), "Trying to delete the source target lock file '" + ((args as List<object>)[0] as VirtualMachine).VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK/'", LOGLEVEL_TWO);
                        DeleteFileVcenter(((args as List<object>)[0] as VirtualMachine), ((args as List<object>)[0] as VirtualMachine).VmIncBaseContainer + "Local DS-VDR_BACKUPRUN_LOCK/", Datacenter.GetMOref(FindDatacenter(((args as List<object>)[1] as HostSystem)).Id), false);
                    }
                }
                catch
                {
                    WriteToLog(((args as List<object>)[0] as VirtualMachine), "Failed to delete the target lock file.", LOGLEVEL_TWO);
                }
                #endregion
                #region Report to user, as well as eLog total generation (backup VM) size
                try
                {
                    // Counts the event log entries of type 6 by a filter expression. TimestampEnd
                    // takes the local time in the yyMMdd-HHmm format.
                    WriteToLog(backupVm, String.Format("Eventlogger-Entries (display): {0}.", eLog.Log.Select("type = " + 6).Length), LOGLEVEL_TWO);
                    backupVm.TimestampEnd = (DateTime.Now).ToString("yyMMdd-HHmm");
                    WriteToLog(backupVm, String.Format("Finished backing up the virtual machine {0}.", ((args as List<object>)[0] as VirtualMachine).Name), LOGLEVEL_TWO);
                }
                catch { }
                #endregion
            }
        }

        /// <summary>
        /// Returns true on success, or when the error text contains "deleted", which is treated as
        /// the VM already being gone. Returns false when morVcenter is null or all four attempts
        /// fail.
        /// </summary>
        public bool UnregisterVMvCenter(VirtualMachine vmLog, Vim25Api.ManagedObjectReference morVcenter)
        {
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    try
                    {
                        // Reading morVcenter.Value throws when the reference is null. The catch
                        // then logs a warning and gives up at once, because default for this
                        // reference type is null.
                        WriteToLog(vmLog, "Trying to unregister VM from vCenter (" + morVcenter.Value + ")", LOGLEVEL_THREE);
                    }
                    catch
                    {
                        WriteToLog(vmLog, "WARNING: Trying to unregister VM from vCenter (" + morVcenter + " - invalid MOR!)", LOGLEVEL_THREE);
                        if (morVcenter == default(Vim25Api.ManagedObjectReference))
                            return false;
                    }
                    GetVimVcenter(vmLog).UnregisterVM(morVcenter);
                    WriteToLog(vmLog, "SUCCESS (UnregisterVMvCenter)", LOGLEVEL_TWO);
                    // After a successful unregister, the matching entry is taken out of
                    // backupVMsList by MOR value so that the list no longer holds the unregistered
                    // VM.
                    if (backupVMsList.Find(delegate(VirtualMachine vR) { return vR.Value == morVcenter.Value; }) != null)
                    {
                        backupVMsList.Remove(backupVMsList.Find(delegate(VirtualMachine vR) { return vR.Value == morVcenter.Value; }));
                    }
                    return true;
                }
                catch (Exception e)
                {
                    // Every failed attempt adds a type 5 event. The fourth one (i is 3) adds a
                    // second, more general entry.
                    eLog.Add(vmLog, 5, "Failed to unregister previous backup");
                    WriteToLog(vmLog, "WARNING: Failed to unregister a VM: " + e.Message, LOGLEVEL_THREE);
                    if (i > 2)
                    {
                        eLog.Add(vmLog, 5, "Failed to unregister a VM");
                    }
                    if (e.ToString().ToLower().Contains("deleted"))
                    {
                        return true;
                    }
                    // Waits 18 seconds before the next attempt, and also after the fourth before
                    // returning false, so a run of failures spends up to 72 seconds asleep.
                    Thread.Sleep(1000 * 18);
                }
            }
            return false;
        }
    } //LVDRBackup
}
