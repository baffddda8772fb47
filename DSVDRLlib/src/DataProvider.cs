/*
 * DataProvider keeps one typed DataSet in memory, together with one table adapter per table, and
 * moves rows between that DataSet and the database. Every constructor calls Initialize, which
 * builds the DataSet and adapters, calls Props.SetConnectionString and, unless told not to, calls
 * FillAllTables. FillAllTables loads the tables in a fixed order. For five tables, a failed load
 * runs a create-if-absent script over a separate connection and then tries once more; it also
 * widens one mail column and re-saves the stored password. Callers change rows through DataSet or
 * ChangeValueOfMethodParameter, and nothing reaches the database until the matching Update method
 * is called. Datastore is a separate holder of datastore details with a static helper that builds
 * an object reference.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SqlConnection = MySqlConnector.MySqlConnection;
using SqlCommand = MySqlConnector.MySqlCommand;
using System.Windows.Forms;
using Seldara.LVDR.DB;
using LVDR_DataSetTableAdapters = Seldara.LVDR.DB.LVDR_DataSetTableAdapters;

namespace Seldara.LVDR {
    /// <summary>
    /// The instance holds the DataSet, whose schema is included when it is serialized, and one
    /// adapter per table; the static proxy flag below is shared by every instance in the process.
    /// </summary>
    [Serializable()]
    public class DataProvider
    {
        #region Constant Strings

        /// <summary>
        /// These are element-kind keys; the values are exact literal strings, so a changed value no
        /// longer equals text already stored or passed in by callers.
        /// </summary>
        public const string VM = "virtualMachine";
        public const string TEMPLATE = "virtualMachinetemplate";
        public const string HOST = "host";
        public const string BACKUPGROUP = "backupgroup";
        public const string DATACENTER = "datacenter";
        public const string DISK = "disk";
        public const string VMFOLDER = "vmFolder";
        public const string HOSTFOLDER = "hostFolder";
        public const string CLUSTER = "cluster";
        public const string RESOURCEPOOL = "resourcepool";
        public const string DISPLAYNAMEMATCH = "displaynamematch";
        public const string DATASTORE = "datastore";
        public const string VIRTUALCENTER = "virtualcenter";
        public const string PHYSICALMACHINE = "physicalmachine";
        public const string VAPP = "vapp";

        /// <summary>
        /// Export method names; FindByBackupGroupExportMethodName and ChangeValueOfMethodParameter
        /// compare the ExportMethod column to these with ==, which is an exact, case-sensitive
        /// match.
        /// </summary>
        public const string EXPORTMETHOD_export = "export";
        public const string EXPORTMETHOD_import = "import";
        public const string EXPORTMETHOD_vcb = "vcb";

        public const string EXPORT_FORMAT_THICK = "thick";
        public const string EXPORT_FORMAT_THIN = "thin";
        public const string EXPORT_FORMAT_2GBSPARSE = "2gbsparse";

        /// <summary>
        /// Parameter names, compared with == against the Name column of Parameters.
        /// ChangeValueOfMethodParameter adds a new row only for names in its first list and clears
        /// a row on an empty value only for names in its second, shorter list; names outside the
        /// first list, such as failsafegenerationrotation or customSnapDir, can be changed only
        /// when a row for them already exists.
        /// </summary>
        public const string PARAMETERNAME_EXPORTFORMAT = "Export Format";
        public const string PARAMETERNAME_DISABLEDEXPORTHOST = "disabledExport Host";
        public const string PARAMETERNAME_REGISTERHOST = "Register Host";
        public const string PARAMETERNAME_BACKUPDATASTORE = "Backup Datastore";
        public const string PARAMETERNAME_VCFOLDERNAME = "VC Folder Name";
        public const string PARAMETERNAME_GENERATIONS = "Generations";
        public const string PARAMETERNAME_GENERATIONSREGISTER = "GenerationsRegister";
        public const string PARAMETERNAME_REGISTERVC = "Register VC";
        /// <summary>
        /// For an existing row, ChangeValueOfMethodParameter keeps this value only in the range 2
        /// to 5 and deletes the row for any other number.
        /// </summary>
        public const string PARAMETERNAME_JOBSPEREXPORTHOST = "jobsperexporthost";
        public const string PARAMETERNAME_FIRSTDISK = "First Disk Only";
        public const string PARAMETERNAME_FAILSAFE = "failsafegenerationrotation";
        public const string PARAMETERNAME_PARALLEL = "parallelexport";
        public const string PARAMETERNAME_EARLYPARALLELEXEC = "earlyparallelexecution";
        public const string PARAMETERNAME_CUSTOMTARGETLOCATION = "customTargetLocation";
        public const string PARAMETERNAME_TARGETLOCATIONVMFOLDERGROUP = "targetlocationvmfoldergroup";
        public const string PARAMETERNAME_QUIESCINGENABLED = "quiescingenabled";
        public const string PARAMETERNAME_HELPERSNAPSHOTTHRESHOLD = "helpersnapshotthreshold";
        public const string PARAMETERNAME_INCB_BASEVM_CONTAINER = "incbbasevmcontainer";
        public const string PARAMETERNAME_SUPPRESSINCB = "suppressincB";
        public const string PARAMETERNAME_ENABLEINCBGLOBAL = "EnableIncBglobal";
        public const string PARAMETERNAME_CRITICALVMSIZE = "criticalvmsize";
        public const string PARAMETERNAME_SNAPSHOTDIR = "customSnapDir";
        public const string PARAMETERNAME_SNAPFREESPACE = "snapfreespace";
        public const string PARAMETERNAME_SNAPFREESPACEUNIT = "snapfreespaceunit";
        public const string PARAMETERNAME_DEBUGLEVEL = "Debug Level";
        public const string PARAMETERNAME_WEBSERVICERETRIES = "WebService Retries";
        public const string PARAMETERNAME_SKIP_DISKSPACE_CHECK = "Skip Diskspace Check";        
        public const string PARAMETERNAME_VM_RETRY_COUNT = "vmRetryCount";
        public const string PARAMETERNAME_ALLOWSNAPSHOTS = "allowVMsHavingSnapshot";
        public const string PARAMETERNAME_BACKUPMEMORY = "backupVMmemory";
        public const string PARAMETERNAME_BACKUPVAPP = "backupVapp";
        public const string PARAMETERNAME_BACKUPIDE = "backupidedisks";
        public const string PARAMETERNAME_P2V_HELPER_IP = "ptovHelperIP";
        public const string PARAMETERNAME_P2V_HELPER_NM = "ptovHelperNM";
        public const string PARAMETERNAME_P2V_HELPER_GW = "ptovHelperGW";
        public const string PARAMETERNAME_P2V_INCREMENTAL = "ptovIncremental";
        public const string PARAMETERNAME_P2V_JOB_ID = "ptovJobID";
        public const string PARAMETERNAME_NEWFULGENAFTER = "newfullgenafter";
        public const string FORCE_CURRENT_HOST = "currentHost";
        public const string PARAMETERNAME_NO_SSH_MODE = "nossh";
        public const string PARAMETERNAME_THROUGHPUTGB = "throughputgb";
    
        //ClientScript based Snapshot
        public const string PARAMETERNAME_CLIENTADDRESS = "ClientAddress";
        public const string PARAMETERNAME_CLIENTUSERNAME = "ClientUsername";
        public const string PARAMETERNAME_CLIENTPASSWORD = "ClientPassword";
        
        //DO NOT skip diskspace check
        public const string SKIP_SNAPSHOT_DISKSPACE_CHECK = "-1";

        /// <summary>
        /// Set to true only in FillAllTables, after the proxy tables have been created and a second
        /// FillProxies has succeeded; no code in this class resets it.
        /// </summary>
        static bool proxiesTableCreated = false;

        #endregion

        #region Classes
        /// <summary>
        /// This is the one DataSet that every Fill and Update method works on; each Initialize call
        /// replaces it with a new, empty instance.
        /// </summary>
        protected LVDR_DataSet ds;
        protected LVDR_DataSetTableAdapters.BackupGroupsTableAdapter backupGroupsTableAdapter;
        protected LVDR_DataSetTableAdapters.BackupItemsTableAdapter BackupItemsTableAdapter;
        protected LVDR_DataSetTableAdapters.HostsTableAdapter hostsTableAdapter;
        protected LVDR_DataSetTableAdapters.ParametersTableAdapter parametersTableAdapter;
        protected LVDR_DataSetTableAdapters.ExportMethodsTableAdapter exportMethodsTableAdapter;
        protected LVDR_DataSetTableAdapters.MethodParametersTableAdapter methodParametersTableAdapter;
        /// <summary>
        /// Initialize does not set ClearBeforeFill on the two mail adapters or on the smart-element
        /// adapter, so for these three the adapter's own setting applies.
        /// </summary>
        protected LVDR_DataSetTableAdapters.MailRecipientsTableAdapter mailRecipientsTableAdapter;
        protected LVDR_DataSetTableAdapters.MailSettingsTableAdapter mailSettingsTableAdapter;
        protected LVDR_DataSetTableAdapters.SmartElementsTableAdapter smartElementsTableAdapter;
        protected LVDR_DataSetTableAdapters.VcbProxyTableAdapter vcbProxyAdapter;
        protected LVDR_DataSetTableAdapters.DisabledElementsTableAdapter disabledElementsAdapter;
        protected LVDR_DataSetTableAdapters.ProxyGroupEsxTableAdapter proxyEsxAdapter;
        protected LVDR_DataSetTableAdapters.ProxyGroupTableAdapter proxyAdapter;
        protected LVDR_DataSetTableAdapters.SettingsTableAdapter settingsTA;
        protected LVDR_DataSetTableAdapters.BackupGroupVmIncBrootTableAdapter backUpVmsIncBAdapter;

        #endregion


        public const string SNAPSHOT_NAME = "Local DS-VDR Snapshot";
        public const string SNAPSHOT_DESCRIPTION_START = "Local DS-VDR Snapshot (created:";
        /// <summary>
        /// This evaluates to 46080.
        /// </summary>
        public const int DEFAULT_NEXTRUN_TIMERANGE = 2880 * 16;
        public const int PROGRESSBAR_NOCHANGE = -17;

        /// <summary>
        /// Each instance starts with an empty list, and this class never adds to it.
        /// </summary>
        public List<PhysicalMachineDisk> physicalDisks = new List<PhysicalMachineDisk>();
        /// <summary>
        /// Only the backupGrp constructor fills this list, with the distinct names of the group
        /// rows it removed.
        /// </summary>
        public List<string> KnownBackupGroups = new List<string>();

        #region Constructors
        /// <summary>
        /// Loads every table and then, when backupGrp is non-empty, cuts BackupGroups down to the
        /// row with that exact name. For example, with rows A, B and C and backupGrp "B",
        /// KnownBackupGroups becomes [A, C] and only B is left. Other tables such as Parameters and
        /// BackupItems still hold rows for all groups. With null or empty input nothing is removed
        /// and the list stays empty.
        /// </summary>
        public DataProvider(string backupGrp)
        {
            Initialize(true);

            if (!String.IsNullOrEmpty(backupGrp))
            {
                foreach (LVDR_DataSet.BackupGroupsRow r in ds.BackupGroups.Rows)
                {
                    if (r.Name != backupGrp)
                    {                        
                        if (!KnownBackupGroups.Contains(r.Name))    
                            KnownBackupGroups.Add(r.Name);
                        // Delete on a freshly filled, Unchanged row only marks it Deleted and does
                        // not take it out of Rows, so the foreach keeps walking an unchanged
                        // collection.
                        r.Delete();
                    }
                }
                // AcceptChanges drops the rows marked Deleted from the table, so a later
                // UpdateBackupGroups sends no DELETE for the other groups. Calling
                // FillBackupGroups brings them back.
                ds.BackupGroups.AcceptChanges();
            }
        }
        
        /// <param name="fillAllTables">If true all the data in Database is fetched to dataset immediately. 
        /// If false, the data fetching is lazy and data will be fetched when client asks for the data.</param>
        public DataProvider(bool fillAllTables)
        {
            Initialize(fillAllTables);
        }

        /// <summary>
        /// Behaves like DataProvider(true) and like the string constructor given a null or empty
        /// name.
        /// </summary>
        public DataProvider()
        {
            Initialize(true);
        }
        #endregion

        #region Helper methods

        /// <param name="fillAllTables">If true all the data in Database is fetched to dataset immediately. 
        /// If false, the data fetching is lazy and data will be fetched when client asks for the data.</param>
        protected void Initialize(bool fillAllTables)
        {
            // Any earlier DataSet and adapters are replaced, so rows that were edited but not
            // saved are lost if Initialize runs again.
            ds = new LVDR_DataSet();
            ds.DataSetName = "LVDR_DataSet";
            ds.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // With constraints off, Fill and row edits do not throw on key or relation checks,
            // even when tables are loaded one at a time or in any order.
            ds.EnforceConstraints = false;

            BackupItemsTableAdapter = new LVDR_DataSetTableAdapters.BackupItemsTableAdapter();
            backupGroupsTableAdapter = new LVDR_DataSetTableAdapters.BackupGroupsTableAdapter();
            hostsTableAdapter = new LVDR_DataSetTableAdapters.HostsTableAdapter();
            parametersTableAdapter = new LVDR_DataSetTableAdapters.ParametersTableAdapter();
            exportMethodsTableAdapter = new LVDR_DataSetTableAdapters.ExportMethodsTableAdapter();
            methodParametersTableAdapter = new LVDR_DataSetTableAdapters.MethodParametersTableAdapter();
            mailRecipientsTableAdapter = new LVDR_DataSetTableAdapters.MailRecipientsTableAdapter();
            mailSettingsTableAdapter = new LVDR_DataSetTableAdapters.MailSettingsTableAdapter();
            smartElementsTableAdapter = new LVDR_DataSetTableAdapters.SmartElementsTableAdapter();
            vcbProxyAdapter = new LVDR_DataSetTableAdapters.VcbProxyTableAdapter();
            disabledElementsAdapter = new LVDR_DataSetTableAdapters.DisabledElementsTableAdapter();
            proxyAdapter = new LVDR_DataSetTableAdapters.ProxyGroupTableAdapter();
            proxyEsxAdapter = new LVDR_DataSetTableAdapters.ProxyGroupEsxTableAdapter();
            backUpVmsIncBAdapter = new LVDR_DataSetTableAdapters.BackupGroupVmIncBrootTableAdapter();
            settingsTA = new LVDR_DataSetTableAdapters.SettingsTableAdapter();

            // With ClearBeforeFill set, each Fill empties its table before loading, so calling a
            // Fill again replaces the rows instead of adding duplicates of them.
            BackupItemsTableAdapter.ClearBeforeFill = true;
            backupGroupsTableAdapter.ClearBeforeFill = true;
            hostsTableAdapter.ClearBeforeFill = true;
            parametersTableAdapter.ClearBeforeFill = true;
            exportMethodsTableAdapter.ClearBeforeFill = true;
            methodParametersTableAdapter.ClearBeforeFill = true;
            vcbProxyAdapter.ClearBeforeFill = true;
            disabledElementsAdapter.ClearBeforeFill = true;
            proxyEsxAdapter.ClearBeforeFill = true;
            proxyAdapter.ClearBeforeFill = true;
            settingsTA.ClearBeforeFill = true;
            backUpVmsIncBAdapter.ClearBeforeFill = true;

            // This has to run before any Fill, because FillAllTables below is the first place the
            // adapters touch the database.
            Props.SetConnectionString();

            // With false, every table stays empty until the caller runs the individual Fill
            // methods it needs.
            if (fillAllTables)            
                FillAllTables();                         
        }

        // stop irrelevant updates once table created
        public static bool ProxiesTableUpdateDueMissing
        {
            get 
            {
                return proxiesTableCreated;
            }
            
        }

        /// <summary>
        /// Doubles each single quote, so the value stays inside a quoted literal in a
        /// DataTable.Select filter; for example, ab'c becomes ab''c. A null value throws, which
        /// FindDisabledElements avoids by escaping only non-empty arguments.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value.Replace("'", "''");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the same instance the adapters fill and update, not a copy, so edits made
        /// through it are what the Update methods save.
        /// </summary>
        public LVDR_DataSet DataSet
        {
            get
            {
                return this.ds;
            }
        }
        #endregion

        #region FillMethods

        /// <summary>
        /// The first six fills, MailRecipients, MailSettings and SmartElements have no recovery, so
        /// an exception from any of them ends the method. Settings, VcbProxy, DisabledElements,
        /// BackupGroupVmIncBroot and the proxy tables each get a create-if-absent script and one
        /// retry. A second failure is swallowed and leaves that table empty.
        /// </summary>
        public void FillAllTables()
        {
            FillBackupItems();
            FillBackupGroups();
            FillExportMethods();
            FillHosts();
            FillMethodParameters();
            FillParameters();

            //PTOV Server cannot work properly since this table does not exist.
            //Hence creating it anyway, necessary tweaks would be done once client API call would
            //be made to update the fields of the table. For upgradation purpose, update the table
            // DSVDRL.Settings with relevant fields as already being done the older version.
            SqlConnection cnn = null;
            // One command and connection variable is reused by every block below; each finally
            // closes and disposes what its block created before the next block assigns new
            // objects.
            SqlCommand cmd = null;

            try
            {
                // Any exception here, not only a missing table, leads to the create script and a
                // retry.
                FillSettings();
            }
            catch
            {
                {
                    try
                    {
                        cmd = new SqlCommand();
                        // The script creates Settings only if no user table of that name exists,
                        // so running it when the table is already there changes nothing.
                        cmd.CommandText =
                                            @"use DSVDRL;
                                        if not exists (select * from sysobjects where xtype='u' and name = 'Settings')
                                        begin
		                                        create table Settings(
			                                        name nvarchar(30) NOT NULL,
			                                        value nvarchar(80),
		                                        )
                                        end";

                        // This is a separate connection, built from the ConnectionString app
                        // setting, that is used only to run the script; the adapters use their own
                        // connections.
                        cnn = new SqlConnection(Props.GetAppSettings("ConnectionString"));
                        cnn.Open();
                        cmd.Connection = cnn;
                        //create table if not exists
                        cmd.ExecuteNonQuery();

                        // If this retry also throws, the empty catch below leaves Settings empty
                        // and loading goes on.
                        FillSettings();
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        if (cnn != null)
                            cnn.Close();

                        if (cmd != null)
                            cmd.Dispose();

                    }
                }
            }

            // Both mail tables must be filled before the column check below, because it reads
            // MailSettings rows.
            FillMailRecipients();
            FillMailSettings();            

            //Previously Password column size in MailSettings table was only 50 chars left with very little options to to configure mailserver which requires 100 chars. 
            try
            {
                cmd = new SqlCommand();
                // Reads the declared maximum length of the password column of mailsettings in
                // schema dbo.
                cmd.CommandText = @"
                            SELECT character_Maximum_length
                                    FROM information_schema.columns
                                    WHERE table_schema = 'dbo'
                                    AND table_name = 'mailsettings'
                                    AND column_name = 'password' ;";
                cnn = new SqlConnection(Props.GetAppSettings("ConnectionString"));
                cnn.Open();
                cmd.Connection = cnn;
                // The alter and the encryption run only when the length reads exactly "50";
                // afterwards it reads "100", so later calls skip this block. If the query returns
                // no row, ExecuteScalar returns null, ToString throws, and the catch below skips
                // the block.
                if (cmd.ExecuteScalar().ToString() == "50")
                {
                    cmd.CommandText = @"use DSVDRL;
                                                alter table mailsettings 
                                                    alter column password varchar(100)";
                    cmd.ExecuteNonQuery();
                    
                    //Encryp if there is an entry
                    if (DataSet.MailSettings.Rows.Count > 0)
                    {
                        // Only the first MailSettings row is rewritten, and it is saved at once.
                        // If the encryption or the save throws after the column was altered, the
                        // next call sees length 100 and does not try again.
                        DataSet.MailSettings[0].Password = LVDRComponent.Encrypt(DataSet.MailSettings[0].Password, false);
                        UpdateMailSettings();
                        
                    }
                }                
            }
            catch (Exception ex) { }
            finally
            {
                if (cnn != null)
                    cnn.Close();

                if (cmd != null)
                    cmd.Dispose();
            }
            // There is no recovery here, so an exception from this fill ends FillAllTables.
            FillSmartElements();

            //Vcb Proxy using Web Service, creates this table via LVDR.
            //PTOV Server uses SSH calls, and so without this table PTOV server Crashes.
            try
            {
                // VcbProxy gets the same treatment as Settings: on failure the table is created if
                // absent, and the fill is tried once more.
                FillVcbProxy();
            }
            catch
            {
                {
                    try
                    {
                        cmd = new SqlCommand();
                        // host is the primary key, so each host appears at most once; id is only
                        // an identity counter.
                        cmd.CommandText =
                                            @"use DSVDRL;
                                            if not exists (select * from sysobjects where xtype='u' and name = 'VcbProxy')
                                            begin
		                                            create table VcbProxy(
			                                            id int IDENTITY(1,1),
			                                            host nvarchar(50) NOT NULL,
			                                            username nvarchar(30),
			                                            passphrase nvarchar(30),
		                                            primary key(host)
		                                            )
                                            end";
                        cnn = new SqlConnection(Props.GetAppSettings("ConnectionString"));
                        cnn.Open();
                        cmd.Connection = cnn;
                        //create table if not exists
                        cmd.ExecuteNonQuery();

                        FillVcbProxy();
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        if (cnn != null)
                            cnn.Close();

                        if (cmd != null)
                            cmd.Dispose();

                    }
                }
            }

            //DisabledElements handling
            try
            {
                FillDisabledElements();
            }
            catch
            {
                {
                    try
                    {
                        cmd = new SqlCommand();
                        // The key (BackupGroup, Type, ReferenceKey) allows one row per
                        // combination, and Type and ReferenceKey default to empty strings, which
                        // is what FindDisabledElements matches when those arguments are empty.
                        cmd.CommandText =
                                            @"use DSVDRL;
                                        if not exists (select * from sysobjects where xtype='u' and name = 'DisabledElements')
		                                        create table DisabledElements(
			                                        BackupGroup nvarchar(100) not null,
			                                        Type varchar(30) not null default '',
			                                        ReferenceKey nvarchar(50) not null default '',
                                        primary key (BackupGroup, Type, ReferenceKey)
		                                        )";
                        cnn = new SqlConnection(Props.GetAppSettings("ConnectionString"));
                        cnn.Open();
                        cmd.Connection = cnn;
                        //create table if not exists
                        cmd.ExecuteNonQuery();

                        FillDisabledElements();
                        // Update sends any pending row changes, and AcceptChanges then marks every
                        // row Unchanged, so a later UpdateDisabledElements sends nothing for these
                        // rows.
                        UpdateDisabledElements();
                        DataSet.DisabledElements.AcceptChanges();
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        if (cnn != null)
                            cnn.Close();

                        if (cmd != null)
                            cmd.Dispose();

                    }
                }
            }

            //Backup VMWare only from Incremental Base added
            try
            {
                FillBackupGroupsVmIncBroot();
            }
            catch
            {
                {
                    try
                    {
                        cmd = new SqlCommand();
                        // The key (backupGroup, vmValue) allows one row per vmValue in each backup
                        // group.
                        cmd.CommandText =
                                            @"use DSVDRL;
                        if not exists (select * from sysobjects where xtype='u' and name = 'BackupGroupVmIncBroot')
                        CREATE TABLE [dbo].[BackupGroupVmIncBroot](
	                        [backupGroup] [nvarchar](100) NOT NULL,
	                        [vmValue] [nvarchar](30) NOT NULL,
	                        [PathApiFormatted] [nvarchar](200) NOT NULL,

                         CONSTRAINT [PK_BackupGroupVmIncBroot] PRIMARY KEY CLUSTERED 
                        (
	                        [backupGroup] ASC,
                            [vmValue] ASC
                        )) ON [PRIMARY]";
                        cnn = new SqlConnection(Props.GetAppSettings("ConnectionString"));
                        cnn.Open();
                        cmd.Connection = cnn;
                        //create table if not exists
                        cmd.ExecuteNonQuery();

                        FillBackupGroupsVmIncBroot();
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        if (cnn != null)
                            cnn.Close();

                        if (cmd != null)
                            cmd.Dispose();

                    }

                }

            }

            //ESX Proxy use SSH and hence table may not exist when PTOV Server is installed
            //and will need this table for creating Itinerary.
            try
            {
                FillProxies();
            }
            catch
            {
                {
                    try
                    {
                        cmd = new SqlCommand();
                        // Drops esxProxies if it exists and then creates ProxyGroup and
                        // ProxyGroupEsx if absent. ProxyGroupEsx is keyed by (esxIp,
                        // proxygroupId), so one esxIp can be in several groups but only once in
                        // each group.
                        cmd.CommandText =
                                            @"use DSVDRL;
if exists (select * from sysobjects where xtype='u' and name = 'esxProxies')
drop table esxProxies

if not exists (select * from sysobjects where xtype='u' and name = 'ProxyGroup')
                        CREATE TABLE [dbo].[ProxyGroup](
							[id] [int] PRIMARY KEY IDENTITY, 
	                        [startIp] [nvarchar](15) NOT NULL,
	                        [endIp] [nvarchar](15) NOT NULL,
	                        [netMask] [nvarchar](15) DEFAULT '',
							[gateway] [nvarchar](15) DEFAULT '',
	                        [network] [nvarchar](50) NOT NULL,
	                        [datastore] [nvarchar](50) NOT NULL) ON [PRIMARY]

if not exists (select * from sysobjects where xtype='u' and name = 'ProxyGroupEsx')
                        CREATE TABLE [dbo].[ProxyGroupEsx](
							[proxygroupId] [int] NOT NULL,
	                        [esxIp] [nvarchar](100) NOT NULL,


                         CONSTRAINT [PK_ProxyGroupDetails] PRIMARY KEY CLUSTERED 
                        (
	                        [esxIp] ASC,
                            [proxygroupId] ASC
                        )) ON [PRIMARY]";

                        cnn = new SqlConnection(Props.GetAppSettings("ConnectionString"));
                        cnn.Open();
                        cmd.Connection = cnn;
                        //create table if not exists
                        cmd.ExecuteNonQuery();

                        FillProxies();
                        // The flag is set only after the tables exist and the retry has loaded
                        // them. If either step throws, it stays false.
                        proxiesTableCreated = true;
                    }
                    catch (Exception ex)
                    {

                    }
                    finally
                    {
                        if (cnn != null)
                            cnn.Close();

                        if(cmd != null)
                            cmd.Dispose();

                    }
                }
            }
            
        }

        public void FillBackupItems()
        {
            this.BackupItemsTableAdapter.Fill(this.ds.BackupItems);
        }
        /// <summary>
        /// Calling this after the backupGrp constructor reloads every group row and undoes that
        /// constructor's filtering.
        /// </summary>
        public void FillBackupGroups()
        {
            this.backupGroupsTableAdapter.Fill(this.ds.BackupGroups);
        }
        public void FillBackupGroupsVmIncBroot()
        {
            this.backUpVmsIncBAdapter.Fill(this.ds.BackupGroupVmIncBroot);
        }        
        public void FillDisabledElements()
        {
            this.disabledElementsAdapter.Fill(this.ds.DisabledElements);
        }
        public void FillExportMethods()
        {
            this.exportMethodsTableAdapter.Fill(this.ds.ExportMethods);
        }
        public void FillVcbProxy()
        {
            this.vcbProxyAdapter.Fill(this.ds.VcbProxy);
        }
        /// <summary>
        /// ProxyGroup is filled before ProxyGroupEsx, the table whose proxygroupId values refer to
        /// its ids.
        /// </summary>
        public void FillProxies()
        {
            this.proxyAdapter.Fill(this.ds.ProxyGroup);
            this.proxyEsxAdapter.Fill(this.ds.ProxyGroupEsx);
        }        
        public void FillMethodParameters()
        {
            this.methodParametersTableAdapter.Fill(this.ds.MethodParameters);
        }
        public void FillParameters()
        {
            this.parametersTableAdapter.Fill(this.ds.Parameters);
        }
        public void FillHosts()
        {
            this.hostsTableAdapter.Fill(this.ds.Hosts);
        }
        public void FillSettings()
        {
            this.settingsTA.Fill(this.ds.Settings);
        }
        /// <summary>
        /// Initialize does not set ClearBeforeFill for this adapter, so the adapter's own setting
        /// decides whether existing rows are cleared.
        /// </summary>
        public void FillMailSettings()
        {
            this.mailSettingsTableAdapter.Fill(this.ds.MailSettings);
        }
        public void FillMailRecipients()
        {
            this.mailRecipientsTableAdapter.Fill(this.ds.MailRecipients);
        }
        public void FillSmartElements()
        {
            this.smartElementsTableAdapter.Fill(this.ds.SmartElements);
        }
        #endregion

        #region UpdateMethods
        /// <summary>
        /// Each Update method sends the Added, Modified and Deleted rows of one table and accepts
        /// them once they succeed. Rows removed by AcceptChanges beforehand, as in the backupGrp
        /// constructor, are never sent.
        /// </summary>
        public void UpdateBackupGroups()
        {
            backupGroupsTableAdapter.Update(ds.BackupGroups);
        }
        public void UpdateBackupVmIncBroot()
        {
            backUpVmsIncBAdapter.Update(ds.BackupGroupVmIncBroot);
        }
        public void UpdateSettings()
        {
            settingsTA.Update(ds.Settings);
        }
        public void UpdateDisabledElements()
        {
            disabledElementsAdapter.Update(ds.DisabledElements);
        }
        public void UpdateParameters()
        {
            parametersTableAdapter.Update(ds.Parameters);
        }
        /// <summary>
        /// Saves ProxyGroup before ProxyGroupEsx, the same order in which FillProxies loads them.
        /// </summary>
        public void UpdateProxies()
        {
            proxyAdapter.Update(ds.ProxyGroup);
            proxyEsxAdapter.Update(ds.ProxyGroupEsx);
        }

        public void UpdateVcbProxy()
        {
            vcbProxyAdapter.Update(ds.VcbProxy);
        }
        public void UpdateHosts()
        {
            hostsTableAdapter.Update(ds.Hosts);
        }
        public void UpdateMailRecipients()
        {
            mailRecipientsTableAdapter.Update(ds.MailRecipients);
        }
        public void UpdateMailSettings()
        {
            mailSettingsTableAdapter.Update(ds.MailSettings);
        }
        public void UpdateSmartElements()
        {
            smartElementsTableAdapter.Update(ds.SmartElements);
        }
        public void UpdateExportMethods()
        {
            exportMethodsTableAdapter.Update(ds.ExportMethods);
        }
        public void UpdateMethodParameters()
        {
            methodParametersTableAdapter.Update(ds.MethodParameters);
        }
        public void UpdateBackupItems()
        {
            BackupItemsTableAdapter.Update(ds.BackupItems);
        }

        #endregion

        #region Other methods
        /// <summary>
        /// Scans in row order and returns the first row whose BackupGroup, ExportMethod and Name
        /// all match exactly, or null when there is no match or no table. A row that throws while
        /// being read, such as a deleted row, is skipped by the empty catch instead of ending the
        /// search.
        /// </summary>
        public LVDR_DataSet.ParametersRow FindByBackupGroupExportMethodName(string BackupGroup, string ExportMethod, string Name)
        {
            if (ds != null && ds.Parameters != null)
            {
                foreach (LVDR_DataSet.ParametersRow r in ds.Parameters.Rows)
                {
                    try
                    {
                        if (r.BackupGroup == BackupGroup && r.ExportMethod == ExportMethod && r.Name == Name)
                        {
                            return r;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        
        /// <summary>
        /// There are three outcomes. With all keys present and a value that is not blank, the first
        /// matching live row is updated, or a new row is added if the name is in the allow-list;
        /// true means the table changed. An empty or null value deletes a matching row, but only
        /// for the names in the second list. Any other case, including a whitespace-only value such
        /// as "  ", returns false.
        /// </summary>
        public bool ChangeValueOfMethodParameter(string backupgrp, string exportmethd, string paramName, object val)
        {
            LVDR_DataSet.ParametersRow r = null;
            if (!String.IsNullOrEmpty(backupgrp) &&
                !String.IsNullOrEmpty(paramName) &&
                !String.IsNullOrEmpty(exportmethd) &&
                (val != null && !String.IsNullOrEmpty(val.ToString().Trim())))
            {
                LVDR_DataSet.ParametersRow newrow;
                for (int i = 0; i < ds.Parameters.Rows.Count; i++)
                {
                    r = (LVDR_DataSet.ParametersRow)ds.Parameters.Rows[i];
                    // RowState is checked first, because reading the columns of a deleted row
                    // throws.
                    if (r.RowState != DataRowState.Deleted &&
                        r.BackupGroup == backupgrp &&
                        r.ExportMethod == exportmethd &&
                        r.Name == paramName)
                    {
                        try {
                            if (paramName == PARAMETERNAME_JOBSPEREXPORTHOST)
                            {
                                //do not allow jobsperexporthost outside 2-5 range
                                if (Int32.Parse(val.ToString())<2 || Int32.Parse(val.ToString())>5)
                                {
                                    ds.Parameters.Rows[i].Delete();
                                    return true;
                                }
                            }
                        }
                        catch { }
                        // The column converts the value to its own type, and the first match ends
                        // the method, so any later duplicate rows are left as they were.
                        ds.Parameters.Rows[i]["value"] = val;
                        return true;
                    }
                }

                // The new row stays detached until Rows.Add. For a name not in the list it is
                // thrown away and the method returns false. The 2 to 5 check above does not run on
                // this path, so a new jobsperexporthost row takes any value.
                newrow = ds.Parameters.NewParametersRow();
                newrow.BackupGroup = backupgrp;
                newrow.Name = paramName;
                newrow.ExportMethod = exportmethd;
                newrow.Value = val.ToString();
                if (paramName == PARAMETERNAME_EXPORTFORMAT ||
                    paramName == PARAMETERNAME_VCFOLDERNAME ||
                    paramName == PARAMETERNAME_PARALLEL ||
                    paramName == PARAMETERNAME_FIRSTDISK ||
                    paramName == PARAMETERNAME_REGISTERVC ||
                    paramName == PARAMETERNAME_GENERATIONS ||
                    paramName == PARAMETERNAME_BACKUPDATASTORE ||
                    paramName == PARAMETERNAME_DISABLEDEXPORTHOST ||
                    paramName == PARAMETERNAME_JOBSPEREXPORTHOST ||                    
                    paramName == PARAMETERNAME_REGISTERHOST ||
                    paramName == PARAMETERNAME_EARLYPARALLELEXEC ||                
                    paramName == PARAMETERNAME_GENERATIONSREGISTER ||
                    paramName == PARAMETERNAME_CRITICALVMSIZE ||
                    paramName == PARAMETERNAME_CUSTOMTARGETLOCATION ||
                    paramName == PARAMETERNAME_TARGETLOCATIONVMFOLDERGROUP ||
                    paramName == PARAMETERNAME_QUIESCINGENABLED ||
                    paramName == PARAMETERNAME_HELPERSNAPSHOTTHRESHOLD ||
                    paramName == PARAMETERNAME_SUPPRESSINCB ||
                    paramName == PARAMETERNAME_VM_RETRY_COUNT ||
                    paramName == PARAMETERNAME_NEWFULGENAFTER ||
                    paramName == PARAMETERNAME_ALLOWSNAPSHOTS ||
                    paramName == PARAMETERNAME_BACKUPMEMORY ||
                    paramName == PARAMETERNAME_P2V_HELPER_IP ||
                    paramName == PARAMETERNAME_P2V_HELPER_NM ||
                    paramName == PARAMETERNAME_P2V_HELPER_GW ||
                    paramName == PARAMETERNAME_P2V_INCREMENTAL ||
                    paramName == PARAMETERNAME_P2V_JOB_ID)
                {
                    ds.Parameters.Rows.Add(newrow);
                    return true;
                }
                return false;

            }
            else if ((val == null || String.IsNullOrEmpty(val.ToString()))) //Value is empty then users only want to delete the calue
            {
                if (paramName == PARAMETERNAME_REGISTERHOST ||
                    paramName == PARAMETERNAME_EARLYPARALLELEXEC ||
                    paramName == PARAMETERNAME_CRITICALVMSIZE ||
                    paramName == PARAMETERNAME_CUSTOMTARGETLOCATION ||
                    paramName == PARAMETERNAME_VCFOLDERNAME ||
                    paramName == PARAMETERNAME_QUIESCINGENABLED ||
                    paramName == PARAMETERNAME_HELPERSNAPSHOTTHRESHOLD ||
                    paramName == PARAMETERNAME_SUPPRESSINCB ||
                    paramName == PARAMETERNAME_VM_RETRY_COUNT ||
                    paramName == PARAMETERNAME_DISABLEDEXPORTHOST ||
                    paramName == PARAMETERNAME_NEWFULGENAFTER ||
                    paramName == PARAMETERNAME_ALLOWSNAPSHOTS ||
                    paramName == PARAMETERNAME_BACKUPMEMORY ||
                    paramName == PARAMETERNAME_P2V_HELPER_IP ||
                    paramName == PARAMETERNAME_P2V_HELPER_NM ||
                    paramName == PARAMETERNAME_P2V_HELPER_GW ||
                    paramName == PARAMETERNAME_P2V_INCREMENTAL ||
                    paramName == PARAMETERNAME_P2V_JOB_ID)
                {
                    for (int i = 0; i < ds.Parameters.Rows.Count; i++)
                    {
                        r = (LVDR_DataSet.ParametersRow)ds.Parameters.Rows[i];
                        if (r.RowState != DataRowState.Deleted &&
                            r.BackupGroup == backupgrp &&
                            r.ExportMethod == exportmethd &&
                            r.Name == paramName)
                        {

                            // Delete marks a loaded row Deleted, so the next UpdateParameters
                            // removes it from the database; a row that was Added and never saved
                            // is dropped at once.
                            r.Delete();
                            break;
                        }

                    }
                }
            }
            return false;
        }




        /// <summary>
        /// 
        /// </summary>
        /// <param name="backupGroup">if it is NullOrEmpty routlety will return an empty collection</param>
        /// <param name="type"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public LVDR_DataSet.DisabledElementsRow[] FindDisabledElements(string backupGroup, string type, string key)
        {
            if (!String.IsNullOrEmpty(backupGroup) && 
                !String.IsNullOrEmpty(type) && 
                !String.IsNullOrEmpty(key))
                return (LVDR_DataSet.DisabledElementsRow[])DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(backupGroup) + "' AND type='" + EscapeFilterValue(type) + "' AND referenceKey='" + EscapeFilterValue(key) + "'");
            else if (!String.IsNullOrEmpty(backupGroup) &&
                !String.IsNullOrEmpty(type)) 
                return (LVDR_DataSet.DisabledElementsRow[])DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(backupGroup) + "' AND type='" + EscapeFilterValue(type) + "' AND referenceKey=''");
            else if (!String.IsNullOrEmpty(backupGroup) &&
                            !String.IsNullOrEmpty(key))
                return (LVDR_DataSet.DisabledElementsRow[])DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(backupGroup) + "' AND type='' AND referenceKey='" + EscapeFilterValue(key) + "'");
            else if (!String.IsNullOrEmpty(backupGroup))
                return (LVDR_DataSet.DisabledElementsRow[])DataSet.DisabledElements.Select("backupgroup='" + EscapeFilterValue(backupGroup) + "' AND type='' AND referenceKey=''");

            // An empty backupGroup gives an empty array rather than null, so callers can loop over
            // the result without a null check.
            return new LVDR_DataSet.DisabledElementsRow[0];
        }
        #endregion

    }

    /// <summary>
    /// A serializable holder for one datastore: Name and Id are fixed by the constructor, and every
    /// other property is set by callers after construction.
    /// </summary>
    [Serializable()]
    public class Datastore
    {       
        #region internal vars
        private Vim25Api.DatastoreInfo _info;
        private string _name;

        private Vim25Api.ManagedObjectReference browser;
        private Vim25Api.DatastoreHostMount[] hosts;
        private Vim25Api.ManagedObjectReference parent;
        private string id;
        protected Vim25Api.DatastoreSummary summary;
        #endregion

        #region constructor
        /// <summary>
        /// name becomes Name, and value becomes Id, the string used as the Value of a reference
        /// built by GetMOref.
        /// </summary>
        public Datastore(string name, string value)
        {
            this._name = name;
            this.id = value;
        }

        #endregion


        #region properities
        public Vim25Api.DatastoreInfo Info
        {
            get { return _info; }
            set { _info = value; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Vim25Api.ManagedObjectReference HostDatastoreBrowser
        {
            get { return browser; }
            set { browser = value; }
        }
        public Vim25Api.DatastoreHostMount[] Hosts
        {
            get { return hosts; }
            set { hosts = value; }
        }
        public Vim25Api.ManagedObjectReference Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public string Id
        {
            get { return id; }
        }
        public Vim25Api.DatastoreSummary Summary
        {
            get { return summary; }
            set { summary = value; }
        }

        /// <summary>
        /// Builds a new reference of type Datastore for any id string, without needing an instance;
        /// the Id of an instance can be passed here.
        /// </summary>
        public static Vim25Api.ManagedObjectReference GetMOref(string datastoreId)
        {
            return new Vim25Api.ManagedObjectReference { type = "Datastore", Value = datastoreId };
        }

        #endregion
    }
}
