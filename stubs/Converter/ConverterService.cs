// Stand-in for the Converter server's SOAP client ConverterApi.ConverterService and the server behind it: the operations work
// in-process on machines.xml; installed agents and jobs are kept in converter-state.xml beside it, shared by the processes.
// A job writes the target VM into a datastore of the vCenter stand-in (Vim25Api) and registers it in its inventory.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;
using Vim = Vim25Api;

namespace ConverterApi {
  [WebServiceBinding(Name = "ConverterBinding", Namespace = "urn:converter")]
  public class ConverterService : SoapHttpClientProtocol {
    static readonly string Dir = Path.GetDirectoryName(typeof(ConverterService).Assembly.Location);
    static readonly string StateFile = Path.Combine(Dir, "converter-state.xml");
    static readonly XElement Data = XElement.Load(Path.Combine(Dir, "machines.xml"));
    string owner;

    static string A(XElement e, string name) { return (string)e.Attribute(name); }
    static long KB(XElement e, string name) { return (long)e.Attribute(name) << 10; }
    static byte[] Hash(string s) { return SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(s)); }
    static string KeyOf(string host) { return string.Join(":", Hash(host).Select(b => b.ToString("X2"))); }
    static ManagedObjectReference Ref(string type, string value) { return new ManagedObjectReference { type = type, Value = value }; }
    static XElement State() { return File.Exists(StateFile) ? XElement.Load(StateFile) : new XElement("state"); }

    static SoapException Fault(string msg, string type = "ConverterFault", string extra = "") {
      var doc = new XmlDocument();
      doc.LoadXml("<detail><" + type + " xmlns:vim25=\"urn:vim25\"><vim25:localizedMessage>" + SecurityElement.Escape(msg)
                  + "</vim25:localizedMessage>" + extra + "</" + type + "></detail>");
      return new SoapException(msg, SoapException.ServerFaultCode, "", doc.DocumentElement);
    }

    static XElement Machine(string host, string user, string password) {
      XElement m = Data.Elements("machine").FirstOrDefault(e => string.Equals(A(e, "host"), host, StringComparison.OrdinalIgnoreCase));
      if (m == null) throw Fault("Unable to contact the specified host '" + host + "'. The host may not be available on the network.");
      if (A(m, "user") != user || A(m, "password") != password) throw Fault("Incorrect user name or password for " + host + ".", "InvalidLogin");
      return m;
    }

    // Windows sources are reached through the agent and its certificate, Linux sources over SSH and their host key.
    static XElement Check(ConverterComputerSpec source, bool sshKey, bool agent) {
      var l = (ConverterComputerSpecLiveComputerLocation)source.location;
      XElement m = Machine(l.hostname, l.username, l.password);
      string host = A(m, "host"), key = KeyOf(host);
      bool win = A(m, "os") == "windowsOs";
      if (l.osType != A(m, "os")) throw Fault(win ? "Unable to connect to " + host + " over SSH." : "Insufficient permissions to access the remote machine " + host + ".");
      if ((win || sshKey) && l.sslThumbprint != key) {
        throw Fault(win ? "The host " + host + " is not trusted, its certificate has this thumbprint: " + key
                        : "The SSH host key thumbprint '" + key + "' of " + host + " is not trusted.", "BadThumbprintFault", "<thumbprint>" + key + "</thumbprint>");
      }
      if (win && agent && !State().Elements("agent").Any(a => a.Value == host)) throw Fault("The Converter agent is not installed on " + host + ".");
      return m;
    }

    public ConverterServiceContent ConverterRetrieveServiceContent(ManagedObjectReference _this) {
      return new ConverterServerContent { sessionManager = Ref("ConverterSessionManager", "SessionManager"), queryManager = Ref("ConverterQueryManager", "QueryManager"),
        agentManager = Ref("ConverterAgentManager", "AgentManager"), conversionManager = Ref("ConverterServerConversionManager", "ConversionManager"),
        taskManager = Ref("ConverterTaskManager", "TaskManager") };
    }

    public ConverterUserSession ConverterLogin(ManagedObjectReference _this, string userName, string password, string locale) {
      if (userName != A(Data, "user") || password != A(Data, "password")) throw Fault("Cannot complete login due to an incorrect user name or password.", "InvalidLogin");
      owner = userName;
      return new ConverterUserSession();
    }

    public ConverterUserSession ConverterImpersonate(ManagedObjectReference _this, string locale) {
      owner = Environment.UserName;
      return new ConverterUserSession();
    }

    public void ConverterValidateAgentAvailability(ManagedObjectReference _this, ConverterComputerSpec source) {
      Check(source, false, true);
    }

