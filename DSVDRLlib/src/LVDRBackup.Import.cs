/*
 * Copies a live physical machine into a virtual machine on the backup datastore through a
 * Converter server, run as a background thread that receives one argument list. The method checks
 * its arguments and the ESX host credentials, then estimates the space it needs from the disk rows
 * stored in the database and checks free space. In non-failsafe mode it rotates generations before
 * this check. Next it opens a Converter session, queries the source, deploys an agent if one is
 * missing, picks disks, builds a conversion job spec, creates or reuses a job and polls it every
 * ten seconds. After a full copy it unregisters the new VM, moves its folder into the timestamped
 * backup directory, rotates generations and can register the copy again in a folder and resource
 * pool.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Management;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SshLib;

using Seldara.LVDR;
using Seldara.LVDR.DB;
using Vim25Api;
using ConverterApi;
using Converter6_1Remote = global::ConverterApi.ConverterService;

namespace Seldara.LVDR
{
    /// <summary>
    /// Backup in LVDRVcCom.
    /// </summary>
    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted DataTable.Select filter;
        /// for example, a'b becomes a''b. Null is returned unchanged, so callers build the filter
        /// with an empty value in that case.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Imports the specified physical machine as a VM onto the backup datastore. Runs in a thread.
        /// </summary>
        /// <param name="arg">VM entry of the physical machine, ESX host, physical machine and timestamp</param>
        protected void Import(Object arg)
        {

            // The argument is expected to be a list of exactly this shape: virtual machine entry,
            // export host, physical machine row, timestamp string. If the list is null or too
            // short, indexing it throws, and the try blocks below catch that.
            List<Object> arglist = arg as List<Object>;

            VirtualMachine vm = null;

            try
            {
                // The 'as' cast yields null for a wrong type and does not throw. Only a null or
                // empty list reaches this catch, and in that case nothing is logged for any
                // particular VM.
                vm = arglist[0] as VirtualMachine;
            }
            catch
            {
                WriteToLog((VirtualMachine)null, "ERROR: Failed to cast input arg to VirtualMachine. Skipping export...", EventLogEntryType.Error, 177, true);

                return;
            }


            HostSystem exportHostSystem = null;

            try
            {
                // A list with fewer than two items throws here. When transfers go through vCenter,
                // the catch falls back to the shared exportToHost instead of giving up.
                exportHostSystem = arglist[1] as HostSystem;
            }
            catch
            {


                if (!useVCenterForTransfer)
                {
                    WriteToLog(vm, "ERROR: Failed to cast input arg to HostSystem. Skipping export...", EventLogEntryType.Error, 177, true);
                    return;
                }


                exportHostSystem = exportToHost;
            }

            // Both a null list entry and a null fallback end up here, so the export stops before
            // any connection is opened.
            if (exportHostSystem == null)
            {
                WriteToLog(vm, "ERROR: ESX host not specified, export is cancelled.", LOGLEVEL_TWO);
                Elog.Add(vm, 2, "ESX host not specified");
                return;
            }

            // Credentials are looked up first by the host's IP and then by its name. A host stored
            // under either form is found.
            LVDR_DataSet.HostsRow esx = FindByAddress(GetIp(exportHostSystem), true);

            if (esx == null)
            {
                esx = FindByAddress(exportHostSystem.Name, true);
            }

            if (esx == null)
            {
                WriteToLog(vm, "ERROR: Login credential to ESX host not specified, export is cancelled.", LOGLEVEL_TWO);
                eLog.AddError(vm, "Login credential to ESX host not specified");
                return;
            }

            // Records the machine in the shared run table once, keyed by its managed object value.
            // A second run for the same machine leaves the table unchanged.
            if (!VMsRun.Contains(vm.Value))
            {
                VMsRun.Add(vm.Value, "");
            }

            // A wrong or missing physical machine row yields null and stops the import. An index
            // past the end of the list would throw instead, and nothing here catches that.
            LVDR_DataSet.PhysicalMachineRow pm = arglist[2] as LVDR_DataSet.PhysicalMachineRow;

            if (pm == null)
            {
                WriteToLog(vm, "ERROR: Physical machine not specified.", LOGLEVEL_TWO);
                Elog.Add(vm, 2, "Physical machine not specified");
                return;
            }

            string timestamp = null;

            try
            {
                // A missing fourth item throws into the empty catch, and a value that is not a
                // string becomes null. In both cases the null check below ends the run.
                timestamp = arglist[3] as String;
            }
            catch
            {

            }
            if (timestamp == null)
            {
                WriteToLog(vm, "ERROR: Timestamp not found.", LOGLEVEL_TWO);
                Elog.Add(vm, 2, "Timestamp not found");
                return;
            }

            UpdateProgressThread(PROGRESS_STEP_0, vm, null); // increase progress bar 0%    

            // The timestamp is stored on the VM object, so later path helpers such as BackupDir35
            // and BackupDirAgent can build per-run folder names.
            vm.Timestamp = timestamp;

            WriteToLog(vm, "\r\n##################################################################\r\n\tThe physical machine '" + vm.Name +
                "' is beginning the backup process (" + DateTime.Now.ToShortTimeString() + ").\r\n##################################################################\r\n\r\n", LOGLEVEL_TWO);

            WriteToLog(vm, "The physical machine '" + vm.Name + "' is beginning the backup process", LOGLEVEL_TWO);

            // The start time is taken before login and all checks, so the elapsed time reported at
            // the end covers the whole import.
            DateTime started = DateTime.Now;

            try
            {
                // Logging in to the export host here is also the only connectivity check before
                // the Converter work starts. A null binding or an exception ends the run.
                if (GetVim(vm, exportHostSystem) == null)
                {
                    WriteToLog(vm, "ERROR: Export failed. Could not login to export host", LOGLEVEL_TWO);
                    eLog.AddError(vm, "Export failed. Could not login to export host");
                    return;
                }
            }
            catch (System.Exception exc)
            {
                WriteToLog((VirtualMachine)null, "ERROR: Failed to login to export host: " + exc.ToString(), EventLogEntryType.Error, 121, true);
                return;
            }


            // A missing backup group is only logged. Settings that are looked up by group later
            // then simply find nothing.
            if (DbData.DataSet.BackupGroups.FindByName(_backupGroup) == null)
            {
                WriteToLog(vm, "BackupGroup could not be found!", LOGLEVEL_TWO);
            }

            // The name and timestamp together name both the target VM and its temporary folder on
            // the datastore. The result is capped at 80 characters: a 90-character combination
            // keeps only its first 80.
            string agenttemppath = vm.Name + "_" + timestamp;
            if (agenttemppath.Length > 80)
            {
                agenttemppath = agenttemppath.Substring(0, 80);
            }

            // Builds a datastore path of the form "[datastore] folder/". It is deleted when the
            // job fails, and it is the source of the move after a full copy succeeds.
            string tempDir = "[" + BackupDatastore + "] " + agenttemppath + "/";

            // Stores the datacenter per VM, because the test-folder cleanup after a failed move
            // reads it from this map instead of looking it up again.
            currentDatacenterMap[vm] = FindDatacenter(exportHostSystem);

            LVDR_DataSet.PhysicalMachineRow fullPM = null;
            // The stored machine row whose host equals the VM name is needed for its id.
            // Disabled-disk entries are keyed as id plus two underscores plus drive letter.
            if (DbData.DataSet.PhysicalMachine.Select("host='" + EscapeFilterValue(vm.Name) + "'").Length > 0)
            {
                fullPM = (LVDR_DataSet.PhysicalMachineRow)(DbData.DataSet.PhysicalMachine.Select("host='" + EscapeFilterValue(vm.Name) + "'")[0]);
            }
            else
            {
                // When no row matches, every stored host and id is written to the detailed log for
                // comparison, and fullPM stays null.
                foreach (LVDR_DataSet.PhysicalMachineRow i in DbData.DataSet.PhysicalMachine.Rows)
                {
                    WriteToLog(vm, i.host + " " + i.id + " " + vm.Name, LOGLEVEL_THREE);
                }
            }

            // specified disk capacity .. may be not yet calculated
            long totalCapacityInKB = -1;
            long addedtotalCapacityInKB = 0;
            try
            {
                // The stored DiskSpaceInKB text is parsed only to report the total size.
                // totalCapacityInKB is assigned again below before anything else reads it, so a
                // parse failure only adds a log entry.
                if (DbData.DataSet.PhysicalMachine.FindByhost(pm.host) == null || string.IsNullOrEmpty(DbData.DataSet.PhysicalMachine.FindByhost(pm.host).DiskSpaceInKB))
                {
                    eLog.Add(vm, 6, "\r\n\tTotal Disk Space: \t\t<Failed>");
                }
                else
                {
                    totalCapacityInKB = Int64.Parse(DbData.DataSet.PhysicalMachine.FindByhost(pm.host).DiskSpaceInKB);
                    eLog.Add(vm, 6, "\r\n\tTotal Disk Space: \t\t" + ConvertKbToGB(totalCapacityInKB) + " GB");
                }
            }
            catch (Exception ex)
            {
                WriteToLog(vm, "INFO: Unable to read the total capacity of attached harddiscs: " + ex.ToString(), LOGLEVEL_TWO);
                eLog.Add(vm, 5, "Unable to read the total capacity of attached harddiscs");
                try
                {
                    WriteToLog(vm, "INFO: " + DbData.DataSet.PhysicalMachine.FindByhost(pm.host).DiskSpaceInKB, LOGLEVEL_THREE);
                }
                catch { }
            }

            // used bytes without bitmap
            // added here, but calculated in creation of targetDisks-array
            long totalUsedInKB = 0;
            long totalDiskCapacityInKB = 0;
            long partitions = 0;
            // Adds up capacity, used space and partition count for this machine's stored disks. A
            // disabled drive is skipped unless its letter equals the single-drive setting, and
            // when that setting is set, only that drive is counted.
            foreach (PhysicalMachineDisk o in DbData.physicalDisks)
            {
                try
                {
                    if (o.PhysicalMachineIdent != vm.Value)
                    {
                        // selected disks for this container
                        continue;
                    }
                    // disabled disks?
                    if (DbData.DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "' AND referencekey = '" + fullPM.id + "__" + o.Drive.Substring(0, 1) + "'").Length > 0)
                    {
                        if (string.IsNullOrEmpty(_backupDiskScsiBusUnit) || o.Drive.Substring(0, 1).ToLower() != _backupDiskScsiBusUnit.ToLower())
                        {
                            continue;
                        }
                    }

                    // Scsi Bus Unit filtering
                    if (string.IsNullOrEmpty(_backupDiskScsiBusUnit) || o.Drive.Substring(0, 1).ToLower() == _backupDiskScsiBusUnit.ToLower())
                    {


                        try
                        {
                            // A negative capacity means the size is unknown. The disk then adds
                            // nothing, not even to the partition count.
                            if (o.CapacityInB < 0)
                            {
                                WriteToLog(vm, "WARNING: Skipped adding used diskspace for disk to total capacity.", LOGLEVEL_THREE);
                                continue;
                            }
                            // Bytes become KB by integer division, so a disk of 1,500 bytes adds 1
                            // KB.
                            totalDiskCapacityInKB += (o.CapacityInB / 1024);
                            totalUsedInKB += (o.UsedInB / 1024);
                            partitions++;
                        }
                        catch (Exception ex)
                        {
                            WriteToLog(vm, "WARNING: Failed to verify disksspace used for disk: " + ex, LOGLEVEL_THREE);
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteToLog(vm, "INFO: Unable to read the total capacity of attached harddiscs: " + ex.ToString(), LOGLEVEL_TWO);
                    eLog.Add(vm, 5, "Unable to read the total capacity of attached harddiscs");
                }
            }

            bool incrementalPtoV = false;
            try
            {
                // Reads the group's ptovIncremental parameter for the current export method. A
                // missing parameter or a value that Boolean.Parse rejects leaves a full copy
                // selected.
                incrementalPtoV = Boolean.Parse(DbData.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "ptovIncremental").Value.Trim());
            }
            catch
            {
            }

            WriteToLog(vm, "INFO: incrementalPtoV: " + incrementalPtoV.ToString(), LOGLEVEL_TWO);

            //Full V2P (create volume from emty)

            if (incrementalPtoV)
            {
                // Incremental mode reserves the full disk capacity. Its target disks are flat, not
                // thin, as set in the disk spec below.
                totalCapacityInKB = totalDiskCapacityInKB;
            }
            else
            {
                // A full copy reserves used space plus 20 percent plus 5 MB (5*1024 KB) per
                // partition. Example: 10,000,000 KB used on 2 partitions gives 12,000,000 + 10,240
                // = 12,010,240 KB.
                totalCapacityInKB = totalUsedInKB * 120 / 100 + 5 * 1024 * partitions;
            }

            eLog.Add(vm, 6, "\r\n\tTotal Disk Space (needed for import): " + ConvertKbToGB(totalCapacityInKB) + " GB");


            long freeDiskSpaceOnTargetKB = 0; // calculate after rotation.

            WriteToLog(vm, "Trying to check available disk space...", LOGLEVEL_TWO);
            // A negative result means the free space could not be determined. Both modes below
            // treat that as a warning and carry on.
            freeDiskSpaceOnTargetKB = FreeDiskSpaceOnTargetKb(exportHostSystem, vm, false);

            // fast-check without rotate

            if (failSafeRotation)
            {
                // In failsafe mode, old generations are rotated only after the new copy has been
                // moved, so the space check here runs against the datastore as it is now.
                if (freeDiskSpaceOnTargetKB < 0)
                {
                    WriteToLog(vm, "WARNING: Unable to check available disk space (all spec'ed disks) on " + BackupDir35(vm, timestamp) + ".", EventLogEntryType.Warning, 0, false);
                    eLog.Add(vm, 5, "Unable to check available disk space (all spec'ed disks) on " + BackupDir35(vm, timestamp) + ".\r\n");
                }
                else
                {
                    if (totalCapacityInKB > freeDiskSpaceOnTargetKB)
                    {
                        // A shortfall ends the run only while the disk space check is enabled.
                        // Otherwise it is logged and the copy goes ahead anyway.
                        if (DiskSpaceCheckEnabled)
                        {
                            eLog.Add(vm, 6, "\r\n\tStatus: ERROR\r\n");
                            string exc = "Not enough diskspace. Required: " + ConvertKbToGB(totalCapacityInKB) + " GB, Available: " + ConvertKbToGB(freeDiskSpaceOnTargetKB) + " GB";
                            WriteToLog(vm, exc, LOGLEVEL_TWO);
                            eLog.AddError(vm, exc);
                            return;
                        }
                        else
                        {
                            WriteToLog(vm, "Diskspace check disabled", LOGLEVEL_TWO);
                        }
                    }
                }
            }


            // rotation must happen before client starts data transmission
            if (!failSafeRotation)
            {
                // In non-failsafe mode, rotation runs before the source starts sending data, so
                // the space freed by rotation is counted in the new free-space reading.
                RotateGenerations(exportHostSystem, vm);

                // recalculate freespace
                freeDiskSpaceOnTargetKB = FreeDiskSpaceOnTargetKb(vm);

                if (freeDiskSpaceOnTargetKB < 0)
                {
                    WriteToLog(vm, "WARNING: Unable to check available disk space (all spec'ed disks) on '" + BackupDatastore + "'.", EventLogEntryType.Warning, 0, false);
                    eLog.Add(vm, 5, "Unable to check available disk space (all spec'ed disks) on '" + BackupDatastore + "'.\r\n");
                }
                else
                {
                    List<Disk> disksToSnapshot = new List<Disk>();
                    // The whole import is wrapped in one placeholder disk whose size is
                    // totalCapacityInKB / 1024, so CheckDiskspace can compare it with the free KB
                    // in a single call.
                    Disk hdDisk = new Disk("physicalDisks", 0, 0, 0, null, null, null, "physicalDisks" + vm.Name, totalCapacityInKB / 1024);
                    disksToSnapshot.Add(hdDisk);

                    if (!CheckDiskspace(disksToSnapshot, vm, freeDiskSpaceOnTargetKB)) // kBytes
                    {
                        eLog.Add(vm, 6, "\r\n\tStatus: ERROR\r\n");
                        return;
                    }
                }
            }


            // The name says attempts, but the value is used as seconds. Each failed agent
            // validation below sleeps 180 * 1000 ms, which is three minutes.
            int maxloginAttempts = 180; // waits for agent to be up
            int maxRetryCount = 5; // retrieving converter infos : disks etc

            bool useESXCredentials = false;

            string user = "";
            string pass = "";
            // Scans all settings rows for the Converter account. The last row with each name wins,
            // and the password is decrypted.
            foreach (LVDR_DataSet.SettingsRow i in DbData.DataSet.Settings.Rows)
            {
                if (i.name == "ConvUser")
                {
                    user = i.value;
                }
                if (i.name == "ConvPass")
                {
                    pass = Decrypt(i.value, false);
                }
            }
            // Without a configured Converter user, the session impersonates the calling account
            // instead of logging in with a name and password.
            useESXCredentials = string.IsNullOrEmpty(user);



            ConverterApi.ManagedObjectReference converterServiceRef = new ConverterApi.ManagedObjectReference();
            converterServiceRef.type = "ConverterServiceInstance";
            converterServiceRef.Value = "ServiceInstance";

            // Every SOAP call below goes to this URL. The CookieContainer keeps the session cookie
            // from the login, so later calls run in the same session.
            var SyncURL = getConverterHttpsUrl();

            WriteToLog(vm, "Converter server url: " + SyncURL, LOGLEVEL_TWO);

            Converter6_1Remote converterService = new Converter6_1Remote();
            converterService.Url = SyncURL;
            converterService.CookieContainer = new System.Net.CookieContainer();

            // Enable TLS1.1/TLS1.2
            System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            // Add remote cert validation handler (TLS hash checking)
            System.Net.ServicePointManager.ServerCertificateValidationCallback = new
               System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidation);


            // Retrieve the service content.
            var serviceContent = new ConverterApi.ConverterServiceContent();

            ConverterServerContent oContent = null;
            ConverterUserSession oSession = null;

            try
            {

                // The service content supplies the session, query, agent, conversion and task
                // managers that every later Converter call passes in.
                oContent = (ConverterServerContent)converterService.ConverterRetrieveServiceContent(converterServiceRef);

                if (oContent.sessionManager == null)
                {
                    WriteToLog(vm, "ERROR: Session Manager is null", LOGLEVEL_TWO);
                    return;
                }

                if (useESXCredentials)
                {
                    oSession = converterService.ConverterImpersonate(oContent.sessionManager, null);
                }
                else
                {
                    oSession = converterService.ConverterLogin(oContent.sessionManager, user, pass, null);
                }

                if (oSession == null)
                {
                    WriteToLog(vm, "ERROR: Failed to fetch a user session", LOGLEVEL_TWO);
                    return;
                }

                WriteToLog(vm, "SUCCESS (Converter server connection)", LOGLEVEL_TWO);
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                // The SOAP fault's actor, code and detail XML are logged, and the run ends before
                // any job spec is built.
                WriteToLog(vm, "ERROR: Caught SoapException (init) -  Actor : " + e.Actor + " Code : " + e.Code +
                   " Detail XML : " + e.Detail.OuterXml, LOGLEVEL_TWO);
                return;
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Caught Exception (init):  Name : " + e.GetType().Name +
                                     " Message : " + e.Message + " Trace : " +
                                     e.StackTrace, LOGLEVEL_TWO);
                return;
            }





            // The job spec is filled in step by step: source, cloning target, storage, network and
            // hardware parameters. It is submitted only in the job loop further down.
            var spec = new ConverterServerConversionConversionJobSpec();

            spec.name = "Local DS-VDR VMware import JOB: " + _backupGroup;
            spec.description = vm.Name;
            spec.firstRunSpecified = false;
            spec.startSuspended = false;
            spec.startSuspendedSpecified = true;

            // Specify the source machine.
            var location = new ConverterComputerSpecLiveComputerLocation();
            // The source is reached by hostname with the credentials stored for the physical
            // machine. The passphrase is decrypted each time it is needed.
            location.hostname = pm.host;
            location.username = pm.username;
            location.password = Decrypt(pm.passphrase, false);
            // Possible OS Types - ConverterOsType windowsOs linuxOs

            // set default os to windows (windows support only in converter 6.1)
            location.osType = "windowsOs"; 

            var computerSpec = new ConverterComputerSpec();
            computerSpec.location = location;

            ConverterComputerInfo computerInfo = null;

            bool retryingFAILED = false;

            // Up to three query attempts. Each failure either adds a certificate thumbprint or
            // switches the OS type, then tries again.
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    /* Query source information.

                       This needed to figure out which mounted volumes are available in the OS level an how the source disks relate to those.
                       Without this we are not able to figure out which disks to clone in the V2P.
                       */
                    computerInfo = converterService.ConverterQuery(oContent.queryManager, computerSpec);

                    if (computerInfo == null)
                    {
                        WriteToLog(vm, "WARNING: Failed to fetch disks/info from PM - Converter agent issues!", LOGLEVEL_TWO);
                    }
                    else if (computerInfo.osInfo == null)
                    {
                        WriteToLog(vm, "WARNING: Failed to detect OS-info from source PM - Converter agent issues!", LOGLEVEL_TWO);
                    }
                    else
                    {
                        WriteToLog(vm, "\r\n" + "Detected disks, count: " + computerInfo.osInfo.logicalVolumeInfo.Length + "\r\nOS: " + computerInfo.osInfo.hostname + " "
                            + computerInfo.osInfo.osVersion.osType + "\r\nhardware.config: " + computerInfo.hardwareInfo.configInfo.guestFullName, LOGLEVEL_THREE);
                    }

                    // When the query returned no info or no OS info, this dereference throws, and
                    // control passes to the retry handling below.
                    location.osType = computerInfo.osInfo.osVersion.osType;
                }
                catch (Exception converterinfo_exception)
                {

                    // A certificate thumbprint named in the error is copied into the source
                    // location's sslThumbprint, so the next attempt can verify the agent
                    // certificate.
                    if (converterinfo_exception.ToString().ToLower().Contains("thumbprint"))
                    {
                        string thumbp = converterinfo_exception.Message.Substring(converterinfo_exception.Message.IndexOf("thumbprint"));
                        if (!retryingFAILED)
                        {
                            // On the first pass the text after the first colon is taken. After a
                            // Linux retry, the text between the first and last single quotes is
                            // taken instead.
                            thumbp = thumbp.Substring(thumbp.IndexOf(":") + 2, thumbp.LastIndexOf(":") - thumbp.IndexOf(":") + 1);
                        }
                        else
                        {
                            //64bits
                            thumbp = thumbp.Substring(thumbp.IndexOf("'") + 1, thumbp.LastIndexOf("'") - thumbp.IndexOf("'") - 1);
                        }
                        ((ConverterComputerSpecLiveComputerLocation)computerSpec.location).sslThumbprint = thumbp;
                        WriteToLog(vm, ((ConverterComputerSpecLiveComputerLocation)computerSpec.location).sslThumbprint, LOGLEVEL_THREE);
                        WriteToLog(vm, "Retrying for linuxOs with sslThumbprint now...", LOGLEVEL_THREE);
                        continue;
                    }

                    // if windows os spec not succesfull, try linux os
                    if (!((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType.ToLower().Contains("linux"))
                    {
                        ((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType = "linuxOs";
                        WriteToLog(vm, "Retrying for linuxOs now...", LOGLEVEL_THREE);
                        WriteToLog(vm, ((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType, LOGLEVEL_THREE);
                        retryingFAILED = true;
                        continue;
                    }
                    else
                    {
                        WriteToLog(vm, "INFO: Failed to fetch computerInfo details", LOGLEVEL_TWO);
                        WriteToLog(vm, converterinfo_exception.ToString(), LOGLEVEL_THREE);
                    }
                    break; ;

                }

            }
            WriteToLog(vm, "pOS: " + ((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType + " hostname: " + ((ConverterComputerSpecLiveComputerLocation)computerSpec.location).hostname, LOGLEVEL_TWO);

            // Other OS types are only logged here. The run does not stop at this point.
            if ((!((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType.ToLower().Equals("windowsos")) && (!((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType.ToLower().Equals("linuxos")))
            {

                // temporay check .. till linux os is also supported in V2P

                WriteToLog(vm, "ERROR: Unsupported OS type - supported only for Windows sources !", LOGLEVEL_TWO);
            }


            bool agentInstalledWin = false;


            // Non-Windows sources are treated as having an agent. Only a Windows source goes
            // through agent validation and, if needed, installation.
            if (!location.osType.ToLower().Equals("windowsos"))
            {
                agentInstalledWin = true;
            }
            else
            {
                // Validate if agent is installed on the target machine; if not install it.
                try
                {
                    // Validation succeeds when the call returns. Any exception is taken to mean
                    // the agent is missing or unreachable.
                    converterService.ConverterValidateAgentAvailability(oContent.queryManager, computerSpec);
                    agentInstalledWin = true;
                }
                catch (Exception ex)
                {
                    WriteToLog(vm, "Agent isn't installed on target machine " + pm.host + " '" + ex.Message + "'. Try to install agent...", LOGLEVEL_THREE);
                }


                bool NoWindowsServiceStart = false;
                // Port 9089 is the agent port passed to the install call.
                int converterPort = 9089;

                //Reinstall agent if possible to install connection issues


                if (!agentInstalledWin)
                {
                    WriteToLog(vm, "Converter agent is not installed, installing now...", LOGLEVEL_TWO);
                    try
                    {

                        ConverterAgentManagerAgentDeploymentResult agentInfo = converterService.ConverterInstallAgent(oContent.agentManager, pm.host,
                            converterPort, true, pm.username, Decrypt(pm.passphrase, false), NoWindowsServiceStart, true);

                        // Any status other than success is logged as a failed installation and
                        // ends the run.
                        if (agentInfo.status != ConverterAgentManagerDeploymentStatus.success)
                        {
                            WriteToLog(vm, "ERROR: Installing Converter agent failed: " + agentInfo.status, LOGLEVEL_TWO);
                            eLog.AddError(vm, "Installing Converter agent failed.");
                            return;
                        }

                        if (agentInfo.status == ConverterAgentManagerDeploymentStatus.rebootRequired & NoWindowsServiceStart)
                        {
                            WriteToLog(vm, "ERROR: A reboot of the physical source " + pm.host + " is required for the agent installation to succeed. Please try the P2V after rebooting the source", LOGLEVEL_TWO);
                            eLog.AddError(vm, "Failed to validate Converter agent state (restart required).");
                            return;

                        }
                        if (agentInfo.status == ConverterAgentManagerDeploymentStatus.rebootRequired && !NoWindowsServiceStart)
                        {
                            // When a reboot is needed and the Windows service start was not
                            // suppressed, the source is rebooted remotely. Validation below then
                            // waits for it.
                            converterService.ConverterRebootMachine(oContent.agentManager, pm.host, pm.username, Decrypt(pm.passphrase, false));
                            WriteToLog(vm, "Reboot of the physical source " + pm.host + " has been initiated.", LOGLEVEL_TWO);
                        }

                        //temporary because agent deployment may take a while - see: KB 2052187

                        String useless = "";
                        // Up to five checks (maxRetryCount). Each failed check sleeps three
                        // minutes, so an agent that never comes up adds about fifteen minutes
                        // before the run gives up.
                        for (int y = 0; y < maxRetryCount; ++y)
                        {
                            try
                            {
                                converterService.ConverterValidateAgentAvailability(oContent.queryManager, computerSpec);
                                agentInstalledWin = true;
                                break;
                            }
                            catch (Exception ex)
                            {
                                WriteToLog(vm, "WARNING: Caught Exception : " + ex.Message + " Trying again...", LOGLEVEL_TWO);
                                useless = ex.Message;
                                Thread.Sleep(maxloginAttempts * 1000); // wait untill agent has started 
                            }
                        }

                        if (!agentInstalledWin)
                        {
                            WriteToLog(vm, "ERROR: Failed to validate Converter agent state. Exiting....", LOGLEVEL_TWO);
                            eLog.AddError(vm, "Failed to validate Converter agent state. Exception: " + useless);
                            return;
                        }


                    }
                    catch (System.Web.Services.Protocols.SoapException e)
                    {
                        eLog.AddError(vm, "Failed to validate Converter agent state (prob. network issues).");
                        WriteToLog(vm, "ERROR: Caught SoapException (install agent) -  Actor : " + e.Actor + " Code : " + e.Code +
                               " Detail XML : " + e.Detail.OuterXml + "\r\n" + e.ToString(), LOGLEVEL_TWO);
                        // A fault text containing "incorrect user" adds a hint to check the stored
                        // login for the physical machine.
                        if (e.ToString().ToLower().Contains("incorrect user"))
                        {
                            eLog.AddError(vm, "Please verify login to physical machine.");
                        }
                        return;
                    }
                    catch (Exception e)
                    {
                        eLog.AddError(vm, "Failed to connect to VMware Converter Agent (Uninstall/Reinstall Agent manually is recommended).");
                        WriteToLog(vm, "ERROR: Caught Exception (install agent) :  Name : " + e.GetType().Name +
                                " Message : " + e.Message + " Trace : " + e.StackTrace, LOGLEVEL_TWO);
                        return;
                    }
                }
                WriteToLog(vm, "SUCCESS (Converter agent)", LOGLEVEL_TWO);
            }
            // end of supported version check for windows

            ConverterComputerHardwareInfo hwinfo = null;
            List<String> disks = new List<string>();

            try
            {
                // The hardware query gives the order of disk ids used later. Disk positions in the
                // job spec refer to indexes in this list.
                hwinfo = converterService.ConverterQuery(oContent.queryManager, computerSpec).hardwareInfo;
                if ((hwinfo == null) || (hwinfo.storage == null))
                {
                    disks = null;
                    WriteToLog(vm, "WARNING: Failed to detect storage/disk info from source PM - Converter agent issues!", LOGLEVEL_TWO);
                }
                else
                {
                    WriteToLog(vm, "Detected disks, count: " + hwinfo.storage.disk.Length, LOGLEVEL_THREE);

                    // Determine disks
                    foreach (ConverterStorageInfoDiskInfo tmpDisk in hwinfo.storage.disk)
                    {                        
                        // Entries without a disk id are left out of the list, and a null list
                        // later means "keep the Converter defaults".
                        if ((tmpDisk != null) && (tmpDisk.diskId != null))
                        {
                            WriteToLog(vm, "DISK: id: " + tmpDisk.diskId + ", used-Space (kB): " + tmpDisk.diskUsageInBytes / 1024, LOGLEVEL_THREE);
                            WriteToLog(vm, tmpDisk.biosNumber + " " + tmpDisk.lvgName + " " + tmpDisk.signature, LOGLEVEL_THREE);
                            disks.Add(tmpDisk.diskId);
                        }
                    }

                    // Determine source volumes
                    foreach (var converterStorageInfoVolumeInfo in hwinfo.storage.volume)
                    {
                        if ((converterStorageInfoVolumeInfo != null) && (converterStorageInfoVolumeInfo.diskId != null))
                        {
                            WriteToLog(vm, "DISK: id: " + converterStorageInfoVolumeInfo.volumeId + ", used-Space (kB): " + converterStorageInfoVolumeInfo.spaceUsedInBytes / 1024, LOGLEVEL_THREE);
                            WriteToLog(vm, converterStorageInfoVolumeInfo.label + " " + converterStorageInfoVolumeInfo.fileSystem + " " + converterStorageInfoVolumeInfo.diskId, LOGLEVEL_THREE);

                        }
                    }
                }
            }
            catch (System.Exception rex)
            {
                WriteToLog(vm, "ERROR: Failed to fetch/read disks from source", LOGLEVEL_TWO);
                WriteToLog(vm, rex.ToString(), LOGLEVEL_THREE);
                disks = null;
            }


            // fetch available mount points
            int ndno = -1;

            List<int> selectedDisks = new List<int>();

            ConverterComputerOsInfo osInfo = null;

            try
            {
                // The OS volume info is logged only. A failure leaves osInfo null, and disk
                // selection below still runs, with a warning for each disk.
                osInfo = converterService.ConverterQuery(oContent.queryManager, computerSpec).osInfo;

                // log only
                foreach (ConverterComputerOsInfoLogicalVolumeInfo i in osInfo.logicalVolumeInfo)
                {
                    string path = "";
                    string volumeId = "";

                    if (i.mountPoint != null)
                    {
                        if (i.mountPoint.Length > 0)
                        {
                            path = i.mountPoint[0];
                        }
                    }

                    if (i.volumeId != null)
                    {
                        volumeId = i.volumeId;
                    }

                    WriteToLog(vm, "Converter fetched mount point: " + path + " " + volumeId, LOGLEVEL_THREE);
                }
            }
            catch (Exception ex)
            {
                WriteToLog(vm, "WARNING: Failed to fetch OsInfo (volume letters): " + ex.ToString(), LOGLEVEL_THREE);
            }

            //Added for V2V and disable disk 
            try
            {

                // Without the database row, the ids needed for disabled-disk keys are unknown, so
                // no disk is selected here. The fallback below then selects all disks.
                if (fullPM == null)
                {
                    WriteToLog(vm, "WARNING: Failed to fetch PM from database, disabling disks out of work...", LOGLEVEL_TWO);
                }
                else
                {

                    // disable selected disks
                    if (DbData.DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "'").Length > 0)
                    {
                        foreach (PhysicalMachineDisk o in DbData.physicalDisks)
                        {
                            if (o.PhysicalMachineIdent != vm.Value)
                            {
                                continue;
                            }

                            // Numbers are counted over this machine's database disks in database
                            // order, and those numbers go into selectedDisks.
                            ndno++;


                            if (osInfo == null)
                            {
                                WriteToLog(vm, "WARNING: Failed to read disk config from physical machine, possibly unable to disable disks...", LOGLEVEL_THREE);
                            }
                            else
                            {
                                foreach (ConverterComputerOsInfoLogicalVolumeInfo i in osInfo.logicalVolumeInfo)
                                {
                                    string path = "";
                                    string volumeId = "";

                                    if (i.mountPoint != null)
                                    {
                                        if (i.mountPoint.Length > 0)
                                        {
                                            path = i.mountPoint[0];
                                        }
                                    }

                                    if (i.volumeId != null)
                                    {
                                        volumeId = i.volumeId;
                                    }

                                    WriteToLog(vm, "Converter fetched mount point: " + path + " " + volumeId + " " + o.Drive.Substring(0, 1), LOGLEVEL_THREE);
                                }
                            }

                            if (DbData.DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "' AND referencekey = '" + fullPM.id + "__" + o.Drive.Substring(0, 1) + "'").Length > 0)
                            {
                                if (string.IsNullOrEmpty(_backupDiskScsiBusUnit) || o.Drive.Substring(0, 1).ToLower() != _backupDiskScsiBusUnit.ToLower())
                                {
                                    WriteToLog(vm, "WARNING: " + o.Drive + " is skipped due disabled setting", EventLogEntryType.Warning, 123, false);
                                    // The key id plus two underscores plus drive letter is
                                    // recorded once in the shared disabled-disk table. The VM
                                    // itself is recorded under its own value below.
                                    if (!MsDisabledDisks.Contains(fullPM.id + "__" + o.Drive.Substring(0, 1)))
                                    {
                                        MsDisabledDisks.Add(fullPM.id + "__" + o.Drive.Substring(0, 1), "");
                                    }

                                    // The shared disabled counter collects the capacity skipped
                                    // here in KB, for use outside this method.
                                    disabledBytesByDiskInKb += o.CapacityInB / 1024;

                                    eLog.Add(vm, 6, "\r\n\tHard Disk " + ndno + "\r\n\tPath: " + o.Drive + "\r\n\tSize: " + ConvertKbToGB(o.CapacityInB / 1024) +
                                       " GB\r\n\tStatus: DISABLED\r\n");


                                    if (!MsDisabledDisks.Contains(vm.Value))
                                    {
                                        MsDisabledDisks.Add(vm.Value, vm);
                                    }

                                    continue;
                                }
                            }

                            // skip disk not spec'ed in SCSI-Backup setting
                            if (string.IsNullOrEmpty(_backupDiskScsiBusUnit) || o.Drive.Substring(0, 1).ToLower() == _backupDiskScsiBusUnit.ToLower())
                            {
                                WriteToLog(vm, "Selecting drive " + o.Drive + " with id=" + ndno + " for import", LOGLEVEL_TWO);
                                eLog.Add(vm, 6, "\r\n\tHard Disk " + ndno + "\r\n\tPath: " + o.Drive + "\r\n\tSize: " + ConvertKbToGB(o.CapacityInB / 1024) + " GB\r\n");

                                selectedDisks.Add(ndno);
                                // Only selected disks count toward the transfer total that is
                                // added to the success statistics after the job.
                                addedtotalCapacityInKB += (o.CapacityInB / 1024);
                            }
                        }
                    }
                    else
                    {
                        // V2P - with selection of all the disks (enabled, disabled)

                        foreach (PhysicalMachineDisk o in DbData.physicalDisks)
                        {
                            if (o.PhysicalMachineIdent != vm.Value)
                            {
                                continue;
                            }
                            ndno++;

                            WriteToLog(vm, "Selecting drive " + o.Drive + " with id=" + ndno + " for import", LOGLEVEL_TWO);

                            eLog.Add(vm, 6, "\r\n\tHard Disk " + ndno + "\r\n\tPath: " + o.Drive + "\r\n\tSize: " + ConvertKbToGB(o.CapacityInB / 1024) + " GB\r\n");

                            selectedDisks.Add(ndno);
                            addedtotalCapacityInKB += (o.CapacityInB / 1024);
                        }
                    }
                }

            }
            catch (System.Exception eaex)
            {
                WriteToLog(vm, "ERROR: Failed verify disabled disks", LOGLEVEL_TWO);
                WriteToLog(vm, eaex.ToString(), LOGLEVEL_THREE);
            }

            // The source spec is shared with the query calls above, so any thumbprint or OS type
            // found there is carried into the job.
            spec.source = computerSpec;
            WriteToLog(vm, "jobSpec thumbprint: " + ((ConverterComputerSpecLiveComputerLocation)spec.source.location).sslThumbprint, LOGLEVEL_THREE);
            var conversionParams = new ConverterConversionParams();

            // The Specified flags are needed so the serialized SOAP request actually sends the
            // boolean values.
            conversionParams.doClone = true;
            conversionParams.doCloneSpecified = true; // Perform a cloning operation.

            var cloningParams = new ConverterCloningParams();

            // Set the target VM parameters.
            var targetVm = new ConverterTargetVmSpec();
            // The target VM takes the same name as the temporary folder, which later allows it to
            // be found by inventory path for unregistering.
            targetVm.name = agenttemppath;

            var managedVmLocation = new ConverterTargetVmSpecManagedVmLocation();

            var vimCredentials =
                new ConverterVimConnectionSpecLoginVimCredentials();

            if (FindByAddress(exportHostSystem.Name, true) == null)
            {
                esx = FindByAddress(GetIp(exportHostSystem), true);
            }

            // The target is reached through vCenter with the stored vCenter account, not the ESX
            // host credentials looked up earlier.
            vimCredentials.password = Decrypt(VcPwd, false);
            vimCredentials.username = VcUser;

            // set VC to use:
            var vimAccess = new ConverterVimConnectionSpec();
            vimAccess.hostname = VcenterIP;
            vimAccess.credentials = vimCredentials;
            // Peer verification is turned off. An SSL verification fault during job creation fills
            // in sslThumbprint on this connection and the job is retried.
            vimAccess.verifyPeer = false;
            vimAccess.verifyPeerSpecified = true;

            managedVmLocation.vimConnect = vimAccess;
            targetVm.location = managedVmLocation;


            // Places the new VM on this specific ESX host through a HostSystem reference built
            // from the host's id.
            targetVm.productVersion = "PRODUCT_MANAGED";

            var hostRef = new ConverterApi.ManagedObjectReference();
            hostRef.type = "HostSystem";
            hostRef.Value = exportHostSystem.Id;

            eLog.Add(vm, 6, "\r\n\tTarget ESX: " + GetIp(exportHostSystem) + " (vCenter: " + VcenterIP + ")");
            WriteToLog(vm, "Target ESX: " + GetIp(exportHostSystem) + " (vCenter: " + VcenterIP + ")", LOGLEVEL_TWO);

            managedVmLocation.host = hostRef;


            cloningParams.target = targetVm;

            var storageParams = new ConverterStorageParams();
            // Volume-based cloning copies at the volume level. The per-disk target parameters
            // below choose which source disks get target disks.
            storageParams.cloningMode = "volumeBasedCloning";


            //start with 0 - not selection
            ndno = 0;
            // With no disk list from the hardware query, no target disk parameters are set, and
            // the storage params only name the cloning mode.
            if (disks != null)
            {
                // An empty selection (for example when fullPM was missing) is widened to every
                // disk index from the hardware query.
                if (selectedDisks.Count < 1)
                {
                    // all disks (enabled, disabled)
                    for (int h = 0; h < disks.Count; h++)
                    {
                        selectedDisks.Add(h);
                    }
                }
                // job spec - source
                // Update job search settings
                try
                {

                    if (selectedDisks.Count > 0)
                    {
                        // A disk gets a target disk only when some volume lives on it. Its
                        // position in the hardware disk list must also be among the selected
                        // numbers, and each position is added once.
                        List<Int32> disksUsedByVolumes = new List<Int32>();

                        foreach (var converterStorageInfoVolumeInfo in hwinfo.storage.volume)
                        {
                            foreach (var diskId in converterStorageInfoVolumeInfo.diskId)
                            {
                                int diskPos = 0;
                                bool exists = false;
                                // A linear scan finds the volume's disk id in the disk list.
                                // diskPos ends at that index, or equals the list length when the
                                // id is not there.
                                foreach (ConverterStorageInfoDiskInfo tmpDisk in hwinfo.storage.disk)
                                {
                                    if (tmpDisk.diskId == diskId)
                                    {
                                        exists = true;
                                        break;
                                    }
                                    diskPos++;
                                }
                                if ((exists) && (!disksUsedByVolumes.Contains(diskPos)) && (selectedDisks.Contains(diskPos)))
                                {
                                    disksUsedByVolumes.Add(diskPos);
                                }
                            }
                        }

                        int sd = 0;
                        storageParams.vmxDatastoreName = BackupDatastore;

                        // The array is sized to the number of disks that have volumes, and sd
                        // fills it in the order those disks were found.
                        storageParams.targetDiskParams = new ConverterStorageParamsTargetDiskParams[disksUsedByVolumes.Count];
                        foreach (int i in disksUsedByVolumes)
                        {
                            ConverterStorageParamsManagedTargetDiskParams converterStorageParamsManagedTargetDiskParams =
                            new ConverterStorageParamsManagedTargetDiskParams();
                            converterStorageParamsManagedTargetDiskParams.sourceDiskId = disks[i];

                            // Full copies use thin provisioned flat disks. Incremental copies use
                            // flat disks, whose full size was reserved in the space estimate.
                            if (!incrementalPtoV)
                            {
                                converterStorageParamsManagedTargetDiskParams.diskType =
                                    "vmfsMonolithicFlatThinProvisioned";
                            }
                            else
                            {
                                converterStorageParamsManagedTargetDiskParams.diskType =
                                    "vmfsMonolithicFlat";
                            }
                            converterStorageParamsManagedTargetDiskParams.datastoreName =
                                BackupDatastore;
                            storageParams.targetDiskParams[sd] = converterStorageParamsManagedTargetDiskParams;

                            WriteToLog(vm, "Added disk to set (" + exportFormat + "): " + storageParams.targetDiskParams[sd].sourceDiskId, LOGLEVEL_THREE);
                            sd++;
                        }
                    }
                }
                catch (Exception exa)
                {
                    WriteToLog(vm, "WARNING: Failed to modify cloning disks spec: " + exa.ToString(), LOGLEVEL_THREE);
                }
            }

            cloningParams.storageParams = storageParams;
            cloningParams.basicHardwareParams = new ConverterBasicHardwareParams();

            // Both values stay zero, so memory and CPU count are left unspecified and the two
            // conditions below do not apply.
            int newcram = 0;
            int newcpu = 0;



            if (newcram > 0)
            {
                cloningParams.basicHardwareParams.memoryMB = newcram;
                cloningParams.basicHardwareParams.memoryMBSpecified = true;
            }


            if (newcpu > 0)
            {
                cloningParams.basicHardwareParams.numCPUs = newcpu;
                cloningParams.basicHardwareParams.numCPUsSpecified = true;
            }


            cloningParams.networkParams = new ConverterNetworkParams();
            // With NIC count and mapping both not preserved, the target gets network settings from
            // these params instead of copying the source's adapters.
            cloningParams.networkParams.preserveNicCount = false;
            cloningParams.networkParams.preserveNicCountSpecified = true;
            cloningParams.networkParams.preserveNicMapping = false;
            cloningParams.networkParams.preserveNicMappingSpecified = true;

            if (incrementalPtoV)
            {
                // Incremental mode synchronizes without finalizing, and synchronization starts
                // immediately. The target stays a sync target that later runs can update again.
                cloningParams.doSynchronize = true;
                cloningParams.doSynchronizeSpecified = true;
                cloningParams.doFinalize = false;
                cloningParams.doFinalizeSpecified = true;
                //Added for Incremental V2V
                spec.synchronizeImmediatelySpecified = true;
                spec.synchronizeImmediately = true;
            }

            conversionParams.cloningParams = cloningParams;

            // Reconfiguration is switched off here but turned on again further down, after the
            // spec is assembled. The later assignment is the one sent.
            conversionParams.doReconfig = false;
            conversionParams.doReconfigSpecified = true;
            conversionParams.reconfigParams = null;
            conversionParams.doInstallTools = false;
            conversionParams.doInstallToolsSpecified = true;
            conversionParams.doCustomize = false;
            conversionParams.doCustomizeSpecified = true;
            conversionParams.customizationParams = null;
            conversionParams.powerOnTargetVM = false;
            conversionParams.powerOnTargetVMSpecified = true;

            conversionParams.removeRestoreCheckpoints = false;
            conversionParams.removeRestoreCheckpointsSpecified = true;
            conversionParams.throttlingParams = null;

            spec.description = "Local DS-VDR P2V JOB: " + vm.Name;

            // A Linux source needs a helper VM. Its static gateway, address and netmask come from
            // the group's ptovHelperGW, ptovHelperIP and ptovHelperNM parameters.
            if (((ConverterComputerSpecLiveComputerLocation)computerSpec.location).osType.ToLower().Contains("linux"))
            {
                ConverterHelperVmNetworkParams converterHelperVmNetworkParams = new ConverterHelperVmNetworkParams();
                conversionParams.helperVmNetworkParams = converterHelperVmNetworkParams;

                converterHelperVmNetworkParams.staticNetworkParams = new ConverterHelperVmNetworkParamsStaticNetworkParams();

                converterHelperVmNetworkParams.staticNetworkParams.gateway = DbData.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "ptovHelperGW").Value.Trim();
                converterHelperVmNetworkParams.staticNetworkParams.hostname = DbData.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "ptovHelperIP").Value.Trim();
                converterHelperVmNetworkParams.staticNetworkParams.subnetMask = DbData.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "ptovHelperNM").Value.Trim();

                converterHelperVmNetworkParams.useDhcp = false;
                converterHelperVmNetworkParams.useDhcpSpecified = true;

                // Replaces the network params set above with a single connected NIC on the network
                // named VM Network.
                conversionParams.cloningParams.networkParams = new ConverterNetworkParams();

                conversionParams.cloningParams.networkParams.nic = new ConverterNetworkParamsNicParams[] { new ConverterNetworkParamsManagedNicParams() };

                ((ConverterNetworkParamsManagedNicParams)conversionParams.cloningParams.networkParams.nic[0]).connected = true;
                ((ConverterNetworkParamsManagedNicParams)conversionParams.cloningParams.networkParams.nic[0]).connectedSpecified = true;

                ((ConverterNetworkParamsManagedNicParams)conversionParams.cloningParams.networkParams.nic[0]).networkName = "VM Network";
            }

            spec.conversionParams = conversionParams;
            spec.p2vSourceModificationSpec
                = new ConverterServerConversionP2VSourceModificationSpec();
            spec.conversionParams.doReconfig = true;
            spec.conversionParams.doReconfigSpecified = true;

            spec.conversionParams.cloningParams.storageParams.vmxDatastoreName = BackupDatastore;

            bool incrJobExists = false;

            //Added for Incremental
            if (incrementalPtoV)
            {
                // An empty or missing stored job id means no incremental job exists yet, so a new
                // job is created and its id saved after the first poll.
                string oldjobref = "";
                try
                {
                    oldjobref = DbData.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "ptovJobID").Value.Trim();
                }
                catch
                {

                }
                if (!string.IsNullOrEmpty(oldjobref))
                {
                    var jobMoRef = new ConverterApi.ManagedObjectReference();
                    jobMoRef.type = "ConverterServerConversionConversionJob";
                    jobMoRef.Value = oldjobref;

                    ConverterServerConversionConversionParamsUpdateSpec conversionJobUpdateSpec = new ConverterServerConversionConversionParamsUpdateSpec();

                    // Existing incremental job: the next sync is scheduled to start now, and
                    // finalizing stays off. The loop then only reads this job's info.
                    conversionJobUpdateSpec.synchronizationStartTimeSpecified = true;
                    conversionJobUpdateSpec.synchronizationStartTime = DateTime.Now;

                    conversionJobUpdateSpec.doFinalizeSpecified = true;
                    conversionJobUpdateSpec.doFinalize = false;

                    incrJobExists = true;

                    converterService.ConverterServerConversionJobUpdateConversionParams(jobMoRef, conversionJobUpdateSpec);
                }
            }
            bool jobStarted = false;
            bool runningError = false;
            bool jobLaunched = false;
            bool jobIdStored = false;

            ConverterServerConversionConversionJobInfo jobInfo = null;

            // The counter is raised only by thumbprint faults and general exceptions, allowing up
            // to three such attempts. An "already exists" fault retries without raising it.
            for (int y = 0; y < 3; )
            {
                // Add a conversion task job.
                try
                {

                    //Added for Incremental
                    if (incrJobExists)
                    {
                        // The stored job id is read again and wrapped as a reference, so the poll
                        // loop below follows the existing incremental job.
                        string jobref = DbData.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, "ptovJobID").Value.Trim();
                        var jobMoRef = new ConverterApi.ManagedObjectReference();
                        jobMoRef.type = "ConverterServerConversionConversionJob";
                        jobMoRef.Value = jobref;

                        jobInfo = converterService.ConverterServerConversionManagerGetJobInfo(oContent.conversionManager, jobMoRef);
                    }
                    else
                    {
                        // Once a create call has reported that the job already exists, later
                        // passes do not create it again.
                        if (!jobLaunched) // not yet launched
                        {
                            jobInfo = converterService.ConverterServerConversionManagerCreateJob(
                              oContent.conversionManager,  /* conversionManager */
                               spec,  /* conversionJob spec */
                               null
                           );

                        }


                    }

                    // Set optimistically. The poll loop and the fault handlers clear it on errors,
                    // and the result check after the loop depends on it.
                    jobStarted = true;

                    ConverterTaskInfo taskInfo = null;
                    var configTargetMoRef = new Vim25Api.ManagedObjectReference();

                    // repeat state requests while the job is active.
                    do
                    {
                        // Each poll refreshes the job info. Polling goes on every ten seconds
                        // while the job is active and has an active task.
                        jobInfo = converterService.ConverterServerConversionManagerGetJobInfo(oContent.conversionManager
                                    /* conversionManager */
                            , jobInfo.job);

                        WriteToLog(vm, "STATE " + DateTime.Now + ": " + jobInfo.state + "\r\n" +
                            jobInfo.key + "\r\n" +
                            "RecentError: " + jobInfo.mostRecentError + "\r\n"
                            + "NumErrors: " + jobInfo.numConsecutiveErrors + "\r\n" +
                            "TargetVM: " + jobInfo.targetVm + "\r\n" + "ActiveTask: " + jobInfo.activeTask + "\r\n" +
                            "ScheduledTask: " + jobInfo.owner + "\r\n" +
                            "Owner: " + jobInfo.owner, LOGLEVEL_THREE);


                        try
                        {
                            WriteToLog(vm, "Job info: " + jobInfo.job.Value + " desc: " + jobInfo.descriptionId, LOGLEVEL_TWO);
                            WriteToLog(vm, "Job extra: " + converterService.ConverterServerConversionManagerGetJobExtraInfo(oContent.conversionManager, jobInfo.job), LOGLEVEL_TWO);
                        }
                        catch
                        {

                        }


                        if (jobInfo.activeTask != null)
                        {
                            WriteToLog(vm, "ActiveTask: " + jobInfo.activeTask.Value, LOGLEVEL_THREE);
                            try
                            {
                                // Task progress and transfer rate are logged only. Failures
                                // reading them are caught, so they do not stop polling.
                                taskInfo = converterService.ConverterGetTaskInfo(
                                    oContent.taskManager,
                                    jobInfo.activeTask);


                                WriteToLog(vm, taskInfo.name + ": " + taskInfo.progress + " % (" + taskInfo.state + ")", LOGLEVEL_TWO);
                                try
                                {
                                    WriteToLog(vm, "Transfer-rate: " + taskInfo.transferRate, LOGLEVEL_THREE);
                                    try {
                                        WriteToLog(vm, "Task moref-val: " + taskInfo.task.Value, LOGLEVEL_THREE);
                                    }
                                    catch
                                    {
                                        WriteToLog(vm, "Task: " + taskInfo.task, LOGLEVEL_THREE);
                                    }
                                    WriteToLog(vm, "Error: " + taskInfo.error.localizedMessage, LOGLEVEL_THREE);
                                }
                                catch
                                {

                                }
                            }
                            catch (System.Exception exb)
                            {
                                WriteToLog(vm, exb.ToString(), LOGLEVEL_THREE);

                            }

                        }
                        // Once set, this flag stays set, so a job that reported consecutive errors
                        // at any poll is treated as failed, even when it later completes.
                        if (jobInfo.numConsecutiveErrors > 0)
                        {
                            runningError = true;
                        }
                        // A recent error ends polling and marks the job as not started. The outer
                        // loop then breaks and the failure cleanup runs.
                        if (jobInfo.mostRecentError != null)
                        {
                            WriteToLog(vm, "ERROR: " + jobInfo.mostRecentError.fault + " -> " + jobInfo.mostRecentError.localizedMessage, LOGLEVEL_THREE);
                            jobStarted = false;
                            break;
                        }

                        //Store job ID: used for Incremental V2V
                        if (incrementalPtoV && !incrJobExists && !jobIdStored)
                        {
                            DbData.ChangeValueOfMethodParameter(_backupGroup, "import", "ptovJobID", jobInfo.job.Value);
                            DbData.UpdateParameters();
                            jobIdStored = true;
                        }


                        // When the run is stopped, the active task is cancelled if it allows
                        // cancelling, and polling ends.
                        if (isStopped)
                        {
                            if (taskInfo.cancelable)
                            {
                                converterService.ConverterCancelTask(taskInfo.task);
                            }
                            break;
                        }
                        if (jobInfo.state.ToLower() != "active")
                        {
                            break;
                        }
                        Thread.Sleep(10000);

                    } while (jobInfo.state.ToLower() == "active" && jobInfo.activeTask != null);

                }
                catch (System.Web.Services.Protocols.SoapException e)
                {
                    // The fault detail carries the expected certificate thumbprint. The 12 skips
                    // the literal "<thumbprint>" tag, and the text up to the closing tag is used.
                    if (e.Detail.InnerXml.Contains("ConverterSSLVerificationFault"))
                    {
                        string thumbp = e.Detail.InnerXml.Substring(e.Detail.InnerXml.IndexOf("<thumbprint>") + 12);
                        thumbp = thumbp.Substring(0, thumbp.IndexOf("</thumbprint>"));
                        ((ConverterTargetVmSpecManagedVmLocation)spec.conversionParams.cloningParams.target.location).vimConnect.sslThumbprint = thumbp;
                        // The vCenter thumbprint goes onto the spec's target connection, the
                        // source thumbprint onto the spec's source location. Each retry counts
                        // toward the three attempts.
                        y++;
                        continue;
                    }
                    if (e.Detail.InnerXml.Contains("BadThumbprintFault"))
                    {
                        string thumbp = e.Detail.InnerXml.Substring(e.Detail.InnerXml.IndexOf("<thumbprint>") + 12);
                        thumbp = thumbp.Substring(0, thumbp.IndexOf("</thumbprint>"));
                        ((ConverterComputerSpecLiveComputerLocation)spec.source.location).sslThumbprint = thumbp;
                        y++;
                        continue;
                    }
                    WriteToLog(vm, "ERROR: Caught SoapException (create job) -  Actor : " + e.Actor + " Code : " + e.Code +
                            " Detail XML : " + e.Detail.OuterXml, LOGLEVEL_EVENTLOG);

                    jobStarted = false;
                    eLog.AddError(vm, "Creating/Running P2V import failed.");

                    if (e.ToString().ToLower().Contains("unknown internal error"))
                    {
                        eLog.AddError(vm, "Communication error with Converter Agent on physical machine. Un-/Reinstall agent manually.");
                    }
                    else if (e.ToString().ToLower().Contains("already exists"))
                    {
                        jobLaunched = true;
                        continue;
                    }

                    try
                    {
                        if (e.Detail.OuterXml.Contains("vim25:localizedMessage"))
                        {
                            // Pulls the text between the localizedMessage tags into the error log.
                            // The 24 is the length of the opening tag "<vim25:localizedMessage>".
                            eLog.AddError(vm, e.Detail.OuterXml.Substring(e.Detail.OuterXml.IndexOf("<vim25:localizedMessage>") + 24, e.Detail.OuterXml.IndexOf("</vim25:localizedMessage>") - (e.Detail.OuterXml.IndexOf("<vim25:localizedMessage>") + 24)));
                        }
                        else
                        {
                            eLog.AddError(vm, "Failed to run/validate P2V job. Details se logfile.");
                            WriteToLog(vm, "ERROR: Failed to run/validate P2V job: " + e.Detail.OuterXml, LOGLEVEL_THREE);
                        }
                    }
                    catch (Exception exc)
                    {
                        WriteToLog(vm, "ERROR: Logging main error failed: " + exc.ToString(), LOGLEVEL_THREE);
                    }

                }
                catch (Exception e)
                {
                    WriteToLog(vm, "ERROR: Caught Exception (create job):  Name : " + e.GetType().Name +
                                         " Message : " + e.Message + " Trace : " + e.StackTrace, LOGLEVEL_TWO);
                    // The counter rises before the check. Timeouts wait 10, 20, then 30 seconds as
                    // y goes 1, 2, 3, and the third failure also ends the loop.
                    y++;
                    if (e.ToString().ToLower().Contains("operation has timed out"))
                    {
                        Thread.Sleep(y * 10000); // 10-20-30 seconds
                    }

                    if (y > 2)
                    {
                        jobStarted = false;
                        break;
                    }

                    continue;
                }
                // Reached after polling ends normally, after an error, or after a stop, so the job
                // is created or polled only once per successful pass.
                break;

            }



            DateTime stopped = DateTime.Now;
            string elapsedTime = stopped.Subtract(started).ToString();
            try
            {
                // TimeSpan text such as 00:12:34.5678901 has its dot at index 8. Trimming there
                // leaves 00:12:34. Spans longer than a day have a later dot and are trimmed the
                // same way.
                int itmpm = stopped.Subtract(started).ToString().IndexOf(".");
                if (itmpm > 6)
                {
                    elapsedTime = stopped.Subtract(started).ToString().Substring(0, itmpm);
                }
            }
            catch { }

            eLog.Add(vm, 6, "\r\n\tBackup Container: " + BackupDirAgent(vm, timestamp) + "\r\n");

            eLog.Add(vm, 6, "\r\n\tStart Time: " + started +
                "\r\n\tEnd Time: " + stopped + "\r\n\tElapsed: " + elapsedTime);

            // On a failed or erroring job, the temporary folder is deleted through the export host
            // and the run ends without rotation or registration.
            if (!jobStarted || runningError)
            {
                WriteToLog(vm, "FATAL ERROR: P2V export failed (deleting target container files) ...", EventLogEntryType.Error, 101, true);
                eLog.AddError(vm, "P2V Export failed");
                try
                {
                    DeleteDirectory(exportHostSystem, vm, tempDir);
                }
                catch (System.Exception rex)
                {
                    WriteToLog(vm, "WARNING: Failed to delete tmp files for import: " + rex.ToString(), LOGLEVEL_THREE);
                }

                return;
            }

            //total_kb_transferred, json fields to be updated
            succBackedUpMB_fullData += ConvertKbToMB(addedtotalCapacityInKB);
            succRealTransferredMB += ConvertKbToMB(addedtotalCapacityInKB);

            WriteToLog(vm, "SUCCESS: Export succeeded, " + ConvertKbToMB(addedtotalCapacityInKB) + " MB (total), exit state: ", LOGLEVEL_TWO);
            eLog.Add(vm, 0, "Export succeeded");
            eLog.Add(vm, 6, "\r\n\tStatus: SUCCESS\r\n");

            UpdateProgressThread(PROGRESS_STEP_2, vm, null); // increase progress bar 50%

            //Unregister the full backup (incremental doesnt need that)
            if (!incrementalPtoV)
            {
                // Only full copies are unregistered, moved into the backup directory and rotated.
                // Incremental targets stay in place for the next sync.
                VirtualMachine syncFullBackuptmp = null;
                string uuidOld = "";
                string destNameOld = "";
                bool unregged = false;
                try
                {
                    WriteToLog(vm, "Trying unregister current backup from vCenter: " + tempDir + agenttemppath + ".vmx", LOGLEVEL_TWO);
                    VimBinding vim25Service = GetVimVcenter(vm);
                    var search = vim25Service.RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex;
                    var dcenter = FindDatacenter(exportHostSystem).Name;
                    // The new VM is found by inventory path datacenter/vm/name. Its first disk
                    // file path then gives the real folder and file base name the job used.
                    var current = vim25Service.FindByInventoryPath(search, dcenter + "/vm/" + agenttemppath);
                    syncFullBackuptmp = new VirtualMachine(current.Value);

                    //get fresh infos because they are different in convert task
                    GetVirtualMachine(syncFullBackuptmp);
                    string fps = syncFullBackuptmp.Layout.disk[0].diskFile[0];
                    // The real folder name is cut from the first disk path after the datastore
                    // bracket, and tempDir is rebuilt from it, because the job's folder can differ
                    // from the name chosen earlier.
                    uuidOld = fps.Substring(fps.IndexOf("]") + 2, (fps.IndexOf("/") - fps.IndexOf("]") - 1));
                    tempDir = "[" + BackupDatastore + "] " + uuidOld + "/";
                    // For a path "[ds] abc/def.vmdk", the text between the slash and ".vmdk" is
                    // "def", the vmx base name used when registering.
                    destNameOld = fps.Substring(fps.IndexOf("/") + 1, (fps.IndexOf(".vmdk") - fps.IndexOf("/") - 1));

                    unregged = UnregisterVMvCenter(vm, current);
                    WriteToLog(vm, "SUCCESS: Unregister", LOGLEVEL_TWO);
                    eLog.Add(vm, 0, "Backup successful");

                }
                catch (System.Exception exc)
                {
                    try
                    {
                        WriteToLog(vm, "Trying unregister current backup from ESX: " + tempDir + agenttemppath + ".vmx", LOGLEVEL_TWO);

                        // Fallback: the VM is unregistered directly on the ESX host, found by its
                        // vmx path in tempDir.
                        GetVim(vm, exportHostSystem).UnregisterVM(GetVim(vm, exportHostSystem).FindByDatastorePath(
                                    GetVim(vm, exportHostSystem).RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex, Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id), tempDir + agenttemppath + ".vmx"));

                        WriteToLog(vm, "SUCCESS: Unregister (ESX)", LOGLEVEL_TWO);
                        eLog.Add(vm, 0, "Backup successful");
                        unregged = true;
                    }
                    catch (System.Exception exca)
                    {
                        WriteToLog(vm, "WARNING: Unregister of current backup failed\r\n" + exca.ToString(), LOGLEVEL_THREE);
                    }
                    WriteToLog(vm, "WARNING: Unregister of current backup failed\r\n" + exc.ToString(), LOGLEVEL_THREE);
                }
                // Without unregistering, the folder is not moved and the run ends with a warning,
                // leaving the copy in the temporary folder.
                if (!unregged)
                {
                    eLog.Add(vm, 5, "Unregister of current backup failed (unregister)");

                    return;
                }

                try
                {
                    Seldara.LVDR.Datastore destination = DatastoreList.Find(delegate(Seldara.LVDR.Datastore ddd) { return ddd.Name == BackupDatastore; });
                    esxspec.matchPattern = new String[] { "*" };

                    // The parent backup folder is the part of BackupDir35 before its first slash.
                    // It is created when a datastore search there does not succeed.
                    if (!WaitForValuesVC(vm, GetVimVcenter(vm).SearchDatastore_Task(destination.HostDatastoreBrowser, BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).IndexOf("/")), esxspec))[0].Equals(Vim25Api.TaskInfoState.success))
                    {
                        try
                        {
                            GetVimVcenter(vm).MakeDirectory(GetVimVcenter(vm).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager,
                            BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).IndexOf("/")), Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id), true, true);
                        }
                        catch (Exception ex)
                        {
                            WriteToLog(vm, "ERROR: Failed to create VM target folder '" + BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).IndexOf("/")) + "'", EventLogEntryType.Error, 17, true);
                            WriteToLog(vm, ex.ToString(), LOGLEVEL_TWO);
                            eLog.Add(vm, 5, "Failed to create VM target folder");
                            return;
                        }

                    }

                    WriteToLog(vm, "Trying to move current backup files from '" + tempDir + "' to '" + BackupDir35(vm, timestamp) + "', Datacenter: '" + FindDatacenter(exportHostSystem).Name + "'", LOGLEVEL_TWO);

                    object[] tmpx = null;
                    // hack because sometimes move does not work, but complete a task

                    for (int i = 0; i < 3; i++) // retry 3x
                    {
                        tmpx = WaitForValuesVC(vm, GetVimVcenter(vm).MoveDatastoreFile_Task(GetVimVcenter(vm).RetrieveServiceContent(
                            LVDRComponent.ServiceInstance).fileManager, tempDir, Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id),
                            BackupDir35(vm, timestamp), Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id), true, true));
                        if ((tmpx != null) &&
                                     (tmpx[0].Equals(Vim25Api.TaskInfoState.success)))
                        {
                            break;
                        }
                        WriteToLog(vm, "Retry in " + (TIMEOUT_VIX_GUESTINFO * (i + 1)) + " seconds...", LOGLEVEL_THREE);
                        Thread.Sleep(TIMEOUT_VIX_GUESTINFO * (i + 1));
                    }

                    // After a failed move, the code only diagnoses: it searches the target,
                    // refreshes the datastore, and creates then deletes a test folder. Every path
                    // through it returns.
                    if (!tmpx[0].Equals(Vim25Api.TaskInfoState.success))
                    {
                        eLog.Add(vm, 5, "Moving folder failed");
                        WriteToLog(vm, "ERROR: Moving folder failed: " + ((Vim25Api.LocalizedMethodFault)tmpx[1]).localizedMessage, EventLogEntryType.Error, 12, true);
                        eLog.Add(vm, 6, "\r\n\tStatus: ERROR\r\n");

                        try
                        {
                            Seldara.LVDR.Datastore destinationx = DatastoreList.Find(delegate(Seldara.LVDR.Datastore ddd) { return ddd.Name == BackupDatastore; });
                            esxspec.matchPattern = new String[] { "*" };

                            if (!WaitForValuesVC(vm, GetVimVcenter(vm).SearchDatastore_Task(destinationx.HostDatastoreBrowser, BackupDir35(vm, timestamp), esxspec))[0].Equals(Vim25Api.TaskInfoState.success))
                            {
                                WriteToLog(vm, "ERROR: Failed to read VM target datastore, trying to create: '" + BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).Length - 1) + "'", EventLogEntryType.Error, 17, true);

                                foreach (Seldara.LVDR.Datastore ds in DatastoreList)
                                {
                                    if (ds.Name.ToLower() == BackupDatastore.ToLower())
                                    {
                                        try
                                        {
                                            // Only the first datastore whose name matches,
                                            // ignoring case, is refreshed. The loop stops after
                                            // either success or failure.
                                            GetVimVcenter(vm).RefreshDatastore(Datastore.GetMOref(ds.Id));
                                            GetVimVcenter(vm).RefreshDatastoreAsync(Datastore.GetMOref(ds.Id));
                                            WriteToLog(vm, "Refresh for datastore '" + ds.Name + "' succeeded", LOGLEVEL_TWO);
                                            break;

                                        }
                                        catch(Exception exx)
                                        {
                                            WriteToLog(vm, "WARNING: Failed to refresh datastore", LOGLEVEL_TWO);
                                            WriteToLog(vm, exx.ToString(), LOGLEVEL_THREE);
                                            break;
                                        }
                                    }
                                }

                                // try create a tempdir - if it works - must have been antoher error or files not yet deleted
                                try
                                {
                                    // The test folder is the backup directory without its trailing
                                    // slash. If it can be created, the move failed for another
                                    // reason, and it is then deleted again.
                                    GetVimVcenter(vm).MakeDirectory(GetVimVcenter(vm).RetrieveServiceContent(LVDRComponent.ServiceInstance).fileManager,
                                    BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).Length - 1), Datacenter.GetMOref(FindDatacenter(exportHostSystem).Id), true, true);

                                    try
                                    {
                                        WriteToLog(vm, "Test Dir created.", LOGLEVEL_THREE);
                                        if (WaitForValuesVC(vm, GetVimVcenter(vm).DeleteDatastoreFile_Task(GetVimVcenter(vm).RetrieveServiceContent(
                                            LVDRComponent.ServiceInstance).fileManager, BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).Length - 1),
                                            Datacenter.GetMOref(currentDatacenterMap[vm].Id)))[0].Equals(Vim25Api.TaskInfoState.success))
                                        {
                                            WriteToLog(vm, "Test Dir deleted.", LOGLEVEL_THREE);
                                        }


                                    }
                                    catch (Exception exx)
                                    {
                                        WriteToLog(vm, "WARNINGTest Dir NOT deleted (please delete manually): " + exx.ToString(), LOGLEVEL_THREE);
                                    }

                                }
                                catch (Exception ex)
                                {
                                    WriteToLog(vm, "ERROR: Failed to create VM target folder '" + BackupDir35(vm, timestamp).Substring(0, BackupDir35(vm, timestamp).Length - 1) + "'", EventLogEntryType.Error, 17, true);
                                    WriteToLog(vm, ex.ToString(), LOGLEVEL_TWO);
                                    eLog.Add(vm, 5, "Failed to create VM target folder");
                                    return;
                                }

                            }

                        }
                        catch (Exception exe)
                        {
                            WriteToLog(vm, "ERROR: Failed to detect main target folder", EventLogEntryType.Warning, 0, true);
                            WriteToLog(vm, exe.ToString(), LOGLEVEL_TWO);
                            eLog.Add(vm, 5, "Failed to detect main target folder");

                            return;
                        }

                        return;
                    }
                    WriteToLog(vm, "SUCCESS: Files moved", LOGLEVEL_TWO);

                    // Marks the export as successful only after the files are in the timestamped
                    // backup directory.
                    MarkExportSucc(exportHostSystem, vm, timestamp);
                }
                catch
                {
                    WriteToLog(vm, "ERROR: Relocation the current VM failed (move folder) ", LOGLEVEL_TWO);
                    eLog.Add(vm, 5, "Relocation the current VM failed (move folder)");
                    return;
                }

                //Rotation have to happen after a succesfull move (retry)
                try
                {
                    // Failsafe rotation runs only after a successful move, so older generations
                    // are removed only once the new copy is in place. Errors are logged and the
                    // run goes on.
                    if (failSafeRotation)
                    {
                        RotateGenerationsFailsafe(exportHostSystem, vm);
                    }
                }
                catch (System.Exception rgex)
                {
                    WriteToLog(vm, "WARNING: Catched Exception on rotating generations: " + rgex.ToString(), LOGLEVEL_TWO);
                }

                // Registration is skipped when the register generation count is zero. The moved
                // files then stay on the datastore unregistered.
                if (getRegisterGenerationCount(vm) > 0)
                {

                    // The resource pool belongs to the compute resource that owns the host. Under
                    // DRS, a child pool named Local DS-VDR Backup is found or created, with the
                    // root pool as the fallback.
                    ComputeResource part = computeResourceList.Find(delegate(ComputeResource crr) { return crr.Id == exportHostSystem.Parent.Value; });

                    Vim25Api.ManagedObjectReference target = part.ResourcePool;
                    Vim25Api.ManagedObjectReference target2 = part.ResourcePool;

                    if (part.DRSenabled)
                    {
                        target2 = GetVimVcenter(vm).FindChild(GetVimVcenter(vm).RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex, target, "Local DS-VDR Backup");

                        try
                        {
                            if (target2 == null)
                            {
                                target2 = GetVimVcenter(vm).CreateResourcePool(
                                  target, "Local DS-VDR Backup",
                                  CreateResourceConfigSpec());
                            }
                        }
                        catch
                        {
                            target2 = part.ResourcePool;
                        }
                    }

                    Vim25Api.ManagedObjectReference targetfolder = null;
                    try
                    {
                        // The VM folder is created or found in the host's datacenter. Any failure
                        // in this registration block is logged as a warning, not an error.
                        targetfolder = CreateFolderInVC(FindDatacenter(exportHostSystem), VcFolderName, vm);

                        WriteToLog(vm, "Trying to register moved P2V backup in vCenter", LOGLEVEL_TWO);
                        WriteToLog(vm, "FolderRef: " + targetfolder.Value + "\r\n TargetDir: " + BackupDir35(vm, timestamp) +
                                   agenttemppath + ".vmx\r\n final backup VM name: " + vm.Name + "-" + mainTimestamp + "\r\n ResPoolRef: " + target2.Value +
                                   "\r\n HostRef: " + HostSystem.GetMOref(exportHostSystem.Id).Value, LOGLEVEL_TWO);

                        // The first generation is registered as P2V_ plus the name. Later
                        // generations get the name plus a dash plus the timestamp, for example
                        // srv-2 for timestamp 2.
                        String vmNewName = vm.Name + "-" + timestamp;

                        //First of all - do full
                        if (getGenerations(vm) == 1)
                        {
                            vmNewName = "P2V_" + vm.Name;
                        }

                        // Registers the vmx under the moved backup directory by the base name read
                        // from the disk path, in the chosen pool and on the export host.
                        object[] tmp = WaitForValuesVC(vm, GetVimVcenter(vm).RegisterVM_Task(targetfolder, BackupDir35(vm, timestamp) +
                            destNameOld + ".vmx", vmNewName, false, target2, HostSystem.GetMOref(exportHostSystem.Id)));


                        if (!tmp[0].Equals(Vim25Api.TaskInfoState.success))
                        {
                            eLog.AddError(vm, "Register VM (P2V) failed");
                            WriteToLog(vm, "ERROR: Register VM failed: " + ((Vim25Api.LocalizedMethodFault)tmp[1]).localizedMessage, EventLogEntryType.Error, 12, true);
                            return;
                        }

                        WriteToLog(vm, "SUCCESS: Registered backup in vCenter", LOGLEVEL_TWO);
                        eLog.Add(vm, 0, "Backup VM sucesfully registered");
                    }
                    catch
                    {
                        WriteToLog(vm, "ERROR: Registering VM failed", LOGLEVEL_TWO);
                        eLog.Add(vm, 5, "Registering VM failed");
                    }                
                }
            }

        }
    }
}
