// Stand-in for the vCenter and ESX servers behind the vSphere SDK client: one inventory per process, loaded from
// vim25api.xml beside this assembly; datastores are folders under $VIM25API_DATASTORES (else the data file's root).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Xml;

namespace Vim25Api {
  class Mo {
    public string Type, Id;
    public Dictionary<string, object> P = new Dictionary<string, object>();
    public ManagedObjectReference Ref { get { return new ManagedObjectReference { type = Type, Value = Id }; } }
    public object this[string k] { get { object v; return P.TryGetValue(k, out v) ? v : null; } set { P[k] = value; } }
  }

  class Server { public string Address, User, Password; public Mo Host; }

  public static partial class Inventory {
    internal static readonly object L = new object();
    internal static readonly Dictionary<string, Mo> Objs = new Dictionary<string, Mo>();
    internal static readonly List<Server> Servers = new List<Server>();
    internal static readonly Dictionary<string, UserSession> Sessions = new Dictionary<string, UserSession>();
    internal static readonly HashSet<string> Closed = new HashSet<string>();
    internal static readonly Dictionary<string, Extension> Exts = new Dictionary<string, Extension>();
    internal static readonly List<CustomFieldDef> Defs = new List<CustomFieldDef>();
    internal static string Root, Version;
    internal static Mo RootFolder;
    static int n;

    static Inventory() {
      var x = new XmlDocument();
      x.Load(Path.Combine(Path.GetDirectoryName(typeof(Inventory).Assembly.Location), "vim25api.xml"));
      var vc = x.DocumentElement;
      Root = Environment.GetEnvironmentVariable("VIM25API_DATASTORES") ?? vc.GetAttribute("datastores");
      Version = vc.GetAttribute("version");
      Servers.Add(new Server { Address = vc.GetAttribute("address"), User = vc.GetAttribute("user"), Password = vc.GetAttribute("password") });
      foreach (var t in "PropertyCollector SearchIndex SessionManager TaskManager ExtensionManager FileManager VirtualDiskManager CustomFieldsManager".Split())
        Objs[t] = new Mo { Type = t, Id = t };
      RootFolder = New("Folder", "group-d", "Datacenters", null);
      foreach (XmlElement d in vc.SelectNodes("datacenter")) {
        var dc = New("Datacenter", "datacenter-", d.GetAttribute("name"), RootFolder);
        var vmFolder = New("Folder", "group-v", "vm", dc);
        var hostFolder = New("Folder", "group-h", "host", dc);
        // Each datacenter gets only a vm folder and a host folder. Datastores and networks become
        // direct children of the datacenter, whereas vSphere keeps them under folders reached
        // through the datacenter's datastoreFolder and networkFolder properties.
        dc["vmFolder"] = vmFolder.Ref;
        dc["hostFolder"] = hostFolder.Ref;
        var nets = d.SelectNodes("network").Cast<XmlElement>().Select(e => New("Network", "network-", e.GetAttribute("name"), dc).Ref).ToArray();
        dc["network"] = nets;
        foreach (XmlElement e in d.SelectNodes("datastore")) {
          var ds = New("Datastore", "datastore-", e.GetAttribute("name"), dc);
          ds["_capacity"] = long.Parse(e.GetAttribute("capacityMB")) << 20;
          ds["browser"] = New("HostDatastoreBrowser", "datastoreBrowser-", null, null).Ref;
          Directory.CreateDirectory(Path.Combine(Root, e.GetAttribute("name")));
        }
        foreach (XmlElement c in d.SelectNodes("cluster")) {
          var cl = New("ClusterComputeResource", "domain-c", c.GetAttribute("name"), hostFolder);
          cl["configurationEx"] = new ClusterConfigInfoEx { drsConfig = new ClusterDrsConfigInfo { enabled = c.GetAttribute("drs") == "true" } };
          cl["resourcePool"] = New("ResourcePool", "resgroup-", "Resources", cl).Ref;
          foreach (XmlElement h in c.SelectNodes("host")) {
            var hs = New("HostSystem", "host-", h.GetAttribute("name"), cl);
            var v = h.GetAttribute("version");
            hs["config"] = new HostConfigInfo {
              product = new AboutInfo { name = "ESXi", fullName = "ESXi " + v, version = v, apiType = "HostAgent", apiVersion = Api(v) },
              network = new HostNetworkInfo { vnic = new[] { new HostVirtualNic { port = "vmk0", spec = new HostVirtualNicSpec { ip = new HostIpConfig { ipAddress = h.GetAttribute("address") } } } } }
            };
            hs["runtime"] = new HostRuntimeInfo { connectionState = HostSystemConnectionState.connected, powerState = HostSystemPowerState.poweredOn };
            hs["network"] = nets;
            Servers.Add(new Server { Address = h.GetAttribute("address"), User = h.GetAttribute("user"), Password = h.GetAttribute("password"), Host = hs });
          }
        }
        foreach (XmlElement e in d.SelectNodes("vm")) {
          string name = e.GetAttribute("name"), vmx = "[" + e.GetAttribute("datastore") + "] " + name + "/" + name + ".vmx";
          var vm = File.Exists(LocalPath(vmx)) ? Get(RegisterVm(vmx, e.GetAttribute("host"))) : Get(AddVm(name, e.GetAttribute("datastore"), e.GetAttribute("host"),
            int.Parse(e.GetAttribute("memoryMB")), int.Parse(e.GetAttribute("cpus")), e.GetAttribute("guest"), e.GetAttribute("disksKB").Split().Select(long.Parse).ToArray(),
            new[] { new OptionValue { key = "guestinfo.ip", value = e.GetAttribute("ip") }, new OptionValue { key = "guestinfo.os", value = e.GetAttribute("os") } }));
          if (e.GetAttribute("power") == "poweredOn") Power(vm, true, null);
        }
        foreach (XmlElement e in d.SelectNodes("vm[@folder]"))
          Get(FindChild(VmFolder(), e.GetAttribute("name")))["parent"] = FindChild(VmFolder(), e.GetAttribute("folder")) ?? Child(VmFolder(), "Folder", e.GetAttribute("folder")).Ref;
      }
      FileServer.Start(Servers.Select(s => s.Address));
    }

