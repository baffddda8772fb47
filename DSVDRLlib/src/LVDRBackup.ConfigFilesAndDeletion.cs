/*
 * Removes old backup generations from a datastore and lists their files, and adds extra data to a
 * backup's config files. Deletion runs in order: list the generation folder, empty it type by
 * type, list it again, then remove the empty folder. Hosts for which IsEsx35compatible is true go
 * through vSphere datastore and file-manager tasks. Other hosts go through shell commands over
 * SSH. The config-file methods run only for a group and VM listed in the BOB config file. Each one
 * downloads a file into a local folder under InstallDir, appends a line, uploads the file again
 * and deletes the local folder.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;

using System.Windows.Forms;

using Vim25Api;
using SshLib;

namespace Seldara.LVDR
{
	public partial class LVDRBackup : LVDRVcCom
	{
        #region L2D

        #region L2D_BOB_Solution

        /// <summary>
        /// Reads InstallDir + BobConfigFile line by line as "group:vm" pairs, for example
        /// "grp1:web01", and returns true at the first line whose fields exactly match BackupGroup
        /// and v.Name. Fields after the second are ignored. A missing file, no match or a read
        /// error all give false.
        /// </summary>
        protected bool CheckBobConfig(VirtualMachine v)
        {
            if (File.Exists(Props.GetAppSettings("InstallDir") + BobConfigFile))
            {
                using (StreamReader sr = new StreamReader(Props.GetAppSettings("InstallDir") + BobConfigFile))
                {
                    try
                    {
                        while (!sr.EndOfStream)
                        {
							string tmp = sr.ReadLine();
							if (tmp == null)
								continue;
                            string[] row = tmp.Split(':');
                            if (row.Length >= 2)
                            {
                                string grp = row[0];
                                string vm = row[1];
                                if (grp.Equals(BackupGroup) && vm.Equals(v.Name))
                                    return true;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WriteToLog(v, "Error when checking BOB config: " + e.ToString(), LOGLEVEL_THREE);
                        return false;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Writes the name of every file in the VM's backup folder to BOBFileName, uploads that
        /// list next to the backup and then appends the date to the config file.
        /// </summary>
        protected void AddBOBFile(HostSystem s, VirtualMachine v, string vmtimestamp)
        {
            if(!CheckBobConfig(v))
                return;

            VimBinding servEsx = GetVim(v, s);

            // Find returns null if BackupDatastore is not on this host; there is then no
            // backup folder to list.
            Datastore datastore = GetDatastores(servEsx).Find(ddd => ddd.Name == BackupDatastore);
            if (datastore == null)
            {
                WriteToLog(v, "WARNING: datastore " + BackupDatastore + " not found on host", LOGLEVEL_THREE);
                return;
            }

            // Only modification times are requested; owner and size are switched off, since just
            // the file names are written.
            HostDatastoreBrowserSearchSpec searchSpec = new HostDatastoreBrowserSearchSpec();
            searchSpec.query = new FileQuery[] { new FileQuery() };
            FileQueryFlags f = new FileQueryFlags();
            f.fileOwner = false; f.fileOwnerSpecified = true;
            f.fileSize = false;
            f.modification = true;
            searchSpec.details = f;

            //Determine the remote path of the backup
            string remoteFullPath = BackupDir35(v, vmtimestamp);

            // WaitForValues returns the task state at index 0, the fault at index 1 and the result
            // at index 2, as used here and in the methods below.
            object[] retVal = WaitForValues(v, servEsx.SearchDatastore_Task(datastore.HostDatastoreBrowser, remoteFullPath, searchSpec), s);
            // The local work folder is unique per VM timestamp, backup group and VM name, so
            // parallel VMs do not share it.
            string localPath = Props.GetAppSettings("InstallDir") + v.Timestamp + "_" + _backupGroup + "_" + v.Name + @"\";
            if (retVal[0].Equals(TaskInfoState.success))
            {
                HostDatastoreBrowserSearchResults hsr = (HostDatastoreBrowserSearchResults)retVal[2];
                if (hsr == null)
                {
                    WriteToLog(v, "WARNING: hsr is null", LOGLEVEL_THREE);
                }
                else if (hsr.file == null)
                {
                    WriteToLog(v, "WARNING: hsr.file is null", LOGLEVEL_THREE);
                }
                else
                {
                    try
                    {
                        if (!Directory.Exists(localPath))
                            Directory.CreateDirectory(localPath);
                        foreach (Vim25Api.FileInfo fi in hsr.file)
                        {
                            string file = fi.path;
                            // Keeps only the part after the last '/', so "sub/disk.vmdk" becomes
                            // "disk.vmdk"; a name with no slash gives index 0 and is kept whole.
                            int slash = file.LastIndexOf("/") + 1;
                            string fileToWrite = file.Substring(slash);
                            // The writer is opened in append mode for each entry, so the list
                            // grows by one line per file.
                            using (StreamWriter sw = new StreamWriter(localPath + BOBFileName, true))
                                sw.WriteLine(fileToWrite);
                        }
                        // Drops everything up to and including the first space, so a datastore
                        // path such as "[ds1] grp/vm/" becomes the relative "grp/vm/" that
                        // UploadFile expects together with the datastore name.
                        remoteFullPath = remoteFullPath.Substring(remoteFullPath.IndexOf(' ') + 1);
                        UploadFile(datastore.Name, remoteFullPath + BOBFileName, localPath + BOBFileName, v, s);
                        Directory.Delete(localPath, true);
                    }
                    catch (Exception e)
                    {
                        WriteToLog(v, "Error when writing BOB file list: " + e.ToString(), LOGLEVEL_THREE);
                    }
                }
            }
            // Runs whether or not the listing succeeded, but not after the early returns for an
            // unlisted VM or a missing datastore.
            AddDateToConfFile(s, v, vmtimestamp, localPath, servEsx);
        }

        /// <summary>
        /// Appends a "date=yyyy-MM-dd HH:mm" line with the local time to the backup's ConfigFile,
        /// using a download, append and upload round trip. localPath is recreated here because
        /// AddBOBFile may already have deleted it. Any failure, including a missing datastore, ends
        /// in the catch and is only logged.
        /// </summary>
        protected void AddDateToConfFile(HostSystem s, VirtualMachine v, string vmtimestamp, string localPath, VimBinding servEsx)
        {
            try
            {
                Datastore datastore = GetDatastores(servEsx).Find(ddd => ddd.Name == BackupDatastore);

                //Determine the remote path of the backup
                string remoteFullPath = BackupDir35(v, vmtimestamp);
                remoteFullPath = remoteFullPath.Substring(remoteFullPath.IndexOf(' ') + 1);
                if (!Directory.Exists(localPath))
                    Directory.CreateDirectory(localPath);
                DownloadFile(datastore.Name, remoteFullPath + ConfigFile, v, s, localPath);

                string str = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                if (string.IsNullOrEmpty(str))
                    return;
                using (StreamWriter sw = new StreamWriter(localPath + ConfigFile, true))
                    sw.WriteLine("date=" + str);
                UploadFile(datastore.Name, remoteFullPath + ConfigFile, localPath + ConfigFile, v, s);
                Directory.Delete(localPath, true);
            }
            catch (Exception e)
            {
                WriteToLog(v, "Error when adding date to BOB config file: " + e.ToString(), LOGLEVEL_THREE);
            }
        }
        
        /// <summary>
        /// Records the distributed switch the VM is attached to as a "dvs=" line in the backup's
        /// ConfigFile, for VMs listed in the BOB config only. When GetDVSName finds no distributed
        /// port, the method returns after the download and nothing is uploaded.
        /// </summary>
        protected void AddDVSFile(HostSystem s, VirtualMachine v, string vmtimestamp)
        {
            if(!CheckBobConfig(v))
                return;

            try
            {
                VimBinding servEsx = GetVim(v, s);

                Datastore datastore = GetDatastores(servEsx).Find(ddd => ddd.Name == BackupDatastore);

                //Determine the remote path of the backup
                string remoteFullPath = BackupDir35(v, vmtimestamp);
                remoteFullPath = remoteFullPath.Substring(remoteFullPath.IndexOf(' ') + 1);
                string localPath = Props.GetAppSettings("InstallDir") + v.Timestamp + "_" + _backupGroup + "_" + v.Name + @"\";
                if (!Directory.Exists(localPath))
                    Directory.CreateDirectory(localPath);
                DownloadFile(datastore.Name, remoteFullPath + ConfigFile, v, s, localPath);

                string dvs = GetDVSName(v);
                if (string.IsNullOrEmpty(dvs))
                    return;
                using (StreamWriter sw = new StreamWriter(localPath + ConfigFile, true))
                    sw.WriteLine("dvs=" + dvs);
                UploadFile(datastore.Name, remoteFullPath + ConfigFile, localPath + ConfigFile, v, s);
                Directory.Delete(localPath, true);
            }
            catch (Exception e)
            {
                WriteToLog(v, "Error when adding DVS name to config file: " + e.ToString(), LOGLEVEL_THREE);
            }
        }

        #endregion

        /// <summary>
        /// Scans all network cards. The last one backed by a distributed virtual port wins, and its
        /// portgroup key is cut at the last '-', so "dvportgroup-42" gives "dvportgroup". It
        /// returns null when no card uses a distributed port.
        /// </summary>
        protected string GetDVSName(VirtualMachine v)
        {
            string dvsName = null;
            foreach (VirtualDevice device in v.Config.hardware.device)
            {
                if (device is VirtualEthernetCard)
                {
                    VirtualEthernetCard eth = (VirtualEthernetCard)device;
                    if (eth.backing is VirtualEthernetCardDistributedVirtualPortBackingInfo)
                    {
                        string portgroupKey = ((VirtualEthernetCardDistributedVirtualPortBackingInfo)eth.backing).port.portgroupKey;
                        dvsName = portgroupKey.Substring(0, portgroupKey.LastIndexOf('-'));
                    }
                }
            }
            return dvsName;
        }
		/// <summary>
		/// Deletes one backup generation folder. It makes up to three passes of listing and
		/// deleting files and stops once a listing comes back empty. Then it removes the folder
		/// itself and records the VM's Value in htDeletedGenerations or htDeleteGenerationFailed.
		/// Every failure is logged and ends the method without throwing.
		/// </summary>
		protected void DeleteDirectory(HostSystem s, VirtualMachine v, string dir)
		{
			DataTable dt = null;
			try
			{
				dt = FetchFilesInDir(s, v, dir, true);
			}
			catch(Exception x)
			{
				WriteToLog(v, "WARNING: Caught Exception in FetchFilesDir...", LOGLEVEL_TWO);
				WriteToLog(v, x.ToString(), LOGLEVEL_TWO);
				return;
			}
			if(dt == null)
			{
				WriteToLog(v, "No files detected in generation dir (null).", LOGLEVEL_TWO);
				return;
			}
			// Only the first pass can meet an empty list. Later passes start with the leftover
			// rows from the check at the end of the previous pass.
			for(int q = 0; q < 3; q++)	// for skipping erroneous backup generations
			{
				// An empty first listing gets one more try after TIMEOUT_VIX_GUESTINFO
				// milliseconds. An import-style export stops right after that retry, whatever it
				// returns.
				if(dt.Rows.Count < 1)
				{
					WriteToLog(v, "No files detected in generation dir.", LOGLEVEL_TWO);
					// check 15 seconds later again
					try
					{
						WriteToLog(v, "Retrying to fetch files in 15 seconds...", LOGLEVEL_TWO);
						Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
						dt = FetchFilesInDir(s, v, dir, true);
					}
					catch(Exception x)
					{
						WriteToLog(v, "WARNING: Caught Exception in FetchFilesDir (retry)...", LOGLEVEL_TWO);
						WriteToLog(v, x.ToString(), LOGLEVEL_TWO);
						return;
					}
					if (ExportMethod == "import")		// error msgs alrdy include this
						return;
					if(dt == null)
					{
						WriteToLog(v, "No files detected in generation dir (null).", LOGLEVEL_TWO);
						return;
					}
				}
				// A .vswap file shows that the VM is running from this folder, so nothing is
				// deleted.
				if(dt.Select("dir LIKE '%.vswap'").Length > 0)
				{
					WriteToLog(v, "WARNING: VM is in powered-on mode, possibly not in the current vCenter. Deletion is aborted.", LOGLEVEL_TWO);
					return;
				}
				// A .vmss together with a .log file is taken as a suspended VM, and deletion
				// stops.
				if(dt.Select("dir LIKE '%.vmss'").Length > 0 && dt.Select("dir LIKE '%.log'").Length > 0)
				{
					WriteToLog(v, "WARNING: VM is in suspended mode, possibly not in the current vCenter instance. Deletion is aborted.", LOGLEVEL_TWO);
					return;
				}

				try
				{
					if(!DeleteFiles(s, v, dir, dt))
					{
						WriteToLog(v, "WARNING: Failed to delete generation.", EventLogEntryType.Warning, 17, false);
						eLog.Add(v, 5, "Failed to delete generation");
						return;
					}
				}
				catch
				{
					WriteToLog(v, "WARNING: Exception caught when deleting files...", EventLogEntryType.Warning, 17, false);
					return;
				}
				try
				{
					dt = FetchFilesInDir(s, v, dir, true);
				}
				catch
				{
					WriteToLog(v, "WARNING: Caught Exception when calling FetchFilesDir...", EventLogEntryType.Warning, 17, false);
					return;
				}
				if (dt == null)
				{
					WriteToLog(v, "WARNING: Failed to detect files when checking for left over files", EventLogEntryType.Warning, 17, false);
					return;
				}
				// Success means the new listing is empty. For "import" exports a single leftover
				// file ending in "-aux.xml" also counts as success.
				if (dt.Rows.Count <= 0 || (ExportMethod == "import" && dt.Rows.Count==1 && dt.Rows[0][DTA_COL_DIR].ToString().ToLower().EndsWith("-aux.xml")) )
				{
					// deletion successful
					break;
				}
				WriteToLog(v, "WARNING: Detected left over files in VM container, generation '" + dir + "' has not been deleted completely (" + q + ").", EventLogEntryType.Warning, 17, false);
				// q is 0, 1 or 2. Leftovers after the third pass (q = 2) are reported to eLog and
				// the method gives up, so the loop only falls through by the break above.
				if(q > 1)	// allow several runs
				{
					eLog.Add(v, 5, "Detected left over files in VM container, generation '" + dir + "' has not been deleted completely.");
					return;
				}
			}

			bool notOK = false;
			try
			{
				// DeleteDirectory35 and DeleteDirectoryAgent both return true when the folder was
				// removed, so notOK holds the success flag.
				if (IsEsx35compatible(s))
				{
					notOK = DeleteDirectory35(s, v, dir);
				}
				else
				{
					notOK = DeleteDirectoryAgent(s, v, dir);
				}
			}
			catch
			{
				WriteToLog(v, "WARNING: Exception caught on DeleteDirectory*", LOGLEVEL_TWO);
				return;
			}
			
			if(notOK) 
			{
				WriteToLog(v, "SUCCESS: Deleted generation", LOGLEVEL_TWO);
				// Each VM is recorded at most once per table, keyed by v.Value.
				if (!htDeletedGenerations.Contains(v.Value))
				{
					htDeletedGenerations.Add(v.Value, v);
				}
				return;
			}

            Elog.Add(v, 5, "Failed to remove generation");
			WriteToLog(v, "WARNING: Failed to remove generation", LOGLEVEL_TWO);

			if (!htDeleteGenerationFailed.Contains(v.Value))
			{
				htDeleteGenerationFailed.Add(v.Value, v);
			}
		}
		
		/// <summary>
		/// Lists a folder on a host reached over SSH with "ls -lQa", which prints every name in
		/// double quotes. It returns a one-column table of names, or null when the command exits
		/// non-zero or a line cannot be parsed.
		/// </summary>
		protected DataTable FetchFilesInDirAgent(HostSystem hs, VirtualMachine v, string dir)
		{
			string output = "";
			string serr = "";
			string cmd = "ls -lQa " + EscapeCharsSSH(ConvertWebServicePathToLinux(dir));
			SshComm ssh = GetSSH(v, hs);
			WriteToLog(v, cmd, LOGLEVEL_TWO);
			if (ssh.SendCommand(cmd, ref output, ref serr) != 0)
			{
				WriteToLog(v, "WARNING: Reading dir " + dir + " failed.", EventLogEntryType.Warning, 17, false);
				WriteToLog(v, "ReadDir Failed Output: " + output + "\r\nserr: " + serr, LOGLEVEL_THREE);
				return null;
			}
			output.Replace("\r\n", "\n");
			DataTable ret_dt = new DataTable();

			ret_dt.Columns.Add(DTA_COL_DIR);

			// Lines are split on '\n' alone, so each line may still end in '\r'. That part falls
			// after the closing quote and is cut off by the split on quotes below.
			string[] output_dirs = output.Split('\n');
			DataRow dr = null;
			WriteToLog(v, output, LOGLEVEL_TWO);
			foreach (string st in output_dirs)
			{
				try
				{
					if (string.IsNullOrEmpty(st))
						continue;
					//get rid of single '.' or '..' directory
					if (st.Contains("\"")==false)
					{
						continue;
					}
					if (st.Contains("\".\""))
					{
						continue;
					}
					if (st.Contains("\"..\""))
					{
						continue;
					}
					dr = ret_dt.NewRow();
					try
					{
						// Takes the text between the first two quotes, so a line ending in
						// "vm.vmx" yields vm.vmx.
						dr[DTA_COL_DIR] = st.Split('\"')[1].ToString();
						// Single quotes are doubled so the name can go inside the DataTable filter
						// string; a name already in the table is not added again.
						if(ret_dt.Select("dir='" + dr[DTA_COL_DIR].ToString().Replace("'", "''") + "'").Length == 0)
							ret_dt.Rows.Add(dr);
					}
					catch
					{
						WriteToLog(v, "WARNING: Parsing files in generation dir failed (fA).", LOGLEVEL_TWO);
						return null;
					}
				}
				catch
				{
					WriteToLog(v, "WARNING: Checking files in generation dir failed (fA).", LOGLEVEL_TWO);
					return null;
				}
			}
			return ret_dt;
		}

		/// <summary>
		/// Lists a generation folder through the vCenter datastore browser and returns a one-column
		/// table of file names, or null on any failure. Hosts that are not ESX 3.5 compatible are
		/// routed to the SSH listing. useTargetDatastore chooses BackupDatastore over the VM's
		/// source datastore.
		/// </summary>
		protected DataTable FetchFilesInDir(HostSystem s, VirtualMachine v, string dir, bool useTargetDatastore)
		{
			if (!IsEsx35compatible(s))
			{
				return FetchFilesInDirAgent(s, v, dir);
			}

			// Turns a plain volume path into bracket form. With VMFS_VOLUMES_DIR set to
			// "/vmfs/volumes/", "/vmfs/volumes/ds1/vm/gen" becomes "[ds1]vm/gen".
			if (!dir.Contains("[") && dir.IndexOf(VMFS_VOLUMES_DIR) == 0)
			{
				dir = dir.Substring(VMFS_VOLUMES_DIR.Length);
				int slashIndex = dir.IndexOf("/");
				dir = "[" + dir.Substring(0, slashIndex) + "]" + dir.Substring(slashIndex + 1);
			}

			WriteToLog(v, "Fetching files in folder " + dir, LOGLEVEL_TWO);
			if (v == null)
			{
				return null;
			}
			if (s == null)
			{
				return null;
			}

			DataTable ret_dt = new DataTable();
			DataRow dr = null;
			
			ret_dt.Columns.Add(DTA_COL_DIR);

			object[] retVal = null;
			Datastore backupDS = null;
			try
			{
				List<Datastore> datastores = GetDatastores(GetVimVcenter(v));
				if (datastores == null)
				{
					WriteToLog(v, "ERROR: Fetching datastores failed. Aborting...", LOGLEVEL_TWO);
					return null;
				}
				backupDS = datastores.Find(ddd => ddd.Name == (useTargetDatastore ? BackupDatastore : SourceDatastore(v)));
				if (backupDS == null)
				{
					WriteToLog(v, "ERROR: Fetching datastore failed (FetchFilesInDir35). Aborting...", LOGLEVEL_TWO);
					WriteToLog(v, "Dir: " + dir, LOGLEVEL_TWO);
					WriteToLog(v, "Bds: " + BackupDatastore, LOGLEVEL_TWO);
					WriteToLog(v, "Sds: " + SourceDatastore(v), LOGLEVEL_TWO);
					return null;
				}
				// esxspec is a shared field. Its match pattern is set to "*" before each search so
				// that every file is returned.
				esxspec.matchPattern = new string[] { "*" };
				retVal = WaitForValuesVC(v, GetVimVcenter(v).SearchDatastore_Task(backupDS.HostDatastoreBrowser, dir, esxspec));
				if (retVal[0].Equals(TaskInfoState.success))
				{
					HostDatastoreBrowserSearchResults result = (HostDatastoreBrowserSearchResults)retVal[2];
					if (result != null && result.file != null)
					{
						foreach (Vim25Api.FileInfo fi in result.file)
						{
							if (fi == null || string.IsNullOrEmpty(fi.path))
								continue;
							dr = ret_dt.NewRow();
							dr[DTA_COL_DIR] = fi.path;
							WriteToLog(v, fi.path, LOGLEVEL_THREE);
							// Duplicates are dropped before the snapshot filters run.
							if (ret_dt.Select("dir= '" + fi.path.Replace("'", "''") + "'").Length != 0)
								continue;
							// Unless AllowBackupOfVMsHavingSnapshot is set, snapshot files are
							// left out of the list. A .vmsn file is still kept when memory backup
							// is allowed and its path contains v.CurrentVmsnFileToBackup.
							if (fi.path.EndsWith(".vmsd") && !AllowBackupOfVMsHavingSnapshot)
							    continue;
							if (fi.path.EndsWith(".vmem") && !AllowBackupOfVMsHavingSnapshot)
							     continue;
							if (fi.path.EndsWith(".vmsn") && !AllowBackupOfVMsHavingSnapshot && !(AllowBackupOfVMmemory(v) && fi.path.Contains(v.CurrentVmsnFileToBackup)))
							    continue;
							ret_dt.Rows.Add(dr);
							WriteToLog(v, " -> added", LOGLEVEL_THREE);
						}
					}
				}
				else
				{
					// The search task's fault message is logged and null is returned.
					WriteToLog(v, " FetchFilesInDir failed. Negative result ('" + ((LocalizedMethodFault)retVal[1]).localizedMessage + "').", LOGLEVEL_TWO);
					return null;
				}
			}
			catch (Exception x)
			{
				WriteToLog(v, "WARNING: FetchFilesInDir failed " + x.ToString(), LOGLEVEL_TWO);
				return null;
			}

            return ret_dt;
		}
        /// <summary>
        /// Returns the size in MB of the largest snapshot delta disk in the VM's folder, or in
        /// CustomSnapshotDir when that is set. Sizes are compared in bytes and divided at the end,
        /// so 2147483648 bytes gives 2048. If no file matched, max stays -1 and integer division
        /// returns 0. Lookup failures and exceptions return -1.
        /// </summary>
        protected long FileSizeInByteForOldestSnapInMB(VirtualMachine v)
        {
			// default
            string vmdir = v.Config.files.vmPathName.Substring(0, v.Config.files.vmPathName.LastIndexOf("/"));
			if (!vmdir.Contains("[") && vmdir.IndexOf(VMFS_VOLUMES_DIR) == 0)
			{
				vmdir = vmdir.Substring(VMFS_VOLUMES_DIR.Length);
				int slashIndex = vmdir.IndexOf("/");
				vmdir = "[" + vmdir.Substring(0, slashIndex) + "]" + vmdir.Substring(slashIndex + 1);
			}
			
			// custom snapshot directory
			if (!string.IsNullOrEmpty(CustomSnapshotDir))
            {
                vmdir = CustomSnapshotDir;
            }

            // The datastore is found by name from the folder path, so CustomSnapshotDir must be in
            // bracketed datastore form.
            string dStore = LVDRComponent.FindDatastoreName(vmdir);

            // check dimension
			WriteToLog(v, "Fetching snapshot size in folder: " + vmdir, LOGLEVEL_TWO);
			if (v == null)
			{
				return -1;
			}

			object[] retVal = null;
			Datastore backupDS = null;

            // The end of the pattern requires a hyphen, six digits and ".vmdk", as in
            // "vm-000001.vmdk".
            String matcherString = "^*\\-[0-9][0-9][0-9][0-9][0-9][0-9]\\.vmdk$";

			long max = -1;
			try
			{
				List<Datastore> datastores = GetDatastores(GetVimVcenter(v));
				if (datastores == null)
				{
					WriteToLog(v, "ERROR: Fetching datastores failed. Aborting...", LOGLEVEL_TWO);
					return -1;
				}
				backupDS = datastores.Find(ddd => ddd.Name == dStore);
				if (backupDS == null)
				{
					WriteToLog(v, "ERROR: Fetching datastore failed (FileSizeInByteForOldestSnap). Aborting...", LOGLEVEL_TWO);
					WriteToLog(v, "Fetching datastore failed in FileSizeInByteForOldestSnap", LOGLEVEL_TWO);
					WriteToLog(v, "Dir: " + vmdir, LOGLEVEL_TWO);
					WriteToLog(v, "Bds: " + BackupDatastore, LOGLEVEL_TWO);
					WriteToLog(v, "Sds: " + SourceDatastore(v), LOGLEVEL_TWO);
					return -1;
				}
				esxspec.matchPattern = new string[] { "*" };
				retVal = WaitForValuesVC(v, GetVimVcenter(v).SearchDatastore_Task(backupDS.HostDatastoreBrowser, vmdir, esxspec));
				if (retVal[0].Equals(TaskInfoState.success))
				{
					HostDatastoreBrowserSearchResults result = (HostDatastoreBrowserSearchResults)retVal[2];
					if (result != null && result.file != null)
					{
						foreach (Vim25Api.FileInfo fi in result.file)
						{
							if (fi != null && !string.IsNullOrEmpty(fi.path) && Regex.IsMatch(fi.path, matcherString))
							{
								WriteToLog(v, fi.path + " :\t" + fi.fileSize + " B", LOGLEVEL_TWO);
								if (max < fi.fileSize)
								{
									WriteToLog(v, "-> " + fi.path + " :\t" + fi.fileSize + " B", LOGLEVEL_TWO);
									max = fi.fileSize;
								}
							}
						}
					}
				}
				else
				{
					WriteToLog(v, "FileSizeInByteForOldestSnap failed. Negative result ('" + ((LocalizedMethodFault)retVal[1]).localizedMessage + "').", LOGLEVEL_TWO);
				}
			}
			catch (Exception x)
			{
				WriteToLog(v, "WARNING: FileSizeInByteForOldestSnap failed " + x.ToString(), LOGLEVEL_TWO);
				return -1;
			}

            return max / 1024 / 1024;
        }
        /// <summary>
        /// Deletes the listed files in the order of knownFilesDeletion and then all .log files
        /// last. It stops with false at the first delete call that fails. An exception in the loops
        /// is caught, and the method still returns true, so callers rely on a fresh listing to find
        /// leftovers.
        /// </summary>
        protected bool DeleteFiles(HostSystem s, VirtualMachine v, string dir, DataTable files)
		{
			if(files == null)return false;
			try
			{
				foreach(var fileType in knownFilesDeletion)
				{
					WriteToLog(v, "FileType: " + fileType, LOGLEVEL_TWO);
					foreach(DataRow dr in files.Rows)
					{
						if(string.IsNullOrEmpty(dr[DTA_COL_DIR].ToString())) continue;
						if(dr[DTA_COL_DIR].ToString().IndexOf(fileType) < 0) continue;
						// A name qualifies when the file type is a suffix of the name. The "-s"
						// entry may match anywhere, because it marks split disk extents such as
						// "disk-s001.vmdk".
						if(dr[DTA_COL_DIR].ToString().IndexOf(fileType) != dr[DTA_COL_DIR].ToString().Length-fileType.Length && fileType != "-s") continue;
						// For the ".vmdk" type, flat extents and names whose last "-s" sits ten
						// characters from the end are skipped, so "disk-s001.vmdk" (length 14,
						// "-s" at index 4) is left to the "-s" pass.
						if(fileType == ".vmdk" && (dr[DTA_COL_DIR].ToString().Contains("-flat") || (dr[DTA_COL_DIR].ToString().LastIndexOf("-s") == dr[DTA_COL_DIR].ToString().Length-10))) continue;
						
						if(fileType == "-s")
						{
							// Requires "-s" after the first character, followed by three digits,
							// and ".vmdk" first found after it. A name too short for the digits
							// throws inside a try, which also skips it.
							int msIndex = dr[DTA_COL_DIR].ToString().LastIndexOf("-s");
							if(msIndex < 1)continue;
							try{int.Parse(dr[DTA_COL_DIR].ToString().Substring(msIndex+2, 1));}catch{continue;}
							try{int.Parse(dr[DTA_COL_DIR].ToString().Substring(msIndex+3, 1));}catch{continue;}
							try{int.Parse(dr[DTA_COL_DIR].ToString().Substring(msIndex+4, 1));}catch{continue;}
							if(dr[DTA_COL_DIR].ToString().IndexOf(".vmdk") < msIndex)continue;
						}
						
						if (IsEsx35compatible(s))
						{
							if (DeleteFile35(s, v, dir + "/" + dr[DTA_COL_DIR].ToString()) == false) return false;
						}
						else
						{
							// Over SSH, entries containing VDR_SUCC_DIR are removed with rmdir and
							// all others with rm -f.
							if (dr[DTA_COL_DIR].ToString().Contains(VDR_SUCC_DIR))
							{
								 if (DeleteDirectoryAgent(s, v, dir + "/" + dr[DTA_COL_DIR].ToString()) == false)
								{
									WriteToLog(v, "WARNING: DG failed. Deletion aborted.", LOGLEVEL_TWO);		// contrary to other ones, DG aborts
									return false;
								}
							}
							else
							{
								if (DeleteFileAgent(s, v, dir + "/" + dr[DTA_COL_DIR].ToString()) == false)
								{
									WriteToLog(v, "WARNING: DG failed. Deletion aborted.", LOGLEVEL_TWO);		// contrary to other ones, DG aborts
									return false;
								}
							}
						}
					}
				}
				WriteToLog(v, "FileType: .log", LOGLEVEL_TWO);
				foreach(DataRow dr in files.Rows)
				{
					if(string.IsNullOrEmpty(dr[DTA_COL_DIR].ToString())) continue;
					if(dr[DTA_COL_DIR].ToString().IndexOf(".log") < 0) continue;
					if(dr[DTA_COL_DIR].ToString().IndexOf(".log") != dr[DTA_COL_DIR].ToString().Length-4) continue;
					
					if (IsEsx35compatible(s))
					{						
						if (DeleteFile35(s, v, dir + "/" + dr[DTA_COL_DIR].ToString()) == false) return false;
					}
					else
					{
						if (DeleteFileAgent(s, v, dir + "/" + dr[DTA_COL_DIR].ToString()) == false)
						{
							WriteToLog(v, "WARNING: DG failed. Deletion aborted.", EventLogEntryType.Warning, 17, false);		// contrary to other ones, DG aborts
							return false;
						}
					}
				}
				
			}
			catch{}
			return true;
		}
		
		/// <summary>
		/// Deletes one datastore file with a vSphere task and returns true on success. An empty
		/// path counts as done. Names ending in .vmdk go through the virtual disk manager, so the
		/// disk's extents are removed with it. "-ctk.vmdk" files are skipped and reported as
		/// deleted.
		/// </summary>
		protected bool DeleteFile35(HostSystem s, VirtualMachine v, string file)
		{
			if(string.IsNullOrEmpty(file))
			{
				return true;
			}
			if (s == null)
			{
				return false;
			}
			if (v == null)
			{
				return false;
			}
			VimBinding servEsx = GetVim(v, s);
			object[] retVal = null;
			ManagedObjectReference mor = null;

			WriteToLog(v, "Deleting " + file, LOGLEVEL_TWO);

			if (file.IndexOf(".vmdk") == (file.Length - 5))
			{
				if(file.IndexOf("-ctk.vmdk") != -1)
				{
					return true;
				}
				WriteToLog(v, "Virtual Disk detected", LOGLEVEL_TWO);
				mor = servEsx.DeleteVirtualDisk_Task(servEsx.RetrieveServiceContent(LVDRComponent.ServiceInstance).virtualDiskManager, file, LVDRComponent.GetDefaultDatacenter());
			}
			else
			{
				mor = servEsx.DeleteDatastoreFile_Task(servEsx.RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, file, LVDRComponent.GetDefaultDatacenter());
			}
			retVal = WaitForValues(v, mor, s);
			// On failure the fault message is logged when retVal[1] holds one; otherwise the cast
			// error is ignored.
			if (retVal[0].Equals(TaskInfoState.success) == false)
			{
				WriteToLog(v, "WARNING: Deletion of " + file + " failed. Deletion aborted.", EventLogEntryType.Warning, 17, false);
				try
				{
					WriteToLog(v, ((LocalizedMethodFault)retVal[1]).localizedMessage, LOGLEVEL_TWO);
				}
				catch
				{
				}
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Runs "rm -f" on the escaped path over SSH. Only a non-zero exit code returns false; an
		/// exception is logged and the method returns true.
		/// </summary>
		protected bool DeleteFileAgent(HostSystem s, VirtualMachine v, string file)
		{
			string cmd = "rm -f " + EscapeCharsSSH(file);
			string output = "";
			string serr = "";
			try
			{
				WriteToLog(v, cmd, LOGLEVEL_TWO);
				SshComm ssh = GetSSH(v, s);
				if (ssh.SendCommand(cmd, ref output, ref serr) != 0)
				{
					WriteToLog(v, "failed:\r\n" + output + "\r\n" + serr, LOGLEVEL_TWO);
					return false;
				}
			}
			catch(Exception x)
			{
				WriteToLog(v, "WARNING: Failed to delete: " + x.ToString(), LOGLEVEL_THREE);
			}
			return true;
		}

		/// <summary>
		/// Runs a Windows rmdir on driveLetter\Local DS-VDR_&lt;group&gt;\dir, for example "E:"
		/// with group "g1" and dir "gen1" gives "E:\Local DS-VDR_g1\gen1". It returns true once the
		/// command has run, whatever its output, which is only logged.
		/// </summary>
		protected bool DeleteDirectoryVCB(HostSystem s, VirtualMachine v, string dir, string driveLetter)
		{
			if (string.IsNullOrEmpty(driveLetter))
			{
				return false;
			}
			try
			{
				WriteToLog(v, "rmdir \""+driveLetter+"\\Local DS-VDR_" + _backupGroup + "\\" + dir + "\"", LOGLEVEL_TWO);
				WriteToLog(v, "delete command result: "+RunWindowsCommandLineCommand(v, "rmdir", "\""+driveLetter+"\\Local DS-VDR_" + _backupGroup + "\\" + dir + "\""), LOGLEVEL_TWO);
				return true;
			}
			catch(Exception x)
			{
				WriteToLog(v, "WARNING: DeleteDirectoryVCB failed", EventLogEntryType.Warning, 17, false);
				WriteToLog(v, x.ToString(), LOGLEVEL_TWO);
			}
			return false;
		}

		/// <summary>
		/// Uses plain rmdir, which only removes an empty folder, so DeleteFiles has to clear it
		/// first. Only exit code 0 counts as success.
		/// </summary>
		protected bool DeleteDirectoryAgent(HostSystem s, VirtualMachine v, string dir)
		{								
			string output = "";
			string serr = "";
			try
			{
				dir = EscapeCharsSSH(dir);
				WriteToLog(v, "rmdir " + dir, LOGLEVEL_TWO);
				SshComm ssh = GetSSH(v, s);
				if (ssh.SendCommand("rmdir " + dir, ref output, ref serr) == 0)
				{
					return true;
				}

				WriteToLog(v, "failed:\r\n" + output + "\r\n" + serr, LOGLEVEL_TWO);

			}
			catch(Exception x)
			{
				WriteToLog(v, "WARNING: DeleteDirectoryAgent failed", EventLogEntryType.Warning, 17, false);
				WriteToLog(v, output + "\r\n" + serr + "\r\n" + x, LOGLEVEL_TWO);
			}
			return false;
		}

		/// <summary>
		/// Removes the folder with a file-manager delete task. If starting or waiting on the task
		/// throws, retVal stays null, and reading it fails into the second catch, which logs and
		/// returns false.
		/// </summary>
		protected bool DeleteDirectory35(HostSystem s, VirtualMachine v, string dir)
		{
			if (s == null)
			{
				return false;
			}
			if (v == null)
			{
				return false;
			}
			VimBinding servEsx = GetVim(v, s);
			WriteToLog(v, "Delete generation folder: " + dir, LOGLEVEL_TWO);
			object[] retVal = null;
			try
			{
				ManagedObjectReference mor = servEsx.DeleteDatastoreFile_Task(servEsx.RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager, dir, LVDRComponent.GetDefaultDatacenter());
				retVal = WaitForValues(v, mor, s);
			}
			catch {}
			try
			{
				if (retVal[0].Equals(TaskInfoState.success))
				{
					return true;
				}
			}
			catch
			{
				WriteToLog(v, "WARNING: Failed to remove generation (35)", EventLogEntryType.Warning, 17, false);
			}
			return false;
		}
		#endregion L2D
	}
	
}