    /// <summary>
    /// port and postponeReboot are ignored and nothing is installed in this stub: the host is only
    /// recorded as an agent in converter-state.xml, which Check then consults, whereas the
    /// Converter server deploys the agent over the given port.
    /// </summary>
    public ConverterAgentManagerAgentDeploymentResult ConverterInstallAgent(ManagedObjectReference _this, string hostname, int port, bool portSpecified,
        string username, string password, bool postponeReboot, bool postponeRebootSpecified) {
      XElement m = Machine(hostname, username, password), st = State();
      string host = A(m, "host");
      if (A(m, "os") != "windowsOs") throw Fault("The Converter agent can be installed on Windows machines only, not on " + host + ".");
      st.Elements("agent").Where(a => a.Value == host).Remove();
      st.Add(new XElement("agent", host));
      st.Save(StateFile);
      return new ConverterAgentManagerAgentDeploymentResult { status = ConverterAgentManagerDeploymentStatus.success, sslThumbprint = KeyOf(host) };
    }

    /// <summary>
    /// Only checks that the host exists and the credentials match; this stub reboots nothing,
    /// unlike the Converter server, which restarts the remote machine.
    /// </summary>
    public void ConverterRebootMachine(ManagedObjectReference _this, string hostname, string username, string password) {
      Machine(hostname, username, password);
    }

    public ConverterComputerInfo ConverterQuery(ManagedObjectReference _this, ConverterComputerSpec source) {
      XElement m = Check(source, true, false);
      XElement[] vols = m.Descendants("volume").ToArray();
      return new ConverterComputerInfo {
        osInfo = new ConverterComputerOsInfo { hostname = A(m, "host"), osVersion = new ConverterComputerOsInfoOsVersion { osType = A(m, "os") },
          logicalVolumeInfo = vols.Select(v => new ConverterComputerOsInfoLogicalVolumeInfo { volumeId = A(v, "id"), mountPoint = new[] { A(v, "mount") } }).ToArray() },
        hardwareInfo = new ConverterComputerHardwareInfo { configInfo = new VirtualMachineConfigInfo { guestFullName = A(m, "guest") },
          storage = new ConverterStorageInfo {
            disk = m.Elements("disk").Select((d, i) => new ConverterStorageInfoDiskInfo { diskId = A(d, "id"), biosNumber = 0x80 + i, lvgName = A(d, "lvg"),
              signature = BitConverter.ToInt32(Hash(A(m, "host") + A(d, "id")), 0), capacityInBytes = KB(d, "sizeKB"),
              diskUsageInBytes = d.Elements("volume").Sum(v => KB(v, "usedKB")) }).ToArray(),
            volume = vols.Select(v => new ConverterStorageInfoVolumeInfo { volumeId = A(v, "id"), diskId = new[] { A(v.Parent, "id") },
              spaceUsedInBytes = KB(v, "usedKB"), label = A(v, "label"), fileSystem = A(v, "fs") }).ToArray() } } };
    }

    // Jobs are "job-<key>", the task of a job's n-th run "task-<key>-<n>"; a run completes at once.
    static XElement Job(XElement st, ManagedObjectReference r) {
      XElement j = st.Elements("job").FirstOrDefault(e => A(e, "key") == r.Value.Split('-')[1]);
      if (j == null) throw Fault("The object " + r.Value + " has already been deleted or has not been completely created.", "ManagedObjectNotFound");
      return j;
    }

    /// <summary>
    /// The work runs synchronously inside the calling method, so a job is already completed or
    /// failed when CreateJob or UpdateConversionParams returns; on the Converter server a job runs
    /// in the background and its task reports progress while it runs.
    /// </summary>
    static void Run(XElement st, XElement j, Action work) {
      j.SetAttributeValue("run", (int)j.Attribute("run") + 1);
      try {
        work();
        j.SetAttributeValue("error", "");
      } catch (Exception e) {
        j.SetAttributeValue("error", e.Message);
      }
      j.SetAttributeValue("state", A(j, "error") == "" ? "completed" : "failed");
      st.Save(StateFile);
    }

    static ConverterServerConversionConversionJobInfo Info(XElement j) {
      string key = A(j, "key"), err = A(j, "error");
      return new ConverterServerConversionConversionJobInfo { job = Ref("ConverterServerConversionConversionJob", "job-" + key), key = key,
        state = A(j, "state"), owner = A(j, "owner"), descriptionId = A(j, "desc"), source = A(j, "source"), target = A(j, "name"),
        activeTask = Ref("ConverterTask", "task-" + key + "-" + A(j, "run")), numConsecutiveErrors = err == "" ? 0 : 1,
        mostRecentError = err == "" ? null : new LocalizedMethodFault { fault = new MethodFault(), localizedMessage = err } };
    }

