/*
 * Backup-side inventory helpers for a vCenter connection. They choose the hosts that may run an
 * export, count the VMs that backup groups cover, detect snapshot delta files from disk
 * configuration or datastore browser searches, total file and disk sizes, and drain finished
 * export threads. They rely on shared state: the cached inventory lists (hostList,
 * computeResourceList, hostFolderList, resourcePoolList, datacenterList, datastores), the shared
 * search spec esxspec, the exportThreads list and VMsInBackupGroup. The inventory lookups near the
 * end walk the Parent references through those cached lists, so the lists must be filled before
 * any lookup or filter is called. TotalDataAmountInKB refills VMsInBackupGroup through
 * FetchVMsToBackup, and any caller reading that list afterwards sees the new contents.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Reflection.Emit;
using System.Threading;

using Vim25Api;

using Seldara.LVDR.DB;
using System.Data;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text.RegularExpressions;
using System.IO;
using System.Management;
using System.Net.Sockets;

using System.Xml.Serialization;
using System.Xml.Schema;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Returns null when no hosts are cached, otherwise a list that may be empty. For each host
        /// it finds the database host row by IP, then by name; hosts without a row are skipped
        /// without a log line. Each remaining host passes in order through the disabled list, the
        /// connection state, maintenance mode, an optional login test and datastore access, and
        /// only hosts that pass all five are added.
        /// </summary>
        public List<HostSystem> FetchExportHosts(bool tryConnect)
        {
            List<HostSystem> theEligibleExportHosts = new List<HostSystem>();

            if (hostList == null || hostList.Count < 1)
            {
                return null;
            }

            // The backup datastore is matched case-insensitively by name. If none matches, ds
            // stays null and every host that reaches the access check later lands in the "NO
            // ACCESS DATASTORE" branch, so the result is empty.
            Datastore ds = null;
            if (!string.IsNullOrEmpty(BackupDatastore))
            {
                ds = this.DatastoreList.Find(dsds => dsds.Name.ToLower() == BackupDatastore.ToLower());
            }
            if (ds == null)
            {
                this.WriteToLog(null, "WARNING: Target datastore selection failed in FetchExportHosts. Settings is skipped for host detection.", LOGLEVEL_TWO);
            }


            // Declared outside the loop but reset for each host before the disabled-list scan.
            bool disabled = false;
            foreach (HostSystem hostHandle in hostList)
            {
                try
                {
                    // The IP lookup comes first; the host name is only the fallback when no row
                    // matches the address.
                    LVDR_DataSet.HostsRow host = FindByAddress(GetIp(hostHandle), true);
                    if (host == null)
                    {
                        host = FindByAddress(hostHandle.Name, true);
                    }
                    if (host != null)
                    {
                        // The export host chosen for the group is recorded before any filtering,
                        // so exportToHost can point at a host that is skipped further down.
                        if (this.dp.DataSet.BackupGroups.FindByName(this._backupGroup).ExportHost == host.CredentialsID)
                        {
                            this.exportToHost = hostHandle;
                        }

                        disabled = false;

                        if (!string.IsNullOrEmpty(DisabledExportHost))
                        {

                            // Each non-empty entry of DisabledExportHost is compared with the host
                            // IP. A host with no Runtime or Config is also treated as disabled,
                            // but only when the list is non-empty.
                            foreach (string exportDisabledIp in DisabledExportHost.Split(new string[] { ExportHostListDelimiter }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (hostHandle.Runtime == null || hostHandle.Config == null || exportDisabledIp == LVDR.LVDRComponent.GetIp(hostHandle))
                                {
                                    this.WriteToLog(null, "Skipped export host (DISABLED): " + hostHandle.Name + " (" + hostHandle.Config.product.fullName + ", " + hostHandle.Runtime.connectionState + ", " + hostHandle.Runtime.powerState + ")", LOGLEVEL_TWO);
                                    disabled = true;
                                    break;
                                }
                            }
                        }
                        if (disabled)
                        {
                            continue;
                        }

                        // Hosts whose connection state is anything other than connected are
                        // skipped, for example disconnected or not responding.
                        if (hostHandle.Runtime == null || hostHandle.Config == null || hostHandle.Runtime.connectionState != HostSystemConnectionState.connected)
                        {
                            this.WriteToLog(null, "WARNING: Skipped export host (UNAVAILABLE): " + hostHandle.Name + " (" + hostHandle.Config.product.fullName + ", " + hostHandle.Runtime.connectionState + ", " + hostHandle.Runtime.powerState + ")", EventLogEntryType.Warning, 17, false);
                            continue;
                        }
                        if (hostHandle.Runtime.inMaintenanceMode)
                        {
                            this.WriteToLog(null, "Skipped export host (MAINTENANCE): " + hostHandle.Name + " (" + hostHandle.Config.product.fullName + ", " + hostHandle.Runtime.connectionState + ", " + hostHandle.Runtime.powerState + ")", EventLogEntryType.Warning, 17, false);
                            continue;
                        }

                        // if connection fails, dont use host for polling!
                        try
                        {
                            // With tryConnect false the login test is skipped and the host goes
                            // straight to the compatibility and access checks. With it true, the
                            // host is rejected only when both sessions fail; GetSSH is only tried
                            // after GetVim has returned null.
                            if (tryConnect && GetVim(null, hostHandle) == null && GetSSH(null, hostHandle) == null)
                            {
                                this.WriteToLog(null, "Skipped export host (LOGIN FAILED): " + hostHandle.Name + " (" + hostHandle.Config.product.fullName + ", " + hostHandle.Runtime.connectionState + ", " + hostHandle.Runtime.powerState + ")", EventLogEntryType.Warning, 17, true);

                                // log 35 compatible IPs
                                try
                                {
                                    // Diagnostic output for a failed login: the IP that was chosen
                                    // and every vNIC port with its IP, so the wrong address can be
                                    // spotted in the log.
                                    WriteToLog(null, "Choosen IP (debug for vnic bug): " + GetIp(hostHandle), LOGLEVEL_THREE);
                                    WriteToLog(null, "vNics: " + hostHandle.Config.network.vnic.Length, LOGLEVEL_THREE);
                                    foreach (HostVirtualNic n in hostHandle.Config.network.vnic)
                                    {
                                        WriteToLog(null, n.port + ": " + n.spec.ip, LOGLEVEL_THREE);
                                    }
                                }
                                catch
                                {
                                    // A missing network config must not abort the host loop, so
                                    // this failure is only logged.
                                    WriteToLog(null, "WARNING: Failed to print vNic config", LOGLEVEL_THREE);
                                }
                            }
                            else
                            {
                                // ensure that ima35 compatible IPs are used
                                if (!IsEsx35compatible(hostHandle))
                                {
                                    if (GetSSH(null, hostHandle) == null)
                                    {
                                        hostHandle.forceWebservice = true;
                                    }
                                }
                                // Only hosts that pass HasAccess for the backup datastore are
                                // added; the others are logged and dropped.
                                if (ds != null && HasAccess(hostHandle, ds))
                                {
                                    theEligibleExportHosts.Add(hostHandle); // fetch all license compatible hosts
                                    this.WriteToLog(null, "SUCCESS: Fetched export host (smart all): " + hostHandle.Name + " (" + hostHandle.Config.product.fullName + ", " + hostHandle.Runtime.connectionState + ", " + hostHandle.Runtime.powerState + "), IP: " + GetIp(hostHandle), LOGLEVEL_TWO);
                                }
                                else
                                {
                                    this.WriteToLog(null, "Skipped export host (NO ACCESS DATASTORE): " + hostHandle.Name + " (" + hostHandle.Config.product.fullName + ", " + hostHandle.Runtime.connectionState + ", " + hostHandle.Runtime.powerState + ")", LOGLEVEL_TWO);
                                }
                            }
                        }
                        catch
                        {
                            // This catch covers the login, compatibility and access checks for one
                            // host, so a failure there only skips that host.
                            WriteToLog(null, "WARNING: Catched Exception for host " + hostHandle.Name + ". Trying next host...", LOGLEVEL_TWO);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This outer catch also covers the database row lookups, so the loop always
                    // continues with the next host.
                    WriteToLog(null, "WARNING: Catched exception in FetchExportHosts:\r\n" + ex.ToString(), LOGLEVEL_TWO);
                }
            }

            return theEligibleExportHosts;
        }

        /// <summary>
        /// TotalDataAmountInKB calls Contains(v.Value) on this list, so entries are compared with
        /// VM Value identifiers.
        /// </summary>
        public ArrayList VirtualMachinesInBackupGroupBySmartElement
        {
            get
            {
                return _virtualMachinesInBackupGroupBySmartElement;
            }
            set
            {
                _virtualMachinesInBackupGroupBySmartElement = value;
            }
        }

        public List<VirtualMachine> VirtualMachinesInBackupGroup
        {
            get
            {
                return VMsInBackupGroup;
            }
            set
            {
                VMsInBackupGroup = value;
            }
        }

        // required to stay within license limits
        protected int AssignedVMs(bool includeDisabledGroups)
        {
            // Counts the VMs of every non-deleted backup group and returns the sum. A VM that
            // belongs to two groups is counted once per group.
            LVDRManager m = LVDRManager.GetInstance(false, false);

            int assignedVMs = 0;
            foreach (LVDR_DataSet.BackupGroupsRow g in m.DbData.DataSet.BackupGroups.Rows)
            {
                if (g.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                // Groups for which FindDisabledElements returns an empty array are always counted.
                // Other groups are counted only when includeDisabledGroups is true.
                if (dp.FindDisabledElements(g.Name, null, null).Length == 0 || includeDisabledGroups)
                {
                    // A temporary backup object per group receives this instance's inventory
                    // lists, so its VM selection runs against the same cached inventory. File
                    // logging is turned off for it.
                    LVDRBackup lvdrB = new LVDRBackup(g.Name);
                    lvdrB.LoggingToFile = false;
                    lvdrB.DatacenterList = datacenterList;
                    lvdrB.HostFolderListFull = hostFolderList;
                    lvdrB.HostList = hostList;
                    lvdrB.FolderList = folderList;
                    lvdrB.ComputeResourceList = computeResourceList;
                    lvdrB.ResourcePoolList = resourcePoolList;
                    lvdrB.VmList = vmList;

                    // This call fills the temporary object's VirtualMachinesInBackupGroup, which
                    // the loop below counts.
                    lvdrB.FetchVMsToBackup(null, false);

                    foreach (VirtualMachine sVM in lvdrB.VirtualMachinesInBackupGroup)
                    {
                        assignedVMs++;
                    }
                }
            }
            return assignedVMs;
        }

        // fetch path to a datacenter
        protected string DatacenterPath(Datacenter d)
        {
            // Builds the folder path of a datacenter by climbing host folders until no parent
            // folder is found or the folder named VMFOLDER_DataCenterVM is reached. Segments are
            // joined with "%2F", the URL-encoded slash. Example: datacenter "DC1" inside folder
            // "East" whose parent is the VMFOLDER_DataCenterVM folder gives "East%2FDC1".
            if (d == null)
            {
                return null;
            }
            // A datacenter without a parent returns just its name.
            if (d.Parent == null)
            {
                return d.Name;
            }
            string path = d.Name;
            HostFolder f = hostFolderList.Find(pf => pf.Id == d.Parent.Value);
            while (f != null && f.Name != VMFOLDER_DataCenterVM)
            {
                path = f.Name + "%2F" + path;
                f = hostFolderList.Find(pf => pf.Id == f.Parent.Value);
            }
            return path;
        }

        public Dictionary<VirtualMachine, Datacenter> DatacenterMap
        {
            get
            {
                return currentDatacenterMap;
            }
        }

        public void AddDatacenterToMap(VirtualMachine v, Datacenter d)
        {
            currentDatacenterMap[v] = d;
        }

        /// <summary>
        /// Returns true when any exported disk runs on a delta file, meaning a name ending in a
        /// hyphen, six digits and ".vmdk": "vm1-000001.vmdk" matches, "vm1-flat.vmdk" does not. The
        /// disk configuration is checked first. The datastore browser is only used when that finds
        /// nothing and a host is given.
        /// </summary>
        protected bool DetectSnapshotFiles(VirtualMachine v, HostSystem s)
        {
            this.WriteToLog(v, "Detecting snapshot files, refreshing VM...", LOGLEVEL_TWO);
            // The refreshed VM replaces the local variable only; the caller's reference stays as
            // it was.
            v = GetVirtualMachine(v);

            // detect by filename
            this.WriteToLog(v, "Detecting snapshot files, refreshing virtual disk files...", LOGLEVEL_TWO);
            List<Disk> theDisks = GetDisksToExport(v);
            // With no disk list or an empty one the method returns false without browsing the
            // datastore.
            if (theDisks == null)
            {
                return false;
            }
            if (theDisks.Count < 1)
            {
                return false;
            }

            bool snapshotDetected = false;

            this.WriteToLog(v, "Checking for delta files (config): " + theDisks.Count, LOGLEVEL_THREE);
            foreach (Disk d in theDisks)
            {
                // Disabled disks and disks without a file list are ignored.
                if (d.Disabled || d.DiskFiles == null)
                {
                    continue;
                }
                    
                foreach (string theFile in d.DiskFiles)
                {
                    this.WriteToLog(v, "Detected Disk " + d.Key + " (" + d.Label + ") running on file: " + theFile, LOGLEVEL_THREE);
                    if (Regex.IsMatch(theFile, "^.*\\-\\d\\d\\d\\d\\d\\d\\.vmdk$"))
                    {
                        this.WriteToLog(v, "Detected Disk " + d.Key + " (" + d.Label + ", " + d.DiskFiles.Count + ") running on delta file: " + theFile, LOGLEVEL_TWO);
                        snapshotDetected = true;
                    }
                }
            }
            // The configuration result is returned early, so the browser is a fallback only.
            if (snapshotDetected)
            {
                return snapshotDetected;
            }

            // Without a host the browser fallback cannot run, so the configuration result is
            // final.
            if (s == null)
            {
                return snapshotDetected;
            }

            // vmdk configuration can have absolute paths
            // detect by browser, in case of unreachable vmx or updated vmx
            this.WriteToLog(v, "Checking for delta files (browser)...", LOGLEVEL_THREE);
            try
            {
                // The VM directory is the vmx path up to its last "/": "[ds1] vm1/vm1.vmx" gives
                // "[ds1] vm1". The scan stops at the first row whose DTA_COL_DIR value matches the
                // delta pattern.
                DataTable dt = FetchFilesInDir(s, v, v.Config.files.vmPathName.Substring(0, (v.Config.files.vmPathName.LastIndexOf("/"))), false);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow r in dt.Rows)
                    {
                        if (Regex.IsMatch(r[DTA_COL_DIR].ToString(), "^.*\\-\\d\\d\\d\\d\\d\\d\\.vmdk$"))
                        {
                            this.WriteToLog(v, "WARNING: Detected delta disk " + r[DTA_COL_DIR], LOGLEVEL_TWO);
                            snapshotDetected = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A browser failure only leaves the result false; the exception is not rethrown.
                this.WriteToLog(v, "Failed to check for delta files via browser: " + ex.ToString(), LOGLEVEL_THREE);
            }
            return snapshotDetected;
        }

        /// <summary>
        /// Each exportThreads entry is a List&lt;object&gt;: item 0 is a list whose first element
        /// is the VM, and item 1 is the export Thread. One call removes at most one finished entry
        /// and returns true. Callers must repeat the call to drain several finished threads.
        /// </summary>
        protected bool DetectFinishedExportThread()
        {
            List<object> finishedThread = null;
            // The whole scan and removal run under the lock on exportThreads, so adding or
            // removing entries elsewhere must take the same lock.
            lock (exportThreads)
            {
                foreach (object entry in exportThreads)
                {
                    List<object> threadInfo = entry as List<object>;
                    // Reset on every entry, so after the loop it holds only the entry that
                    // triggered the break.
                    finishedThread = null;
                    Thread exportThread = threadInfo[1] as Thread;
                    // An entry counts as finished when its thread is Aborted, Stopped, or no
                    // longer alive.
                    if (exportThread.ThreadState == System.Threading.ThreadState.Aborted || exportThread.ThreadState == System.Threading.ThreadState.Stopped || !exportThread.IsAlive)
                    {
                        finishedThread = threadInfo;
                        break;
                    }
                }
                if (finishedThread != null)
                {
                    // The entry is removed before cleanup, so a failure in the steps below cannot
                    // leave it in the list.
                    exportThreads.Remove(finishedThread);
                    try
                    {
                        VirtualMachine finishedVm = (finishedThread[0] as List<object>)[0] as VirtualMachine;
                        WriteToLog(null, "Detected finished export thread for VM : " + finishedVm.Name, LOGLEVEL_THREE);
                        // Removing the VM's Value from VMsRunningBackup marks that VM as no longer
                        // exporting.
                        VMsRunningBackup.Remove(finishedVm.Value);
                    }
                    catch
                    {
                        WriteToLog(null, "WARNING: Threading: Failed to fetch export thread info.", LOGLEVEL_THREE);
                    }
                    try
                    {
                        (finishedThread[1] as Thread).Abort();
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        WriteToLog(null, "WARNING: Threading: Failed to abort export thread: " + ex.ToString(), LOGLEVEL_THREE);
                    }
                    // True is returned once the entry is removed, even if the VM lookup or the
                    // Abort call failed.
                    return true;
                }
            }
            return false;
        }

        #region welcome donators
        /// <summary>
        /// Builds a text report: the current snapshot reference or "nd", the number of snapshots in
        /// the layout, and the name and description of each root snapshot. Child snapshots are not
        /// walked.
        /// </summary>
        protected string SnapshotsFullInfo(VirtualMachine vm)
        {
            StringBuilder snaps = new StringBuilder();

            try
            {
                if (vm.Snapshot != null)
                {
                    snaps.Append("Current: " + vm.Snapshot.currentSnapshot.Value + "\r\n");
                }
                else
                {
                    snaps.Append("Current: nd\r\n");
                }
                if (vm.Layout.snapshot != null)
                {
                    snaps.Append("Length: " + vm.Layout.snapshot.Length + "\r\n");
                }
                else
                {
                    snaps.Append("Length: 0\r\n");
                }


                if (vm.Snapshot != null)
                {
                    foreach (VirtualMachineSnapshotTree st in vm.Snapshot.rootSnapshotList)
                    {
                        snaps.Append("\tName: " + st.name);
                        snaps.Append("\r\n\tDescription: " + st.description);
                    }
                }

                // Called for its log output only; its result is ignored. The VM folder is checked
                // unless CustomSnapshotDir is set.
                PrintSnapshotSize(vm, false, false);
            }
            catch (Exception ex)
            {
                // Any exception text is appended to the report rather than thrown, so the caller
                // always gets a string.
                snaps.Append(ex.ToString());
            }
            return snaps.ToString();
        }

        /// <summary>
        /// In file mode it returns true when a datastore browser search of the parent directory
        /// finds a file whose path contains the file name. In directory mode a successful search is
        /// enough. The datastore is chosen from the name that FindDatastoreName extracts from the
        /// path.
        /// </summary>
        protected bool FindFileOrDirectory(VirtualMachine v, string pathFileToFind, bool file)
        {
            if (string.IsNullOrEmpty(pathFileToFind))
            {
                return false;
            }

            Datastore snapDs = GetDatastores(GetVimVcenter(v)).Find(ddd => ddd.Name == LVDR.LVDRComponent.FindDatastoreName(pathFileToFind));

            if (snapDs == null)
            {
                this.WriteToLog(v, "ERROR: Fetching datastore failed (FindFileOrDirectory). Aborting...", EventLogEntryType.Error, 17, false);

                WriteToLog(v, "Fetching datastore failed in FindFileOrDirectory", LOGLEVEL_THREE);
                WriteToLog(v, "Dir: " + pathFileToFind, LOGLEVEL_THREE);
                return false;
            }

            // esxspec is a shared field; its match pattern is reset to "*" before each search so
            // that an earlier search cannot narrow this one.
            esxspec.matchPattern = new string[] { "*" };
            string dir = pathFileToFind;
            string file2find = "";
            if (file)
            {
                // The split is at the last "/", and the directory keeps the slash: "[ds1]
                // vm1/vm1.vmx" gives dir "[ds1] vm1/" and file "vm1.vmx".
                dir = pathFileToFind.Substring(0, pathFileToFind.LastIndexOf("/") + 1);
                file2find = pathFileToFind.Substring(pathFileToFind.LastIndexOf("/") + 1);
                this.WriteToLog(v, "FindFileOrDirectory (file): " + dir + ", file: " + file2find, LOGLEVEL_THREE);
            }
            else
            {
                this.WriteToLog(v, "FindFileOrDirectory: " + dir, LOGLEVEL_THREE);
            }



            object[] result = null;
            int retries = 0;
            // Up to three search attempts. An exception increments retries and tries again; a
            // completed call breaks with retries below three.
            for (; retries < 3; retries++)
            {
                try
                {
                    result = WaitForValuesVC(v, GetVimVcenter(v).SearchDatastore_Task(snapDs.HostDatastoreBrowser, dir, esxspec));
                }
                catch (Exception ex)
                {
                    WriteToLog(v, "FindFileOrDirectory (ex caught searchDatastore, retry: " + retries + "): " + ex.ToString(), LOGLEVEL_THREE);
                    continue;
                }
                break;
            }
            // retries only reaches 3 when all three attempts threw.
            if (retries > 2)
            {
                this.WriteToLog(v, "ERROR: Failed to commit snapshot (retry error). Backup cancelled.", LOGLEVEL_TWO);
                return false;
            }
            WriteToLog(v, "Parsing file names...", LOGLEVEL_THREE);

            // result[0] holds the task state and result[2] the search results; any state other
            // than success returns false.
            if (result[0].Equals(TaskInfoState.success))
            {
                if (!file)
                {
                    return true;
                }

                HostDatastoreBrowserSearchResults results = (HostDatastoreBrowserSearchResults)result[2];
                if (results.file != null)
                {
                    foreach (Vim25Api.FileInfo fi in results.file)
                    {
                        // A substring match, so "vm1.vmx" is also found inside a name such as
                        // "vm1.vmx.lck".
                        if (fi.path.Contains(file2find))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the sizes of every file in the VM's backup container directory on BackupDatastore,
        /// in kB. It returns 0 for a null VM, a missing vCenter connection or a datastore that is
        /// not found.
        /// </summary>
        protected double PrintTargetVMSize(VirtualMachine vm)
        {
            if (vm == null)
            {
                return 0;
            }
            if (GetVimVcenter(vm) == null)
            {
                return 0;
            }

            string dir = vm.BackupContainerPathVmfs;
            if (String.IsNullOrEmpty(dir))
            {
                // When the VM has no container path, the directory is rebuilt from BackupDir35 and
                // the VM timestamp.
                dir = BackupDir35(vm, vm.Timestamp);
            }
            this.WriteToLog(vm, "Checking used diskspace for target VM: " + dir, LOGLEVEL_THREE);


            double vmFileSize = 0;

            string datastore = BackupDatastore;
            Datastore snapDs = null;
            try
            {
                // Unlike FetchExportHosts, the datastore name is compared exactly here, case
                // included.
                snapDs = GetDatastores(GetVimVcenter(vm)).Find(ddd => ddd.Name == datastore);
                if (snapDs == null)
                {
                    this.WriteToLog(vm, "ERROR: Fetching datastore failed (PrintTargetVmSize). Aborting...", LOGLEVEL_THREE);

                    WriteToLog(vm, "Fetching datastore failed in PrintTargetVmSize", LOGLEVEL_THREE);
                    WriteToLog(vm, "Dir: " + dir, LOGLEVEL_THREE);
                    WriteToLog(vm, "SnapDs: " + datastore, LOGLEVEL_THREE);
                    return 0;
                }

                esxspec.matchPattern = new string[] { "*" };
                Object[] results = WaitForValuesVC(vm, GetVimVcenter(vm).SearchDatastore_Task(snapDs.HostDatastoreBrowser, dir, esxspec));
                if (results[0].Equals(TaskInfoState.success))
                {
                    HostDatastoreBrowserSearchResults searchResults = (HostDatastoreBrowserSearchResults)results[2];
                    if (searchResults != null && searchResults.file != null)
                    {
                        foreach (Vim25Api.FileInfo fi in searchResults.file)
                        {
                            if (fi != null && fi.path != null && fi.path.Length > 0)
                            {
                                WriteToLog(vm, fi.path + " (" + fi.fileSize / 1024 + " kB)", LOGLEVEL_THREE);
                                // Each file is rounded to one decimal before summing: 1536 bytes
                                // adds 1.5 and 1000 bytes adds 1.0. The log line above uses the
                                // undivided remainder-free quotient instead.
                                vmFileSize += Math.Round((float)fi.fileSize / 1024, 1);
                            }
                        }
                    }
                    else
                    {
                        this.WriteToLog(vm, "PrintTargetVmSize failed to browse for delta-file.", LOGLEVEL_TWO);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception after some files were added returns the partial sum.
                this.WriteToLog(vm, "WARNING: PrintTargetVmSize failed " + ex.ToString(), EventLogEntryType.Error, 17, false);
            }
            return vmFileSize;
        }

        // protect against manual deleting of snapshot via vSphere Client -> leads to leftovers in VM folder
        // protect against failed snapshot removal of the aborted previous backup
        protected bool PrintSnapshotSize(VirtualMachine vm, bool detectVmsnFile, bool forceVMcontainer)
        {
            if (vm == null)
            {
                return false;
            }

            // The VM folder is the vmx path up to its last "/". Config must be present here,
            // because this line runs outside the try block.
            string dir = vm.Config.files.vmPathName.Substring(0, (vm.Config.files.vmPathName.LastIndexOf("/")));
            string datastore = SourceDatastore(vm);

            if (!forceVMcontainer)
            {
                if (!string.IsNullOrEmpty(CustomSnapshotDir))
                {
                    try
                    {
                        dir = CustomSnapshotDir;
                        // dir is assigned before FindDatastoreName runs. If parsing throws, the
                        // search uses the custom directory with the VM's source datastore.
                        datastore = LVDR.LVDRComponent.FindDatastoreName(CustomSnapshotDir);
                    }
                    catch
                    {
                        this.WriteToLog(vm, "WARNING: Parsing the custom snapshot directory failed (" + datastore + ").", LOGLEVEL_TWO);
                    }
                }
            }

            this.WriteToLog(vm, "Checking size of current snapshot in " + dir + " -> " + datastore, LOGLEVEL_TWO);
            Datastore snapDs = null;

            bool ret = false;
            try
            {
                snapDs = GetDatastores(GetVimVcenter(vm)).Find(ddd => ddd.Name == datastore);
                if (snapDs == null)
                {
                    this.WriteToLog(vm, "ERROR: Fetching datastore failed (PrintSnapSize). Aborting...", LOGLEVEL_THREE);

                    WriteToLog(vm, "Fetching datastore failed in PrintSnapSize", LOGLEVEL_THREE);
                    WriteToLog(vm, "Dir: " + dir, LOGLEVEL_THREE);
                    WriteToLog(vm, "SnapDs: " + datastore, LOGLEVEL_THREE);
                    return false;
                }

                esxspec.matchPattern = new string[] { "*" };
                Object[] results = WaitForValuesVC(vm, GetVimVcenter(vm).SearchDatastore_Task(snapDs.HostDatastoreBrowser, dir, esxspec));
                if (results[0].Equals(TaskInfoState.success))
                {
                    HostDatastoreBrowserSearchResults searchResults = (HostDatastoreBrowserSearchResults)results[2];
                    if (searchResults != null && searchResults.file != null)
                    {
                        foreach (Vim25Api.FileInfo fi in searchResults.file)
                        {
                            if (fi != null && fi.path != null && fi.path.Length > 0)
                            {
                                // The delta pattern is tested on the lowercased path; the ".vmsn"
                                // test below is case-sensitive.
                                if (Regex.IsMatch(fi.path.ToLower(), "^.*\\-\\d\\d\\d\\d\\d\\d\\.vmdk$"))
                                {
                                    this.WriteToLog(vm, fi.path + " (" + fi.fileSize / 1024 + " kB)", LOGLEVEL_TWO);
                                    // verify that the delta-file is mapped to the VM config
                                    foreach (Disk disk in GetDiskNodes(vm))
                                    {
                                        // Only the first file of each disk is compared. The break
                                        // leaves just the disk loop, so later files are still
                                        // scanned and logged.
                                        if (fi.path.StartsWith(FindFileBaseName(disk.DiskFiles[0])))
                                        {
                                            ret = true;
                                            break;
                                        }
                                    }
                                }
                                else if (fi.path.EndsWith(".vmsn"))
                                {
                                    // this is just to warn the user, since memory dumb files can be configured within the VM config (not tested)
                                    if (detectVmsnFile && fi.path.StartsWith(FindFileBaseName(vm.Config.files.vmPathName)))
                                    {
                                        ret = true;
                                        this.WriteToLog(vm, fi.path + " (" + fi.fileSize / 1024 + " kB)", LOGLEVEL_TWO);
                                        // This break leaves the file loop itself, so scanning
                                        // stops at the matching vmsn file.
                                        break;
                                    }
                                }
                            }
                        }

                        // default debug mode, list all files in target dir if no snapshot was detected
                        if (!ret)
                        {
                            foreach (Vim25Api.FileInfo fi in searchResults.file)
                            {
                                if (fi != null && fi.path != null && fi.path.Length > 0)
                                {
                                    this.WriteToLog(vm, fi.path + " (" + fi.fileSize / 1024 + " kB)", LOGLEVEL_THREE);
                                }
                            }
                        }
                    }
                }
                else
                {
                    this.WriteToLog(vm, "PrintSnapSize failed to browse for delta-file.", LOGLEVEL_TWO);
                }
            }
            catch (Exception ex)
            {
                this.WriteToLog(vm, "WARNING: PrintSnapSize failed " + ex.ToString(), EventLogEntryType.Error, 17, false);
            }
            return ret;
        }

        /// <summary>
        /// Logs for each datacenter its hosts, any clusters containing each host, and each
        /// datastore mounted on that host with its size figures. Datastores without a Summary are
        /// logged by name only.
        /// </summary>
        protected void PrintDatastoreHostAccess()
        {
            WriteToLog(null, "\r\n############## HOSTS / DATASTORES ###############", LOGLEVEL_THREE);

            foreach (Datacenter d in datacenterList)
            {
                WriteToLog(null, d.Name, LOGLEVEL_THREE);
                foreach (HostSystem s in HostList)
                {
                    if (IsInDatacenter(s, d))
                    {
                        foreach (ComputeResource cc in ComputeResourceList)
                        {
                            // IsInCluster also checks that the compute resource is a cluster;
                            // cc.IsCluster here skips standalone resources first.
                            if (cc.IsCluster && IsInCluster(cc.Id, s))
                            {
                                WriteToLog(null, "CLUSTER: " + cc.Name + " DRS: " + cc.DRSenabled.ToString(), LOGLEVEL_THREE);
                            }
                        }

                        this.WriteToLog(null, "\t" + s.Name + " (" + LVDR.LVDRComponent.GetIp(s) + ", " + s.Runtime.connectionState + ")", LOGLEVEL_THREE);
                        foreach (Datastore dsds in DatastoreList)
                        {
                            foreach (DatastoreHostMount dsdsds in dsds.Hosts)
                            {
                                // The datastore's mount list is searched for this host; the break
                                // stops after the first mount so a datastore is listed once per
                                // host.
                                if (dsdsds.key.Value == s.Id)
                                {
                                    if (dsds.Summary != null)
                                    {
                                        this.WriteToLog(null, "\t\t" + dsds.Name + " (" + dsds.Summary.url + "), maxFileGB: " + dsds.Info.maxFileSize / 1024 / 1024 + ", freeGB: " + dsds.Info.freeSpace / 1024 / 1024, LOGLEVEL_THREE);
                                    }
                                    else
                                    {
                                        this.WriteToLog(null, "\t\t" + dsds.Name, LOGLEVEL_THREE);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            WriteToLog(null, "\r\n#################################################\r\n", LOGLEVEL_THREE);
        }

        /// <summary>
        /// Sums CapacityInKB of the disks to export for the group's VMs. If the group has no VMs,
        /// it sums the DiskSpaceInKB of physical machines that have backup items in this group
        /// instead. It returns 0 at once when VMsToRunTotal is below 1.
        /// </summary>
        protected long TotalDataAmountInKB()
        {
            long totalData = 0;

            if (VMsToRunTotal < 1)
            {
                return totalData;
            }

            // File logging is off during the VM scan and is restored in finally, even when an
            // exception ends the loop early.
            loggingToFileEnabled = false;
            try
            {
                // attention, this not for parallel use, since changes vmsingroup
                FetchVMsToBackup(_backupGroup, false);
                foreach (VirtualMachine v in VMsInBackupGroup)
                {
                    // When _VMvalueBackup is set, only the VM with that Value contributes.
                    if (!string.IsNullOrEmpty(_VMvalueBackup))
                    {
                        if (v.Value != _VMvalueBackup)
                        {
                            continue;
                        }
                    }

                    foreach (Disk d in GetDisksToExport(v))
                    {
                        if (!string.IsNullOrEmpty(_backupDiskScsiBusUnit))
                        {
                            // When _backupDiskScsiBusUnit is set, only the disk whose
                            // BuildDiskIdent equals it is counted.
                            if (LVDRVcCom.BuildDiskIdent(d) != _backupDiskScsiBusUnit)
                            {
                                continue;
                            }
                        }

                        totalData += d.CapacityInKB;

                        // The break comes after the addition, so such a VM adds exactly its first
                        // counted disk.
                        if (_virtualMachinesInBackupGroupBySmartElement.Contains(v.Value) && bFirstDiskOnly)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                loggingToFileEnabled = true;
            }

            if (dp != null && VMsInBackupGroup != null)
            {
                // count VMs for NAS
                if (VMsInBackupGroup.Count < 1)
                {
                    // Any VM total is discarded in favour of the physical machine sum.
                    totalData = 0;
                    foreach (LVDR_DataSet.PhysicalMachineRow pmr in dp.DataSet.PhysicalMachine.Rows)
                    {
                        try
                        {
                            if (pmr.RowState == DataRowState.Deleted)
                            {
                                continue;
                            }

                            // Single quotes in the group name are doubled, as DataTable filter
                            // syntax requires: group A'B becomes 'A''B'.
                            if (dp.DataSet.BackupItems.Select("backupGroup='" + (this._backupGroup ?? string.Empty).Replace("'", "''") + "' AND sourceHost=" + pmr.id).Length < 1)
                            {
                                continue;
                            }
                            try
                            {
                                // A value that long.Parse cannot read adds nothing; the loop goes
                                // on to the next machine.
                                totalData += long.Parse(pmr.DiskSpaceInKB);
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception ex)
                        {
                            this.WriteToLog(null, "ERROR: Failed to read disk usage details of physical machine", EventLogEntryType.Error, 17, false);
                            this.WriteToLog(null, ex.ToString(), LOGLEVEL_TWO);
                        }
                    }
                }
            }
            return totalData;
        }
        #endregion

        #region special features

        /// <summary>
        /// Always false.
        /// </summary>
        public bool NONSUCCESS_ONLY_REPORT
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the "helpersnapshotthreshold" setting for this group and export method. It returns
        /// -1 when the setting is missing or not an integer.
        /// </summary>
        public int HelperSnapshotThreshold
        {
            get
            {
                try
                {
                    return int.Parse(dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "helpersnapshotthreshold").Value.Trim());
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Reads the "quiescingenabled" setting. Only a value that parses as false disables
        /// quiescing; a missing or unreadable value gives true.
        /// </summary>
        public bool QuiescingEnabled
        {
            get
            {
                try
                {
                    if (!bool.Parse(dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "quiescingenabled").Value.Trim()))
                    {
                        return false;
                    }
                }
                catch
                {
                }
                return true;
            }
        }

        public int BackupVMsCount
        {
            get
            {
                return latestBackupVMsCount;
            }
        }

        #endregion

        public List<HostSystem> HostList
        {
            get
            {
                return hostList;
            }
            set
            {
                hostList = value;
            }
        }

        public List<ComputeResource> ComputeResourceList
        {
            get
            {
                return computeResourceList;
            }
            set
            {
                computeResourceList = value;
            }
        }

        public List<Datacenter> DatacenterList
        {
            get
            {
                return datacenterList;
            }
            set
            {
                datacenterList = value;
            }
        }

        public List<VmFolder> FolderList
        {
            get
            {
                return folderList;
            }
            set
            {
                folderList = value;
            }
        }

        public List<VmFolder> FolderListFull
        {
            get
            {
                return folderListFull;
            }
        }

        public List<VirtualApp> Vapps
        {
            get
            {
                return vAppList;
            }
        }

        public List<HostFolder> HostFolderListFull
        {
            get
            {
                return hostFolderList;
            }
            set
            {
                hostFolderList = value;
            }
        }

        public List<ResourcePool> ResourcePoolList
        {
            get
            {
                return resourcePoolList;
            }
            set
            {
                resourcePoolList = value;
            }
        }

        /// <summary>
        /// Loaded lazily from vCenter when unset or empty. An empty result is therefore refetched
        /// on every access.
        /// </summary>
        public List<Datastore> DatastoreList
        {
            get
            {
                if (datastores == null || datastores.Count == 0) // getter is called from managed user interface
                {
                    datastores = GetDatastores(GetVimVcenter(null));
                }
                return datastores;
            }
            set
            {
                datastores = value;
            }
        }

        /// <summary>
        /// Trims the input, then tries host name, IP and Id in that order; each stage returns the
        /// first match in hostList order. An empty or whitespace-only input returns null.
        /// </summary>
        public HostSystem FindByNameOrIpOrId(string nameOrIpOrId)
        {
            if (string.IsNullOrEmpty(nameOrIpOrId))
            {
                return null;
            }

            nameOrIpOrId = nameOrIpOrId.Trim();
            if (string.IsNullOrEmpty(nameOrIpOrId))
            {
                return null;
            }

            HostSystem ret = hostList.Find(s => s.Name == nameOrIpOrId);
            if (ret != null)
            {
                return ret;
            }

            ret = hostList.Find(s => LVDR.LVDRComponent.GetIp(s) == nameOrIpOrId);
            if (ret != null)
            {
                return ret;
            }

            ret = hostList.Find(s => s.Id == nameOrIpOrId);
            return ret;
        }

        public DataProvider DbData
        {
            get
            {
                return dp;
            }
        }

        /// <summary>
        /// Returns the first datastore in DatastoreList with exactly this name that IsInDatacenter
        /// places in the datacenter. Reading DatastoreList may query vCenter.
        /// </summary>
        public Datastore FindDatastore(string datastoreName, Datacenter d)
        {
            foreach (Datastore dsds in DatastoreList)
            {
                if (dsds.Name == datastoreName)
                {
                    if (IsInDatacenter(dsds, d))
                    {
                        return dsds;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks host, then its compute resource, then that resource's parent host folder, then
        /// FindDatacenter(HostFolder). It returns null as soon as any link is missing from the
        /// cached lists.
        /// </summary>
        public Datacenter FindDatacenter(HostSystem hs)
        {
            if (hs != null)
            {
                if (hs.Parent != null)
                {
                    ComputeResource c = computeResourceList.Find(cr => cr.Id == hs.Parent.Value);
                    if (c != null)
                    {
                        if (c.ParentHostFolder != null)
                        {
                            foreach (HostFolder dd in hostFolderList)
                            {
                                if (dd.Id == c.ParentHostFolder.Value)
                                {
                                    return FindDatacenter(dd);
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs resource pool parents until the parent is not a pool, then returns the first host
        /// in hostList whose parent is that compute resource. For a cluster with several hosts,
        /// that is whichever comes first in list order.
        /// </summary>
        public HostSystem FindHostSystem(ResourcePool p)
        {
            if (p != null)
            {
                if (p.Parent != null)
                {
                    ResourcePool pNext = resourcePoolList.Find(rp => rp.Id == p.Parent.Value);
                    if (pNext != null)
                    {
                        return FindHostSystem(pNext);
                    }

                    ComputeResource c = computeResourceList.Find(c2 => c2.Id == p.Parent.Value);
                    if (c != null)
                    {
                        foreach (HostSystem h3 in hostList)
                        {
                            if (h3.Parent.Value == c.Id)
                            {
                                return h3;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs resource pool parents the same way and returns the compute resource at the top,
        /// or null when the top parent is not in computeResourceList.
        /// </summary>
        public ComputeResource FindComputeResource(ResourcePool p)
        {
            if (p != null)
            {
                if (p.Parent != null)
                {
                    ResourcePool pNext = resourcePoolList.Find(rp => rp.Id == p.Parent.Value);
                    if (pNext != null)
                    {
                        return FindComputeResource(pNext);
                    }

                    return computeResourceList.Find(c => c.Id == p.Parent.Value);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the datacenter whose HostFolder is this folder, otherwise recurses into the
        /// parent folder. A folder whose Parent is null returns null without checking the
        /// datacenters.
        /// </summary>
        public Datacenter FindDatacenter(HostFolder f)
        {
            if (f != null && f.Parent != null)
            {
                foreach (Datacenter c in datacenterList)
                {
                    if (c.HostFolder.Value == f.Id)
                    {
                        return c;
                    }
                }

                foreach (HostFolder h in hostFolderList)
                {
                    if (h.Id == f.Parent.Value)
                    {
                        return FindDatacenter(h);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True only when computeResourceList holds a resource with this id, that resource is a
        /// cluster, and the host's parent is it. Null or empty input gives false.
        /// </summary>
        public bool IsInCluster(string moRefValCluster, HostSystem s)
        {
            if (string.IsNullOrEmpty(moRefValCluster))
            {
                return false;
            }
            if (s == null)
            {
                return false;
            }
            if (s.Parent == null)
            {
                return false;
            }
            ComputeResource p = computeResourceList.Find(pp => pp.Id == moRefValCluster);
            if (p == null)
            {
                return false;
            }
            if (p.IsCluster && p.Id == moRefValCluster && s.Parent.Value == p.Id)
            {
                return true;
            }

            return false;
        }
    }
}