    static string Api(string v) { return string.Join(".", v.Split('.').Take(2)); }

    /// <summary>Hook for other stand-ins: the file on this machine that a datastore path "[ds] dir/file" names.</summary>
    public static string LocalPath(string datastorePath) {
      var m = Regex.Match(datastorePath ?? "", @"^\s*\[([^\]]*)\]\s*(.*)$");
      lock (L)
        if (!m.Success || !All("Datastore").Any(d => (string)d["name"] == m.Groups[1].Value)) throw Fault("Invalid datastore path '" + datastorePath + "'.");
      return Path.Combine(Root, m.Groups[1].Value, m.Groups[2].Value.Trim('/'));
    }

    /// <summary>Hook for other stand-ins: registers the VM of an existing .vmx in the VM folder, on the named host (or the first one).</summary>
    public static ManagedObjectReference RegisterVm(string vmxPath, string host) {
      lock (L) return Register(vmxPath, null, VmFolder(), null, HostNamed(host)).Ref;
    }

    /// <summary>Hook for other stand-ins: writes a new VM (.vmx, disks) on a datastore and registers it, as CreateVM_Task does.</summary>
    public static ManagedObjectReference AddVm(string name, string datastore, string host, int memoryMB, int numCPUs, string guestId, long[] disksKB, OptionValue[] extraConfig) {
      lock (L) {
        var net = new VirtualEthernetCardNetworkBackingInfo { deviceName = (string)All("Network").Select(o => o["name"]).FirstOrDefault() };
        var dev = new[] { Add(new VirtualLsiLogicController { sharedBus = VirtualSCSISharing.noSharing }, false), Add(new VirtualPCNet32 { addressType = "generated", backing = net }, false) }
          .Concat(disksKB.Select(kb => Add(new VirtualDisk { capacityInKB = kb, backing = new VirtualDiskFlatVer2BackingInfo { fileName = "[" + datastore + "]", diskMode = "persistent" } }, true)));
        var spec = new VirtualMachineConfigSpec { name = name, guestId = guestId, memoryMB = memoryMB, memoryMBSpecified = true, numCPUs = numCPUs, numCPUsSpecified = true,
          version = "vmx-08", extraConfig = extraConfig, files = new VirtualMachineFileInfo { vmPathName = "[" + datastore + "]" }, deviceChange = dev.ToArray() };
        var h = HostNamed(host);
        return CreateVm(VmFolder(), spec, Get((ManagedObjectReference)Up(h, "ClusterComputeResource")["resourcePool"]), h).Ref;
      }
    }

