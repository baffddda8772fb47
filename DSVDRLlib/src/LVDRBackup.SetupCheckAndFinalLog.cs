/*
 * Validates a backup group's setup, watches a shared global task for cancellation, builds the
 * final run report from event log rows, and wraps the import of one physical machine with cleanup.
 * IsValidBackupSetup reads the group's export-method settings into fields, then resolves export
 * hosts, the machines to back up and the register hosts, returning false with text appended to
 * validBackupSetup_Message at the first blocking problem. globalVCtaskStateChecker_DoWork runs on
 * a BackgroundWorker and sets the shared stopRequested flag when the global task is cancelled or
 * cannot be read repeatedly. AnalyzeLogsAndBuildFinalLog walks eLog.Log after the run and fills
 * the glob_* builders, the totals and the MsError and MsWarning dictionaries. ImportAndDisconnect
 * calls Import for one machine and then tries to unregister the VM at a timestamped .vmx path.
 */
#region namespaces

using System.Threading;
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using Seldara.LVDR.DB;
using System.Web.Services.Protocols;
using System.Security.Authentication;
using System.Net.Security;
using Vim25Api;
using System.ComponentModel;





#endregion

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Polls the global task's info until a stop is seen, the worker is cancelled, or reads
        /// keep failing. An unauthenticated session leads to a reconnect attempt and is never
        /// counted as a failure. A "deleted or not completely created" error raises failedAttempts,
        /// which is never reset after a successful read, so six such errors anywhere in the run
        /// stop the backup.
        /// </summary>
        private void globalVCtaskStateChecker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Startup delay before the first poll; the loop then waits 30 seconds before each
            // read.
            Thread.Sleep(10000);
            int failedAttempts = 0;
            while (true)
            {
                try
                {
                    // stopRequested may also be set elsewhere in the class, so it is checked
                    // before every sleep and the loop exits without another read.
                    if (stopRequested) break;
                    Thread.Sleep(30000);
                    if (((BackgroundWorker)sender).CancellationPending)
                    {
                        break;
                    }

                    // Without a task reference holding a non-empty value, nothing is read and the
                    // loop just keeps sleeping.
                    if (globalVCtaskState != null && !string.IsNullOrEmpty(globalVCtaskState.Value))
                    {
                        // GetProperties returns an array of property values; the first one, cast
                        // to TaskInfo, carries the cancelled flag used as the stop signal.
                        TaskInfo taskState = (TaskInfo)GetProperties(null, globalVCtaskState, new string[] { "info" }, null)[0];

                        if (taskState.cancelled)
                        {
                            WriteToLog((VirtualMachine)null, "ERROR: -----> S T O P >>> request detected (via vCenter)", System.Diagnostics.EventLogEntryType.Information, 35, true);
                            stopRequested = true;
                            break;
                        }

                    }
                }
                catch (Exception ee)
                {
                    // Every failure is logged in full first; the two branches below are chosen by
                    // matching lower-cased text in the exception, not its type.
                    WriteToLog((VirtualMachine)null, "ERROR: globalVcenterTaskChecker: \r\n" + ee.ToString(), LOGLEVEL_TWO);
                    if (ee.ToString().ToLower().Contains("session is not authenticated"))
                    {
                        try
                        {
                            // GetVimVcenter(null) is used to rebuild the session; a non-null
                            // result counts as a successful reconnect.
                            if (GetVimVcenter(null) != null)
                            {
                                WriteToLog((VirtualMachine)null, "Reconnect succeeded for vCenter (globalVcenterTaskState).", LOGLEVEL_TWO);
                            }
                        }
                        catch (Exception eee)
                        {
                            WriteToLog((VirtualMachine)null, "GlobalVcenterTaskState (vCenter) failed (retry): " + eee.ToString(), LOGLEVEL_THREE);

                            try
                            {
                                // Diagnostic only: pings the address of the Hosts row whose
                                // credentials ID is the group's VcHost. Any exception here, such
                                // as a missing row, is swallowed.
                                if (!PrintPingStats(null
                                    , dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(_backupGroup).VcHost).Address))
                                {
                                    WriteToLog((VirtualMachine)null, "WARNING: GlobalVcenterTaskState ping to proxy " + dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(_backupGroup).VcHost).Address + " failed", LOGLEVEL_THREE);
                                }
                            }
                            catch (Exception e_)
                            {
                            }
                        }
                        // Skips the extra 10 second backoff, so a reconnect retry follows on the
                        // normal 30 second cycle.
                        continue;
                    }
                    else if (ee.ToString().ToLower().Contains("deleted or has not been completely created"))
                    {
                        WriteToLog((VirtualMachine)null, "ERROR: Failed to fetch the global task in vCenter. Stopping backup...", LOGLEVEL_THREE);
                        failedAttempts++;

                        // Counts 1 to 5 only log; the sixth such error sets stopRequested.
                        if (failedAttempts > 5)
                        {
                            WriteToLog((VirtualMachine)null, "ERROR: -----> S T O P >>> due accessing global task in vCenter failed " + failedAttempts + " times", System.Diagnostics.EventLogEntryType.Information, 35, true);
                            stopRequested = true;
                            // Returns rather than breaks, so the "finished" line below is not
                            // written on this path.
                            return;
                        }
                    }
                    // Extra backoff for every failure that is not an authentication error, making
                    // the gap between reads about 40 seconds.
                    Thread.Sleep(10000);
                }
            }
            WriteToLog((VirtualMachine)null, "globalVcenterTaskChecker finished", LOGLEVEL_TWO);
        }

        /// <summary>
        /// Checks run in order and the method returns false at the first failure. Settings are read
        /// into fields before InitVcCustomTask and host lookup. Register-host resolution never
        /// causes a false result; a failure there is only logged.
        /// </summary>
        protected bool IsValidBackupSetup()
        {
            try
            {
                // The data set must hold exactly one backup group row; zero or two or more rows
                // reject the run.
                if (dp.DataSet.BackupGroups.Rows.Count != 1)
                {
                    WriteToLog((VirtualMachine)null, "Error (RunBackup), backup setup is invalid (" + dp.DataSet.BackupGroups.Rows.Count + "). " + _backupGroup + " will not be run.", EventLogEntryType.Error, 17, true);
                    validBackupSetup_Message += "==>> Error (RunBackup), backup setup is invalid (" + dp.DataSet.BackupGroups.Rows.Count + "). " + _backupGroup + " will not be run.\r\n";
                    return false;
                }
            }
            catch
            {
                // Reached when reading the rows throws; unlike the other failure branches, nothing
                // is appended to validBackupSetup_Message.
                WriteToLog((VirtualMachine)null, "Error (RunBackup), backup setup is invalid. " + _backupGroup + " will not be run.", EventLogEntryType.Error, 17, true);
                return false;
            }

            if (string.IsNullOrEmpty(ExportMethod))
            {
                WriteToLog((VirtualMachine)null, "ERROR: No export method provided for this backup group", EventLogEntryType.Error, 0, true);
                validBackupSetup_Message += "==>> No export method provided for this backup group\r\n";
                return false;
            }

            // Only the "export" method logs whether incremental backups are allowed.
            if (ExportMethod == "export")
                WriteToLog((VirtualMachine)null, "Incremental backup allowed: " + (!SuppressIncrementalBackup).ToString(), LOGLEVEL_TWO);

            // Default kept when the setting is missing or the lookup throws.
            exportFormat = "thick";
            try
            {
                exportFormat = dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "Export Format").Value;
            }
            catch { } // just use the default when failing

            // Missing settings and values other than true or false (case-insensitive) both leave
            // bFirstDiskOnly false.
            try
            {
                // Try parsing string "value" to boolean bFirstdiskOnly
                if (!Boolean.TryParse((dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "First Disk Only")).Value.Trim(), out bFirstDiskOnly))
                {
                    bFirstDiskOnly = false;
                }
            }
            catch
            {
                bFirstDiskOnly = false;
            }

            // whether or not to try a failsafe rotation of backup generations
            failSafeRotation = true;
            // Boolean.Parse throws on anything but true or false, so a value such as "yes"
            // silently keeps the default of true.
            try
            {
                failSafeRotation = Boolean.Parse((dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "failsafegenerationrotation")).Value.Trim());
            }
            catch
            {
            }

            // Same handling as failSafeRotation: parallel export stays on unless the setting
            // parses to false.
            parallelExport = true;
            try
            {
                parallelExport = Boolean.Parse((dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "parallelexport")).Value.Trim());
            }
            catch
            {
            }

            // The datacenter map is cleared only for the "export" method, before InitVcCustomTask.
            if (ExportMethod == "export")
                currentDatacenterMap.Clear();
            InitVcCustomTask();

            // A null or empty result fails the setup; the message reports hostList.Count, the
            // number of hosts known, not the number of export hosts.
            exportHosts = FetchExportHosts(true);
            if (exportHosts == null || exportHosts.Count < 1)
            {
                WriteToLog((VirtualMachine)null, "ERROR: Unable to fetch any valid export hosts " + "(" + hostList.Count + ")", EventLogEntryType.Error, 0, true);
                validBackupSetup_Message += "==>> Unable to fetch any valid export hosts (" + hostList.Count + ")\r\n";
                return false;
            }
            else
            {
                // Fetch the VMs to be backed up
                WriteToLog((VirtualMachine)null, "Virtual machines in this backup group:", LOGLEVEL_TWO);
                // FetchVMsToBackup fills VMsInBackupGroup. The group is rejected only if that list
                // is empty and no BackupItems row names the group either. Single quotes are
                // doubled to escape the DataTable filter, and a null group name becomes an empty
                // string.
                FetchVMsToBackup(_backupGroup, true);
                if (VMsInBackupGroup.Count < 1 && dp.DataSet.BackupItems.Select("backupGroup='" + (_backupGroup ?? "").Replace("'", "''") + "'").Length < 1)
                {
                    WriteToLog((VirtualMachine)null, "There are no virtual machines in this backup group.", LOGLEVEL_TWO);
                    validBackupSetup_Message += "==>> There are no virtual machines in this backup group.\r\n";
                    return false;
                }
            }

            // A target datastore name is required; it is also used below to check register-host
            // access.
            if (string.IsNullOrEmpty(BackupDatastore))
            {
                WriteToLog((VirtualMachine)null, "ERROR: No export target datastore.", EventLogEntryType.Error, 0, true);
                validBackupSetup_Message += "==>> No Target Datastore was specified\r\n";
                return false;
            }
            // Let's attempt to read the countOfRetries-Parameter
            SetCountOfWebServiceRetries();
            // countOfRetries was set by the SetCountOfWebServiceRetries call just above.
            WriteToLog((VirtualMachine)null, "Count of webservice retries: " + countOfRetries, LOGLEVEL_TWO);

            WriteToLog((VirtualMachine)null, "Export hosts found: " + exportHosts.Count, LOGLEVEL_TWO);

            #region Create list of register hosts -- the amount is used to restrict number of concurrent registration attempts
            // Rebuilt on every call so hosts from an earlier check are not carried over.
            htRegisterHostCount = new List<HostSystem>();

            try
            {
                Datacenter dc = null;
                try
                {
                    // RegisterHost is trimmed and lower-cased before comparing to Ids; an
                    // exception, such as RegisterHost being null, leaves dc null.
                    dc = datacenterList.Find(delegate(Datacenter dd) { return dd.Id == RegisterHost.Trim().ToLower(); });
                }
                catch { }
                ComputeResource cc = null;
                try
                {
                    cc = computeResourceList.Find(delegate(ComputeResource dd) { return dd.Id == RegisterHost.Trim().ToLower(); });
                }
                catch { }

                // Three cases follow: no match means a delimited list of individual hosts; a
                // datacenter match alone adds its hosts; any cluster match wins over a datacenter
                // match and adds the cluster's hosts.
                if (dc == null && cc == null)
                {
                    // case individual host register-host
                    string[] parts = RegisterHost.Split(new String[] { ExportHostListDelimiter }, StringSplitOptions.RemoveEmptyEntries);
                    // Each part is compared by its text before "__", so "host-12__x" matches the
                    // host with Id "host-12". Parts naming unknown hosts are skipped.
                    foreach (string part in parts)
                    {
                        if (hostList.Find(delegate(HostSystem sh) { return sh.Id == part.Split(new String[] { "__" }, StringSplitOptions.RemoveEmptyEntries)[0]; }) != null)
                        {
                            HostSystem hh = hostList.Find(delegate(HostSystem sh) { return sh.Id == part.Split(new String[] { "__" }, StringSplitOptions.RemoveEmptyEntries)[0]; });
                            // A host is added only if it can access the datastore named
                            // BackupDatastore. The loop stops at the first such datastore, and
                            // duplicates are not added twice.
                            foreach (Datastore ds in DatastoreList)
                            {
                                if (ds.Name == BackupDatastore)
                                {
                                    if (HasAccess(hh, ds))
                                    {
                                        if (!htRegisterHostCount.Contains(hh))
                                        {
                                            htRegisterHostCount.Add(hh);
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (cc == null)
                {
                    // case datacenter
                    foreach (HostSystem hh in hostList)
                    {
                        // Datacenter and cluster cases add hosts without the datastore access
                        // check used for individual hosts.
                        if (IsInDatacenter(hh, dc))
                            htRegisterHostCount.Add(hh);
                    }
                }
                else
                {
                    // case cluster
                    foreach (HostSystem hh in hostList)
                    {
                        if (IsInCluster(cc.Id, hh))
                            htRegisterHostCount.Add(hh);
                    }
                }
            }
            catch
            {
                // Any exception leaves htRegisterHostCount with whatever was added so far; the
                // method still returns true.
                WriteToLog((VirtualMachine)null, "Fallback to 'register-host: export host' detected", LOGLEVEL_TWO);
            }
            #endregion

            return true;
        }

        /// <summary>
        /// A first pass records every machine that has a type 9 row in vmNotImported and creates
        /// the summary and timeline builders. The main pass treats each type 8 row as a machine
        /// header and scans the whole log for rows with the same virtualmachine value, collecting
        /// warnings (5), details (6 and 8) and errors (2). A machine's status is only written when
        /// the next header is reached; the last machine is finished after the loop. Machines never
        /// given a header stay in vmNotImported and are reported as unprocessed.
        /// </summary>
        protected void AnalyzeLogsAndBuildFinalLog()
        {
            totalWarnings = 0;
            totalErrors = 0;

            glob_backupLog = new StringBuilder();

            glob_sumLogVMs = null;
            glob_sumLogPMs = null;
            // Keyed by the virtualmachine string, with the row's value as the display text.
            Hashtable vmNotImported = new Hashtable();

            try
            {
                if (eLog.Log.Select("type = 9").Length > 0)
                {
                    // A summary builder is created only if at least one type 9 row of that kind
                    // exists. Otherwise it stays null, and later appends to it throw into the
                    // surrounding catch blocks.
                    foreach (DataRow row in eLog.Log.Select("type = 9"))
                    {
                        if (!vmNotImported.Contains(row["virtualmachine"]))
                        {
                            vmNotImported.Add(row["virtualmachine"].ToString(), row["value"].ToString());
                            if (eLog.IsPhysicalRow(row))
                            {
                                glob_sumLogPMs = new StringBuilder();
                                glob_sumLogPMs.Append("\r\nPhysical Machine\tStatus\r\n-------------------------------\r\n");
                            }
                            else
                            {
                                glob_sumLogVMs = new StringBuilder();
                                glob_sumLogVMs.Append("\r\nVirtual Machine\tStatus\r\n-------------------------------\r\n");
                            }

                            // The header's tab-separated columns match the fields appended per
                            // machine in the main pass.
                            glob_VMtimeline = new StringBuilder();
                            glob_VMtimeline.Append("\r\nStart\tEnd\tESX (host)\tESX (export)\tVirtual Machine\tStatus\tProxyIp\tincB Sup.\tfullGens\tincGens\tfull/incB run\r\n-------------------------------\r\n");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                VirtualMachine vm = null;
                string vmvalue = null;
                // Status starts as ERROR and is recomputed from the flags before each write.
                string finalVmStatus = ERROR;
                string vmname = null;
                bool AnyErrorsFound = false;
                bool AnyWarningsFound = false;
                glob_errLogVMs = new StringBuilder();
                glob_warLogVMs = new StringBuilder();
                glob_errLogPMs = new StringBuilder();
                glob_warLogPMs = new StringBuilder();
                DataRow row;
                DataRow outerRow = null;
                bool firstTime = true;
                int outerLogType = 99;
                for (int i = 0; i < eLog.Log.Rows.Count; i++)
                {
                    // Every row is visited, but only type 8 header rows start the work for a
                    // machine.
                    outerRow = eLog.Log.Rows[i];
                    // Find all VMs and P2V Machines from the event log

                    if (int.Parse(outerRow["type"].ToString()) == 8)
                    {
                        // The following comes before the error/log-check as the following lines need access to the previous row's values...
                        if (!firstTime)
                        {
                            // Priority: any error, then any warning, then disabled, then fewer
                            // than 3 rows matching the display-details search (ERROR, marked
                            // possibly unprocessed), else SUCCESS. So a machine with no error or
                            // warning rows and only 2 such rows is reported as ERROR.
                            if (AnyErrorsFound) finalVmStatus = ERROR;
                            else if (AnyWarningsFound) finalVmStatus = WARNING;
                            else if (MsDisabled.Contains(vmvalue)) finalVmStatus = DISABLED;
                            else if (eLog.Log.Select(EventLogger.SEARCHSTRING_DISPLAYDETAILSVM(vmvalue)).Length < 3)
                            {
                                finalVmStatus = ERROR;
                                // The machine's first row decides whether the note goes to the
                                // physical or the virtual error list.
                                if (eLog.IsPhysicalRow(eLog.Log.Select("virtualmachine='" + vmvalue + "'")[0]))
                                    glob_errLogPMs.Append("\r\n\tPossibly unprocessed (" + vmvalue + ", " + eLog.Log.Select(EventLogger.SEARCHSTRING_DISPLAYDETAILSVM(vmvalue)).Length + ")");
                                else
                                    glob_errLogVMs.Append("\r\n\tPossibly unprocessed (" + vmvalue + ", " + eLog.Log.Select(EventLogger.SEARCHSTRING_DISPLAYDETAILSVM(vmvalue)).Length + ")");
                            }
                            else finalVmStatus = SUCCESS;

                            // The suffix is appended to whatever status was chosen, except for
                            // disabled machines.
                            if (finalVmStatus != DISABLED && MsDisabledDisks.Contains(vmvalue))
                            {
                                finalVmStatus += " (Disk(s) disabled)";
                            }
                            // test if anything at all is to be printed
                            if (!NONSUCCESS_ONLY_REPORT || (NONSUCCESS_ONLY_REPORT && (MsError.Contains(vmvalue) || MsWarning.Contains(vmvalue))))
                            {
                                // When NONSUCCESS_ONLY_REPORT is on, only machines present in
                                // MsError or MsWarning reach this point. Disabled machines skip
                                // their VM error and warning blocks, but the physical ones are
                                // still written.
                                if (finalVmStatus != DISABLED)
                                {
                                    if (glob_errLogVMs.Length > 0)
                                        glob_backupLog.Append("\r\n\r\n\tErrors:\r\n" + glob_errLogVMs.ToString());

                                    if (glob_warLogVMs.Length > 0)
                                        glob_backupLog.Append("\r\n\r\n\tWarnings:\r\n" + glob_warLogVMs.ToString());
                                }

                                if (glob_errLogPMs.Length > 0)
                                    glob_backupLog.Append("\r\n\r\n\tErrors:\r\n" + glob_errLogPMs.ToString());

                                if (glob_warLogPMs.Length > 0)
                                    glob_backupLog.Append("\r\n\r\n\tWarnings:\r\n" + glob_warLogPMs.ToString());
                                // The timeline line looks the machine up in vmList several times.
                                // A machine missing there makes a lookup throw, and the catch
                                // writes only the name and status after empty columns.
                                try
                                {
                                    if (eLog.IsPhysicalRow(eLog.Log.Select("virtualmachine='" + vmvalue + "'")[0]))
                                    {
                                        glob_sumLogPMs.Append("\r\n\t" + vmname + "\t" + finalVmStatus);
                                    }
                                    else
                                    {
                                        glob_sumLogVMs.Append("\r\n\t" + vmname + "\t" + finalVmStatus);
                                    }

                                    glob_VMtimeline.Append("\r\n" +
                                        vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).Timestamp + "\t" +
                                        vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).TimestampEnd + "\t" +
                                        GetIp(hostList.Find(delegate(HostSystem h_) { return h_.Id == vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).Runtime.host.Value; })) + "\t" +
                                        vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).ExportHostIp + "\t" +
                                        vmname + "\t" + finalVmStatus +
                                    "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).ProxyIp
                                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).SupportsIncrementalBackup.ToString()
                                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).GenerationsCountedFull
                                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).GenerationsCountedIncremental
                                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).LatestBackupMode);
                                }
                                catch
                                {
                                    glob_VMtimeline.Append("\r\n\t\t\t\t\t" + vmname + "\t" + finalVmStatus);
                                }
                            }

                            // Per-machine state is reset before the new header's values are read
                            // below.
                            glob_errLogVMs = new StringBuilder();
                            glob_warLogVMs = new StringBuilder();
                            glob_errLogPMs = new StringBuilder();
                            glob_warLogPMs = new StringBuilder();
                            AnyWarningsFound = false;
                            AnyErrorsFound = false;
                            finalVmStatus = ERROR;
                        }
                        // The header row's virtualmachine value is the key used for all later row
                        // matching, and its value is the display name.
                        vmvalue = outerRow["virtualmachine"].ToString();
                        vmname = outerRow["value"].ToString();
                        if (eLog.IsPhysicalRow(eLog.Log.Rows[i]))
                        {
                            // Physical keys are "phyMa" followed by an id, so "phyMa7" selects
                            // PhysicalMachine id=7, and that row's host column becomes the display
                            // name.
                            vmname = dp.DataSet.PhysicalMachine.Select("id=" + outerRow["value"].ToString().Substring("phyMa".Length))[0]["host"].ToString();
                        }

                        // Remove VM name from the failedVMsList if found, if everything goes well we won't get past this
                        if (vmNotImported.Contains(outerRow["virtualmachine"].ToString()))
                        {
                            // Removing every machine that has a header leaves only those that got
                            // a type 9 row and were never processed.
                            vmNotImported.Remove(outerRow["virtualmachine"].ToString());
                        }

                        // Retrieve vm-Object referenced by vmvalue
                        vm = vmList.Find(delegate(VirtualMachine tVM)
                         {
                             return tVM.Value == vmvalue;
                         });

                        firstTime = false;
                        // A full scan of the log for each header, so the work grows with headers
                        // times rows.
                        for (int j = 0; j < eLog.Log.Rows.Count; j++)
                        {
                            try
                            {
                                row = eLog.Log.Rows[j];
                                if (row["virtualmachine"].ToString() != outerRow["virtualmachine"].ToString())
                                {
                                    continue;
                                }
                                outerLogType = int.Parse(row["type"].ToString());
                                switch (outerLogType)
                                {
                                    // Every warning row counts toward totalWarnings, but MsWarning
                                    // gets each machine only once.
                                    case 5:
                                        {
                                            if (eLog.IsPhysicalRow(eLog.Log.Rows[i]))
                                                glob_warLogPMs.Append("\r\n\t" + row["message"].ToString());
                                            else
                                                glob_warLogVMs.Append("\r\n\t" + row["message"].ToString());

                                            AnyWarningsFound = true;
                                            totalWarnings++;
                                            if (MsWarning.Contains(vmvalue))
                                            {
                                                break;
                                            }
                                            MsWarning.Add(vmvalue, vmname);
                                            break;
                                        }
                                    case 6:
                                    case 8:
                                        // With NONSUCCESS_ONLY_REPORT, type 6 rows are skipped,
                                        // but type 8 rows are still written, including the header
                                        // row itself, since it matches its own key.
                                        if (outerLogType == 6 && NONSUCCESS_ONLY_REPORT) break;

                                        // Do not store any logs to backupLog if machine is disabled (cannot be currently backed up)
                                        if (MsDisabled.Contains(vmvalue))
                                            break;

                                        // When the VM has a VMFS container path, the message is
                                        // cut at its "Backup Container:" line and a line with that
                                        // path is added. For example, "A\r\n\tBackup Container: x"
                                        // becomes "A" plus "\r\n\tBackup Container (inc): " and
                                        // the path.
                                        if (vm != null && !string.IsNullOrEmpty(vm.BackupContainerPathVmfs) && row["message"].ToString().Contains("\r\n\tBackup Container: "))
                                        {
                                            glob_backupLog.Append(
                                                row["message"].ToString().Substring(0, row["message"].ToString().IndexOf("\r\n\tBackup Container: "))
                                                + "\r\n\tBackup Container (inc): " + vm.BackupContainerPathVmfs + "\r\n"
                                                );
                                        }
                                        else
                                        {
                                            glob_backupLog.Append(row["message"]);
                                        }

                                        break;
                                    // Errors fill the per-machine lists. glob_finalErrorMsg ends
                                    // up holding the last error message seen in the whole pass.
                                    case 2:
                                        {
                                            if (eLog.IsPhysicalRow(eLog.Log.Rows[i]))
                                                glob_errLogPMs.Append("\r\n\t" + row["message"].ToString());
                                            else
                                                glob_errLogVMs.Append("\r\n\t" + row["message"].ToString());

                                            AnyErrorsFound = true;
                                            glob_finalErrorMsg = row["message"].ToString();
                                            totalErrors++;
                                            if (!MsError.Contains(vmvalue))
                                            {
                                                MsError.Add(vmvalue, vmname);
                                            }
                                            break;
                                        }
                                    default:
                                        break;
                                }
                            }
                            catch (Exception e)
                            {
                                // A failing row is logged and the scan continues with the next
                                // row.
                                WriteToLog((VirtualMachine)null, "ERROR: Computing inner export log failed: " + e.ToString(), LOGLEVEL_TWO);
                            }
                        }
                    }
                }

                // Finishes the last header. Unlike the in-loop version, there is no
                // fewer-than-3-rows check and no NONSUCCESS_ONLY_REPORT filter. With no headers at
                // all, vmvalue stays null, the status is SUCCESS, and the lookups below throw into
                // the catch.
                if (AnyErrorsFound) finalVmStatus = ERROR;
                else if (AnyWarningsFound) finalVmStatus = WARNING;
                else if (!string.IsNullOrEmpty(vmvalue) && MsDisabled.Contains(vmvalue))
                    finalVmStatus = DISABLED;
                else
                    finalVmStatus = SUCCESS;

                if (finalVmStatus != DISABLED && !string.IsNullOrEmpty(vmvalue) && MsDisabledDisks.Contains(vmvalue))
                {
                    finalVmStatus += " (Disk(s) disabled)";
                }
                if (finalVmStatus != DISABLED)
                {
                    if (glob_errLogVMs.Length > 0)
                        glob_backupLog.Append("\r\n\r\n\tErrors:\r\n" + glob_errLogVMs.ToString());

                    if (glob_warLogVMs.Length > 0)
                        glob_backupLog.Append("\r\n\r\n\tWarnings:\r\n" + glob_warLogVMs.ToString());
                }
                if (glob_errLogPMs.Length > 0)
                    glob_backupLog.Append("\r\n\r\n\tErrors:\r\n" + glob_errLogPMs.ToString());

                if (glob_warLogPMs.Length > 0)
                    glob_backupLog.Append("\r\n\r\n\tWarnings:\r\n" + glob_warLogPMs.ToString());

                // The select counts all rows for the last machine's key.
                WriteToLog((VirtualMachine)null, "EventLogger length (" + vmname + "): " + eLog.Log.Select("virtualmachine='" + vmvalue + "'").Length, LOGLEVEL_THREE);
                try
                {
                    if (eLog.IsPhysicalRow(eLog.Log.Select("virtualmachine='" + vmvalue + "'")[0]))
                    {
                        glob_sumLogPMs.Append("\r\n\t" + vmname + "\t" + finalVmStatus);
                    }
                    else
                    {
                        glob_sumLogVMs.Append("\r\n\t" + vmname + "\t" + finalVmStatus);
                    }

                    glob_VMtimeline.Append("\r\n" +
                        vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).Timestamp + "\t" +
                        vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).TimestampEnd + "\t" +
                        GetIp(hostList.Find(delegate(HostSystem h_) { return h_.Id == vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).Runtime.host.Value; })) + "\t" +
                        vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).ExportHostIp + "\t" +
                        vmname + "\t" + finalVmStatus +
                    "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).ProxyIp
                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).SupportsIncrementalBackup.ToString()
                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).GenerationsCountedFull
                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).GenerationsCountedIncremental
                    + "\t" + vmList.Find(delegate(VirtualMachine v_) { return v_.Value == vmvalue; }).LatestBackupMode);
                }
                catch
                {
                    // Marks the row so a machine missing from vmList or a physical machine can be
                    // told apart in the timeline.
                    glob_VMtimeline.Append("\r\n\t\t\t\t\t" + vmname + "\t" + finalVmStatus + " (failed to analyze status or P2V)");
                }
            }
            catch (Exception ex)
            {
            }

            // Reset on every call so details from an earlier run are not kept.
            glob_errorGlobalDetails = "";
            // Unprocessed machines are only reported when _VMvalueBackup is empty.
            if (vmNotImported.Count > 0 && string.IsNullOrEmpty(_VMvalueBackup))
            {
                glob_errorGlobalDetails = "\r\n\r\n\tERROR : " + vmNotImported.Count + " of the VMs contained by the backup group have possibly not been processed:";
                IDictionaryEnumerator vms_not_imported = vmNotImported.GetEnumerator();
                while (vms_not_imported.MoveNext())
                {
                    try
                    {
                        // A null summary builder throws here, but the catch still lets the global
                        // state and the details text be set below.
                        if (vms_not_imported.Key.ToString().StartsWith("phyMa"))
                        {
                            glob_sumLogPMs.Append("\r\n\t" + vms_not_imported.Value + "\tERROR (unprocessed)");
                        }
                        else
                        {
                            glob_sumLogVMs.Append("\r\n\t" + vms_not_imported.Value + "\tERROR (unprocessed)");
                        }
                    }
                    catch { }
                    // Any single unprocessed machine sets the run's global state to ERROR.
                    glob_finalStateTxt = ERROR;
                    glob_errorGlobalDetails += "\r\n\t" + vms_not_imported.Value;
                }
            }
        }

        /// <summary>
        /// args must be a List&lt;object&gt; holding the machine at index 0 and the target
        /// HostSystem at index 1; the timestamp is added as a third element before Import runs. The
        /// same minute-resolution timestamp (yyMMdd-HHmm) builds the .vmx path "[BackupDatastore]
        /// Name_ts/Name_ts.vmx" that is unregistered in finally.
        /// </summary>
        protected void ImportAndDisconnect(object args)
        {
            string timestamp = DateTime.Now.ToString("yyMMdd-HHmm");
            bool flagException = false;

            try
            {
                try
                {
                    // Kept in its own try so bad arguments only produce a warning here; the later
                    // casts then fail into the outer catch.
                    WriteToLog((VirtualMachine)null, "Backup start: physicalM: " + ((args as List<object>)[0] as VirtualMachine).Name + " target-ESX: " + ((args as List<object>)[1] as HostSystem).Name + " (" + GetIp((args as List<object>)[1] as HostSystem) + ")", LOGLEVEL_TWO);
                }
                catch { WriteToLog((VirtualMachine)null, "WARNING: Failed to read arguments at PM backup startup...", LOGLEVEL_TWO); }

                // lastVMrun is set before Import starts, so it names this machine even if Import
                // throws.
                lastVMrun = (args as List<object>)[0] as VirtualMachine;

                (args as List<object>).Add(timestamp);
                // Import receives the list with the timestamp as its third element.
                Import(args);
            }
            catch (Exception e)
            {
                flagException = true;
                // The type 2 row is counted as an error for this machine by
                // AnalyzeLogsAndBuildFinalLog.
                eLog.Add((args as List<object>)[0] as VirtualMachine, 2, "Unexpectedly interrupted");
                WriteToLog((args as List<object>)[0] as VirtualMachine, "Error occurred when running backup group (exception thrown by Import): " + _backupGroup + ".\r\n\r\n" + e.ToString(), EventLogEntryType.Error, 23, true);
            }
            finally
            {
                // Runs whether or not Import threw.
                UpdateProgressThread(-17, (args as List<object>)[0] as VirtualMachine
                   , "Finished import, final cleanup");

                try
                {
                    // Finds the VM by datastore path through the search index of the target host's
                    // datacenter, then unregisters it.
                    GetVim((args as List<object>)[0] as VirtualMachine, (args as List<object>)[1] as HostSystem).UnregisterVM(_service.FindByDatastorePath(_service.RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex,
                                                            Datacenter.GetMOref(FindDatacenter((args as List<object>)[1] as HostSystem).Id),
                                                            "[" + BackupDatastore + "] " + ((args as List<object>)[0] as VirtualMachine).Name + "_" + timestamp + "/" + ((args as List<object>)[0] as VirtualMachine).Name + "_" + timestamp + ".vmx"));
                }
                catch (Exception ee)
                {
                    // An unregister failure is logged only when Import had thrown; after a normal
                    // import it stays silent.
                    if (flagException)
                    {
                        WriteToLog((args as List<object>)[0] as VirtualMachine, "WARNING: Failed unregister initial backup VM: " + ee.ToString(), LOGLEVEL_THREE);
                    }
                }

                // Counts type 6 rows across the whole log, not just this machine's.
                WriteToLog((args as List<object>)[0] as VirtualMachine, string.Format("Eventlogger-Entries (display): {0}.", eLog.Log.Select("type = 6").Length), LOGLEVEL_TWO);
                WriteToLog((args as List<object>)[0] as VirtualMachine, string.Format("Finished backing up the physical machine {0}.", ((args as List<object>)[0] as VirtualMachine).Name), LOGLEVEL_TWO);

                #region log resulting rollups
                try
                {
                    // UsedSpaceKbGensFull / 1048576 converts KB to GB, rounded to one decimal:
                    // 5242880 KB gives 5 GB. The same figure is added as a type 6 row so it
                    // appears in the final report.
                    WriteToLog((args as List<object>)[0] as VirtualMachine, "Count of generations detected (full): " + ((args as List<object>)[0] as VirtualMachine).GenerationsCountedFull + " (" + Math.Round((((args as List<object>)[0] as VirtualMachine).UsedSpaceKbGensFull / 1048576.0), 1) + " GB)", LOGLEVEL_TWO);
                    eLog.Add((args as List<object>)[0] as VirtualMachine, 6, "\r\n\tGenerations detected (full): " + ((args as List<object>)[0] as VirtualMachine).GenerationsCountedFull + " (" + Math.Round((((args as List<object>)[0] as VirtualMachine).UsedSpaceKbGensFull / 1048576.0), 1) + " GB)");
                }
                catch { }
                #endregion
            }
        }






        /// <summary>
        /// Compares two ipv4 addresses:
        /// false = the compareToIpv4 is smaller
        /// true = the compareToIpv4 is larger       
        /// </summary>
        /// <param name="ia0"></param>
        /// <param name="ia1"></param>
        public static bool IPaddressIsBigger(IPAddress ia0, IPAddress ia1)
        {
            // Returns true only when ia0 is strictly greater than ia1, comparing dotted octets
            // from left to right; equal addresses or a null argument give false.
            if (ia0 == null) return false;
            if (ia1 == null) return false;


            string ip0 = ia0.ToString();
            string ip1 = ia1.ToString();

            bool flagBigger = false;

            if (int.Parse(ip0.Substring(0, ip0.IndexOf("."))) > int.Parse(ip1.Substring(0, ip1.IndexOf("."))))
                flagBigger = true;
            if (!flagBigger && int.Parse(ip0.Substring(0, ip0.IndexOf("."))) == int.Parse(ip1.Substring(0, ip1.IndexOf("."))))
            {
                ip0 = ip0.Substring(ip0.IndexOf(".") + 1);
                ip1 = ip1.Substring(ip1.IndexOf(".") + 1);
                if (int.Parse(ip0.Substring(0, ip0.IndexOf("."))) > int.Parse(ip1.Substring(0, ip1.IndexOf("."))))
                    flagBigger = true;
                if (!flagBigger && int.Parse(ip0.Substring(0, ip0.IndexOf("."))) == int.Parse(ip1.Substring(0, ip1.IndexOf("."))))
                {
                    ip0 = ip0.Substring(ip0.IndexOf(".") + 1);
                    ip1 = ip1.Substring(ip1.IndexOf(".") + 1);
                    if (int.Parse(ip0.Substring(0, ip0.IndexOf("."))) > int.Parse(ip1.Substring(0, ip1.IndexOf("."))))
                        flagBigger = true;
                    if (!flagBigger && int.Parse(ip0.Substring(0, ip0.IndexOf("."))) == int.Parse(ip1.Substring(0, ip1.IndexOf("."))))
                    {
                        ip0 = ip0.Substring(ip0.IndexOf(".") + 1);
                        ip1 = ip1.Substring(ip1.IndexOf(".") + 1);
                        // The last octet has no trailing dot, so the whole remaining text is
                        // parsed.
                        if (int.Parse(ip0) > int.Parse(ip1))
                            flagBigger = true;
                    }
                }
            }
            return flagBigger;
        }

        private static bool RemoteCertificateValidation(object sender, X509Certificate certificate, X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Returns true for every certificate, whatever sslPolicyErrors holds; the signature
            // matches RemoteCertificateValidationCallback.
            return true;
        }

        /// <summary>
        /// Builds the converter SDK URL on localhost from the HTTPSPort value under the converter's
        /// HKLM key. A missing key or value, an unparsable value, or a port of 443 or less than 1
        /// gives the default URL without a port.
        /// </summary>
        public static string getConverterHttpsUrl()
        {
            int port = 443;

            string converterUri = "https://localhost/converter/sdk";
            RegistryKey converterKey = Registry.LocalMachine.OpenSubKey(@"Software\VMware, Inc.\VMware vCenter Converter Standalone");
            if (converterKey == null) return converterUri;

            object converter_port = converterKey.GetValue("HTTPSPort");
            if (converter_port == null) return converterUri;

            string strValue = converter_port.ToString();
            // Cuts the text at the first NUL character, so a stored "9443\0" is parsed as 9443.
            for (int i = 0; i < strValue.Length; ++i)
            {
                if (strValue[i] == 0) { strValue = strValue.Substring(0, i); break; }
            }
            try
            {
                // A parse failure keeps port at 443, which gives the default URL.
                port = int.Parse(strValue);
            }
            catch (Exception)
            {
            }

            if (port > 0 && port != 443)
                converterUri = "https://localhost:" + port + "/converter/sdk";

            return converterUri;
        }
    }
}
