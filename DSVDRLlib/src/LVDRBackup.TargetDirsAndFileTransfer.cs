/*
 * Copies a virtual machine's backup data to the backup target and records the outcome.
 * ExportFilesAgent runs shell commands over SSH on the ESX host: cp for configuration files,
 * vmkfstools for each disk, and chown on every file it copies. It returns the disks that belong in
 * the backup record. Before an export, CreateTargetBackupDir builds the target directory, and
 * MarkExportSucc later creates the success marker directory. Each of these picks either the
 * vCenter file-manager route (when IsEsx35compatible is true) or the SSH route. MarkExportSucc
 * also uploads a timestamp file, and UploadFile and DownloadFile move single files through the
 * datastore "/folder" HTTP endpoint using the session cookie of the open Vim connection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Vim25Api;
using SshLib;

namespace Seldara.LVDR
{
    /// <summary>
    /// Backup class
    /// </summary>
    public partial class LVDRBackup : LVDRVcCom
    {
        #region Methods

        #region Backup methods

        /// <summary>
        /// Export all files corresponding include list(only for agent communication)
        /// </summary>
        /// <param name="hs">The host</param>
        /// <param name="v">The v.</param>
        /// <param name="diskListBackup">The disk list backup.</param>
        /// <param name="origExtens">The orig extens.</param>
        /// <param name="vmtimestamp">The vmtimestamp.</param>
        /// <param name="dataTableBlocks">The table of files of the virtual machine.</param>
        /// <returns></returns>
        protected List<Disk> ExportFilesAgent(HostSystem hs, VirtualMachine v, List<Disk> diskListBackup, string origExtens, string vmtimestamp, DataTable dataTableBlocks)
        {
            // A missing VM or host returns null rather than an empty list, so callers must tell
            // "not attempted" apart from "nothing succeeded".
            if (v == null)
            {
                return null;
            }
            if (hs == null)
            {
                return null;
            }

            // The configuration file name is taken from the VM's vmx path with origExtens
            // appended, so it can point at a saved ".orig" copy instead of the live file.
            string vmxFilename = FindFileName(v.Config.files.vmPathName + origExtens);

            // Collects the disks to put in the backup record: skipped disabled or non-persistent
            // disks with an empty file list, and exported disks with their new backup path.
            List<Disk> diskListBackupSuccessOnly = new List<Disk>();
            int ret = -1;
            // Absolute host path to the VM's folder; the next line keeps everything up to and
            // including the last "/" so that file names can be appended directly.
            string vmParent = VMFS_VOLUMES_DIR + SourceDatastore(v) + "/" + FindFilePath(v.Config.files.vmPathName);
            vmParent = vmParent.Substring(0, vmParent.LastIndexOf("/") + 1);

            string strInfo = "";
            string strErr = "";
            string themPer = "-p ";
            try
            {
                // If no datastore matches BackupDatastore, Find returns null, the dereference
                // throws, the empty catch swallows it, and "-p" is kept.
                if (DatastoreList.Find(ddd => ddd.Name == BackupDatastore).Summary.url.IndexOf("netfs://") == 0)
                    themPer = "";

            }
            catch { }

            // The command prefix is rebuilt on each pass of the loop below, because each pass
            // appends its own source and target to it.
            string cpFiles = "cp " + themPer + EscapeCharsSSH(vmParent);

            string fileName = "";
            if (dataTableBlocks != null)
            {
                for (int i = 0; i < singleFilesToCopy.Length; i++)
                {
                    strInfo = "";
                    strErr = "";

                    cpFiles = "cp " + themPer + EscapeCharsSSH(vmParent);
				    // Skips any extension that no row of the file table ends with, so only files
				    // that actually exist are copied. A LIKE pattern of "%.vmsd" matches a dir
				    // value such as "vm/vm.vmsd".
				    if (dataTableBlocks.Select("dir LIKE '%" + singleFilesToCopy[i] + "'").Length < 1)
					    continue;
					    
				    // Special cases
				    switch (singleFilesToCopy[i])
				    {
					    // Both vmx variants use the name derived from the VM's path rather than a
					    // row of the table.
					    case ".vmx":
						    fileName = vmxFilename;
						    break;
					    case ".vmx.orig":
                            fileName = vmxFilename;
						    break;
					    case ".vmsd":
						    // The first matching row's DTA_COL_DIR value becomes the file name.
						    // This assumes one such file per VM.
						    fileName = dataTableBlocks.Select("dir LIKE '%" + singleFilesToCopy[i] + "'")[0][DTA_COL_DIR].ToString();
						    break;
					    case ".vmxf":
						    fileName = dataTableBlocks.Select("dir LIKE '%" + singleFilesToCopy[i] + "'")[0][DTA_COL_DIR].ToString();
						    break;
					    case ".vmss":
						    fileName = dataTableBlocks.Select("dir LIKE '%" + singleFilesToCopy[i] + "'")[0][DTA_COL_DIR].ToString();
						    // A suspend image is not copied when a .vswap file is listed. The
						    // continue moves on to the next extension, not out of the switch.
						    if (dataTableBlocks.Select("dir LIKE '%.vswap'").Length > 0)
						    {
							    WriteToLog(v, "Export of suspend file is skipped to existing .vswap file.", LOGLEVEL_TWO);
							    continue;
						    }
						    break;
					    case ".vmtx":
					    	fileName = dataTableBlocks.Select("dir LIKE '%" + singleFilesToCopy[i] + "'")[0][DTA_COL_DIR].ToString();
						    break;
					    // Any extension in singleFilesToCopy without a case here is ignored.
					    default:
						    continue;
				    }

				    // The target name can differ from the source: a copied ".vmx.orig" is stored
				    // under the plain ".vmx" name.
				    string fileNameBackup = fileName;
				
				    // Cuts from ".orig" to the end. For example, "vm.vmx.orig" becomes "vm.vmx" in
				    // the backup directory.
				    if (singleFilesToCopy[i] == ".vmx" && fileNameBackup.Contains(".orig"))
					    fileNameBackup = fileNameBackup.Substring(0, fileNameBackup.IndexOf(".orig"));
				
				    // The source is vmParent plus the file name, and the destination is the per-VM
				    // backup directory plus the target name. Both parts are escaped separately for
				    // the remote shell.
				    cpFiles = cpFiles + EscapeCharsSSH(fileName) + " " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + fileNameBackup);
				
				    WriteToLog(v, "Exporting file: " + vmParent + fileName, LOGLEVEL_TWO);
				    WriteToLog(v, "Exporting file command: '" + cpFiles + "'", LOGLEVEL_TWO);
				
				    try
				    {
					    // A non-zero exit status is only logged. Configuration files never go into
					    // the returned list, so a failed copy does not stop the disk export.
					    ret = GetSSH(v, hs).SendCommand(cpFiles, ref strInfo, ref strErr);
					    if (ret != 0)
					    {
                            string msg = "WARNING: Export failed. ";
                            eLog.Add(v, 5, "Copy failed for file: " + fileName);
                            WriteToLog(v, msg, EventLogEntryType.Warning, 12, singleFilesToCopy[i] != ".nvram");
						    WriteToLog(v, "Export failed: " + strInfo + "\r\nstdErr: " + strErr, LOGLEVEL_TWO);
					    }
					    else
					    {
						    WriteToLog(v, "SUCCESS: Exported file: " + fileName, LOGLEVEL_TWO);

	                        // Ownership of the copied file is set to root. A failure here only
	                        // logs a warning and leaves the copy in place.
	                        try
	                        {
	                            WriteToLog(v, "Changing file ownership: " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + fileNameBackup), EventLogEntryType.Information, 12, false);
	                            int tmpR = GetSSH(v, hs).SendCommand("chown root:root " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + fileNameBackup), ref strInfo, ref strErr);
	                            if (tmpR != 0)
	                            {
	                                WriteToLog(v, "WARNING: Failed", LOGLEVEL_TWO);
	                            }
	                        }
	                        catch
	                        {
	                            WriteToLog(v, "WARNING: Error when changing ownership of file", LOGLEVEL_TWO);
	                        }
	                    }
				    }
				    catch (Exception ex)
				    {
				        WriteToLog(v, "WARNING: Catched Exception when export files.", LOGLEVEL_TWO);
					    WriteToLog(v, ex.ToString(), LOGLEVEL_THREE);
				    }
			    }
            }
            
            // The output buffers are cleared so that text from the file copies does not mix into
            // later command output.
            strInfo = "";
		    strErr = "";

            // have to use a dir that is persistent and for a longer time
            try
            {
                // The parent log directory is created first because the per-group mkdir below has
                // no "-p". Errors, such as the directory already existing, are ignored.
                GetSSH(v, hs).SendCommand("mkdir /var/log/lvdr/", ref strInfo, ref strErr);
            }
            catch { }
		    // Per-backup-group folder for vmkfstools output. It lives on the host, outside the
		    // backup target.
		    string logPath = "/var/log/lvdr/" + this._backupGroup + "/";
		    
            cpFiles = "mkdir " + EscapeCharsSSH(logPath);
		    try
		    {
			    ret = GetSSH(v, hs).SendCommand(cpFiles, ref strInfo, ref strErr);
		    }
		    catch { }

            // diskCounter counts every entry in diskListBackup, including disabled and skipped
            // ones, so it matches the "Hard Disk N" numbering in the logs.
            int diskCounter = 0;
		    StringCollection flatDiskFileCollectionOriginal = null;
            DateTime startTime;
		    foreach (Disk disk in diskListBackup)
		    {
			    // A fresh collection for each disk, because each Disk object added to the result
			    // keeps a reference to its own list.
			    flatDiskFileCollectionOriginal = new StringCollection();
                startTime = System.DateTime.Now;
                diskCounter++;
			    if (disk.Disabled)
			    {
				    // Disabled disks stay in the result with an empty file list, so they still
				    // appear in the backup record without any data.
				    LogDisabledDisk(v, disk, diskCounter);
                    diskListBackupSuccessOnly.Add(new Disk(disk.Label, disk.DiskNodeIndexVmsd, disk.Key, disk.UnitNumber, disk.Controller, 
                        flatDiskFileCollectionOriginal, disk.Backing, disk.Summary, disk.CapacityInKB));
			    }
			    else if (disk.Backing is VirtualDiskFlatVer2BackingInfo && ((VirtualDiskFlatVer2BackingInfo)disk.Backing).diskMode != "persistent")
			    {
				    LogDisabledDisk(v, disk, diskCounter);
                    diskListBackupSuccessOnly.Add(new Disk(disk.Label, disk.DiskNodeIndexVmsd, disk.Key, disk.UnitNumber, disk.Controller, 
                        flatDiskFileCollectionOriginal, disk.Backing, disk.Summary, disk.CapacityInKB));
			    }
			    else
			    {
				    // A disk with no backing files is left out of the result entirely and logged
				    // as an error.
				    if (disk.DiskFiles.Count < 1)
				    {
					    WriteToLog(v, "WARNING: No diskfiles detected for current disk. Skipping harddisk " + diskCounter + ".", LOGLEVEL_TWO);
					    eLog.Add(v, 2, "No diskfiles detected for harddisk " + diskCounter + ".");
					    continue;
				    }

				    // In first-disk-only mode the loop stops at the second entry of the list.
				    // Because the counter includes disabled disks, this stops even when the first
				    // entry was disabled.
				    if (_virtualMachinesInBackupGroupBySmartElement.Contains(v.Value) && bFirstDiskOnly)
				    {
					    if (diskCounter > 1)
					    {
						    WriteToLog(v, "First Disk Only detected. Skipping possibly other disks.", LOGLEVEL_TWO);
						    break;
					    }
				    }

				    // When a single disk identifier is configured, every other disk is skipped and
				    // left out of the result.
				    if (!(String.IsNullOrEmpty(_backupDiskScsiBusUnit)) && BuildDiskIdent(disk) != _backupDiskScsiBusUnit)
				    {
					    continue;
				    }

				    eLog.Add(v, 6, "\r\n\tHard Disk " + diskCounter + "\r\n\tPath: " + disk.DiskFiles[0] + "\r\n\tSize: " + LVDRComponent.ConvertKbToGB(disk.CapacityInKB) + " GB");
                    // -1 marks an unknown free-space value. It stays -1 when the query throws, and
                    // then the disk is exported without a size check.
                    long freeDiskSpaceOnTargetKb = -1;
                    try
				    {
					    freeDiskSpaceOnTargetKb = FreeDiskSpaceOnTargetKb(v);
				    }
				    catch
				    {
					    string warningUnableToCheckDiskSpace = "WARNING: Unable to check available disk space on " +
										       BackupDatastore + ".\r\n";
					    WriteToLog(v, warningUnableToCheckDiskSpace, LOGLEVEL_TWO);
				    }

				    if (freeDiskSpaceOnTargetKb >= 0)
				    {
					    // This compares the full provisioned capacity with the free space, both in
					    // KB. For example, 20971520 KB needed against 10485760 KB free fails the
					    // check.
					    if (disk.CapacityInKB > freeDiskSpaceOnTargetKb)
					    {
						    string errMessage = "ERROR: The amount of free disk space of the target datastore is " +
										"insufficient to store a backup of the disk labeled '" + disk.Label + "'. ";
						    errMessage += "The amount of free disk space is " + freeDiskSpaceOnTargetKb.ToString() + " kB.\r\n";
						    WriteToLog(v, errMessage + "\r\n", LOGLEVEL_TWO);
						    // Only with the check enabled is the disk skipped. Otherwise the error
						    // is logged and the export is still attempted.
						    if (DiskSpaceCheckEnabled)
						    {
							    eLog.Add(v, 2, "The amount of free disk space of the target datastore is " +
										     "insufficient to store a backup of the disk labeled '" + disk.Label +
										     "'. The amount of free disk space is " + freeDiskSpaceOnTargetKb.ToString()
										     + " kB (" + BackupDatastore + ")");
							    eLog.Add(v, 6, "\r\n\tStatus: ERROR\r\n");
							    continue;
						    }
						    else
						    {
							    WriteToLog(v, "Diskspace check disabled", LOGLEVEL_TWO);
						    }
					    }
				    }
				    else
				    {
					    string warningUnableToCheckDiskSpace =
						    "WARNING: Unable to check available disk space (no space) on " +
						    BackupDatastore + ".\r\n";
					    WriteToLog(v, warningUnableToCheckDiskSpace, LOGLEVEL_TWO);
					    eLog.Add(v, 5, "Unable to check available disk space (no space) on " + BackupDatastore);
				    }

				    // Only the first backing file is the export source; vmkfstools reads the disk
				    // from that descriptor.
				    string sourceVHDPath = disk.DiskFiles[0];
				    WriteToLog(v, "Beginning export of the virtual disk " + sourceVHDPath + " of the disk '" +
							     disk.Label + "'", LOGLEVEL_TWO);
				    string sourceDataStore = LVDRComponent.FindDatastoreName(sourceVHDPath);
				    // A trailing "/" is removed because a "/" is inserted again between the URL
				    // and the file path below.
				    string sourceVhdUrl = FindDataStoreUrl(v, sourceDataStore).TrimEnd(new[] { '/' });
				    string sourceFilePath = FindFilePath(sourceVHDPath);

				    string targetVmdk = BuildTargetVmdkName(v, sourceFilePath, disk);
				    strInfo = "";
				    strErr = "";
				    sourceVhdUrl = EscapeCharsSSH(sourceVhdUrl);
				    sourceFilePath = EscapeCharsSSH(sourceFilePath);

                    // "thick" runs vmkfstools -i without -d, using the tool's default format; any
                    // other value is passed lower-cased as the -d disk format, for example "Thin"
                    // gives "-d thin".
                    if (exportFormat.ToLower() == "thick")
                        cpFiles = "vmkfstools -i " + sourceVhdUrl + "/" + sourceFilePath + " " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + FindFileName(targetVmdk));
                    else
                        cpFiles = "vmkfstools -d " + exportFormat.ToLower() + " -i " + sourceVhdUrl + "/" + sourceFilePath + " " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + FindFileName(targetVmdk));

				    // One log file per disk, named after the VM, the timestamp and the target
				    // vmdk. It receives the command's stdout, and its content is printed at the
				    // end of this iteration.
				    string logFile = logPath + v.Name + "_" + vmtimestamp + "_" + FindFileName(targetVmdk) + ".log";
				    logFile = EscapeCharsSSH(logFile);

				    WriteToLog(v, "Export of virtual disk: " + cpFiles, LOGLEVEL_TWO);
				    WriteToLog(v, "LogFile: " + logFile, LOGLEVEL_TWO);
				    ret = GetSSH(v, hs).SendCommand(cpFiles + " > " + logFile, ref strInfo, ref strErr);
                    bool disksPreExisted = false;
				    // When the remote call reports a null-reference message on stderr, the same
				    // command is sent once more through GetSSH.
				    if (strErr.ToLower().Contains("not set to an instance of an object"))
				    {
					    WriteToLog(v, "ExportFilesAgent (sendCommand): Reconnecting...", LOGLEVEL_THREE);
						
					    ret = GetSSH(v, hs).SendCommand(cpFiles + " > " + logFile, ref strInfo, ref strErr);
				    }

                    // An "already exists" error from vmkfstools means the target disk is already
                    // in place. It is counted as a success but logged with a consistency warning.
                    if(!String.IsNullOrEmpty(strErr) && strErr.ToLower().Contains("the file already exists (39).")) // disks were present on a backup attempt aborted earlier
                    {
                        disksPreExisted = true;
                        WriteToLog(v, "WARNING: Reestablished SSH session detected. Possibly unverified disk export occured. Verify the current backup consistency!", LOGLEVEL_TWO);
                    }
                    
                    DateTime endTime = DateTime.Now;
				    // TimeSpan.ToString gives "[d.]hh:mm:ss[.fffffff]". For example,
				    // "00:12:34.5678901" has its dot at index 8 and is cut to "00:12:34".
				    string logTimeString = (endTime.Subtract(startTime)).ToString();
				    try
				    {
					    int dotIndex = endTime.Subtract(startTime).ToString().IndexOf(".");
					    // The index check is needed because with whole days, as in "1.02:03:04.5",
					    // the first dot is at index 1. That is the day separator, so the full
					    // string is kept.
					    if (dotIndex > 6)
					    {
						    logTimeString = (endTime.Subtract(startTime)).ToString().Substring(0, dotIndex);
					    }
				    }
				    catch { }

				    TimeSpan subTime = endTime.Subtract(startTime);
				    try
				    {
					    if (ret == 0)
					    {
						    // is thick
						    logTimeString += " (" + Math.Round((disk.CapacityInKB / 1024) / subTime.TotalSeconds, 1) + " MB/s thick)";
					    }
				    }
				    catch { }

				    eLog.Add(v, 6, "\r\n\tStart Time: " + startTime + "\r\n\tEnd Time: " + endTime + "\r\n\tElapsed: " + logTimeString);
				    // A disk found already present takes the success path even though ret is
				    // non-zero.
				    if (ret == 0 || disksPreExisted)
				    {
					    WriteToLog(v, "\r\nOutput from STDERR: " + strErr + "\r\nOutput from STDOUT: " + strInfo,
								     LOGLEVEL_THREE);
					    string success = "SUCCESS: Export of disk '" + sourceVHDPath + "' (" + disk.Label + ") " +
								     "succeeded.";
                        eLog.Add(v, 0, "Export of disk '" + sourceVHDPath + "' (" + disk.Label + ") succeeded.");
					    eLog.Add(v, 6, "\r\n\tStatus: SUCCESS\r\n");
					    WriteToLog(v, success, LOGLEVEL_TWO);
					    // The backup copy is recorded in datastore notation,
					    // "[datastore]group/Backup_of_<vm>_<timestamp>/<vmdk>". This string, not a
					    // host path, goes into the returned Disk.
					    flatDiskFileCollectionOriginal.Add("[" + BackupDatastore + "]" + this._backupGroup + "/Backup_of_" +
											     v.Name + "_" + vmtimestamp +
											     "/" + FindFileName(targetVmdk));
					    diskListBackupSuccessOnly.Add(new Disk(disk.Label, disk.DiskNodeIndexVmsd, disk.Key, disk.UnitNumber, disk.Controller, flatDiskFileCollectionOriginal,
						    disk.Backing, disk.Summary, disk.CapacityInKB));
					    // Both totals grow by the disk's full provisioned size, not by the bytes
					    // vmkfstools actually wrote.
					    succBackedUpMB_fullData += LVDRComponent.ConvertKbToMB(disk.CapacityInKB);
					    succRealTransferredMB += LVDRComponent.ConvertKbToMB(disk.CapacityInKB);

	                    
	                    try
	                    {
	                        WriteToLog(v, "Changing file ownership: " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + FindFileName(targetVmdk)), EventLogEntryType.Information, 12, false);
	                        int tmpR = GetSSH(v, hs).SendCommand("chown root:root " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + FindFileName(targetVmdk)), ref strInfo, ref strErr);
	                        if (tmpR != 0)
	                        {
	                            WriteToLog(v, "WARNING: Failed", LOGLEVEL_TWO);
	                        }
	                    }
	                    catch
	                    {
	                        WriteToLog(v, "WARNING: Error when changing ownership of file", LOGLEVEL_TWO);
	                    }

				    }
				    else
				    {
					    string errMessage = "ERROR: An error occured on the ESX host.";
					    WriteToLog(v, "\r\nOutput from STDERR: " + strErr + "\r\nOutput from STDOUT: " + strInfo,
								     LOGLEVEL_THREE);
					    WriteToLog(v, errMessage, EventLogEntryType.Error, 3, true);
					    // If CheckEnableRetry is true, the method returns at once with what
					    // succeeded so far, so the remaining disks are not attempted in this call.
					    // Otherwise the error is recorded and the next disk is tried.
					    if (!CheckEnableRetry(v))
					    {
						    eLog.Add(v, 2, "An error occured on the ESX host. Output from STDERR: " + strErr);
						    eLog.Add(v, 6, "\r\n\tStatus: ERROR\r\n");
					    }
					    else
					    {
						    return diskListBackupSuccessOnly;
					    }
				    }
                    
					strInfo = "";
					strErr = "";
                    // The vmkfstools output that was redirected to the log file is read back, for
                    // both successful and failed disks.
                    ret = GetSSH(v, hs).SendCommand("cat " + logFile, ref strInfo, ref strErr);
                    if (ret == 0)
                        WriteToLog(v, "cat output: " + strInfo, LOGLEVEL_TWO);
			    }
		    }
		    // The list holds entries only for exported disks and for skipped disabled or
		    // non-persistent ones.
		    return diskListBackupSuccessOnly;
        }
        #endregion

        #region Create
        /// <summary>
        /// Creates the target backup dir.
        /// </summary>
        /// <returns></returns>
        protected bool CreateTargetBackupDir(HostSystem s, VirtualMachine v, string vmtimestamp, bool snapShotDir)
        {
            // When a snapshot directory is requested and none is configured, there is nothing to
            // create, so the call reports success.
            if (snapShotDir)
            {
                if (string.IsNullOrEmpty(CustomSnapshotDir))
                {
                    return true;
                }
            }
            try
            {
                WriteToLog(v, "HOST: " + s.Name + " " + s.forceWebservice.ToString(), LOGLEVEL_THREE);
                // ESX 3.5-compatible hosts get the directory through the vCenter file manager;
                // other hosts get it through mkdir over SSH.
                if (IsEsx35compatible(s))
                {
                    return CreateTargetBackupDir35(v, s, vmtimestamp, snapShotDir);
                }
                else
                {
                    return CreateTargetBackupDirAgent(s, v, vmtimestamp, snapShotDir);
                }
            }
            catch
            {
                // Any exception from either route ends up as false here.
                WriteToLog(v, "ERROR: Creating target directory failed. Exception caught.", EventLogEntryType.Error, 17, false);
            }
            return false;
            
        }

        /// <summary>
        /// Creates a directory on the VCenter datastore.
        /// </summary>
        /// <param name="dir">VCenter directory path - datastore name in brackets</param>
        /// <param name="datacenter">Datacenter managed object reference</param>
        /// <returns></returns>
        public bool CreateDirOnDatastoreVC(VirtualMachine v, string dir, ManagedObjectReference datacenter)
        {
            // An empty dir makes the Substring call throw, which the catch below turns into a
            // logged false.
            try
            {
                // One trailing slash is removed before the path goes to MakeDirectory; "[ds] a/b/"
                // becomes "[ds] a/b".
                if (dir.Substring(dir.Length - 1, 1) == "/")
                {
                    dir = dir.Substring(0, dir.Length - 1);
                }

                // The two trailing true flags ask for parent directories to be created and mark
                // that option as set, so nested backup paths are created in one call.
                GetVimVcenter(v).MakeDirectory(
                        GetVimVcenter(v).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, 
                        dir, 
                        datacenter, 
                        true, 
                        true);
            }
            catch (Exception ex)
            {
                string msg = "ERROR: Failed to create target export directory (vCenter): " + dir;
                WriteToLog(v, msg, EventLogEntryType.Error, 2);
                eLog.Add(v, 2, msg);
                WriteToLog(v, ex.ToString(), EventLogEntryType.Error, 2, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the target backup dir35.
        /// </summary>
        /// <returns></returns>
        protected bool CreateTargetBackupDir35(VirtualMachine v, HostSystem hs, string vmtimestamp, bool snapShotDir)
        {
            // Null arguments return false without any logging.
            if (hs == null)
            {
                return false;
            }
            if (v == null)
            {
                return false;
            }
            // Without a Vim session to the host there is no file manager to call, so the failure
            // is recorded in both logs.
            if (GetVim(v, hs) == null)
            {
                string msg = "ERROR: Failed to establish session with export host: " + hs.Name;
                eLog.Add(v, 2, msg);
                WriteToLog(v, msg, EventLogEntryType.Error, 2);

	            return false;
            }
            // The default target is the backup directory for this timestamp; a snapshot request
            // uses the configured snapshot path as given.
            string pathToSuccDir = BackupDir35(v, vmtimestamp);
            if (snapShotDir)
            {
                pathToSuccDir = CustomSnapshotDir;
                WriteToLog(v, "Trying to create snapshot Dir: " + pathToSuccDir, LOGLEVEL_THREE);
            }
            else
            {
                WriteToLog(v, "Trying to create target Dir: " + pathToSuccDir, LOGLEVEL_THREE);
            }

            WriteToLog(v, "Create Dir: " + pathToSuccDir, LOGLEVEL_TWO);
            // The datacenter reference is resolved from the host, so the path is created in the
            // host's own datacenter.
            if (!CreateDirOnDatastoreVC(v, pathToSuccDir, Datacenter.GetMOref(FindDatacenter(hs).Id)))
            {
                return false;
            }
            // Both branches log the same text and differ only in log level.
            if (snapShotDir)
            {
                WriteToLog(v, "Target dir created.", LOGLEVEL_THREE);
            }
            else
            {
                WriteToLog(v, "Target dir created.", LOGLEVEL_TWO);
            }
            return true;
        }

        /// <summary>
        /// Creates the backup or snapshot directory on the host with "mkdir -p" over SSH, returning
        /// true only when the last attempt exits with 0.
        /// </summary>
        protected bool CreateTargetBackupDirAgent(HostSystem s, VirtualMachine v, string vmtimestamp, bool snapShotDir)
        {
            if (s == null)
            {
                return false;
            }
            if (v == null)
            {
                return false;
            }
            // The session is fetched once for the null check and the first attempt; the second
            // attempt gets it again through GetSSH.
            SshComm sshSession = GetSSH(v, s);
            if (sshSession == null)
            {
                string msg = "ERROR: Failed to establish session with export host: " + s.Name;
                eLog.Add(v, 2, msg);
                WriteToLog(v, msg, EventLogEntryType.Error, 2);
                    
	            return false;
            }
            string strInfo = "";
			string strErr = "";

            // "-p" creates missing parents and also succeeds when the directory exists, so running
            // the command twice below does no harm.
            string pathToSuccDir = "mkdir -p " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp))+"";

            if (snapShotDir)
            {
                // The snapshot setting is in "[datastore] path" form. For "[ds1] snaps/vm", the
                // part after "] " is "snaps/vm", and the host path becomes VMFS_VOLUMES_DIR plus
                // the datastore name, "/" and "snaps/vm".
                pathToSuccDir = "mkdir -p " + EscapeCharsSSH(VMFS_VOLUMES_DIR + LVDRComponent.FindDatastoreName(CustomSnapshotDir) + "/" + CustomSnapshotDir.Substring(CustomSnapshotDir.IndexOf("]") + 2));
                WriteToLog(v, "Trying to create snapshot Dir: '" + pathToSuccDir + "'", LOGLEVEL_TWO);
            }

            
            strInfo = "";
            strErr = "";
            int res = -1;


            // workaround for the problem with "Another malloc" in this errorcase as well. between 30 and 5.5.... look at completePerformBackups

            WriteToLog(v, "Create Dir: " + pathToSuccDir, LOGLEVEL_TWO);

            try
            {
                // The command is always sent twice with a 5 s pause in between, and only the
                // second exit status decides the result.
                res = sshSession.SendCommand(pathToSuccDir, ref strInfo, ref strErr);
                Thread.Sleep(5000);
                WriteToLog(v, "CreateTargetBackupDirAgent (sendCommand): Reconnecting...", LOGLEVEL_THREE);

                res = GetSSH(v, s).SendCommand(pathToSuccDir, ref strInfo, ref strErr);
            }
            catch (Exception errr)
            {
                WriteToLog(v, "CreateTargetBackupDirAgent (ex): " + errr.ToString(), LOGLEVEL_THREE);
                string msg = "ERROR: Failed to create target backup directory: " + pathToSuccDir;
                eLog.Add(v, 2, msg);
                WriteToLog(v, msg + " sshSession: " + sshSession + " host: " + s.Name, EventLogEntryType.Error, 2);
            }
            WriteToLog(v, "CreateTargetBackupDirAgent: " + strInfo + "\r\n" + strErr + "\r\n" + res, LOGLEVEL_TWO);
            if (res == 0)
            {
                if (snapShotDir)
                {
                    WriteToLog(v, "Snapshot dir created.", LOGLEVEL_TWO);
                }
                else
                {
                    WriteToLog(v, "Target dir created.", LOGLEVEL_TWO);
                }
                return true;
            }
            return false;
        }
        #endregion

        #region MarkSucc
        /// <summary>
        /// Marks export succ.
        /// </summary>
        protected void MarkExportSucc(HostSystem s, VirtualMachine v, string vmtimestamp)
        {
            WriteToLog(v, "Setting the current generation state (succ).", LOGLEVEL_TWO);
            // Creates the success marker through the matching route, then separately uploads the
            // timestamp file. A failed upload does not undo the marker.
            if (IsEsx35compatible(s))
            {
	            MarkExportSucc35(s, v, vmtimestamp);
            }
            else
            {
	            MarkExportSuccAgent(s, v, vmtimestamp);
            }
            // save the timestamp of the current generation to the target to have the possibility to provide a resume functionality
            try
            {
                HttpWebRequest webRequest = null;
                HttpWebResponse webResponse = null;
                // Replaces the shared _service field with the vCenter connection for this VM.
                _service = GetVimVcenter(v);
                int retryCount = 0;
                // The target URL comes from the vCenter service URL with its last segment removed,
                // plus "/folder/" and a path. That path drops the first 15 +
                // BackupDatastore.Length characters of BackupDirAgent() and appends the VM name.
                string uri = _service.Url.Substring(0, _service.Url.LastIndexOf("/")) + "/folder/" + EscapeCharsUrl(BackupDirAgent().Substring(15 + BackupDatastore.Length) + v.Name) +
                            "?dcPath=" + currentDatacenterMap[v].Name + "&dsName=" + BackupDatastore;
                // Up to three attempts to build the request. A successful build exits through
                // break, so webResponse is never set inside this loop.
                while (webResponse == null && retryCount < 3)
                {
                    try
                    {
	                    webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
	                    webRequest.PreAuthenticate = true;
	                    webRequest.Method = "PUT";
	                    webRequest.CookieContainer = new CookieContainer();
	                    // Only the first cookie of the vCenter session is copied, which carries
	                    // the authenticated session into the HTTP request.
	                    webRequest.CookieContainer.Add(GetVimVcenter(v).CookieContainer.GetCookies(new Uri(GetVimVcenter(v).Url))[0]);
						break;
					}
					catch (Exception ex)
                    {
	                    WriteToLog(v, "Failed to establish web request to vCenter webservice (create succfileTimestamp):\r\n" + ex.ToString(), LOGLEVEL_TWO);
	                }
                    retryCount++;
                }

                // A file named after the VM is written in the process's working directory with the
                // VM's timestamp, and the finally block deletes it again.
                using (StreamWriter writer = new StreamWriter(v.Name))
                {
                    writer.WriteLine(v.Timestamp);
                }
               
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    using (FileStream fileStream = new FileStream(v.Name, FileMode.Open))
                    {
                        // The buffer is the file's full size, so the read loop normally copies
                        // everything in one pass.
                        byte[] Buffer = new byte[fileStream.Length];
                        int Len = fileStream.Read(Buffer, 0, Buffer.Length);
                        while (Len > 0)
                        {
                            requestStream.Write(Buffer, 0, Len);
                            Len = fileStream.Read(Buffer, 0, Buffer.Length);
                        }
                    }
                }

                // The upload is only sent once GetResponse is called, and the status, server and
                // body are logged.
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    WriteToLog(v, "" + response.StatusCode, LOGLEVEL_TWO);
                    WriteToLog(v, response.Server, LOGLEVEL_TWO);


                    using (Stream strm = response.GetResponseStream())
                    {

                        using (StreamReader reader = new StreamReader(strm))
                        {
                            WriteToLog(v, reader.ReadToEnd(), LOGLEVEL_TWO);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the upload is only logged as information or warning, so
                // MarkExportSucc never throws from this part.
                WriteToLog(v, "INFO: Failed to upload changed succfileTimestamp file", EventLogEntryType.Warning, 17);
                WriteToLog(v , ex.ToString(), LOGLEVEL_THREE);
            }
            finally
            {
                // The temporary file is removed whether or not the upload worked.
                if (File.Exists(v.Name))
                {
                    File.Delete(v.Name);
                }
            }
        }

        /// <summary>
        /// Marks export succ35.
        /// </summary>
        protected void MarkExportSucc35(HostSystem hs, VirtualMachine v, string vmtimestamp)
        {
            // Null arguments return silently, with nothing marked and nothing logged.
            if (v == null)
            {
                return;
            }
            if (hs == null)
            {
                return;
            }
            try
            {
                // Success is marked by creating the VDR_SUCC_DIR directory inside the backup
                // directory, in the default datacenter, with parent directories allowed.
                GetVim(v, hs).MakeDirectory(GetVim(v, hs).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager,
                    BackupDir35(v, vmtimestamp) + VDR_SUCC_DIR,
                    LVDRComponent.GetDefaultDatacenter(),
                    true,
                    true);
                WriteToLog(v, SUCCESS, LOGLEVEL_TWO);
            }
            catch (Exception ex)
            {
                string msg = "ERROR: Failed to mark the export as succeeded: " + BackupDir35(v, vmtimestamp) +
                            VDR_SUCC_DIR;
                WriteToLog(v, msg, EventLogEntryType.Error, 2, false);
                eLog.Add(v, 2, msg);
                WriteToLog(v, ex.ToString(), EventLogEntryType.Error, 2, false);
            }
        }

        /// <summary>
        /// Marks export succ agent.
        /// </summary>
        protected void MarkExportSuccAgent(HostSystem s, VirtualMachine v, string vmtimestamp)
        {
            // Marks success over SSH by creating VDR_SUCC_DIR in the backup directory. The method
            // returns nothing, so callers cannot see whether it worked.
            string pathToSuccDir = null;
            string strInfo = "";
            string strErr = "";
            try
            {
                // Plain mkdir without "-p", so the backup directory must already exist, and an
                // existing marker makes the command return non-zero.
                pathToSuccDir = "mkdir " + EscapeCharsSSH(BackupDirAgent(v, vmtimestamp) + VDR_SUCC_DIR);
                WriteToLog(v, pathToSuccDir, LOGLEVEL_TWO);
                int res = GetSSH(v, s).SendCommand(pathToSuccDir, ref strInfo, ref strErr);
                // A non-zero exit is only logged, not raised or recorded in eLog.
                if (res != 0)
                {
                    WriteToLog(v, "MarkExportSucc (ssh) result: " + res + " stdErr: " + strErr + " stdOut: " +
                             strInfo, LOGLEVEL_TWO);
                }
                else
                {
                    WriteToLog(v, SUCCESS, LOGLEVEL_TWO);
                }
            }
            catch (Exception ex)
            {
                string msg = "ERROR: Failed to mark the export as succeeded: " + BackupDirAgent(v, vmtimestamp) +
                            VDR_SUCC_DIR;
                WriteToLog(v, msg, EventLogEntryType.Error, 2, false);
                // Exceptions here are recorded at event-log level 5, while the vCenter variant
                // records level 2.
                eLog.Add(v, 5, msg);
                WriteToLog(v, strInfo + "\r\n" + strErr, LOGLEVEL_TWO);
                WriteToLog(v, ex.ToString(), LOGLEVEL_TWO);
            }
        }

        #endregion

        #region FileOperations
        /// <summary>
        /// Downloads one datastore file over the host's HTTP "/folder" endpoint into LocalPath,
        /// returning false at the first step that fails.
        /// </summary>
        protected bool DownloadFile(string datastore, string pathToFile, VirtualMachine vmVcSource, HostSystem esxWrite, string LocalPath)
        {
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            if (string.IsNullOrEmpty(datastore))
            {
                return false;
            }
            if (string.IsNullOrEmpty(pathToFile))
            {
                return false;
            }

            WriteToLog(vmVcSource, "Downloading: [" + datastore + "] " + pathToFile, LOGLEVEL_TWO);
            string uri = GetVim(vmVcSource, esxWrite).Url;
            // The host URL's last segment is replaced by "/folder/<path>"; dcPath is fixed to
            // "ha-datacenter", which targets a host connection rather than a vCenter one.
            uri = uri.Substring(0, uri.LastIndexOf("/")) + "/folder/" + EscapeCharsUrl(pathToFile) + "?dcPath=ha-datacenter&dsName=" + datastore;
            WriteToLog(vmVcSource, "URL: " + uri, LOGLEVEL_TWO);

            try
            {
				webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
				webRequest.CookieContainer = new CookieContainer();
				// The host session's first cookie authenticates the GET request.
				webRequest.CookieContainer.Add(GetVim(vmVcSource, esxWrite).CookieContainer.GetCookies(new Uri(GetVim(vmVcSource, esxWrite).Url))[0]);
			}
			catch (Exception ex)
			{
                WriteToLog(vmVcSource, "ERROR: Failed to connect to ESX (download file):\r\n" + ex.ToString(), LOGLEVEL_THREE);
                return false;
            }

            try
            {
                webResponse = (HttpWebResponse)webRequest.GetResponse();
            }
            catch (Exception ex)
            {
                WriteToLog(vmVcSource, "ERROR: Reading file '" + uri + "' failed (download file):\r\n" + ex.ToString(), LOGLEVEL_THREE);
                return false;
            }

            try
            {
                using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                {
                    // The local name is LocalPath concatenated directly with the part after the
                    // last "/", so LocalPath needs its own trailing separator.
                    using (StreamWriter file = new StreamWriter(LocalPath + pathToFile.Substring(pathToFile.LastIndexOf(@"/") + 1)))
                    {
                        // The content is copied as text line by line, so every line, including the
                        // last, ends with the platform's newline.
                        while (!sr.EndOfStream)
                        {
                            file.WriteLine(sr.ReadLine());
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                    WriteToLog(vmVcSource, "ERROR: Failed to download file from ESX (API).", LOGLEVEL_TWO);
                    WriteToLog(vmVcSource, ex.ToString(), LOGLEVEL_THREE);
            }

            return false;
        }

        /// <summary>
        /// Uploads file to esx or VCenter.
        /// </summary>
        protected bool UploadFile(string datastore, string pathToFile, string sourcePath, VirtualMachine vmVcSource, HostSystem esxWrite)
        {
            if (string.IsNullOrEmpty(datastore))
            {
                return false;
            }
            if (string.IsNullOrEmpty(pathToFile))
            {
                return false;
            }
            HttpWebRequest webRequest = null;
            // Starting at -1 with the increment at the top gives attempts 0 to 3: four tries, with
            // an 8 s pause before each of the last three.
            int maxTry = -1;
            while (maxTry < 3)
            {
                try
                {
                    maxTry++;
                    if (maxTry > 0)
                    {
                        Thread.Sleep(8000);
                        WriteToLog(vmVcSource, "Upload file retry " + maxTry, LOGLEVEL_THREE);
                    }
                    string uri = GetVim(vmVcSource, esxWrite).Url;
                    uri = uri.Substring(0, uri.LastIndexOf("/")) + "/folder/" + EscapeCharsUrl(pathToFile) + "?dcPath=ha-datacenter&dsName=" + datastore;
                    webRequest = (HttpWebRequest)HttpWebRequest.Create(uri);
                    webRequest.PreAuthenticate = true;
                    webRequest.Method = "PUT";
                    webRequest.CookieContainer = new CookieContainer();
                    webRequest.CookieContainer.Add(GetVim(vmVcSource, esxWrite).CookieContainer.GetCookies(new Uri(GetVim(vmVcSource, esxWrite).Url))[0]);

                    // With no source given, the file name after the last "/" of pathToFile is
                    // used, resolved against the working directory. The value carries over to
                    // later retries.
                    if (string.IsNullOrEmpty(sourcePath))
                    {
                        sourcePath = pathToFile.Substring(pathToFile.LastIndexOf(@"/") + 1);
                    }
                    WriteToLog(vmVcSource, "Uploading: " + uri + " from: " + sourcePath, LOGLEVEL_TWO);
                    using (Stream requestStream = webRequest.GetRequestStream())
                    {
                        using (FileStream fileStream = new FileStream(sourcePath, FileMode.Open))
                        {
                            // The buffer covers the whole file, so the read loop usually sends it
                            // in a single write.
                            byte[] Buffer = new byte[fileStream.Length];
                            int Len = fileStream.Read(Buffer, 0, Buffer.Length);
                            while (Len > 0)
                            {
                                requestStream.Write(Buffer, 0, Len);
                                Len = fileStream.Read(Buffer, 0, Buffer.Length);
                            }
                        }
                    }

                    // Getting the response completes the PUT; reaching the return means the
                    // request did not throw, and the status code itself is only logged.
                    using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                    {
                        string webResponseString = "Return Code: " + webResponse.StatusCode + ", Server: " + webResponse.Server;

                        using (Stream strm = webResponse.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(strm))
                            {
                                WriteToLog(vmVcSource, webResponseString + "Answer: " + reader.ReadToEnd(), LOGLEVEL_TWO);
                            }
                        }
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Each failed attempt is logged; after the fourth, the method returns false.
                    WriteToLog(vmVcSource, "ERROR: Upload failed.", LOGLEVEL_TWO);
                    WriteToLog(vmVcSource, ex.ToString(), LOGLEVEL_THREE);
                }
            }
            return false;
        }
        #endregion
        #endregion
    }
}