    internal static Mo VmFolder() { return All("Folder").First(f => (string)f["name"] == "vm"); }

    static VirtualDeviceConfigSpec Add(VirtualDevice d, bool create) {
      return new VirtualDeviceConfigSpec { operation = VirtualDeviceConfigSpecOperation.add, operationSpecified = true, device = d,
        fileOperation = VirtualDeviceConfigSpecFileOperation.create, fileOperationSpecified = create };
    }

    static Mo HostNamed(string name) { return All("HostSystem").FirstOrDefault(h => (string)h["name"] == name) ?? All("HostSystem").First(); }

    /// <summary>
    /// Faults here are plain SOAP server faults with a message and no detail element. A client
    /// therefore cannot read a fault type, as it can with a real server, whose fault detail names a
    /// typed MethodFault subclass.
    /// </summary>
    internal static Exception Fault(string msg) { return new SoapException(msg, SoapException.ServerFaultCode); }

    internal static T Clone<T>(T o) {
      if (o == null) return o;
      var f = new BinaryFormatter();
      var m = new MemoryStream();
      f.Serialize(m, o);
      m.Position = 0;
      return (T)f.Deserialize(m);
    }

    internal static Mo New(string type, string prefix, string name, Mo parent) {
      var o = new Mo { Type = type, Id = prefix + (++n) };
      if (name != null) o["name"] = name;
      if (parent != null) o["parent"] = parent.Ref;
      return Objs[o.Id] = o;
    }

    internal static Mo Get(ManagedObjectReference r, params string[] types) {
      Mo o;
      if (r == null || !Objs.TryGetValue(r.Value ?? "", out o) || types.Length > 0 && !types.Any(t => Is(o.Type, t)))
        throw Fault("The object '" + (r == null ? "null" : r.type + ":" + r.Value) + "' has already been deleted or has not been completely created");
      return o;
    }

    internal static bool Is(string type, string t) {
      return type == t || t == "ManagedEntity" || t == "ComputeResource" && type == "ClusterComputeResource" || t == "ResourcePool" && type == "VirtualApp";
    }
    internal static IEnumerable<Mo> All(string type) { return Objs.Values.Where(o => o.Type == type).ToList(); }
    internal static bool Same(object r, Mo o) { return r is ManagedObjectReference && ((ManagedObjectReference)r).Value == o.Id; }
    internal static IEnumerable<Mo> Kids(Mo o, string type = null) { return Objs.Values.Where(k => Same(k["parent"], o) && (type == null || k.Type == type)).ToList(); }
    static ManagedObjectReference[] Refs(IEnumerable<Mo> l) { return l.Select(o => o.Ref).ToArray(); }

    static readonly Dictionary<string, string> Calc = new Dictionary<string, string> {
      { "Folder", "childEntity" }, { "Datacenter", "datastore" }, { "ClusterComputeResource", "host" }, { "ResourcePool", "resourcePool vm childConfiguration" },
      { "VirtualApp", "resourcePool vm childConfiguration summary" },
      { "HostSystem", "vm datastore" }, { "Datastore", "summary info host vm" }, { "VirtualMachine", "layout datastore guest summary" },
      { "TaskManager", "recentTask" }, { "SessionManager", "sessionList" }, { "ExtensionManager", "extensionList" }, { "CustomFieldsManager", "field" } };

    internal static IEnumerable<string> Names(Mo o) {
      string c;
      return o.P.Keys.Where(k => k[0] != '_').Concat(Calc.TryGetValue(o.Type, out c) ? c.Split() : new string[0]).Concat(o["name"] != null ? new[] { "availableField" } : new string[0]);
    }

    internal static object Prop(Mo o, string path) {
      var parts = path.Split('.');
      object v = Prop1(o, parts[0]);
      foreach (var p in parts.Skip(1)) v = v == null ? null : v.GetType().GetField(p).GetValue(v);
      return v;
    }

