/*
 * Collects the physical machines of one backup group, probes their disks over WMI and runs one
 * import worker thread per machine on the least loaded export host, then waits for the workers to
 * finish. RunP2VImport first fills VMsInBackupGroup and dp.physicalDisks from the BackupItems rows
 * of _backupGroup and creates or updates a PhysicalMachine row for each. It then drains
 * VMsInBackupGroup as a queue, gated by exportThreads against exportHosts × JobsPerExportHost, and
 * registers each started machine in VMsRunningBackup under a lock. DeployProxyIso makes sure each
 * proxy group datastore holds the proxy ISO. It returns the export hosts that can reach such a
 * datastore and whose IP is listed in ProxyGroupEsx.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data;

using System.Diagnostics;

using System.IO;
using System.Management;

using System.Threading;

using Seldara.LVDR.DB;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Blocks the caller until the queue is empty and WaitForPendingBackupThreads returns.
        /// exportHosts, JobsPerExportHost and _backupGroup must already be set, because slot
        /// counting and host choice read them.
        /// </summary>
        public void RunP2VImport()
        {
            VirtualMachine vm = null;

            // Both lists are replaced on every call, so disks and machines from an earlier run are
            // dropped.
            VMsInBackupGroup = new List<VirtualMachine>();
            dp.physicalDisks = new List<PhysicalMachineDisk>();

            PhysicalMachineDisk disk;
            #region get pm info
            foreach (LVDR_DataSet.BackupItemsRow vmsitem in dp.DataSet.BackupItems.Rows)
            {
                // Only items of the current group are used. Two items with the same sourceHost
                // both reach the same PhysicalMachine row and each adds its own queue entry.
                if (vmsitem.backupGroup != _backupGroup)
                    continue;


                LVDR_DataSet.PhysicalMachineRow pmrow = null;
                try
                {
                    // The chain goes from the credentials row to Address and then to the
                    // PhysicalMachine row keyed by host. A missing credentials row makes the
                    // Address access throw, so that item is logged and skipped.
                    pmrow = dp.DataSet.PhysicalMachine.FindByhost(dp.DataSet.Hosts.FindByCredentialsID(vmsitem.sourceHost).Address);
                }
                catch (Exception ex)
                {
                    WriteToLog(null, "ERROR: Failed to fetch a physical machine for source host=" + vmsitem.sourceHost, EventLogEntryType.Error);
                    WriteToLog(null, ex.ToString(), LOGLEVEL_TWO);
                    continue;
                }

                // A row that is missing is built, filled and only then added. An existing row is
                // updated in place, so its stored credentials always follow the Hosts table.
                bool isNewPm = pmrow == null;
                if (isNewPm)
                    pmrow = dp.DataSet.PhysicalMachine.NewPhysicalMachineRow();
                pmrow.host = dp.DataSet.Hosts.FindByCredentialsID(vmsitem.sourceHost).Address;
                pmrow.username = dp.DataSet.Hosts.FindByCredentialsID(vmsitem.sourceHost).UserName;
                pmrow.passphrase = dp.DataSet.Hosts.FindByCredentialsID(vmsitem.sourceHost).Password;
                if (isNewPm)
                    dp.DataSet.PhysicalMachine.AddPhysicalMachineRow(pmrow);

                // The scheduling loop later removes a "phyMa" prefix from vm.Value and selects the
                // row by the remaining id, so this generated value has to match that form.
                vm = new VirtualMachine(VirtualMachine.GeneratePhysicalId(pmrow));
                // Name holds the host address, and the later FindByhost(vm.Name) lookups depend on
                // it.
                vm.Name = pmrow.host;
                VMsInBackupGroup.Add(vm);

                #region fetch pmsizes
                // Makes at most three attempts, waiting 30 seconds before the second and third. A
                // success breaks out of the loop, and a null disk collection uses up an attempt
                // without touching the row.
                for (int run = 0; run < 3; run++)
                {
                    try
                    {
                        if (run > 0)
                            Thread.Sleep(30000);

                        int numberOfDisks = 0;
                        long freespaceOnDisks = 0;
                        long diskSizeOnDisks = 0;

                        WMI.WMIinfo wmi = new WMI.WMIinfo(pmrow.username, pmrow.passphrase);
                        ManagementObjectCollection diskc = wmi.GetDiskInfo(pmrow.host);
                        if (diskc == null)
                            continue;

                        foreach (ManagementObject diskobj in diskc)
                        {
                            try
                            {
                                // The counter is raised before parsing, so a disk whose values
                                // fail to parse still counts toward "Disks:".
                                numberOfDisks++;
                                freespaceOnDisks += Int64.Parse(diskobj["FreeSpace"].ToString());
                                diskSizeOnDisks += Int64.Parse(diskobj["Size"].ToString());
                                disk = new PhysicalMachineDisk(new VirtualMachine(VirtualMachine.GeneratePhysicalId(pmrow)), diskobj["Name"].ToString(), Int64.Parse(diskobj["Size"].ToString()), Int64.Parse(diskobj["FreeSpace"].ToString()));
                                dp.physicalDisks.Add(disk);
                            }
                            catch (Exception ex)
                            {
                                WriteToLog(vm, "WARNING: Failed to read disk info for PM " + pmrow.host + " : " + ex.ToString(), LOGLEVEL_TWO);
                                // A disk that cannot be read is still listed, with the name
                                // "<<failed to retrieve>>" and -17 as its size and free space.
                                disk = new PhysicalMachineDisk(new VirtualMachine(VirtualMachine.GeneratePhysicalId(pmrow)), "<<failed to retrieve>>", -17, -17);
                                dp.physicalDisks.Add(disk);
                            }
                        }

                        // Sizes are divided by 2^30 with integer division, so values are
                        // truncated. For Size 500107862016 and FreeSpace 200000000000 this gives
                        // 465 GB total and 279 GB used.
                        pmrow.DiskInfo = "Disks: " + numberOfDisks + ", Total Capacity: " + diskSizeOnDisks / 1073741824 + " GB, Used Capacity: " + (diskSizeOnDisks - freespaceOnDisks) / 1073741824 + " GB";
                        // Stored as a kilobyte count in text form. The disabled branch parses it
                        // back with Int64.Parse.
                        pmrow.DiskSpaceInKB = "" + diskSizeOnDisks / 1024;
                        dp.DataSet.PhysicalMachine.FindByhost(pmrow.host).DiskSpaceInKB = "" + diskSizeOnDisks / 1024;
                        break; //good exit
                    }
                    catch (Exception ex)
                    {
                        // If every attempt throws, the row keeps the message of the last failure.
                        // Parsing that text later fails, and the disabled branch only logs a
                        // warning.
                        pmrow.DiskInfo = "Unavailable (" + ex.Message + ")";
                        pmrow.DiskSpaceInKB = "Unavailable (" + ex.Message + ")";
                    }
                }
                #endregion
            }
            #endregion


            #region Backup with multiple exports

            // When _VMvalueBackup names one machine only that one is counted; otherwise every
            // queued machine is counted.
            VMsToRunTotal = 1;
            if (string.IsNullOrEmpty(_VMvalueBackup))
                VMsToRunTotal = VMsInBackupGroup.Count;

            int currentVm = 0;
            #region log init and status
            foreach (VirtualMachine v in VMsInBackupGroup)
            {
                // Every machine gets an init entry, but the start display is shown only for the
                // selected machine, or for all when none is selected.
                eLog.AddInit(v);
                if (string.IsNullOrEmpty(_VMvalueBackup) || _VMvalueBackup == v.Value)
                    eLog.AddDisplayStartForPhysicalMachine(v);
            }
            #endregion


            // Works as a round-robin queue. currentVm walks the list and each removal is followed
            // by a decrement so the element that slides into the freed slot is not skipped.
            // Running past the end waits one minute and restarts at index 0.
            while (VMsInBackupGroup.Count > 0)
            {
                /*init loop params*/
                if (currentVm < 0)
                    currentVm = 0;
                if ((currentVm) > VMsInBackupGroup.Count - 1)
                {
                    Thread.Sleep(60 * 1000);
                    currentVm = 0;
                }

                vm = VMsInBackupGroup[currentVm];
                // The prefix is stripped to form the filter; for example a Value of "phyMa12"
                // becomes the filter "id=12".
                LVDR_DataSet.PhysicalMachineRow pm = (LVDR_DataSet.PhysicalMachineRow)dp.DataSet.PhysicalMachine.Select("id=" + vm.Value.Substring("phyMa".Length))[0]; 
                if (pm == null)
                {
                    WriteToLog(null, "ERROR: Failed to fetch a physical machine by PMvalue = " + vm.Value, EventLogEntryType.Error);
                    continue;
                }
                


                // if specific backup item selected, pass-by other ones
                if (!string.IsNullOrEmpty(_VMvalueBackup) && _VMvalueBackup != vm.Value)
                {
                    // When a single machine is selected, every other entry is dropped from the
                    // queue without being logged as disabled.
                    VMsInBackupGroup.Remove(vm);
                    currentVm--;
                    continue;
                }


                
                
                

                LVDR_DataSet.PhysicalMachineRow pme = dp.DataSet.PhysicalMachine.FindByhost(vm.Name);

                #region Check if PM is disabled
                // A disabled machine that was not explicitly selected is removed from the queue
                // and recorded in VMsRun. Its size in KB is added to disabledBytesByDiskInKb, and
                // it is entered in MsDisabled once.
                if (dp.FindDisabledElements(_backupGroup, null, (pme.id).ToString()).Length > 0 && _VMvalueBackup != vm.Value)
                {
                    VMsInBackupGroup.Remove(vm);
                    eLog.Add(vm, 6, "\r\n\r\n\tStatus: DISABLED");

                    if (!VMsRun.Contains(vm.Value))
                        VMsRun.Add(vm.Value, "");                    

                    //calc summ of disabled bytes
                    try
                    {
                        disabledBytesByDiskInKb += Int64.Parse(dp.DataSet.PhysicalMachine.FindByhost(vm.Name).DiskSpaceInKB);
                    }
                    catch { WriteToLog(vm, "WARNING: Failed to fetch diskspace for disk", LOGLEVEL_TWO); }

                    currentVm--;
                    if (MsDisabled.Contains(vm.Value))
                        continue;

                    MsDisabled.Add(vm.Value, vm.Name);
                    continue;
                }
                #endregion


                #region Check if available export thread
                // No machine is dispatched until fewer than exportHosts.Count × JobsPerExportHost
                // entries are in exportThreads. Whenever DetectFinishedExportThread returns false,
                // the check is repeated after a one minute sleep.
                while (exportThreads.Count >= exportHosts.Count * JobsPerExportHost) //wait for worker slot to be free before assignment
                {
                    if (!DetectFinishedExportThread())
                        System.Threading.Thread.Sleep(60 * 1000);
                }                
                #endregion


                // Counts the running entries per export host name. Each exportThreads entry is
                // [threadParams, Thread], and threadParams[1] is the HostSystem the entry was
                // given.
                Hashtable prhash = new Hashtable();
                foreach (HostSystem upex in exportHosts)
                {
                    if (!prhash.Contains(upex.Name))
                    {
                        prhash.Add(upex.Name, 0);
                    }

                    foreach (Object ethread in exportThreads)
                    {

                        List<object> threadParams = (((List<object>)ethread)[0]) as List<object>
                        ;
                        if (upex.Name == ((HostSystem)threadParams[1]).Name)
                        {
                            prhash[upex.Name] = int.Parse(prhash[upex.Name].ToString()) + 1;
                        }
                    }
                }


                // Finds the lowest per-host count and stops early on 0. For counts {A:2, B:1, C:3}
                // this gives 1. With no export hosts it stays -1, so no host qualifies.
                int smallest = -1;
                IDictionaryEnumerator prenum = prhash.GetEnumerator();
                while (prenum.MoveNext())
                {
                    if (int.Parse(((DictionaryEntry)prenum.Current).Value.ToString()) == 0)
                    { smallest = 0; break; }
                    else if (int.Parse(((DictionaryEntry)prenum.Current).Value.ToString()) < smallest || smallest == -1)
                        smallest = int.Parse(((DictionaryEntry)prenum.Current).Value.ToString());
                }



                // Worker arguments are laid out as [vm, host, PhysicalMachine row], and the
                // counting loop above reads index 1 of this list.
                List<object> threadParams2 = new List<object>();
                threadParams2.Add(vm);



                bool started = false;
                // The first host in exportHosts order whose count is not above the minimum gets
                // the job, so ties go to earlier hosts.
                foreach (HostSystem host_v in exportHosts)
                {

                    if (int.Parse(prhash[host_v.Name].ToString()) <= smallest)
                    {
                        // Checking and adding inside one lock stops two pieces of code that lock
                        // this same table from registering the same machine at once.
                        lock (VMsRunningBackup)
                        {
                            if (VMsRunningBackup.Contains(vm.Value))
                            {
                                // A busy machine at the end of the queue is skipped for good. One
                                // found earlier in the queue is only delayed by moving the index
                                // forward.
                                if (currentVm == VMsInBackupGroup.Count - 1)
                                {
                                    eLog.Add(vm, 2, string.Format("Is in another backup process. Backup is skipped.", vm.Name));
                                    WriteToLog(vm, string.Format("ERROR: The virtual machine {0} is in another backup process ('" + VMsRunningBackup[vm.Value] + "'). Backup is skipped.", vm.Name), EventLogEntryType.Warning, 50);
                                    if (!VMsRun.Contains(vm.Value))
                                        VMsRun.Add(vm.Value, "");
                                    VMsInBackupGroup.Remove(vm);
                                    continue;
                                }
                                else
                                {
                                    WriteToLog(vm, "Is in another backup process ('" + VMsRunningBackup[vm.Value] + "'). Backup delayed.", EventLogEntryType.Error, 50, false);
                                    currentVm++;
                                    continue;
                                }
                            }

                            // The entry is removed from the queue and marked as running before its
                            // thread starts.
                            VMsInBackupGroup.Remove(vm);
                            VMsRunningBackup.Add(vm.Value, _backupGroup);

                            threadParams2.Add(host_v);
                            threadParams2.Add(pm);

                            // ImportAndDisconnect receives threadParams2 as its single object
                            // argument.
                            Thread workerThread = new Thread(new ParameterizedThreadStart(ImportAndDisconnect));
                            
                            workerThread.Start(threadParams2);                            
                                                        
                            System.Threading.Thread.Sleep(1000 * 1);

                            List<Object> exportThreadParams = new List<Object>();
                            exportThreadParams.Add(threadParams2);
                            exportThreadParams.Add(workerThread);

                            // From here on the entry takes up a worker slot and counts against
                            // host_v in the per-host tally.
                            exportThreads.Add(exportThreadParams);

                            started = true;
                            break;
                        }
                    }

                }

                // When no host took the machine, the loop runs again with the same currentVm.
                if (!started)
                    WriteToLog(null, "Waiting for empty worker slots...", LOGLEVEL_THREE);
            }
             
            #endregion



            WriteToLog(null, "RunBackup waiting for pending threads to cover possible retries (" + exportThreads.Count + ")...", LOGLEVEL_THREE);
            // The queue is empty at this point, but workers may still be running, so this waits
            // for them.
            WaitForPendingBackupThreads(false);
        }

        /// <summary>
        /// It can fail, be unhandled. Throws exception on it.
        /// </summary>

        protected List<HostSystem> DeployProxyIso(VirtualMachine vm)
        {
            // For each proxy group datastore, makes sure a "lvdrepx" directory holds a proxy ISO,
            // uploading LatestProxyIsoFileName when it is absent. A host is added at most once,
            // and the first datastore that gives it an ISO decides its CurrentProxyIsoFileName.
            List<HostSystem> exportHostsRet = new List<HostSystem>();
            
            bool latestFileFound = false;
            string currentLatestFileName = null;
            WriteToLog(null, "Verifying proxy iso version: " + LatestProxyIsoFileName, LOGLEVEL_THREE);

            
            // The search is case sensitive, lists folders first, returns the fileQflags details
            // and matches only "*.iso" names.
            Vim25Api.HostDatastoreBrowserSearchSpec hdbss = new Vim25Api.HostDatastoreBrowserSearchSpec();

            hdbss.searchCaseInsensitive = false;
            hdbss.searchCaseInsensitiveSpecified = true;
            hdbss.sortFoldersFirst = true;
            hdbss.sortFoldersFirstSpecified = true;


            hdbss.details = fileQflags;

            hdbss.matchPattern = new string[] { "*.iso" };

            // Holds the distinct, non-empty ESX IPs of proxy groups. A host whose IP is not in
            // this list is never returned.
            List<string> esxIpsWithProxiesAvailable = new List<string>();
            foreach (LVDR_DataSet.ProxyGroupEsxRow r in dp.DataSet.ProxyGroupEsx.Rows)
            {
                if(!string.IsNullOrEmpty(r.esxIp) && !esxIpsWithProxiesAvailable.Contains(r.esxIp))
                esxIpsWithProxiesAvailable.Add(r.esxIp);
            }

            foreach(LVDR_DataSet.ProxyGroupRow pgrow in dp.DataSet.ProxyGroup.Rows)
            {                               
                    // Datastore names are compared after ToLower, and an unknown name only skips
                    // that proxy group.
                    Datastore ds = DatastoreList.Find(das => { return das.Name.ToLower() == pgrow.datastore.ToLower(); });
                    if(ds == null)
                    { WriteToLog(null, "WARNING: Invalid specified datastore found (not found): " + pgrow.datastore, LOGLEVEL_TWO); continue; }

                    // Reset for each datastore, so one datastore's findings never carry over to
                    // the next.
                    latestFileFound = false;
                    currentLatestFileName = null;



                    #region nfs or local ds upload
                    WriteToLog(null, "Verifying proxy iso version: " + ds.Name, LOGLEVEL_THREE);
                    try
                    {
                        // A failure while checking for or creating the directory is only logged,
                        // and the search still runs.
                        if (!FindFileOrDirectory(null, "[" + ds.Name + "] lvdrepx", false))
                        {
                            WriteToLog(null, "Create proxy directory...", LOGLEVEL_THREE);
                            GetVimVcenter(null).MakeDirectory(GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, "[" + ds.Name + "] lvdrepx", Datacenter.GetMOref(this.currentDatacenterMap[vm].Id), false, true);
                        }
                    }
                    catch (Exception ex) 
                    { 
                        WriteToLog(null, "WARNING: Failed to create proxy directory on ESX: " + ex.ToString(), LOGLEVEL_THREE); 
                    }
                    Object[] datastoreTaskObj = WaitForValuesVC(null, GetVimVcenter(null).SearchDatastore_Task(ds.HostDatastoreBrowser, "[" + ds.Name + "] lvdrepx", hdbss));

                    // The code takes index 0 of the wait result as the task state and index 2 as
                    // the search results.
                    if (datastoreTaskObj[0].Equals(Vim25Api.TaskInfoState.success))
                    {
                        try
                        {
                            Vim25Api.HostDatastoreBrowserSearchResults hdbsr = (Vim25Api.HostDatastoreBrowserSearchResults)datastoreTaskObj[2];

                            if (hdbsr.file != null)
                                foreach (Vim25Api.FileInfo fi in hdbsr.file)
                                {

                                    // With no configured latest name, it keeps the greatest name
                                    // by CompareTo, which compares culture-aware and not
                                    // numerically. For example "lvdrepx_2.iso" beats
                                    // "lvdrepx_10.iso". The name is the text after "]", trimmed,
                                    // or the whole path when there is no "]".
                                    if (fi.path.Contains("lvdrepx"))
                                    {
                                        if (string.IsNullOrEmpty(LatestProxyIsoFileName))
                                        {
                                            if (string.IsNullOrEmpty(currentLatestFileName))
                                                currentLatestFileName = fi.path.Substring(fi.path.IndexOf("]") + 1).Trim();
                                            else if (fi.path.Substring(fi.path.IndexOf("]") + 1).Trim().CompareTo(currentLatestFileName) > 0)
                                                currentLatestFileName = fi.path.Substring(fi.path.IndexOf("]") + 1).Trim();

                                        }
                                        else
                                        {
                                            // FileInfo.Length throws when the local copy under
                                            // InstallDir is missing. That exception is caught
                                            // below as a failed check.
                                            WriteToLog(null, "Checking iso file: " + fi.path + " " + LatestProxyIsoFileName + " " + fi.fileSize + " " + new FileInfo(Props.GetAppSettings("InstallDir") + LatestProxyIsoFileName).Length, LOGLEVEL_THREE);
                                            if (fi.path.Substring(fi.path.IndexOf("]") + 1).Trim() == LatestProxyIsoFileName)
                                            {
                                                // A file counts as the latest only when both its
                                                // name and its byte size match the local copy. A
                                                // size mismatch leads to a new upload.
                                                if (fi.fileSize == new FileInfo(Props.GetAppSettings("InstallDir") + LatestProxyIsoFileName).Length)
                                                {
                                                    latestFileFound = true;

                                                    currentLatestFileName = fi.path.Substring(fi.path.IndexOf("]") + 1).Trim();
                                                }
                                            }
                                            else
                                            {
                                                if (fi.path.Contains("lvdrepx"))
                                                {
                                                    if (string.IsNullOrEmpty(currentLatestFileName))
                                                        currentLatestFileName = fi.path.Substring(fi.path.IndexOf("]") + 1).Trim();
                                                    else if (fi.path.Substring(fi.path.IndexOf("]") + 1).Trim().CompareTo(currentLatestFileName) > 0)
                                                        currentLatestFileName = fi.path.Substring(fi.path.IndexOf("]") + 1).Trim();
                                                }
                                            }
                                            // Scanning stops at the first exact match, and any
                                            // other ISO names it has seen are kept as fallback.
                                            if (latestFileFound)
                                                break;
                                        }
                                    }
                                }
                        }
                        catch (Exception ex)
                        {
                            WriteToLog(null, "WARNING: Failed to check existing iso image (single).", LOGLEVEL_TWO);
                            WriteToLog(null, ex.ToString(), LOGLEVEL_THREE);
                        }
                    }

                    WriteToLog(null, "Detected latest iso file (file found on Local DS-VDR server): " + latestFileFound, LOGLEVEL_THREE);
                    // The upload result takes the place of the search result for this datastore.
                    if (!latestFileFound)
                    {
                        //upload file...
                        latestFileFound = UploadLatestProxyIso(this.currentDatacenterMap[vm], ds.Name);
                    }


                    // There are three outcomes: the latest ISO is present, there is no ISO at all,
                    // which gives a warning, or an older ISO is present, whose greatest name is
                    // then given to the hosts.
                    if (latestFileFound)
                    {
                        foreach (HostSystem ss in exportHosts)
                        {
                            // A host qualifies only if it can reach this datastore, is not already
                            // returned and has its IP listed for a proxy group.
                            if (HasAccess(ss, ds) && exportHostsRet.Find(sss => { return sss.Id == ss.Id; }) == null)
                            {
                                if (esxIpsWithProxiesAvailable.Contains(LVDRComponent.GetIp(ss)))
                                {
                                    WriteToLog(null, "ESX " + LVDRComponent.GetIp(ss) + " -> " + LatestProxyIsoFileName, LOGLEVEL_THREE);
                                    ss.CurrentProxyIsoFileName = LatestProxyIsoFileName;
                                    exportHostsRet.Add(ss);
                                }
                            }
                        }
                    }
                    else if(string.IsNullOrEmpty(currentLatestFileName))
                    {
                        WriteToLog(null, "WARNING: Could not detect/upload iso file " + LatestProxyIsoFileName + " to " + ds.Name, LOGLEVEL_TWO);
                    }
                    else
                    {
                        foreach (HostSystem ss in exportHosts)
                        {
                            if (HasAccess(ss, ds) && exportHostsRet.Find(sss => { return sss.Id == ss.Id; }) == null)
                            {
                                if (esxIpsWithProxiesAvailable.Contains(LVDRComponent.GetIp(ss)))
                                {
                                    WriteToLog(null, "ESX " + LVDRComponent.GetIp(ss) + " -> " + currentLatestFileName, LOGLEVEL_THREE);
                                    ss.CurrentProxyIsoFileName = currentLatestFileName;
                                    exportHostsRet.Add(ss);
                                }
                            }
                        }
                    }        
                    #endregion           
            }

            // Returns only hosts that qualified; exportHosts itself is left unchanged apart from
            // CurrentProxyIsoFileName.
            WriteToLog(null, "Detected " + exportHostsRet.Count + " export hosts (total: " + exportHosts.Count + ") (ESX) having access to a proxy iso.", LOGLEVEL_THREE);
            return exportHostsRet;
            }                              
    }
}
