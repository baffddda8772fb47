/*
 * Runs the export of one backup group. It sorts the VMs by size and prefilters them, dropping VMs
 * not selected, disabled or unaccessible. It then repeatedly takes a VM, picks the least-loaded
 * valid export host (with a proxy for incremental backups, or none when vCenter transfer is in
 * use) and starts an ExportAndDisconnect thread for it. Running threads sit in exportThreads as
 * pairs of parameter list and Thread, capped at exportHosts.Count * JobsPerExportHost. The locked
 * VMsRunningBackup table keeps a VM out of two backup processes at once, and VMsRun collects every
 * VM handled. Size-based timers drop threads judged dangling, and the method ends by waiting for
 * pending and forwarded threads.
 */
#region Uses

using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using Seldara.LVDR;
using Vim25Api;
using System.Management;

#endregion

namespace Seldara.LVDR {
	/// <summary>
	/// Backup management for a set of virtual machines.
	/// </summary>
	public partial class LVDRBackup : LVDRVcCom
	{
		#region Property Access For Derived Class

		/// <summary>
		/// Backup execution routine running multiple threads
		/// </summary>
		public void RunBackup()
		{
			// When set, a VM is skipped for licensing once VMsRun.Count equals one of these
			// entries; it is null for this whole run.
			List<int> numSetting = null;

			// The VM list is sorted by size before anything else, so dispatch below always starts
			// from index 0 of this order.
			VMsInBackupGroup = SortBySize(VMsInBackupGroup);
			VirtualMachine vmInBackupGroup = null;

			// A non-empty _VMvalueBackup selects a single VM by its Value, so only one VM is
			// expected to run; otherwise every VM in the group counts.
			VMsToRunTotal = 1;
			if (string.IsNullOrEmpty(_VMvalueBackup))
			{
				VMsToRunTotal = VMsInBackupGroup.Count;
			}

			int vmInd = 0;
			bool runValid = false;
			TimeSpan ts0 = new TimeSpan(0, 0, 0);
			// Snapshot of exportThreads.Count used by the thread-lock protection; the negative
			// start value never equals a real count, so the first comparison always takes the
			// snapshot branch.
			int pendingThreads = -2;
			int pendingThreadsVMsCnt = -1;
			// Counts passes with no running thread and the index past the list end; the fourth
			// such pass stops the backup.
			int noExportHostCnt = 0;
			TimeSpan tsThreadDuration = new TimeSpan(0, 0, 0);

			try
			{
				// Prefilter pass: every VM is removed in place, so each removal steps the index
				// back to keep the VM that shifted into the slot from being skipped.
				for (int vmIndOuter = 0; vmIndOuter < VMsInBackupGroup.Count; vmIndOuter++) 
				{
					vmInBackupGroup = VMsInBackupGroup[vmIndOuter];
					if (!string.IsNullOrEmpty(_VMvalueBackup) && vmInBackupGroup.Value != _VMvalueBackup)
					{
						VMsInBackupGroup.Remove(vmInBackupGroup);
						if (vmIndOuter >= 0)
						{
							vmIndOuter--;
						}
						continue;
					}
					else
					{
						if (string.IsNullOrEmpty(_VMvalueBackup) || vmInBackupGroup.Value == _VMvalueBackup)
						{
                            eLog.AddDisplayStart(vmInBackupGroup, hostList);
						}
					}
					try
					{
						if (string.IsNullOrEmpty(_VMvalueBackup))
						{ // detect disabled on start
							// Disabled VMs are only filtered when the whole group runs; their disk
							// capacity is still added to disabledBytesByDiskInKb, counting only
							// the first disk when FirstDiskSpecified is set.
							if (dp.FindDisabledElements(_backupGroup, null, vmInBackupGroup.Value).Length > 0 || IsSmartDisabled(vmInBackupGroup))
							{
							
								if (!MsDisabled.Contains(vmInBackupGroup.Value))
								{
									MsDisabled.Add(vmInBackupGroup.Value, vmInBackupGroup.Name);
								}

								try
								{
									foreach (Disk vdisk in GetDisksToExport(vmInBackupGroup))
									{
										disabledBytesByDiskInKb += vdisk.CapacityInKB;
										if(FirstDiskSpecified)
										{
											break; // only first disk
										}
									}
								}
								catch
								{
									// can result in an exception with templates
								}

								// A disabled VM is marked in VMsRun with an empty value so it
								// counts as handled without being exported.
								VMsInBackupGroup.Remove(vmInBackupGroup);
								if (!VMsRun.Contains(vmInBackupGroup.Value)){
									VMsRun.Add(vmInBackupGroup.Value, "");
								}
								if (vmIndOuter >= 0)
								{
									vmIndOuter--;
								}
								continue;
							}
						} // if (string.IsNullOrEmpty(_VMvalueBackup))
					}
					catch
					{
						WriteToLog((VirtualMachine)null, "WARNING: Failed to process disabled VMs", LOGLEVEL_TWO);
					}

					// A VM without Runtime data is treated as connected; any other connection
					// state fails the VM here, and it is marked as run so the dispatch loop's own
					// check does not add it again.
					if (vmInBackupGroup.Runtime != null && vmInBackupGroup.Runtime.connectionState != Vim25Api.VirtualMachineConnectionState.connected)
					{
						string messageG = string.Format(@"ERROR: VM is unaccessible, connectionState " + vmInBackupGroup.Runtime.connectionState + ". Export is skipped.");
						WriteToLog(vmInBackupGroup, messageG, System.Diagnostics.EventLogEntryType.Error, 0, true);
						eLog.Add(vmInBackupGroup, 2, messageG);
                        SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Unaccessible)", vmInBackupGroup.Value);
						
						VMsInBackupGroup.Remove(vmInBackupGroup);
						if (!VMsRun.Contains(vmInBackupGroup.Value))
						{
							VMsRun.Add(vmInBackupGroup.Value, "");
						}
						if (vmIndOuter >= 0)
						{
							vmIndOuter--;
						}
					}
					else
					{ // check if there is a valid export host for VM exists, but not for staging stating
						// If no export host accepts this VM, useVCenterForTransfer is switched on
						// for the whole run, which later lets VMs start threads without an export
						// host.
						runValid = false;

						try 
						{
							foreach (HostSystem h3 in exportHosts)
							{
								if (IsValidExportHost(h3, vmInBackupGroup, null))
								{
									runValid = true;
									break;
								}
							}
							if (!runValid)
							{
								useVCenterForTransfer = true;
							}
						}
						catch
						{
							WriteToLog((VirtualMachine)null, "WARNING: Failed to process VMs not having en export ESX", LOGLEVEL_TWO);
						}
					}
				} // for each vmInBackupGroup

				// Checks the VM last assigned by the prefilter loop: if it has snapshots and a
				// disk reports no disk files, one snapshot is created and removed again to rebuild
				// them.
				if (GetNumberOfSnapshots(vmInBackupGroup) > 0)
				{
					foreach (Disk diskApi in this.GetDisksToExport(vmInBackupGroup))
					{
						if (diskApi == null || diskApi.DiskFiles == null || diskApi.DiskFiles.Count < 1)
						{
							try
							{
								this.WriteToLog(vmInBackupGroup, "WARNING: Failed to verify disk (empty diskfile): " + diskApi.Key + " (" + diskApi.Label + "): Creating and committing a snapshot for the VM will probably resolve the issue.", LOGLEVEL_TWO);
								this.WaitForValuesVC(vmInBackupGroup, this._service.CreateSnapshot_Task(VirtualMachine.GetMOref(vmInBackupGroup.Value), "Local DS-VDR Snapshot (clean up)", "Local DS-VDR Snapshot (created: " + DateTime.Now + ").", false, false));
								// htVMsSnapshotted holds the VM only while the clean-up snapshot
								// exists, so the entry is removed right after the remove task
								// completes.
								if (!htVMsSnapshotted.Contains(vmInBackupGroup.Value))
								{
									htVMsSnapshotted.Add(vmInBackupGroup.Value, vmInBackupGroup);
								}
								this.WaitForValuesVC(vmInBackupGroup, this._service.RemoveSnapshot_Task(VirtualMachine.GetMOref(vmInBackupGroup.Value), true, false, false));
								if (htVMsSnapshotted.Contains(vmInBackupGroup.Value))
								{
									htVMsSnapshotted.Remove(vmInBackupGroup.Value);
								}

								// The VM is fetched again so the disk check below sees the file
								// list as it stands after the snapshot round trip.
								vmInBackupGroup = this.GetVirtualMachine(vmInBackupGroup);
								foreach (Disk diskAPI2 in this.GetDisksToExport(vmInBackupGroup))
								{
									if (diskAPI2 == null || diskAPI2.DiskFiles == null || diskAPI2.DiskFiles.Count < 1)
									{
										this.WriteToLog(vmInBackupGroup, "WARNING: Failed probably to resolve disk issues. Please create/commit a snapshot for the VM an run backup again.", LOGLEVEL_TWO);
										break;
									}
								}
								// Only one repair attempt is made per run, whether or not the
								// check after it still finds empty disks.
								break;
							}
							catch (Exception ex)
							{
								this.WriteToLog(vmInBackupGroup, "WARNING: Failed to verify disk consistency at RunBackup startup: " + ex.ToString(), LOGLEVEL_THREE);
								break;
							}
						} // if need for processing snapshot (attempt fix having no snap diskfiles)
					} // for each disk
				} // number of snapshots
			}
			catch
			{
				WriteToLog((VirtualMachine)null, "WARNING: Failed to filter invalid/disabled VMs (prefilter failed)", LOGLEVEL_TWO);
			}

