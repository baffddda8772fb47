/*
 * Finds a VM's backup generations on the backup datastore and returns them as an ordered DataTable
 * with directory, size and success-marker columns. It also holds helpers for proxy VMs.
 * FindGenerationsSorted picks one of two collectors: FindGenerations35, which searches with the
 * datastore browser through the vSphere API, or FindGenerationsAgent, which runs du over SSH. It
 * then copies their rows into a new table grouped by naming scheme and records the row count,
 * summed size and API-format paths on the VirtualMachine object. GetProxyIp reads the guest IP of
 * a VM whose name starts with lvdrepx. FixIpInVmxFile writes guestinfo.lvdrepx network keys into a
 * proxy's vmx by downloading it over HTTP, appending lines and uploading it again.
 * FetchIncrementalBaseVMfromVcenter finds a VM by its managed object reference value and loads its
 * config.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Data;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Services.Protocols;

using Vim25Api;
using SshLib;

namespace Seldara.LVDR
{
    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Returns null when the chosen collector returned null and the collector's own empty table
        /// when it found nothing. Otherwise it returns a new table with the same columns, with rows
        /// appended in this order: live-VM backups, suspend backups, regular LVDR backups, then
        /// DS-VDR backups. In the last two groups, rows without a success marker come before rows
        /// with one. A directory matched by more than one group keeps only its first position.
        /// </summary>
        protected System.Data.DataTable FindGenerationsSorted( HostSystem s, VirtualMachine v, VimBinding serv)
        {
            WriteToLog(v, "The following generations have been detected:", LOGLEVEL_TWO);

            System.Data.DataTable tableGenerations = null;
            // A null host with a vCenter binding goes to the API search against vCenter. A host
            // goes to the API search only if IsEsx35compatible accepts it; every other case uses
            // the SSH du collector.
            if (s == null && serv != null)
            {
                tableGenerations = this.FindGenerations35(null, v, serv); // vCenter 4.1+ with agent
            }
            else if (this.IsEsx35compatible(s))
            {
                tableGenerations = this.FindGenerations35(s, v, null); // direct ESX(i) 3.5
            }
            else
            {
                tableGenerations = this.FindGenerationsAgent(s, v); // ESX 3.0/ vCenter 4.1+ commandline agent
            }

            // Null and empty are kept apart for callers, and both return before the count and path
            // bookkeeping at the end, so v is left unchanged.
            if (tableGenerations == null)
            {
                WriteToLog(v, "No generations found", LOGLEVEL_TWO);
                return null;
            }
            else if (tableGenerations.Rows.Count == 0)
            {
                WriteToLog(v, "No generations found", LOGLEVEL_TWO);
                return tableGenerations;
            }

            // --- Sort generations
            System.Data.DataTable success = tableGenerations.Clone();
            // Clone copies the column schema but no rows, so success starts empty. An exception
            // anywhere in the grouping is only logged; rows added before it are kept, counted and
            // recorded below.
            try
            {
                System.Data.DataRow row = success.NewRow();
                tableGenerations.DefaultView.Sort = DTA_COL_DIR + " DESC";

                // ALL live VM backups
                foreach (System.Data.DataRow dtaRow in tableGenerations.Select("dir LIKE '%Backup_of_" + EscapeRowFilterLiteral(v.Name) + ".%'"))
                {
                    row = success.NewRow();
                    row[DTA_COL_DIR] = dtaRow[DTA_COL_DIR];
                    row[DTA_COL_SPACE_KB] = dtaRow[DTA_COL_SPACE_KB];
                    row[DTA_COL_SUCC] = dtaRow[DTA_COL_SUCC];
                    // Every add is guarded by a lookup for the same directory in success, so a
                    // path already taken by an earlier pattern is not added twice. Quotes in the
                    // path are doubled so the filter string stays well formed.
                    if (success.Select("dir='" + EscapeRowFilterLiteral(row[DTA_COL_DIR]) + "'").Length == 0)
                        success.Rows.Add(row);
                }

                // ALL SUSPEND backups
                foreach (System.Data.DataRow dtaRow in tableGenerations.Select("dir LIKE '%Backup_of_" + EscapeRowFilterLiteral(v.Name) + "'"))
                {
                    row = success.NewRow();
                    row[DTA_COL_DIR] = dtaRow[DTA_COL_DIR];
                    row[DTA_COL_SPACE_KB] = dtaRow[DTA_COL_SPACE_KB];
                    row[DTA_COL_SUCC] = dtaRow[DTA_COL_SUCC];
                    if (success.Select("dir='" + EscapeRowFilterLiteral(row[DTA_COL_DIR]) + "'").Length == 0)
                        success.Rows.Add(row);
                }

                // regular LVDR backups
                tableGenerations.DefaultView.Sort = DTA_COL_DIR + " ASC";
                string success_t = "false";
                // Two passes over the same pattern: the first takes rows whose success column is
                // the text false, the second those with true, so unconfirmed generations of this
                // group come first.
                for (int succ = 0; succ < 2; succ++)
                {
                    if (succ == 1)
                        success_t = "true";

                    foreach (System.Data.DataRow dtaRow in tableGenerations.Select("dir LIKE '%Backup_of_" + EscapeRowFilterLiteral(v.Name) + "_%' AND hassuccfile = '" + success_t + "'"))
                    {
                        row = success.NewRow();
                        row[DTA_COL_DIR] = dtaRow[DTA_COL_DIR];
                        row[DTA_COL_SPACE_KB] = dtaRow[DTA_COL_SPACE_KB];
                        row[DTA_COL_SUCC] = dtaRow[DTA_COL_SUCC];
                        if (success.Select("dir='" + EscapeRowFilterLiteral(row[DTA_COL_DIR]) + "'").Length == 0)
                            success.Rows.Add(row);
                    }
                }

                // regular DS-VDR backups
                for (int i = 0; i < 2; i++)
                {
                    string pattern = "";

                    // With group folders enabled, the pattern starts with the VM's group folder,
                    // so only directories inside that folder match.
                    if (TargetLocationVMfolderGroup)
                        pattern = "Local DS-VDR_" + v.Name + "_" + _backupGroup + "/";

			        // Pass i = 0 looks for the LVDR_ prefix and pass i = 1 for Local DS-VDR_. For
			        // example, a VM named web without group folders gives LVDR_web_ and then Local
			        // DS-VDR_web_, each used as a substring match in the filter below.
			        pattern += ( i == 0 ? "LVDR_" : "Local DS-VDR_" ) + v.Name + "_";

                    success_t = "false";
                    for (int succ = 0; succ < 2; succ++)
                    {
                        if (succ == 1)
                            success_t = "true";

                        foreach (System.Data.DataRow dtaRow in tableGenerations.Select("dir LIKE '%" + EscapeRowFilterLiteral(pattern) + "%' AND hassuccfile = '" + success_t + "'"))
                        {
                            // keep only gens with a timestamp behind the prefix
                            if (new Regex(LVDRComponent.timestampLocationPattern).Match(dtaRow[DTA_COL_DIR].ToString()).Index <= dtaRow[DTA_COL_DIR].ToString().LastIndexOf((i == 0 ? "LVDR_" : "Local DS-VDR_") + v.Name))
                            {
                                // A failed Regex match reports Index 0. So a row is skipped only
                                // when neither the current nor the old timestamp pattern is found
                                // after the last occurrence of prefix plus VM name; a directory
                                // named just LVDR_web_ with nothing behind it is dropped.
                                if (new Regex(LVDRComponent.oldTimestampLocationPattern).Match(dtaRow[DTA_COL_DIR].ToString()).Index <= dtaRow[DTA_COL_DIR].ToString().LastIndexOf((i == 0 ? "LVDR_" : "Local DS-VDR_") + v.Name))
                                {
                                    continue;
                                }
                            }
                            
                            // Unlike the groups above, here the duplicate check comes before the
                            // row is built, and only rows added in this group add to
                            // UsedSpaceKbGensFull.
                            if (success.Select("dir='" + EscapeRowFilterLiteral(dtaRow[DTA_COL_DIR]) + "'").Length == 0)
                            {
                                row = success.NewRow();
                                row[DTA_COL_DIR] = dtaRow[DTA_COL_DIR];
                                row[DTA_COL_SPACE_KB] = dtaRow[DTA_COL_SPACE_KB];
                                try
                                {
                                    if (row[DTA_COL_SPACE_KB] != null && !String.IsNullOrEmpty(row[DTA_COL_SPACE_KB].ToString()))
                                    {
                                        // Adds to the value already stored on v instead of
                                        // resetting it. An unparsable size is logged at level
                                        // three, and the row is still added with its original size
                                        // text.
                                        v.UsedSpaceKbGensFull = v.UsedSpaceKbGensFull + double.Parse(dtaRow[DTA_COL_SPACE_KB].ToString());
                                    }
                                }
                                catch (Exception e)
                                {
                                    WriteToLog(v, "Failed to parse used disk space (s0) for file: " + e.ToString(), LOGLEVEL_THREE);
                                }

                                row[DTA_COL_SUCC] = dtaRow[DTA_COL_SUCC];
                                success.Rows.Add(row);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNING: Catched exception in FindGenerationsSorted: " +
                    e.ToString(), EventLogEntryType.Warning, 17, false);
            }

            // Only a non-empty result updates v: GenerationsCountedFull is overwritten with the
            // row count, and each directory, converted by ConvertLinuxPathToAPIformat, is appended
            // to GenerationsVmxApi in table order.
            if (success != null && success.Rows.Count > 0)
            {
                v.GenerationsCountedFull = success.Rows.Count;

                foreach (DataRow row in success.Rows)
                {
                    v.GenerationsVmxApi.Add(ConvertLinuxPathToAPIformat(row[DTA_COL_DIR].ToString()));
                }
            }

            return success;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted literal of a DataTable
        /// filter expression; for example, vm'a becomes vm''a. Wildcard characters such as % and *
        /// are left as they are.
        /// </summary>
        private static string EscapeRowFilterLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Returns null for a null VM or for a name without the lvdrepx prefix. Otherwise it reads
        /// the guest IP, fetching the guest property only while v.GuestInfo is still null.
        /// </summary>
        protected string GetProxyIp(VirtualMachine v)
        {
            if (v == null)
            {
                return null;
            }

            if (!v.Name.StartsWith("lvdrepx"))
            {
                return null;
            }

            // retry a few times if needed
            int i = 0;
            // Trace: each pass fetches, then sleeps 8 seconds unless the counter has passed 3.
            // After the fourth fetch i is 4, and null is returned without checking that fetch.
            // That makes at most four fetches and three pauses, about 24 seconds. A fetched
            // GuestInfo stays on v, so later calls skip the loop.
            while (v.GuestInfo == null)
            {
                i++;
                v.GuestInfo = (GuestInfo)GetProperties(v, VirtualMachine.GetMOref(v.Value), new String[] { "guest" }, null)[0];

                if(i>3)
                {
                    return null;
                }
                Thread.Sleep(8000);
            }
            return v.GuestInfo.ipAddress;
        }

        /// <summary>
        /// Searches the backup datastore with the datastore browser and returns one row per valid
        /// generation directory: its path, its total size in KB and whether it holds the success
        /// marker. Returns null only for a null VM or when neither host nor binding is given. Every
        /// other failure is logged and the table filled so far, possibly empty, is returned.
        /// </summary>
        protected System.Data.DataTable FindGenerations35(HostSystem s, VirtualMachine v, VimBinding serv)
        {
            if(v == null)
            {
                return null;
            }

            if (s == null && serv == null)
            {
                return null;
            }

            WriteToLog(v, "FindGenerations35 (" + serv + ")", LOGLEVEL_TWO);

            VimBinding apiESX = null;
            // A given binding is used only when no host is passed; with a host, GetVim supplies a
            // session for it even if a binding was also given.
            if (s == null && serv != null)
            {
                apiESX = serv;
            }
            else
            {
                apiESX = GetVim(v, s);
            }

            System.Data.DataTable success = new System.Data.DataTable();

		    success.Columns.Add(DTA_COL_DIR);
		    success.Columns.Add(DTA_COL_SPACE_KB);
            success.Columns.Add(DTA_COL_SUCC);
                        
            try
            {           
			    System.Collections.Generic.List<Datastore> datastores = GetDatastores(apiESX);
			    if(datastores == null)
			    {
				    WriteToLog( v, "ERROR: Fetching datastores failed (FindGenerations35). Aborting...", EventLogEntryType.Error, 17, false);
				    return success;
			    }

			    // The backup datastore is matched by exact name among those visible through the
			    // chosen binding.
			    Datastore datastore = datastores.Find( delegate( Datastore ddd) { return ddd.Name == this.BackupDatastore; });
                if (datastore == null)
                {
                    WriteToLog( v, "ERROR: Fetching datastore failed (FindGenerations35, " + this.BackupDatastore + "). Aborting...", EventLogEntryType.Error, 17, false);
				    return success; 
                }

			    HostDatastoreBrowserSearchSpec searchSpec =	new Vim25Api.HostDatastoreBrowserSearchSpec();
                // The optional bool fields are sent only when their Specified flags are true,
                // which makes the search case sensitive and lists folders first.
                searchSpec.searchCaseInsensitive = false;
                searchSpec.searchCaseInsensitiveSpecified = true;
                searchSpec.sortFoldersFirst = true;
                searchSpec.sortFoldersFirstSpecified = true;
                searchSpec.details = this.fileQflags;
                    
                // Two patterns restrict the top-level search: BACKUP_FILE_PREFIX followed by the
                // VM name and anything, and LVDR_ plus the name plus an underscore. In both, the
                // name goes through EscapeCharsPattern first.
                searchSpec.matchPattern = new String[] { BACKUP_FILE_PREFIX + EscapeCharsPattern(v.Name) + "*", "LVDR_" + EscapeCharsPattern(v.Name) + "_*" };
                
                String baseVMfolder = "";
                if (this.TargetLocationVMfolderGroup)
                    baseVMfolder = "Local DS-VDR_" + EscapeCharsPattern(v.Name) + "_" + _backupGroup + "/";

                String dir3vmfs = BackupDir35() + baseVMfolder;

                WriteToLog( v, "Trying to search now on: " + dir3vmfs, LOGLEVEL_TWO);

				// The result is read as an array whose first element is the final task state and
				// whose third element holds the search result; only a success state is looked at
				// further.
				object[] res = WaitForValues(
					v,
					apiESX.SearchDatastore_Task( datastore.HostDatastoreBrowser, dir3vmfs, searchSpec ),
					s
					);

				
                WriteToLog( v, "res: "+res, LOGLEVEL_THREE);

				if(res[0].Equals(TaskInfoState.success))
                {
                    Vim25Api.HostDatastoreBrowserSearchResults hsr = (Vim25Api.HostDatastoreBrowserSearchResults) res[2];

                    if (hsr == null)
                    {
                        WriteToLog(v, "WARNING: hsr is null", LOGLEVEL_THREE);
                        return success;
                    }
                    else if (hsr.file == null)
                    {
                        WriteToLog(v, "INFO: hsr.file is null", LOGLEVEL_THREE);
                        return success;
                    }

                    // For each matched entry, a second search with the pattern * lists the files
                    // directly in that folder to sum their sizes and spot the success marker. This
                    // costs one task round trip per candidate.
                    foreach (Vim25Api.FileInfo fi in hsr.file)
                    {
                        searchSpec = new Vim25Api.HostDatastoreBrowserSearchSpec();
                        searchSpec.searchCaseInsensitive = false;
                        searchSpec.searchCaseInsensitiveSpecified = true;
                        searchSpec.sortFoldersFirst = true;
                        searchSpec.sortFoldersFirstSpecified = true;
                        searchSpec.details = this.fileQflags;
                        searchSpec.matchPattern = new String[] { "*" };

                        object[] files = WaitForValues(
                            v,
                            apiESX.SearchDatastore_Task(datastore.HostDatastoreBrowser, BackupDir35() + baseVMfolder + FindFileName(fi.path), searchSpec),
                            s
                            );
                        
                        // If the inner search fails, the row is still added when IsValidGeneration
                        // accepts the path, with size 0 and no success flag.
                        Int64 spaceinkbsum = 0;
                        bool hassucc = false;
                        if (files[0].Equals(TaskInfoState.success))
                        {
                            spaceinkbsum = 0;
                            hassucc = false;

                            Vim25Api.HostDatastoreBrowserSearchResults hsr2 = (Vim25Api.HostDatastoreBrowserSearchResults) files[2];
                            if (hsr2 != null && hsr2.file != null)
                            {
                                foreach (Vim25Api.FileInfo fi2 in hsr2.file)
                                {
                                    spaceinkbsum += fi2.fileSize;

                                    if (fi2.path.Contains(VDR_SUCC_DIR))
                                    {
                                        hassucc = true;
                                    }
                                }
                            }
                        }

                        // The same base directory, group folder and entry name form the path
                        // passed to the inner search, to IsValidGeneration and to the stored dir
                        // column.
                        if (IsValidGeneration(v, BackupDir35() + baseVMfolder + FindFileName(fi.path)))
                        {
                            DataRow dtaRow = success.NewRow();
                            dtaRow[DTA_COL_DIR] = BackupDir35() + baseVMfolder + FindFileName(fi.path);
                            // Integer division turns the byte sum into whole KB, truncating, so
                            // 3000 bytes give 2. Columns added by name only are string-typed, so
                            // the bool below is stored as its text, True or False.
                            dtaRow[DTA_COL_SPACE_KB] = spaceinkbsum/1024;
                            dtaRow[DTA_COL_SUCC] = hassucc;
                            success.Rows.Add(dtaRow);
                        }
                    }
			    }
			    else
			    {
				    WriteToLog(v, "WARNING: FindGenerations35 failed. Negative result.", EventLogEntryType.Warning, 17, false);
			    }

            }
            catch (Exception e)
            {
                WriteToLog(v, "WARNING: FindGenerations35 failed. ", EventLogEntryType.Error, 17, false);
                WriteToLog(v, e.ToString(), LOGLEVEL_TWO);
            }

            return success;
        }

        /// <summary>
        /// Runs du over SSH in the backup directory, or in the VM's group folder when group folders
        /// are enabled, and turns each tab-separated size and path line into a row. The size column
        /// keeps du's number as text, and the success column holds the text true or false. Failures
        /// are logged and the rows parsed so far are returned.
        /// </summary>
        protected System.Data.DataTable FindGenerationsAgent( HostSystem hs, VirtualMachine v )
        {
            System.Data.DataTable success = new System.Data.DataTable();

		    success.Columns.Add(DTA_COL_DIR);
		    success.Columns.Add(DTA_COL_SPACE_KB);
            success.Columns.Add(DTA_COL_SUCC);
   
            string cmd = "du " + this.EscapeCharsSSH(this.BackupDirAgent() + "*");
            if(this.TargetLocationVMfolderGroup)
                cmd = "du " + this.EscapeCharsSSH(this.BackupDirAgent() + "Local DS-VDR_" + v.Name + "_" + _backupGroup + "/*");

            WriteToLog( v, cmd, LOGLEVEL_TWO);

            String stdout = "";
		    String stderr = "";
            String[] sizeDir = null;
            
            try
            {
                SshComm s = GetSSH(v, hs);

                // A non-zero exit code is only logged; parsing goes on with whatever stdout holds,
                // so a partial listing still yields rows.
                if (s.SendCommand(cmd, ref stdout, ref stderr) != 0)
                {
                    WriteToLog(v, stdout + "\r\n", LOGLEVEL_THREE);
                }
              
                // Turning CRLF into LF lets a single split on \n handle both line endings.
                stdout = stdout.Replace("\r\n", "\n");

                foreach (String line in stdout.Split('\n'))
                {
                    try
                    {
                        sizeDir = line.Split('\t');

                        // Lines without a tab, such as the trailing empty line, are skipped, and
                        // only non-empty ones are logged.
                        if (sizeDir.Length < 2)
                        {
                           if(!String.IsNullOrEmpty(line))
                                WriteToLog(v, "Invalid array length detected fetching files in generation dir: " + line, LOGLEVEL_TWO);
                           continue;
                        }

                        // ignore success gens
                        if (sizeDir[1].ToString().IndexOf(VDR_SUCC_DIR) > 0)
                        {
                            continue;
                        }

                        // Paths containing VDR_SUCC_DIR after their first character were skipped
                        // above, so marker directories never become rows of their own. The
                        // remaining paths must also pass IsValidGeneration.
                        if (!IsValidGeneration(v, sizeDir[1]))
                        {
                            continue;
                        }

                        DataRow dtaRow = success.NewRow();
                        dtaRow[DTA_COL_DIR] = sizeDir[1];
                        dtaRow[DTA_COL_SPACE_KB] = sizeDir[0];

                        // A generation is marked successful when any du line contains
                        // BACKUP_FILE_PREFIX plus the VM name, VDR_SUCC_DIR and the last path
                        // segment of this directory. All of stdout is scanned again for each row,
                        // so the work grows with the square of the line count.
                        dtaRow[DTA_COL_SUCC] = "false";
                        foreach (String genFile in stdout.Split('\n'))
                        {
                            if (genFile.IndexOf(BACKUP_FILE_PREFIX + v.Name) > 0 && genFile.IndexOf(VDR_SUCC_DIR) > 0 &&
                                genFile.IndexOf(sizeDir[1].ToString().Substring(sizeDir[1].ToString().LastIndexOf("/") + 1)) > -1)
                            {
                                dtaRow[DTA_COL_SUCC] = "true";
                                break;
                            }
                        }

                        // du can report the same directory only once per listing, but the guard
                        // keeps dir unique in the table whatever the input.
                        if (success.Select("dir='" + EscapeRowFilterLiteral(sizeDir[1]) + "'").Length == 0)
                        {
                            success.Rows.Add(dtaRow);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while parsing one line drops only that line; the loop goes on
                        // with the next.
                        WriteToLog(v, "WARNING: Parsing files on generation dir failed: " + e.ToString(), EventLogEntryType.Warning, 17, false);
                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures outside the per-line handling, such as opening the SSH session, log
                // stdout and stderr and return the rows gathered so far.
                WriteToLog(v, "WARNING: FindGenerationsAgent failed: " + e, EventLogEntryType.Warning, 17, false);
                WriteToLog(v, stdout + "\r\n" + stderr, LOGLEVEL_TWO);
            }

            cmd = null;
            stdout = null; stderr = null;
            sizeDir = null;

            return success;
        }

        /// <summary>
        /// Searches every VM returned by GetVmsInVc for the one whose managed object reference
        /// value equals source.BaseVMincBmorValue, and loads its config property. Returns null when
        /// source or that value is missing, when no VM matches, or when the config is still unset
        /// after the retries. Only the first match is used.
        /// </summary>
        protected VirtualMachine FetchIncrementalBaseVMfromVcenter(VirtualMachine source)
        {
            if (source == null || String.IsNullOrEmpty(source.BaseVMincBmorValue))
            {
                WriteToLog(source, "WARNING: Failed to check for incB baseVM as source or source.baseVMincBmoRef is null.", LOGLEVEL_TWO);
                return null;
            }

            VirtualMachine baseVM = null; // the corresponding lvdr baseVM

            List<VirtualMachine> vms = GetVmsInVc(null);

            foreach (VirtualMachine vm in vms)
            {
                if (vm.Value != source.BaseVMincBmorValue)
                    continue;

                baseVM = vm;
                baseVM.Config = new VirtualMachineConfigInfo();
                baseVM.Config.files = new VirtualMachineFileInfo();

                baseVM.Config = (VirtualMachineConfigInfo)GetProperties(source, VirtualMachine.GetMOref(vm.Value), 
                    new String[] { "config" }, null)[0];

                if (baseVM.Config == null)
                {
                    // Up to three more attempts, pausing 0, 3 and 6 seconds after each failure (i
                    // times 3 seconds). The log line itself makes three extra property calls, one
                    // of them for the source VM.
                    for (int i = 0; i < 3; i++)
                    {
                        WriteToLog(source, "WARNING: Config unset, skipping VM '" + vm.Name + "': " + 
                            GetProperties(source, VirtualMachine.GetMOref(vm.Value), new String[] { "config" }, null)[0] + " " +
                            GetProperties(source, VirtualMachine.GetMOref(vm.Value), new String[] { "config" }, null).Length + " " +
                            GetProperties(source, VirtualMachine.GetMOref(source.Value), new String[] { "config" }, null)[0]
                            , LOGLEVEL_TWO);

                        // uncool, but workaround for web client errors
                        baseVM.Config = (VirtualMachineConfigInfo)GetProperties(source, VirtualMachine.GetMOref(vm.Value),
                            new String[] { "config" }, null)[0];
                        if (baseVM.Config != null)
                        {
                            break;
                        }
                        
                        Thread.Sleep(i*3*1000);
                    }
                    if (baseVM.Config == null)
                        return null;
                }

                WriteToLog(source, "Fetched baseVM (FetchIncrementalBaseVMfromVcenter): " +  source.BaseVMincBmorValue + " " + baseVM.Config.files.vmPathName, LOGLEVEL_TWO);
                break;
            }

            return baseVM;
        }

        /// <summary>
        /// Rewrites a proxy VM's vmx on datastore pn.Datastore. It downloads the file over the HTTP
        /// file-access URL of the host or vCenter, saves it locally under the vmx file name, and
        /// appends guestinfo lines for IP, netmask and gateway plus a vmxnet3 adapter type. It then
        /// uploads the result with PUT and deletes the local copy. Returns false on any missing
        /// input or failed step, and true once the upload response has been read.
        /// </summary>
        protected Boolean FixIpInVmxFile(HostSystem exportHostSystem, VirtualMachine proxyVM, ProxyNetConfig pn)
        {
            if (proxyVM == null)
            {
                return false;
            }

            if (exportHostSystem == null)
            {
                return false;
            }

            if (pn == null)
            {
                return false;
            }

            if (String.IsNullOrEmpty(pn.Datastore))
            {
                return false;
            }

            if (pn.Ip == null || String.IsNullOrEmpty(pn.Ip.ToString()))
            {
                return false;
            }

            VimBinding l_api = null;
            String url = null;

            // Hosts whose product version starts with 3.0 are reached through the vCenter binding,
            // with the host's datacenter as dcPath; all others through a host session with the
            // fixed ha-datacenter path. Both URLs expect the vmx in a folder named after the VM.
            if (exportHostSystem.Config.product.version.IndexOf("3.0") == 0)
            {
                // only ESX 3.0.x takes this route and uses vCenter for registration

                WriteToLog((VirtualMachine)null, "Detected ESX 3.0, using vCenter for registration...", LOGLEVEL_THREE);

                l_api = GetVimVcenter(null);
                String urlVc = l_api.Url.Substring(0, l_api.Url.LastIndexOf("/")) + "/folder/" + EscapeCharsUrl(proxyVM.Name) + "/" + EscapeCharsUrl(FindFileName(proxyVM.Config.files.vmPathName)) + "?dcPath=" + FindDatacenter(exportHostSystem).Name + "&dsName="+pn.Datastore;

                url = urlVc;
            }
            else
            {
                // fine to return any host in the cluster
                l_api = GetVim(null, exportHostSystem);
                if (l_api == null)
                {
                    WriteToLog((VirtualMachine)null, "WARNING: fixIpInVmxFile (proxy) missing session for host: " + LVDRComponent.GetIp(exportHostSystem), LOGLEVEL_TWO);
                    return false;
                }

                // The binding URL is cut at its last slash, so a URL ending in /sdk becomes the
                // server root followed by /folder/<vm>/<vmx
                // file>?dcPath=ha-datacenter&dsName=<datastore>.
                String url2 = l_api.Url.Substring(0, l_api.Url.LastIndexOf("/")) + "/folder/" + EscapeCharsUrl(proxyVM.Name) + "/" + EscapeCharsUrl(FindFileName(proxyVM.Config.files.vmPathName)) + "?dcPath=ha-datacenter&dsName=" + pn.Datastore;

                url = url2;
            }

            WriteToLog((VirtualMachine)null, "Fix vmx (fixIpProxy), connecting: " + url, LOGLEVEL_THREE);

            HttpWebRequest Myrequest = null;
            HttpWebResponse Myresponse = null;
            // Up to three GET attempts, pausing 10 seconds after each failure and stopping at the
            // first response. If all three fail, Myresponse stays null, reading its stream below
            // throws, and that catch returns false.
            for (int retry = 0; Myresponse == null && retry < 3; retry++)
            {
                try
                {
                    Myrequest = (HttpWebRequest)WebRequest.Create(url);
                    Myrequest.CookieContainer = new CookieContainer();
                    // Only the first cookie of the API session is copied, so the HTTP request uses
                    // the already authenticated vSphere session. A binding with no cookies throws
                    // here, which returns false.
                    Myrequest.CookieContainer.Add(l_api.CookieContainer.GetCookies(new Uri(l_api.Url))[0]);
                }
                catch (Exception e)
                {
                    WriteToLog((VirtualMachine)null, "Failed to connect to ESX:\r\n" + e.ToString(), LOGLEVEL_TWO);
                    return false;
                }

                try
                {
                    Myresponse = (HttpWebResponse)Myrequest.GetResponse();
                }
                catch (Exception e)
                {
                    WriteToLog((VirtualMachine)null, "WARNING: Reading vmx failed, retry in 10 seconds...\r\n" + e.ToString(), LOGLEVEL_THREE);
                    Thread.Sleep(10000);
                }
            }

            StreamReader reader = null;
            try
            {
                reader = new StreamReader(Myresponse.GetResponseStream());
                String line = null;
                // The local copy goes to the process's working directory under the vmx file name,
                // overwriting any file already there because append is false.
                using (StreamWriter sw = new StreamWriter(FindFileName(proxyVM.Config.files.vmPathName), false))
                {
                    while (!reader.EndOfStream)
                    {
                        line = reader.ReadLine();

                        if (line != null)
                        {
                            sw.WriteLine(line);
                        }
                    }

                    // workaround for users not running with Advanced Net Mgmt
                    line = "guestinfo.lvdrepxip = \"" + pn.Ip.ToString() + "\"";
                    // The added keys go after all original lines, so they end the file.
                    sw.WriteLine(line);

                    if (pn.NetMask == null || String.IsNullOrEmpty(pn.NetMask.ToString()))
                    {
                        line = "guestinfo.lvdrepxnm = \"255.255.255.0\"";
                    }
                    else
                    {
                        line = "guestinfo.lvdrepxnm = \"" + pn.NetMask.ToString() + "\"";
                    }
                    sw.WriteLine(line);

                    if (pn.Gateway == null || String.IsNullOrEmpty(pn.Gateway.ToString()))
                    {
                        line = "guestinfo.lvdrepxgw = \"\"";
                    }
                    else
                    {
                        line = "guestinfo.lvdrepxgw = \"" + pn.Gateway + "\"";
                    }
                    sw.WriteLine(line);

                    // workaround for users not having vmxnet3 drivers
                    line = "ethernet0.virtualDev = \"vmxnet3\"";
                    sw.WriteLine(line);
                }
            }
            catch (Exception e)
            {
                WriteToLog((VirtualMachine)null, "Failed to read/parse vmx file:\r\n" + e.ToString(), LOGLEVEL_THREE);
                url = null;
                Myrequest = null;
                return false;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                if (Myresponse != null)
                    Myresponse.Close();
                Myresponse = null;
            }

            // The upload is a new PUT request to the same URL, carrying the same session cookie.
            Myrequest = (HttpWebRequest)WebRequest.Create(url);
            Myrequest.PreAuthenticate = true;
            Myrequest.Method = "PUT";
            Myrequest.CookieContainer = new CookieContainer();
            Myrequest.CookieContainer.Add(l_api.CookieContainer.GetCookies(new Uri(l_api.Url))[0]);

            try
            {
                using (Stream sw = Myrequest.GetRequestStream())
                {
                    using (FileStream newF = new FileStream(FindFileName(proxyVM.Config.files.vmPathName), FileMode.Open))
                    {
                        // The buffer spans the whole file, so the first read normally returns all
                        // of it, and the loop ends when Read returns 0.
                        Byte[] buffer = new Byte[newF.Length];
                        int len = newF.Read(buffer, 0, buffer.Length);
                        while (len > 0)
                        {
                            sw.Write(buffer, 0, len);
                            len = newF.Read(buffer, 0, buffer.Length);
                        }
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse) Myrequest.GetResponse())
                {
                    using(Stream stream = response.GetResponseStream())
                    {
                        using(StreamReader sr = new StreamReader(stream))
                        {
                            // The server's response body to the PUT is logged as is.
                            WriteToLog((VirtualMachine)null, sr.ReadToEnd(), LOGLEVEL_TWO);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog((VirtualMachine)null, "WARNING: Failed to upload changed vmx file", LOGLEVEL_TWO);
                WriteToLog((VirtualMachine)null, e.ToString(), LOGLEVEL_THREE);
                return false;
            }
            finally
            {
                // The local copy is deleted whether the upload succeeded or failed.
                if (File.Exists(FindFileName(proxyVM.Config.files.vmPathName)))
                {
                    File.Delete(FindFileName(proxyVM.Config.files.vmPathName));
                }
            }

            Myrequest = null;

            url = null;

            return true;
        }

    }
}