    static object Prop1(Mo o, string n) {
      var t = o.Type;
      var vms = All("VirtualMachine");
      switch (n) {
        case "childEntity": if (t == "Folder") return Refs(Objs.Values.Where(k => Same(k["parent"], o) || Same(k["parentFolder"], o)).ToList()); break;
        case "resourcePool": if (Is(t, "ResourcePool")) return Refs(Kids(o).Where(k => Is(k.Type, "ResourcePool"))); break;
        case "childConfiguration": if (Is(t, "ResourcePool")) return Kids(o).Where(k => Is(k.Type, "ResourcePool")).Select(k => Clone((ResourceConfigSpec)k["_spec"]) ?? new ResourceConfigSpec()).ToArray(); break;
        case "host":
          if (t == "ClusterComputeResource") return Refs(Kids(o, "HostSystem"));
          // Every host is listed as mounting this datastore, and a host's datastore property below
          // lists every datastore in the inventory. A real server reports only the actual mounts,
          // with mount info, which these entries lack.
          if (t == "Datastore") return All("HostSystem").Select(h => new DatastoreHostMount { key = h.Ref }).ToArray();
          break;
        case "vm":
          if (Is(t, "ResourcePool")) return Refs(vms.Where(v => Same(v["resourcePool"], o)));
          if (t == "HostSystem") return Refs(vms.Where(v => Same(Run(v).host, o)));
          if (t == "Datastore") return Refs(vms.Where(v => Stores(v).Contains(o)));
          break;
        case "datastore":
          if (t == "Datacenter") return Refs(Kids(o, "Datastore"));
          if (t == "HostSystem") return Refs(All("Datastore"));
          if (t == "VirtualMachine") return Refs(Stores(o));
          break;
        case "summary":
          // A virtual machine's summary is an empty object here, whereas a real server fills in
          // its config, runtime and guest parts.
          if (t == "VirtualMachine") return new VirtualMachineSummary();
          if (t == "VirtualApp") return new VirtualAppSummary();
          // The URL is built from the datastore's name where a real server uses the volume's
          // identifier. The accessible and type fields of a real summary are left unset.
          if (t == "Datastore") return new DatastoreSummary { name = (string)o["name"], url = "ds:///vmfs/volumes/" + o["name"] + "/", capacity = (long)o["_capacity"], freeSpace = Free(o) };
          break;
        case "info": if (t == "Datastore") return new DatastoreInfo { freeSpace = Free(o), maxFileSize = (long)o["_capacity"] }; break;
        case "layout": if (t == "VirtualMachine") return Layout(o); break;
        case "guest": if (t == "VirtualMachine") return Guest(o); break;
        case "recentTask": if (t == "TaskManager") return Refs(All("Task").OrderBy(k => int.Parse(k.Id.Substring(5))).Reverse().Take(50)); break;
        case "sessionList": if (t == "SessionManager") return Sessions.Values.ToArray(); break;
        case "extensionList": if (t == "ExtensionManager") return Exts.Values.ToArray(); break;
        case "field": if (t == "CustomFieldsManager") return Defs.ToArray(); break;
        case "availableField": return Defs.Where(d => d.managedObjectType == null || Is(t, d.managedObjectType)).ToArray();
      }
      // A name that neither the switch nor the object's properties hold gives null, and Retrieve
      // then drops it from the result. A real property collector answers an unknown path with an
      // InvalidProperty fault.
      return o[n];
    }

    static long Free(Mo ds) {
      var dir = Path.Combine(Root, (string)ds["name"]);
      return (long)ds["_capacity"] - Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Sum(f => new System.IO.FileInfo(f).Length);
    }

