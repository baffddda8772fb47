/*
 * Part of the backup class that decides which virtual machines a run-now request covers, records
 * machines and their disks as members of a backup group in the in-memory dataset, and sends the
 * backup report by SMTP. Run-now scope comes from the _runNowValue and _VMvalueBackup fields. It
 * is matched against the inventory lists and the smart criteria of _backupGroup. Group membership
 * is written to the VmGroups and VmGroupsDisks tables and mirrored in the machine's ModifiedConfig
 * hierarchy. Mailing reloads recipients and settings through dp before every send, and
 * AttachLogsToMail queries the Settings table on each read to choose between attaching the log and
 * citing its path.
 */
#define DEBUG_LVDR
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using SqlConnection = MySqlConnector.MySqlConnection;
using SqlCommand = MySqlConnector.MySqlCommand;
using System.Management;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using System.Data;

namespace Seldara.LVDR
{
    //------------------------------------------------
    //------------------------------------------------
    /// <summary>
    /// Gestion des backups.
    /// </summary>
    //------------------------------------------------
    //------------------------------------------------
    public partial class LVDRBackup : LVDRVcCom
    {
        #region général
        //------------------------------------------------
        /// <summary>
        /// Indique si une machine virtuelle est concernée par l'exécution immédiate
        /// </summary>
        //------------------------------------------------
        protected bool EnabledForRunNow(VirtualMachine v)
        {
            // An empty run-now value means no specific target was given, so every machine
            // qualifies.
            if (String.IsNullOrEmpty(_runNowValue)) return true;
            // When _VMvalueBackup is set, the target filter below is not applied and every machine
            // passes.
            if (!String.IsNullOrEmpty(_VMvalueBackup)) return true;

            // A datacenter target covers only the machines that belong to it.
            if (datacenterList.Find(delegate(Datacenter d) { return d.Id == _runNowValue; }) != null)
            {
                // FindDatacenter may give null, in which case the datacenter rule does not match
                // and the later target kinds are still tried.
                Datacenter vmDatacenter = FindDatacenter(v);
                if (vmDatacenter != null && vmDatacenter.Id == _runNowValue) return true;
            }

            // Each following block first checks whether the run-now value is the Id of an object
            // of that kind, then tests whether the machine belongs to it. The blocks run in order
            // and the first match returns true, so an Id present in several lists admits the
            // machine if any matching kind contains it.
            if (resourcePoolList.Find(delegate(ResourcePool p) { return p.Id == _runNowValue; }) != null)
                if (IsInResourcePool(resourcePoolList.Find(delegate(ResourcePool p) { return p.Id == _runNowValue; }).Id, v, true))
                    return true;

            if (computeResourceList.Find(delegate(ComputeResource cr) { return cr.Id == _runNowValue; }) != null)
                if (IsInCluster(computeResourceList.Find(delegate(ComputeResource cr) { return cr.Id == _runNowValue; }).Id, v))
                    return true;

            if (hostFolderList.Find(delegate(HostFolder f) { return f.Id == _runNowValue; }) != null)
                if (IsInHostFolder(hostFolderList.Find(delegate(HostFolder f) { return f.Id == _runNowValue; }).Id, v, true))
                    return true;

            if (folderList.Find(delegate(VmFolder ff) { return ff.Id == _runNowValue; }) != null)
                if (IsInVmFolder(folderList.Find(delegate(VmFolder f) { return f.Id == _runNowValue; }).Id, v, true))
                    return true;

            if (vAppList.Find(delegate(VirtualApp va) { return va.Id == _runNowValue; }) != null)
                if (IsInVapp(vAppList.Find(delegate(VirtualApp va) { return va.Id == _runNowValue; }), v))
                    return true;

            // A host target matches only machines whose runtime host reference equals the host Id;
            // machines without runtime information are not matched here.
            if (hostList.Find(delegate(HostSystem h) { return h.Id == _runNowValue; }) != null)
                if (v.Runtime != null)
                    if (v.Runtime.host.Value == hostList.Find(delegate(HostSystem h) { return h.Id == _runNowValue; }).Id)
                        return true;

            // The run-now value is looked up as a displaynamematch criterion of _backupGroup. If
            // it is present, the machine is tested against all smart elements of that group, not
            // only that one criterion.
            if (dp.DataSet.SmartElements.FindBybackupgrouptypereferenceKey(_backupGroup, "displaynamematch", _runNowValue) != null)
                if (MatchSmartCriteria(_backupGroup, v, dp.DataSet.SmartElements.Select("backupgroup='" + EscapeFilterValue(_backupGroup) + "'")))
                    return true;

            // No target kind matched the run-now value and contained the machine.
            return false;
        }
        #endregion général

