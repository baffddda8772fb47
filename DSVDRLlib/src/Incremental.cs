using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// Incremental backup of one VM onto its backup VM (the target, registered from the container
    /// of its last full backup). The target holds the protection snapshot over that full backup,
    /// and the container's delta log the changeId each source disk had when the target got its
    /// state. A run compares each changed disk, as frozen by the source's backup snapshot, with the
    /// target's disk block by block and writes the differing blocks into the image of the file the
    /// target disk now writes to (FastMode), or into temp files that HandleGeneration turns into a
    /// new generation snapshot. A disk's data is the extent its descriptor names; a fresh delta
    /// holds no image yet, the image under it is the target's base file.
    /// </summary>
    public class Incremental : LVDRVcCom
    {
        public const string PROTECTION_SNAPSHOT = "Local DS-VDR Protection";
        public const string DELTA_LOG = "dsvdr_delta.log";
        public const string GENERATION_PREFIX = "Incr-";
        const int BLOCK = 64 * 1024;

        VirtualMachine vm, target;
        string sourceIp, targetIp, sourceUser, sourcePwd, targetUser, targetPwd, container, dcName, tmpDir;
        List<Disk> disks, targetDisks;
        Dictionary<Disk, string> images = new Dictionary<Disk, string>();
        ManagedObjectReference dcMor;
        VimBinding src, tgt;

        public bool FastMode { get; set; }
        /// <summary>The target's current state lies over its protection snapshot (set by InitTarget).</summary>
        public bool SnapshotChainValid { get; private set; }

        /// <summary>Without host logins (null) the data goes through the vCenter session.</summary>
        public Incremental(string timestamp, VirtualMachine vm, string sourceIp, string targetIp, HostSystem sourceHost, HostSystem targetHost,
                           DataProvider dp, string backupGroup, List<Disk> disks, string fullLogPath, string fullLogPathTemp, string sourceUser, string sourcePwd,
                           string targetUser, string targetPwd, ManagedObjectReference dcMor, VimBinding vCenter)
        {
            mainTimestamp = timestamp; this.vm = vm; this.sourceIp = sourceIp; this.targetIp = targetIp;
            this.dp = dp; _backupGroup = backupGroup; this.disks = disks; _fullLogPath = fullLogPath; _fullLogPathTemp = fullLogPathTemp;
            this.sourceUser = sourceUser; this.sourcePwd = sourcePwd; this.targetUser = targetUser; this.targetPwd = targetPwd; this.dcMor = dcMor; _service = vCenter;
            tmpDir = Path.Combine(Path.GetTempPath(), "lvdr_incb_" + backupGroup + "_" + vm.Value + "_" + timestamp) + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Opens the sessions the data is read and written through, checks that the proxy answers,
        /// and takes each disk's source file from the source VM's current (backup) snapshot, as the
        /// full export does; without a snapshot the disk's first file.
        /// </summary>
        public bool InitSource(string proxyIp)
        {
            try
            {
                if (!string.IsNullOrEmpty(proxyIp) && !PrintPingStats(vm, proxyIp))
                {
                    WriteToLog(vm, "ERROR: Proxy " + proxyIp + " does not answer.", LOGLEVEL_TWO);
                    return false;
                }
                src = sourceUser == null ? _service : HostSession(sourceIp, sourceUser, sourcePwd);
                tgt = targetUser == null ? _service : HostSession(targetIp, targetUser, targetPwd);
                dcName = (string)GetProperties(vm, dcMor, new[] { "name" })[0];
                Directory.CreateDirectory(tmpDir);
                VirtualMachineSnapshotInfo snap = (VirtualMachineSnapshotInfo)GetProperties(vm, VirtualMachine.GetMOref(vm.Value), new[] { "snapshot" })[0];
                VirtualDevice[] frozen = snap == null || snap.currentSnapshot == null ? new VirtualDevice[0]
                                         : ((VirtualMachineConfigInfo)GetProperties(vm, snap.currentSnapshot, new[] { "config" })[0]).hardware.device;
                foreach (Disk d in disks)
                {
                    VirtualDiskFlatVer2BackingInfo b = frozen.Where(x => x is VirtualDisk && x.key == d.Key).Select(x => x.backing).FirstOrDefault() as VirtualDiskFlatVer2BackingInfo;
                    d.baseFileSource = b != null ? b.fileName : d.DiskFiles[0];
                    WriteToLog(vm, "incB source of " + d.Label + ": " + d.baseFileSource + " via " + src.Url, LOGLEVEL_THREE);
                }
                return true;
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Incremental InitSource failed: " + e, LOGLEVEL_THREE);
                return false;
            }
        }

        /// <summary>
        /// Reads the target's disks and snapshots and matches each source disk with the target disk
        /// on the same controller slot; latestFile is the file the target disk now writes to. The VM's
        /// Timestamp becomes that of the target's container, which this run's success mark goes into.
        /// </summary>
        public bool InitTarget(VirtualMachine targetVm)
        {
            if (targetVm == null) return false;
            try
            {
                target = GetVirtualMachine(targetVm);
                container = target.Config.files.vmPathName.Substring(0, target.Config.files.vmPathName.LastIndexOf("/") + 1);
                Match stamp = Regex.Match(container, timestampLocationPattern + "/$");
                vm.Timestamp = stamp.Success ? stamp.Value.Substring(1, 11) : vm.Timestamp;
                targetDisks = GetDiskNodes(target);
                foreach (Disk d in disks)
                {
                    Disk t = targetDisks.Find(x => BuildDiskIdent(x) == BuildDiskIdent(d));
                    d.baseFileTarget = t == null ? null : t.DiskFiles[0];
                    d.latestFile = t == null ? null : t.DiskFiles[t.DiskFiles.Count - 1];
                }
                SnapshotChainValid = Chain().Exists(s => s.name == PROTECTION_SNAPSHOT);
                return true;
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Incremental InitTarget failed: " + e, LOGLEVEL_THREE);
                return false;
            }
        }

        /// <summary>The protection snapshot of the VM, read through the host's session (null: vCenter); null if it has none.</summary>
        public ManagedObjectReference GetLVDRProtectionSnapshot(HostSystem host, ManagedObjectReference vmMor)
        {
            VirtualMachineSnapshotInfo info = (VirtualMachineSnapshotInfo)GetProperties(vm, vmMor, new[] { "snapshot" }, host)[0];
            VirtualMachineSnapshotTree t = info == null ? null : All(info.rootSnapshotList).FirstOrDefault(s => s.name == PROTECTION_SNAPSHOT);
            return t == null ? null : t.snapshot;
        }

        /// <summary>Logs the target's snapshot chain and returns its length, the generations it holds.</summary>
        public int DisplaySnapshotChainTarget()
        {
            List<VirtualMachineSnapshotTree> chain = Chain();
            WriteToLog(vm, "Snapshot chain of " + target.Name + ":" + string.Concat(chain.Select(s => "\r\n\t" + s.name + " (" + s.createTime + ")")), LOGLEVEL_TWO);
            return vm.GenerationsCountedIncremental = chain.Count;
        }

        /// <summary>Reads the delta log into the disks' previousChangeId.</summary>
        public bool FetchLogFile()
        {
            try
            {
                Download(tgt, container + DELTA_LOG, tmpDir + DELTA_LOG);
                Dictionary<string, string> ids = File.ReadAllLines(tmpDir + DELTA_LOG).Where(l => l.Contains("="))
                                                 .ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1));
                foreach (Disk d in disks)
                {
                    string id;
                    d.previousChangeId = ids.TryGetValue(BuildDiskIdent(d), out id) ? id : null;
                }
                return true;
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Failed to read " + container + DELTA_LOG + ": " + e.Message, LOGLEVEL_TWO);
                return false;
            }
        }

        /// <summary>
        /// Sets each disk's Changes: none without both changeIds, empty when they are equal, else the
        /// blocks in which the source file differs from the target's. Null on failure.
        /// </summary>
        public List<Disk> FetchCompleteDiskList()
        {
            try
            {
                foreach (Disk d in disks)
                {
                    d.Changes = null;
                    if (string.IsNullOrEmpty(d.previousChangeId) || string.IsNullOrEmpty(d.currentChangeId) || d.latestFile == null) continue;
                    d.Changes = new DiskChangeInfo { changedArea = new DiskChangeExtent[0] };
                    if (d.previousChangeId == d.currentChangeId) continue;
                    Download(src, Extent(src, d.baseFileSource), Local(d, "src"));
                    Download(tgt, images[d] = Extent(tgt, d.latestFile), Local(d, "tgt"));
                    if (new System.IO.FileInfo(Local(d, "tgt")).Length != new System.IO.FileInfo(Local(d, "src")).Length) Download(tgt, Extent(tgt, d.baseFileTarget), Local(d, "tgt"));
                    d.Changes = Compare(Local(d, "src"), Local(d, "tgt"));
                    WriteToLog(vm, "Changes of " + d.Label + ": " + d.Changes.changedArea.Length + " areas", LOGLEVEL_THREE);
                }
                return disks;
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Failed to compare disks: " + e, LOGLEVEL_THREE);
                return null;
            }
        }

        /// <summary>The disks without a counterpart at the target; null before InitTarget.</summary>
        public List<Disk> DetectMissingDisks()
        {
            if (targetDisks == null) return null;
            List<Disk> missing = disks.FindAll(d => d.latestFile == null);
            missing.ForEach(d => WriteToLog(vm, "Disk missing at target VM: " + d.Label + " (" + BuildDiskIdent(d) + ")", LOGLEVEL_TWO));
            return missing;
        }

        /// <summary>Writes the changed blocks into the target's disks.</summary>
        public bool CopyChangesFast()
        {
            return CopyChanges(false);
        }

        /// <summary>Writes the changed disks as temp files into the container, for HandleGeneration.</summary>
        public bool CopyChangesTemp()
        {
            return CopyChanges(true);
        }

        bool CopyChanges(bool toTemp)
        {
            try
            {
                byte[] buf = new byte[BLOCK];
                foreach (Disk d in disks)
                {
                    d.IncBStart = DateTime.Now;
                    if (d.Changes != null && d.Changes.changedArea != null && d.Changes.changedArea.Length > 0)
                    {
                        string to = toTemp ? (d.tmpSnapFile = container + GENERATION_PREFIX + vm.Timestamp + "-" + images[d].Substring(images[d].LastIndexOf("/") + 1)) : images[d];
                        using (FileStream s = File.OpenRead(Local(d, "src")))
                            using (FileStream t = File.OpenWrite(Local(d, "tgt")))
                            {
                                foreach (DiskChangeExtent x in d.Changes.changedArea)
                                {
                                    for (long o = x.start; o < x.start + x.length; o += BLOCK)
                                    {
                                        int n = (int)Math.Min(BLOCK, x.start + x.length - o);
                                        s.Position = t.Position = o;
                                        t.Write(buf, 0, s.Read(buf, 0, n));
                                    }
                                }
                                t.SetLength(s.Length);
                            }
                        Upload(tgt, to, Local(d, "tgt"));
                        d.ChangesTransferredInKb = (ulong)d.Changes.changedArea.Sum(x => x.length) / 1024;
                        WriteToLog(vm, "Copied changes of " + d.Label + " (" + d.ChangesTransferredInKb + " KB) to " + to, LOGLEVEL_TWO);
                    }
                    d.IncBEnd = DateTime.Now;
                }
                return WriteDeltaLog();
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Failed to copy changes: " + e, LOGLEVEL_THREE);
                return false;
            }
        }

        /// <summary>
        /// Keeps the target's state as a generation snapshot, then moves the temp files over the
        /// images of the files the target writes to from now on.
        /// </summary>
        public bool HandleGeneration()
        {
            if (!TaskDone(GetVimVcenter(vm).CreateSnapshot_Task(VirtualMachine.GetMOref(target.Value), GENERATION_PREFIX + vm.Timestamp,
                          "Local DS-VDR generation of " + vm.Name, false, false), "create generation snapshot") || !InitTarget(target)) return false;
            foreach (Disk d in disks.FindAll(x => x.tmpSnapFile != null))
            {
                if (!TaskDone(GetVimVcenter(vm).MoveDatastoreFile_Task(FileManager, d.tmpSnapFile, dcMor, Extent(tgt, d.latestFile), dcMor, true, true), "move " + d.tmpSnapFile)) return false;
                d.tmpSnapFile = null;
            }
            return true;
        }

        /// <summary>
        /// Removes the oldest generation snapshots so that, with the current state, the VM's generation
        /// count is kept (ItemGenerations, as LVDRBackup.getGenerations but for a clone's count).
        /// </summary>
        public bool RotateGenerations()
        {
            try
            {
                List<VirtualMachineSnapshotTree> gens = Chain().FindAll(s => s.name.StartsWith(GENERATION_PREFIX));
                int keep = ItemGenerations(vm.Value, 0) - 1;
                for (int i = 0; i < gens.Count - keep; i++)
                {
                    if (!TaskDone(GetVimVcenter(vm).RemoveSnapshot_Task(gens[i].snapshot, false, true, true), "remove generation " + gens[i].name)) return false;
                }
                return InitTarget(target);
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Failed to rotate generations: " + e, LOGLEVEL_THREE);
                return false;
            }
        }

        /// <summary>Puts the protection snapshot over the target's (full backup) state and writes the delta log.</summary>
        public bool CreateProtectionSnapshot()
        {
            try
            {
                return TaskDone(GetVimVcenter(vm).CreateSnapshot_Task(VirtualMachine.GetMOref(target.Value), PROTECTION_SNAPSHOT,
                                "Local DS-VDR base of " + vm.Name + " (" + vm.Timestamp + ")", false, false), "create protection snapshot") && WriteDeltaLog();
            }
            catch (Exception e)
            {
                WriteToLog(vm, "ERROR: Failed to create protection snapshot: " + e, LOGLEVEL_THREE);
                return false;
            }
        }

        public void DeleteTempFiles()
        {
            try
            {
                foreach (Disk d in disks.FindAll(x => x.tmpSnapFile != null))
                {
                    TaskDone(GetVimVcenter(vm).DeleteDatastoreFile_Task(FileManager, d.tmpSnapFile, dcMor), "delete " + d.tmpSnapFile);
                    d.tmpSnapFile = null;
                }
                if (Directory.Exists(tmpDir)) Directory.Delete(tmpDir, true);
            }
            catch (Exception e)
            {
                WriteToLog(vm, "WARNING: Failed to delete incB temp files: " + e.Message, LOGLEVEL_TWO);
            }
        }

        /// <summary>Records the changeIds the target's disks now hold, one "ident=changeId" line per disk.</summary>
        bool WriteDeltaLog()
        {
            File.WriteAllLines(tmpDir + DELTA_LOG, disks.Select(d => BuildDiskIdent(d) + "=" + d.currentChangeId));
            Upload(tgt, container + DELTA_LOG, tmpDir + DELTA_LOG);
            return true;
        }

        /// <summary>The blocks in which file a differs from file b; the span of the changes in startOffset and length.</summary>
        static DiskChangeInfo Compare(string a, string b)
        {
            List<DiskChangeExtent> areas = new List<DiskChangeExtent>();
            using (FileStream s = File.OpenRead(a))
                using (FileStream t = File.OpenRead(b))
                {
                    byte[] x = new byte[BLOCK], y = new byte[BLOCK];
                    for (long o = 0; o < s.Length; o += BLOCK)
                    {
                        int n = s.Read(x, 0, BLOCK), m = t.Read(y, 0, BLOCK);
                        if (n == m && x.Take(n).SequenceEqual(y.Take(m)) && (o + n < s.Length || s.Length == t.Length)) continue;
                        DiskChangeExtent last = areas.LastOrDefault();
                        if (last != null && last.start + last.length == o) last.length += n;
                        else areas.Add(new DiskChangeExtent { start = o, length = n });
                    }
                }
            return areas.Count == 0 ? new DiskChangeInfo { changedArea = new DiskChangeExtent[0] } : new DiskChangeInfo
            {
                startOffset = areas[0].start, length = areas.Last().start + areas.Last().length - areas[0].start, changedArea = areas.ToArray()
            };
        }

        bool TaskDone(ManagedObjectReference task, string what)
        {
            object[] r = WaitForValuesVC(vm, task);
            if (TaskInfoState.success.Equals(r[0])) return true;
            WriteToLog(vm, "ERROR: Failed to " + what + ": " + (r[1] is LocalizedMethodFault ? ((LocalizedMethodFault)r[1]).localizedMessage : r[0]), LOGLEVEL_TWO);
            return false;
        }

        /// <summary>The target's snapshots from the root down to its current one.</summary>
        List<VirtualMachineSnapshotTree> Chain()
        {
            List<VirtualMachineSnapshotTree> path = new List<VirtualMachineSnapshotTree>();
            if (target.Snapshot != null && target.Snapshot.currentSnapshot != null) FindPath(target.Snapshot.rootSnapshotList, target.Snapshot.currentSnapshot.Value, path);
            return path;
        }

        static bool FindPath(VirtualMachineSnapshotTree[] nodes, string current, List<VirtualMachineSnapshotTree> path)
        {
            foreach (VirtualMachineSnapshotTree n in nodes ?? new VirtualMachineSnapshotTree[0])
            {
                path.Add(n);
                if (n.snapshot.Value == current || FindPath(n.childSnapshotList, current, path)) return true;
                path.RemoveAt(path.Count - 1);
            }
            return false;
        }

        static IEnumerable<VirtualMachineSnapshotTree> All(VirtualMachineSnapshotTree[] nodes)
        {
            return (nodes ?? new VirtualMachineSnapshotTree[0]).SelectMany(n => new[] { n }.Concat(All(n.childSnapshotList)));
        }

        /// <summary>A session logged in to the host itself with the given login (as GetVim does with the Hosts row).</summary>
        static VimBinding HostSession(string ip, string user, string password)
        {
            VimBinding b = new VimBinding { Url = "https://" + ip + "/sdk", CookieContainer = new CookieContainer() };
            b.Login(b.RetrieveServiceContent(ServiceInstance).sessionManager, user, password, null);
            return b;
        }

        ManagedObjectReference FileManager
        {
            get { return GetVimVcenter(vm).RetrieveServiceContent(ServiceInstance).fileManager; }
        }

        string Local(Disk d, string kind)
        {
            return tmpDir + d.Key + "." + kind;
        }

        /// <summary>"[ds] dir/file" on the file service of session b (a host's own datacenter path, or vCenter's datacenter).</summary>
        HttpWebRequest Request(VimBinding b, string dsPath, string method)
        {
            string rel = dsPath.Substring(dsPath.IndexOf("]") + 1).Trim();
            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(b.Url.Substring(0, b.Url.LastIndexOf("/")) + "/folder/" + string.Join("/", rel.Split('/').Select(Uri.EscapeDataString))
                               + "?dcPath=" + Uri.EscapeDataString(b == _service ? dcName : "ha-datacenter") + "&dsName=" + Uri.EscapeDataString(FindDatastoreName(dsPath)));
            r.Method = method;
            r.CookieContainer = b.CookieContainer;
            return r;
        }

        /// <summary>The data file a disk descriptor names (RW 2048 VMFS "a-flat.vmdk"), beside it.</summary>
        string Extent(VimBinding b, string descriptor)
        {
            Download(b, descriptor, tmpDir + "descriptor");
            Match m = Regex.Match(File.ReadAllText(tmpDir + "descriptor"), "^RW \\d+ \\S+ \"(.*)\"", RegexOptions.Multiline);
            return m.Success ? descriptor.Substring(0, descriptor.LastIndexOf("/") + 1) + m.Groups[1].Value : descriptor;
        }

        void Download(VimBinding b, string dsPath, string local)
        {
            using (WebResponse resp = Request(b, dsPath, "GET").GetResponse())
                using (Stream s = resp.GetResponseStream())
                    using (FileStream f = File.Create(local)) s.CopyTo(f);
        }

        void Upload(VimBinding b, string dsPath, string local)
        {
            HttpWebRequest r = Request(b, dsPath, "PUT");
            using (Stream s = r.GetRequestStream())
                using (FileStream f = File.OpenRead(local)) f.CopyTo(s);
            r.GetResponse().Close();
        }
    }
}