    internal static ObjectContent[] Retrieve(PropertyFilterSpec[] specSet) {
      var res = new List<ObjectContent>();
      foreach (var spec in specSet) {
        var named = new Dictionary<string, TraversalSpec>();
        var done = new HashSet<string>();
        Action<SelectionSpec[]> collect = null;
        collect = ss => { foreach (var t in (ss ?? new SelectionSpec[0]).OfType<TraversalSpec>()) if (t.name == null || !named.ContainsKey(t.name)) { if (t.name != null) named[t.name] = t; collect(t.selectSet); } };
        foreach (var os in spec.objectSet) collect(os.selectSet);
        Action<Mo, bool, SelectionSpec[]> walk = null;
        walk = (o, report, ss) => {
          var ps = spec.propSet.Where(p => Is(o.Type, p.type)).ToList();
          if (report && ps.Count > 0 && done.Add(o.Id)) {
            var props = ps.SelectMany(p => p.all ? Names(o) : p.pathSet ?? new string[0]).Distinct()
              .Select(k => new DynamicProperty { name = k, val = Prop(o, k) }).Where(p => p.val != null).ToArray();
            res.Add(new ObjectContent { obj = o.Ref, propSet = props.Length > 0 ? props : null });
          }
          foreach (var s in ss ?? new SelectionSpec[0]) {
            TraversalSpec t = s as TraversalSpec;
            if (t == null && (s.name == null || !named.TryGetValue(s.name, out t))) continue;
            if (!Is(o.Type, t.type) || !done.Add(o.Id + " " + t.GetHashCode())) continue;
            var v = Prop(o, t.path);
            foreach (var r in v as ManagedObjectReference[] ?? (v is ManagedObjectReference ? new[] { (ManagedObjectReference)v } : new ManagedObjectReference[0]))
              if (Objs.ContainsKey(r.Value)) walk(Objs[r.Value], !t.skip, t.selectSet);
          }
        };
        foreach (var os in spec.objectSet) walk(Get(os.obj), !os.skip, os.selectSet);
      }
      return Clone(res.ToArray());
    }

    internal static ServiceContent Content(Server s) {
      Func<string, ManagedObjectReference> r = k => Objs[k].Ref;
      // Only these managers are filled in. The other managers of a real service content, such as
      // the view, authorization and performance managers, stay null.
      return new ServiceContent {
        about = s.Host != null ? Clone(((HostConfigInfo)s.Host["config"]).product) : new AboutInfo { name = "VirtualCenter", fullName = "vCenter Server " + Version, version = Version, apiType = "VirtualCenter", apiVersion = Api(Version) },
        rootFolder = RootFolder.Ref, propertyCollector = r("PropertyCollector"), searchIndex = r("SearchIndex"), sessionManager = r("SessionManager"), taskManager = r("TaskManager"),
        extensionManager = r("ExtensionManager"), fileManager = r("FileManager"), virtualDiskManager = r("VirtualDiskManager"), customFieldsManager = r("CustomFieldsManager")
      };
    }

    internal static Server ServerAt(string url) {
      Uri u;
      var s = Uri.TryCreate(url ?? "", UriKind.Absolute, out u) ? Servers.FirstOrDefault(x => x.Address == u.Host) : null;
      if (s == null) throw new WebException("Unable to connect to the remote server", WebExceptionStatus.ConnectFailure);
      return s;
    }

    internal static UserSession Login(VimBinding b, Server s, string user, string password) {
      if (user != s.User || password != s.Password) throw Fault("Cannot complete login due to an incorrect user name or password.");
      var id = Guid.NewGuid().ToString("N");
      // The session holds only its key and user name, while a real UserSession also carries fields
      // such as the full name and the login time.
      var u = new UserSession { key = id + "." + Sig(id, s), userName = user };
      Sessions[u.key] = u;
      // The cookie is named vim_session, whereas real vSphere servers name their session cookie
      // vmware_soap_session.
      if (b.CookieContainer != null) b.CookieContainer.Add(new Uri(b.Url), new Cookie("vim_session", u.key, "/"));
      return Clone(u);
    }

    internal static string Session(VimBinding b, Server s) {
      var c = b.CookieContainer == null ? null : b.CookieContainer.GetCookies(new Uri(b.Url))["vim_session"];
      if (c == null || !Valid(c.Value, s.Address)) throw Fault("The session is not authenticated.");
      return c.Value;
    }

    internal static bool HasDatacenter(string name) {
      lock (L) return All("Datacenter").Any(d => (string)d["name"] == name);
    }

