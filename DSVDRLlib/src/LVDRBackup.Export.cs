/*
 * Runs the backup of one virtual machine from start to finish. It reads the VM and the export host
 * from the argument list and, in vCenter-transfer mode, first clones the VM onto the export host
 * and works on the clone. It then refreshes the VM, selects its disks, checks the host connection,
 * power state and free space, and takes a snapshot. From there it runs an incremental export, or
 * falls back to a full export into a timestamped backup directory, followed by vmx/vmsd rewriting,
 * vCenter registration and optional priming of the next incremental run. Most failures are logged
 * to eLog/Elog and the VM's custom fields, and then the method returns early.
 */
using Seldara.LVDR.DB;
using Seldara.LVDR.DB.LVDR_DataSetTableAdapters;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Web.Services.Protocols;
using Vim25Api;

namespace Seldara.LVDR
{
	public partial class LVDRBackup : LVDRVcCom
	{
        /// <summary>
        /// arg must be a List&lt;object&gt; holding the VirtualMachine at index 0 and the export
        /// HostSystem at index 1. Nearly every failure is reported through logs and custom fields
        /// and ends in a plain return. The SOAP faults rethrown during the session probe, and any
        /// exception outside the local try blocks, leave the method.
        /// </summary>
        protected void Export(object arg)
		{
			// The as cast gives null when arg is not a List<object>. The indexer below then
			// throws, and that catch logs error 177 and exits.
			List<object> args = arg as List<object>;
			VirtualMachine virtualMachine = null;
			try
			{
				// If args[0] exists but is not a VirtualMachine, as yields null without throwing,
				// so this catch only covers a missing list or element.
				virtualMachine = args[0] as VirtualMachine;
            }
			catch
			{
				WriteToLog(null, "ERROR: Failed to cast input arg to VirtualMachine. Skipping export...", EventLogEntryType.Error, 177, wlKickoffLog: true);
				return;
			}
			HostSystem exportHostSystem = null;
			try
			{
				// GetIp also runs inside this try, so a null host, a missing element or a failed
				// IP lookup all land in the catch below.
				exportHostSystem = (args[1] as HostSystem);
				virtualMachine.ExportHostIp = LVDRComponent.GetIp(exportHostSystem);
            }
			catch
			{
				// When transfer does not go through vCenter, a missing export host is fatal.
				// Otherwise the configured exportToHost is used, and ExportHostIp is left as it
				// was.
				if (!useVCenterForTransfer)
				{
					WriteToLog(virtualMachine, "ERROR: Failed to cast input arg to HostSystem. Skipping export...", EventLogEntryType.Error, 177, wlKickoffLog: true);
					eLog.Add(virtualMachine, 2, "Detection of export host failed");
					return;
				}
				exportHostSystem = exportToHost;
			}
			// This is reached with null when args[1] was null or not a HostSystem and GetIp did
			// not throw, or when exportToHost itself is null.
			if (exportHostSystem == null)
			{
				WriteToLog(virtualMachine, "ERROR: ESX host not specified, export is cancelled.", LOGLEVEL_TWO);
				Elog.Add(virtualMachine, 2, "ESX host not specified");
				return;
			}
			UpdateProgressThread(PROGRESS_STEP_0, virtualMachine, null);
			WriteToLog(virtualMachine, "\r\n\r\n" + string.Format("##################################################################\r\n\tThe virtual machine '{0}' is beginning the backup process (" + DateTime.Now.ToShortTimeString() + ").\r\n##################################################################\r\n\r\n", virtualMachine.Name), LOGLEVEL_TWO);
			WriteToLog(virtualMachine, "The virtual machine '" + virtualMachine.Name + "' is beginning the backup process. \r\nVersion: " + virtualMachine.Config.version, LOGLEVEL_TWO);
			// The product info may be unavailable on a partly loaded host object, so only a
			// warning is logged.
			try
			{
				WriteToLog(virtualMachine, "Export Host: " + exportHostSystem.Config.product.fullName + " - version: " + exportHostSystem.Config.product.version, LOGLEVEL_TWO);
			}
			catch
			{
				WriteToLog(virtualMachine, "WARNING: ESX version could not be detected", LOGLEVEL_TWO);
			}
			// Cancellation is checked only here. Once this point is passed, the method does not
			// look at stopRequested again.
			if (stopRequested)
			{
				WriteToLog(virtualMachine, "ERROR: Backup process was cancelled from vCenter", EventLogEntryType.Error, 123, wlKickoffLog: true);
				eLog.Add(virtualMachine, 2, "Backup process was cancelled from vCenter");
				return;
			}
			// vCenter-transfer mode clones the source VM to the export host through vCenter and
			// then backs up the clone, which is destroyed again at the end.
			if (useVCenterForTransfer)
			{
				if (AllowBackupOfVMmemory(virtualMachine))
				{
					WriteToLog(virtualMachine, "WARNING: Cannot backup memory for VMs with no shared storage", LOGLEVEL_TWO);
					virtualMachine.SkipMemoryBackup = true;
				}
				// skipSnapshotBackup is instance state and is not reset anywhere in this method,
				// so it stays set for later VMs handled by the same object.
				if (AllowBackupOfVMsHavingSnapshot)
				{
					WriteToLog(virtualMachine, "WARNING: Cannot backup snapshots for VMs with no shared storage", LOGLEVEL_TWO);
					skipSnapshotBackup = true;
				}
				Datastore datastore = null;
				WriteToLog(virtualMachine, "INFO: detecting no route to target host - cloning VM to target host before backup", LOGLEVEL_TWO);
				VirtualMachineCloneSpec spec = new VirtualMachineCloneSpec();
				spec.location = new VirtualMachineRelocateSpec();
				// The clone is placed on the datastore whose name equals BackupDatastore, so the
				// clone's files are written there.
				datastore = datastores.Find((Datastore ds_) => ds_.Name.Equals(BackupDatastore));
				spec.location.datastore = Datastore.GetMOref(datastore.Id);
				// The export host's Parent value is its compute resource. That resource's pool
				// becomes the clone's resource pool.
				spec.location.pool = computeResourceList.Find((ComputeResource crr) => crr.Id.Equals(exportHostSystem.Parent.Value)).ResourcePool;
				spec.location.host = HostSystem.GetMOref(exportHostSystem.Id);
				// The clone stays powered off and is a normal VM, not a template, so the snapshot
				// and export steps below can run on it.
				spec.powerOn = false;
				spec.template = false;
				ManagedObjectReference folder = null;
				if (folder == null)
				{
					// Only a folder with the temp folder name inside the export host's datacenter
					// counts. A folder of that name in another datacenter is ignored.
					VmFolder vmFolder = folderListFull.Find((VmFolder vf) => vf.Name == DEFAULT_VDR_TMP_VMFOLDER && IsInDatacenter(vf, FindDatacenter(exportHostSystem)));
					if (vmFolder != null)
					{
						folder = VmFolder.GetMOref(vmFolder.Id);
					}
				}
				if (folder == null)
				{
					// The folder is created on demand. If creation also yields null, the clone
					// goes into the datacenter's root VM folder instead.
					folder = CreateFolderInVC(FindDatacenter(exportHostSystem), DEFAULT_VDR_TMP_VMFOLDER, virtualMachine);
				}
				// create clone in target host using vcenter api
				ManagedObjectReference cloneTask = null;
				object[] cloneResult = null;
				if (folder != null)
				{
					cloneTask = GetVimVcenter(virtualMachine).CloneVM_Task(VirtualMachine.GetMOref(virtualMachine.Value), folder, virtualMachine.Name, spec);
				}
				else
				{
					cloneTask = GetVimVcenter(virtualMachine).CloneVM_Task(VirtualMachine.GetMOref(virtualMachine.Value), FindDatacenter(exportHostSystem).VMFolder, virtualMachine.Name, spec);
				}
				WriteToLog(virtualMachine, "INFO: cloning vm: " + virtualMachine.Name, LOGLEVEL_TWO);
				// The result array is read positionally: element 0 is the task state, element 1 an
				// optional LocalizedMethodFault, and element 2 the new VM's reference.
				cloneResult = WaitForValuesVC(virtualMachine, cloneTask);
				// A null result, an empty array or any state other than success aborts the backup.
				// No clone is left to destroy, because sourceVMCloned is still false.
				if (cloneResult == null || cloneResult.Length < 1 || !cloneResult[0].Equals(TaskInfoState.success))
				{
					LocalizedMethodFault cloneFault = (cloneResult != null && cloneResult.Length > 1) ? cloneResult[1] as LocalizedMethodFault : null;
					WriteToLog(virtualMachine, "ERROR: cloning vm: " + virtualMachine.Name + (cloneFault != null ? cloneFault.localizedMessage : string.Empty), LOGLEVEL_TWO);
					return;
				}
				WriteToLog(virtualMachine, "SUCCESS: cloning vm: " + virtualMachine.Name + " successful", LOGLEVEL_TWO);
				// The generations are read while virtualMachine still refers to the source VM,
				// before it is replaced by the clone.
				VMGenerations = getGenerations(virtualMachine);
				// Only the clone's reference value is set here. Config and Runtime are filled in
				// by the GetVirtualMachine refresh that follows.
				virtualMachine = new VirtualMachine(((ManagedObjectReference)cloneResult[2]).Value);
				// Two-digit year, month, day, a dash, then 24-hour hour and minute, so timestamps
				// sort lexically. This value names the backup directory used throughout the
				// method.
				virtualMachine.Timestamp = DateTime.Now.ToString("yyMMdd-HHmm");
				// This flag makes the cleanup near the end destroy the clone.
				sourceVMCloned = true;
			}
			try
			{
				// A full refresh is needed because later steps read Config, Runtime, the files and
				// the power state.
				virtualMachine = GetVirtualMachine(virtualMachine);
			}
			catch
			{
				WriteToLog(null, "WARNING: Failed to update VM config", EventLogEntryType.Error, 177, wlKickoffLog: true);
				// If refreshing the VM fails, this falls back to the original argument. After a
				// clone the clone reference is kept instead.
				if (!useVCenterForTransfer)
				{
					virtualMachine = args[0] as VirtualMachine;
				}
			}
			// currentDatacenterMap must hold this VM. The registration step later indexes it
			// directly to locate the backup VMX.
			if (!currentDatacenterMap.ContainsKey(virtualMachine))
			{
				Datacenter datacenter = FindDatacenter(exportHostSystem);
				if (datacenter == null)
				{
					WriteToLog(virtualMachine, "ERROR: cannot find target VM's datacenter", EventLogEntryType.Error, 123, wlKickoffLog: true);
					eLog.Add(virtualMachine, 2, "Cannot find target VM's datacenter");
					return;
				}
				AddDatacenterToMap(virtualMachine, datacenter);
			}
			bool duplicateFileNames = false;
			// An empty selection fails the backup before any snapshot exists, so there is nothing
			// to commit.
			List<Disk> disksToExport = GetDisksToExport(virtualMachine);
			if (disksToExport.Count == 0)
			{
				string warning = "WARNING: No disk(s) selected for backup";
				WriteToLog(virtualMachine, warning + "\r\n", EventLogEntryType.Warning, 0, wlKickoffLog: true);
				eLog.Add(virtualMachine, 5, "No disk(s) selected for backup");
				SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (No disks detected)", virtualMachine.Value);
				return;
			}
			WriteToLog(virtualMachine, "Selected disk(s) to backup: ", LOGLEVEL_TWO);
			foreach (Disk selectedDisk in disksToExport)
			{
				// Integer division truncates. For example, 41943040 KB gives 40, and 1572864 KB
				// (1.5 GB) gives 1.
				WriteToLog(virtualMachine, "- " + selectedDisk.Label + ", Size (GB): " + selectedDisk.CapacityInKB / 1024 / 1024, LOGLEVEL_TWO);
			}
			foreach (Disk checkedDisk in disksToExport)
			{
				// A disk is disabled when the backup group has a disabled element keyed
				// "<vmValue>__<diskKey>", for example "vm-42__2000". The one disk whose identifier
				// equals _backupDiskScsiBusUnit is the exception and stays enabled.
				if (dp.FindDisabledElements(_backupGroup, null, virtualMachine.Value + "__" + checkedDisk.Key).Length != 0 && LVDRVcCom.BuildDiskIdent(checkedDisk) != _backupDiskScsiBusUnit)
				{
					checkedDisk.Disabled = true;
				}
			}
			// Each enabled disk's file base names are compared with those of every later enabled
			// disk (k > i), so each pair is checked once. The first match sets the flag, and the
			// flag checks unwind the inner loops.
			for (int i = 0; i < disksToExport.Count; i++)
			{
				Disk disk = disksToExport[i];
				if (disk.Disabled)
				{
					continue;
				}
				// break only leaves the innermost loop, which is why each level re-checks
				// duplicateFileNames before doing more work.
				for (int j = 0; j < disk.DiskFiles.Count; j++)
				{
					if (duplicateFileNames)
					{
						break;
					}
					string baseName = FindFileBaseName(FindFilePath(disk.DiskFiles[j]));
					for (int k = i + 1; k < disksToExport.Count; k++)
					{
						if (duplicateFileNames)
						{
							break;
						}
						Disk otherDisk = disksToExport[k];
						if (otherDisk.Disabled)
						{
							continue;
						}
						for (int l = 0; l < otherDisk.DiskFiles.Count; l++)
						{
							if (duplicateFileNames)
							{
								break;
							}
							if (baseName == FindFileBaseName(FindFilePath(otherDisk.DiskFiles[l])))
							{
								duplicateFileNames = true;
								break;
							}
						}
					}
				}
			}
			WriteToLog(virtualMachine, "ESX hostname (export host): " + exportHostSystem.Name + ", ip = " + LVDRComponent.GetIp(exportHostSystem), LOGLEVEL_TWO);
			// The last-backup time and the running status are written before any snapshot, so a
			// later failure path overwrites only the status.
			SetCustomField(CUST_FIELD_LASTBACKUP, DateTime.Now.ToString(), virtualMachine.Value);
			SetCustomField(CUST_FIELD_BACKUP_STATUS, "Local DS-VDR Running ...", virtualMachine.Value);
			// The flag is only logged and reset. The export below runs the same way whether or not
			// duplicates were found.
			if (duplicateFileNames)
			{
				WriteToLog(virtualMachine, "Duplicate filenames detected...", LOGLEVEL_TWO);
				duplicateFileNames = false;
			}
			PrintTasksForVM(virtualMachine, virtualMachine);
			// The full snapshot tree is logged only when the VM already has more than one
			// snapshot. A failure to format it is not fatal.
			if (GetNumberOfSnapshots(virtualMachine) > 1)
			{
				try
				{
					WriteToLog(virtualMachine, SnapshotsFullInfo(virtualMachine), LOGLEVEL_TWO);
				}
				catch
				{
					WriteToLog(virtualMachine, "Failed to print snapshot-info.", LOGLEVEL_TWO);
				}
			}
			// This single timestamp is reused for the incremental export, for CommitSnapshotsStep
			// and for the last-successful-backup field.
			DateTime now = DateTime.Now;
			WriteToLog(virtualMachine, "Trying to connect to the ESX (export) host: " + exportHostSystem.Name, LOGLEVEL_TWO);
			// A null session means the login to the export host failed. A retry is considered only
			// when another export host exists to try.
			if (GetVim(virtualMachine, exportHostSystem) == null)
			{
				SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Login to host)", virtualMachine.Value);
				string message = $"ERROR: Unable to connect to ESX host {exportHostSystem.Name}.";
				WriteToLog(virtualMachine, message, EventLogEntryType.Error, 4, wlKickoffLog: true);
				eLog.Add(virtualMachine, 2, $"Unable to connect to ESX host {exportHostSystem.Name}");
				if (exportHosts.Count > 1)
				{
					CheckEnableRetry(virtualMachine);
				}
				return;
			}
			// Only poweredOff, poweredOn and suspended are accepted. Any other runtime state stops
			// the backup before a snapshot is made.
			if (virtualMachine.Runtime.powerState != VirtualMachinePowerState.poweredOff && virtualMachine.Runtime.powerState != VirtualMachinePowerState.poweredOn && virtualMachine.Runtime.powerState != VirtualMachinePowerState.suspended)
			{
				WriteToLog(virtualMachine, "ERROR: Current powerstate is not supported: " + virtualMachine.Runtime.powerState, EventLogEntryType.Error, 17, wlKickoffLog: true);
				return;
			}
			// A powered-off VM has no running memory to capture, so the memory file step is
			// skipped for this run.
			if (AllowBackupOfVMmemory(virtualMachine) && virtualMachine.Runtime.powerState == VirtualMachinePowerState.poweredOff)
			{
				WriteToLog(virtualMachine, "VM memory mode: disabled", LOGLEVEL_TWO);
				virtualMachine.SkipMemoryBackup = true;
			}
			// The datacenter reference is taken now and later handed to the Incremental helper.
			ManagedObjectReference m_dcMoref = Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id);
			long freeSpaceKb = 0L;
			WriteToLog(virtualMachine, "Trying to check available disk space...", LOGLEVEL_TWO);
			// A negative result means the free space could not be determined. That case is logged
			// as a warning, not treated as a failure.
			freeSpaceKb = FreeDiskSpaceOnTargetKb(exportHostSystem, virtualMachine);
			// With fail-safe rotation, space is checked now, before the snapshot, and old
			// generations are rotated only after a successful directory creation. Without it,
			// rotation and the space check both happen after the snapshot.
			if (failSafeRotation)
			{
				if (freeSpaceKb < 0)
				{
					WriteToLog(virtualMachine, "WARNING: Unable to check available disk space (all spec'ed disks) on " + BackupDir35(virtualMachine, virtualMachine.Timestamp) + ".", LOGLEVEL_TWO);
					eLog.Add(virtualMachine, 5, "Unable to check available disk space (all spec'ed disks) on " + BackupDir35(virtualMachine, virtualMachine.Timestamp) + ".\r\n");
				}
				else if (!CheckDiskspace(disksToExport, virtualMachine, freeSpaceKb))
				{
					eLog.Add(virtualMachine, 6, "\r\n\tStatus: ERROR\r\n");
					eLog.AddError(virtualMachine, "Local DS-VDR detected insufficient disk space.");
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Insufficient disk space)", virtualMachine.Value);
					return;
				}
			}
			// The vmx is copied before the snapshot changes it. This copy feeds both ExportFiles
			// and FixVmxFile later.
			string vmxCopy = CopyVmxBeforeSnapshot(exportHostSystem, virtualMachine, false);
			try
			{
				WriteToLog(virtualMachine, "VM-Powerstate: " + virtualMachine.Runtime.powerState + ", ConnectionState: " + virtualMachine.Runtime.connectionState, LOGLEVEL_TWO);
			}
			catch
			{
				WriteToLog(virtualMachine, "WARNING: Failed to detect powerstate.", LOGLEVEL_TWO);
			}
			try
			{
				if (!SuppressIncrementalBackup)
				{
					// Change block tracking is adjusted only when incremental backup is allowed.
					DisableEnableChangeBlockTracking(virtualMachine);
				}
				if (virtualMachine.Config != null && virtualMachine.Config.ftInfo != null)
				{
					WriteToLog(virtualMachine, "FaultTolerance mode VM detected, disabling FT now...", LOGLEVEL_TWO);
					try
					{
						// The host of the first secondary VM is recorded before FT is turned off.
						// If the cast or the lookup throws, the catch below only warns, and the
						// backup continues with FT still active.
						virtualMachine.FaultToleranceSecondaryVmHost = GetVirtualMachine(new VirtualMachine(((FaultTolerancePrimaryConfigInfo)(object)virtualMachine.Config.ftInfo).secondaries[0].Value)).Runtime.host;
						object[] ftTaskResult = WaitForValues(virtualMachine, _service.TurnOffFaultToleranceForVM_Task(VirtualMachine.GetMOref(virtualMachine.Value)), null);
						if (ftTaskResult != null && ftTaskResult.Length != 0 && ftTaskResult[0].Equals(TaskInfoState.success))
						{
							WriteToLog(virtualMachine, SUCCESS, LOGLEVEL_TWO);
							WriteToLog(virtualMachine, "FT VM set: " + virtualMachine.FaultToleranceSecondaryVmHost, LOGLEVEL_TWO);
						}
						else
						{
							// An FT turn-off task that completes without success aborts the backup
							// before any snapshot is taken.
							WriteToLog(virtualMachine, "ERROR: Failed to disable FT", LOGLEVEL_TWO);
							eLog.Add(virtualMachine, 2, "Failed to disable FT for the backup period. Skipped.");
							return;
						}
					}
					catch (Exception)
					{
						WriteToLog(virtualMachine, "WARNING: Failed to disable FT", LOGLEVEL_TWO);
					}
				}
				// checking disk backing modes
				bool disksSupported = true;
				// An RDM disk whose mode contains "independent", or a flat v2 disk whose mode is
				// not "persistent", blocks the whole VM. Other backing types pass this check.
				foreach (Disk backingDisk in disksToExport)
				{
					if (backingDisk.Backing is VirtualDiskRawDiskMappingVer1BackingInfo && ((VirtualDiskRawDiskMappingVer1BackingInfo)(object)backingDisk.Backing).diskMode.ToLower().Contains("independent"))
					{
						disksSupported = false;
						break;
					}
					if (backingDisk.Backing is VirtualDiskFlatVer2BackingInfo && ((VirtualDiskFlatVer2BackingInfo)(object)backingDisk.Backing).diskMode != "persistent")
					{
						disksSupported = false;
						break;
					}
				}
				if (!disksSupported)
				{
					string mess = "ERROR: Cannot backup VM with persistent/independent disks.";
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (VM with persistent/independent disks)", virtualMachine.Value);
					WriteToLog(virtualMachine, mess + "\r\n", LOGLEVEL_TWO);
					eLog.Add(virtualMachine, 2, "Cannot backup VM with persistent/independent disks");
					return;
				}
				// The table fetched before the snapshot is passed into the second fetch after it,
				// so both calls see the state on either side of snapshot creation.
				Hashtable vmsnFiles = new Hashtable();
				if (AllowBackupOfVMmemory(virtualMachine))
				{
					vmsnFiles = FetchVmsnFilesVcenter(virtualMachine, null);
				}
				if (disksSupported && !CreateSnapshot(virtualMachine, QuiescingEnabled))
				{
					string mess2 = "ERROR: Failed to create snapshot.";
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Create snapshot)", virtualMachine.Value);
					WriteToLog(virtualMachine, mess2 + "\r\n", LOGLEVEL_TWO);
					eLog.Add(virtualMachine, 2, "Failed to create snapshot");
					return;
				}
				if (AllowBackupOfVMmemory(virtualMachine))
				{
					vmsnFiles = FetchVmsnFilesVcenter(virtualMachine, vmsnFiles);
					if (vmsnFiles == null || vmsnFiles.Count < 0)
					{
						WriteToLog(virtualMachine, "WARNING: VM memory mode: Failed to fetch created .vmsn file", LOGLEVEL_TWO);
					}
					else
					{
						// Only the last key enumerated is kept. Hashtable enumeration order is
						// unspecified, so with several entries the chosen file depends on that
						// order.
						foreach (DictionaryEntry vmsnEntry in vmsnFiles)
						{
							virtualMachine.CurrentVmsnFileToBackup = vmsnEntry.Key.ToString();
						}
						WriteToLog(virtualMachine, "VM memory mode: Fetched .vmsn file containing current memory state (" + vmsnFiles.Count + "): " + virtualMachine.CurrentVmsnFileToBackup, LOGLEVEL_THREE);
					}
				}
			}
			catch (System.Net.WebException ex)
			{
				WriteToLog(virtualMachine, "ERROR: CreateSnapshot could not be finished within the expected time period. Backup process of VM " + virtualMachine.Name + " canceled.", EventLogEntryType.Error, 0, wlKickoffLog: true);
				WriteToLog(virtualMachine, ex.ToString(), LOGLEVEL_TWO);
				eLog.Add(virtualMachine, 2, "CreateSnapshot could not be finished within the expected time period (" + virtualMachine.Name + "). Backup process cancelled.");
				SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Create snapshot)", virtualMachine.Value);
				return;
			}
			UpdateProgressThread(PROGRESS_STEP_1, virtualMachine, null);
			if (virtualMachine.Config != null && !virtualMachine.Config.template)
			{
				// Change IDs are fetched only for non-template VMs with a loaded Config.
				FetchCurrentChangeId(virtualMachine, disksToExport);
			}
			WriteToLog(virtualMachine, "IncrementalSupport (VM): " + virtualMachine.SupportsIncrementalBackup + ", IsIncrementalCompatible (Host/VM): " + IsIncrementalCompatibleESX(virtualMachine, exportHostSystem) + ", Export proxies: " + exportProxiesIncB.Count, LOGLEVEL_THREE);
			if (!SuppressIncrementalBackup && IsIncrementalCompatible(virtualMachine))
			{
				virtualMachine.InitialIncrementalBackup = true;
				// The incremental path runs only when a base VM reference from an earlier full
				// backup exists. Otherwise the flag set above stays on, and a full backup follows.
				if (!string.IsNullOrEmpty(virtualMachine.BaseVMincBmorValue))
				{
					try
					{
						virtualMachine.InitBackupModeIncremental();
						if (AllowBackupOfVMmemory(virtualMachine))
						{
							// The directory is the vmx path cut at the last "/". For example,
							// "[ds1] web01/web01.vmx" becomes "[ds1] web01". Only the memory file
							// is exported.
							ExportFiles35(exportHostSystem, virtualMachine, new List<Disk>(), null, null, FetchFilesInDir(exportHostSystem, virtualMachine, virtualMachine.Config.files.vmPathName.Substring(0, virtualMachine.Config.files.vmPathName.LastIndexOf("/")), false), memoryFileOnly: true);
						}
						// On success the snapshot is committed, the DVS file is added and the
						// method ends. A false result falls through to a full backup that reuses
						// the snapshot already taken.
						if (ExportIncremental(virtualMachine, exportHostSystem, disksToExport, now))
						{
							if (!CommitAllSnapshots(virtualMachine))
							{
								WriteToLog(virtualMachine, "WARNING: Failed to commit snapshot.", EventLogEntryType.Warning, 0, wlKickoffLog: true);
								eLog.Add(virtualMachine, 5, "Failed to commit snapshot");
							}
							AddDVSFile(exportHostSystem, virtualMachine, virtualMachine.Timestamp);
							return;
						}
						WriteToLog(virtualMachine, "Full Backup forced by ExportIncremental.", LOGLEVEL_TWO);
					}
					catch (Exception ex)
					{
						if (!CommitAllSnapshots(virtualMachine))
						{
							WriteToLog(virtualMachine, "WARNING: Failed to commit snapshot (catch EI).", EventLogEntryType.Warning, 0, wlKickoffLog: true);
							eLog.Add(virtualMachine, 5, "Failed to commit snapshot (catch EI)");
						}
						WriteToLog(virtualMachine, "ERROR: Incremental export failed, exception caught: " + ex.ToString(), EventLogEntryType.Warning, 0, wlKickoffLog: true);
						return;
					}
				}
			}
			virtualMachine.InitBackupModeFull();
			// Without fail-safe rotation, old generations are rotated first, so the space they
			// free counts in the recheck.
			if (!failSafeRotation)
			{
				// rotate before disk space is checked
				RotateGenerations(exportHostSystem, virtualMachine);
				freeSpaceKb = FreeDiskSpaceOnTargetKb(exportHostSystem, virtualMachine);
				if (freeSpaceKb < 0)
				{
					WriteToLog(virtualMachine, "WARNING: Unable to check available disk space (all spec'ed disks) on '" + BackupDatastore + "'.", EventLogEntryType.Warning, 0, wlKickoffLog: false);
					eLog.Add(virtualMachine, 5, "Unable to check available disk space (all spec'ed disks) on '" + BackupDatastore + "'.\r\n");
				}
				else if (!CheckDiskspace(disksToExport, virtualMachine, freeSpaceKb))
				{
					eLog.Add(virtualMachine, 6, "\r\n\tStatus: ERROR\r\n");
					eLog.AddError(virtualMachine, "Local DS-VDR detected insufficient disk space.");
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Insufficient disk space)", virtualMachine.Value);
					try
					{
						// The VM is refreshed before committing, so the commit works on current
						// snapshot data. A vCenter timeout here is logged and the run still ends.
						GetVirtualMachine(virtualMachine);
						if (!CommitAllSnapshots(virtualMachine))
						{
							WriteToLog(virtualMachine, "WARNING: Failed to commit snapshot.", EventLogEntryType.Warning, 0, wlKickoffLog: true);
							eLog.Add(virtualMachine, 5, "Failed to commit snapshot");
						}
					}
					catch (System.Net.WebException)
					{
						WriteToLog(virtualMachine, "ERROR: CommitAllSnapshots (2) could not be finished within the expected time period. Backup process of VM " + virtualMachine.Name + " canceled.", EventLogEntryType.Error, 0, wlKickoffLog: true);
						eLog.Add(virtualMachine, 2, "CommitAllSnapshots (2) could not be finished within the expected time period. Backup process cancelled.");
					}
					return;
				}
			}
			List<Disk> exportedDisks = new List<Disk>();
			bool vmxFixed = false;
			bool backupDirCreated = false;
			// If the directory cannot be created, nothing is exported. The else branch then still
			// commits the snapshot.
			if (CreateTargetBackupDir(exportHostSystem, virtualMachine, virtualMachine.Timestamp, false))
			{
				backupDirCreated = true;
				WriteToLog(virtualMachine, "Trying to export files now...", LOGLEVEL_TWO);
				// ExportFiles returns the disks that were exported successfully. Comparing its
				// count with disksToExport is how a partial export is detected below.
				exportedDisks = ExportFiles(exportHostSystem, virtualMachine, disksToExport, vmxCopy, virtualMachine.Timestamp);
				// This outer try handles only WebException. SoapExceptions rethrown from the inner
				// catch leave Export.
				try
				{
					try
					{
						// This custom-field write also serves as a vCenter session probe. A "not
						// authenticated" SOAP fault triggers one reconnect; any other SOAP fault,
						// or a failed reconnect, is rethrown. A WebException commits the snapshot
						// and cancels the backup.
						SetCustomField(CUST_FIELD_BACKUP_STATUS, "Committing snapshot (vCenter connection)", virtualMachine.Value);
					}
					catch (System.Web.Services.Protocols.SoapException ex)
					{
						if (ex.Message.Contains("not authenticated"))
						{
							WriteToLog(virtualMachine, "Detected vCenter-session loss. Trying to reconnect.", LOGLEVEL_TWO);
							if (GetVimVcenter(virtualMachine) != null)
							{
								WriteToLog(virtualMachine, "INFO: Established new connection to vCenter.", LOGLEVEL_TWO);
								// After a reconnect the status is set to a failure text. A later
								// step may overwrite it with OK once disks have been exported.
								SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed. See log for details.", virtualMachine.Value);
							}
							else
							{
								// The fault is rethrown as a new SoapException with the same
								// message and code when the reconnect returns no session.
								throw new System.Web.Services.Protocols.SoapException(ex.Message, ex.Code);
							}
						}
						else
						{
							throw new System.Web.Services.Protocols.SoapException(ex.Message, ex.Code);
						}
					}
				}
				catch (System.Net.WebException ex)
				{
					WriteToLog(virtualMachine, "ERROR: SetCustomField (2) could not be finished within the expected time period (" + ex.Status + "). Backup process of VM " + virtualMachine.Name + " canceled.", EventLogEntryType.Error, 0, wlKickoffLog: true);
					eLog.Add(virtualMachine, 2, "SetCustomField (2) could not be finished within the expected time period. Backup process cancelled.");
					if (!CommitAllSnapshots(virtualMachine))
					{
						WriteToLog(virtualMachine, "WARNING: Failed to commit snapshot.", EventLogEntryType.Warning, 0, wlKickoffLog: true);
						eLog.Add(virtualMachine, 5, "Failed to commit snapshot");
					}
					return;
				}
				WriteToLog(virtualMachine, "Disks exported (succ): " + exportedDisks.Count + ", disks to export: " + disksToExport.Count + " (retry: " + virtualMachine.VMretryRequested + ")", LOGLEVEL_TWO);
				// The success fields are written only when the commit succeeded and every selected
				// disk was exported.
				if (!CommitSnapshotsStep(virtualMachine, now))
				{
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed to commit snapshot", virtualMachine.Value);
				}
				else if (exportedDisks.Count == disksToExport.Count)
				{
					SetCustomField(CUST_FIELD_LASTSUCCBACKUP, now.ToString(), virtualMachine.Value);
					SetCustomField(CUST_FIELD_LASTSUCCBACKUPGRP, _backupGroup, virtualMachine.Value);
				}
				// The new first generation is recorded only for a complete export. A partial
				// export never replaces the stored incremental base.
				if (exportedDisks.Count == disksToExport.Count)
				{
					try
					{
						if (!SuppressIncrementalBackup)
						{
							if (IsIncrementalCompatible(virtualMachine))
							{
								// #################################################
								// try to insert the new base vm into the database
								// backupGroup is key and the vmValue is in case of a 1st gen to be overwritten
								// #################################################
								// 1. Delete old 1st generation
								try
								{
									// The row keyed by the backup group and VM value is deleted
									// and saved first, so the new row added next does not clash
									// with it.
									dp.FillBackupGroupsVmIncBroot();
									if (dp.DataSet.BackupGroupVmIncBroot.FindBybackupGroupvmValue(_backupGroup, virtualMachine.Value) != null)
									{
										dp.DataSet.BackupGroupVmIncBroot.FindBybackupGroupvmValue(_backupGroup, virtualMachine.Value).Delete();
										dp.UpdateBackupVmIncBroot();
										dp.DataSet.BackupGroupVmIncBroot.AcceptChanges();
									}
								}
								catch (Exception ex)
								{
									WriteToLog(virtualMachine, "ERROR: Failed to update 1st gen: " + ex.ToString(), LOGLEVEL_THREE);
								}
								// 2. Add new 1st generation
								try
								{
									LVDR_DataSet.BackupGroupVmIncBrootRow backupGroupVmIncBrootRow = dp.DataSet.BackupGroupVmIncBroot.NewBackupGroupVmIncBrootRow();
									backupGroupVmIncBrootRow.backupGroup = _backupGroup;
									backupGroupVmIncBrootRow.vmValue = virtualMachine.Value;
									// The stored path is this run's backup directory, which later
									// runs read as the base location for incremental exports.
									backupGroupVmIncBrootRow.PathApiFormatted = BackupDir35(virtualMachine, virtualMachine.Timestamp);
									dp.DataSet.BackupGroupVmIncBroot.Rows.Add(backupGroupVmIncBrootRow);
									dp.UpdateBackupVmIncBroot();
									dp.DataSet.BackupGroupVmIncBroot.AcceptChanges();
								}
								catch (Exception ex)
								{
									WriteToLog(virtualMachine, "WARNING: Failed to add the current full backup to database. Renaming the backup group will result in a new full backup for the current VM.", LOGLEVEL_TWO);
									WriteToLog(virtualMachine, ex.ToString(), LOGLEVEL_THREE);
								}
							}
						}
						// The success flag is written even when incremental recording is skipped.
						// Any exception in this block is only logged as a warning.
						MarkExportSucc(exportHostSystem, virtualMachine, virtualMachine.Timestamp);
					}
					catch
					{
						WriteToLog(virtualMachine, "WARNING: Creating success-flag failed", EventLogEntryType.Warning, 17);
					}
				}
				else if (virtualMachine.VMretryCount > 0)
				{
					WriteToLog(virtualMachine, "Detected error on exporting disks and (previous) retry requests...", LOGLEVEL_THREE);
					if (VMsInBackupGroup.Contains(virtualMachine))
					{
						WriteToLog(virtualMachine, "Skipping further processing due a retry request...", LOGLEVEL_THREE);
						return;
					}
				}
				WriteToLog(virtualMachine, "Adjusting the vmx file of the export VM.", EventLogEntryType.Warning, 17);
				try
				{
					// Disabled flags are copied from the selected disks to the exported disks that
					// match on both disk key and controller key, so FixVmxFile sees which disks
					// were excluded.
					foreach (Disk exportedDisk in exportedDisks)
					{
						foreach (Disk selectedDisk in disksToExport)
						{
							if (selectedDisk.Key == exportedDisk.Key && exportedDisk.Controller.Key == selectedDisk.Controller.Key && selectedDisk.Disabled)
							{
								exportedDisk.Disabled = true;
							}
						}
					}
					vmxFixed = FixVmxFile(exportHostSystem, virtualMachine, exportedDisks, vmxCopy, virtualMachine.Timestamp);
					// The vmsd file is rewritten only when snapshots or memory are part of the
					// backup. The last argument tells it whether the VM was suspended.
					if (AllowBackupOfVMsHavingSnapshot || AllowBackupOfVMmemory(virtualMachine))
					{
						FixVmsdFile(exportHostSystem, virtualMachine, exportedDisks, virtualMachine.Timestamp, true, AllowBackupOfVMmemory(virtualMachine), virtualMachine.Runtime.powerState == VirtualMachinePowerState.suspended);
					}
					if (!IsEsx35compatible(exportHostSystem))
					{
						// on nfs store ensure that the target files are created with 777
						try
						{
							if (DatastoreList.Find((Datastore ddd) => ddd.Name == BackupDatastore).Summary.url.IndexOf("netfs://") == 0)
							{
								string output = "";
								string error = "";
								WriteToLog(virtualMachine, "chmod 777 " + BackupDirAgent(virtualMachine, virtualMachine.Timestamp) + "*", LOGLEVEL_TWO);
								// The directory is escaped for the shell, and the * is appended
								// outside the escaping so that it still expands to every file in
								// the directory.
								GetSSH(virtualMachine, exportHostSystem).SendCommand("chmod 777 " + EscapeCharsSSH(BackupDirAgent(virtualMachine, virtualMachine.Timestamp)) + "*", ref output, ref error);
								error = null;
								output = null;
							}
						}
						catch (Exception ex)
						{
							Elog.Add(virtualMachine, 5, "Failed to change permission on export files");
							WriteToLog(virtualMachine, "WARNING: Failed to change permission on export files.", EventLogEntryType.Warning, 17);
							WriteToLog(virtualMachine, ex.ToString(), LOGLEVEL_TWO);
						}
					}
				}
				catch (Exception ex)
				{
					WriteToLog(virtualMachine, ex.ToString(), LOGLEVEL_TWO);
				}
				// A failed vmx fix leaves vmxFixed false. The registration below then does
				// nothing, even though the status becomes OK once a disk was exported.
				if (!vmxFixed)
				{
					WriteToLog(virtualMachine, "WARNING: Adjusting the vmx file of the export VM failed. Skipping registration in VirtualCenter.", EventLogEntryType.Warning, 17, wlKickoffLog: true);
					eLog.Add(virtualMachine, 5, "Adjusting the vmx file of the export VM failed. Skipping registration in VirtualCenter.");
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Fix vmx file)", virtualMachine.Value);
				}
				UpdateProgressThread(PROGRESS_STEP_2, virtualMachine, null);
			}
			else
			{
				eLog.Add(virtualMachine, 2, "Failed to create target export directory.");
				WriteToLog(virtualMachine, "ERROR: Failed to create target export directory.", LOGLEVEL_TWO);
				// The snapshot is still committed. exportedDisks stays empty, so the branch below
				// logs that registration is skipped.
				CommitSnapshotsStep(virtualMachine, now);
			}
			WriteToLog(virtualMachine, "Disks exported: " + exportedDisks.Count + ", disks to export: " + disksToExport.Count, LOGLEVEL_TWO);
			if (exportedDisks.Count < 1)
			{
				WriteToLog(virtualMachine, "WARNING: Exporting disks failed. Registration in vCenter is skipped.", EventLogEntryType.Warning, 51, wlKickoffLog: true);
				eLog.Add(virtualMachine, 5, "Exporting disks failed. Registration in vCenter is skipped.");
			}
			else
			{
				// OK is set before registration. Registration failures below overwrite it with a
				// failure status.
				SetCustomField(CUST_FIELD_BACKUP_STATUS, "OK", virtualMachine.Value);
				try
				{
					if (vmxFixed)
					{
						if (virtualMachine.Config.template)
						{
							WriteToLog(virtualMachine, "This Virtual Machine is a template. Registration in VirtualCenter is skipped.", LOGLEVEL_TWO);
						}
						else
						{
							// Create VM on hosting ESX and make de-facto-host-registration (vim only)
							HostSystem destinationHostSystem = RegisterBackupVmUnregisterUnregisterExceedingBackups(GetVirtualMachine(virtualMachine), exportHostSystem, virtualMachine.Timestamp);
							if (destinationHostSystem == null)
							{
								eLog.Add(virtualMachine, 5, "Registration in vCenter failed.", virtualMachine.Name);
								SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Registration of backup)", virtualMachine.Value);
							}
							else if (!AllowBackupOfVMmemory(virtualMachine) && SuppressIncrementalBackup)
							{
								WriteToLog(virtualMachine, "Incremental backup disabled. Skipped to enable 1st generation.", LOGLEVEL_TWO);
							}
							else if (!AllowBackupOfVMmemory(virtualMachine) && !IsIncrementalCompatible(virtualMachine))
							{
								WriteToLog(virtualMachine, "VM is not incremental backup capable. Skipped to enable 1st generation.", LOGLEVEL_TWO);
							}
							else if (!AllowBackupOfVMmemory(virtualMachine) && !IsIncrementalCompatibleESX(virtualMachine, hostList.Find((HostSystem s_) => s_.Id == virtualMachine.Runtime.host.Value)))
							{
								WriteToLog(virtualMachine, "Hosting ESX is not incremental backup capable. Skipped to enable 1st generation.", LOGLEVEL_TWO);
							}
							else
							{
								// 1. Get vmRef-Id ('VMIN' inside vmx) for 1st generation
								ManagedObjectReference baseVmRef = GetVimVcenter(virtualMachine).FindByDatastorePath(GetVimVcenter(virtualMachine).RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex, Datacenter.GetMOref(currentDatacenterMap[virtualMachine].Id), BackupDir35(virtualMachine, virtualMachine.Timestamp) + FindFileName(virtualMachine.Config.files.vmPathName));
								// 2. Init incremental backup by adding some settings into database
								Incremental incremental = null;
								VirtualMachine vmIncbase = null;
								if (baseVmRef != null && !string.IsNullOrEmpty(baseVmRef.Value))
								{
									// These values are what the next run reads to choose the
									// incremental path.
									virtualMachine.BaseVMincBmorValue = baseVmRef.Value;
									virtualMachine.VmIncBaseContainer = BackupDir35(virtualMachine, virtualMachine.Timestamp);
									vmIncbase = FetchIncrementalBaseVMfromVcenter(virtualMachine);
								}

								if (vmIncbase != null)
								{
									try
									{
										// The connection to the destination host is tried twice
										// before the priming step is abandoned.
										if (GetVim(virtualMachine, destinationHostSystem) == null && GetVim(virtualMachine, destinationHostSystem) == null)
										{
											WriteToLog(virtualMachine, "WARNING: Failed to establish webservice connection to target ESX host.", EventLogEntryType.Error, 0, wlKickoffLog: true);
											eLog.Add(virtualMachine, 5, "Failed to establish webservice connection to target ESX host.");
											return;
										}
										List<Disk> incrementalDisks = new List<Disk>();
										// Only enabled disks are primed, and flat v2 disks in
										// non-persistent modes are excluded, as in the earlier
										// backing check.
										foreach (Disk candidateDisk in disksToExport)
										{
											if ((candidateDisk.Backing is VirtualDiskFlatVer2BackingInfo && ((VirtualDiskFlatVer2BackingInfo)(object)candidateDisk.Backing).diskMode != "persistent") || candidateDisk.Disabled)
											{
												continue;
											}
											incrementalDisks.Add(candidateDisk);
										}
										// The source side is the VM's current runtime host, and
										// the target side is the export host plus the destination
										// host returned by registration.
										incremental = new Incremental(mainTimestamp, virtualMachine, LVDRComponent.GetIp(hostList.Find((HostSystem s_) => s_.Id == virtualMachine.Runtime.host.Value)), LVDRComponent.GetIp(exportHostSystem), hostList.Find((HostSystem s_) => s_.Id == virtualMachine.Runtime.host.Value), destinationHostSystem, dp, _backupGroup, incrementalDisks, _fullLogPath, _fullLogPathTemp, null, null, null, null, m_dcMoref, GetVimVcenter(virtualMachine));
										WriteToLog(virtualMachine, "INFO: vmIncBase details: mor=" + baseVmRef + " vmxPath: " + vmIncbase.Config.files.vmPathName, LOGLEVEL_TWO);
										// Source and target must both initialise before the
										// protection snapshot is created. The DVS file is added on
										// both branches.
										if (incremental.InitSource(null) && incremental.InitTarget(vmIncbase) && IsIncrementalCompatible(virtualMachine))
										{
											if (!incremental.CreateProtectionSnapshot())
											{
												WriteToLog(virtualMachine, "WARNING: Failed to enable incremental backup.", EventLogEntryType.Error, 0, wlKickoffLog: true);
												eLog.Add(virtualMachine, 5, "Failed to enable incremental backup.");
											}
											AddDVSFile(destinationHostSystem, virtualMachine, virtualMachine.Timestamp);
										}
										else
										{
											AddDVSFile(destinationHostSystem, virtualMachine, virtualMachine.Timestamp);
											WriteToLog(virtualMachine, "WARNING: Failed to enable incremental backup (initTarget).", EventLogEntryType.Error, 0, wlKickoffLog: true);
											eLog.Add(virtualMachine, 5, "Failed to enable incremental backup (initTarget).");
										}
									}
									catch (Exception)
									{
									}
									finally
									{
										// Temp files are deleted whenever the helper was
										// constructed, including after an exception.
										if (incremental != null)
										{
											incremental.DeleteTempFiles();
										}
									}
								}
								else
								{
									WriteToLog(virtualMachine, "WARNING: Failed to fetch incremental base generation (register/log)", LOGLEVEL_TWO);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					WriteToLog(virtualMachine, "Register Export Exception: " + ex.ToString(), LOGLEVEL_TWO);
					WriteToLog(virtualMachine, "WARNING: Exception caught when registering backup in VC.", EventLogEntryType.Warning, 0, wlKickoffLog: true);
					eLog.Add(virtualMachine, 5, "Exception caught when registering backup in VC.");
					SetCustomField(CUST_FIELD_BACKUP_STATUS, "Failed (Registration of backup)", virtualMachine.Value);
				}
			}
			// Fail-safe rotation runs only after a backup directory was created, so old
			// generations are not rotated away by a run that produced nothing.
			if (backupDirCreated && failSafeRotation)
			{
				RotateGenerationsFailsafe(exportHostSystem, virtualMachine);
			}
			try
			{
				WriteToLog(virtualMachine, "Trying to delete the source vmx.orig file '" + virtualMachine.Config.files.vmPathName + ".orig'", LOGLEVEL_TWO);
				// The .orig copy next to the source vmx is removed through vCenter. A failure here
				// is only logged.
				DeleteFileVcenter(virtualMachine, virtualMachine.Config.files.vmPathName + ".orig", Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id), false);
			}
			catch (Exception ex)
			{
				WriteToLog(virtualMachine, "INFO: Failed to delete the source vmx.orig file", LOGLEVEL_TWO);
				WriteToLog(virtualMachine, ex.ToString(), LOGLEVEL_TWO);
			}
			try
			{
				if (useVCenterForTransfer && sourceVMCloned)
				{
					// The temporary clone is removed only when this run created it. The destroy
					// task is started but not waited for.
					GetVimVcenter(virtualMachine).Destroy_Task(VirtualMachine.GetMOref(virtualMachine.Value));
				}
			}
			catch (Exception ex)
			{
				WriteToLog(virtualMachine, "WARNING: Failed to delete temporary clone VM, please clean it up manually", LOGLEVEL_TWO);
				WriteToLog(virtualMachine, ex.ToString(), LOGLEVEL_TWO);
			}
			// The DVS file is written on every path that reaches the end, after cleanup and before
			// the closing log entry.
			AddDVSFile(exportHostSystem, virtualMachine, virtualMachine.Timestamp);
			eLog.Add(virtualMachine, 0, $"Finished backing up the virtual machine {virtualMachine.Name}.");
		}
	}
}
