/*
 * Exposes the local tool's configuration database and backup controls to a remote client through
 * numbered commands: the caller queues typed values with AddArgument, runs ProcessCommand, then
 * reads FunctionResult, ErrorMessage and the get*Rez values. Each handler in the opers table reads
 * its arguments in a fixed order per type, checks readiness and the manager held in tm, edits the
 * typed dataset rows for hosts, backup groups and backup items, and saves them through tm.DbData.
 * Backup start, stop, status, log and re-initialisation requests go out through events, so the
 * ones that need a reply succeed only when a subscriber is attached. A full resynchronisation runs
 * StartSync, then SyncDBSet and SyncDBSetItem for each reported group and item, then EndSync,
 * which deletes whatever was not reported. The SyncingDB, Ready and Initialized flags decide which
 * data-changing commands may run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SqlException = MySqlConnector.MySqlException;

namespace Seldara.LVDR.SocketInterface
{
    /// <summary>
    /// Holds state that lasts between commands: one argument holder filled by the caller, one
    /// result holder read back, the last outcome flag and error text, and the lists built up during
    /// a resynchronisation. ProcessCommand resets none of this, and only ClearArguments empties a
    /// holder.
    /// </summary>
    public class DSClientInterface
    {        
        /// <summary>
        /// Numeric codes for the four value kinds that the AddArgument overloads and the result
        /// getters handle: int, bool, string and Int64.
        /// </summary>
        public enum argumentTypes
        {
            integer = 1,
            boolean = 2,
            charArray = 3,
            longInt = 4
        }

        /// <summary>
        /// Codes for the kind of a log entry. LogMessage.type holds them as a plain int, which
        /// GetLogMessage hands back unchanged as an integer result.
        /// </summary>
        public enum LogMessageType
        {
            event_error = 1,
            event_warning = 2,
            event_info = 3,
            task_start = 4,
            task_progress = 5,
            task_complete = 6,
            file_start = 7,
            vm_start = 8
        }

        /// <summary>
        /// Returned by a GetLogMessage subscriber. An empty msg means no entry is waiting, and
        /// OnGetLogMessage builds type 0 with an empty msg when nobody is subscribed.
        /// </summary>
        public struct LogMessage
        {
            public int type;
            public string msg;
        }

        /// <summary>
        /// Shared status codes: 0 for success and -1 for error. endCommand is 127, which is also
        /// the highest index of the 128-slot opers table built in the constructor.
        /// </summary>
        public static short returnSuccess = (short)0;
        public static short returnError = (short)-1;
        public static short endCommand  = (short)(127);


        /// <summary>
        /// Every command handler takes no parameters and returns nothing. It reads from the
        /// arguments holder and reports through results, funcRez and errorMsg.
        /// </summary>
        private delegate void operation();

        /// <summary>
        /// Dispatch table indexed by command number. Slots that get no handler in the constructor
        /// stay null, and ProcessCommand rejects them.
        /// </summary>
        private operation[] opers;

        /// <summary>
        /// Outcome of the most recent command, exposed through FunctionResult. Handlers set it
        /// directly or from a helper's boolean return value.
        /// </summary>
        private bool funcRez = false;
        /// <summary>
        /// results receives the output values for the caller, and arguments is filled by
        /// AddArgument and consumed by the handlers. The emptiness of each typed list in a
        /// dataHolder is checked separately, which is how handlers detect optional trailing
        /// arguments.
        /// </summary>
        private dataHolder results = null;
        private dataHolder arguments = null;

        /// <summary>
        /// File versions of this assembly and of the entry assembly. Both are read once in the
        /// constructor and compared by CheckVersion against the minimums the client sends.
        /// </summary>
        private string m_socket_interface_ver = null;
        private string m_local_dsvdr_ver = null;
    


        /// <summary>
        /// Builds the empty holders, clears the status flags, fills the command table and reads
        /// both assembly file versions. CheckVersion depends on those versions.
        /// </summary>
        public DSClientInterface()
        {
            results = new dataHolder();
            arguments = new dataHolder();
            
            Ready = false;
            debugLineNumber = 0;
            ErrorMessage = "";
            // Calls HardwareKeyGen.Value and discards the result. CheckVersion and SyncLicense
            // call it again whenever they need the number.
            HardwareKeyGen.Value();

            // Allocates 128 slots so that any command number from 0 to 127 indexes the array
            // directly. Numbers with no registered handler keep a null slot.
            opers = new operation[127 + 1];
            opers[(int)dsclient_commands.checkToolStatus] = new operation(CheckToolStatus);
            opers[(int)dsclient_commands.checkVersion] = new operation(CheckVersion);
            opers[(int)dsclient_commands.createBackupGroup] = new operation(CreateBackupGroup);
            opers[(int)dsclient_commands.addToBackupGroup] = new operation(AddToBackupGroup);
            opers[(int)dsclient_commands.startBackup] = new operation(StartBackup);
            opers[(int)dsclient_commands.getStatus] = new operation(GetStatus);
            opers[(int)dsclient_commands.setCredentials] = new operation(SetCredentials);
            opers[(int)dsclient_commands.syncLicense] = new operation(SyncLicense);
            opers[(int)dsclient_commands.editBackupGroupItem] = new operation(EditBackupGroupItem);
            opers[(int)dsclient_commands.removeBackupGroupItem] = new operation(RemoveBackupGroupItem);
            opers[(int)dsclient_commands.removeBackupGroup] = new operation(RemoveBackupGroup);
            opers[(int)dsclient_commands.checkPtoV] = new operation(CheckPtoV);
            opers[(int)dsclient_commands.addPhysicalMachine] = new operation(AddPhysicalMachine);
            opers[(int)dsclient_commands.removePhysicalMachine] = new operation(RemovePhysicalMachine);
            opers[(int)dsclient_commands.GetLogMessage] = new operation(GetLogMessage);
            opers[(int)dsclient_commands.stopBackup] = new operation(StopBackup);
            opers[(int)dsclient_commands.addToPhysicalGroup] = new operation(AddToPhysicalGroup);
            opers[(int)dsclient_commands.editBackupGroup] = new operation(EditBackupGroup);
            opers[(int)dsclient_commands.getVCenters] = new operation(GetVCenters);
            opers[(int)dsclient_commands.syncDBSet] = new operation(SyncDBSet);
            opers[(int)dsclient_commands.syncDBSetItem] = new operation(SyncDBSetItem);
            opers[(int)dsclient_commands.EndSync] = new operation(EndSync);
            opers[(int)dsclient_commands.getPhysicalHostDetails] = new operation(GetPhysicalHostDetails);
            opers[(int)dsclient_commands.setConverterCredentials] = new operation(SetConverterCredentials);
            opers[(int)dsclient_commands.getConverterCredentials] = new operation(GetConverterCredentials);
            opers[(int)dsclient_commands.StartSync] = new operation(StartSync);
            
            // The entry assembly is the running program, so m_local_dsvdr_ver is the tool's
            // version. The second lookup uses the assembly that defines this class, which gives
            // the socket interface's own version.
            var vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
            m_local_dsvdr_ver = vi.FileVersion;

            vi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(this.GetType()).Location);
            m_socket_interface_ver = vi.FileVersion;
        }

        /// <summary>
        /// Queues a string argument. Handlers fetch strings, ints, bools and longs type by type, so
        /// only the order within each type matters to them, not how the types are interleaved.
        /// </summary>
        public void AddArgument(string val)
        {
            arguments.addString(val);
        }

        public void AddArgument(bool val)
        {
            arguments.addBool(val);
        }

        public void AddArgument(int val)
        {
            arguments.addInt(val);
        }

        public void AddArgument(Int64 val)
        {
            arguments.addLong(val);
        }

        /// <summary>
        /// Empties the argument holder. ProcessCommand never calls this, and several handlers read
        /// optional trailing values whenever a typed list is not empty.
        /// </summary>
        public void ClearArguments()
        {
            arguments.clearAll();
        }

        /// <summary>
        /// Each getter throws a plain Exception when no value of its type is left. Asking for a
        /// value a command did not produce, such as the cookie from CheckVersion after a non-zero
        /// cookie was sent, fails this way.
        /// </summary>
        public bool getBoolRez()
        {
            if (results.isBoolListEmpty()) throw new Exception();
            return results.getBool();

        }

        public int getIntRez()
        {
            if (results.isIntListEmpty()) throw new Exception();
            return results.getInt();
        }

        public string getStringRez()
        {
            if (results.isStringListEmpty()) throw new Exception();
            return results.getString();
        }

        public Int64 getLongRez()
        {
            if (results.isLongListEmpty()) throw new Exception();
            return results.getLong();
        }

        /// <summary>
        /// Text of the last failure. Handlers overwrite it when they fail but never clear it on
        /// success, so it is only meaningful while FunctionResult is false.
        /// </summary>
        private string errorMsg = "";

        public string ErrorMessage
        {
            get { return errorMsg; }
            set { errorMsg = value; }
        }

        /**
         * Method to retrieve function result
         * */
        public bool FunctionResult
        {
            get
            {
                return funcRez;
            }
            set
            {
                funcRez = value;
            }
        }

        /// <summary>
        /// Returns the numeric value of the StartSync command, which is the last entry registered
        /// in the constructor.
        /// </summary>
        public int getMaxOper() { return (int)(dsclient_commands.StartSync); }

        /// <summary>
        /// Runs the handler for a command number. An out-of-range number or an empty slot sets
        /// funcRez to false with an error text instead of throwing. An exception raised inside a
        /// handler is not caught here and reaches the caller. Example: com 200 fails the range test
        /// and yields Unknown command: 200.
        /// </summary>
        public void ProcessCommand(int com)
        {
            if (com < 0 || com >= opers.Length || opers[com] == null)
            {
                errorMsg = "Unknown command: " + com;
                funcRez = false;
                return;
            }
            opers[com].Invoke();
        }


        /// <summary>
        /// Initialized and Ready are only ever set to true from outside this class, and
        /// OnReInitialize clears them together. SyncingDB is set by StartSync and the sync handlers
        /// and cleared by EndSync.
        /// </summary>
        public bool Initialized { get; set; }
        public bool Ready { get; set; }
        public bool SyncingDB { get; set; }

        /// <summary>
        /// Reported back by CheckPtoV once Initialized is true. Nothing in this class assigns it.
        /// </summary>
        public bool ptovAvailable { get; set; }

        /// <summary>
        /// Progress marker updated at several steps of the handlers. DeleteBackupGroup puts it into
        /// its error text to show how far the deletion got.
        /// </summary>
        public int debugLineNumber { get; set; }

        /// <summary>
        /// Names of the groups reported by SyncDBSet during a resync. EndSync deletes every group
        /// whose name is not in this list and then clears it.
        /// </summary>
        private List<string> GroupsInDSClient = new List<string>();
        /// <summary>
        /// Key of a backup item, made of the item ID, the group name and the disk string, which are
        /// the same three columns searched by FindByIDbackupGroupdisk. Because this is a struct,
        /// two instances with equal fields compare equal in List.Remove.
        /// </summary>
        private struct backupItem
        {
            public string ID;
            public string Group;
            public string Disk;
            public backupItem(string _id, string _group, string _disk)
            {
                ID = _id;
                Group = _group;
                Disk = _disk;
            }
        }

        /// <summary>
        /// ItemsInDSClient collects the items reported by SyncDBSetItem so that EndSync keeps them.
        /// ExcludedItems remembers whole-VM exclusions made by NewVirtualMachine since the last
        /// group creation or set sync, so the next add of that VM to that group is absorbed once.
        /// </summary>
        private List<backupItem> ItemsInDSClient = new List<backupItem>();
        private List<backupItem> ExcludedItems = new List<backupItem>();

        /// <summary>
        /// VMpool caches the number of distinct item IDs across all groups and is recounted before
        /// every licence check. totalLicenses is the limit last received from CreateBackupGroup or
        /// SyncLicense, and it starts at 0.
        /// </summary>
        int VMpool;
        int totalLicenses;
        /// <summary>
        /// Set by SetTM, or fetched on first use by checkLVDRManager and CheckHost. Handlers such
        /// as StartBackup and RemoveBackupGroup use it without fetching it, so one of those must
        /// have run first.
        /// </summary>
        LVDRManager tm;

        /// <summary>
        /// A value set through SetVMPool is overwritten by each licence check, which recounts the
        /// items.
        /// </summary>
        public void SetVMPool(int val) { VMpool = val; }
        public void SetTM(LVDRManager val) { tm = val; }

        #region EVENT HANDLERS

        /**
         * Event declarations
         * */
        public event StartBackupHandler m_eStartBackup;
        /// <summary>
        /// Each event is raised only through its On method, which checks for a subscriber first.
        /// Commands that need a reply, such as start, status, log and host query, fail or return
        /// nothing when no handler is attached.
        /// </summary>
        public event GetLogMessageHandler m_eGetLogMessage;
        public event StopBackupHandler m_eStopBackup;
        public event CheckStatusHandler m_eCheckStatus;
        public event ReInitializeHandler m_eReInitialize;
        public event QueryPtoVSourceHandler m_eQueryPtoVSource;

        /**
         * Delegate definitions
         * */
        public delegate void StartBackupHandler(object sender, BackupEventArgs data);
        /// <summary>
        /// These handlers return a value. When several subscribers share one event, the C#
        /// multicast call returns the value of the last handler invoked.
        /// </summary>
        public delegate LogMessage GetLogMessageHandler(object sender, BackupEventArgs data);
        public delegate void StopBackupHandler(object sender, BackupEventArgs data);
        public delegate CheckStatusResult CheckStatusHandler(object sender, CheckStatusEventArgs data);
        public delegate void ReInitializeHandler(object sender, EventArgs data);
        public delegate QueryPtoVSourceResult QueryPtoVSourceHandler(object sender, QueryPtoVSourceEventArgs data);

        /// <summary>
        /// Gate for commands that change data or run backups. It fails when initialisation is
        /// unfinished, when initialisation finished but Ready is still false, or while a resync is
        /// running, and puts the matching reason in errorMsg. It leaves funcRez to the callers,
        /// which set it to false.
        /// </summary>
        private bool CheckReadiness()
        {
            if (!Ready)
            {
                if (!Initialized)
                {
                    errorMsg = "The Local DS-VDR Tool did not finish initializing.";
                    return false;
                }
                else
                {
                    errorMsg = "The Local DS-VDR Tool is not fully configured, please create a new backup set to configure it.";
                    return false;
                }

            }
            if (SyncingDB)
            {
                errorMsg = "The local DS-VDR Tool is synchronizing its database with DS-Client, please wait.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tests the same three conditions as CheckReadiness but reports them as a single string
        /// result instead of a failure. funcRez is always true, so the caller can always read the
        /// text.
        /// </summary>
        private void CheckToolStatus()
        {
            if (!Ready && !Initialized)
                results.addString("Tool is initializing, please wait...");
            else if (!Ready && Initialized)
                results.addString("Tool is not configured, please create a Local DS-VDR backup set to configure it.");
            else if (SyncingDB)
                results.addString("Tool is synchronizing its database with DS-Client, please wait...");
            else
                results.addString("Tool is ready.");

            funcRez = true;
        }

        private int DSCompareVersion(string v1, string v2)
        {
            int[] l = new int[4];
            String[] v = v1.Split('.');
            for (int i = 0; i < v.Length && i < l.Length; i++)
            {
                l[i] = int.Parse(v[i]);
            }

            int[] r = new int[4];
            v = v2.Split('.');
            for (int i = 0; i < v.Length && i < r.Length; i++)
            {
                r[i] = int.Parse(v[i]);
            }

            // The first differing part decides the result; equal arrays fall through to 0.
            for (int i = 0; i < l.Length; i++)
            {
                if (l[i] != r[i])
                {
                    if (l[i] < r[i]) return -1;
                    else return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Handshake check. It reads a minimum tool version and the client's stored hardware
        /// cookie, then, if more strings follow, the minimum socket interface version, the client's
        /// version and an OS letter. The check passes only when all three version minimums are met
        /// and the cookie matches.
        /// </summary>
        private void CheckVersion()
        {
            string m_min_dsvdr_ver = "";
            string m_min_socket_ver = "";
            string m_dsclient_ver = "";
            string m_dsclient_os = "";

            long m_hardwareCookie = 0;

            try
            {
                m_min_dsvdr_ver = arguments.getString();
                m_hardwareCookie = arguments.getLong();

                // The three trailing strings are optional. When they are absent, m_min_socket_ver
                // stays empty and the check below fails.
                if (!arguments.isStringListEmpty())
                {
                    m_min_socket_ver = arguments.getString();
                    m_dsclient_ver = arguments.getString();
                    String o = arguments.getString();
                    // m_dsclient_os receives a minimum client version from application settings,
                    // chosen by the OS letter: W picks the Windows minimum and any other letter
                    // picks the Linux one.
                    if (o == "W")
                        m_dsclient_os = Seldara.LVDR.SocketInterface.Properties.Settings.Default.MIN_WIN_DSCLIENT_VER;
                    else
                        m_dsclient_os = Seldara.LVDR.SocketInterface.Properties.Settings.Default.MIN_LINUX_DSCLIENT_VER;
                }
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }
            // An empty socket version is reported with the tool-version message. These comparisons
            // sit outside the try, so a version string with a non-numeric part throws out of the
            // handler.
            if (m_min_socket_ver == "" ||
                DSCompareVersion(m_local_dsvdr_ver, m_min_dsvdr_ver) < 0)
            {
                funcRez = false;

                errorMsg = "Local DS-VDR Tool version: " + m_local_dsvdr_ver + ", " + 
                    "DS-Client expected mininum Local DS-VDR Tool version: " + m_min_dsvdr_ver;
                return;
            }

            if (DSCompareVersion(m_socket_interface_ver, m_min_socket_ver) < 0)
            {
                funcRez = false;

                errorMsg = "Local DS-VDR Tool socket interface (SocketInterface.dll) version: " + m_socket_interface_ver + ", " + 
                    "DS-Client expected mininum socket interface version: " + m_min_socket_ver;
                return;
            }

            // Checks the client's own version against the minimum chosen from settings above.
            if (DSCompareVersion(m_dsclient_ver, m_dsclient_os) < 0)
            {
                funcRez = false;
                errorMsg = ", DS-Client version: " + m_dsclient_ver + ", " +
                    "Local DS-VDR Tool expected mininum DS-Client version: " + m_dsclient_os;
                return;
            }

            // Cookie rule: 0 means the client holds no cookie yet, so the current value is
            // returned as a long result for the client to store. Any other value must equal the
            // current one. SyncLicense applies the same rule.
            Int64 cookie = HardwareKeyGen.Value();
            if (m_hardwareCookie == 0)//first time calling
                results.addLong(cookie);//send back the cookie if m_hardwareCookie is 0
            else if (m_hardwareCookie != cookie) //hardware has changed
            {
                funcRez = false;
                errorMsg = "Local DS-VDR Tool hardware cookie does not match.";
                return;
            }

            funcRez = true;
        }

        /// <summary>
        /// Returns the CredentialsID of the host row that matches address, user name and both type
        /// flags, creating the row when none exists. A new row gets the encrypted password and the
        /// lowest free ID from GetHostsIdentity, and is saved at once. For an existing row, the
        /// password is replaced only when the stored one is non-empty and differs from the
        /// encrypted new one.
        /// </summary>
        private int CheckHost(string address, string username, string password, bool isVC, bool isPhysical)
        {
            // Fetches the manager itself. Unlike checkLVDRManager, this path does not catch a
            // database exception.
            if (tm == null)
            {
                tm = LVDRManager.GetInstance(true);
            }

            Seldara.LVDR.DB.LVDR_DataSet.HostsRow hrow = null;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow r in tm.DbData.DataSet.Hosts.Rows)
            {
                if (r.Address == address
                 && r.UserName == username
                 && r.IsVirtualCenter == isVC && r.IsPhysical == isPhysical)
                {
                    hrow = r;
                    break;
                }
            }

            int ret = -1;

            if (hrow == null)
            {
                Seldara.LVDR.DB.LVDR_DataSet.HostsRow newrow = tm.DbData.DataSet.Hosts.NewHostsRow();
                newrow.Address = address;
                newrow.IsVirtualCenter = isVC;
                newrow.UserName = username;
                newrow.Password = LVDRComponent.Encrypt(password);
                newrow.IsPhysical = isPhysical;

                newrow.CredentialsID = GetHostsIdentity();

                tm.DbData.DataSet.Hosts.Rows.Add(newrow);
                tm.DbData.UpdateHosts();

                ret = newrow.CredentialsID;

                // Only virtual-center hosts trigger re-initialisation. Export hosts and physical
                // hosts are stored without it.
                if (isVC)
                    OnReInitialize(this, new EventArgs());
            }
            else
            {
                // Passwords are compared in encrypted form. A row whose stored password is empty
                // keeps it, whatever password is sent.
                if (hrow.Password.Length > 0 && hrow.Password != LVDRComponent.Encrypt(password))
                {
                    hrow.Password = LVDRComponent.Encrypt(password);
                    tm.DbData.UpdateHosts();

                    if (isVC)
                        OnReInitialize(this, new EventArgs());
                }

                ret = hrow.CredentialsID;
            }

            // Also re-initialises when tm.VC has no entry for the address, even if the row was
            // already stored unchanged. OnReInitialize can therefore run twice in one call.
            if(isVC && tm.VC[address] == null)
                OnReInitialize(this, new EventArgs());

            return ret;
        }

        /** 
        * Other utility methods
        * */
        public bool NewBackupGroup(string setName, int reqID, int vcID, 
                                   bool ptovSet, string exportHost, string exportUser, string exportPass, string datastore,
                                   bool backupMem, bool backupSnapshot, 
                                   bool p2vLinuxOS, string p2vHelperIP, string p2vHelperNM, string p2vHelperGW,
                                   bool incrementalP2V)
        {
            // Creates and saves the group row, then writes its method parameters keyed by group
            // name and method. On failure it sets errorMsg but leaves funcRez to the caller, which
            // assigns the return value.
            Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow newBackupSet = tm.DbData.DataSet.BackupGroups.NewBackupGroupsRow();
            newBackupSet.Name = setName;
            newBackupSet.SetID = reqID;
            newBackupSet.VcHost = vcID;

            // ptovSet selects the method name: import for physical-to-virtual sets, export
            // otherwise. The same name keys the parameters below and is what later checks of
            // ExportMethod compare against.
            string export_method = "";
            if (ptovSet) export_method = "import";
            else export_method = "export";

            newBackupSet.ExportMethod = export_method;
            // The export host is stored as a plain host, neither virtual-center nor physical.
            newBackupSet.ExportHost = CheckHost(exportHost, exportUser, exportPass, false, false);
            if (newBackupSet.ExportHost < 0)
            {
                errorMsg = "Failed to get export host information.";
                return false;
            }

            tm.DbData.DataSet.BackupGroups.Rows.Add(newBackupSet);
            tm.DbData.UpdateBackupGroups();

            // The datastore is always written. The memory and snapshot flags are written only for
            // export sets, and the helper address, netmask and gateway only for Linux import sets.
            // The incremental flag is written only when true, so an absent flag means false.
            // UpdateParameters then saves all of them together.
            tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "Backup Datastore", datastore);
            if (!ptovSet)
            {
                tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "backupVMmemory", backupMem);
                tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "allowVMsHavingSnapshot", backupSnapshot);
            }
            else if (ptovSet)
            {
                if (p2vLinuxOS)
                {
                    tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "ptovHelperIP", p2vHelperIP);
                    tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "ptovHelperNM", p2vHelperNM);
                    tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "ptovHelperGW", p2vHelperGW);
                }

                if (incrementalP2V)
                {
                    tm.DbData.ChangeValueOfMethodParameter(setName, export_method, "ptovIncremental", incrementalP2V);
                }
            }

            tm.DbData.UpdateParameters();

            return true;
        }

        /// <summary>
        /// Ensures tm is set, fetching the singleton on first use. Only MySQL exceptions are turned
        /// into a failure with errorMsg set and funcRez false, after which the caller must return
        /// straight away. Any other exception propagates.
        /// </summary>
        bool checkLVDRManager()
        {
            if (tm != null)
            {
                return true;
            }

            try
            {
                tm = LVDRManager.GetInstance(true);
            }
            catch (SqlException e)
            {
                errorMsg = "Failed to connect to database: " + e.Message;
                funcRez = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Argument layout by type. Ints are the request ID, then the licence limit. Strings are
        /// name, virtual-center host, user, password, datastore, export host, export user, export
        /// password, then optional OS, helper IP, netmask and gateway. Bools are memory, snapshot,
        /// then an optional import flag and an optional incremental flag.
        /// </summary>
        private void CreateBackupGroup()
        {
            int reqID = 0;
            string backupName = "";
            string vcHost = "";
            string vcUser = "";
            string vcPass = "";
            string exportHost = "";
            string exportUser = "";
            string exportPass = "";
            string datastore = "";
            bool backupMemory = false;
            bool backupSnapshot = false;
            bool ptovSet = false;

            string os = "";
            string p2vHelperIP = "";
            string p2vHelperNM = "";
            string p2vHelperGW = "";

            bool incremental = false;

            try
            {
                reqID = arguments.getInt();
                backupName = arguments.getString();
                vcHost = arguments.getString();
                vcUser = arguments.getString();
                vcPass = arguments.getString();        

                datastore = arguments.getString();
                exportHost = arguments.getString();
                exportUser = arguments.getString();
                exportPass = arguments.getString();

                backupMemory   = arguments.getBool();
                backupSnapshot = arguments.getBool();

                // The licence limit is stored in the field straight away, so the new limit stays
                // in place even if the command then fails.
                totalLicenses = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!arguments.isBoolListEmpty())
                ptovSet = arguments.getBool();

            if (!arguments.isBoolListEmpty())
            {
                incremental = arguments.getBool();
            }

            if (!arguments.isStringListEmpty())
                os = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperIP = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperNM = arguments.getString();
            
            if (!arguments.isStringListEmpty())
                p2vHelperGW = arguments.getString();
            

            if (!checkLVDRManager())
            {
                return;
            }

            // Counts distinct item IDs across all groups by building a distinct table with
            // ToTable. Creation needs VMpool below the limit: 4 items with 5 licences pass, 5
            // items with 5 licences fail. StartBackup uses a strict greater-than, so a backup can
            // still run with 5 items and 5 licences.
            VMpool = tm.DbData.DataSet.BackupItems.DefaultView.ToTable(true, "ID").Rows.Count;
            if (VMpool >= totalLicenses)
            {
                errorMsg = "The licensing limit has been reached.";
                funcRez = false;
                return;
            }

            // Strips everything up to the first backslash, so x\y keeps y. With no backslash,
            // IndexOf returns -1 and the whole string is kept.
            String vcAddress = vcHost.Substring(vcHost.IndexOf('\\') + 1);
            // CheckHost runs before the readiness and duplicate-name checks, so host rows can be
            // saved even when creation is then refused.
            int vc = CheckHost(vcAddress, vcUser, vcPass, true, false);
            if (vc < 0)
            {
                errorMsg = "Failed to get vCenter information.";
                funcRez = false;
                return;
            }

            // An empty export host or export user means the group exports through the
            // virtual-center host, using its credentials.
            if (String.IsNullOrEmpty(exportHost) || String.IsNullOrEmpty(exportUser))
            {
                exportHost = vcAddress;
                exportUser = vcUser;
                exportPass = vcPass;
            }

            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            // Forgets earlier whole-VM exclusions before the new group receives its items.
            ExcludedItems.Clear();
            
            // Group names must be unique, and this comparison is exact and case-sensitive.
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                if (r.Name == backupName)
                {
                    errorMsg = "Group name already exists";
                    funcRez = false;
                    return;
                }
            }

            // Only an os value of exactly Linux enables the helper network parameters.
            funcRez = NewBackupGroup(backupName, reqID, vc, 
                                     ptovSet, exportHost, exportUser, exportPass, datastore,
                                     backupMemory, backupSnapshot, os.Equals("Linux"), p2vHelperIP, p2vHelperNM, p2vHelperGW,
                                     incremental);
        }

        #region Recursively parse vmfolders
        /// <summary>
        /// Flattens a folder into the Values of all VMs beneath it, depth first and in child order.
        /// Child folders are resolved by Id in lvdr.FolderList and searched recursively. A child
        /// folder missing from that list, and children of any other type, are skipped.
        /// </summary>
        private List<string> ParseFolder(LVDRBackup lvdr, VmFolder vf)
        {
            List<string> ret = new List<string>();

            Vim25Api.ManagedObjectReference[] vmList = vf.Children;
            for (int i = 0; i < vmList.Length; i++)
            {
                Vim25Api.ManagedObjectReference child = vmList[i];
                if (child.type == "VirtualMachine")
                {
                    ret.Add(child.Value);
                }
                else if (child.type == "Folder")
                {
                    VmFolder vfTemp = lvdr.FolderList.Find(delegate(VmFolder f) { return f.Id == child.Value; } );
                    if (vfTemp != null)
                    {
                        ret.AddRange(ParseFolder(lvdr, vfTemp));
                    }
                }
            }
            return ret;
        }

        #endregion
        /// <summary>
        /// Adds one VM item to the group whose SetID is reqID, after checking the inventory and the
        /// datacenter, or handles an exclusion instead. It returns false with errorMsg set when a
        /// check fails, and does not set funcRez itself.
        /// </summary>
        private bool NewVirtualMachine(string vmValue, int reqID, string datacenter, string disk, int maxGen, bool isExclusionItem)
        {
            debugLineNumber = 1;

            //Finding backup global settings based on requestID
            Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = null;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                if (r.SetID == reqID)
                {
                    br = r;
                    break;
                }
            }

            debugLineNumber = 2;
            if (br == null)
            {
                errorMsg = "cannot find backup set with ID: " + reqID;
                return false;
            }

            debugLineNumber = 3;
            if (tm.VC == null)
            {
                errorMsg = "Failed to load Local DS-VDR inventory, please restart the service.";
                return false;
            }

            debugLineNumber = 4;
            LVDRBackup lvdr = (LVDRBackup)tm.VC[tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address];
            if (lvdr == null)
            {
                errorMsg = "cannot find vCenter " + tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address + " in the Local DS-VDR Tool's inventory. inventory has " + tm.VC.Count + " items";
                return false;
            }

            debugLineNumber = 5;
            // Datacenter names are matched case-insensitively.
            if (lvdr.DatacenterList.Find(delegate(Datacenter dc) { return dc.Name.ToLower() == datacenter.ToLower(); }) == null)
            {
                errorMsg = "cannot find datacenter " + datacenter + " in the " +
                            tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address + " vCenter.";
                return false;
            }

            debugLineNumber = 6;
            VirtualMachine vm = lvdr.VmList.Find(delegate(VirtualMachine v) { return v.Value == vmValue; });

            //Add the vm to the backup item group
            debugLineNumber = 7;
            // An identical ID, group and disk triple is refused, since those three columns form
            // the key that FindByIDbackupGroupdisk searches.
            if (tm.DbData.DataSet.BackupItems.FindByIDbackupGroupdisk(vmValue, br.Name, disk) != null)
            {
                errorMsg = "The VM " + vmValue + " is already part of the backup group"; 
                return false;
            }

            // A VM excluded as a whole from this group since the last reset absorbs the next add:
            // the exclusion is dropped and true is returned with nothing stored. The removal is
            // followed by an immediate return, so the enumeration never continues after the list
            // changes.
            foreach (backupItem bIt in ExcludedItems)
            {
                if (bIt.Group == br.Name && bIt.ID == vmValue)
                {
                    ExcludedItems.Remove(bIt);
                    return true;
                }
            }
            
            debugLineNumber = 8;
            // A new row is not part of the table until Rows.Add, so the early returns below leave
            // nothing behind.
            Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow graphVM = tm.DbData.DataSet.BackupItems.NewBackupItemsRow();

            // Only whole-VM exclusions (* or *.*) take this path. Partial exclusions arrive with a
            // disk prefixed by - and are stored below as ordinary rows.
            if (isExclusionItem)
            {
                if (disk == "*" || disk == "*.*")
                {
                    ExcludedItems.Add(new backupItem(vmValue, br.Name, disk));
                    // Deletes the first existing row of that VM in the group, then saves and
                    // accepts the deletion and returns. If the VM had no row, control falls
                    // through and the wildcard exclusion itself is stored as a row.
                    foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow r in tm.DbData.DataSet.BackupItems.Rows)
                    {
                        if (r.backupGroup == br.Name && r.ID == vmValue)
                        {
                            tm.RemoveVMfromVmGroups(br.Name, vmValue);
                            r.Delete();
                            tm.DbData.UpdateBackupItems();
                            tm.DbData.DataSet.BackupItems.AcceptChanges();

                            return true;
                        }
                    }
                }
            }


            graphVM.ID = vmValue;
            graphVM.backupGroup = br.Name;
            graphVM.datacenter = datacenter;
            graphVM.maxGen = maxGen;
            graphVM.disk = disk;

            // The row is saved before AddVirtualMachineToGroup runs, so it exists whatever that
            // call does.
            tm.DbData.DataSet.BackupItems.Rows.Add(graphVM);
            tm.DbData.UpdateBackupItems();

            debugLineNumber = 10;
            lvdr.AddVirtualMachineToGroup(vm, disk, br.Name, tm);
            debugLineNumber = 11;
            return true;
        }

        /// <summary>
        /// Arguments: int request ID; strings for datacenter, item ID and disk; int maximum
        /// generations; bool exclusion flag. An item ID containing group is treated as a folder ID
        /// and expanded to every VM beneath it.
        /// </summary>
        private void AddToBackupGroup()
        {
            int reqID = 0;
            string phyDatacenter = "";
            string vmValue = "";
            string disk = "";
            int maxGen = 0;
            bool isExclusionItem = false;

            try
            {
                reqID = arguments.getInt();
                phyDatacenter = arguments.getString();
                vmValue = arguments.getString();
                disk = arguments.getString();
                maxGen = arguments.getInt();
                isExclusionItem = arguments.getBool();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }
            debugLineNumber = 514;
            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            debugLineNumber = 521;

            if (String.IsNullOrEmpty(vmValue))
            {
                errorMsg = "nothing to add";
                funcRez = false;
                return;
            }

            debugLineNumber = 528;

            // A leading - distinguishes partial exclusions from inclusions: disk d1 becomes -d1,
            // while * and *.* stay as they are.
            if (isExclusionItem && disk != "*" && disk != "*.*")
            {
                disk = "-" + disk;
            }

            if (vmValue.IndexOf("group") >= 0)
            {
                Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = null;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
                {
                    if (r.SetID == reqID)
                    {
                        br = r;
                        break;
                    }
                }

                if (br == null)
                {
                    errorMsg = "cannot find backup set with ID: " + reqID;
                    funcRez = false;
                    return;
                }

                LVDRBackup lvdr = (LVDRBackup)tm.VC[tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address];
                if (lvdr == null)
                {
                    errorMsg = "cannot find vCenter " + tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address + " in the Local DS-VDR Tool's inventory. inventory has " + tm.VC.Count + " items";
                    funcRez = false;
                    return;
                }

                VmFolder vf = lvdr.FolderList.Find(delegate(VmFolder f) { return f.Id == vmValue; });

                if (vf == null)
                {
                    errorMsg = "cannot find folder " + vmValue + " in inventory";
                    funcRez = false;
                    return;
                }

                List<string> vmList = ParseFolder(lvdr, vf);

                // Stops at the first VM that fails, and the VMs added before it stay in the group.
                foreach (string item in vmList)
                {
                    if (!NewVirtualMachine(item, reqID, phyDatacenter, disk, maxGen, isExclusionItem))
                    {
                        funcRez = false;
                        return;
                    }
                }
            }
            else
            {
                if (!NewVirtualMachine(vmValue, reqID, phyDatacenter, disk, maxGen, isExclusionItem))
                {
                    funcRez = false;
                    return;
                }
            }

            funcRez = true;
        }

        /// <summary>
        /// Reports only whether a handler was attached. The handler's own success is not visible
        /// here.
        /// </summary>
        public bool OnStartBackup(object sender, BackupEventArgs data)
        {
            if (m_eStartBackup != null)
            {
                m_eStartBackup(this, data);
                return true;
            }

            return false;

        }

        /// <summary>
        /// Returns null when nobody is subscribed, and GetStatus treats null as a failure.
        /// </summary>
        public CheckStatusResult OnCheckStatus(object sender, CheckStatusEventArgs data)
        {
            CheckStatusResult ret = null;
            if (m_eCheckStatus != null)
                ret = m_eCheckStatus(this, data);
            return ret;
        }

        /// <summary>
        /// Takes a request ID, checks readiness and the licence count, then raises the start event.
        /// </summary>
        private void StartBackup()
        {
            int reqID = 0;
            try
            {
                reqID = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            // Fails only when the items exceed the limit, so 6 distinct IDs against 5 licences are
            // refused.
            VMpool = tm.DbData.DataSet.BackupItems.DefaultView.ToTable(true, "ID").Rows.Count;
            if (VMpool > totalLicenses)
            {
                errorMsg = "The licensing limit has been reached, backup is disabled.";
                funcRez = false;
                return;
            }

            if (!OnStartBackup(this, new BackupEventArgs(reqID)))
            {
                errorMsg = "Failed to start backup activity";
                funcRez = false;
                return;
            }
            funcRez = true;
        }

        /// <summary>
        /// On success the results are a bool saying whether a backup is running, then the status
        /// error text. Unlike the commands that change data, this one does no readiness check.
        /// </summary>
        private void GetStatus()
        {
            int reqID = 0;
            try
            {
                reqID = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            CheckStatusResult status = OnCheckStatus(this, new CheckStatusEventArgs(reqID));
            if (status == null)
            {
                errorMsg = "Failed to get status";
                funcRez = false;
                return;
            }

            results.addBool(status.backupRunning);
            results.addString(status.errorMsg);
            
            funcRez = true;
        }

        /// <summary>
        /// Clears Ready and Initialized only when a subscriber exists, so commands gated by
        /// CheckReadiness stay blocked until those flags are set again from outside. With no
        /// subscriber the flags are left alone.
        /// </summary>
        public void OnReInitialize(object sender, EventArgs data)
        {
            if (m_eReInitialize != null)
            {
                Ready = false;
                Initialized = false;
                m_eReInitialize(this, data);
            }
        }


        /// <summary>
        /// Always fails. Hosts are stored through CheckHost when groups are created or edited.
        /// </summary>
        private void SetCredentials()
        {

            errorMsg = "This function is deprecated - use create/edit backup groups to add hosts";
            funcRez = false;
        }

        /**
         * Update the license with the specified key and information
         * */
        private void SyncLicense()
        {
            // Arguments: long hardware cookie, then int licence limit. On success the results are
            // the current cookie as a long, but only when 0 was sent, followed by VMpool as an
            // int. The limit is stored only after the cookie check passes.
            Int64 licenseKey = 0;
            int maxLicenses = 0;
            try
            {
                licenseKey = arguments.getLong();
                maxLicenses = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!checkLVDRManager())
            {
                return;
            }

            VMpool = tm.DbData.DataSet.BackupItems.DefaultView.ToTable(true, "ID").Rows.Count;

            Int64 cookie = HardwareKeyGen.Value();
            if (licenseKey == 0)//check if ds-client hasn't stored a hardware cookie
                results.addLong(cookie);//send back the cookie if licensekey is 0
            else if (licenseKey != cookie) //hardware has changed
            {
                funcRez = false;
                errorMsg = "Hardware cookie does not match.";
                return;
            }

            totalLicenses = maxLicenses;
            results.addInt(VMpool);
            funcRez = true;
        }

        /// <summary>
        /// Returns the smallest positive CredentialsID not yet in use, scanning every host row for
        /// each candidate. Example: with IDs 1, 2 and 4 in use it returns 3, and with an empty
        /// table it returns 1. The work grows with the square of the host count.
        /// </summary>
        int GetHostsIdentity()
        {
            int minCredID = 1;
            bool exists;

            do
            {
                exists = false;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow hrow in tm.DbData.DataSet.Hosts.Rows)
                {
                    if (hrow.CredentialsID == minCredID)
                    {
                        exists = true;
                        break;
                    }
                }

                if (exists == false) return minCredID;

                minCredID++;
            }
            while (exists);

            return (tm.DbData.DataSet.Hosts.Rows.Count + 1);
        }


        /// <summary>
        /// Arguments: int request ID, strings item ID and disk, int maximum generations, string
        /// datacenter, then an optional user name and password. It updates maxGen and datacenter of
        /// existing items, and for import sets their source host. The disk is used as given,
        /// without the - prefix that AddToBackupGroup adds for exclusions.
        /// </summary>
        private void EditBackupGroupItem()
        {
            int reqID = 0;
            string itemID = "";
            string phyDatacenter = "";
            string disk = "";
            int maxGen = 0;
            string username = "";
            string password = "";

            try
            {
                reqID = arguments.getInt();
                itemID = arguments.getString();
                disk = arguments.getString();
                maxGen = arguments.getInt();
                phyDatacenter = arguments.getString();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!arguments.isStringListEmpty()) username = arguments.getString();
            if (!arguments.isStringListEmpty()) password = arguments.getString();

            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            if (String.IsNullOrEmpty(itemID))
            {
                errorMsg = "nothing to add";
                funcRez = false;
                return;
            }

            // Any exception in the lookup and update steps below is reported as the full exception
            // text in errorMsg.
            try{
                Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = null;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
                {
                    if (r.SetID == reqID)
                    {
                        br = r;
                        break;
                    }
                }

                if (br == null)
                {
                    errorMsg = "cannot find backup set with ID: " + reqID;
                    funcRez = false;
                    return;
                }

                int srcID = -1;
                // Import sets identify a physical host by address and user name. A missing host is
                // created and saved here, even if the item then turns out not to exist.
                if (br.ExportMethod == "import")
                {
                    Seldara.LVDR.DB.LVDR_DataSet.HostsRow phy = null;
                    foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow h in tm.DbData.DataSet.Hosts.Rows)
                    {
                        if (h.Address == itemID && h.UserName == username)
                        {
                            phy = h;
                            break;
                        }
                    }

                    if (phy == null)
                    {
                        phy              = tm.DbData.DataSet.Hosts.NewHostsRow();
                        phy.Address      = itemID;
                        phy.UserName     = username;
                        phy.Password     = LVDRComponent.Encrypt(password);
                        phy.IsVirtualCenter = false;
                        phy.IsPhysical   = true;
                        phy.CredentialsID = GetHostsIdentity();

                        tm.DbData.DataSet.Hosts.Rows.Add(phy);
                        tm.DbData.UpdateHosts();
                    }

                    srcID = phy.CredentialsID;
                }
                else
                {
                    if (tm.VC == null)
                    {
                        errorMsg = "Failed to load Local DS-VDR inventory, please restart the service.";
                        funcRez = false;
                        return;
                    }

                    LVDRBackup lvdr = (LVDRBackup)tm.VC[tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address];
                    if (lvdr == null)
                    {
                        errorMsg = "cannot find vCenter " + tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address + " in the Local DS-VDR Tool's inventory. inventory has " + tm.VC.Count + " items";
                        funcRez = false;
                        return;
                    }

                    // For export sets, a folder ID expands to its VMs, and each VM's stored
                    // datacenter must still exist in the inventory before its row is changed.
                    List<string> vmList = new List<string>();
                    if (itemID.IndexOf("group") >= 0)
                    {
                        VmFolder vf = lvdr.FolderList.Find(delegate(VmFolder f) { return f.Id == itemID; });
                        if (vf == null)
                        {
                            errorMsg = "cannot find folder " + itemID + " in inventory";
                            funcRez = false;
                            return;
                        }

                        vmList = ParseFolder(lvdr, vf);
                    }
                    else
                    {
                        vmList.Add(itemID);
                    }

                    foreach (string vmName in vmList)
                    {
                        string datacenterName = tm.DbData.DataSet.BackupItems.FindByIDbackupGroupdisk(vmName, br.Name, disk).datacenter;
                        if (lvdr.DatacenterList.Find(delegate(Datacenter dc) { return dc.Name.ToLower() == datacenterName.ToLower(); }) == null)
                        {
                            errorMsg = "cannot find datacenter " + datacenterName + " in the " +
                                        tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address + " vCenter.";
                            funcRez = false;
                            return;
                        }

                        VirtualMachine vm = lvdr.VmList.Find(delegate(VirtualMachine v) { return v.Value == vmName; });

                        Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow graphVM = tm.DbData.DataSet.BackupItems.FindByIDbackupGroupdisk(vmName, br.Name, disk);
                        if (graphVM == null)
                        {
                            errorMsg = "Item is not in the backup group";
                            funcRez = false;
                            return;
                        }

                        graphVM.maxGen = maxGen;
                        graphVM.datacenter = phyDatacenter;
                        // srcID stays -1 on this branch, so sourceHost is never changed here.
                        if (srcID > 0)
                            graphVM.sourceHost = srcID;
                    }

                    // All rows are saved in one call after the loop, and the method then returns
                    // early with success.
                    tm.DbData.UpdateBackupItems();
                    funcRez = true;
                    return;
                }

                // Reached only for import sets. GetHostsIdentity never returns less than 1, so
                // srcID is positive here and sourceHost is set.
                Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow backupIt = tm.DbData.DataSet.BackupItems.FindByIDbackupGroupdisk(itemID, br.Name, disk);
                if (backupIt == null)
                {
                    errorMsg = "Item is not in the backup group";
                    funcRez = false;
                    return;
                }

                backupIt.maxGen = maxGen;
                backupIt.datacenter = phyDatacenter;

                if (srcID > 0)
                    backupIt.sourceHost = srcID;

                tm.DbData.UpdateBackupItems();
            }
            catch (Exception ex)
            {
                errorMsg = ex.ToString();
                funcRez = false;
                return;
            }

            funcRez = true;
        }

        /// <summary>
        /// Removes one item row by ID, group name and disk, then drops its source host if nothing
        /// else uses it. Folder IDs, which contain group, are handled by recursing over the
        /// folder's direct children with an empty disk. Returns true even when no row matched.
        /// </summary>
        private bool DeleteBackupGroupItem( string itemID, string groupID, string disk)
        {
            if (itemID.IndexOf("group") >= 0)
            {
                Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = tm.DbData.DataSet.BackupGroups.FindByName(groupID);
                if (br != null)
                {
                    LVDRBackup lvdr = (LVDRBackup)tm.VC[tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address];
                    if (lvdr != null)
                    {
                        VmFolder vf = lvdr.FolderList.Find(delegate(VmFolder f) { return f.Id == itemID; });
                        if (vf == null)
                        {
                            errorMsg = "cannot find folder " + itemID + " in inventory";
                            return false;
                        }

                        Vim25Api.ManagedObjectReference[] vmList = vf.Children;
                        for (int i = 0; i < vmList.Length; i++)
                        {
                            if (!DeleteBackupGroupItem(vmList[i].Value, groupID, ""))
                                return false;
                        }
                        return true;
                    }
                }
                // Returns false when the group or its inventory entry cannot be found.
                return false;

            }

            // The VM is removed from its VM groups before the row search, whether or not a row
            // matches.
            tm.RemoveVMfromVmGroups(groupID, itemID);
            int hostID = -1;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow r in tm.DbData.DataSet.BackupItems.Rows)
            {
                if (r.backupGroup == groupID && r.ID == itemID && r.disk == disk)
                {
                    // When sourceHost is null the typed accessor throws. The empty catch leaves
                    // hostID at -1, so CleanupHosts then does nothing.
                    try
                    {
                        hostID = r.sourceHost;
                    }
                    catch { }
                       
                    // Accepting changes right after the update removes the deleted row from the
                    // table, so later loops, such as the one in CleanupHosts, can read every
                    // remaining row without meeting a deleted one.
                    r.Delete();
                    tm.DbData.UpdateBackupItems();
                    tm.DbData.DataSet.BackupItems.AcceptChanges();

                    break;
                }
            }

            CleanupHosts(hostID);
            return true;
        }

        /// <summary>
        /// Arguments: int request ID, then strings item ID and disk. The group is found by request
        /// ID, and the item by ID, group name and disk.
        /// </summary>
        private void RemoveBackupGroupItem()
        {
            int reqID = 0;
            string itemID = "";
            string disk = "";

            try
            {
                reqID = arguments.getInt();
                itemID = arguments.getString();
                disk = arguments.getString();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            // Keeps the part after the last backslash, so a\b\c gives c. An ID without a backslash
            // is kept whole.
            string vmValue = itemID.Substring(itemID.LastIndexOf('\\') + 1);

            string groupID = "";
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                if (r.SetID == reqID)
                {
                    groupID = r.Name;
                    break;
                }
            }

            if (groupID == "")
            {
                errorMsg = "Cannot find group with reqID " + reqID;
                funcRez = false;
                return;
            }

            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            funcRez = DeleteBackupGroupItem(vmValue, groupID, disk);
            return;
        }

        /// <summary>
        /// Deletes a host row that nothing refers to any more. Non-physical hosts count as used
        /// while any group names them as virtual-center or export host, and physical hosts while
        /// any item names them as source. Negative or unknown IDs do nothing. Example: if group A
        /// is the only user of host 3, then once A is deleted, CleanupHosts(3) removes host 3.
        /// </summary>
        private void CleanupHosts(int hostID)
        {
            if (hostID < 0) return;

            Seldara.LVDR.DB.LVDR_DataSet.HostsRow h = tm.DbData.DataSet.Hosts.FindByCredentialsID(hostID);
            if (h == null) return;

            debugLineNumber = 928;

            bool found = false;
            if (h.IsPhysical == false)
            {
                debugLineNumber = 931;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
                {
                    if (r.VcHost == hostID || r.ExportHost == hostID)
                    {
                        found = true;
                        break;
                    }
                }
            }
            else
            {
                debugLineNumber = 940;
                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow r in tm.DbData.DataSet.BackupItems.Rows)
                {
                    // Items whose sourceHost is null throw from the typed accessor and are
                    // skipped.
                    try
                    {
                        if (r.sourceHost == hostID)
                        {
                            found = true;
                            break;
                        }
                    }
                    catch { }
                    
                }
            }

            debugLineNumber = 949;
            if (found == false)
            {
                debugLineNumber = 951;
                // The flag is read before Delete, because a deleted row's fields can no longer be
                // read.
                bool isVC = h.IsVirtualCenter;
                h.Delete();
                tm.DbData.UpdateHosts();
                tm.DbData.DataSet.Hosts.AcceptChanges();
                
                if (isVC)
                    OnReInitialize(this, new EventArgs());
            }

            debugLineNumber = 959;        
        }

        /// <summary>
        /// Deletes a group by name together with all rows that belong to it, saves each table, then
        /// removes hosts that are left unused. A missing group counts as success. If marking rows
        /// fails, the group row stays and the error text includes debugLineNumber to show the step
        /// reached.
        /// </summary>
        private bool DeleteBackupGroup(string groupID)
        {

            Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow groupRow = tm.DbData.DataSet.BackupGroups.FindByName(groupID);

            debugLineNumber = 1;

            if (groupRow == null)
                return true;

            debugLineNumber = 2;
            // Host IDs are copied before the group row is deleted, because cleanup needs them
            // afterwards.
            int vc_host = groupRow.VcHost;
            int export_host = groupRow.ExportHost;

            List<int> vpHostlist = new List<int>();

            // Doubles single quotes so the name stays one quoted literal in the DataTable.Select
            // filters; for example, a'b becomes a''b.
            string filterName = groupRow.Name.Replace("'", "''");

            debugLineNumber = 3;
            try
            {
                // VM group memberships are removed through tm first. Rows of the other child
                // tables are only marked deleted here and are saved later.
                foreach (System.Data.DataRow r in tm.DbData.DataSet.VmGroups.Select("groupid='" + filterName + "'"))
                {
                    Seldara.LVDR.DB.LVDR_DataSet.VmGroupsRow vrow = (Seldara.LVDR.DB.LVDR_DataSet.VmGroupsRow)r;
                    tm.RemoveVMfromVmGroups(groupRow.Name, vrow.VmName);
                }

                debugLineNumber = 4;

                tm.DeleteBackupGroupFromCurrentData(groupRow.Name);
                foreach (System.Data.DataRow r in tm.DbData.DataSet.Parameters.Select("backupgroup = '" + filterName + "'"))
                    r.Delete();

                debugLineNumber = 5;
                foreach (System.Data.DataRow r in tm.DbData.DataSet.SmartElements.Select("backupgroup='" + filterName + "'"))
                    r.Delete();

                debugLineNumber = 6;
                foreach (System.Data.DataRow r in tm.DbData.DataSet.DisabledElements.Select("backupgroup='" + filterName + "'"))
                    r.Delete();

                debugLineNumber = 7;
                foreach (System.Data.DataRow r in tm.DbData.DataSet.BackupGroupVmIncBroot.Select("backupgroup='" + filterName + "'"))
                    r.Delete();

                debugLineNumber = 8;
                // Source host IDs of the group's items are collected for cleanup. Items whose
                // sourceHost is null throw from the accessor and are skipped.
                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow r in tm.DbData.DataSet.BackupItems.Select("backupGroup='" + filterName + "'"))
                {
                    try
                    {
                        vpHostlist.Add(r.sourceHost);
                    }
                    catch { }
                    
                    r.Delete();
                }
            }
            catch (Exception e)
            {
                errorMsg = "An error occurred when deleting the backup group " + groupRow.Name + ": [" + debugLineNumber + "] " + e.ToString() ; 
                return false;
            }

            debugLineNumber = 9;

            groupRow.EndEdit();
            groupRow.Delete();
            
            debugLineNumber = 10;

            // Each table is saved, then AcceptChanges drops the deleted rows. The CleanupHosts
            // scans below therefore neither meet deleted rows nor see references from this group.
            tm.DbData.UpdateParameters();
            tm.DbData.UpdateSmartElements();
            tm.DbData.UpdateDisabledElements();
            tm.DbData.UpdateBackupVmIncBroot();
            tm.DbData.UpdateBackupGroups();
            tm.DbData.UpdateBackupItems();

            tm.DbData.DataSet.Parameters.AcceptChanges();
            tm.DbData.DataSet.SmartElements.AcceptChanges();
            tm.DbData.DataSet.DisabledElements.AcceptChanges();
            tm.DbData.DataSet.BackupGroups.AcceptChanges();
            tm.DbData.DataSet.BackupItems.AcceptChanges();
            tm.DbData.DataSet.BackupGroupVmIncBroot.AcceptChanges();

            debugLineNumber = 11;
            // Export and virtual-center hosts are checked first, then every collected source host.
            // An ID that appears more than once is simply checked again.
            CleanupHosts(export_host);
            CleanupHosts(vc_host);

            debugLineNumber = 12;
            foreach(int h in vpHostlist)
                CleanupHosts(h);

            debugLineNumber = 13;
            return true;
        }

        /// <summary>
        /// Argument: int request ID. An unknown request ID counts as success, so removing the same
        /// group twice does not fail.
        /// </summary>
        private void RemoveBackupGroup()
        {
            int reqID = 0;

            try
            {
                reqID = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }
            debugLineNumber = 974;
            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            debugLineNumber = 981;

            string groupID = "";
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                if (r.SetID == reqID)
                {
                    groupID = r.Name;
                    break;
                }
            }

            if (groupID == "")
            {
                funcRez = true;
                return;
            }

            funcRez = DeleteBackupGroup(groupID);
            return;
        }


        /// <summary>
        /// Reports false until initialisation has finished, and the value of ptovAvailable after
        /// that. errorMsg is not set.
        /// </summary>
        private void CheckPtoV()
        {
            if (!Initialized)
            {
                funcRez = false;
                return;
            }
            funcRez = ptovAvailable;
        }

        /// <summary>
        /// Always fails, pointing the client to AddToPhysicalGroup instead.
        /// </summary>
        private void AddPhysicalMachine()
        {
            errorMsg = "Operation deprecated, please use AddToPhysicalGroup (oper 17)";
            funcRez = false;
        }


        /**
         * Remove a physical host from the hosts list
         * */
        private void RemovePhysicalMachine()
        {
            // Argument: string host address. Deletes the host rows with that address and saves
            // them, or fails with a message when none matched.
            string physHost = "";
            try
            {
                physHost = arguments.getString();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!checkLVDRManager())
            {
                return;
            }

            bool found = false;
            // The isphysical filter only decides whether the loop runs. Select() without a filter
            // returns every host row, so matching is by address alone. Select returns an array
            // copy, which is why rows can be deleted while iterating it.
            if (tm.DbData.DataSet.Hosts.Select("isphysical=1").Length > 0)
            {
                foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow prow in tm.DbData.DataSet.Hosts.Select())
                {
                    if (prow.Address == physHost)
                    {
                        prow.Delete();
                        found = true;
                    }
                }
            }

            if (found)
                tm.DbData.UpdateHosts();
            else
                errorMsg = "Physical machine not found in database";


            funcRez = found;
        }

        /// <summary>
        /// Returns the subscriber's entry, or type 0 with an empty message when nobody is
        /// subscribed.
        /// </summary>
        public LogMessage OnGetLogMessage(object sender, BackupEventArgs data)
        {
            LogMessage ret;
            if (m_eGetLogMessage != null)
                ret = m_eGetLogMessage(this, data);
            else
            {
                ret.type = 0;
                ret.msg = "";
            }
            return ret;
        }

        /// <summary>
        /// Argument: int request ID. An empty message means there is no entry and is reported as
        /// false with no error text. Otherwise the results are the type as an int, then the text.
        /// </summary>
        private void GetLogMessage()
        {
            int reqID = 0;
            try
            {
                reqID = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            LogMessage msg = OnGetLogMessage(this, new BackupEventArgs(reqID));
            if (msg.msg == "")
            {
                funcRez = false;
                return;
            }

            results.addInt(msg.type);
            results.addString(msg.msg);
            funcRez = true;
        }

        /// <summary>
        /// Raises the stop event when someone is subscribed. Nothing is reported back.
        /// </summary>
        public void OnStopBackup(object sender, BackupEventArgs data)
        {
            if (m_eStopBackup != null)
                m_eStopBackup(this, data);
            return;
        }

        /// <summary>
        /// Succeeds whenever the request ID can be read, whether or not any handler received the
        /// event.
        /// </summary>
        private void StopBackup()
        {
            int reqID = 0;
            try
            {
                reqID = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            OnStopBackup(this, new BackupEventArgs(reqID));

            funcRez = true;
        }

        /// <summary>
        /// Adds a physical host as an item of the group whose SetID is reqID. The host row is found
        /// by address and user name, or created and saved first, even if the group lookup then
        /// fails. An existing host keeps its stored password. The item uses the address as ID, the
        /// host's CredentialsID as source and an empty disk.
        /// </summary>
        private bool NewPhysicalMachine(int reqID, string physHost, string username, string password, 
                                        string datacenter, int maxGen)
        {
            Seldara.LVDR.DB.LVDR_DataSet.HostsRow phy = null;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow h in tm.DbData.DataSet.Hosts.Rows)
            {
                if (h.Address == physHost && h.UserName == username)
                {
                    phy = h;
                    break;
                }
            }

            if (phy == null)
            {
                phy = tm.DbData.DataSet.Hosts.NewHostsRow();
                phy.Address = physHost;
                phy.UserName = username;
                phy.Password = LVDRComponent.Encrypt(password);
                phy.IsVirtualCenter = false;
                phy.IsPhysical = true;
                phy.CredentialsID = GetHostsIdentity();

                tm.DbData.DataSet.Hosts.Rows.Add(phy);
                tm.DbData.UpdateHosts();
            }

            //Finding backup group
            Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = null;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                // Rows whose SetID is null throw from the typed accessor and are skipped.
                try
                {
                    if (r.SetID == reqID)
                    {
                        br = r;
                        break;
                    }
                }
                catch { }
            }

            if (br == null)
            {
                errorMsg = "cannot find backup set with ID: " + reqID;
                return false;
            }

            Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow graphPM = tm.DbData.DataSet.BackupItems.NewBackupItemsRow();
            graphPM.ID = phy.Address;
            graphPM.sourceHost = phy.CredentialsID;
            graphPM.backupGroup = br.Name;
            graphPM.datacenter = datacenter;
            graphPM.maxGen = maxGen;
            graphPM.disk = "";

            tm.DbData.DataSet.BackupItems.Rows.Add(graphPM);
            tm.DbData.UpdateBackupItems();
            return true;
        }

        /// <summary>
        /// Arguments: int request ID; strings for datacenter, host address, user name and password;
        /// int maximum generations. An empty address is refused before the manager is fetched.
        /// </summary>
        private void AddToPhysicalGroup()
        {
            int reqID = 0;
            string phyDatacenter = "";
            string physHost = "";
            string username = "";
            string password = "";
            int maxGen = 0;

            try
            {
                reqID     = arguments.getInt();
                phyDatacenter  = arguments.getString();
                physHost  = arguments.getString();
                username  = arguments.getString();
                password  = arguments.getString();
                maxGen    = arguments.getInt();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (String.IsNullOrEmpty(physHost))
            {
                errorMsg = "nothing to add";
                funcRez = false;
                return;
            }

            if (!checkLVDRManager())
            {
                return;
            }

            funcRez = NewPhysicalMachine(reqID, physHost, username, password, phyDatacenter, maxGen);
        }

        /// <summary>
        /// Takes the same argument layout as CreateBackupGroup, minus the licence limit. It updates
        /// the group found by request ID: its virtual-center host, method, export host, name and
        /// all method parameters.
        /// </summary>
        private void EditBackupGroup()
        {
            int reqID = 0;
            string backupName = "";
            string vcHost = "";
            string vcUser = "";
            string vcPass = "";
            string exportHost = "";
            string exportUser = "";
            string exportPass = "";
            string datastore = "";
            bool backupMemory = false;
            bool backupSnapshot = false;
            bool ptovSet = false;

            string os = "";
            string p2vHelperIP = "";
            string p2vHelperNM = "";
            string p2vHelperGW = "";

            bool incrementalP2V = false;

            try
            {
                reqID = arguments.getInt();
                backupName = arguments.getString();
                vcHost = arguments.getString();
                vcUser = arguments.getString();
                vcPass = arguments.getString();

                datastore = arguments.getString();
                exportHost = arguments.getString();
                exportUser = arguments.getString();
                exportPass = arguments.getString();

                backupMemory = arguments.getBool();
                backupSnapshot = arguments.getBool();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }
            if (!arguments.isBoolListEmpty())
            ptovSet = arguments.getBool();

            if (!arguments.isBoolListEmpty())
                incrementalP2V = arguments.getBool();

            if (!arguments.isStringListEmpty())
                os = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperIP = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperNM = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperGW = arguments.getString();


            
            // Applies the same backslash stripping and export-host fallback as CreateBackupGroup,
            // and again CheckHost runs before the readiness check.
            String vcAddress = vcHost.Substring(vcHost.IndexOf('\\') + 1);
            int vc = CheckHost(vcAddress, vcUser, vcPass, true, false);
            if (vc < 0)
            {
                errorMsg = "Failed to get vCenter information.";
                funcRez = false;
                return;
            }

            if (String.IsNullOrEmpty(exportHost) || String.IsNullOrEmpty(exportUser))
            {
                exportHost = vcAddress;
                exportUser = vcUser;
                exportPass = vcPass;
            } 

            if (!CheckReadiness())
            {
                funcRez = false;
                return;
            }

            Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = null;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                try
                {
                    if (r.SetID == reqID)
                    {
                        br = r;
                        break;
                    }
                }
                catch { }
            }

            if (br == null)
            {
                errorMsg = "cannot find backup set with ID: " + reqID;
                funcRez = false;
                return;
            }

            string export_method;
            // VcHost and ExportMethod change on the row before the export host is checked. They
            // reach the database only through a later UpdateBackupGroups call.
            br.VcHost = vc;

            if (ptovSet) export_method = "import";
            else export_method = "export";

            br.ExportMethod = export_method;       
            br.ExportHost = CheckHost(exportHost, exportUser, exportPass, false, false);
            if (br.ExportHost < 0)
            {
                errorMsg = "Failed to get export host information.";
                funcRez = false;
                return;
            }

            // A rename rewrites the group name in every child table that refers to it, using the
            // old name in the filters, saves those tables, and only then changes the group row's
            // name. The VmGroups rows come from the inventory entry under the new virtual-center
            // address.
            if (backupName != br.Name)
            {
                string filterName = br.Name.Replace("'", "''");
                foreach (System.Data.DataRow r in ((LVDRBackup)tm.VC[vcAddress]).DbData.DataSet.VmGroups.Select("groupid='" + filterName + "'"))
                {
                    ((Seldara.LVDR.DB.LVDR_DataSet.VmGroupsRow)r).GroupId = backupName;
                }
                foreach (System.Data.DataRow r in tm.DbData.DataSet.Parameters.Select("backupgroup = '" + filterName + "'"))
                {
                    ((Seldara.LVDR.DB.LVDR_DataSet.ParametersRow)r).BackupGroup = backupName;
                }
                foreach (System.Data.DataRow r in tm.DbData.DataSet.SmartElements.Select("backupgroup='" + filterName + "'"))
                {
                    ((Seldara.LVDR.DB.LVDR_DataSet.SmartElementsRow)r).backupgroup = backupName;
                }
                foreach (System.Data.DataRow r in tm.DbData.DataSet.DisabledElements.Select("backupgroup='" + filterName + "'"))
                {
                    ((Seldara.LVDR.DB.LVDR_DataSet.DisabledElementsRow)r).BackupGroup = backupName;
                }
                foreach (System.Data.DataRow r in tm.DbData.DataSet.BackupGroupVmIncBroot.Select("backupgroup='" + filterName + "'"))
                {
                    ((Seldara.LVDR.DB.LVDR_DataSet.BackupGroupVmIncBrootRow)r).backupGroup = backupName;
                }
                foreach (System.Data.DataRow r in tm.DbData.DataSet.BackupItems.Select("backupGroup='" + filterName + "'"))
                {
                    ((Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow)r).backupGroup = backupName;
                }

                tm.DbData.UpdateParameters();
                tm.DbData.UpdateSmartElements();
                tm.DbData.UpdateDisabledElements();
                tm.DbData.UpdateBackupVmIncBroot();
                tm.DbData.UpdateBackupItems();
                tm.DbData.UpdateBackupGroups();
                
                br.Name = backupName;
            }

            tm.DbData.UpdateBackupGroups();
            // Helper network parameters are rewritten only for Linux. The other four are always
            // written, so an omitted incremental flag resets it to false.
            if (os.Equals("Linux"))
            {

                tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "ptovHelperIP", p2vHelperIP);
                tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "ptovHelperNM", p2vHelperNM);
                tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "ptovHelperGW", p2vHelperGW);

            }

            tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "Backup Datastore", datastore);
            tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "backupVMmemory", backupMemory);
            tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "allowVMsHavingSnapshot", backupSnapshot);
            tm.DbData.ChangeValueOfMethodParameter(backupName, export_method, "ptovIncremental", incrementalP2V);
            tm.DbData.UpdateParameters();


            funcRez = true;
        }

        /// <summary>
        /// Returns one string result per virtual-center host row, in table order. With no such rows
        /// the command still succeeds, with no results.
        /// </summary>
        private void GetVCenters()
        {
            if (!checkLVDRManager())
            {
                return;
            }

            foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow h in tm.DbData.DataSet.Hosts.Rows)
            {
                if(h.IsVirtualCenter)
                    results.addString(h.Address);
            }

            funcRez = true;
        }

        /// <summary>
        /// Resync step for one group, with the same argument layout as EditBackupGroup. A group
        /// matched by name gets its virtual-center and export host references updated and keeps its
        /// other columns and parameters. Otherwise the group is created through NewBackupGroup with
        /// reqID as its SetID. Either way its name is recorded so that EndSync keeps it.
        /// </summary>
        private void SyncDBSet()
        {
            int reqID = 0;
            string backupName = "";
            string vcHost = "";
            string vcUser = "";
            string vcPass = "";
            string exportHost = "";
            string exportUser = "";
            string exportPass = "";
            string datastore = "";
            bool backupMemory = false;
            bool backupSnapshot = false;
            bool ptovSet = false;

            string os = "";
            string p2vHelperIP = "";
            string p2vHelperNM = "";
            string p2vHelperGW = "";

            bool incremental = false;

            try
            {
                reqID        = arguments.getInt();
                backupName   = arguments.getString();
                vcHost       = arguments.getString();
                vcUser       = arguments.getString();
                vcPass       = arguments.getString();

                datastore    = arguments.getString();
                exportHost   = arguments.getString();
                exportUser   = arguments.getString();
                exportPass   = arguments.getString();

                backupMemory = arguments.getBool();
                backupSnapshot = arguments.getBool();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!arguments.isBoolListEmpty())
                ptovSet = arguments.getBool();

            if (!arguments.isBoolListEmpty())
            {
                incremental = arguments.getBool();
            }

            if (!arguments.isStringListEmpty())
                os = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperIP = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperNM = arguments.getString();

            if (!arguments.isStringListEmpty())
                p2vHelperGW = arguments.getString();
            

            // Applies the same backslash stripping and export-host fallback as CreateBackupGroup.
            String vcAddress = vcHost.Substring(vcHost.IndexOf('\\') + 1);
            int vc = CheckHost(vcAddress, vcUser, vcPass, true, false);
            if (vc < 0)
            {
                errorMsg = "Failed to get vCenter information.";
                funcRez = false;
                return;
            }

            if (String.IsNullOrEmpty(exportHost) || String.IsNullOrEmpty(exportUser))
            {
                exportHost = vcAddress;
                exportUser = vcUser;
                exportPass = vcPass;
            }

            // Marks a resync as in progress, so CheckReadiness refuses other data-changing
            // commands until EndSync clears the flag.
            if (!SyncingDB)
                SyncingDB = true;

            if (!CheckReadiness() && !SyncingDB)
            {
                funcRez = false;
                return;
            }
            
            // Whole-VM exclusions from before are forgotten at the start of each set's resync.
            ExcludedItems.Clear();
            bool found = false;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                if (r.Name == backupName)
                {
                    if (vc != r.VcHost)
                    {
                        r.VcHost = vc;
                        tm.DbData.UpdateBackupGroups();
                    }

                    // Each reference is saved as soon as its value differs, so an unchanged group
                    // is not written at all.
                    int export = CheckHost(exportHost, exportUser, exportPass, false, false);
                    if (export != r.ExportHost)
                    {
                        r.ExportHost = export;
                        tm.DbData.UpdateBackupGroups();
                    }
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                NewBackupGroup(backupName, reqID, vc, ptovSet, exportHost, exportUser, exportPass, datastore,
                                     backupMemory, backupSnapshot, os.Equals("Linux"), p2vHelperIP, p2vHelperNM, p2vHelperGW,
                                     incremental);
            }

            GroupsInDSClient.Add(backupName);
            funcRez = true;
        }

        /// <summary>
        /// Resync step for one item. Arguments: int request ID; strings for datacenter, item ID and
        /// disk; int maximum generations; bool exclusion flag; then an optional user name and
        /// password. Existing items are kept, and import items get their source host refreshed.
        /// Missing items are created as VM or physical items according to the group's method.
        /// </summary>
        private void SyncDBSetItem()
        {
            int reqID = 0;
            string phyDatacenter = "";
            string itemID = "";
            string disk = "";
            int maxGen = 0;
            bool isExclusionItem = false;
            string username = "";
            string password = "";

            try
            {
                reqID = arguments.getInt();
                phyDatacenter = arguments.getString();
                itemID = arguments.getString();
                disk = arguments.getString();
                maxGen = arguments.getInt();
                isExclusionItem = arguments.getBool();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!arguments.isStringListEmpty())
                username = arguments.getString();

            if (!arguments.isStringListEmpty())
                password = arguments.getString();

            if (!SyncingDB)
                SyncingDB = true;

            if (!CheckReadiness() && !SyncingDB)
            {
                funcRez = false;
                return;
            }

            Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow br = null;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                if (r.SetID == reqID)
                {
                    br = r;
                    break;
                }
            }

            if (br == null)
            {
                errorMsg = "cannot find backup set with ID: " + reqID;
                funcRez = false;
                return;
            }

            if (isExclusionItem && disk != "*" && disk != "*.*")
            {
                disk = "-" + disk;
            }

            List<string> vmList = new List<string>();
            // A folder ID is expanded to its VMs through the inventory; any other ID is handled as
            // a single item.
            if (itemID.IndexOf("group") >= 0)
            {
                LVDRBackup lvdr = (LVDRBackup)tm.VC[tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address];
                if (lvdr == null)
                {
                    errorMsg = "cannot find vCenter " + tm.DbData.DataSet.Hosts.FindByCredentialsID(br.VcHost).Address + " in the Local DS-VDR Tool's inventory. inventory has " + tm.VC.Count + " items";
                    funcRez = false;
                    return;
                }

                VmFolder vf = lvdr.FolderList.Find(delegate(VmFolder f) { return f.Id == itemID; });
                if (vf == null)
                {
                    errorMsg = "cannot find folder " + itemID + " in inventory";
                    funcRez = false;
                    return;
                }

                vmList = ParseFolder(lvdr, vf);
            }
            else
            {
                vmList.Add(itemID);
            }

            foreach (string vm in vmList)
            {
                bool found = false;
                // Existing rows are matched on ID, group name and the disk, which may carry the -
                // prefix.
                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow r in tm.DbData.DataSet.BackupItems.Rows)
                {
                    if (r.ID == vm && r.backupGroup == br.Name && r.disk == disk)
                    {

                        if (br.ExportMethod == "import")
                        {
                            // For import sets the item ID is the physical host address. The host
                            // is looked up or created with the supplied credentials, and the item
                            // is repointed when the returned ID differs from the stored one.
                            int srcID = CheckHost(vm, username, password, false, true);
                            if ( srcID != r.sourceHost)
                            {
                               r.sourceHost = srcID;
                               tm.DbData.UpdateBackupItems();
                            }
                        }

                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    // Any method other than export is handled as an import set, which needs a user
                    // name to create the host.
                    if (br.ExportMethod == "export")
                    {
                        if (!NewVirtualMachine(vm, reqID, phyDatacenter, disk, maxGen, isExclusionItem))
                        {
                            funcRez = false;
                            return;
                        }
                    }
                    else
                    {
                        if (username.Length == 0)
                        {
                            errorMsg = "Cannot create a physical set item without source host credentials";
                            funcRez = false;
                            return;
                        }
                        if (!NewPhysicalMachine(reqID, vm, username, password, phyDatacenter, maxGen))
                        {
                            funcRez = false;
                            return;
                        }
                    }
                }

                // Each item is recorded even if it already existed, so EndSync keeps every triple
                // that was reported.
                ItemsInDSClient.Add(new backupItem(vm, br.Name, disk));
            }
            funcRez = true;
        }

        /// <summary>
        /// Finishes a resync. Argument: bool success. When false, only the sync flag is cleared.
        /// When true, items and groups not reported since StartSync are deleted, the recorded lists
        /// are cleared, unused hosts are removed and parameters of vanished groups are dropped. Any
        /// deletion failure aborts with a prefixed errorMsg and clears the flag.
        /// </summary>
        private void EndSync()
        {
            bool success = false;
            try
            {
                success = arguments.getBool();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }
            if (!success)
            {
                errorMsg = "Synchronization failed";
                funcRez = false;
                SyncingDB = false;
                return;
            }
    

            if (!checkLVDRManager())
            {
                return;
            }

            List<backupItem> currentitems = new List<backupItem>();
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupItemsRow r in tm.DbData.DataSet.BackupItems.Rows)
            {
                currentitems.Add(new backupItem(r.ID, r.backupGroup, r.disk));
            }

            // Removes each reported triple from the snapshot. Find returns a default struct when
            // nothing matches, and removing that removes nothing. Example: with items A, B and C
            // stored and only A and C reported, B is left to delete.
            foreach (backupItem bakItem in ItemsInDSClient)
            {
                currentitems.Remove(currentitems.Find(delegate(backupItem bm) { return bm.Group == bakItem.Group && bm.ID == bakItem.ID && bm.Disk == bakItem.Disk; }));
            }

            // Items are deleted before groups, so items left in unreported groups are removed one
            // by one, each with its host cleanup, before their groups go.
            foreach (backupItem i in currentitems)
            {
                if (!DeleteBackupGroupItem(i.ID, i.Group, i.Disk))
                {
                    errorMsg = "Local DS-VDR Synchronization failed: " + errorMsg;
                    SyncingDB = false;
                    funcRez = false;
                    return;
                }
            }

            List<string> groupsCurrent = new List<string>();
            foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
            {
                groupsCurrent.Add(r.Name);
            }

            foreach (string g in GroupsInDSClient)
            {
                groupsCurrent.Remove(g);
            }

            foreach (string g in groupsCurrent)
            {
                if (!DeleteBackupGroup(g))
                {
                    errorMsg = "Local DS-VDR Synchronization failed: " + errorMsg;
                    SyncingDB = false;
                    funcRez = false;
                    return;
                }
            }

            GroupsInDSClient.Clear();
            ItemsInDSClient.Clear();

            // Host IDs are copied first, because CleanupHosts deletes rows and accepts changes,
            // which would break a foreach over Hosts.Rows.
            List<int> hosts = new List<int>();
            foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow h in tm.DbData.DataSet.Hosts.Rows)
            {
                hosts.Add(h.CredentialsID); 
            }
            foreach (int h in hosts)
            {
                CleanupHosts(h);
            }

            bool changed = false;
            // Deletes parameters whose group name matches no remaining group. They are saved
            // together, and only if at least one was deleted.
            foreach (Seldara.LVDR.DB.LVDR_DataSet.ParametersRow p in tm.DbData.DataSet.Parameters.Rows)
            {
                bool found = false;

                foreach (Seldara.LVDR.DB.LVDR_DataSet.BackupGroupsRow r in tm.DbData.DataSet.BackupGroups.Rows)
                {
                    if (p.BackupGroup == r.Name)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    changed = true;
                    p.Delete();
                }
            }

            if (changed)
            {
                tm.DbData.UpdateParameters();
                tm.DbData.DataSet.Parameters.AcceptChanges();
            }

            SyncingDB = false;
            funcRez = true;
        }

        #region Physical Machine Discovery Related
        /// <summary>
        /// Returns null when nobody is subscribed.
        /// </summary>
        public QueryPtoVSourceResult OnQueryPtoVSource(object sender, QueryPtoVSourceEventArgs data)
        {
            if (m_eQueryPtoVSource != null)
                return m_eQueryPtoVSource(this, data);

            return null;
        }

        /// <summary>
        /// Arguments: strings host, user name and password, then bool simple. It asks the query
        /// subscriber to validate the physical source. An invalid answer fails with the
        /// subscriber's error text, and success adds no results.
        /// </summary>
        private void GetPhysicalHostDetails()
        {
            string hostname = "";
            string username = "";
            string password = "";
            bool simple = false;

            try
            {
                hostname = arguments.getString();
                username = arguments.getString();
                password = arguments.getString();
                simple = arguments.getBool();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            QueryPtoVSourceResult r = OnQueryPtoVSource(this, new QueryPtoVSourceEventArgs(hostname, username, password));
            if (!r.isValid)
            {
                errorMsg = r.errorMsg;
                funcRez = false; 
                return;
            }

            funcRez = true;
            return;
        }
        #endregion

        
        /// <summary>
        /// Arguments: strings user and password. They are stored as the ConvUser and ConvPass
        /// settings rows, with the password encrypted. An existing row is rewritten and saved only
        /// when its value differs, and a missing row is added and saved.
        /// </summary>
        private void SetConverterCredentials()
        {
            string user = "";
            string pass = "";

            try
            {
                user = arguments.getString();
                pass = arguments.getString();
            }
            catch (Exception e)
            {
                errorMsg = "Failed to get arguments: " + e.Message;
                funcRez = false;
                return;
            }

            if (!checkLVDRManager())
            {
                return;
            }


            bool found = false;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow a in tm.DbData.DataSet.Settings.Rows)
            {
                if (a.name == "ConvUser")
                {
                    if (a.value != user)
                    {
                        a.value = user;
                        tm.DbData.UpdateSettings();
                        tm.DbData.DataSet.Settings.AcceptChanges();
                    }
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Seldara.LVDR.DB.LVDR_DataSet.SettingsRow r = tm.DbData.DataSet.Settings.NewSettingsRow();
                r.name = "ConvUser";
                r.value = user;
                tm.DbData.DataSet.Settings.AddSettingsRow(r);
                tm.DbData.UpdateSettings();
            }

            found = false;
            foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow a in tm.DbData.DataSet.Settings.Rows)
            {
                if (a.name == "ConvPass")
                {
                    if (a.value != LVDRComponent.Encrypt(pass))
                    {
                        a.value = LVDRComponent.Encrypt(pass);
                        tm.DbData.UpdateSettings();
                        tm.DbData.DataSet.Settings.AcceptChanges();
                    }
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Seldara.LVDR.DB.LVDR_DataSet.SettingsRow r = tm.DbData.DataSet.Settings.NewSettingsRow();
                r.name = "ConvPass";
                r.value = LVDRComponent.Encrypt(pass);
                tm.DbData.DataSet.Settings.AddSettingsRow(r);
                tm.DbData.UpdateSettings();
            }

            funcRez = true;
        }

        /// <summary>
        /// Results are the ConvUser value, then the decrypted ConvPass value. A missing setting is
        /// skipped, so fewer strings come back.
        /// </summary>
        private void GetConverterCredentials()
        {
            if (!checkLVDRManager())
            {
                return;
            }

            foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow r in tm.DbData.DataSet.Settings.Rows)
            {
                if (r.name == "ConvUser")
                {
                    results.addString(r.value);
                    break;
                }
            }
            foreach (Seldara.LVDR.DB.LVDR_DataSet.SettingsRow r in tm.DbData.DataSet.Settings.Rows)
            {
                if (r.name == "ConvPass") {
                    results.addString(LVDRComponent.Decrypt(r.value));
                    break;
                }
            }

            funcRez = true;
        }

        /// <summary>
        /// Opens a resync by setting the sync flag and requesting re-initialisation, which clears
        /// Ready and Initialized when a subscriber exists. It always reports success.
        /// </summary>
        private void StartSync()
        {
            SyncingDB = true;
            OnReInitialize(this, new EventArgs());

            funcRez = true;
        }
        #endregion

    }
}
