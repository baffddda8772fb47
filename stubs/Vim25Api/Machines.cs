// Stand-in for the vCenter and ESX servers behind the vSphere SDK client: virtual machines kept as .vmx/.vmdk files in
// the datastore folders of this machine, their snapshots (delta disks, .vmsn, .vmsd) and the file and disk operations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Vim25Api {
  public static partial class Inventory {
    static VirtualMachineConfigInfo Cfg(Mo o) { return (VirtualMachineConfigInfo)o["config"]; }
    static VirtualMachineRuntimeInfo Run(Mo vm) { return (VirtualMachineRuntimeInfo)vm["runtime"]; }
    static VirtualMachineSnapshotInfo Snaps(Mo vm) { return (VirtualMachineSnapshotInfo)vm["snapshot"]; }
    static IEnumerable<VirtualDisk> Disks(VirtualMachineConfigInfo c) { return c.hardware.device.OfType<VirtualDisk>(); }
    static string FileOf(VirtualDevice d) { var b = d.backing as VirtualDeviceFileBackingInfo; return b == null ? null : b.fileName; }
    static void SetFile(VirtualDevice d, string f) { ((VirtualDeviceFileBackingInfo)d.backing).fileName = f; }
    static string Ds(string p) { return Regex.Match(p, @"^\s*\[([^\]]*)\]").Groups[1].Value; }
    static string Dir(string p) { var i = p.LastIndexOf('/'); return i < 0 ? "[" + Ds(p) + "]" : p.Substring(0, i); }
    static string Name(string p) { return p.Substring(Math.Max(p.LastIndexOf('/'), p.IndexOf(']')) + 1).Trim(); }
    static string Join(string dir, string name) { return dir.EndsWith("]") ? dir + " " + name : dir + "/" + name; }
    static string Norm(string p) { return p == null ? null : Regex.Replace(p, @"^\s*\[([^\]]*)\]\s*", "[$1] ").TrimEnd('/', ' '); }
    static string Rel(string dir, string p) { return Norm(Dir(p)) == Norm(dir) ? Name(p) : "/vmfs/volumes/" + Ds(p) + "/" + Norm(p).Substring(Ds(p).Length + 3); }
    static string Resolve(string dir, string f) { return f.StartsWith("/vmfs/volumes/") ? Regex.Replace(f, "^/vmfs/volumes/([^/]+)/", "[$1] ") : f.StartsWith("[") ? f : Join(dir, f); }
    static Mo Up(Mo o, string type) { while (o != null && o.Type != type) o = o["parent"] == null ? null : Get((ManagedObjectReference)o["parent"]); return o; }
    static IEnumerable<Mo> Stores(Mo vm) {
      var c = Cfg(vm);
      var files = Disks(c).Select(FileOf).Concat(new[] { c.files.vmPathName }).Select(Ds).ToList();
      return All("Datastore").Where(d => files.Contains((string)d["name"]));
    }
    static VirtualMachineSnapshotTree[] Nodes(Mo vm) { var i = Snaps(vm); return Flat(i == null ? null : i.rootSnapshotList).ToArray(); }
    static IEnumerable<VirtualMachineSnapshotTree> Flat(VirtualMachineSnapshotTree[] l) { return (l ?? new VirtualMachineSnapshotTree[0]).SelectMany(t => new[] { t }.Concat(Flat(t.childSnapshotList))); }

    static string Text(string p) { return File.ReadAllText(LocalPath(p)); }
    static bool IsDesc(string p) { return p.EndsWith(".vmdk") && File.Exists(LocalPath(p)) && File.ReadLines(LocalPath(p)).FirstOrDefault() == "# Disk DescriptorFile"; }
    static long DiskKb(string p) { var m = IsDesc(p) ? Regex.Match(Text(p), @"^RW (\d+)", RegexOptions.Multiline) : Match.Empty; return m.Success ? long.Parse(m.Groups[1].Value) / 2 : 0; }
    static string Parent(string p) { var m = IsDesc(p) ? Regex.Match(Text(p), "parentFileNameHint=\"(.*)\"") : Match.Empty; return m.Success ? Resolve(Dir(p), m.Groups[1].Value) : null; }
    static List<string> Chain(string p) { var l = new List<string>(); for (; p != null && IsDesc(p); p = Parent(p)) l.Insert(0, p); return l; }
    static IEnumerable<string> DiskFiles(string p) { return new[] { p }.Concat(Regex.Matches(Text(p), "^RW \\d+ \\S+ \"(.*)\"", RegexOptions.Multiline).Cast<Match>().Select(m => Join(Dir(p), m.Groups[1].Value))); }

    static void WriteDisk(string p, long kb, string parent, byte[] data) {
      string f = LocalPath(p), ext = Path.GetFileNameWithoutExtension(f) + (parent == null ? "-flat.vmdk" : "-delta.vmdk");
      // The parentCID line has the same value for base and delta disks, while in real VMDK
      // descriptors a child's parentCID repeats its parent's CID.
      File.WriteAllText(f, "# Disk DescriptorFile\nversion=1\nCID=" + Guid.NewGuid().ToString("N").Substring(0, 8) + "\nparentCID=ffffffff\ncreateType=\"" + (parent == null ? "vmfs" : "vmfsSparse") + "\"\n" +
        (parent == null ? "" : "parentFileNameHint=\"" + Rel(Dir(p), parent) + "\"\n") + "\n# Extent description\nRW " + kb * 2 + (parent == null ? " VMFS \"" : " VMFSSPARSE \"") + ext + "\"\n");
      data = data ?? (parent != null ? new byte[4096] : Enumerable.Range(0, (int)kb * 1024).Select(i => (byte)(i % 251)).ToArray());
      File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(f), ext), data);
    }

    static void SetParent(string p, string parent) { File.WriteAllText(LocalPath(p), Regex.Replace(Text(p), "parentFileNameHint=\".*\"", "parentFileNameHint=\"" + Rel(Dir(p), parent) + "\"")); }

    internal static void Delete(string p) {
      var f = LocalPath(p);
      if (Directory.Exists(f)) Directory.Delete(f, true);
      else if (IsDesc(p)) foreach (var x in DiskFiles(p).ToList()) File.Delete(LocalPath(x));
      else if (File.Exists(f)) File.Delete(f);
      else throw Fault("File " + p + " was not found");
    }

    internal static object CopyFiles(string src, string dst, bool move, bool force) {
      string s = LocalPath(src), d = LocalPath(dst);
      if (!File.Exists(s) && !Directory.Exists(s)) throw Fault("File " + src + " was not found");
      if ((File.Exists(d) || Directory.Exists(d)) && !force) throw Fault("Cannot complete the operation because the file or folder " + dst + " already exists");
      Directory.CreateDirectory(Path.GetDirectoryName(d));
      if (Directory.Exists(s)) {
        foreach (var x in Directory.GetDirectories(s, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d + x.Substring(s.Length));
        foreach (var x in Directory.GetFiles(s, "*", SearchOption.AllDirectories)) File.Copy(x, d + x.Substring(s.Length), true);
      }
      else if (IsDesc(src)) {
        string text = Text(src), sb = Path.GetFileNameWithoutExtension(s), db = Path.GetFileNameWithoutExtension(d);
        foreach (var x in DiskFiles(src).Skip(1)) {
          var nx = db + Name(x).Substring(sb.Length);
          File.Copy(LocalPath(x), Path.Combine(Path.GetDirectoryName(d), nx), true);
          text = text.Replace("\"" + Name(x) + "\"", "\"" + nx + "\"");
        }
        File.WriteAllText(d, text);
      }
      else File.Copy(s, d, true);
      if (move) Delete(src);
      return null;
    }

    internal static object DeleteDisk(string p) {
      if (!IsDesc(p)) throw Fault("File " + p + " was not found");
      Delete(p);
      return null;
    }

    internal static object CopyDisk(string src, string dst, bool force) {
      if (!IsDesc(src)) throw Fault("File " + src + " was not found");
      if (File.Exists(LocalPath(dst)) && !force) throw Fault("Cannot complete the operation because the file or folder " + dst + " already exists");
      // Only the base extent at the bottom of the source chain is copied, as a new flat disk of
      // the chain's size, so data held in delta disks is lost. A real virtual disk copy
      // consolidates the whole chain.
      WriteDisk(dst, DiskKb(src), null, File.ReadAllBytes(LocalPath(DiskFiles(Chain(src)[0]).Last())));
      return null;
    }

    internal static void MakeDirectory(string p, bool parents) {
      var f = LocalPath(p);
      if (Directory.Exists(f) || File.Exists(f)) throw Fault("Cannot complete the operation because the file or folder " + p + " already exists");
      if (!parents && !Directory.Exists(Path.GetDirectoryName(f))) throw Fault("File " + Dir(p) + " was not found");
      Directory.CreateDirectory(f);
    }

    internal static HostDatastoreBrowserSearchResults Search(string p, HostDatastoreBrowserSearchSpec spec) {
      var dir = LocalPath(p);
      if (!Directory.Exists(dir)) throw Fault("File " + p + " was not found");
      spec = spec ?? new HostDatastoreBrowserSearchSpec();
      var opt = spec.searchCaseInsensitiveSpecified && !spec.searchCaseInsensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
      var pats = (spec.matchPattern ?? new[] { "*" }).Select(x => "^" + Regex.Escape(x).Replace("\\*", ".*").Replace("\\?", ".") + "$").ToList();
      bool folders = spec.query != null && spec.query.All(q => q is FolderFileQuery), first = spec.sortFoldersFirstSpecified && spec.sortFoldersFirst;
      // like the host's datastore browser, it lists a disk by its descriptor only, not its extents (-flat, -delta, -ctk)
      var files = Directory.GetFileSystemEntries(dir).Where(e => (!folders || Directory.Exists(e)) && !Regex.IsMatch(e, "-(flat|delta|ctk)\\.vmdk$") && pats.Any(x => Regex.IsMatch(Path.GetFileName(e), x, opt)))
        .OrderBy(e => first && !Directory.Exists(e)).ThenBy(e => e, StringComparer.Ordinal)
        .Select(e => new FileInfo { path = Path.GetFileName(e), fileSize = spec.details != null && spec.details.fileSize && File.Exists(e) ? new System.IO.FileInfo(e).Length : 0 }).ToArray();
      // The results hold bare entries with path and size only. The datastore and folderPath fields
      // are left out, and so are the typed entries, such as VmDiskFileInfo, that a real browser
      // returns for matching queries.
      return new HostDatastoreBrowserSearchResults { file = files.Length > 0 ? files : null };
    }

    static string Node(VirtualMachineConfigInfo c, VirtualDevice d) {
      int k = d is VirtualController ? d.key : d.controllerKey;
      var ctl = c.hardware.device.OfType<VirtualController>().FirstOrDefault(x => x.key == k);
      var bus = ctl is VirtualIDEController || ctl == null && k >= 200 && k < 300 ? "ide" : ctl is VirtualSATAController || ctl == null && k >= 15000 ? "sata" : "scsi";
      return bus + (ctl != null ? ctl.busNumber : k % 100) + (d is VirtualController ? "" : ":" + d.unitNumber);
    }

    static List<string> VmxLines(VirtualMachineConfigInfo c) {
      var l = new List<string>();
      Action<string, object> a = (k, v) => l.Add(k + " = \"" + (v + "").Replace("|", "|7C").Replace("\"", "|22").Replace("\n", "|0A") + "\"");
      string dir = Dir(c.files.vmPathName);
      a(".encoding", "UTF-8");
      a("config.version", "8");
      a("virtualHW.version", (c.version ?? "vmx-08").Substring(4).TrimStart('0'));
      a("displayName", c.name);
      a("guestOS", c.guestId);
      a("memsize", c.hardware.memoryMB);
      a("numvcpus", c.hardware.numCPU);
      a("uuid.bios", c.uuid);
      if (c.annotation != null) a("annotation", c.annotation);
      a("ctkEnabled", c.changeTrackingEnabled ? "TRUE" : "FALSE");
      if (c.template) a("templateVM", "TRUE");
      if (c.files.snapshotDirectory != null && Norm(c.files.snapshotDirectory) != Norm(dir)) a("workingDir", Rel(dir, Join(c.files.snapshotDirectory, ".")).TrimEnd('.'));
      int nic = 0;
      foreach (var d in c.hardware.device) {
        var e = d as VirtualEthernetCard;
        var p = e != null ? "ethernet" + nic++ : Node(c, d);
        if (e == null && !(d is VirtualController) && FileOf(d) == null) continue;
        a(p + ".present", "TRUE");
        if (d is VirtualSCSIController) a(p + ".virtualDev", "lsilogic");
        if (e != null) {
          // Every network card is written as vlance and read back as a VirtualPCNet32, and every
          // SCSI controller as lsilogic. A real server keeps the card or controller type, such as
          // E1000 or VMXNET3, that the device spec asks for.
          a(p + ".virtualDev", "vlance");
          a(p + ".networkName", e.backing is VirtualDeviceDeviceBackingInfo ? ((VirtualDeviceDeviceBackingInfo)e.backing).deviceName : "");
          a(p + ".addressType", e.addressType ?? "generated");
        }
        if (d is VirtualCdrom) a(p + ".deviceType", "cdrom-image");
        if (FileOf(d) != null) a(p + ".fileName", Rel(dir, FileOf(d)));
        var b = d.backing as VirtualDiskFlatVer2BackingInfo;
        if (b != null && b.diskMode != null && b.diskMode != "persistent") a(p + ".mode", b.diskMode);
      }
      foreach (var o in c.extraConfig ?? new OptionValue[0]) a(o.key, o.value);
      return l;
    }

    static void WriteVmx(VirtualMachineConfigInfo c) { File.WriteAllLines(LocalPath(c.files.vmPathName), VmxLines(c)); }

    // the key = "value" lines of a .vmx or .vmsd
    static Dictionary<string, string> ReadKeys(string path) {
      var kv = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      foreach (var line in File.ReadAllLines(LocalPath(path))) {
        var m = Regex.Match(line, "^\\s*([^=#]+?)\\s*=\\s*\"(.*)\"\\s*$");
        if (m.Success) kv[m.Groups[1].Value] = m.Groups[2].Value.Replace("|0A", "\n").Replace("|22", "\"").Replace("|7C", "|");
      }
      return kv;
    }

    static VirtualMachineConfigInfo ReadVmx(string path) {
      var kv = ReadKeys(path);
      Func<string, string> v = k => kv.ContainsKey(k) ? kv[k] : null;
      var core = new HashSet<string>(".encoding config.version virtualHW.version displayName guestOS memsize numvcpus uuid.bios annotation ctkEnabled templateVM workingDir".Split(), StringComparer.OrdinalIgnoreCase);
      string dir = Dir(path);
      var dev = new List<VirtualDevice>();
      var extra = new List<OptionValue>();
      int nics = 0, disks = 0;
      foreach (var k in kv.Keys) {
        var m = Regex.Match(k, @"^(scsi|ide|sata|ethernet)(\d+)(?::(\d+))?\.(\w+)$", RegexOptions.IgnoreCase);
        if (!m.Success) {
          if (!core.Contains(k)) extra.Add(new OptionValue { key = k, value = kv[k] });
          continue;
        }
        if (m.Groups[4].Value.ToLower() != "present" || kv[k].ToLower() != "true") continue;
        string bus = m.Groups[1].Value.ToLower(), p = k.Substring(0, k.Length - 8);
        int b = int.Parse(m.Groups[2].Value), ck = (bus == "ide" ? 200 : bus == "sata" ? 15000 : 1000) + b;
        VirtualDevice d;
        if (bus == "ethernet") {
          d = new VirtualPCNet32 { key = 4000 + b, addressType = v(p + ".addressType"), deviceInfo = new Description { label = "Network adapter " + ++nics, summary = v(p + ".networkName") },
            backing = new VirtualEthernetCardNetworkBackingInfo { deviceName = v(p + ".networkName") }, connectable = new VirtualDeviceConnectInfo { startConnected = true, connected = true } };
        }
        else if (!m.Groups[3].Success) {
          var c = bus == "ide" ? new VirtualIDEController() : bus == "sata" ? new VirtualAHCIController() : (VirtualController)new VirtualLsiLogicController { sharedBus = VirtualSCSISharing.noSharing };
          c.busNumber = b;
          c.key = ck;
          c.deviceInfo = new Description { label = bus.ToUpper() + " controller " + b, summary = bus };
          d = c;
        }
        else {
          var f = Resolve(dir, v(p + ".fileName") ?? "");
          var ds = All("Datastore").FirstOrDefault(x => (string)x["name"] == Ds(f));
          d = (v(p + ".deviceType") ?? "").StartsWith("cdrom") ? new VirtualCdrom { backing = new VirtualCdromIsoBackingInfo { fileName = f }, deviceInfo = new Description { label = "CD/DVD drive", summary = f } }
            : (VirtualDevice)new VirtualDisk { capacityInKB = DiskKb(f), deviceInfo = new Description { label = "Hard disk " + ++disks, summary = DiskKb(f) + " KB" },
              backing = new VirtualDiskFlatVer2BackingInfo { fileName = f, diskMode = v(p + ".mode") ?? "persistent", datastore = ds == null ? null : ds.Ref } };
          d.key = (bus == "ide" ? 3000 : bus == "sata" ? 16000 : 2000) + b * 16 + int.Parse(m.Groups[3].Value);
          d.controllerKey = ck;
          d.controllerKeySpecified = true;
          d.unitNumber = int.Parse(m.Groups[3].Value);
          d.unitNumberSpecified = true;
        }
        dev.Add(d);
      }
      var cfg = new VirtualMachineConfigInfo {
        name = v("displayName"), guestId = v("guestOS"), uuid = v("uuid.bios"), version = "vmx-" + (v("virtualHW.version") ?? "8").PadLeft(2, '0'), annotation = v("annotation"),
        template = (v("templateVM") ?? "").ToLower() == "true", changeTrackingEnabled = (v("ctkEnabled") ?? "").ToLower() == "true", extraConfig = extra.ToArray(),
        files = new VirtualMachineFileInfo { vmPathName = path, snapshotDirectory = v("workingDir") != null ? Dir(Resolve(dir, v("workingDir").TrimEnd('/') + "/.")) : dir },
        hardware = new VirtualHardware { memoryMB = int.Parse(v("memsize") ?? "0"), numCPU = int.Parse(v("numvcpus") ?? "1"), device = dev.ToArray() }
      };
      cfg.datastoreUrl = Disks(cfg).Select(FileOf).Concat(new[] { path }).Select(Ds).Distinct().Select(x => new VirtualMachineConfigInfoDatastoreUrlPair { name = x, url = "/vmfs/volumes/" + x }).ToArray();
      ChangeIds(cfg);
      return cfg;
    }

    static void ChangeIds(VirtualMachineConfigInfo c) {
      foreach (var d in Disks(c)) {
        var b = d.backing as VirtualDiskFlatVer2BackingInfo;
        if (b != null) b.changeId = c.changeTrackingEnabled ? (c.uuid ?? "").Replace("-", "").PadRight(8).Substring(0, 8) + " " + d.key + "/" + DateTime.UtcNow.Ticks : null;
      }
    }

    internal static Mo Register(string path, string name, Mo folder, Mo pool, Mo host, bool template = false) {
      if (All("VirtualMachine").Any(x => Norm(Cfg(x).files.vmPathName) == Norm(path))) throw Fault("The specified key, name, or identifier '" + path + "' already exists.");
      if (!File.Exists(LocalPath(path))) throw Fault("File " + path + " was not found");
      var c = ReadVmx(path);
      c.name = name ?? c.name;
      c.template |= template;
      if (folder != null && FindChild(folder, c.name) != null) throw Fault("The name '" + c.name + "' already exists.");
      host = host ?? (pool == null ? All("HostSystem") : Kids(Up(pool, "ClusterComputeResource"), "HostSystem")).First();
      pool = pool ?? Get((ManagedObjectReference)Up(host, "ClusterComputeResource")["resourcePool"]);
      var vm = New("VirtualMachine", "vm-", c.name, folder);
      vm["config"] = c;
      vm["resourcePool"] = pool.Ref;
      if (pool.Type == "VirtualApp") vm["parentVApp"] = pool.Ref;
      vm["runtime"] = new VirtualMachineRuntimeInfo { connectionState = VirtualMachineConnectionState.connected, host = host.Ref, powerState = VirtualMachinePowerState.poweredOff };
      vm["network"] = Refs(All("Network").Where(x => c.hardware.device.Select(d => d.backing).OfType<VirtualDeviceDeviceBackingInfo>().Any(b => b.deviceName == (string)x["name"])));
      ReadVmsd(vm);
      return vm;
    }

    // the snapshot tree that the .vmsd beside a registered VM's .vmx holds, as Save writes it (parents before children);
    // their ids leave the VMs' ids as they are at every start
    static void ReadVmsd(Mo vm) {
      var c = Cfg(vm);
      var f = Regex.Replace(c.files.vmPathName, @"\.vmx$", ".vmsd");
      if (!File.Exists(LocalPath(f))) return;
      var kv = ReadKeys(f);
      Func<string, string> v = k => kv.ContainsKey(k) ? kv[k] : null;
      var nodes = new Dictionary<string, VirtualMachineSnapshotTree>();
      var info = new VirtualMachineSnapshotInfo();
      for (int i = 0; v("snapshot" + i + ".uid") != null; i++) {
        var p = "snapshot" + i + ".";
        var s = Objs[vm.Id + "-snapshot-" + v(p + "uid")] = new Mo { Type = "VirtualMachineSnapshot", Id = vm.Id + "-snapshot-" + v(p + "uid") };
        var sc = Clone(c);
        foreach (var d in Disks(sc))
          foreach (var k in kv.Keys.Where(k => k.StartsWith(p + "disk") && k.EndsWith(".node") && kv[k] == Node(sc, d)))
            SetFile(d, Resolve(Dir(c.files.vmPathName), v(k.Replace(".node", ".fileName"))));
        s["config"] = sc;
        s["vm"] = vm.Ref;
        s["_on"] = false;
        s["_vmsn"] = Join(c.files.snapshotDirectory, v(p + "filename"));
        var node = nodes[v(p + "uid")] = new VirtualMachineSnapshotTree { snapshot = s.Ref, vm = vm.Ref, name = v(p + "displayName"), description = v(p + "description"),
          id = int.Parse(v(p + "uid")), createTime = File.GetLastWriteTime(LocalPath((string)s["_vmsn"])) };
        var up = v(p + "parent") == null ? null : nodes[v(p + "parent")];
        Attach(info, up, node);
      }
      if (nodes.Count == 0) return;
      info.currentSnapshot = nodes.ContainsKey(v("snapshot.current") ?? "") ? nodes[v("snapshot.current")].snapshot : null;
      vm["snapshot"] = info;
      vm["_uid"] = int.Parse(v("snapshot.lastUID"));
    }

    internal static Mo CreateVm(Mo folder, VirtualMachineConfigSpec spec, Mo pool, Mo host) {
      spec = Clone(spec);
      if (FindChild(folder, spec.name) != null) throw Fault("The name '" + spec.name + "' already exists.");
      string dir = "[" + Ds(spec.files.vmPathName) + "] " + spec.name, path = Join(dir, spec.name + ".vmx");
      if (File.Exists(LocalPath(path))) throw Fault("Cannot complete the operation because the file or folder " + path + " already exists");
      Directory.CreateDirectory(LocalPath(dir));
      var c = new VirtualMachineConfigInfo { name = spec.name, guestId = spec.guestId, version = spec.version, annotation = spec.annotation, uuid = Guid.NewGuid().ToString(), extraConfig = spec.extraConfig,
        files = new VirtualMachineFileInfo { vmPathName = path, snapshotDirectory = dir },
        hardware = new VirtualHardware { memoryMB = spec.memoryMBSpecified ? (int)spec.memoryMB : 256, numCPU = spec.numCPUsSpecified ? spec.numCPUs : 1, device = new VirtualDevice[0] } };
      foreach (var d in spec.deviceChange ?? new VirtualDeviceConfigSpec[0]) Device(c, d);
      WriteVmx(c);
      File.WriteAllBytes(LocalPath(Join(dir, spec.name + ".nvram")), new byte[8684]);
      File.WriteAllLines(LocalPath(Join(dir, spec.name + ".vmsd")), new[] { ".encoding = \"UTF-8\"" });
      return Register(path, null, folder, pool, host);
    }

    static void Device(VirtualMachineConfigInfo c, VirtualDeviceConfigSpec s) {
      var l = c.hardware.device.ToList();
      var d = s.device;
      var cur = l.FirstOrDefault(x => x.key == d.key);
      bool file = s.fileOperationSpecified;
      if (!s.operationSpecified || s.operation == VirtualDeviceConfigSpecOperation.add) {
        if (cur != null) d.key = l.Max(x => x.key) + 1;
        if (FileOf(d) != null) {
          if (!d.controllerKeySpecified) d.controllerKey = l.OfType<VirtualController>().First(x => x is VirtualSCSIController == d is VirtualDisk).key;
          if (!d.unitNumberSpecified) d.unitNumber = Enumerable.Range(0, 16).First(u => u != 7 && !l.Any(x => FileOf(x) != null && x.controllerKey == d.controllerKey && x.unitNumber == u));
          d.controllerKeySpecified = d.unitNumberSpecified = true;
        }
        var b = d.backing as VirtualDiskFlatVer2BackingInfo;
        if (b != null && file && s.fileOperation == VirtualDeviceConfigSpecFileOperation.create) {
          var dir = b.fileName.Trim().EndsWith("]") ? "[" + Ds(b.fileName) + "] " + Name(Dir(c.files.vmPathName)) : null;
          for (int i = 0; dir != null; i++) {
            b.fileName = Join(dir, c.name + (i == 0 ? "" : "_" + i) + ".vmdk");
            if (!File.Exists(LocalPath(b.fileName))) dir = null;
          }
          Directory.CreateDirectory(Path.GetDirectoryName(LocalPath(b.fileName)));
          WriteDisk(b.fileName, ((VirtualDisk)d).capacityInKB, null, null);
        }
        else if (b != null && !IsDesc(b.fileName)) throw Fault("File " + b.fileName + " was not found");
        l.Add(d);
      }
      else {
        if (cur == null) throw Fault("Invalid configuration for device '" + d.key + "'.");
        l[l.IndexOf(cur)] = d;
        if (s.operation == VirtualDeviceConfigSpecOperation.remove) {
          l.Remove(d);
          if (file && s.fileOperation == VirtualDeviceConfigSpecFileOperation.destroy && FileOf(cur) != null) Delete(FileOf(cur));
        }
      }
      c.hardware.device = l.ToArray();
    }

    internal static object Reconfig(Mo vm, VirtualMachineConfigSpec s) {
      // Only the fields handled below are applied. Other parts of the spec, such as CPU and memory
      // allocation or hot-add flags, are ignored, while a real server applies them.
      s = Clone(s);
      var c = Cfg(vm);
      if (s.name != null) vm["name"] = c.name = s.name;
      c.annotation = s.annotation ?? c.annotation;
      c.guestId = s.guestId ?? c.guestId;
      c.version = s.version ?? c.version;
      if (s.memoryMBSpecified) c.hardware.memoryMB = (int)s.memoryMB;
      if (s.numCPUsSpecified) c.hardware.numCPU = s.numCPUs;
      if (s.files != null && s.files.snapshotDirectory != null) c.files.snapshotDirectory = Norm(s.files.snapshotDirectory);
      foreach (var o in s.extraConfig ?? new OptionValue[0])
        c.extraConfig = (c.extraConfig ?? new OptionValue[0]).Where(x => x.key != o.key).Concat((o.value + "") != "" ? new[] { o } : new OptionValue[0]).ToArray();
      foreach (var d in s.deviceChange ?? new VirtualDeviceConfigSpec[0]) Device(c, d);
      if (s.changeTrackingEnabledSpecified) {
        c.changeTrackingEnabled = s.changeTrackingEnabled;
        ChangeIds(c);
      }
      WriteVmx(c);
      return null;
    }

    internal static object Power(Mo vm, bool on, ManagedObjectReference host) {
      var r = Run(vm);
      if ((r.powerState == VirtualMachinePowerState.poweredOn) == on) throw Fault("The attempted operation cannot be performed in the current state (" + r.powerState + ").");
      r.powerState = on ? VirtualMachinePowerState.poweredOn : VirtualMachinePowerState.poweredOff;
      r.host = host ?? r.host;
      r.bootTimeSpecified = on;
      r.bootTime = on ? DateTime.Now : default(DateTime);
      return null;
    }

    static GuestInfo Guest(Mo vm) {
      var c = Cfg(vm);
      bool on = Run(vm).powerState == VirtualMachinePowerState.poweredOn;
      Func<string, string> x = k => (c.extraConfig ?? new OptionValue[0]).Where(o => o.key == k).Select(o => o.value as string).FirstOrDefault();
      // Tools status follows only the power state, and the tools version is fixed. The guest's
      // full name and IP come from guestinfo keys in extraConfig, not from running guest tools as
      // on a real server.
      return new GuestInfo { toolsStatus = on ? VirtualMachineToolsStatus.toolsOk : VirtualMachineToolsStatus.toolsNotRunning, toolsVersion = "10240", guestFullName = x("guestinfo.os"), ipAddress = on ? x("guestinfo.ip") : null };
    }

    static VirtualMachineFileLayout Layout(Mo vm) {
      // Only disk and snapshot layouts are filled in, while a real layout also names the config,
      // log and swap files.
      return new VirtualMachineFileLayout {
        disk = Disks(Cfg(vm)).Select(d => new VirtualMachineFileLayoutDiskLayout { key = d.key, diskFile = Chain(FileOf(d)).ToArray() }).ToArray(),
        snapshot = Nodes(vm).Select(t => Get(t.snapshot)).Select(s => new VirtualMachineFileLayoutSnapshotLayout { key = s.Ref, snapshotFile = new[] { (string)s["_vmsn"] }.Concat(Disks(Cfg(s)).Select(FileOf)).ToArray() }).ToArray()
      };
    }

    static void Deltas(Mo vm, VirtualMachineConfigInfo c) {
      int uid = (int)(vm["_uid"] ?? 0) + 1;
      vm["_uid"] = uid;
      foreach (var d in Disks(c)) {
        var f = Join(Cfg(vm).files.snapshotDirectory, Regex.Replace(Name(FileOf(d)), @"(-\d{6})?\.vmdk$", "") + "-" + uid.ToString("D6") + ".vmdk");
        WriteDisk(f, d.capacityInKB, FileOf(d), null);
        SetFile(d, f);
      }
      ChangeIds(c);
    }

    internal static object Snapshot(Mo vm, string name, string description, bool memory) {
      var c = Cfg(vm);
      var info = Snaps(vm) ?? new VirtualMachineSnapshotInfo();
      var s = New("VirtualMachineSnapshot", "snapshot-", null, null);
      s["config"] = Clone(c);
      s["vm"] = vm.Ref;
      s["_on"] = memory && Run(vm).powerState == VirtualMachinePowerState.poweredOn;
      Deltas(vm, c);
      var vmsn = Join(c.files.snapshotDirectory, Name(c.files.vmPathName).Replace(".vmx", "-Snapshot" + vm["_uid"] + ".vmsn"));
      // A memory snapshot writes zero characters into the .vmsn in place of the machine's actual
      // memory contents.
      File.WriteAllLines(LocalPath(vmsn), VmxLines(Cfg(s)).Concat((bool)s["_on"] ? new[] { new string('\0', c.hardware.memoryMB * 64) } : new string[0]));
      s["_vmsn"] = vmsn;
      var node = new VirtualMachineSnapshotTree { snapshot = s.Ref, vm = vm.Ref, name = name, description = description, id = (int)vm["_uid"], createTime = DateTime.Now };
      var cur = Nodes(vm).FirstOrDefault(t => Same(info.currentSnapshot, Get(t.snapshot)));
      Attach(info, cur, node);
      info.currentSnapshot = s.Ref;
      vm["snapshot"] = info;
      Save(vm);
      return s.Ref;
    }

    // puts the node under its parent snapshot, or among the roots when there is none
    static void Attach(VirtualMachineSnapshotInfo info, VirtualMachineSnapshotTree parent, VirtualMachineSnapshotTree node) {
      if (parent != null) parent.childSnapshotList = (parent.childSnapshotList ?? new VirtualMachineSnapshotTree[0]).Concat(new[] { node }).ToArray();
      else info.rootSnapshotList = (info.rootSnapshotList ?? new VirtualMachineSnapshotTree[0]).Concat(new[] { node }).ToArray();
    }

    internal static object RemoveSnapshot(Mo s, bool children) {
      var vm = Get((ManagedObjectReference)s["vm"]);
      var info = Snaps(vm);
      var node = Nodes(vm).First(t => t.snapshot.Value == s.Id);
      if (children) foreach (var k in node.childSnapshotList ?? new VirtualMachineSnapshotTree[0]) RemoveSnapshot(Get(k.snapshot), true);
      var up = Nodes(vm).FirstOrDefault(t => (t.childSnapshotList ?? new VirtualMachineSnapshotTree[0]).Contains(node));
      var rest = (up == null ? info.rootSnapshotList : up.childSnapshotList).Where(t => t != node).Concat(node.childSnapshotList ?? new VirtualMachineSnapshotTree[0]).ToArray();
      if (up == null) info.rootSnapshotList = rest;
      else up.childSnapshotList = rest;
      if (Same(info.currentSnapshot, s)) info.currentSnapshot = up == null ? null : up.snapshot;
      var configs = new[] { Cfg(vm) }.Concat(Nodes(vm).Select(t => Cfg(Get(t.snapshot)))).ToList();
      foreach (var f in Disks(Cfg(s)).Select(FileOf)) {
        var all = configs.SelectMany(c => Disks(c).SelectMany(d => Chain(FileOf(d)))).Distinct().ToList();
        var next = all.Where(x => Norm(Parent(x)) == Norm(f)).ToList();
        if (next.Count == 0 && Parent(f) != null && !all.Select(Norm).Contains(Norm(f))) Delete(f);
        if (next.Count != 1) continue;
        foreach (var x in all.Where(x => Norm(Parent(x)) == Norm(next[0]))) SetParent(x, f);
        foreach (var d in configs.SelectMany(Disks).Where(d => Norm(FileOf(d)) == Norm(next[0]))) SetFile(d, f);
        Delete(next[0]);
      }
      File.Delete(LocalPath((string)s["_vmsn"]));
      Objs.Remove(s.Id);
      if (info.rootSnapshotList.Length == 0) vm.P.Remove("snapshot");
      Save(vm);
      return null;
    }

    internal static object Revert(Mo s, bool suppressPowerOn) {
      var vm = Get((ManagedObjectReference)s["vm"]);
      var kept = Nodes(vm).SelectMany(t => Disks(Cfg(Get(t.snapshot))).SelectMany(d => Chain(FileOf(d)))).Select(Norm).ToList();
      foreach (var f in Disks(Cfg(vm)).SelectMany(d => Chain(FileOf(d)).Where(x => !kept.Contains(Norm(x)))).ToList()) Delete(f);
      var c = Clone(Cfg(s));
      c.files = Cfg(vm).files;
      vm["config"] = c;
      Deltas(vm, c);
      Snaps(vm).currentSnapshot = s.Ref;
      Run(vm).powerState = (bool)s["_on"] && !suppressPowerOn ? VirtualMachinePowerState.poweredOn : VirtualMachinePowerState.poweredOff;
      Save(vm);
      return null;
    }

    static void Save(Mo vm) {
      var c = Cfg(vm);
      var nodes = Nodes(vm);
      var l = new List<string> { ".encoding = \"UTF-8\"" };
      var cur = nodes.FirstOrDefault(t => Same(Snaps(vm).currentSnapshot, Get(t.snapshot)));
      if (nodes.Length > 0) l.Add("snapshot.lastUID = \"" + vm["_uid"] + "\"");
      if (cur != null) l.Add("snapshot.current = \"" + cur.id + "\"");
      for (int i = 0; i < nodes.Length; i++) {
        var s = Get(nodes[i].snapshot);
        var up = nodes.FirstOrDefault(t => (t.childSnapshotList ?? new VirtualMachineSnapshotTree[0]).Contains(nodes[i]));
        var p = "snapshot" + i + ".";
        l.AddRange(new[] { p + "uid = \"" + nodes[i].id + "\"", p + "filename = \"" + Name((string)s["_vmsn"]) + "\"", p + "displayName = \"" + nodes[i].name + "\"",
          p + "description = \"" + nodes[i].description + "\"", p + "numDisks = \"" + Disks(Cfg(s)).Count() + "\"" });
        if (up != null) l.Add(p + "parent = \"" + up.id + "\"");
        var j = 0;
        foreach (var d in Disks(Cfg(s))) l.AddRange(new[] { p + "disk" + j + ".fileName = \"" + Rel(Dir(c.files.vmPathName), FileOf(d)) + "\"", p + "disk" + j++ + ".node = \"" + Node(c, d) + "\"" });
      }
      if (nodes.Length > 0) l.Add("snapshot.numSnapshots = \"" + nodes.Length + "\"");
      File.WriteAllLines(LocalPath(Regex.Replace(c.files.vmPathName, @"\.vmx$", ".vmsd")), l);
      WriteVmx(c);
    }

    internal static object CloneVm(Mo vm, Mo folder, string name, VirtualMachineCloneSpec spec) {
      // The clone spec's snapshot, config and customization, and the location's diskMoveType for
      // linked clones, are ignored. The clone always gets full copies of the current disks, each
      // made by CopyDisk from its base extent.
      var loc = spec.location ?? new VirtualMachineRelocateSpec();
      var ds = loc.datastore != null ? (string)Get(loc.datastore, "Datastore")["name"] : Ds(Cfg(vm).files.vmPathName);
      if (FindChild(folder, name) != null) throw Fault("The name '" + name + "' already exists.");
      var dir = "[" + ds + "] " + name;
      for (int i = 1; Directory.Exists(LocalPath(dir)); i++) dir = "[" + ds + "] " + name + "_" + i;
      Directory.CreateDirectory(LocalPath(dir));
      var c = Clone(Cfg(vm));
      c.name = name;
      c.uuid = Guid.NewGuid().ToString();
      c.template = spec.template;
      c.ftInfo = null;
      c.files = new VirtualMachineFileInfo { vmPathName = Join(dir, name + ".vmx"), snapshotDirectory = dir };
      int k = 0;
      foreach (var d in Disks(c)) {
        var f = Join(dir, name + (k == 0 ? "" : "_" + k) + ".vmdk");
        k++;
        CopyDisk(FileOf(d), f, false);
        SetFile(d, f);
      }
      WriteVmx(c);
      var m = Register(c.files.vmPathName, null, folder, loc.pool == null ? null : Get(loc.pool), Get(loc.host ?? Run(vm).host));
      if (spec.powerOn) Power(m, true, null);
      return m.Ref;
    }

    internal static object Destroy(Mo o) {
      // Files are removed only for a virtual machine. Any other object is dropped on its own, and
      // its children stay with a parent that no longer resolves. Destroying a folder or resource
      // pool on a real server also removes or moves its contents.
      if (o.Type == "VirtualMachine") {
        if (Run(o).powerState == VirtualMachinePowerState.poweredOn) throw Fault("The attempted operation cannot be performed in the current state (poweredOn).");
        var c = Cfg(o);
        var l = Layout(o);
        foreach (var f in l.disk.SelectMany(d => d.diskFile).Concat(l.snapshot.SelectMany(s => s.snapshotFile.Take(1))).Concat(new[] { ".vmx", ".vmsd", ".nvram" }.Select(x => Regex.Replace(c.files.vmPathName, @"\.vmx$", x))))
          if (File.Exists(LocalPath(f))) Delete(f);
        foreach (var t in Nodes(o)) Objs.Remove(t.snapshot.Value);
        var dir = LocalPath(Dir(c.files.vmPathName));
        if (Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any()) Directory.Delete(dir);
      }
      Objs.Remove(o.Id);
      return null;
    }

    internal static ManagedObjectReference FindVm(string path) {
      var v = All("VirtualMachine").FirstOrDefault(x => Norm(Cfg(x).files.vmPathName) == Norm(path));
      return v == null ? null : v.Ref;
    }

    internal static void Unregister(Mo vm) {
      if (Run(vm).powerState == VirtualMachinePowerState.poweredOn) throw Fault("The attempted operation cannot be performed in the current state (poweredOn).");
      foreach (var t in Nodes(vm)) Objs.Remove(t.snapshot.Value);
      Objs.Remove(vm.Id);
    }

    internal static object Drs(Mo cl, ComputeResourceConfigSpec spec, bool modify) {
      // Only drsVmConfigSpec entries are applied, and the rest of the spec, such as drsConfig, is
      // ignored. With modify false, only the per-VM entries are cleared, instead of the whole
      // cluster configuration being replaced as on a real server.
      var x = cl["configurationEx"] as ClusterConfigInfoEx;
      var s = spec as ClusterConfigSpecEx;
      if (x == null || s == null) throw Fault("A specified parameter was not correct: spec");
      var l = modify ? (x.drsVmConfig ?? new ClusterDrsVmConfigInfo[0]).ToList() : new List<ClusterDrsVmConfigInfo>();
      foreach (var d in s.drsVmConfigSpec ?? new ClusterDrsVmConfigSpec[0]) {
        Get(d.info.key, "VirtualMachine");
        l.RemoveAll(i => i.key.Value == d.info.key.Value);
        l.Add(Clone(d.info));
      }
      x.drsVmConfig = l.ToArray();
      return null;
    }

    internal static object Secondary(Mo vm, ManagedObjectReference host) {
      var c = Cfg(vm);
      if (c.ftInfo != null) throw Fault("The virtual machine is already protected by fault tolerance.");
      // The secondary exists only in the inventory and has no files of its own. Its runtime, power
      // state included, is copied from the primary at this moment and does not follow it
      // afterwards.
      var s = New("VirtualMachine", "vm-", c.name, null);
      foreach (var k in new[] { "parent", "resourcePool", "network", "runtime" }) s[k] = Clone(vm[k]);
      s["config"] = Clone(c);
      Cfg(s).ftInfo = new FaultToleranceConfigInfo { role = 2 };
      Run(s).host = host ?? All("HostSystem").Select(h => h.Ref).First(h => h.Value != Run(vm).host.Value);
      c.ftInfo = new FaultTolerancePrimaryConfigInfo { role = 1, secondaries = new[] { s.Ref } };
      return s.Ref;
    }

    internal static object FtOff(Mo vm) {
      var ft = Cfg(vm).ftInfo as FaultTolerancePrimaryConfigInfo;
      if (ft == null) throw Fault("The virtual machine is not protected by fault tolerance.");
      foreach (var s in ft.secondaries) Objs.Remove(s.Value);
      Cfg(vm).ftInfo = null;
      return null;
    }
  }
}