    // A session key carries a signature made from the server's data, so that the file server of another process on the
    // same data file accepts it too; keys logged out here are refused.
    static string Sig(string id, Server s) {
      return BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(id + s.Address + s.User + s.Password))).Replace("-", "").Substring(0, 16);
    }

    internal static bool Valid(string key, string address) {
      lock (L) {
        var s = Servers.FirstOrDefault(x => x.Address == address);
        var i = (key ?? "").IndexOf('.');
        return s != null && i > 0 && !Closed.Contains(key) && key.Substring(i + 1) == Sig(key.Substring(0, i), s);
      }
    }

    internal static void Logout(string key) {
      Sessions.Remove(key);
      Closed.Add(key);
    }

    /// <summary>
    /// The work runs synchronously before the reference is returned, so the task is already in
    /// success or error with full progress. A real server returns a queued or running task that
    /// finishes later. Any exception becomes a bare MethodFault carrying only the message, not the
    /// specific fault a real task reports.
    /// </summary>
    internal static ManagedObjectReference Task(ManagedObjectReference entity, string op, Func<object> f) {
      var t = New("Task", "task-", null, null);
      var i = new TaskInfo { key = t.Id, task = t.Ref, name = op, descriptionId = entity.type + "." + char.ToLower(op[0]) + op.Substring(1).Replace("_Task", ""),
        entity = entity, state = TaskInfoState.success, progress = 100 };
      t["info"] = i;
      try {
        i.result = f();
      }
      catch (Exception e) {
        i.state = TaskInfoState.error;
        i.error = new LocalizedMethodFault { fault = new MethodFault(), localizedMessage = e.Message };
      }
      return t.Ref;
    }

    internal static TaskInfo Info(ManagedObjectReference task) { return (TaskInfo)Get(task, "Task")["info"]; }

    internal static TaskInfo CreateTask(ManagedObjectReference obj, string taskTypeId, bool cancelable) {
      var t = New("Task", "task-", null, null);
      t["info"] = new TaskInfo { key = t.Id, task = t.Ref, name = taskTypeId, descriptionId = taskTypeId, entity = obj, state = TaskInfoState.queued, cancelable = cancelable };
      return Clone((TaskInfo)t["info"]);
    }

    internal static Mo Child(Mo parent, string type, string name) {
      if (FindChild(parent, name) != null) throw Fault("The name '" + name + "' already exists.");
      return New(type, type == "Folder" ? parent.Id.Substring(0, 7) : type == "VirtualApp" ? "resgroup-v" : "resgroup-", name, parent);
    }

    internal static Mo Pool(Mo parent, string type, string name, ResourceConfigSpec spec, Mo folder) {
      var p = Child(parent, type, name);
      p["_spec"] = Clone(spec);
      if (folder == null) return p;
      p["parentFolder"] = folder.Ref;
      p["vAppConfig"] = new VAppConfigInfo();
      return p;
    }

    internal static ManagedObjectReference FindChild(Mo o, string name) {
      var k = Kids(o).FirstOrDefault(x => (string)x["name"] == name);
      return k == null ? null : k.Ref;
    }

    internal static ManagedObjectReference FindByPath(string path) {
      Mo o = RootFolder;
      foreach (var p in path.Split('/')) {
        var r = o.Type == "Datacenter" ? new[] { "vmFolder", "hostFolder" }.Select(k => Get((ManagedObjectReference)o[k])).FirstOrDefault(f => (string)f["name"] == p) : null;
        var m = r != null ? r.Ref : FindChild(o, p);
        if (m == null) return null;
        o = Get(m);
      }
      return o.Ref;
    }

    internal static CustomFieldDef CustomField(string name, string moType) {
      if (Defs.Any(d => d.name == name && d.managedObjectType == moType)) throw Fault("The name '" + name + "' already exists.");
      Defs.Add(new CustomFieldDef { key = Defs.Count + 100, name = name, managedObjectType = moType });
      return Clone(Defs.Last());
    }

    internal static void SetField(Mo o, int key, string value) {
      if (!Defs.Any(d => d.key == key)) throw Fault("A specified parameter was not correct: key");
      o["customValue"] = ((CustomFieldValue[])o["customValue"] ?? new CustomFieldValue[0]).Where(v => v.key != key)
        .Concat(new[] { new CustomFieldStringValue { key = key, value = value } }).ToArray();
    }
  }
}