        #region ajout de virtuelles à un groupe

        //------------------------------------------------
        /// <summary>
        /// Ajoute une VM à un groupe de sauvegarde
        /// </summary>
        //------------------------------------------------
        public void AddVirtualMachineToGroup(VirtualMachine v, string disk, string grpname, LVDRManager tm)
        {
            // Empty group names, null machines and templates are ignored without error.
            if (String.IsNullOrEmpty(grpname)) return;
            if (v == null) return;
            if (v.Config.template) return;

            bool grpexists = false;

            // Scans the group's existing memberships; doubling single quotes keeps a quote in the
            // group name from ending the string literal of the DataTable filter.
            foreach (DataRow ddd in DbData.DataSet.VmGroups.Select("groupid='" + grpname.Replace("'", "''") + "'"))
            {
                if (((DB.LVDR_DataSet.VmGroupsRow)ddd).VmName == v.Value)
                {
                    // A machine already in the group with no disk given is a whole-machine request
                    // that is already recorded, so nothing changes. With a disk given, the method
                    // goes on to add disk rows only.
                    if (String.IsNullOrEmpty(disk)) return;
                    grpexists = true;
                }
            }

            // The backup item for this machine, group and disk must carry a datacenter name, and
            // that name must equal, ignoring case, the name of the machine's current datacenter;
            // otherwise nothing is added.
            if (String.IsNullOrEmpty(tm.DbData.DataSet.BackupItems.FindByIDbackupGroupdisk(v.Value, grpname, disk).datacenter))
                return;

            if (FindDatacenter(v).Name.ToLower() !=
                tm.DbData.DataSet.BackupItems.FindByIDbackupGroupdisk(v.Value, grpname, disk).datacenter.ToLower())
                return;

            DB.LVDR_DataSet.VmGroupsRow vmrow1;

            // The new group row is filled from the machine's VirtualMachines row; if the machine
            // has no such row, the method returns before any table is changed.
            vmrow1 = DbData.DataSet.VmGroups.NewVmGroupsRow();
            DB.LVDR_DataSet.VirtualMachinesRow vmrow2;
            vmrow2 = (DB.LVDR_DataSet.VirtualMachinesRow)
                DbData.DataSet.VirtualMachines.Rows.Find(v.Value);
            if (vmrow2 == null) return;

            vmrow1.VmName = vmrow2.Name;
            vmrow1.UUID = vmrow2.UUID;
            vmrow1.DatastoreName = vmrow2.DatastoreName;
            vmrow1.DatastoreUrl = vmrow2.DatastoreUrl;

            string vmvalue = (string)vmrow1.VmName;
            // vm1 is the inventory object whose Value equals the row's Name; it receives the
            // hierarchy update at the end.
            VirtualMachine vm1 = VmList.Find(delegate(VirtualMachine vm)
                                                 {
                                                     return vm.Value == vmvalue;
                                                 });

            vmrow1.GroupId = grpname;
            vmrow1.EndEdit();

            // The group row is added only for a machine new to the group; for an existing member
            // it is discarded and only disk rows follow.
            if (!grpexists)
                DbData.DataSet.VmGroups.Rows.Add(vmrow1);

            // Every disk row of the machine is a candidate; each copy gets Index -1 and takes over
            // key, bus, unit, label, size and path.
            DataRow[] rows = DbData.DataSet.Disks.Select(String.Format("vmName = '{0}'", vmrow2["Name"].ToString().Replace("'", "''")));
            ArrayList diks = new ArrayList();
            DB.LVDR_DataSet.VmGroupsDisksRow vmrow = null;

            foreach (DataRow dr in rows)
            {
                vmrow = (DB.LVDR_DataSet.VmGroupsDisksRow)DbData.DataSet.VmGroupsDisks.NewRow();
                vmrow.Index = -1;
                vmrow.Key = (int)dr["Key"];
                vmrow.UnitNumber = (int)dr["UnitNumber"];
                vmrow.BusNumber = (int)dr["BusNumber"];
                vmrow.Label = dr["Label"].ToString();
                vmrow.vmName = dr["vmName"].ToString();
                vmrow.Size = (decimal)dr["Size"];
                vmrow.DatastorePath = dr["DatastorePath"].ToString();
                vmrow.GroupId = grpname;

                // A leading dash in the disk argument flags the row Excluded and is removed from
                // disk itself, so the remaining text is what gets compared with each disk's ident.
                if (disk.IndexOf("-") == 0)
                {
                    vmrow.Excluded = true;
                    disk = disk.Substring(1);
                }
                try
                {
                    // With a disk named, only the disk whose bus and unit build the same ident is
                    // considered. It is added only when the group row has no child disk row with
                    // the same bus and unit numbers, which keeps a disk from being listed twice.
                    if (!String.IsNullOrEmpty(disk))
                    {
                        if (BuildDiskIdent((int) dr["BusNumber"], (int) dr["UnitNumber"]) == disk)
                        {
                            bool ddx = true;

                            if (DbData.DataSet.VmGroups.FindByGroupIdVmName(grpname, v.Value).GetChildRows(
                                DbData.DataSet.relationVmGroups_VmGroupsDisks.RelationName).Length == 0)
                            {
                                ddx = false;
                            }
                            else
                            {
                                ddx = false;
                                foreach (DataRow drr in DbData.DataSet.VmGroups.FindByGroupIdVmName(grpname, v.Value).
                                                            GetChildRows(
                                                                DbData.DataSet.relationVmGroups_VmGroupsDisks.
                                                                    RelationName))
                                {
                                    if (drr["busnumber"].ToString() == dr["busnumber"].ToString() &&
                                        drr["unitnumber"].ToString() == dr["unitnumber"].ToString())
                                    {
                                        ddx = true;
                                        break;
                                    }
                                }
                            }

                            if (!ddx)
                            {
                                DbData.DataSet.VmGroupsDisks.Rows.Add(vmrow);
                                diks.Add(BuildDiskIdent((int) vmrow["BusNumber"], (int) vmrow["UnitNumber"]));
                            }
                        }
                    }
                    else
                    {
                        // Without a disk, every disk of the machine is added and recorded as scsi
                        // plus bus and unit; for example, bus 0 and unit 1 give scsi0:1.
                        DbData.DataSet.VmGroupsDisks.Rows.Add(vmrow);
                        diks.Add("scsi" + vmrow["BusNumber"].ToString() + ":" + vmrow["UnitNumber"].ToString());
                    }
                }
                catch
                {
                    // Any exception while building or adding a row stops the loop; rows added
                    // before it stay in the tables.
                    break;
                }
            }

            if (diks.Count > 0)
            {
                // A VM that is new to the group gets a new hierarchy entry holding all collected
                // idents. For a VM already in the group, one added disk is appended to the
                // group's ModifiedConfig entry, and more than one is not recorded there.
                if (!grpexists)
                {
                    vm1.ModifiedConfig.Add(new VmHierarchy(grpname, diks));
                }
                else
                {
                    VmHierarchy hier = vm1.ModifiedConfig.Find(h => h.BackupGroup == grpname);
                    if ( diks.Count == 1 && hier != null )
                    hier.Disks.Add(diks[0].ToString());
                }
            }
        }

