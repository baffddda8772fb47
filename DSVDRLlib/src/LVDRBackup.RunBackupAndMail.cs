/*
 * Runs one backup group from start to finish and mails a plain-text report of the result. It first
 * checks the schedule string, loads mail and group settings, rejects skipped or disabled runs,
 * logs in to the VC server and loads its inventory; each early failure logs the problem and sends
 * a short error mail before returning. It then picks the target from _runNowValue or
 * _VMvalueBackup, logs licence details, and calls RunP2VImport or RunBackup according to
 * ExportMethod. A finally block releases the group's VM locks, destroys proxies, settles the
 * status from eLog rows, prunes BackupGroupVmIncBroot, commits leftover snapshots and disconnects
 * export hosts. Last, it builds the report, merges the per-VM log files, sends the mail and
 * disconnects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using Seldara.LVDR.DB;
using Seldara.LVDR.DB.LVDR_DataSetTableAdapters;
using Seldara.LVDR;
using PhysicalMachine = Seldara.LVDR.DB.LVDR_DataSet.PhysicalMachineRow;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        #region Run Backup And Mail & all run methods
        /// <summary>
        /// Run a VM backup task and send an e-mail with the results.
        /// </summary>

        public void RunBackupAndMail(
            string ScheduleInf,
            Hashtable VMsRunningBackup,
            Hashtable IPsGloballyInUse,
            BackgroundWorker bw)
        {
            // The hashtables are stored by reference, so the removals in the finally block change
            // the caller's VMsRunningBackup table itself.
            this.VMsRunningBackup = VMsRunningBackup;
            this.IPaddressesProxyGlobal = IPsGloballyInUse;
            this.bw = bw;

            // DONT PERFORM THE BACKUP with no Schedule
            if (String.IsNullOrEmpty(ScheduleInf))
                return;

            // Init runs only when the inventory list already holds VMs and a service object
            // exists; on a fresh instance with an empty vmList it is skipped.
            if ((vmList.Count > 0) && (_service != null))
                Init();

            // If this step fails, the error is only written to the local log and the method
            // continues, so later mails may go out with whatever mail settings are already loaded.
            try {
                // Sets Mail Properties
                RetrieveMailSettings();
            } catch (Exception ex) {
                // TO LOCAL FILE
                WriteToLog(null, "ERROR (RunBackupAndMail): Exception occurred when retrieving database settings in method DSVDRBackup.RetrieveMailSettings. Message: " + ex.Message + ". The application will exit.", EventLogEntryType.Error, 0, true);
            }

            // backupBody collects the error lines for the early-exit mails. subject is built up
            // with +=, and the status suffixes are appended inside the SendMailAndLog arguments,
            // so the passed value already includes them.
            string backupBody = "";
            string subject = "Local DS-VDR Backup Report - ";
            try {
                // The subject ends with Company when it is set, otherwise with the DNS host name;
                // if the lookup throws, the subject keeps only its fixed prefix.
                if (!(String.IsNullOrEmpty(Company)))
                    subject += Company;
                else
                    subject += Dns.GetHostEntry(Dns.GetHostName()).HostName;
            } catch {
            }
            #region WRITE LOG HEADER
            // This header is written before any validation, so even runs that stop early leave a
            // log with the group name and start time.
            WriteToLog(null,
                String.Format("Logfile for backup group {0} - {1}\r\n\r\n",
              _backupGroup,
                (DateTime.Now).ToString()), LOGLEVEL_TWO);
            #endregion

            // A null BackupGroups table ends the run with an ERROR mail that attaches the log file
            // at _fullLogPath plus logfileExtension.
            if (this.BackupGroups == null) {
                string tmpText = ("ERROR: The datatable BackupGroups was uninitialized.");
                backupBody += (tmpText + "\r\n");
                WriteToLog(null, tmpText, EventLogEntryType.Error, 6, true);
                SendMailAndLog(subject += ", Status: ERROR", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }

            // The data provider must hold exactly one BackupGroups row; with zero or two or more
            // rows the group is not run. Here backupBody is still empty, so the mail carries only
            // the subject and the attachment.
            if (dp.DataSet.BackupGroups.Rows.Count != 1) {
                WriteToLog(null, "Error, backup setup is invalid (" + dp.DataSet.BackupGroups.Rows.Count + "). " + _backupGroup + " will not be run.", EventLogEntryType.Error, 17, true);
                SendMailAndLog(subject += ", Status: ERROR", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }

            try {
                // Any exception while reading the group settings ends the run with an ERROR mail.
                // The group name has not yet been added to the subject at this point.
                this.CheckAvailableBackupGroupSettings();
            } catch (Exception Exception) {
                string tmpText = ("ERROR: Exception occurred when retrieving database settings, skipping export of VM. Message: " + Exception.Message + "");
                backupBody += (tmpText + "\r\n");
                WriteToLog(null, tmpText, EventLogEntryType.Error, 0, true);
                SendMailAndLog(subject += ", Status: ERROR", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }

            #region Write start of mail subject
            // From here on, every mail subject carries the group name, including the SKIPPED and
            // DISABLED ones below.
            subject += ", Group: " + _backupGroup;
            #endregion

            #region Concurrency Detection

            #region Legacy Concurrency check (file based)
            // The caller marks a skipped run by putting SCHEDULED_RUN_SKIPPED_DUE_CONCURRENCY into
            // the schedule string; the run then only reports SKIPPED and returns before it
            // connects to anything.
            if (ScheduleInf.Contains(SCHEDULED_RUN_SKIPPED_DUE_CONCURRENCY)) {
                WriteToLog(null, "Skipped starting backup group '" + _backupGroup + "'. Another instance is still running.", EventLogEntryType.Warning, 65, true);
                SendMailAndLog(subject += ", Status: SKIPPED",
                    "Skipped starting backup group '" + _backupGroup + "'. Another instance is still running.",
                    _fullLogPath + logfileExtension,
                    new ContentType("text/plain"));
                return;
            }
            #endregion // Legacy Concurrency D.B.

            #region Check enabled
            // A run-now schedule always passes. Otherwise the group passes only when
            // FindDisabledElements returns an empty array. An exception leaves returnValue false,
            // so a failed lookup is reported as DISABLED.
            bool returnValue = false;
            try {
                if (ScheduleInf == SCHED_RUNNOW)
                    returnValue = true;
                else {
                    int enabled_count = dp.FindDisabledElements(_backupGroup, null, null).Length;
                    if (enabled_count == 0)
                        returnValue = true;
                }
            } catch {
            }
            if (!returnValue) {
                string tmpText = "The backup group " + _backupGroup + " is not enabled.";
                backupBody += (tmpText + "\r\n");
                WriteToLog(null, tmpText, LOGLEVEL_TWO);
                SendMailAndLog(subject += ", Status: DISABLED", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }
            #endregion

            #endregion

            #region Connect to VCenter Server website

            // The address is found in two steps: the group row's VcHost value is used as the
            // CredentialsID key in Hosts. This line is not inside a try, so a missing row throws
            // out of the method before any mail is sent.
            string vcHost = dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(this.BackupGroup).VcHost).Address;

            string vcLogin = String.Empty;
            string vcPwd = String.Empty;
            // If reading VcUser or VcPwd throws, vcLogin stays String.Empty and the check below
            // ends the run, so a failed fetch is reported as a missing user name.
            try {
                vcLogin = VcUser;
                vcPwd = VcPwd;
            } catch (Exception Exp) {
                WriteToLog(null, "ERROR: Fetching VCuser and password failed\r\n" + Exp.ToString(), EventLogEntryType.Warning, 9, true);
            }

            if (vcLogin == String.Empty) {
                string tmpText = ("ERROR: There was no username for the VC server specified in table Hosts. The backup process will end.");
                backupBody += (tmpText + "\r\n");
                WriteToLog(null, tmpText, EventLogEntryType.Error, 9, true);
                SendMailAndLog(subject += ", Status: ERROR", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }
            // Any nonzero return from InitService counts as a failed login and ends the run with
            // an ERROR mail.
            if (InitService(vcHost, VcUser, vcPwd) != 0) {
                string tmpText = String.Format("ERROR: Unable to log in to the vCenter web service on the server {0} for user {1}. The backup process will end.", vcHost, vcLogin);
                backupBody += (tmpText + "\r\n");
                WriteToLog(null, String.Format("ERROR: Unable to log in to the vCenter web service on the server {0} for user {1}. The backup process will end.", vcHost, vcLogin), EventLogEntryType.Error, 10, true);
                SendMailAndLog(subject += ", Status: ERROR", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }
            WriteToLog(null, "\r\nVersions Running:\r\n" + VersionsRunning, LOGLEVEL_TWO);

            #region Check free space on log drive
            try {
                // Drives that are not ready are skipped. For each drive whose volume label,
                // compared case-insensitively, starts _fullLogPath, the free space is logged in
                // MB, converted from bytes by dividing twice by 1024. Any failure is only a
                // warning.
                foreach (DriveInfo drive in DriveInfo.GetDrives()) {
                    if (drive.IsReady) {
                        if (_fullLogPath.ToLower().StartsWith(drive.VolumeLabel.ToLower()))
                            WriteToLog(null, @"Log drive free space: " + ((drive.TotalFreeSpace / 1024) / 1024) + @" MB", LOGLEVEL_THREE);
                    }
                }
            } catch (Exception ex) {
                WriteToLog(null, @"WARNING: Failed to check free space on log file drive: " + ex.ToString(), LOGLEVEL_THREE);
            }
            #endregion

            #region Get Data From VC Server
            // The inventory lists read below (vmList, hostList, folderList and others) are filled
            // by GetInventory. Any exception from it or from PrintDatastoreHostAccess ends the
            // run, because the later steps depend on those lists.
            try {
                this.GetInventory();
                PrintDatastoreHostAccess();
            } catch {
                string tmpText = ("ERROR: Failed to load inventory from vCenter server. The backup process will end.");
                backupBody += (tmpText + "\r\n");
                WriteToLog(null, tmpText, EventLogEntryType.Error, 10, true);
                SendMailAndLog(subject += ", Status: ERROR (load inventory failed)", backupBody, (_fullLogPath + logfileExtension), new ContentType("text/plain"));
                return;
            }
            #endregion

            #endregion

            #region Determine VM(s) being Exported/Backed Up
            // The run-now value is checked against the inventory lists in a fixed order: compute
            // resource, datacenter, host, resource pool, VM folder, host folder, vApp, VM, and
            // finally the group's display-name smart elements. The first match wins and only
            // labels the subject. Exceptions are swallowed, so a failed lookup leaves the subject
            // unchanged.
            if (!String.IsNullOrEmpty(_runNowValue)) {
                try {
                    // Check match type
                    if (computeResourceList.Find(
                        delegate(ComputeResource match) {
                            return match.ComputeResourceMor == _runNowValue;
                        }) != null)
                        subject += " (Cluster: " + this.computeResourceList.Find(delegate(ComputeResource compResource) {
                            return compResource.ComputeResourceMor == _runNowValue;
                        }).Name + ")";
                    else if (datacenterList.Find(
                        delegate(Datacenter match) {
                            return match.DatacenterMor == _runNowValue;
                        }) != null) {
                        subject += " (Datacenter: " + datacenterList.Find(delegate(Datacenter match) {
                            return match.DatacenterMor == _runNowValue;
                        }).Name + ")";
                    } else if (hostList.Find(
                        delegate(HostSystem match) {
                            return match.Id == _runNowValue;
                        }) != null) {
                        subject += " (Host: " + hostList.Find(delegate(HostSystem match) {
                            return match.Id == _runNowValue;
                        }).Name + ")";
                    } else if (resourcePoolList.Find(
                        delegate(ResourcePool match) {
                            return match.ResourcePoolMor == _runNowValue;
                        }) != null) {
                        subject += " (ResourcePool: " + resourcePoolList.Find(delegate(ResourcePool match) {
                            return match.ResourcePoolMor == _runNowValue;
                        }).Name + ")";
                    } else if (folderList.Find(
                        delegate(VmFolder match) {
                            return match.Id == _runNowValue;
                        }) != null) {
                        subject += " (VmFolder: " + folderList.Find(delegate(VmFolder match) {
                            return match.Id == _runNowValue;
                        }).Name + ")";
                    } else if (HostFolderListFull.Find(
                        delegate(HostFolder match) {
                            return match.Id == _runNowValue;
                        }) != null) {
                        subject += " (HostFolder: " + HostFolderListFull.Find(delegate(HostFolder match) {
                            return match.Id == _runNowValue;
                        }).Name + ")";
                    } else if (vAppList.Find(
                        delegate(VirtualApp match) {
                            return match.VirtualAppMor == _runNowValue;
                        }) != null) {
                        subject += " (vApp: " + vAppList.Find(delegate(VirtualApp match) {
                            return match.VirtualAppMor == _runNowValue;
                        }).Name + ")";
                    } else if (vmList.Find(
                        delegate(VirtualMachine match) {
                            return match.Value == _runNowValue;
                        }) != null) {
                        // A VM match adds nothing to the subject here. Instead it sets
                        // _VMvalueBackup, and the block below then adds the VM name.
                        _VMvalueBackup = _runNowValue;
                    } else if (dp.DataSet.SmartElements.FindBybackupgrouptypereferenceKey( this._backupGroup, "displaynamematch", _runNowValue) != null)
                    {
                        // A display-name match is looked up in SmartElements by group, by the type
                        // "displaynamematch" and by the raw value, which is also what appears in
                        // the subject.
                        subject += " (Name Match: " + _runNowValue + ")";
                    }
                } catch {
                }
            }
            try {
                if (!String.IsNullOrEmpty(_VMvalueBackup)) {
                    /// The value denoted in the schedule config row may be a real VC VM value
                    /// or a physical machines physical host value
                    try {
                        // When no VM has this value, Find returns null and reading Name throws, so
                        // the catch treats the value as a physical machine ID. It strips the
                        // prefix length, so "phyMa12" becomes "12", and uses that row's host as
                        // the name.
                        subject += " (" + vmList.Find(delegate(VirtualMachine match) {
                            return match.Value == _VMvalueBackup;
                        }).Name;
                    } catch {
                        subject += " (" + ((PhysicalMachine)(dp.DataSet.PhysicalMachine.Select(@"id=" + _VMvalueBackup.Substring(@"phyMa".Length))[0])).host;
                    }
                    
                    try {
                        // If a backup disk SCSI bus/unit is set it follows an arrow, otherwise the
                        // bracket is just closed, giving either " (name -> unit)" or " (name)".
                        if (!String.IsNullOrEmpty(_backupDiskScsiBusUnit)) {
                            subject += (" -> " + _backupDiskScsiBusUnit + ")");
                        } else {
                            subject += (")");
                        }
                    } catch { }
                }
            } catch {
            }
            #endregion
            // This start time is used later for the report's Date line and as the base for the
            // average throughput.
            DateTime timestimestamp0 = DateTime.Now;
            bool ClosedNormallyIndicator = true;
            // This placeholder stays only if the block exits without reaching either the success
            // line or the catch. On success it is cleared, and on failure it holds the error text
            // that is printed near the end of the mail.
            string glob_excdetails = "<Unknown Total Status>";
            try {
                WriteToLog(null, "PROGRESS: Beginning backup group '" + _backupGroup + "'", LOGLEVEL_TWO);
                #region Write Log File LICENSE with VM max and domain limitation
                License lic = null;
                try {
                    lic = License.GetPurchasedLicense();
                    WriteToLog(
                        null,
                        "Licensed for: " + lic.GetCompany() +
                        " (License: " + lic.GetLicenseType() +
                        ", VMs: " + lic.GetVMs() +
                        ", Date of purchase: " + lic.GetPurchaseDate().ToString("yyyy-MM-dd") + ")",
                        LOGLEVEL_TWO);
                    try {
                        // A positive period marks a trial. Its end date is the purchase date plus
                        // the period in days: a 30-day period bought 10 days ago logs 20 days
                        // left. A negative difference only logs an error line; nothing here stops
                        // the run.
                        if (int.Parse(lic.GetPeriod()) > 0) {
                            DateTime trialEnd = lic.GetPurchaseDate();
                            trialEnd = trialEnd.AddDays(int.Parse(lic.GetPeriod()));
                            TimeSpan difference = trialEnd.Subtract(DateTime.Now);
                            if (difference.Days >= 0) {
                                WriteToLog(null, "T R I A L (exceeds in " + difference.Days + " days)", LOGLEVEL_TWO);
                            } else {
                                WriteToLog(null, "ERROR: LICENSE  -  T R I A L  (period exceeded, execution is aborted)", LOGLEVEL_TWO);
                            }
                        }
                    } catch {
                    }

                    // Finding more than one licence file only logs a warning; the licence loaded
                    // above is still used.
                    if (License.LicenseFilesDetected > 1)
                        WriteToLog(null, "WARNING: Multiple license files detected. Please remove outdated license files to ensure using the correct Local DS-VDR license.", EventLogEntryType.Warning, 17, true);

                    try {
                        // excessVMs is the number of assigned VMs minus the licensed VM count; for
                        // example, 12 assigned with 10 licensed gives 2. A failure leaves the
                        // previous value unchanged.
                        excessVMs = (AssignedVMs(true) - (int)lic.GetVMs());
                    } catch { }
                } catch {
                } finally {
                    lic = null;
                }
                #endregion

                // The ExportMethod check happens only inside a valid setup. An unknown method
                // marks the run as not closed normally, and cleanup, status and mail still follow.
                if (IsValidBackupSetup()) {
                    // For an import with no backup disk bus/unit set, the run-now value becomes
                    // the machine to import before RunP2VImport runs.
                    if (this.ExportMethod == "import") {
                        if (string.IsNullOrEmpty(this._backupDiskScsiBusUnit))
                            this._VMvalueBackup = this._runNowValue;

                        RunP2VImport();
                    } else if (this.ExportMethod == "export") {
                        /// Perform all general backup operations.
                        /// 
                        RunBackup();
                    } else {
                        WriteToLog(null, "ERROR: Unknown export method provided for this backup group: '" + this.ExportMethod + "'", EventLogEntryType.Error, 0, true);
                        // Clearing this flag makes the final status stay ERROR, because the
                        // success check below runs only when the flag is still true.
                        ClosedNormallyIndicator = false;
                    }

                }

                WriteToLog(null, "Finished backup group '" + _backupGroup + "'", EventLogEntryType.Information, 17, true);

                // Reaching this line means no exception escaped, so the closing error text of the
                // mail is left empty.
                glob_excdetails = "";
            } catch (Exception exc) {
                // Any exception from the licence section onward, including one from RunBackup or
                // RunP2VImport, lands here. The finally block below still cleans up, and the mail
                // still gets sent.
                ClosedNormallyIndicator = false;
                glob_excdetails = "ERROR: Failed backing up group " + _backupGroup + " (general critical error / unexpected error).";
                glob_excdetails += "\r\nThe whole backup thread stopped unexpectedly";
                WriteToLog(null, glob_excdetails + ", Exception: " + exc.ToString(), EventLogEntryType.Error, 50, true);
            } finally {
                #region Mark all VMs in backup group to not running OR import to NOT RUNNING
                /// If running an import, there will not be any specific VMs to un-lock.
                if (this.ExportMethod != "import") {
                    // FetchVMsToBackup refreshes VMsInBackupGroup. Each member VM's value is then
                    // removed from the shared VMsRunningBackup table so that later runs are not
                    // blocked. Imports skip this step because they add no VM entries.
                    try {
                        FetchVMsToBackup(_backupGroup, false);
                        foreach (VirtualMachine vm in VMsInBackupGroup) {
                            if (VMsRunningBackup.Contains(vm.Value)) {
                                VMsRunningBackup.Remove(vm.Value);
                                WriteToLog(null, "Removed a VM from global lock list.", LOGLEVEL_THREE);
                            }
                        }
                    } catch { }
                }
                #endregion
                #region Finish Destroy Proxies
                try {
                    WriteToLog(null, "Destroying export proxies after backup", LOGLEVEL_THREE);
                    // Proxies are destroyed whether the run succeeded or failed; any failure is
                    // ignored.
                    DestroyProxies();
                } catch {
                }
                #endregion

                #region Final Status Retrieval
                try {
                    /// Check for a SUCCESS
                    glob_finalStateTxt = ERROR;
                    // The status starts as ERROR and changes only for a normal close with at least
                    // one type 0 row in eLog. A type 5 row then lowers it to WARNING, and a type 2
                    // row sets ERROR, which wins because it is checked last. With no type 0 row,
                    // the status stays ERROR.
                    if (ClosedNormallyIndicator) {
                        ClosedNormallyIndicator = false;
                        if (eLog.Log.Select("type = 0").Length != 0) {
                            glob_finalStateTxt = SUCCESS;

                            /// Check for WARN
                            if (eLog.Log.Select("type = 5").Length != 0) {
                                glob_finalStateTxt = WARNING;
                            }
                            /// Check for ERROR
                            if (eLog.Log.Select("type = 2").Length != 0) {
                                glob_finalStateTxt = ERROR;
                            }
                        }
                    }
                } catch {
                }
                #endregion

                #region cleanup empty lines in BackupGroupVmIncBroot
                try {
                    System.Data.DataRow[] rows;
                    // Select() with no filter returns every row. Each row whose vmValue matches no
                    // VM in the current inventory is deleted, and the changes are then written
                    // back and accepted.
                    rows = dp.DataSet.BackupGroupVmIncBroot.Select();

                    for (int i = 0; i < rows.Length; i++) {
                        LVDR_DataSet.BackupGroupVmIncBrootRow dr = (LVDR_DataSet.BackupGroupVmIncBrootRow)rows[i];

                        VirtualMachine tmp1 = vmList.Find(delegate(VirtualMachine match) {
                            return match.Value == dr.vmValue;
                        });

                        if (tmp1 == null) {
                            dr.Delete();
                        }
                    }
                    dp.UpdateBackupVmIncBroot();
                    dp.DataSet.BackupGroupVmIncBroot.AcceptChanges();
                } catch (Exception exp) {
                    WriteToLog(null, "WARNING: Failed to clean up unused lines from BackupGroupVmIncBroot: " + exp.ToString(), LOGLEVEL_THREE);
                }
                #endregion

                #region cleanup empty lines in BackupGroupVmIncBroot that have different backup group name than currently present
                try {
                    // A fresh DataProvider is used to load the table again. Rows whose backup
                    // group no longer exists in BackupGroups are deleted, which covers rows left
                    // behind by other groups as well as this one.
                    DataProvider cleaner = new DataProvider();
                    foreach (LVDR_DataSet.BackupGroupVmIncBrootRow dr in cleaner.DataSet.BackupGroupVmIncBroot.Select()) {
                        if (cleaner.DataSet.BackupGroups.FindByName(dr.backupGroup) == null) {
                            dr.Delete();
                        }
                    }
                    cleaner.UpdateBackupVmIncBroot();
                    cleaner.DataSet.BackupGroupVmIncBroot.AcceptChanges();
                } catch (Exception exp) {
                    WriteToLog(null, "WARNING: Failed to clean up BackupGroupVmIncBroot (backup group name not found): " + exp.ToString(), LOGLEVEL_THREE);
                }
                #endregion

                /// fixate uncommitted snapshots
                #region Verify/Commit uncommitted Snapshots 
                try {
                    WriteToLog(null, "Verifying uncomitted snapshots for VMs (" + htVMsSnapshotted.Count + ")", LOGLEVEL_TWO);

                    // The loop enumerates a clone, so the loop stays valid even if
                    // htVMsSnapshotted changes during it. Note that this pass runs after the final
                    // status above has already been settled.
                    IDictionaryEnumerator en = ((Hashtable)htVMsSnapshotted.Clone()).GetEnumerator();
                    while (en.MoveNext()) {
                        WriteToLog(((VirtualMachine)en.Value), "Trying to remove uncommitted snapshots finally.", LOGLEVEL_TWO);
                        // A failed commit adds a type 2 row for the VM. A successful commit calls
                        // SetToInfo on the VM's earlier "failed to commit snapshot" entry.
                        if (!this.CommitAllSnapshots((VirtualMachine)en.Value)) {
                            eLog.Add((VirtualMachine)en.Value, 2, "Failed to verify/commit snapshot.");
                        } else {
                            eLog.SetToInfo((VirtualMachine)en.Value, 2, "failed to commit snapshot");
                        }
                    }
                } catch (Exception ex) {
                    WriteToLog(null, "WARNING: Verifying uncomitted snapshots for VMs failed: " + ex.ToString(), LOGLEVEL_THREE);
                }
                #endregion

                #region Finish VC Custom Task

                try {
                    // The VC custom task is closed with the settled status text; any failure here
                    // is ignored.
                    FinishVcCustomTask(glob_finalStateTxt);
                } catch {
                }
                #endregion

                #region Cleanup / Disconnect NAS
                try {
                    // Disconnecting export hosts is the last cleanup step; a failure only logs a
                    // warning and does not stop the report.
                    DisconnectExportHosts();
                } catch {
                    WriteToLog(null, "WARNING: Failed to disconnect export host.", EventLogEntryType.Warning, 17, false);
                }
                #endregion
            }

            #region Send Mail with backup results
            StringBuilder excStrb = new StringBuilder();
            try {
                string final_mail_string = null;

                #region Analyze Logs
                try {
                    // AnalyzeLogsAndBuildFinalLog must run first: the counts, summaries and
                    // detailed log used below are presumed to be set by it.
                    AnalyzeLogsAndBuildFinalLog();
                    #region Get titleStatus
                    // An export host mismatch overrides every other status. A SUCCESS that was
                    // stopped or left dangling threads is reported as WARNING (interrupted). ERROR
                    // and WARNING add their counts, for example ", Status: " + ERROR + " (3)".
                    if (bExceptionExportHostsExceeded) {
                        subject += ", Status: ERROR (export host mismatch)";
                    } else {
                        if ((glob_finalStateTxt == SUCCESS) && (bDanglingThreads || stopRequested)) {
                            subject += ", Status: WARNING (interrupted)";
                        } else {
                            subject += ", Status: " + glob_finalStateTxt;
                        }

                        if (glob_finalStateTxt == ERROR) {
                            subject += " (" + totalErrors + ")";
                        } else if (glob_finalStateTxt == WARNING) {
                            subject += " (" + totalWarnings + ")";
                        }
                    }
                    #endregion

                    #region htmlTags
                    string htmlTags = "";
                    // The smart group marker, with its first-disk note, is appended to the
                    // Parallel Export settings line below.
                    if (HasSmartElements) {
                        htmlTags = "\r\n\tSmart Group";
                        if (FirstDiskSpecified) {
                            htmlTags += " (First Disk Only)";
                        }
                    }
                    #endregion
                    //timestamp2
                    DateTime timestamp2 = DateTime.Now;

                    /// Runtime in Sec
                    TimeSpan dif = timestamp2.Subtract(timestimestamp0);
                    string avgRate = "0";
                    try {
                        // Average rate is transferred MB divided by the run's seconds, rounded to
                        // one decimal; for example, 6000 MB in 600 s gives 10. If this throws, "0"
                        // is kept.
                        avgRate = "" + Math.Round(succRealTransferredMB / dif.TotalSeconds, 1);
                    } catch {
                    }
                    string vmsOrPms = "VMs";
                    // The disabled data figure is KB divided twice by 1024 to give GB. The line is
                    // dropped when no disks or machines were disabled.
                    string strDisabledBytes = "\r\nData disabled:\t\t\t" + ((disabledBytesByDiskInKb / 1024) / 1024) + " GB (thick)";
                    if (MsDisabledDisks.Count < 1 && MsDisabled.Count < 1) {
                        strDisabledBytes = "";
                    }
                    string snapshotwarning = "\r\nVMs with non-DSVDR snapshot:\t" + VMsOnSnapshot.Count;
                    /// Modify the summary for import version.
                    if (this.ExportMethod == "import") {
                        // Import reports count physical machines and leave out the snapshot and
                        // disabled-data lines.
                        vmsOrPms = "PMs";
                        snapshotwarning = "";
                        strDisabledBytes = "";
                    }

                    string msdisabled = "\r\n" + vmsOrPms + " Disabled:\t\t\t" + MsDisabled.Count;
                    if (MsDisabled.Count < 1) {
                        msdisabled = "";
                    }
                    // The exported count is derived as total minus errors minus disabled; for
                    // example, 10 in the group with 2 errors and 1 disabled shows 7.
                    final_mail_string = "\r\n############################################################\r\n\r\n\tLocal DS-VDR Backup Report\r\n\r\nCompany:\t" + Company
                        + "\r\nDate:\t\t" + timestimestamp0
                        + "\r\nEnd:\t\t" + timestamp2
                        + "\r\nStatus:\t\t" + glob_finalStateTxt
                        + "\r\nLocal DS-VDR Server:\t" + Dns.GetHostEntry(Dns.GetHostName()).HostName
                        + "\r\n\r\n############################################################\r\n\r\n\tLocal DS-VDR Backup Summary\r\n\r\nStatistics\r\n-------------------------------\r\n\r\n"
                        + vmsOrPms + " in Backup Group:\t\t" + VMsToRunTotal
                        + "\r\n" + vmsOrPms + " Exported Successfully:\t" + (VMsToRunTotal - MsError.Count - MsDisabled.Count)
                        + "\r\n" + vmsOrPms + " with Error:\t\t\t" + MsError.Count
                        + "\r\n" + vmsOrPms + " with Warning:\t\t\t" + MsWarning.Count + msdisabled + snapshotwarning
                        + "\r\n\r\nData total:\t\t\t" + ((float)Math.Round((((float)TotalDataAmountInKB()) / 1024.0 / 1024.0), 1)) + " GB (thick)"
                        + "\r\nData backed up:\t\t\t" + Math.Round(succBackedUpMB_fullData / 1024, 1) + " GB (thick)" + strDisabledBytes
                        + "\r\nData transferred:\t\t" + Math.Round(succRealTransferredMB / 1024, 1) + " GB"
                        + "\r\nAvg. backup perf:\t\t" + avgRate + " MB/s"
                        + "\r\nGenerations deleted:\t\t" + htDeletedGenerations.Count + " (failed: " + htDeleteGenerationFailed.Count + "), excess: " + htVMsHavingExcessGenerations.Count
                        + "\r\n";
                    // Each summary is appended when present. The "missing" note appears only when
                    // both are null, and then both notes are written.
                    if (glob_sumLogVMs != null) {
                        final_mail_string += glob_sumLogVMs.ToString();
                    } else if (glob_sumLogPMs == null) {
                        final_mail_string += "\r\n? summary log missing";
                    }
                    if (glob_sumLogPMs != null) {
                        final_mail_string += glob_sumLogPMs.ToString();
                    } else if (glob_sumLogVMs == null) {
                        final_mail_string += "\r\n? summary log missing for PMs";
                    }
                    final_mail_string += glob_errorGlobalDetails;
                    // When both warnings apply, the blank line added for the stop notice serves
                    // the dangling-thread notice too.
                    if (stopRequested) {
                        final_mail_string += "\r\n";
                        final_mail_string += "\r\n\tWARNING : Running this backup group has been interrupted/stopped which may require some manual cleanup (commit snapshots/remove generations).\r\n";
                    }

                    if (bDanglingThreads) {
                        if (!stopRequested)
                            final_mail_string += "\r\n";
                        final_mail_string += "\r\n\tWARNING : At least one backup job (VM) failed to verify for completeness. Some manual cleanup may be required.\r\n";
                    }

                    string ExportHostSetting = null;
                    // An empty DisabledExportHost means every valid export host may be used.
                    if (String.IsNullOrEmpty(this.DisabledExportHost)) {
                        ExportHostSetting = "Smart Host (all valid)";
                    } else {
                        ExportHostSetting = "Disabled: " + DisabledExportHost;
                    }

                    final_mail_string += "\r\n\r\n############################################################\r\n\r\n\tLocal DS-VDR Backup Settings\r\n\r\n\r\nBackupGroup:\t\t" + _backupGroup
                        + "\r\nSchedule:\t\t" + ScheduleInf
                        + "\r\nVChost:\t\t\t" + vcHost
                        + "\r\nBackupMethod:\t\t" + ConvertBackupMethodString(this.ExportMethod)
                        + "\r\n\tExport Host:\t" + ExportHostSetting
                        + "\r\n\tRotate Failsafe:" + this.RotateGenerationsMode
                        + "\r\n\tExportFormat:\t" + ExportFormat
                        + "\r\n\tVcFolder:\t" + VcFolderName
                        + "\r\n\tRegistration in vCenter:\t" + RegisterVC
                        + "\r\n\tDiskspace Check:" + DiskSpaceCheckEnabled
                        + "\r\n\tParallel Export:" + parallelExport + " (" + JobsPerExportHost + ")" + htmlTags;
                    if (string.IsNullOrEmpty(RegisterHost)) {
                        final_mail_string += "\r\n\tRegister Host: Export Host (default)";
                    } else {
                        final_mail_string += "\r\n\tRegister Host: " + RegisterHostNames;
                    }
                    if (ForceCurrentHost) {
                        final_mail_string += "\r\n\tCurrent Host: Enabled";
                    }
                    string snapshotassist = "";
                    try {
                        // An empty snapfreespace shows the 2 GB default, and "-1" shows disabled;
                        // any other value is followed by its snapfreespaceunit value. If the
                        // parameter row is missing, indexing [0] throws and the default text is
                        // used.
                        string snapfreespace = dp.DataSet.Parameters.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "' and exportmethod='" + ExportMethod + "' and name='snapfreespace'")[0]["value"].ToString();
                        if (String.IsNullOrEmpty(snapfreespace))
                            snapshotassist += "\r\n\tSnapshot Space avail.: 2 GB (default)";
                        else if (snapfreespace == "-1")
                            snapshotassist += "\r\n\tSnapshot Space avail.: disabled";
                        else
                            snapshotassist += "\r\n\tSnapshot Space avail.: " + snapfreespace + " " + dp.DataSet.Parameters.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "' and exportmethod='" + ExportMethod + "' and name='snapfreespaceunit'")[0]["value"].ToString();
                    } catch {
                        snapshotassist += "\r\n\tSnapshot Space avail.: 2 GB (default)";
                    }
                    try {
                        // The alternate snapshot directory line appears only when a customSnapDir
                        // row exists; otherwise the exception skips it.
                        snapshotassist += "\r\n\tAlternate Snapshot dir: " + dp.DataSet.Parameters.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "' and exportmethod='" + ExportMethod + "' and name='customSnapDir'")[0]["value"].ToString();
                    } catch { }
                    final_mail_string += "\r\n" + snapshotassist;
                    if (EarlyParallelExecution) {
                        final_mail_string += "\r\n\tEarly Parallel Execution: Enabled";
                    }
                    if (CriticalVmSizeInGB > 0) {
                        final_mail_string += "\r\n\tCritial VM Size: " + CriticalVmSizeInGB + " GB";
                    }
                    if (VMretryCount > 0) {
                        final_mail_string += "\r\n\tCount of Retries (per VM): " + VMretryCount;
                    }
                    if (TargetLocationVMfolderGroup) {
                        final_mail_string += "\r\n\tBackup VM Grouping: Enabled";
                    }
                    if (!string.IsNullOrEmpty(CustomTargetLocation))
                        final_mail_string += "\r\n\tCustom Target Location: " + this.BackupDir35();

                    string baseString = "\r\n\tIncremental Backup: \t";
                    // The incremental line is shown only for export groups. The forced full
                    // generation count is shown only when it is between 1 and 999.
                    if (this.ExportMethod == "export") {
                        if ((SuppressIncrementalBackup)) {
                            baseString = (baseString + "Disabled");
                        } else {
                            baseString = (baseString + "Enabled");
                            if (NewFullGenerationForcedAfter > 0 && NewFullGenerationForcedAfter < 1000)
                                baseString += " (New full generation after: " + NewFullGenerationForcedAfter + ")";
                        }
                        final_mail_string += baseString;
                    }
                    final_mail_string += "\r\n";
                    final_mail_string += "\r\n\tAllow Snapshots: " + AllowBackupOfVMsHavingSnapshot;
                    final_mail_string += "\r\n\tBackup of VM memory: " + AllowBackupOfVMmemory(null);
                    final_mail_string += "\r\n\tBackup of Vapps: " + AllowBackupOfVapps;
                    final_mail_string += "\r\n\tWebService only: " + ForceApiExport;
                    final_mail_string += "\r\n\tThoughput (exp.): " + ThroughputGBmin + " GB/min";
                    final_mail_string += "\r\n";
                    final_mail_string += "\r\n############################################################";
                    final_mail_string += "\r\n";
                    final_mail_string += "\r\n\tLocal DS-VDR Backup Detailed Status";
                    // The detailed per-VM status follows the settings. Any setup message from
                    // IsValidBackupSetup is then appended after it.
                    if (glob_backupLog != null) {
                        final_mail_string += "\r\n" + glob_backupLog.ToString();
                    } else {
                        final_mail_string += "\r\n? backup log missing";
                    }
                    if (!String.IsNullOrEmpty(this.validBackupSetup_Message)) {
                        final_mail_string += this.validBackupSetup_Message;
                    }
                    /// write the versions running to the end of the file
                    final_mail_string += ("\r\n\r\n############################################################\r\n\r\n" + glob_excdetails
                                        + "\r\n\r\nVersions Running:\r\n" + VersionsRunning);

                    // Write logfile to file before sending mail
                    #region WRITE logfile files
                    // Write actual log to file

                    try {
                        // The finished report is appended both to the main log and to the
                        // .txt.debug file. Only the debug file also gets glob_VMtimeline, and
                        // write failures are ignored.
                        using (StreamWriter debug_sw = new StreamWriter(_fullLogPath + ".txt.debug", true)) {
                            using (StreamWriter sw = new StreamWriter(_fullLogPath + logfileExtension, true)) {
                                sw.WriteLine(final_mail_string);
                                debug_sw.WriteLine(final_mail_string);
                                try {
                                    debug_sw.WriteLine(glob_VMtimeline);
                                } catch { }
                            }
                        }
                    } catch { }
                    ///
                    /// HANDLE THE LOGFILE ATTACHMENT.
                    ///

                    VirtualMachine vmafterlogfileattach = null;
                    if (eLog != null && eLog.Log != null) {
                        // There are two passes over the same eLog rows. Pass 0 merges the per-VM
                        // logs into the main log, and pass 1 does the same for the files with
                        // logfileExtensionDebug added.
                        for (int logfileAttachMode = 0; logfileAttachMode < 2; logfileAttachMode++) {
                            string attachExt = "";
                            if (logfileAttachMode == 1)
                                attachExt = logfileExtensionDebug;

                            for (int i = 0; i < eLog.Log.Rows.Count; i++) {
                                try {
                                    // Escaping is applied again on every row. This assumes
                                    // escaping an already escaped name leaves it unchanged.
                                    _fullLogPath = logdir + escapeFileChars(masterLogFile);
                                    #region copy back all logfiles to one log
                                    // _fullLogPath is reset to the master log path on every row.
                                    // So once any row has been handled, the mail attachment path
                                    // below is built from this value.
                                    using (StreamWriter sw = new StreamWriter(
                                        _fullLogPath + logfileExtension + attachExt, true)) {
                                        // Only type 9 rows have a per-VM log to merge. Physical
                                        // rows take their name from the PhysicalMachine host after
                                        // removing the prefix; VM rows take it from vmList.
                                        if (int.Parse(eLog.Log.Rows[i]["type"].ToString()) == 9) {

                                            if (eLog.IsPhysicalRow(eLog.Log.Rows[i])) {
                                                vmafterlogfileattach = new VirtualMachine(null);
                                                vmafterlogfileattach.Name = dp.DataSet.PhysicalMachine.Select(@"id=" + eLog.Log.Rows[i]["virtualmachine"].ToString().Substring(@"phyMa".Length))[0]["host"].ToString();
                                            } else {
                                                /// VM
                                                vmafterlogfileattach = vmList.Find(
                                                delegate(VirtualMachine match) {
                                                    return match.Value == eLog.Log.Rows[i]["virtualmachine"].ToString();
                                                });
                                            }

                                            sw.WriteLine("\r\n\r\n............ Pre-Processing VM: "
                                                + vmafterlogfileattach.Name
                                                + "\r\n");

                                            try {
                                                // Each per-VM temp file is found by its name, then
                                                // appended to the merged log and deleted; a failed
                                                // read is noted in excStrb and the file is kept.
                                                using (StreamReader streamReader = new StreamReader(
                                                    _fullLogPathTemp + "_" + vmafterlogfileattach.Name + logfileExtension + attachExt)) {
                                                    /// copy/append content of each instance to one big logfile
                                                    sw.WriteLine(streamReader.ReadToEnd());
                                                }

                                                /// delete all but the summary file finally
                                                try {
                                                    File.Delete(_fullLogPathTemp + "_" + vmafterlogfileattach.Name + logfileExtension + attachExt);
                                                } catch {
                                                }
                                            } catch {
                                                excStrb.Append("\r\n Failed to read Local DS-VDR log for VM '" + vmafterlogfileattach.Name + "'...");
                                            }
                                        }
                                    }
                                    #endregion
                                } catch (Exception finalMsg) {
                                    // A failure on one row is logged, and the loop moves on to the
                                    // next row and pass.
                                    excStrb.Append("\r\nError when attaching one of the VM logfiles, some log files may be missing!");
                                    WriteToLog(null, "ERROR: Handling logfiles finally: " + finalMsg.ToString(), LOGLEVEL_TWO);
                                }
                            }
                        }
                    }
                    #endregion
                } catch (Exception final_message) {
                    // A formatting failure logs the subject, the partial text and the paths. The
                    // mail below is still sent with whatever final_mail_string holds.
                    WriteToLog(null, "ERROR: Formatting mail report failed:\r\n" + subject + "\r\n" + final_mail_string + "\r\n" + masterLogFile + "\r\n" + logdir + "\r\n" + final_message.ToString(), EventLogEntryType.Error, 123, true);
                }
                #endregion
                // The .txt.debug file is attached, so the mail carries the merged debug log and
                // not the plain log file.
                SendMailAndLog(subject, final_mail_string, _fullLogPath + ".txt.debug", new ContentType("text/plain"));
            } catch (Exception m) {
                WriteToLog(null, @"Error sending mail (" + _fullLogPath + @", " + logdir + @", " + masterLogFile + "). Reason: " + m.ToString(), EventLogEntryType.Warning, 0, true);
            }
            excStrb = null;

            #endregion

            WriteToLog(null, "Disconnect (stop flag set, dropping all DB connections!", LOGLEVEL_TWO);
            // stopRequested is set only after the mail is sent; Disconnect then drops the
            // connections, so this instance has no connection afterwards.
            stopRequested = true;
            this.Disconnect();
        }
        #endregion
    }
}
