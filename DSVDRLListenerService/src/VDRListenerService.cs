/*
 * Runs a service process that takes client commands through socket interface events and manages
 * backups, with a background startup thread that loads data. OnStart attaches this class's
 * handlers to a DSClientInterface and hands it to a Listener, then runs LoadAllData on its own
 * thread. LoadAllData obtains the shared LVDRManager, probes the converter service, validates the
 * local database with RunConfigChecks, then refreshes inventories, seeds export/import method
 * rows, sets the VM pool and rewrites old export host parameters. Backups run through per-request
 * BackupManager objects kept in m_mBM: DoBackup creates them, while status, log and stop requests
 * look them up by request ID.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Data;
using SqlException = MySqlConnector.MySqlException;
using System.Security.Cryptography;
using System.Threading;
using System.Diagnostics;
using System.Net.Mail;
using System.Collections;
using System.Web;
using System.Net.Sockets;
using System.Web.Services;
using System.Windows.Forms;
using Seldara.LVDR.DB;
using Seldara.LVDR.DB.LVDR_DataSetTableAdapters;

namespace Seldara.LVDR
{
    internal class VDRListenerService : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// Shared data manager that the startup steps set and replace through
        /// LVDRManager.GetInstance. It is passed to every new BackupManager, to the converter
        /// interface and finally to the client interface.
        /// </summary>
        private LVDRManager tm = null;
        /// <summary>
        /// Count of distinct backup item IDs, written by CountVMsInInventory; -1 marks a failed
        /// count.
        /// </summary>
        private int VMpool = 0;
        private string eventLogSource = "Local DS-VDR Tool";
        /// <summary>
        /// Running or finished backups keyed by request ID. DoBackup overwrites any entry with the
        /// same ID, and CheckStatus removes an entry once it reports the backup is no longer
        /// running.
        /// </summary>
        private Dictionary<int, BackupManager> m_mBM = new Dictionary<int, BackupManager>();
        private System.Threading.Thread initThread;
 
        /// <summary>
        /// Set by CheckForP2Vtool only when a converter session could be opened; it decides whether
        /// p2vSDKInterface is created.
        /// </summary>
        protected bool p2vtoolFound = false;

        private SocketInterface.DSClientInterface clientInterface;

        /// <summary>
        /// Created only when p2vtoolFound is true; while null, QueryPhysicalSource first tries a
        /// full reload and otherwise returns an error result.
        /// </summary>
        private ConverterInterface p2vSDKInterface;

        public VDRListenerService()
        {
        }

        /// <summary>
        /// Only registers handlers and starts the listener synchronously; the slower data loading
        /// runs on initThread.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            
            base.OnStart(args);

            EventLog.WriteEntry(this.eventLogSource, "initializing");

            // Each client command arrives through one of these events and is routed to the
            // matching method of this service.
            clientInterface = new SocketInterface.DSClientInterface();
            clientInterface.m_eStartBackup += new SocketInterface.DSClientInterface.StartBackupHandler(this.DoBackup);
            clientInterface.m_eCheckStatus += new SocketInterface.DSClientInterface.CheckStatusHandler(this.CheckStatus);
            clientInterface.m_eReInitialize += new SocketInterface.DSClientInterface.ReInitializeHandler(this.ReInitialize);
            clientInterface.m_eGetLogMessage += new SocketInterface.DSClientInterface.GetLogMessageHandler(this.GetLogMessage);
            clientInterface.m_eStopBackup += new SocketInterface.DSClientInterface.StopBackupHandler(this.StopBackup);
            clientInterface.m_eQueryPtoVSource += new SocketInterface.DSClientInterface.QueryPtoVSourceHandler(this.QueryPhysicalSource);
            SocketInterface.Listener l = new SocketInterface.Listener(this.clientInterface, (System.ServiceProcess.ServiceBase)this);

            // Loading data on a separate thread lets OnStart return at once. Clients are not
            // marked Ready until LoadAllData reaches its final lines.
            initThread = new System.Threading.Thread(new System.Threading.ThreadStart(LoadAllData));
            initThread.Start();
        }

        /// <summary>
        /// RunConfigChecks requires the Settings row named DB_NUMBER to parse to exactly this
        /// value.
        /// </summary>
        static private int db_number = 7; //this is so if the wrong db version is installed, the current version doesn't try to work with it!

        protected override void OnStop()
        {
            // Ends the whole process with exit code 0, so threads such as initThread and any
            // running backups end with it.
            Environment.Exit(0);
        }

        public void ForceStart()
        {
            // Runs the same start sequence when called directly; the argument array holds a single
            // null entry.
            OnStart(new string[1]);
        }

        //
        // This method is called when Shell invokes a command on the DSClient Interface.
        //
        public void DoBackup(object sender, SocketInterface.BackupEventArgs data) {
            // A new BackupManager replaces any earlier one for the same request ID. PerformBackup
            // is called directly, so this handler returns only when that call returns.
            m_mBM[data.reqID] = new BackupManager(tm, data.reqID);
            m_mBM[data.reqID].PerformBackup();
        }

        //
        // This method is called when Shell invokes a command on the DSClient Interface.
        //
        public SocketInterface.DSClientInterface.LogMessage GetLogMessage(object sender, SocketInterface.BackupEventArgs data) {
            // LogMessage is a struct, since it is filled field by field without new. For that
            // reason both fields must be set in the else branch before it can be returned.
            SocketInterface.DSClientInterface.LogMessage m;
            if (m_mBM.ContainsKey(data.reqID)) {
                m = m_mBM[data.reqID].GetLogMessage();
            }
            else {
                // An unknown request ID gives an empty message of type 0 rather than an error.
                m.msg = "";
                m.type = 0;
            }
            return m;
        }

        public void StopBackup(object sender, SocketInterface.BackupEventArgs data) {
            // Unknown IDs are ignored. A stopped entry stays in m_mBM until CheckStatus sees that
            // it is no longer running.
            if (m_mBM.ContainsKey(data.reqID)) {
                m_mBM[data.reqID].StopBackup();
            }
        }

        //
        // This method is called when Shell invokes a command on the DSClient Interface.
        //
        public SocketInterface.CheckStatusResult CheckStatus(object sender, SocketInterface.CheckStatusEventArgs data) {
            SocketInterface.CheckStatusResult stat = new SocketInterface.CheckStatusResult();
            if (m_mBM.ContainsKey(data.reqID)) {
                stat.backupRunning = m_mBM[data.reqID].BackupRunning;
                stat.errorMsg = m_mBM[data.reqID].ErrorMessage;
                // Removing a finished entry means a later CheckStatus for the same ID falls into
                // the else branch and reports an unexpected end. The final result and its error
                // message are therefore delivered only once.
                if (!m_mBM[data.reqID].BackupRunning)
                {
                    m_mBM.Remove(data.reqID); // backup has finished, let's get rid of it
                }
            } 
            else {
                stat.backupRunning = false;
                stat.errorMsg = "Backup activity ended unexpectedly.";
            }
            return stat;
        }

        public void ReInitialize(object sender, EventArgs data)
        {
            this.LoadAllData();
        }

        public SocketInterface.QueryPtoVSourceResult QueryPhysicalSource(object sender, SocketInterface.QueryPtoVSourceEventArgs data)
        {
            // A null converter interface triggers a full LoadAllData run, which repeats every
            // startup step and not only the converter probe.
            if (this.p2vSDKInterface == null) LoadAllData();
            if (this.p2vSDKInterface == null)
            {
                return new SocketInterface.QueryPtoVSourceResult { isValid = false, errorMsg = "Interface to converter is null - please try restarting the DS-VDR service" };
            }
            
            return p2vSDKInterface.QueryPhysicalMachine(data.hostname, data.username, data.password);
        }


        /// <summary>
        /// Every failure path sets Initialized without Ready, so clients can tell that startup has
        /// finished but data is unavailable. Only a successful run, or an exception swallowed by
        /// the outer catch, reaches the lines that hand tm to the client interface and set Ready.
        /// </summary>
        private void LoadAllData()
        {
            try
            {
                // A first manager instance is needed so CheckForP2Vtool can read the converter
                // credentials from the Settings table. Any failure here is only logged, and the
                // configuration checks still run.
                tm = LVDRManager.GetInstance(true, true);
                this.CheckForP2Vtool();
                if (p2vtoolFound)
                {
                    this.clientInterface.ptovAvailable = true;
                    this.p2vSDKInterface = new ConverterInterface(this.tm);
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(eventLogSource, "Error when checking p2v tool. Exception caught is:\r\n\r\n" + e);
            }

            try
            {
                // RunConfigChecks also replaces tm and returns false when the database version,
                // the database connection or the virtual center setup is wrong.
                if (!RunConfigChecks())
                {
                    EventLog.WriteEntry(eventLogSource, "Configuration incomplete");
                    this.clientInterface.Initialized = true;
                    return;
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(eventLogSource, "Error initiating LVDRManager. Exception caught is:\r\n\r\n" + e);
                this.clientInterface.Initialized = true;
                return;
            }

            try
            {
                try
                {
                    // Inventories and physical machine details are loaded only when the manager
                    // reports that it is not yet initialized.
                    if (!tm.Initialized)
                    {
                        try
                        {
                            tm = LVDRManager.GetInstance(true, false);
                        }
                        catch (Exception e)
                        {
                            EventLog.WriteEntry(eventLogSource, "Error connecting data sources, data files not found...\r\n\r\n" + e.ToString());
                            this.clientInterface.Initialized = true;
                            return;
                        }
                        tm.GetVcInventories(true);
                        // A failed load of physical host details is only logged; startup
                        // continues.
                        if (!tm.FetchPhysicalMachinesDetails())
                        {
                            EventLog.WriteEntry(eventLogSource, "Error loading physical host details.");
                        }
                    }
                    this.CheckExportMethodsSupported();
                    VMpool = this.CountVMsInInventory();
                    // A negative count means tm was null or the distinct-ID query threw.
                    if (VMpool < 0) {
                        EventLog.WriteEntry(eventLogSource, "Cannot get number of VMs in backup groups");
                        this.clientInterface.Initialized = true;
                        return;
                    }
                    // Clients get backup item IDs plus physical machines, e.g. 12 distinct IDs and
                    // 3 physical machines give a pool of 15.
                    this.clientInterface.SetVMPool(VMpool + this.CountPhysicalHostsInInventory());
                    ConvertExportHosts();
                }
                catch (Exception e)
                {
                    // The host table is checked only to choose the log text: an empty set of
                    // isvirtualcenter=1 hosts is reported differently from a failed load.
                    if (tm.DbData.DataSet.Hosts.Select("isvirtualcenter=1").Length < 1)
                    {
                        EventLog.WriteEntry(eventLogSource, "No vCenters configured, will not be able to add backup groups or run backups");
                    }
                    else
                    {
                        EventLog.WriteEntry(eventLogSource, "Error loading data from vCenter.\r\n\r\n" + e);
                    }
                    this.clientInterface.Initialized = true;
                    return;
                }
            }
            catch
            {
            }

            // Also reached when the inner catch handler itself throws, because the outer catch
            // swallows that exception and execution falls through to here.
            clientInterface.SetTM(tm);
            clientInterface.Ready = true;
            clientInterface.Initialized = true;
            EventLog.WriteEntry(eventLogSource, "Initialization is complete");
        }


        /// <summary>
        /// Takes the distinct ID values of BackupItems through its default view, e.g. rows with IDs
        /// 1, 1 and 2 count as 2. The result is also stored in VMpool, and -1 is returned when tm
        /// is null or the query throws.
        /// </summary>
        protected int CountVMsInInventory()
        {
            if (tm == null)
            {
                return -1;
            }
            try
            {
                VMpool = tm.DbData.DataSet.BackupItems.DefaultView.ToTable(true, "ID").Rows.Count;
            }
            catch
            {
                return -1;
            }
            return VMpool;
        }

        /// <summary>
        /// Has no null check on tm; LoadAllData calls it only after CountVMsInInventory has
        /// returned a non-negative count.
        /// </summary>
        protected int CountPhysicalHostsInInventory()
        {
            return tm.DbData.DataSet.PhysicalMachine.Rows.Count;
        }

        
        //
        // If something isn't configured correctly, quit the service.
        //
        private bool RunConfigChecks()
        {
            // Returns false on a database version mismatch, an unreachable database or a setup
            // with no virtual center host, and replaces tm as a side effect. The adapter is
            // declared here so the finally block below can dispose it.
            HostsTableAdapter ta = null;


            // An empty ConnectionString app setting is given a default before the connection
            // string is applied.
            if (string.IsNullOrEmpty(Props.GetAppSettings("ConnectionString")))
            {
                Props.SetAppSettings("ConnectionString", "Initial Catalog=DSVDRL;Data Source=localhost; Integrated Security=SSPI");
            }


            try{
                // The connection string must be applied before GetInstance, so the fresh manager
                // reads from the configured database.
                Props.SetConnectionString();
                tm = LVDRManager.GetInstance(true, false);

                bool dbNumberFound = false;

                // DB_NUMBER must be present and equal db_number; for example, a stored value of 6
                // stops the service. A non-numeric value makes Int32.Parse throw, and the general
                // catch below logs that as a missing database.
                foreach (LVDR_DataSet.SettingsRow sr in tm.DbData.DataSet.Settings.Rows)
                {
                    if (sr.name == "DB_NUMBER")
                    {
                        dbNumberFound = true;
                        if (Int32.Parse(sr.value) != db_number)
                        {
                            EventLog.WriteEntry(eventLogSource, "The local VDR database version doesn't match. Expected: " + db_number + ", got: " + sr.value);
                            base.OnStop();
                            return false;
                        }
                    }
                }

                if (!dbNumberFound)
                {
                    EventLog.WriteEntry(eventLogSource, "Cannot read the local VDR database version.");
                    base.OnStop();
                    return false;
                }
            }
            catch (SqlException dbNameException)
            {
                // A MySqlException falls back to filling each table through a DataProvider built
                // with false. If every fill succeeds, the checks continue from the mail settings,
                // and the DB_NUMBER comparison is not repeated.
                try
                {
                    // try to establish connection using alternatives of the same connection string (the one defined in it has only been tried so far)
                    DataProvider dp = new DataProvider(false);
                    dp.FillBackupGroups();
                    dp.FillBackupItems();
                    dp.FillExportMethods();
                    dp.FillHosts();
                    dp.FillMailRecipients();
                    dp.FillMailSettings();
                    dp.FillParameters();
                    dp.FillSmartElements();
                }
                catch
                {
                    EventLog.WriteEntry(eventLogSource, "The local VDR database was not found.");
                    base.OnStop();
                    return false;
                }
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(eventLogSource, "The local DS-VDR database was not found.");
                base.OnStop();
                return false;
            }
            finally
            {
            }
           
            LVDR_DataSet.MailSettingsRow mailSettings = null;
            try
            {
                // Adds one default mail settings row only when the table is empty. The log folder
                // is InstallDir plus Logs\, e.g. C:\App\ gives C:\App\Logs\, so InstallDir must
                // end with a separator.
                if (tm.DbData.DataSet.MailSettings.Rows.Count == 0)
                {
                    mailSettings = tm.DbData.DataSet.MailSettings.NewMailSettingsRow();
                    mailSettings.LogFileDir = Props.GetAppSettings("InstallDir") + @"Logs\";
                    mailSettings.OutgoingServerAddress = "";
                    tm.DbData.DataSet.MailSettings.Rows.Add(mailSettings);
                    tm.DbData.UpdateMailSettings();
                }
          }
            catch
            {
                EventLog.WriteEntry(eventLogSource, "Failed to create logging location.");
            }
            finally
            {
                mailSettings = null;
            }

            LVDRBackup v = new LVDRBackup(null);

            try
            {
                // Hosts are refilled from the database, and at least one row with
                // isvirtualcenter=1 is required. Unlike the other failures, a missing virtual
                // center returns false without calling base.OnStop.
                ta = new HostsTableAdapter();
                ta.Fill(tm.DbData.DataSet.Hosts);

                if (tm.DbData.DataSet.Hosts.Select("isvirtualcenter=1").Length < 1)
                {
                    EventLog.WriteEntry(eventLogSource, "No virtual centers are configured.");
                    return false;
                }
            }
            catch
            {
                EventLog.WriteEntry(eventLogSource, "The local DS-VDR database was not found when looking for vCenter info.");
                base.OnStop();
                return false;
            }
            finally
            {
                if (ta != null) ta.Dispose();
            }

            return true;
        }

        //
        // This function is supposed to check if data is in the Exports/Imports parameters but doesn't exist
        // in the ExportMethods / MethodParameters list. When the install was first created this issue was resolved.
        // It is here now because Exports/Imports are not reliable enough to be able to tell that there might be
        // something that needs an actual drop-down list.
        //
        protected void CheckExportMethodsSupported()
        {
            // Adds 'export' and 'import' rows to ExportMethods and an import 'Backup Datastore'
            // parameter, marked default and not free text, each only when it is missing, so
            // repeated calls add no duplicates. The candidate rows are created before the checks
            // but are attached only when absent, and errors are logged without rethrowing.
            try
            {
                LVDR_DataSet.ExportMethodsRow emrow = tm.DbData.DataSet.ExportMethods.NewExportMethodsRow();
                emrow.Name = "export";
                if (tm.DbData.DataSet.ExportMethods.Select("name='export'").Length == 0)
                {
                    tm.DbData.DataSet.ExportMethods.Rows.Add(emrow);   
                }
                emrow = tm.DbData.DataSet.ExportMethods.NewExportMethodsRow();
                emrow.Name = "import";
                if (tm.DbData.DataSet.ExportMethods.Select("name='import'").Length == 0)
                {
                    tm.DbData.DataSet.ExportMethods.Rows.Add(emrow);    
                }

                LVDR_DataSet.MethodParametersRow mprow = tm.DbData.DataSet.MethodParameters.NewMethodParametersRow();
                mprow.ExportMethod = "import";
                mprow.ParameterName = "Backup Datastore";
                mprow.ParameterValue = "";
                mprow.IsDefault = true;
                mprow.IsFreeText = false;

                if (tm.DbData.DataSet.MethodParameters.FindByExportMethodParameterNameParameterValue("import", "Backup Datastore", "") == null)
                {
                    tm.DbData.DataSet.MethodParameters.Rows.Add(mprow);   
                }

                // AcceptChanges after each save clears the added state, so later updates do not
                // insert the same rows again.
                tm.DbData.UpdateExportMethods();
                tm.DbData.DataSet.ExportMethods.AcceptChanges();
                tm.DbData.UpdateMethodParameters();
                tm.DbData.DataSet.MethodParameters.AcceptChanges();
            }
            catch (Exception e)
            {
                EventLog.WriteEntry(eventLogSource, e.ToString());
            }

        }


        //
        // Get rid of solutions to incompatibilty issues, (B to C conversion for backwards compat with DOVS for that sort of thing).
        //
        protected void ConvertExportHosts()
        {
            try
            {
                // Replaces each 'Export Host' parameter of the export or import method with a
                // 'disabledExport Host' row. Its value lists the IPs of known hosts that the old
                // value mentions by neither IP nor name.
                string nonPickedHosts = "";
                bool foundHostToConvert = false;
                // Deleting a row and accepting changes would invalidate the foreach enumerator.
                // Each pass therefore converts at most one row, saves, breaks and rescans, and the
                // loop ends after a pass that converts nothing.
                do
                {
                    foundHostToConvert = false;
                    foreach (LVDR_DataSet.ParametersRow row in tm.DbData.DataSet.Parameters.Rows)
                    {
                        nonPickedHosts = "";

                        // A pass stops at the first row that is already converted, so rows after
                        // it are not examined.
                        if (row.Name == "disabledExport Host")
                        {
                            break;
                        }

                        if ((row.ExportMethod == "export") || (row.ExportMethod == "import"))
                        {
                            if (row.Name == "Export Host")
                            {
                                // A null or empty value yields an empty host list.
                                if ((row.Value == DBNull.Value.ToString()) || string.IsNullOrEmpty(row.Value))
                                {
                                    nonPickedHosts = "";
                                }
                                else
                                {
                                    // Every host of every backup in tm.VC is checked. For example,
                                    // with hosts A and B where only A's IP appears in the value,
                                    // the result is B's IP followed by "; ". A host with no IP
                                    // whose name is absent adds just "; ".
                                    foreach (DictionaryEntry de in tm.VC)
                                    {
                                        if (de.Value != null)
                                        {
                                            foreach (HostSystem host in ((LVDRBackup)de.Value).HostList)
                                            {
                                                if (string.IsNullOrEmpty(LVDRComponent.GetIp(host)) || !row.Value.Contains(LVDRComponent.GetIp(host)))
                                                {
                                                    if (!row.Value.Contains(host.Name))
                                                    {
                                                        nonPickedHosts += LVDRComponent.GetIp(host) + "; ";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                LVDR_DataSet.ParametersRow tmprow = tm.DbData.DataSet.Parameters.NewParametersRow();
                                tmprow.BackupGroup = row.BackupGroup;
                                tmprow.ExportMethod = row.ExportMethod;
                                tmprow.Name = "disabledExport Host";
                                tmprow.Value = nonPickedHosts;
                                // The old row is deleted and its replacement, with the same group
                                // and method, is added and saved at once before the scan restarts.
                                row.Delete();
                                tm.DbData.DataSet.Parameters.AddParametersRow(tmprow);
                                tm.DbData.UpdateParameters();
                                tm.DbData.DataSet.AcceptChanges();
                                foundHostToConvert = true;
                                break;
                            }
                        }
                    }
                }
                while (foundHostToConvert);
            }
            catch (Exception error)
            {
                EventLog.WriteEntry(this.eventLogSource, "ERROR at incB convert: " + error.ToString());
            }
        }

        //
        // Check if the purchased license supports the number of VMs in the VC inventory.
        //
        protected bool DoLicenseCheck()
        {
            // Valid when the purchased count is zero or less, or when VMpool does not exceed it;
            // for example, 50 purchased with a pool of 60 is invalid. The license lookup and the
            // first GetVMs call sit outside the try, so their exceptions reach the caller.
            License lic = License.GetPurchasedLicense();
            int numPurchased = lic.GetVMs();
            bool valid = true;

            try
            {
                if (numPurchased > 0)
                {
                    if (this.VMpool > lic.GetVMs())
                    {
                        valid = false;
                    }
                }
            }
            catch
            {
                valid = false;
            }


            return valid;
        }


        #region P2Vsupport Checker

        private static bool RemoteCertificateValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) {
            //we currently let all https connections through because we can't anticipate users having a replacement certificate on the converter server
            return true;
        }

        /// <summary>
        /// Sets p2vtoolFound when a converter session opens, logging in with ConvUser and ConvPass
        /// from Settings, or impersonating when no user is stored. An exception leaves the flag
        /// unchanged and still ends in UpdateP2Vstatus, but the early return when there is no
        /// session manager skips that log.
        /// </summary>
        protected void CheckForP2Vtool()
        {
            try
            {
                ConverterApi.ManagedObjectReference rootFolder = new ConverterApi.ManagedObjectReference();
                rootFolder.type = "ConverterServiceInstance";
                rootFolder.Value = "ServiceInstance";

                ConverterApi.ConverterUserSession session = null;

                bool loginCredentialsPresent = false;

                String username = "";
                String password = "";
                foreach (LVDR_DataSet.SettingsRow sr in tm.DbData.DataSet.Settings.Rows)
                {
                    if (sr.name == "ConvUser")
                    {
                        username = sr.value;
                    }
                    if (sr.name == "ConvPass")
                    {
                        // The stored password is decrypted before login; the user name is read as
                        // stored.
                        password = LVDRComponent.Decrypt(sr.value, false);
                    }

                }

                loginCredentialsPresent = !String.IsNullOrEmpty(username);


                ConverterApi.ConverterService serviceApi = new ConverterApi.ConverterService();
                serviceApi.Url = LVDRBackup.getConverterHttpsUrl();



                // A cookie container keeps the session cookie from login or impersonation for
                // later calls on this proxy.
                serviceApi.CookieContainer = new CookieContainer();


                // The protocol flags are OR-ed in, so protocols that were already enabled stay
                // enabled. Both this setting and the certificate callback set next apply
                // process-wide through ServicePointManager.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(RemoteCertificateValidation);

                ConverterApi.ConverterServerContent converterServerContent =
                    (ConverterApi.ConverterServerContent)serviceApi.ConverterRetrieveServiceContent(rootFolder);

                if (converterServerContent.sessionManager == null)
                {
                    return;
                }

                if (loginCredentialsPresent)
                {
                    session = serviceApi.ConverterLogin(converterServerContent.sessionManager, username, password, null);
                }
                else
                {
                    session = serviceApi.ConverterImpersonate(converterServerContent.sessionManager, null);
                }

                // Reset before the session check, so a failed login after an earlier success
                // clears the flag.
                p2vtoolFound = false;
                
                if (session != null)
                {
                    p2vtoolFound = true;
                }                
            
            }
            catch (System.Web.Services.Protocols.SoapException) { }
            catch (Exception ex) { }

            UpdateP2Vstatus();
        }

        protected void UpdateP2Vstatus()
        {
            if (!p2vtoolFound)
            {
                EventLog.WriteEntry(eventLogSource, "VMware Converter is currently not properly configured");
                return;
            }
        }

        #endregion


        protected void UpdateVCBstatus()
        {
            // Empty proxy or proxy disk tables are logged as not configured, and the parsing below
            // is skipped.
            if (tm.DbData.DataSet.VcbProxy.Rows.Count < 1 || tm.DbData.DataSet.VcbProxyDisks.Rows.Count < 1)
            {
                EventLog.WriteEntry(eventLogSource, "VCB is currently not properly configured");
                return;
            }

            long f = 0;
            long c = 0;
            foreach (LVDR_DataSet.VcbProxyDisksRow row in tm.DbData.DataSet.VcbProxyDisks.Rows)
            {
                // Expects three leading characters, a number, a slash, a number and three trailing
                // characters. For example, "C: 120/500 GB" adds 120 to f and 500 to c, and any
                // other layout makes long.Parse or Substring throw.
                f += long.Parse(row.Disk.Substring(3, row.Disk.IndexOf("/") - 3));
                c += long.Parse(row.Disk.Substring(row.Disk.IndexOf("/") + 1, row.Disk.Length - row.Disk.IndexOf("/") - 4));
            }
        }

    }
}
