/*
 * Chooses an earlier backup copy of a VM to serve as the base for an incremental backup, and
 * rewrites the .vmx and .vmsd files of a backup copy on the datastore. FindIncrementalBaseVM takes
 * a path from the local database or the newest generation found, and finds or registers a VM there
 * in vCenter. FindRegistrationHost supplies the host for that registration. FixVmxFile and
 * FixVmsdFile download a file over the host's or vCenter's HTTP "/folder/" interface and rewrite
 * it line by line. They write a local file, upload it with PUT and delete the local copy.
 * FixVmsdFile shares m_mapSnapshotMemoryFilename between its two modes, so the mode with
 * bFixVSMFile false must run first.
 */
using System;
using System.IO;
using System.Net;
using System.Data;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;

using Vim25Api;

namespace Seldara.LVDR
{
	public partial class LVDRBackup : LVDRVcCom
	{
		/// <summary>
		/// Finds the incremental target VM and sets its mor value and container path on the VM.
		/// </summary>
		/// <returns>mor value</returns>
		protected string FindIncrementalBaseVM(VirtualMachine v)
		{
			// Any exception in the lookup is logged by the catch below and then falls through to
			// the common exit. That exit clears BaseVMincBmorValue and VmIncBaseContainer and
			// returns null, so callers only need to test the result for null.
			try
			{
				// Fetching the target VM
				WriteToLog(v,"Detecting target VM ... (" + currentDatacenterMap[v].Name + ")", LOGLEVEL_TWO);

				// These early returns, including the two below, happen before any field of v is
				// touched. They leave BaseVMincBmorValue and VmIncBaseContainer as they were,
				// unlike the failure paths further down.
				if (SuppressIncrementalBackup)
					return null;

				// When _VMvalueBackup holds a non-empty value, only the VM with that
				// managed-object value can get an incremental base, and every other VM gets null.
				if(_VMvalueBackup!=null && _VMvalueBackup.Length>0 &&  v.Value!=_VMvalueBackup)
				{
					return null;
				}

                string targetDatastore = null;

				// The local database may hold the folder of the last base used for this backup
				// group and VM. Its PathApiFormatted value is later joined directly with the .vmx
				// file name, so it is expected to end with a separator.
				if (dp.DataSet.BackupGroupVmIncBroot.FindBybackupGroupvmValue(_backupGroup, v.Value) != null)
				{
                    targetDatastore = dp.DataSet.BackupGroupVmIncBroot.FindBybackupGroupvmValue(_backupGroup, v.Value).PathApiFormatted;
				}

				if (currentDatacenterMap.Count == 0)
				{
					WriteToLog(v,"ERROR: Failed to fetch incremental target VM (current datacenter not set)", LOGLEVEL_TWO);
					return null;
				}

				if (!IsIncrementalCompatible(v))
				{
					WriteToLog(v,"ERROR: Failed to fetch incremental target VM (not incB compatible)", LOGLEVEL_TWO);
					return null;
				}

				// The code below takes the last row as the newest generation, so it relies on the
				// table being sorted oldest first. The number of generations found is kept on the
				// VM.
				DataTable targets = FindGenerationsSorted(null, v, GetVimVcenter(v));
				
				// Check if backup generations are fetched
				if (targets == null || targets.Rows.Count<1)
				{
					WriteToLog(v,"Could not detect incB target VM.", LOGLEVEL_TWO);
					return null;
				}
				v.IncrementalBaseVMcount = targets.Rows.Count;

                // A stored path that does not contain the current BackupDatastore name, compared
                // case-insensitively, is dropped. For example, a stored "[dsA] bk/vm1/" with
                // BackupDatastore "dsB" is discarded, and the newest generation is used instead.
                if (!string.IsNullOrEmpty(targetDatastore) && !targetDatastore.ToLower().Contains(BackupDatastore.ToLower()))
                {
                    WriteToLog(v, "FindIncrementalTarget detected targetDatastore change: " + targetDatastore + " -> " + BackupDatastore, LOGLEVEL_TWO);
                    targetDatastore = null;
                }

				// In the fallback case the last row's DTA_COL_DIR plus "/" becomes the folder.
				// This keeps the same form as the database path, so both can be joined with the
				// .vmx name.
				if (targetDatastore==null || targetDatastore.Length < 1)
				{
					foreach (DataRow row in targets.Rows)
					{
						WriteToLog(v,"FindIncrementalTarget: " + row[DTA_COL_DIR], LOGLEVEL_THREE);
					}
					//Taking the latest available generations as current target
					targetDatastore = targets.Rows[targets.Rows.Count-1][DTA_COL_DIR]+"/"; 
					WriteToLog(v,"Using target VM from generations lookup", LOGLEVEL_TWO);
				}
				else
				{
					WriteToLog(v,"Using target VM previously logged to Local DS-VDR database", LOGLEVEL_TWO);
					WriteToLog(v, "FindIncrementalTarget (DB): " + targetDatastore, LOGLEVEL_TWO);
				}

                // The .vmx name is the text after the last "/" of the source VM path, for example
                // "[ds1] vm1/vm1.vmx" gives "vm1.vmx". The backup copy is therefore looked up
                // under the same file name inside the chosen folder, within the VM's current
                // datacenter.
                String vmxFilename = v.Config.files.vmPathName.Substring(v.Config.files.vmPathName.LastIndexOf("/") + 1);
                ManagedObjectReference targetVmValue = GetVimVcenter(v).FindByDatastorePath(
                    GetVimVcenter(v).RetrieveServiceContent(ServiceInstance).searchIndex,
                    Datacenter.GetMOref(currentDatacenterMap[v].Id),
                    targetDatastore + vmxFilename);

				// A VM is already registered at that path. Its reference and folder are recorded
				// first, so the checks below can build paths from VmIncBaseContainer.
				if (targetVmValue != null)
				{
					v.BaseVMincBmorValue = targetVmValue.Value;
					v.VmIncBaseContainer = targetDatastore;

					// The base is accepted only if both VDR_SUCC_DIR and dsvdr_delta.log are found
					// in its folder. If either is missing, both fields are cleared again and null
					// is returned.
					WriteToLog(v,"Target VM detected: " + v.BaseVMincBmorValue
						+ " path: " + v.VmIncBaseContainer, LOGLEVEL_TWO);

                    // Found success state name folder
					if(!FindFileOrDirectory(v, v.VmIncBaseContainer + VDR_SUCC_DIR,false))
					{
						WriteToLog(v,"WARNING: Could not detect success state at target VM (inremental backup), full backup forced.", LOGLEVEL_TWO);
						v.BaseVMincBmorValue = null;
                        v.VmIncBaseContainer = null;
						return null;
					}
                    // Found delta log file
					if (!FindFileOrDirectory(v, v.VmIncBaseContainer + "dsvdr_delta.log",true))
					{
						WriteToLog(v, "WARNING: Could not detect lvdr_log at target VM (inremental backup), full backup forced.", LOGLEVEL_TWO);
						v.BaseVMincBmorValue = null;
						v.VmIncBaseContainer = null;
						return null;
					}

					WriteToLog(v,"Selected target VM: " + targetDatastore + vmxFilename, LOGLEVEL_TWO);
					WriteToLog(v,SUCCESS, LOGLEVEL_TWO);
					return v.BaseVMincBmorValue;
				}
				else
				{
					// No VM is registered at the path, so the chosen generation is registered in
					// vCenter as "Local DS-VDR_<vm name>_<backup group>". The same two checks then
					// run on it.
					WriteToLog(v,"No registered backup VM in vCenter, trying to re-register.", LOGLEVEL_THREE);

					//Not found in DB, no matching VM found, but some generation backups are available from datastore
					//  -> use newest generation and register it to vCenter
                    ManagedObjectReference registerFolderRP = null;

                    // The compute resource is the one whose Id equals the registration host's
                    // parent. If FindRegistrationHost returns null, reading Parent throws, and the
                    // outer catch turns that into a null result.
                    HostSystem exportHostSystem = FindRegistrationHost(v, exportHosts);
                    ComputeResource cr = computeResourceList.Find(delegate(ComputeResource crr)
                    {
						return (crr.Id == exportHostSystem.Parent.Value);
					});

					// The "Local DS-VDR Backup" resource pool is searched for under the compute
					// resource's root pool. It is created only on a DRS-enabled resource, and the
					// root pool is used when there is still none.
					registerFolderRP = GetVimVcenter(v).FindChild(
						GetVimVcenter(v).RetrieveServiceContent(ServiceInstance).searchIndex,
						cr.ResourcePool,
						"Local DS-VDR Backup");

					// CreateResourcePool may also return null. In that case the check that follows
					// falls back to the root pool as well.
					if (cr.DRSenabled && registerFolderRP == null)
					{
						registerFolderRP = CreateResourcePool(v, cr.ResourcePool, "Local DS-VDR Backup");
					}
					if (registerFolderRP == null)
					{
						WriteToLog(v,"Local DS-VDR Backup resource pool not created. Using root resource pool instead", LOGLEVEL_TWO);
						registerFolderRP = cr.ResourcePool;
					}

                    WriteToLog(v, "RegisterHost: " + exportHostSystem.Name
                            + ", Datacenter: " + FindDatacenter(exportHostSystem).Name, LOGLEVEL_TWO);

					// The folder is chosen in order. First comes the folder whose Id equals
					// CustomVmFolderMORvalue, then a folder named "Local DS-VDR Backup", each only
					// if it lies in the registration host's datacenter. A new "Local DS-VDR
					// Backup" folder is created there when neither exists.
					ManagedObjectReference registerFolderVM = null;
					// Get folder for registering the incremental backup VM
                    if (!string.IsNullOrEmpty(CustomVmFolderMORvalue) &&
                        folderListFull.Find(delegate(VmFolder vf)
					{
						return (vf.Id == CustomVmFolderMORvalue
							&& IsInDatacenter(vf, FindDatacenter(exportHostSystem)));
					}) != null)
					{
						registerFolderVM = VmFolder.GetMOref(folderListFull.Find(delegate(VmFolder vf)
                        {
                            return (vf.Id == CustomVmFolderMORvalue
                                && IsInDatacenter(vf, FindDatacenter(exportHostSystem)));
                        }).Id);
					}
					if (registerFolderVM == null && folderListFull.Find(delegate(VmFolder vf)
					{
						return (vf.Name == "Local DS-VDR Backup"
							&& IsInDatacenter(vf, FindDatacenter(exportHostSystem)));
					}) != null)
					{
						registerFolderVM = VmFolder.GetMOref(folderListFull.Find(delegate(VmFolder vf)
						{
							return (vf.Name == "Local DS-VDR Backup" 
								&& IsInDatacenter(vf, FindDatacenter(exportHostSystem)));
						}).Id);
					}
					if (registerFolderVM == null)
					{
						registerFolderVM = CreateFolderInVC(FindDatacenter(exportHostSystem), "Local DS-VDR Backup", v);
					}

					// Unregister any remains with similar name from earlier backups
					bool success = false;
					try
					{
						// A VM already known under the registration name, compared
						// case-insensitively, is unregistered first, because the new registration
						// uses that exact name. Failing to unregister is only logged, and the
						// registration is still attempted.
						if (this.backupVMsList.Find(delegate(VirtualMachine vvv)
						{
							return (vvv.Name.ToLower() == ("Local DS-VDR_" + v.Name + "_" + _backupGroup).ToLower());
						}) != null)
						{
							success = UnregisterVMvCenter(v, 
								VirtualMachine.GetMOref(this.backupVMsList.Find(delegate(VirtualMachine vvv)
  							    {
								     return (vvv.Name.ToLower() == ("Local DS-VDR_" + v.Name + "_" + _backupGroup).ToLower());
							    }).Value));
						}
						else
						{
							success = true;
						}
					}
					catch (Exception ex)
					{
						WriteToLog(v,"WARNING: Failed to unregister (findIncrementalBase): " + ex.ToString(), LOGLEVEL_THREE);
                    }
					if (!success)
					{
						WriteToLog(v,"WARNING: Failed to unregister a VM with same name, while trying to register the current incremental target VM", LOGLEVEL_TWO);
					}

					// The VM is registered as a normal VM, not a template, on the chosen host,
					// pool and folder. As used here, the values from WaitForValuesVC hold the task
					// state at index 0, the fault at index 1 and the new VM reference at index 2.
					object[] result = WaitForValuesVC(v,
						GetVimVcenter(v).RegisterVM_Task(
							registerFolderVM,
							targetDatastore + vmxFilename,
							"Local DS-VDR_" + v.Name + "_" + _backupGroup,
							false,
							registerFolderRP,
							HostSystem.GetMOref(exportHostSystem.Id))); 

					// On success the new reference and folder are recorded, and the same
					// success-directory and delta-log checks as for an already registered VM
					// decide whether the base is accepted.
					if (result[0].Equals(TaskInfoState.success))
					{
						targetVmValue = (ManagedObjectReference)result[2];
						v.BaseVMincBmorValue = targetVmValue.Value;
						v.VmIncBaseContainer = targetDatastore;

						WriteToLog(v,"Target VM detected: " + v.BaseVMincBmorValue
							+ " path: " + v.VmIncBaseContainer + " MOR: " + v.BaseVMincBmorValue, LOGLEVEL_TWO);
						// Find the backup success state directory

                        if (!FindFileOrDirectory(v, v.VmIncBaseContainer + VDR_SUCC_DIR,false))
						{
							WriteToLog(v,"WARNING: Could not detect success state at target VM (inremental backup), full backup forced.", LOGLEVEL_TWO);
							v.BaseVMincBmorValue = null;
							v.VmIncBaseContainer = null;
							return null;
						}
						//Validate the delta logs
						if (!FindFileOrDirectory(v, v.VmIncBaseContainer + "dsvdr_delta.log",true))
						{
							WriteToLog(v, "WARNING: Could not detect lvdr_log at target VM (inremental backup), full backup forced.", LOGLEVEL_TWO);
							v.BaseVMincBmorValue = null;
							v.VmIncBaseContainer = null;
							return null;
						}					

						WriteToLog(v,"Selected target VM: " + targetDatastore + vmxFilename, LOGLEVEL_TWO);
						WriteToLog(v,SUCCESS, LOGLEVEL_TWO);
						return v.BaseVMincBmorValue;
					}
					else
					{
						// After a failed registration, control falls through to the common exit,
						// which clears the fields and returns null.
						WriteToLog(v,"Selected target VM generation (invalid, failed to register in vCenter): " + targetDatastore + vmxFilename, LOGLEVEL_TWO);
						WriteToLog(v,((LocalizedMethodFault)result[1]).localizedMessage, LOGLEVEL_THREE);
					}
				}
			}
			catch(Exception ex)
			{
				// The error message builds a path from BackupDir35, the VM's timestamp and its
				// name for the log only. Nothing is retried.
				WriteToLog(v,"ERROR: Failed to fetch incremental target VM on: " + currentDatacenterMap[v].Name
                   				+ ", " + BackupDir35(v, v.Timestamp) + v.Name + ".vmx", LOGLEVEL_TWO);
				WriteToLog(v,ex.ToString(), LOGLEVEL_TWO);
			}
			// This is the common exit for every failure after the early checks: both base fields
			// are cleared so no stale base stays on the VM.
			v.BaseVMincBmorValue = null;
			v.VmIncBaseContainer = null;
			return null;
		}

