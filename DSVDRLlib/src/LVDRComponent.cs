using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Seldara.LVDR.DB;
using Vim25Api;

namespace Seldara.LVDR
{
    [Serializable]
    public class LVDRComponent
    {
        public const int LOGLEVEL_EVENTLOG = 1, LOGLEVEL_TWO = 2, LOGLEVEL_THREE = 3;
        public const string ERROR = "ERROR", WARNING = "WARNING", SUCCESS = "SUCCESS", DISABLED = "DISABLED";
        public const string VMFS_VOLUMES_DIR = "/vmfs/volumes/";
        /// <summary>Folders and VMs of a backup are named BACKUP_FILE_PREFIX + VM name + "_" + timestamp.</summary>
        public const string BACKUP_FILE_PREFIX = "Local DS-VDR_";
        /// <summary>The backup's timestamp ("_yyMMdd-HHmm") behind the VM name; the old names carry only the date digits.</summary>
        public const string timestampLocationPattern = @"_[0-9]{6}-[0-9]{4}", oldTimestampLocationPattern = @"_[0-9]{6}";
        protected const string logfileExtension = ".txt", logfileExtensionDebug = ".debug";

        /// <summary>The reference every RetrieveServiceContent call passes.</summary>
        public static readonly ManagedObjectReference ServiceInstance = new ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" };

        [NonSerialized] protected VimBinding _service;
        protected CookieContainer cc;
        /// <summary>ESX sessions by host IP (VimBinding) and SSH sessions (SshComm), see GetVim and ConnectAgent.</summary>
        [NonSerialized] protected Hashtable exportHostSessionsWebService, exportHostSessionsSSH;
        protected List<HostSystem> exportHosts;
        protected EventLogger eLog;
        protected DataProvider dp;
        protected string _backupGroup;
        protected bool stopRequested = false;
        /// <summary>A working ESX login found among several rows of one address becomes the row's login.</summary>
        protected bool CleanHostsLogins = true;

        /// <summary>Messages for the DS-Client, drained by BackupManager.</summary>
        public Queue<string> qLogMessages = new Queue<string>();
        protected bool loggingToFileEnabled = true;
        protected string mainTimestamp = DateTime.Now.ToString("yyMMdd-HHmm");
        protected string masterLogFile, logdir, _fullLogPath, _fullLogPathTemp;

        public VimBinding VCservice
        {
            get { return _service; }
        }

        public EventLogger Elog
        {
            get { return eLog; }
        }

        /// <summary>
        /// Logs in to the vCenter at address (its Hosts row) with the stored, encrypted password.
        /// 0 = connected, 1 = the login failed.
        /// </summary>
        public int Connect_vCenter(string address, string user, string encryptedPassword)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => true;
            cc = new CookieContainer();
            _service = new VimBinding { Url = "https://" + address + "/sdk", CookieContainer = cc };
            try
            {
                _service.Login(_service.RetrieveServiceContent(ServiceInstance).sessionManager, user, Decrypt(encryptedPassword), null);
            }
            catch (Exception e)
            {
                WriteToLog(null, "ERROR: Login to vCenter " + address + " as " + user + " failed: " + e.Message, LOGLEVEL_TWO);
                return 1;
            }
            WriteToLog(null, "Connected to vCenter " + address, LOGLEVEL_THREE);
            return 0;
        }

        public void DisconnectVcenter()
        {
            try
            {
                _service.Logout(_service.RetrieveServiceContent(ServiceInstance).sessionManager);
            }
            catch
            {
            }
            _service = null;
        }

        public VimBinding GetVimVcenter(VirtualMachine v)
        {
            return _service;
        }

        /// <summary>
        /// A session logged in to the ESX host itself with its Hosts row (found by IP, then by name),
        /// kept in exportHostSessionsWebService by IP; null when there is no row or the login fails.
        /// </summary>
        public VimBinding GetVim(VirtualMachine v, HostSystem s)
        {
            if (s == null)
            {
                return null;
            }
            string ip = GetIp(s);
            lock (exportHostSessionsWebService)
            {
                VimBinding esx = exportHostSessionsWebService[ip] as VimBinding;
                if (esx != null)
                {
                    return esx;
                }
                LVDR_DataSet.HostsRow row = FindByAddress(ip, true) ?? FindByAddress(s.Name, true);
                try
                {
                    esx = new VimBinding { Url = "https://" + ip + "/sdk", CookieContainer = new CookieContainer() };
                    esx.Login(esx.RetrieveServiceContent(ServiceInstance).sessionManager, row.UserName, Decrypt(row.Password), null);
                }
                catch (Exception e)
                {
                    WriteToLog(v, "WARNING: Login to ESX " + s.Name + " (" + ip + ") failed: " + (row == null ? "no login data in the Host Form" : e.Message), LOGLEVEL_TWO);
                    return null;
                }
                WriteToLog(v, "Connected with ESX (web service): " + ip, LOGLEVEL_THREE);
                exportHostSessionsWebService[ip] = esx;
                return esx;
            }
        }