    // Logs in to the target vCenter as the spec says, has the stand-in write the VM there (a .vmx, one disk per source disk
    // sized as in machines.xml) and register it on the spec's host; returns the VM's folder on this machine.
    static string Clone(XElement m, ConverterCloningParams cp) {
      string name = cp.target.name, ds = cp.storageParams.vmxDatastoreName;
      var loc = (ConverterTargetVmSpecManagedVmLocation)cp.target.location;
      var login = (ConverterVimConnectionSpecLoginVimCredentials)loc.vimConnect.credentials;
      var vim = new Vim.VimBinding { Url = "https://" + loc.vimConnect.hostname + "/sdk", CookieContainer = new CookieContainer() };
      Vim.ServiceContent sc = vim.RetrieveServiceContent(new Vim.ManagedObjectReference { type = "ServiceInstance", Value = "ServiceInstance" });
      vim.Login(sc.sessionManager, login.username, login.password, null);
      var host = (string)vim.RetrieveProperties(sc.propertyCollector, new[] { new Vim.PropertyFilterSpec { propSet = new[] { new Vim.PropertySpec { type = "HostSystem", pathSet = new[] { "name" } } },
        objectSet = new[] { new Vim.ObjectSpec { obj = new Vim.ManagedObjectReference { type = "HostSystem", Value = loc.host.Value } } } } })[0].propSet[0].val;
      XElement[] disks = cp.storageParams.targetDiskParams == null ? m.Elements("disk").ToArray()
        : cp.storageParams.targetDiskParams.Select(p => m.Elements("disk").FirstOrDefault(d => A(d, "id") == p.sourceDiskId)
                                                          ?? throw new Exception("The source disk " + p.sourceDiskId + " does not exist.")).ToArray();
      Vim.Inventory.AddVm(name, ds, host, (int)m.Attribute("memoryMB"), (int)m.Attribute("cpus"), A(m, "guestId"), disks.Select(d => (long)d.Attribute("sizeKB")).ToArray(),
        new[] { new Vim.OptionValue { key = "guestinfo.ip", value = A(m, "host") }, new Vim.OptionValue { key = "guestinfo.os", value = A(m, "guest") } });
      return Vim.Inventory.LocalPath("[" + ds + "] " + name);
    }

    public ConverterServerConversionConversionJobInfo ConverterServerConversionManagerCreateJob(ManagedObjectReference _this, ConverterServerConversionConversionJobSpec spec, object extraInfo) {
      XElement m = Check(spec.source, true, true), st = State();
      ConverterCloningParams cp = spec.conversionParams.cloningParams;
      var j = new XElement("job", new XAttribute("key", st.Elements("job").Count() + 1), new XAttribute("owner", owner), new XAttribute("desc", spec.description),
                           new XAttribute("source", A(m, "host")), new XAttribute("name", cp.target.name), new XAttribute("run", 0));
      st.Add(j);
      Run(st, j, () => j.SetAttributeValue("dir", Clone(m, cp)));
      return Info(j);
    }

    // A later synchronization of an incremental job brings the target's flat disk files up to date.
    public void ConverterServerConversionJobUpdateConversionParams(ManagedObjectReference _this, ConverterServerConversionConversionParamsUpdateSpec spec) {
      // The spec is not read in this stub: each call only counts a new run and sets the write time
      // of the target folder's *-flat.vmdk files, whereas the Converter server applies the update
      // spec to the job.
      XElement st = State(), j = Job(st, _this);
      Run(st, j, () => { foreach (string f in Directory.GetFiles(A(j, "dir"), "*-flat.vmdk")) File.SetLastWriteTime(f, DateTime.Now); });
    }

    public ConverterServerConversionConversionJobInfo ConverterServerConversionManagerGetJobInfo(ManagedObjectReference _this, ManagedObjectReference job) {
      return Info(Job(State(), job));
    }

    public string ConverterServerConversionManagerGetJobExtraInfo(ManagedObjectReference _this, ManagedObjectReference job) {
      XElement j = Job(State(), job);
      return "runs: " + A(j, "run") + ", target folder: " + A(j, "dir");
    }

    public ConverterTaskInfo ConverterGetTaskInfo(ManagedObjectReference _this, ManagedObjectReference task) {
      ConverterServerConversionConversionJobInfo j = Info(Job(State(), task));
      bool ok = j.mostRecentError == null;
      return new ConverterTaskInfo { task = task, key = task.Value, job = j.job, name = "Convert " + j.source + " to " + j.target, progress = ok ? 100 : 0,
        state = ok ? ConverterTaskInfoState.success : ConverterTaskInfoState.error, error = j.mostRecentError };
    }

    /// <summary>
    /// Every job has already finished in this stub, so cancelling always fails with InvalidState
    /// once Job has found the job (an unknown one gives ManagedObjectNotFound); the Converter
    /// server can cancel a task that is still running.
    /// </summary>
    public void ConverterCancelTask(ManagedObjectReference _this) {
      Job(State(), _this);
      throw Fault("The task " + _this.Value + " has already finished and cannot be cancelled.", "InvalidState");
    }
  }
}