        #region Registration host
        /// <summary>
        /// Returns the first valid host with the fewest registered backups, and stops at the first
        /// valid host with none. For example, valid hosts with counts 3, 1, 1 give the second host,
        /// because only a strictly smaller count replaces the pick. The result is null when no host
        /// is valid or all counts are at least 99999.
        /// </summary>
        public HostSystem FindRegistrationHost(VirtualMachine vm, List<HostSystem> hosts)
        {
            int min = 99999;
            HostSystem host = null;
            foreach (HostSystem h in hosts)
            {
                if (!IsValidRegisterHost(h, vm))
                {
                    WriteToLog(vm, "Invalid RegisterHost: " + h.Name,
                                LOGLEVEL_THREE);
                    continue;
                }
                if (h.RegisteredBackupsCount < min)
                {
                    min = h.RegisteredBackupsCount;
                    host = h;
                }
                if (h.RegisteredBackupsCount == 0)
                    return host;
            }
            return host;
        }
        #endregion

        /// <summary>
        /// With bFixVSMFile false, the last snapshot is removed through VmLastSnapshotHelper and
        /// its memory file name is stored in m_mapSnapshotMemoryFilename, and every line goes
        /// through FixVmsdFileLine. With bFixVSMFile true, the stored name is put back into the
        /// last snapshot and the lines are written unchanged. The method returns false on any
        /// download, parse or upload failure.
        /// </summary>
        protected bool FixVmsdFile(HostSystem exportHostSystem, VirtualMachine v, List<Disk> disks, String vmtimestamp, bool bFixVSMFile, bool bhasMemoryBackup, bool isVMStateSuspended = false)
        {
            if (v == null)
                return false;

            // from: /vmfs/volumes/ID/vmdir/vmname.vmx
            // to:   /vmfs/volumes/ID/vmdir/vmname.vmsd


            string vmnamec = v.Config.files.vmPathName.Substring(
                0, v.Config.files.vmPathName.LastIndexOf(".vmx")) + ".vmsd";

            // 3.0.x ESX needs to use VC path
            VimBinding binding = null;
            // The .vmsd path comes from the .vmx path by cutting at its last ".vmx", for example
            // "[ds] vm/vm.vmx" gives "[ds] vm/vm.vmsd".
            string url = null;
            // A host whose product version starts with "3.0" is reached through vCenter with the
            // real datacenter name. Any other host is reached directly with dcPath
            // "ha-datacenter".
            if (exportHostSystem.Config.product.version.IndexOf("3.0") == 0)
            {
                WriteToLog(v, "Detected ESX 3.0, using vCenter for registration...", LOGLEVEL_TWO);
                binding = GetVimVcenter(v);
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length)
                    + FindFileName(vmnamec))
                    + "?dcPath=" + FindDatacenter(exportHostSystem).Name + "&dsName=" + BackupDatastore;
            }
            else
            {
                binding = GetVim(v, exportHostSystem);
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length)
                    + FindFileName(vmnamec))
                    + "?dcPath=ha-datacenter&dsName=" + BackupDatastore;
                WriteToLog(v, binding.CookieContainer + " " + binding.CookieContainer.Count,
                            LOGLEVEL_THREE);
            }

            WriteToLog(v, "Fix vmsd, connecting: " + url,
                        LOGLEVEL_TWO);
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            // Up to three GET attempts are made, and the loop ends as soon as a response exists.
            // The waits after failures are 30, 60 and 90 seconds.
            for (int i = 0; response == null && i < 3; i++)
            {
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(url);

                    request.CookieContainer = new CookieContainer();
                    // Only the first cookie the binding holds for its own URL is sent. A failure
                    // while building the request ends the method at once, without a retry.
                    request.CookieContainer.Add(binding.CookieContainer.GetCookies(new Uri(binding.Url))[0]);
                }
                catch (Exception ex)
                {
                    WriteToLog(v, "Failed to connect to ESX:\r\n" + ex.ToString(), LOGLEVEL_TWO);
                    return false;
                }
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception ex)
                {
                    WriteToLog(v, "ERROR: Reading vmx.orig failed, retry in 10 seconds...\r\n" + ex.ToString(),
                            EventLogEntryType.Error, 17, false);
                    Thread.Sleep(30000 * (i + 1));
                }
            }

            String line = null;
            StreamReader reader1 = null;
            try
            {
                // If all three attempts failed, response is still null here. The resulting
                // exception is caught below and the method returns false.
                reader1 = new StreamReader(response.GetResponseStream());

                using (StreamWriter sr = new StreamWriter(FindFileName(vmnamec), false))
                {
                    bool foundDVS = false;
                    // read case to detect active VMsnap(s)
                    VmLastSnapshotHelper helperVMsnap = new VmLastSnapshotHelper();

                    // All lines are loaded into the helper before anything is written, because the
                    // last snapshot is edited as a whole, not line by line.
                    while (!reader1.EndOfStream)
                    {
                        line = reader1.ReadLine();
                        helperVMsnap.addLine(line);
                    }

                    // if no lines were decteted, VM has no snapshot...
                    //	snapshot0.disk0.fileName = "VM_Backup.vmdk"

                    //	snapshot0.disk0.fileName = "VM_Backup-000001.vmdk"
                    //	snapshot0.memory.fileName = "Snapshot94.vmsn"
                    //	current.backupManifest = "vmfs://volumes/4b4f3383-c805b1bc-ee4b-001641055624/Backup_3.4_win7_64_aio_dis/backupManifest"

                    if (bFixVSMFile)
                    {
                        // The entry stored by the earlier run with bFixVSMFile false is read here.
                        // Without it the lines are written back unchanged, and the entry is never
                        // removed in this code.
                        if (m_mapSnapshotMemoryFilename.ContainsKey(v.Value))
                        {
                            string snapshotMemory = (string)m_mapSnapshotMemoryFilename[v.Value];
                            helperVMsnap.ReplaceLastSnapshotFilename(snapshotMemory, bhasMemoryBackup, isVMStateSuspended);
                        }

                        // write file
                        foreach (String nextline in helperVMsnap.getLines())
                        {
                            sr.WriteLine(nextline);
                        }
                    }
                    else
                    {
                        // write file
                        //	snapshot0.memory.fileName = "VMm_snapshot.vmbk"
                        String m = helperVMsnap.RemoveLastSnapshot();
                        // Only a non-null result from RemoveLastSnapshot is stored, keyed by the
                        // VM's managed-object value, for the later run with bFixVSMFile true.
                        if (m != null)
                            m_mapSnapshotMemoryFilename.Add(v.Value, m);

                        foreach (String nextline in helperVMsnap.getLines())
                        {
                            // FixVmsdFileLine returns null for lines to drop, so such lines are
                            // skipped rather than written as empty lines.
                            String line2 = FixVmsdFileLine(v, nextline, disks, ref foundDVS);
                            if (line2 != null)
                            {
                                WriteToLog(v, "---> " + line2, LOGLEVEL_THREE);
                                sr.WriteLine(line2);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Returning from the catch still runs the finally below, which closes the reader
                // and the response.
                WriteToLog(v, "Failed to read/parse vmsd file:\r\n" + ex.ToString(), LOGLEVEL_THREE);
                url = null;
                request = null;
                return false;
            }
            finally
            {
                if (reader1 != null)
                    reader1.Close();
                if (response != null)
                    response.Close();
                response = null;
            }

            // start upload now, can't loop due to request.GetRequestStream
            if (exportHostSystem.Config.product.version.IndexOf("3.0") == 0)
            {
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length)
                    + FindFileName(vmnamec))
                    + "?dcPath=" + FindDatacenter(exportHostSystem).Name + "&dsName=" + BackupDatastore;
            }
            else
            {
                string p = BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length);
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(p + FindFileName(vmnamec))
                    + "?dcPath=ha-datacenter&dsName=" + BackupDatastore;
            }
            // The upload is attempted once, because a request stream can be obtained only once per
            // request. The URL is rebuilt the same way as for the download.
            WriteToLog(v, "Fix vmsd, uploading: " + url,
                        LOGLEVEL_TWO);
            request = (HttpWebRequest)WebRequest.Create(url);
            request.PreAuthenticate = true;
            request.Method = "PUT";
            request.CookieContainer = new CookieContainer();
            request.CookieContainer.Add(binding.CookieContainer.GetCookies(new Uri(binding.Url))[0]);

            try
            {
                using (Stream reqStream = request.GetRequestStream())
                {
                    using (FileStream trace = new FileStream(FindFileName(vmnamec), FileMode.Open))
                    {
                        // The buffer is sized to the whole local file, so the loop normally copies
                        // it in one write and then reads 0.
                        byte[] traceBuffer = new byte[trace.Length];
                        int n = trace.Read(traceBuffer, 0, traceBuffer.Length);
                        while (n > 0)
                        {
                            reqStream.Write(traceBuffer, 0, n);
                            n = trace.Read(traceBuffer, 0, traceBuffer.Length);
                        }
                    }
                }
                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                {
                    WriteToLog(v, resp.StatusCode + "", LOGLEVEL_TWO);
                    WriteToLog(v, resp.Server, LOGLEVEL_TWO);
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader sr2 = new StreamReader(respStream))
                        {
                            WriteToLog(v, sr2.ReadToEnd(), LOGLEVEL_TWO);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog(v, "WARNING: Failed to upload changed vmsd file", EventLogEntryType.Warning, 17, true);
                WriteToLog(v, ex.ToString(), LOGLEVEL_THREE);
                return false;
            }
            finally
            {
                // The local copy is deleted whether or not the upload succeeded. An upload failure
                // still returns false from the catch.
                if (File.Exists(FindFileName(vmnamec)))
                    File.Delete(FindFileName(vmnamec));
            }
            request = null;
            url = null;
            return true;
        }

        // ***********************************************************
        public void ReRegisterVM(ref VirtualMachine targetVm, HostSystem exportHost)
        {
            // The VM is unregistered and registered again with the same folder, .vmx path, name
            // and pool, now on exportHost. Only on success is the ref argument replaced by a
            // VirtualMachine built from the returned reference and reloaded through
            // GetVirtualMachine. Otherwise targetVm keeps the old reference.
            GetVimVcenter(targetVm).UnregisterVM(VirtualMachine.GetMOref(targetVm.Value));
            object[] result = WaitForValuesVC(targetVm,
                GetVimVcenter(targetVm).RegisterVM_Task(
                    targetVm.Parent,
                    targetVm.Config.files.vmPathName,
                    targetVm.Name,
                    false,
                    targetVm.ResourcePool,
                    HostSystem.GetMOref(exportHost.Id)));

            if (result[0].Equals(TaskInfoState.success))
            {
                WriteToLog(targetVm, "SUCCESS (Re-Register VM in vCenter)", LOGLEVEL_TWO);
                ManagedObjectReference val = (ManagedObjectReference)result[2];
                targetVm = new VirtualMachine(val.Value);
                GetVirtualMachine(targetVm);
            }
        }

        /// <summary>
        /// The file is read from the .vmx name plus origExtens and written back to the plain .vmx
        /// name. Each line passes through FixVmxFileLine, and an annotation line with the backup
        /// timestamp is added. The host choice, URL building, three-try download and single-attempt
        /// upload follow FixVmsdFile.
        /// </summary>
        protected bool FixVmxFile(HostSystem exportHostSystem, VirtualMachine v, List<Disk> disks, String origExtens, String vmtimestamp)
        {
            if (v == null)
                return false;

            // For a template the extension is emptied, so the file is read from the same .vmx name
            // it is uploaded to.
            if (v.Config.template)
                origExtens = "";

            // from: /vmfs/volumes/ID/vmdir/vmname.vmx
            // to:   http://localhost/folder/BACKUPSDIR/BACKUPID/vmname.vmx?dcPath=Datacenter&dsName=Datastore

            // 3.0.x ESX needs to use VC path
            VimBinding binding = null;
            string url = null;
            if (exportHostSystem.Config.product.version.IndexOf("3.0") == 0)
            {
                WriteToLog(v, "Detected ESX 3.0, using vCenter for registration...", LOGLEVEL_TWO);
                binding = GetVimVcenter(v);
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length)
                    + FindFileName(v.Config.files.vmPathName) + origExtens)
                    + "?dcPath=" + FindDatacenter(exportHostSystem).Name + "&dsName=" + BackupDatastore;
            }
            else
            {
                binding = GetVim(v, exportHostSystem);
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length)
                    + FindFileName(v.Config.files.vmPathName) + origExtens)
                    + "?dcPath=ha-datacenter&dsName=" + BackupDatastore;
                WriteToLog(v, binding.CookieContainer + " " + binding.CookieContainer.Count,
                            LOGLEVEL_THREE);
            }

            WriteToLog(v, "Fix vmx, connecting: " + url,
                        LOGLEVEL_TWO);
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            for (int i = 0; response == null && i < 3; i++)
            {
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(url);

                    request.CookieContainer = new CookieContainer();
                    request.CookieContainer.Add(binding.CookieContainer.GetCookies(new Uri(binding.Url))[0]);
                }
                catch (Exception ex)
                {
                    WriteToLog(v, "Failed to connect to ESX:\r\n" + ex.ToString(), LOGLEVEL_TWO);
                    return false;
                }
                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (Exception ex)
                {
                    WriteToLog(v, "WARNING: Reading vmx.orig failed, retry in 10 seconds...\r\n" + ex.ToString(),
                            EventLogEntryType.Warning, 17, false);
                    Thread.Sleep(30000 * (i + 1));
                }
            }

            StreamReader reader1 = null;
            try
            {
                string annotation = "";
                reader1 = new StreamReader(response.GetResponseStream());
                using (StreamWriter sr = new StreamWriter(FindFileName(v.Config.files.vmPathName), false))
                {
                    string line = null;
                    bool foundDVS = false;
                    while (!reader1.EndOfStream)
                    {
                        line = reader1.ReadLine();

                        //Copy the annotation if exists
                        if (line.ToLower().IndexOf("annotation") == 0)
                        {
                            // For a line starting with "annotation", case-insensitively, the text
                            // after the first quote is kept and its last character is removed. For
                            // example, annotation = "notes" gives notes. A later annotation line
                            // overwrites an earlier one.
                            annotation = line.Substring(line.ToLower().IndexOf("\"") + 1);
                            if (!string.IsNullOrEmpty(annotation))
                            {
                                annotation = annotation.Substring(0, annotation.Length - 1);
                            }
                            
                        }


                        // The original annotation line also goes through FixVmxFileLine, so
                        // whether it appears in the output as well depends on that method.
                        line = FixVmxFileLine(v, line, disks, ref foundDVS);
                        if (line != null)
                        {
                            WriteToLog(v, "---> " + line, LOGLEVEL_THREE);
                            sr.WriteLine(line);
                        }
                    }
                    //Appending the annotation
                    if (!string.IsNullOrEmpty(annotation))
                    {
                        // The timestamp text comes first, and any earlier annotation is joined to
                        // it with "|0A" inside one quoted value.
                        line = "annotation = \"Backup from " + vmtimestamp + "|0A" + annotation + "\"";
                    }
                    else
                    {
                        line = "annotation = \"Backup from " + vmtimestamp + "\"";
                    }

                    // The annotation line is written after all other lines.
                    sr.WriteLine(line);
                }
            }
            catch (Exception ex)
            {
                WriteToLog(v, "Failed to read/parse vmx file:\r\n" + ex.ToString(), LOGLEVEL_THREE);
                url = null;
                request = null;
                return false;
            }
            finally
            {
                if (reader1 != null)
                    reader1.Close();
                if (response != null)
                    response.Close();
                response = null;
            }

            // start upload now, can't loop due to request.GetRequestStream
            if (exportHostSystem.Config.product.version.IndexOf("3.0") == 0)
            {
                // The upload URL leaves out origExtens, so the rewritten content replaces the
                // plain .vmx file rather than the file it was read from.
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length)
                    + FindFileName(v.Config.files.vmPathName))
                    + "?dcPath=" + FindDatacenter(exportHostSystem).Name + "&dsName=" + BackupDatastore;
            }
            else
            {
                string p = BackupDirAgent(v, vmtimestamp).Substring(15 + BackupDatastore.Length);
                url = binding.Url.Substring(0, binding.Url.LastIndexOf("/")) + "/folder/"
                    + EscapeCharsUrl(p + FindFileName(v.Config.files.vmPathName))
                    + "?dcPath=ha-datacenter&dsName=" + BackupDatastore;
            }

            WriteToLog(v, "Fix vmx, uploading: " + url,
                        LOGLEVEL_TWO);
            request = (HttpWebRequest)WebRequest.Create(url);
            request.PreAuthenticate = true;
            request.Method = "PUT";
            request.CookieContainer = new CookieContainer();
            request.CookieContainer.Add(binding.CookieContainer.GetCookies(new Uri(binding.Url))[0]);

            try
            {
                using (Stream reqStream = request.GetRequestStream())
                {
                    using (FileStream trace = new FileStream(FindFileName(v.Config.files.vmPathName), FileMode.Open))
                    {
                        byte[] traceBuffer = new byte[trace.Length];
                        int n = trace.Read(traceBuffer, 0, traceBuffer.Length);
                        while (n > 0)
                        {
                            reqStream.Write(traceBuffer, 0, n);
                            n = trace.Read(traceBuffer, 0, traceBuffer.Length);
                        }
                    }
                }
                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                {
                    WriteToLog(v, resp.StatusCode + "", LOGLEVEL_TWO);
                    WriteToLog(v, resp.Server, LOGLEVEL_TWO);
                    using (Stream respStream = resp.GetResponseStream())
                    {
                        using (StreamReader sr2 = new StreamReader(respStream))
                        {
                            WriteToLog(v, sr2.ReadToEnd(), LOGLEVEL_TWO);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteToLog(v, "WARNING: Failed to upload changed vmx file", EventLogEntryType.Warning, 17, true);
                WriteToLog(v, ex.ToString(), LOGLEVEL_THREE);
                return false;
            }
            finally
            {
                // The local copy is removed in every case, as for the .vmsd file.
                if (File.Exists(FindFileName(v.Config.files.vmPathName)))
                    File.Delete(FindFileName(v.Config.files.vmPathName));
            }
            request = null;
            url = null;
            return true;
        }

        /// <summary>
        /// Returns the line to write, or null to drop it. Empty lines and lines containing both
        /// "snapshot" and "backupmanifest" (case-insensitive) are dropped. Snapshot disk fileName
        /// lines are pointed at a matching backup disk file, and every other line is returned
        /// unchanged.
        /// </summary>
        protected string FixVmsdFileLine(VirtualMachine v, string line,
                    List<Disk> disks, ref bool foundDVS)
        {
            if (line == null || line.Length < 1)
                return null;

            WriteToLog(v, line, LOGLEVEL_THREE);

            // This test is case-sensitive, so only keys written with "fileName" in this exact case
            // are rewritten.
            if (line.Contains("snapshot") && line.Contains("disk") && line.Contains("fileName"))
            {
                Disk d = null;
                string keyPrefix = string.Empty;
                // For snapshot0.disk0.fileName = "VM_Backup-000001.vmdk", the key prefix is
                // "snapshot0.disk0". That prefix is kept as it is in the rewritten line.
                keyPrefix = line.Substring(0, line.IndexOf(".fileName"));

                // From the first quote to the end of the line, this gives VM_Backup-000001.vmdk
                // with the closing quote still attached. The next cut keeps only the part between
                // the last "/" and ".vmdk", here "VM_Backup-000001".
                int p = line.IndexOf("\"");
                int p2 = line.Length - 1;
                string filename = line.Substring(p + 1, p2 - p);

                p = filename.LastIndexOf("/");
                p2 = filename.LastIndexOf(".vmdk");
                filename = filename.Substring(p + 1, p2 - p - 1);


                bool b = false;
                string label = "";
                foreach (Disk dd in disks)
                {
                    // A label is built as controller type, bus number, unit number and base name.
                    // SCSI disk 1 on bus 0 gives "scsi0_1_VM_Backup-000001", and it is matched as
                    // a prefix of each disk file's name.
                    if (dd.Controller.IsIde)
                        label = "ide" + dd.Controller.BusNumber + "_"
                            + dd.UnitNumber + "_" + filename;
                    else if (dd.Controller.IsSATA)
                        label = "sata" + dd.Controller.BusNumber + "_"
                            + dd.UnitNumber + "_" + filename;
                    else
                        label = "scsi" + dd.Controller.BusNumber + "_"
                            + dd.UnitNumber + "_" + filename;
                    foreach (string diskName in dd.DiskFiles)
                    {
                        if (diskName.Substring(diskName.LastIndexOf("/") + 1).StartsWith(label))
                        {
                            // A disabled disk, or a flat version-2 disk whose mode is not
                            // "persistent", ends the search within that disk only. The outer loop
                            // goes on to the remaining disks.
                            if (dd.Disabled)
                                break;
                            if (dd.Backing is VirtualDiskFlatVer2BackingInfo)
                            {
                                VirtualDiskFlatVer2BackingInfo vf = (VirtualDiskFlatVer2BackingInfo)dd.Backing;
                                if (vf.diskMode != "persistent")
                                    break;
                            }

                            d = dd;
                            b = true;
                            break;
                        }
                    }
                    if (b)
                        break;
                }
                // The label is still the matching disk's label, because the outer loop stopped on
                // the match. The line becomes the key prefix plus .fileName = "<matched file
                // name>". With no match the line comes back unchanged.
                if (d != null && d.DiskFiles.Count > 0
                    && line.ToLower().IndexOf("filename") > 0)
                {
                    foreach (string diskName in d.DiskFiles)
                    {
                        if (diskName.Substring(diskName.LastIndexOf("/") + 1).StartsWith(label))
                        {
                            return keyPrefix + ".fileName = \"" +
                                diskName.Substring(diskName.LastIndexOf("/") + 1) + "\"";
                        }
                    }
                }
            }
            else if (line.ToLower().Contains("snapshot") && line.ToLower().Contains("backupmanifest"))
            {
                // Snapshot backup-manifest entries are removed from the output.
                line = null;
            }

            return line;
        }
	}
}