			// With more VMs than export hosts, the final pending-thread timeout below is doubled.
			if (VMsInBackupGroup.Count > exportHosts.Count)
			{
				waitMultiplier = 2;
			}

			// Dispatch loop: vmInd points at the VM to try next; it resets to 0 after each start
			// or finished thread and moves on when a VM must wait.
			while (VMsInBackupGroup.Count > 0)
			{
				if (exportThreads.Count > 0)
				{
					// A finished thread frees a slot, so the scan restarts from the first, largest
					// remaining VM.
					if (DetectFinishedExportThread())
					{
						vmInd = 0;
						continue;
					}

					TimeSpan spawnedThreadRunningTime = new TimeSpan(0, 0, 0);
					// Polls while all slots (export hosts times JobsPerExportHost) are busy.
					while (exportThreads.Count == exportHosts.Count * JobsPerExportHost)
					{
						// only sleep if we have to

						if (stopRequested)
							break;

						if (DetectFinishedExportThread())
						{
							vmInd = 0;
							break;
						}

						Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
						// Each poll is counted as 15 seconds. The limit is the biggest VM's GB
						// divided by ThroughputGBmin, in minutes; for example, 204800 MB at 2
						// GB/min drops a thread after about 100 minutes of no slot opening.
						spawnedThreadRunningTime = spawnedThreadRunningTime.Add(new TimeSpan(0, 0, 15));

						if (spawnedThreadRunningTime.TotalMinutes > biggestVMsizeInMB / 1024 / ThroughputGBmin)
						{
							WriteToLog((VirtualMachine)null, "WARNING: > > > Detected probably dangling threads, dropping one...", LOGLEVEL_THREE);
							bDanglingThreads = true;
							if (exportThreads != null && exportThreads.Count > 0)
							{
								try
								{
									// Each exportThreads entry is { { VM, export host }, Thread },
									// so [0][0] is the VM of the oldest thread; its snapshots are
									// committed and it is marked as failed in MsError.
									eLog.AddError((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine), "Dangling ssh call detected. Dropped.");
									CommitAllSnapshots((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine)); // resolve snapshot issues
									if (!MsError.Contains((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine).Value))
									{
										MsError.Add((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine).Value, ((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine);
									}
								}
								catch (Exception ex)
								{
									WriteToLog((VirtualMachine)null, "WARNING: Failed to parse exportThreads params on dangling thread lock detection (dropped one): " + ex.ToString(), LOGLEVEL_THREE);
								}
								// Dropping the entry only stops tracking; the thread itself is not
								// stopped here.
								exportThreads.Remove(exportThreads[0]);
								break; // assure we can start another thread
							}
						}
					} // while all threads running
				} // if(exportThreads.Count > 0)

				// No thread runs and the index is past the list end, so no remaining VM could be
				// placed on any host.
				if (exportThreads.Count < 1 && vmInd > VMsInBackupGroup.Count -1)
                {
					WriteToLog((VirtualMachine)null, "WARNING: > > > Detected unexpected inner loop condition (empty count: " + noExportHostCnt + "): Valid export hosts do not apply to available VMs.", LOGLEVEL_TWO);
                    if (noExportHostCnt > 2)
                    {
						WriteToLog((VirtualMachine)null, "ERROR: > > > Stopping backup.", LOGLEVEL_TWO);
                        bExceptionExportHostsExceeded = true;
                        break;
                    }
                    noExportHostCnt++;
                }
                else if(exportThreads.Count < 1)
                {
					WriteToLog((VirtualMachine)null, VMsInBackupGroup.Count + " " + pendingThreadsVMsCnt + " idx: " + vmInd + " eThs: " + exportThreads.Count + " " + pendingThreads, LOGLEVEL_TWO);
                }
                else
                {
                    noExportHostCnt = 0;
                }

				if (vmInd < 0)
				{
					vmInd = 0;
				}
				// Once every VM has been tried, it waits 30 seconds and starts over at the first
				// VM.
				if (vmInd > VMsInBackupGroup.Count - 1)
				{ // Possible export host issues. Next iteration will fetch new export hosts
					Thread.Sleep(30000);
					vmInd = 0; // remove from while loop on reentry
				}
				vmInBackupGroup = VMsInBackupGroup[vmInd]; // re-fetch virtual machine (somehow it resides in the intersection of two vars

				// After a stop request, each pass removes one remaining VM with an error until the
				// list is empty.
				if (stopRequested)
				{
					eLog.AddError(vmInBackupGroup, "ERROR: Interruption by canceled backup (stop).");
					VMsInBackupGroup.Remove(vmInBackupGroup);
					continue;
				}

				// A VM carrying a retry request gets its earlier failed output cleared and a new
				// display start before it is tried again.
				if (vmInBackupGroup.VMretryRequested)
				{
					// Re-add VM as requested
					this.WriteToLog(vmInBackupGroup, "Retry detected: " + vmInBackupGroup.VMretryCount, LOGLEVEL_TWO);
					vmInBackupGroup.VMretryRequested = false; // retry check on vmInBackupGroup & vmInBackupGroup.VMretryCount
					// reset output for display
					eLog.CleanFailedPreviousOutput(vmInBackupGroup);
					eLog.AddDisplayStart(vmInBackupGroup, hostList);
					eLog.Add(vmInBackupGroup, 5, "Backup has been retried (" + vmInBackupGroup.VMretryCount + ")");
				}

				VirtualMachine VMtoBackup = null;
				try
				{
					// The VM details are fetched fresh for every attempt; any exception leaves
					// VMtoBackup null and fails the VM below.
					VMtoBackup = this.GetVirtualMachine(vmInBackupGroup);
				}
				catch { }

				if (VMtoBackup == null)
				{
					string message = string.Format("ERROR: Unable to get information about the virtual machine (" + vmInBackupGroup.Name + "). ");
					WriteToLog((VirtualMachine)null, message, System.Diagnostics.EventLogEntryType.Error, 0, true);

					eLog.Add(vmInBackupGroup, 2, string.Format("Unable to get information about the virtual machine."));
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Fetching VM details failed)", vmInBackupGroup.Value);

					VMsInBackupGroup.Remove(vmInBackupGroup);
					continue;
				}
				else if (VMtoBackup.Runtime != null && VMtoBackup.Runtime.connectionState != Vim25Api.VirtualMachineConnectionState.connected)
				{
					string message = string.Format(@"ERROR: VM is unaccessible, connectionState " + VMtoBackup.Runtime.connectionState + ". Export is skipped.");
					WriteToLog(VMtoBackup, message, System.Diagnostics.EventLogEntryType.Error, 0, true);
					eLog.Add(VMtoBackup, 2, message);
                    SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Unaccessible)", VMtoBackup.Value);
                    						
					VMsInBackupGroup.Remove(vmInBackupGroup); // don't add to result, has been added above on outer check									
					continue;
				}
				else if (numSetting != null && numSetting.Contains(VMsRun.Count))
				{ // skip
					eLog.Add(VMtoBackup, 2, string.Format("Skipped this VM due license limitations.", VMtoBackup.Name));                    
					WriteToLog(VMtoBackup, string.Format("ERROR: Skipped this VM due license limitations.", VMtoBackup.Name), System.Diagnostics.EventLogEntryType.Warning, 50, true);
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Skipped (Local DS-VDR License)", VMtoBackup.Value);

					VMsInBackupGroup.Remove(vmInBackupGroup);
					if (!VMsRun.Contains(vmInBackupGroup.Value))
						VMsRun.Add(vmInBackupGroup.Value, "");
					continue;
				}

				VirtualMachine vmTmp = VMtoBackup;
				// The timestamp (two-digit year, month, day, dash, hour, minute) is set on the
				// same object that is handed to the export thread.
				vmTmp.Timestamp = DateTime.Now.ToString("yyMMdd-HHmm");
				// Parameter list for ExportAndDisconnect: [0] is the VM, and [1] is the chosen
				// export host when one is found; with vCenter transfer it can stay at one element.
				List<object> vmsAndExportHost = new List<object>();
				vmsAndExportHost.Add(VMtoBackup);

				// With all slots busy nothing is dispatched this pass, and control falls through
				// to the inactivity timer.
				if (exportThreads.Count < exportHosts.Count * JobsPerExportHost)
				{
					try
					{
						bool blnTmp = false;

						// Maps the name of each export host valid for this VM to the number of
						// running threads that use it.
						Hashtable htHostsWithEThreads = new Hashtable();
						foreach (HostSystem h3 in exportHosts)
						{
							if (IsValidExportHost(h3, VMtoBackup, null))
							{
								if (!htHostsWithEThreads.Contains(h3.Name))
								{
									htHostsWithEThreads.Add(h3.Name, 0);
								}
								foreach (object t in exportThreads)
								{
									List<object> params2 = ((t as List<object>)[0] as List<object>);

									if (params2.Count > 1 && h3.Name == (params2[1] as HostSystem).Name)
									{
										htHostsWithEThreads[h3.Name] = int.Parse(htHostsWithEThreads[h3.Name].ToString()) + 1;
									}
								}
							}
						} // foreach export host

						// get first available host
						int eThreadCount = -1;
						// Finds the smallest thread count among valid hosts, or -1 if none is
						// valid; for example, counts {A: 2, B: 1} give 1, and any host at 0 gives
						// 0.
						foreach (System.Collections.DictionaryEntry dea in htHostsWithEThreads)
						{
							
							if (int.Parse(dea.Value.ToString()) == 0 ){
								eThreadCount = 0;
							}
							else if (int.Parse(dea.Value.ToString()) < eThreadCount || eThreadCount == -1)
							{
								eThreadCount = int.Parse(dea.Value.ToString());
							}
						} // foreach host without an export thread			

						// Disk space is only checked when every valid host is already busy;
						// CriticalVmSizeInGB is multiplied by 1024 * 1024 for the check, and on
						// failure the VM is passed over for now.
						if (eThreadCount > 0 && CriticalVmSizeInGB > 0)
						{
							if (!this.CheckDiskspace(this.GetDisksToExport(VMtoBackup), VMtoBackup, CriticalVmSizeInGB * 1024 * 1024, true))
							{
								vmInd++; // skip VM - not enough diskspace on backup server
								continue;
							}
						}

						// get eht host the first host with the minimum of export jobs
						foreach (HostSystem h3 in exportHosts)
						{
							// A host qualifies when it is valid, has a free job slot and carries
							// the minimum load found above; the first such host in exportHosts
							// order wins.
							if ( htHostsWithEThreads.Contains(h3.Name) && JobsPerExportHost > int.Parse(htHostsWithEThreads[h3.Name].ToString()) && int.Parse(htHostsWithEThreads[h3.Name].ToString()) <= eThreadCount)
							{
								// With ForceCurrentHost only the VM's own host is accepted, unless
								// the VM is incremental-compatible and has a base VM value.
								if (!ForceCurrentHost || (IsIncrementalCompatible(VMtoBackup) && !string.IsNullOrEmpty(VMtoBackup.BaseVMincBmorValue)) || h3.Id == VMtoBackup.Runtime.host.Value)
								{
									if (!SuppressIncrementalBackup && IsIncrementalCompatible(VMtoBackup) && !string.IsNullOrEmpty(VMtoBackup.BaseVMincBmorValue))
									{
										if (!IsIncrementalCompatibleESX(VMtoBackup, h3))
										{
											continue; // iterate over export hosts
										}
										// deploy proxies 
										DeployExportProxies(VMtoBackup);
										// host has to be available (that is not the case having proxies being on export hosts in a manual movotoring process)
										if (exportHosts.Find(delegate(HostSystem sC) { return sC.Id == VMtoBackup.Runtime.host.Value; }) != null && h3.Id != VMtoBackup.Runtime.host.Value)
										{ // vm host must be available as export host
											if (exportProxiesIncB.Find(delegate(VirtualMachine vP) { return vP.Runtime.host.Value == VMtoBackup.Runtime.host.Value; }) != null)
											{
												continue;
											}
										}
										// The proxy address of the candidate host is stored on the
										// VM; no free proxy means trying the next host.
										if (string.IsNullOrEmpty(VMtoBackup.ProxyIp = ProxyAvailable(h3)))
										{
											continue;
										}
									} // incremental incBChecks
								
									vmsAndExportHost.Add(h3);
									blnTmp = true;
									break;
								}
							}
						}
						// No host found, no vCenter transfer and nothing running, so waiting for a
						// free slot cannot help.
						if (!blnTmp && !useVCenterForTransfer && exportThreads.Count == 0)
						{
                            WriteToLog(VMtoBackup,  "ERROR: Could not detect a valid export host (parallel) for VM: " + VMtoBackup.Name + ". Skipping export.", System.Diagnostics.EventLogEntryType.Error, 17, true);
							// Incremental VMs without proxies are removed and marked run here; the
							// others keep their place for the retry check below.
							if (string.IsNullOrEmpty(vmInBackupGroup.VmIncBaseContainer) || !IsIncrementalCompatible(vmInBackupGroup))
							{
								eLog.Add(VMtoBackup, 2, "Could not detect a valid export host: " + VMtoBackup.NoValidExportHostCount);
							}
							else
							{
								eLog.Add(VMtoBackup, 2, "Could not detect a valid export host / proxy");
								if (!proxiesInitiated)
								{
									WriteToLog(VMtoBackup, "ERROR: Proxies not intitated.", LOGLEVEL_THREE);
								}
								else if (exportProxiesIncB == null || exportProxiesIncB.Count < 1)
								{
									eLog.Add(VMtoBackup, 2, string.Format("Skipped this VM due missing proxies (deploy failed)", VMtoBackup.Name));
									WriteToLog(VMtoBackup, string.Format("ERROR: Skipped this VM due missing proxies (deploy failed)", VMtoBackup.Name), System.Diagnostics.EventLogEntryType.Warning, 50, true);
									SetCustomField(CUST_FIELD_BACKUP_STATUS, "Skipped (missing proxy)", VMtoBackup.Value);
									VMsInBackupGroup.Remove(vmInBackupGroup);
									if (!VMsRun.Contains(vmInBackupGroup.Value))
										VMsRun.Add(vmInBackupGroup.Value, "");
								}
							}
                            foreach (HostSystem h3 in exportHosts)
                            {
                                if (htHostsWithEThreads.Contains(h3.Name))
                                {
									WriteToLog(VMtoBackup, VMtoBackup.Name + " host skipped: " + h3.Name, LOGLEVEL_THREE);
									WriteToLog(VMtoBackup, VMtoBackup.Name + " incB conditon: !suppress: " + !SuppressIncrementalBackup + " incIncBcomp: " + IsIncrementalCompatible(VMtoBackup) + " jobs: " + htHostsWithEThreads[h3.Name] + " hasBase: " + !string.IsNullOrEmpty(VMtoBackup.BaseVMincBmorValue) + " validHost: " + IsValidExportHost(h3, VMtoBackup, null), LOGLEVEL_THREE);
                                }
                            }

							// While the VM's NoValidExportHostCount is below 3, the scan restarts
							// from the first VM instead of failing it.
							if (VMtoBackup.NoValidExportHostCount < 3) 
							{
								vmInd = 0; // load vc params, reset counter, retry - potentialRetrys
								continue;
							}

							try
							{
								// Index 1 exists only if a host was chosen; otherwise the cast
								// throws and the stats are logged without a host.
								LogVmStats(VMtoBackup, (HostSystem)vmsAndExportHost[1]);
							}
							catch
							{
								LogVmStats(VMtoBackup, null);
							}

                            VMsInBackupGroup.Remove(vmInBackupGroup);
                            if (!VMsRun.Contains(vmInBackupGroup.Value))
                                VMsRun.Add(vmInBackupGroup.Value, "");

							continue;
						} // check for available export host
						// No host is free yet but threads are running, so the VM has to wait for a
						// slot.
						if (!blnTmp && !useVCenterForTransfer)
						{
							// A single VM left, nothing running and no snapshot taken yet means no
							// host can ever take it, so the loop ends.
							if(exportThreads.Count == 0 && VMsInBackupGroup.Count < 2 && pendingThreads < 0)
							{
								try
								{
									eLog.Add(VMsInBackupGroup[0], 2, "Could not detect valid export host. Stopped.");
								}
								catch
								{
									WriteToLog((VirtualMachine)null, "WARNING: Failed to log error when skipping VM on missing export host (runNow, single VM)", LOGLEVEL_TWO);
								}
								break;
							}

							Thread.Sleep(2000);

							if (HandleDanglingSshThreads) // handle
							{
								// The wait clock only grows while neither the thread count nor the
								// VM count changes; any change takes a new snapshot and restarts
								// it at zero.
								if (exportThreads.Count == pendingThreads && VMsInBackupGroup.Count == pendingThreadsVMsCnt)
								{
									tsThreadDuration = tsThreadDuration.Add(new TimeSpan(0, 0, 2));

									// Every pass adds 2 seconds; the first export thread is
									// dropped only once the wait passes both 30 minutes and the
									// size-based estimate.
									if (stopRequested || 
										(tsThreadDuration.TotalMinutes > 30 && 
										tsThreadDuration.TotalMinutes > biggestVMsizeInMB / 1024 / ThroughputGBmin))
									{
										if (stopRequested || exportThreads.Count < 1)
										{
											WriteToLog((VirtualMachine)null, "WARNING: > > > Thread-lock-Protection detected " + exportThreads.Count + " (" + tsThreadDuration.TotalMinutes + " min) threads not having completed (blocking exportThreads).", LOGLEVEL_TWO);
											break;
										}
										else
										{
											if (exportThreads.Count > 0)
											{
												WriteToLog((VirtualMachine)null, "WARNING: > > > Thread-lock-Protection detected " + exportThreads.Count + " (" + tsThreadDuration.TotalMinutes + " min): Dropped first export thread.", LOGLEVEL_TWO);
												try
												{
													eLog.AddError((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine), "Dangling ssh call detected. Dropped.");
													CommitAllSnapshots((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine)); // resolve snapshot issues
													if (!MsError.Contains((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine).Value))
													{
														MsError.Add((((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine).Value, ((exportThreads[0] as List<object>)[0] as List<object>)[0] as VirtualMachine);
													}
												}
												catch (Exception ex)
												{
													WriteToLog((VirtualMachine)null, "WARNING: Failed to parse exportThreads params on dangling thread lock detection: " + ex.ToString(), LOGLEVEL_THREE);
												}
												exportThreads.Remove(exportThreads[0]);
											}

											bDanglingThreads = true;
											vmInd = 0;
											continue;
										}
									}
								} 
								else
								{
									pendingThreads = exportThreads.Count;
									pendingThreadsVMsCnt = VMsInBackupGroup.Count;
									tsThreadDuration = new TimeSpan(0, 0, 0);
									vmInd++;
								}
							}
							else
							{
								vmInd++;
							}
							continue;
						} // no valid export host and additionally not using the VC for transfer
							{
								{
									{
										// VMsRunningBackup is locked while checked and updated, so
										// the check for another backup process and the
										// registration happen as one step.
										Hashtable htVMsRunningBackup = VMsRunningBackup;
										bool gotLock = false;
										try
										{
											Monitor.Enter(htVMsRunningBackup, ref gotLock);
											if (VMsRunningBackup.Contains(VMtoBackup.Value))
											{
												// A retried VM within VMretryCount keeps its
												// registration, leaves the group list and goes on to
												// export.
												if (VMtoBackup.VMretryCount > 0 && VMtoBackup.VMretryCount <= VMretryCount)
												{
													WriteToLog(VMtoBackup, "Removed VM from global sync list. Retry count exceeded: " + VMtoBackup.VMretryCount + ", " + VMretryCount, LOGLEVEL_THREE);
													VMsInBackupGroup.Remove(vmInBackupGroup);
												}
												else
												{
													// Counts how many VMs still in this group appear as
													// keys in VMsRunningBackup.
													int valsNotInBGList = 0;
													System.Collections.IDictionaryEnumerator e = VMsRunningBackup.GetEnumerator();

													foreach (VirtualMachine vmInBG in VMsInBackupGroup)
													{
														e.Reset();
														while (e.MoveNext())
														{
															if (e.Key.ToString() == vmInBG.Value)
															{
																valsNotInBGList++;
																break;
															}
														}
													}

													// remove VM if greater via loop
													if (valsNotInBGList < VMsInBackupGroup.Count)
													{
														WriteToLog(VMtoBackup, "INFO: Is in another backup process ('" + VMsRunningBackup[VMtoBackup.Value] + "'). Backup delayed.",
															System.Diagnostics.EventLogEntryType.Warning, 50, false);
														vmInd++;
													}
													else
													{
														eLog.Add(VMtoBackup, 2, string.Format("Is in another backup process. Backup is skipped.", VMtoBackup.Name));
														WriteToLog(VMtoBackup, string.Format("ERROR: The virtual machine {0} is in another backup process ('" + VMsRunningBackup[VMtoBackup.Value] + "'). Backup is skipped (par).", VMtoBackup.Name),
															System.Diagnostics.EventLogEntryType.Warning, 50, true);
														SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Processing)", VMtoBackup.Value);

														try
														{
															LogVmStats(VMtoBackup, (HostSystem)vmsAndExportHost[1]);
														}
														catch
														{
															LogVmStats(VMtoBackup, null);
														}

														
														VMsInBackupGroup.Remove(vmInBackupGroup);
														if (!VMsRun.Contains(vmInBackupGroup.Value))
															VMsRun.Add(vmInBackupGroup.Value, "");
													}
													// The continue inside try still runs finally, so the
													// lock is released.
													continue;
												} //VMretry (backupInProgress)
											}

											// only add if value isn't duplicate
											if (!VMsRunningBackup.Contains(VMtoBackup.Value))
											{
												VMsRunningBackup.Add(VMtoBackup.Value, _backupGroup);
											}
										}
										finally
										{
											if (gotLock) Monitor.Exit(htVMsRunningBackup);
										}
									}
								}

                                try
                                {
                                    LogVmStats(VMtoBackup, (HostSystem)vmsAndExportHost[1]);
                                }
                                catch
                                {
                                    LogVmStats(VMtoBackup, null);
                                }

								// no license lock check //
								Thread exportThread = new Thread(new ParameterizedThreadStart(this.ExportAndDisconnect));
								// The thread gets the parameter list built above, so its element
								// count tells it whether an export host was assigned.
								exportThread.Start(vmsAndExportHost);

								tsThreadDuration = new TimeSpan(0, 0, 0);

								// The VM leaves the work list once its thread has started; VMsRun
								// keeps it counted as handled.
								VMsInBackupGroup.Remove(vmInBackupGroup);
								if (!VMsRun.Contains(vmInBackupGroup.Value))
								{
									VMsRun.Add(vmInBackupGroup.Value, "");
								}
								// The scan restarts at the first VM, and the entry added next is
								// what DetectFinishedExportThread and the dangling checks inspect.
								vmInd = 0;
								List<object> ths = new List<object>();
								ths.Add(vmsAndExportHost);
								ths.Add(exportThread);
								exportThreads.Add(ths);

								// Waits 5 seconds before starting the next thread.
								Thread.Sleep(5000);
                            }
					}
					catch (Exception ex)
					{
                        eLog.Add(VMtoBackup, 2, "Failed to fetch export host");
						WriteToLog((VirtualMachine)null, "WARNING: Failed to check export host processing: " + ex.ToString(), LOGLEVEL_TWO);
                        // An out-of-memory failure requests a stop for the whole backup and leaves
                        // the dispatch loop.
                        if (ex.ToString().ToLower().Contains("outofmemoryexception"))
                        {
                            WriteToLog((VirtualMachine)null, "ERROR - - - - - OUT OF MEMORY - stopping backup now - - - - - - ", LOGLEVEL_TWO);
                            stopRequested = true;
                            break;
                        }
					}
				}

				// ts0 carries the time spent in the pending-thread wait of the previous pass, plus
				// 5 seconds for each pass that reaches here.
				ts0 = ts0.Add(new TimeSpan(0, 0, 5));
				if (ts0.Minutes == 10 || ts0.Minutes == 30 || ts0.Minutes == 45)
				{
					WriteToLog((VirtualMachine)null, "WARNING: Detected inactivity having VMs and no exportthreads (" + ts0.Minutes + " min)...", LOGLEVEL_THREE);
				}

				// Once ts0 reaches two hours the run is stopped and flagged as having dangling
				// threads.
				if (ts0.Hours > 1)
				{
					WriteToLog((VirtualMachine)null, "ERROR: -----> S T O P >>> Dangling-thread-Protection detected ...", LOGLEVEL_TWO);
					stopRequested = true;
					bDanglingThreads = true;
					break;
				}

				vmsAndExportHost = null;

				ts0 = new TimeSpan(0, 0, 0);
				// When the work list is empty but threads still run, it waits, because a finishing
				// thread can put a VM back for a retry.
				while (VMsInBackupGroup.Count == 0 && exportThreads.Count > 0)
				{
					DateTime dateT1 = DateTime.Now;
					WriteToLog((VirtualMachine)null, "RunBackup waiting for pending threads to cover possible retries (" + exportThreads.Count + ", " + ts0.TotalMinutes + ")...", LOGLEVEL_THREE);
					WaitForPendingBackupThreads(true);
					Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
					DateTime dateT2 = DateTime.Now;
					ts0 = ts0.Add(dateT2.Subtract(dateT1));

					if (VMsInBackupGroup.Count > 0)
					{
						WriteToLog((VirtualMachine)null, "RunBackup detected pending VM to (wait: " + ts0.TotalMinutes + " min) rerun...", LOGLEVEL_THREE);
						break;
					}
					// The timeout needs both 30 minutes and the size-based estimate times
					// waitMultiplier; on expiry tracking is cleared, but the threads themselves
					// are not stopped.
					if (stopRequested || (ts0.TotalMinutes > 30 && ts0.TotalMinutes > biggestVMsizeInMB / 1024 / ThroughputGBmin * waitMultiplier))
					{
						if (!stopRequested)
						{
							WriteToLog((VirtualMachine)null, "WARNING: > > > Thread-lock-Protection detected " + exportThreads.Count + ", " + ts0.TotalMinutes + " min threads not having completed (" + waitMultiplier + ").", LOGLEVEL_TWO);
						}
						exportThreads.Clear(); // otherwise? processing takes too long...

						bDanglingThreads = true;
						break;
					}
				}
			} // while VMsInBackupGroup >0

			vmInBackupGroup = null;
			WriteToLog((VirtualMachine)null, "Finished processing all VMs, waiting for VM export threads to finish...", LOGLEVEL_THREE);
			// Waits for the remaining export threads; forwarded threads are handled afterwards.
			WaitForPendingBackupThreads(false); // first wait for blocking, then for tracking thread
			ts0 = new TimeSpan(0, 0, 0);

			try
			{ // force export to finish, better wait too long than to cause a dang. thread
				WriteToLog((VirtualMachine)null, "Finished, waiting for forwarded VM export threads to finish...", LOGLEVEL_THREE);
				List<object> tmpThread = null;
				List<object> tmpThread2 = null;
				if (exportThreadsForwarded != null && exportThreadsForwarded.Count > 0)
				{
					// Each poll removes at most one finished forwarded thread, judged by its state
					// or IsAlive, and resets the timer on each removal.
					while (exportThreadsForwarded.Count > 0)
					{
						tmpThread2 = null;
						foreach (object o in exportThreadsForwarded)
						{
							tmpThread2 = o as List<object>;

							tmpThread = null;
							Thread thr = tmpThread2[1] as Thread;
							if(thr.ThreadState == System.Threading.ThreadState.Aborted ||
								thr.ThreadState == System.Threading.ThreadState.Stopped ||
							    !thr.IsAlive)
							{
								tmpThread = tmpThread2;
								break;
							}
						}

						if (tmpThread != null)
						{
							try
							{
								WriteToLog((VirtualMachine)null, "Detected finished forwarded export thread (" + ((tmpThread[0] as List<object>)[0] as VirtualMachine).Name + ", " + exportThreadsForwarded.Count + ")", LOGLEVEL_THREE);
							}
							catch
							{
								WriteToLog((VirtualMachine)null, "Detected finished forwarded export thread (" + exportThreadsForwarded.Count + ", det. VM failed)", LOGLEVEL_THREE);
							}
							exportThreadsForwarded.Remove(tmpThread);
							ts0 = new TimeSpan(0, 0, 0);
						}

						Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
						// Each poll is counted as 15 seconds, so the wait gives up after an hour
						// without a forwarded thread finishing.
						ts0 = ts0.Add(new TimeSpan(0, 0, 15));

						if (stopRequested || ts0.Hours > 0 || ts0.Minutes > 60)
						{
							if (!stopRequested)
							{
								WriteToLog((VirtualMachine)null, "WARNING: >>> Thread-lock-Protection detected " + exportThreadsForwarded.Count + " forwarded threads not having completed.", LOGLEVEL_TWO);
								try
								{
									foreach (object o in exportThreadsForwarded)
									{
										// Each VM still in a forwarded thread is marked with an
										// error because its snapshots may be left behind.
										eLog.AddError((((List<object>)o)[0] as List<object>)[0] as VirtualMachine, "Backup process interrupted. Please verify snapshots manually.");
									}
								}
								catch
								{
									WriteToLog((VirtualMachine)null, "ERROR: Failed to log error for jobs not having completed.", LOGLEVEL_TWO);
								}

							}

							bDanglingThreads = true;
							exportThreadsForwarded.Clear();
							break;
						}
					} // while forwarded threads
				}

			}
			catch (Exception ex)
			{
				WriteToLog((VirtualMachine)null, "Exception caught when waiting for forwarded export threads: " + ex.ToString(), LOGLEVEL_THREE);
			}

			// Clears the license skip list at the end of the run.
			numSetting = null;
		} // RunBackup
		#endregion
		}
} // eof ns