        /// <summary>
        /// The values of the object's properties in the order of paths (null for a missing one), read
        /// through the vCenter, or through the ESX host itself when host is given.
        /// </summary>
        public object[] GetProperties(VirtualMachine v, ManagedObjectReference mor, string[] paths, HostSystem host = null)
        {
            VimBinding vim = host == null ? GetVimVcenter(v) : GetVim(v, host);
            PropertyFilterSpec spec = new PropertyFilterSpec
            {
                propSet = new PropertySpec[] { new PropertySpec { type = mor.type, pathSet = paths, all = false, allSpecified = true } },
                objectSet = new ObjectSpec[] { new ObjectSpec { obj = mor } }
            };
            object[] values = new object[paths.Length];
            ObjectContent[] oc = vim.RetrieveProperties(vim.RetrieveServiceContent(ServiceInstance).propertyCollector, new PropertyFilterSpec[] { spec });
            if (oc != null && oc.Length > 0 && oc[0].propSet != null)
            {
                foreach (DynamicProperty p in oc[0].propSet)
                {
                    int i = Array.IndexOf(paths, p.name);
                    if (i >= 0)
                    {
                        values[i] = p.val;
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// The run's logs go under MailSettings.LogFileDir: mainTimestamp-group.txt for the run,
        /// mainTimestamp-group-vm_VMNAME.txt for each VM (merged into the run's log at the end), each
        /// with a .debug twin that also holds LOGLEVEL_THREE lines.
        /// </summary>
        public void SetLogPath()
        {
            try
            {
                logdir = dp.DataSet.MailSettings[0].LogFileDir;
            }
            catch
            {
                logdir = Props.GetAppSettings("InstallDir") + @"Logs\";
            }
            try
            {
                Directory.CreateDirectory(logdir);
            }
            catch
            {
            }
            _fullLogPath = logdir + masterLogFile;
            _fullLogPathTemp = _fullLogPath + "-vm";
        }

        /// <summary>
        /// LOGLEVEL_TWO lines go to the client's queue, the log and its debug twin; LOGLEVEL_THREE
        /// lines to the debug twin only; LOGLEVEL_EVENTLOG lines also to the Windows event log. A VM's
        /// lines go to its own log, and the VM gets the EventLogger row that has its log merged.
        /// </summary>
        public void WriteToLog(VirtualMachine v, string message, int level)
        {
            Log(v, message, level, false);
        }

        /// <summary>Also writes the Windows event log; wlKickoffLog copies a VM's line into the run's log.</summary>
        public void WriteToLog(VirtualMachine v, string message, EventLogEntryType type, int eventId = 0, bool wlKickoffLog = false)
        {
            try
            {
                EventLog.WriteEntry("Local DS-VDR", message + (v == null ? "" : "\r\nVM: " + v.Name), type, eventId);
            }
            catch
            {
            }
            Log(v, message, LOGLEVEL_TWO, wlKickoffLog);
        }

        void Log(VirtualMachine v, string message, int level, bool kickoff)
        {
            if (level == LOGLEVEL_EVENTLOG)
            {
                try
                {
                    EventLog.WriteEntry("Local DS-VDR", message);
                }
                catch
                {
                }
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message + "\r\n";
            lock (qLogMessages)
            {
                if (level != LOGLEVEL_THREE)
                {
                    qLogMessages.Enqueue(message);
                }
                if (!loggingToFileEnabled || String.IsNullOrEmpty(_fullLogPath))
                {
                    return;
                }
                try
                {
                    if (v != null && eLog != null)
                    {
                        eLog.AddInit(v);
                    }
                    string file = v == null ? _fullLogPath : _fullLogPathTemp + "_" + v.Name;
                    if (level != LOGLEVEL_THREE)
                    {
                        File.AppendAllText(file + logfileExtension, line);
                    }
                    File.AppendAllText(file + logfileExtension + logfileExtensionDebug, line);
                    if (kickoff && v != null)
                    {
                        File.AppendAllText(_fullLogPath + logfileExtension, v.Name + ": " + line);
                        File.AppendAllText(_fullLogPath + logfileExtension + logfileExtensionDebug, v.Name + ": " + line);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>The host's management IP (the first vnic with an address), else its name.</summary>
        public static string GetIp(HostSystem hs)
        {
            try
            {
                foreach (HostVirtualNic nic in hs.Config.network.vnic)
                {
                    if (!String.IsNullOrEmpty(nic.spec.ip.ipAddress))
                    {
                        return nic.spec.ip.ipAddress;
                    }
                }
            }
            catch
            {
            }
            return hs == null ? null : hs.Name;
        }

        /// <summary>"[ds1] a/b.vmx" gives "ds1"; null without brackets.</summary>
        public static string FindDatastoreName(string path)
        {
            Match m = Regex.Match(path ?? "", @"^\s*\[([^\]]*)\]");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>"/vmfs/volumes/ds1/a/b" gives "[ds1] a/b"; other paths stay as they are.</summary>
        public string ConvertLinuxPathToAPIformat(string path)
        {
            if (String.IsNullOrEmpty(path) || !path.StartsWith(VMFS_VOLUMES_DIR))
            {
                return path;
            }
            path = path.Substring(VMFS_VOLUMES_DIR.Length);
            int i = path.IndexOf("/");
            return i < 0 ? "[" + path + "]" : "[" + path.Substring(0, i) + "] " + path.Substring(i + 1);
        }

        /// <summary>The value of a parameter of the group and its export method, trimmed; null when unset.</summary>
        protected string GroupParameter(string name)
        {
            try
            {
                return dp.FindByBackupGroupExportMethodName(_backupGroup, ExportMethod, name).Value.Trim();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The flag a parameter of the group holds; unset when it holds none.</summary>
        protected bool GroupFlag(string name, bool unset)
        {
            bool b;
            return bool.TryParse(GroupParameter(name), out b) ? b : unset;
        }

        /// <summary>The number a parameter of the group holds; unset when it holds none.</summary>
        protected int GroupNumber(string name, int unset)
        {
            int i;
            return int.TryParse(GroupParameter(name), out i) ? i : unset;
        }

        /// <summary>
        /// Generations kept of the VM (id): maxGen of its backup item in this group, else vmGenerations when
        /// set, else the group's Generations setting; at least 1.
        /// </summary>
        protected int ItemGenerations(string id, int vmGenerations)
        {
            System.Data.DataRow[] items = dp.DataSet.BackupItems.Select("ID='" + id.Replace("'", "''") + "' AND backupGroup='" + _backupGroup.Replace("'", "''") + "' AND maxGen IS NOT NULL");
            return Math.Max(1, items.Length > 0 ? (int)items[0]["maxGen"] : vmGenerations > 0 ? vmGenerations : GroupNumber(DataProvider.PARAMETERNAME_GENERATIONS, 1));
        }

        public string ExportMethod
        {
            get
            {
                try
                {
                    return dp.DataSet.BackupGroups.FindByName(_backupGroup).ExportMethod;
                }
                catch
                {
                    return null;
                }
            }
        }

        public string BackupDatastore
        {
            get { return GroupParameter(DataProvider.PARAMETERNAME_BACKUPDATASTORE); }
        }

        public string CustomTargetLocation
        {
            get { return GroupParameter(DataProvider.PARAMETERNAME_CUSTOMTARGETLOCATION); }
        }

        /// <summary>Each VM's backups sit in a folder of their own, BACKUP_FILE_PREFIX + VM + "_" + group.</summary>
        public bool TargetLocationVMfolderGroup
        {
            get { return GroupFlag(DataProvider.PARAMETERNAME_TARGETLOCATIONVMFOLDERGROUP, false); }
        }

        /// <summary>The backups' root on the backup datastore: "[ds] " or "[ds] custom/target/".</summary>
        public string BackupDir35()
        {
            string location = CustomTargetLocation;
            return "[" + BackupDatastore + "] " + (String.IsNullOrEmpty(location) ? "" : location.Trim('/') + "/");
        }

        /// <summary>One backup's folder, e.g. "[ds] Local DS-VDR_vm1_240305-1432/".</summary>
        public string BackupDir35(VirtualMachine v, string timestamp)
        {
            return BackupDir35() + (TargetLocationVMfolderGroup ? BACKUP_FILE_PREFIX + v.Name + "_" + _backupGroup + "/" : "") + BACKUP_FILE_PREFIX + v.Name + "_" + timestamp + "/";
        }

        /// <summary>"[ds1] a/b" gives "/vmfs/volumes/ds1/a/b", the path on the ESX shell; other paths stay as they are.</summary>
        public string ConvertWebServicePathToLinux(string path)
        {
            string ds = FindDatastoreName(path);
            return ds == null ? path : VMFS_VOLUMES_DIR + ds + "/" + path.Substring(path.IndexOf(']') + 1).TrimStart();
        }

        /// <summary>BackupDir35() on the ESX shell: "/vmfs/volumes/ds/...".</summary>
        public string BackupDirAgent()
        {
            return ConvertWebServicePathToLinux(BackupDir35());
        }

        public string BackupDirAgent(VirtualMachine v, string timestamp)
        {
            return ConvertWebServicePathToLinux(BackupDir35(v, timestamp));
        }

        public static double ConvertKbToGB(long kb)
        {
            return Math.Round(kb / 1048576.0, 1);
        }

        public static double ConvertKbToMB(long kb)
        {
            return Math.Round(kb / 1024.0, 1);
        }

        /// <summary>The datacenter of an ESX host's own session ("ha-datacenter").</summary>
        public static ManagedObjectReference GetDefaultDatacenter()
        {
            return Datacenter.GetMOref("ha-datacenter");
        }

        /// <summary>The next address: 10.0.0.255 gives 10.0.1.0.</summary>
        public static IPAddress IncrementIP(IPAddress ip)
        {
            byte[] b = ip.GetAddressBytes();
            for (int i = b.Length - 1; i >= 0 && ++b[i] == 0; i--)
            {
            }
            return new IPAddress(b);
        }

        /// <summary>The datacenter above the VM's folder (or, in a vApp, its resource pool).</summary>
        public Datacenter FindDatacenter(VirtualMachine v)
        {
            ManagedObjectReference mor = v.Parent ?? v.ResourcePool;
            while (mor != null && mor.type != "Datacenter")
            {
                mor = (ManagedObjectReference)GetProperties(v, mor, new string[] { "parent" })[0];
            }
            if (mor == null)
            {
                return null;
            }
            object[] p = GetProperties(v, mor, new string[] { "name", "parent", "hostFolder", "vmFolder" });
            return new Datacenter(mor.Value) { Name = (string)p[0], Parent = (ManagedObjectReference)p[1], HostFolder = (ManagedObjectReference)p[2], VMFolder = (ManagedObjectReference)p[3] };
        }

        /// <summary>The first Hosts row of the address (compared ignoring case when asked).</summary>
        protected LVDR_DataSet.HostsRow FindByAddress(string address, bool ignoreCase = false)
        {
            foreach (LVDR_DataSet.HostsRow row in dp.DataSet.Hosts.Rows)
            {
                if (String.Equals(row.Address, address, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    return row;
                }
            }
            return null;
        }

        /// <summary>Pings ip four times and logs the replies; true when one came back.</summary>
        public bool PrintPingStats(VirtualMachine v, string ip)
        {
            int replies = 0;
            long ms = 0;
            try
            {
                using (Ping ping = new Ping())
                {
                    for (int i = 0; i < 4; i++)
                    {
                        PingReply reply = ping.Send(ip, 1000);
                        if (reply.Status == IPStatus.Success)
                        {
                            replies++;
                            ms += reply.RoundtripTime;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WriteToLog(v, "Ping " + ip + " failed: " + e.Message, LOGLEVEL_THREE);
            }
            WriteToLog(v, "Ping " + ip + ": " + replies + " of 4 replies" + (replies > 0 ? ", " + ms / replies + " ms average" : ""), LOGLEVEL_THREE);
            return replies > 0;
        }

        /// <summary>Backup VMs and proxies that this program registered: LVDR_..., Local DS-VDR_..., lvdrepx...</summary>
        public bool IsLVDRBackupVmName(VirtualMachine v)
        {
            return v != null && v.Name != null && (v.Name.StartsWith("LVDR_") || v.Name.StartsWith(BACKUP_FILE_PREFIX) || v.Name.StartsWith("lvdrepx"));
        }

        /// <summary>Stores a login that worked for the host in the host's first Hosts row.</summary>
        protected void UpdatePreferredLoginForESX(HostSystem hs, string user, string encryptedPassword)
        {
            LVDR_DataSet.HostsRow row = FindByAddress(hs.Name, true) ?? FindByAddress(GetIp(hs), true);
            if (row == null || (row.UserName == user && row.Password == encryptedPassword))
            {
                return;
            }
            row.UserName = user;
            row.Password = encryptedPassword;
            try
            {
                dp.UpdateHosts();
                WriteToLog(null, "Preferred login for " + hs.Name + " is now " + user, LOGLEVEL_THREE);
            }
            catch (Exception e)
            {
                WriteToLog(null, "WARNING: Saving the login for " + hs.Name + " failed: " + e.Message, LOGLEVEL_THREE);
            }
        }

        static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Seldara.LVDR.LVDRComponent"));

        /// <summary>
        /// Encrypts a password for the database. The same text always gives the same result, so a
        /// stored password can be compared with Encrypt(password). Every caller passes flag false.
        /// </summary>
        public static string Encrypt(string text, bool flag = false)
        {
            return Convert.ToBase64String(Crypt(Encoding.UTF8.GetBytes(text), true));
        }

        public static string Decrypt(string text, bool flag = false)
        {
            return Encoding.UTF8.GetString(Crypt(Convert.FromBase64String(text), false));
        }

        static byte[] Crypt(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = new byte[16];
                using (ICryptoTransform t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    return t.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