        #endregion ajout de virtuelles à un groupe

        #region utilisation des données SQL

        //------------------------------------------------
        /// <summary>
        /// verifies if the settings sre available
        /// </summary>
        //------------------------------------------------
        public void CheckAvailableBackupGroupSettings()
        {
            try
            {
                // Reading ExportMethod from the first BackupGroups row throws when the table is
                // empty or lacks that column. The exception goes to the caller, and a normal
                // return means the settings can be read.
                DbData.DataSet.BackupGroups.Rows[0]["ExportMethod"].ToString();

                // settings are available
                return;
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }

        //------------------------------------------------
        /// <summary>
        /// Remplir dataset
        /// </summary>
        //------------------------------------------------
        public void RetrieveMailSettings()
        {
            try
            {
                // Recipients are loaded before settings, and a failure in either fill reaches the
                // caller; SendMailAndLog turns such a failure into a false result.
                dp.FillMailRecipients();
                dp.FillMailSettings();
            }
            catch (Exception xe)
            {
                throw xe;
            }
        }

        /// <summary>
        /// Builds a message from the first MailSettings row and all MailRecipients rows and sends
        /// it. Returns true only when Send completes; returns false when settings cannot be loaded,
        /// either table is empty, or sending throws.
        /// </summary>
        public bool SendMailAndLog(string subject, string body, string logFileToAttach, ContentType contentType)
        {
            // Populate the dataset
            try
            {
                RetrieveMailSettings();
            }
            catch
            {
                return false;
            }
            try
            {
                // A null or empty settings or recipients table means mail is not configured, so
                // nothing is sent.
                if ((dp.DataSet.MailSettings == null) || (dp.DataSet.MailSettings.Rows.Count == 0)) return false;
                if ((dp.DataSet.MailRecipients == null) || (dp.DataSet.MailRecipients.Rows.Count == 0)) return false;
            }
            catch
            {
                WriteToLog(null, "SendMailAndLog: Data not initialized", EventLogEntryType.Error, (int) eidlog.SendAndLogErrorDS, true);
                return false;
            };
            SmtpClient smtpclient = null;
            MailMessage myMail = null;
            try
            {
                string outgoingServerAddress = dp.DataSet.MailSettings.Rows[0]["OutgoingServerAddress"].ToString();
                // The port value is cast directly to int, and only the first settings row is ever
                // read.
                int outgoingPort = (int)dp.DataSet.MailSettings.Rows[0]["OutgoingServerPort"];
                smtpclient = new SmtpClient(outgoingServerAddress, outgoingPort );
                smtpclient.DeliveryMethod = SmtpDeliveryMethod.Network;

                // Set up the SMTP server for SSL.
                smtpclient.EnableSsl = (bool) (dp.DataSet.MailSettings.Rows[0]["UseSSL"]);

                // Now encode the SMTP username and password.
                string mailPassword = dp.DataSet.MailSettings.Rows[0]["Password"].ToString();
                // A stored password is decrypted before use; an empty one stays empty.
                if (!String.IsNullOrEmpty(mailPassword))
                    mailPassword = LVDRComponent.Decrypt(mailPassword, false);

                // Credentials are set only when a user name is configured; otherwise the client
                // sends without authentication.
                if (dp.DataSet.MailSettings.Rows[0]["UserName"].ToString() != string.Empty)
                    smtpclient.Credentials =
                        (System.Net.ICredentialsByHost)
                        new System.Net.NetworkCredential(dp.DataSet.MailSettings.Rows[0]["UserName"].ToString(), mailPassword);

                string mailSenderAddress = dp.DataSet.MailSettings.Rows[0]["SenderAddress"].ToString();

                // Create message
                myMail = new MailMessage();
                myMail.Sender = new MailAddress(mailSenderAddress);
                myMail.From = new MailAddress(mailSenderAddress, "Local DS-VDR Backup Agent");
                myMail.Body = body;

                // An empty body is replaced with a marker text so the report still shows that the
                // log content was empty.
                if (String.IsNullOrEmpty(myMail.Body))
                    myMail.Body = "<<possibly empty localLog detected, mail body empty>>";
                myMail.Subject = subject;

                // Reading AttachLogsToMail queries the database each time. When it is true, the
                // log is attached only if a path and content type are given and the file exists,
                // and it is named from mainTimestamp and the group, so timestamp T and group G
                // give T-G.log. When it is false, the log path is appended to the body instead.
                if (AttachLogsToMail)
                {
                    if (!String.IsNullOrEmpty(logFileToAttach) && contentType != null)
                        if (File.Exists(logFileToAttach))
                        {
                            Attachment msgAttach =
                                new Attachment(logFileToAttach, contentType);
                            msgAttach.Name = mainTimestamp + "-" + _backupGroup + ".log";
                            myMail.Attachments.Add(msgAttach);
                        }
                }
                else
                {
                    myMail.Body += "\r\n\r\nLogfile location for this backup group: " + _fullLogPath + logfileExtension;
                }

                // Populate Recipients
                foreach (DataRow drRecipient in dp.DataSet.MailRecipients.Rows)
                    myMail.To.Add(drRecipient["MailAddress"].ToString());
            }
            catch (Exception xe)
            {
                // A failure while building the message is logged, but execution still reaches the
                // send attempt below. If the client or message is not usable, that attempt throws,
                // its exception is logged as a warning, and the method returns false.
                WriteToLog(null, "SendMailAndLog: Error creating mail: " + xe.ToString(), EventLogEntryType.Error, (int) eidlog.SendAndLogErrorDS, true);
            }

            try
            {
                // Send message after creation and populating operations
                smtpclient.Send(myMail);
                return true;
            }
            catch ( Exception xxe )
            {
                WriteToLog(null,
                           "ERROR: An exception was thrown from SmtpClient.Send(). Excpeption: " + xxe.ToString(),
                           EventLogEntryType.Warning,
                           0, true);
            }
            finally
            {
                // The attachments and the message are disposed whether or not sending succeeded,
                // releasing any attached file.
                if (myMail != null)
                {
                    if (myMail.Attachments != null) myMail.Attachments.Dispose();
                    myMail.Dispose();
                }
                myMail = null;
            }
            return false;
        }

        #endregion utilisation des données SQL

        //------------------------------------------------
        public bool AttachLogsToMail
        {
            get
            {
                // Opens a new MySQL connection from the ConnectionString app setting on every read
                // and fetches the DebugLevel setting; only the exact value attachToEmail yields
                // true.
                SqlCommand c = new SqlCommand();
                c.CommandText = "Select value FROM Settings WHERE name = 'DebugLevel'";
                SqlConnection co = new SqlConnection(
                    Props.GetAppSettings("ConnectionString")
                    );
                // Open is outside the try, so a connection failure reaches the caller. In
                // SendMailAndLog it lands in the message-building catch.
                co.Open();

                c.Connection = co;

                try
                {
                    // When no row matches, ExecuteScalar gives null and the ToString failure is
                    // swallowed, so the property returns false.
                    return (c.ExecuteScalar().ToString() == "attachToEmail");
                }
                catch
                {
                }
                finally
                {
                    // Once the connection has opened, it is closed and the command disposed on
                    // every path.
                    if (co != null) co.Close();
                    if (c != null) c.Dispose();
                }
                return false;
            }
        }

        #region Methodes statiques

        /// <summary>
        /// VCBMounter console text encoding
        /// </summary>
        protected static System.Text.Encoding VCBconsoleTextEndcoding =
            System.Text.Encoding.UTF8;

        /// <summary> 
        /// Drive letters the program will use for disk mount/unmount operations.
        /// 'C' and 'D' are not used so the mount & unmount operation will not be
        /// able to interfere with locally attached disks.
        /// 'E', and 'F' are not used so the mount & unmount operations will not conflict with
        /// CD-Roms and DVC drive, depending on the numnber of drives.
        /// 'C' - 'F' can be added to this array if to ensure the mount+extract operations
        ///  succeed
        /// </summary>
        protected static readonly string[] driveLettersAvailable =
            new string[3] {
                              "T:",
                              "U:",
                              "V:"
                          };

        /// <summary>
        /// This hashtable will keep track of the mappings performed at
        /// virtual machine backup operation time in order to be able to
        /// unmap them at the end of the operation or if a power failure occurs
        /// </summary>
        protected static Hashtable mappedDrives = new Hashtable();

        #endregion Methodes statiques

        //*****************************************************
        #region enums
        //*****************************************************

        public enum ProtocolType : int
        {
            /// <summary>
            /// The values equal those of the matching System.Net.SecurityProtocolType members, so a
            /// cast between the two types keeps the same protocol.
            /// </summary>
            Ssl3 = 48,
            Tls = 192,
            Tls11 = 768,
            Tls12 = 3072,
        }

        //*****************************************************
        #endregion enums
        //*****************************************************
    }
}
