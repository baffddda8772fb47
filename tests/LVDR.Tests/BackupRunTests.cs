using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MySqlConnector;
using Seldara.LVDR;
using Seldara.LVDR.SocketInterface;
using Vim25Api;
using Xunit;

namespace LVDR.Tests {
  // Backup runs through the listener (Service) on the vCenter stand-in: export host esx1 (127.0.0.11), backup
  // datastore backup1. A run takes the code's own pauses (5 s between VMs, 15 s waits), so these tests take minutes.
  public class BackupRunTests {
    /// <summary>
    /// getStatus returns this text, next to a false running flag, after the runs of sets 302 and
    /// 303 fail.
    /// </summary>
    const string Unknown = "Unknown error, please check Local DS-VDR log";
    /// <summary>
    /// Folder of the run logs. Log searches it, and the mail test expects it with a trailing slash.
    /// </summary>
    static readonly string Logs = Props.GetAppSettings("InstallDir") + "Logs";

    [Fact]
    public void StartBackupCopiesRegistersAndRotatesTheSetsVMsAndReportsErrors() {
      string[] vms = { "web01", "db01" };
      LVDRBackup vc = Vc();
      string[] ids = vms.Select(n => vc.VmList.Single(v => v.Name == n).Value).ToArray();
      try {
        NewSet(301, "run-set", "backup1", ids);
        LVDRManager.GetInstance().DbData.ChangeValueOfMethodParameter("run-set", "export", DataProvider.PARAMETERNAME_SUPPRESSINCB, true);  // full runs, so the second rotates
        LVDRManager.GetInstance().DbData.UpdateParameters();
        // Both of these sets are expected to fail: 302 names backup datastore nods1, and 303 names
        // the VM id vm-0.
        NewSet(302, "run-nods", "nods1", ids[0]);
        NewSet(303, "run-novm", "backup1", "vm-0");
        var status = new List<object[]>();
        // Messages are [code, text] pairs. In the texts asserted here, code 2 goes with ERROR, 4
        // with PROGRESS, 6 with SUCCESS and 7 with EXPORTING FILE.
        Assert.Contains(Run(302, status), m => m[0].Equals(2) && m[1].Equals("ERROR: Unable to fetch any valid export hosts (2)"));
        Assert.Equal(new object[] { false, Unknown }, status.Last());
        Run(303, status);
        Assert.Equal(new object[] { false, Unknown }, status.Last());

        // Cleared so that status[0] is the first poll of run 301, taken right after startBackup,
        // which must already show it running with an empty text.
        status.Clear();
        List<object[]> msgs = Run(301, status);
        Assert.Equal(new object[] { true, "" }, status[0]);
        Assert.Equal(new object[] { false, "" }, status.Last());
        Assert.Contains(msgs, m => m[0].Equals(4) && m[1].Equals("PROGRESS: Beginning backup group 'run-set'"));
        Assert.Contains(msgs, m => m[0].Equals(7) && m[1].Equals("EXPORTING FILE: [datastore1] db01/db01.vmdk"));
        Assert.Contains(msgs, m => m[0].Equals(6) && m[1].Equals("SUCCESS (Register VM in vCenter)"));
        // Single proves there is one generation folder per VM; these names are kept to compare
        // with the second run's.
        string[] first = vms.Select(n => Assert.Single(Generations(n))).ToArray();
        // Each generation must hold the .vmx, the scsi0_0_ descriptor and flat disk, and
        // VDR_SUCC_DIR as either a file or a folder. A failing assert names the missing entry.
        foreach (string vm in vms)
          Assert.All(new[] { vm + ".vmx", "scsi0_0_" + vm + ".vmdk", "scsi0_0_" + vm + "-flat.vmdk", LVDRBackup.VDR_SUCC_DIR },
                     f => Assert.True(File.Exists(Path.Combine(Generations(vm)[0], f)) || Directory.Exists(Path.Combine(Generations(vm)[0], f)), f));
        string log = Log("run-set");
        Assert.Contains("Status:\t\tSUCCESS", log);
        Assert.Contains("Pre-Processing VM: db01", log);

        while (first.Any(g => g.EndsWith(DateTime.Now.ToString("yyMMdd-HHmm")))) Thread.Sleep(1000);
        // The loop above waits until the clock leaves the minute that ends the first generations'
        // names (yyMMdd-HHmm), so the second run's folders cannot get the same names.
        Run(301, status);
        Assert.Equal(new object[] { false, "" }, status.Last());
        string[] second = vms.Select(n => Assert.Single(Generations(n))).ToArray();
        // There is still one folder per VM, and it shares no name with the first run, so the full
        // run made a new generation and removed the old one.
        Assert.Empty(second.Intersect(first));
        // A new session is needed because GetSingleInventory reads the folder lists when the
        // session opens, so the session taken before the runs may lack their backup folder.
        vc = Vc();
        List<VirtualMachine> backups = BackupVms(vc);
        for (int i = 0; i < vms.Length; i++) {
          VirtualMachine b = backups.Single(v => v.Name == "LVDR_" + vms[i]);
          Assert.Equal(Inventory.LocalPath((string)vc.GetProperties(null, VirtualMachine.GetMOref(b.Value), new[] { "config.files.vmPathName" })[0]), Path.Combine(second[i], vms[i] + ".vmx"));
          object[] p = vc.GetProperties(null, VirtualMachine.GetMOref(ids[i]), new[] { "snapshot", "availableField", "customValue" });
          // No snapshot is left on the source VM, and its backup-status custom field, whose key is
          // found through availableField, reads OK.
          Assert.Null(p[0]);
          int key = ((CustomFieldDef[])p[1]).Single(d => d.name == LVDRBackup.CUST_FIELD_BACKUP_STATUS).key;
          Assert.Equal("OK", ((CustomFieldValue[])p[2]).OfType<CustomFieldStringValue>().Single(v => v.key == key).value);
        }
      } finally {
        // Runs even when an assert fails.
        CleanUp(new[] { 301, 302, 303 }, vms);
      }
    }

    [Fact]
    public void ASecondRunCopiesTheChangedBlocksIntoTheFirstRunsBackupVM() {
      LVDRBackup vc = Vc();
      try {
        // Unlike run-set, set 501 keeps the default parameters, so its second run may be
        // incremental.
        NewSet(501, "run-incr", "backup1", vc.VmList.Single(v => v.Name == "web01").Value);
        var status = new List<object[]>();
        Run(501, status);
        string first = Assert.Single(Generations("web01"));
        // 24 bytes go at offset 200000, inside the 64 KB block that spans 196608 to 262143, so
        // only one block changes; this matches the 64 KB in the log line checked below.
        byte[] change = Encoding.ASCII.GetBytes("changed between the runs");
        using (var disk = File.OpenWrite(Inventory.LocalPath("[datastore1] web01/web01-flat.vmdk"))) {
          disk.Position = 200000;
          disk.Write(change, 0, change.Length);
        }
        while (first.EndsWith(DateTime.Now.ToString("yyMMdd-HHmm"))) Thread.Sleep(1000);
        // Because of the wait above, this run starts in a new minute, so finding the first folder
        // still alone shows the changes went into it rather than into a new generation.
        Run(501, status);
        Assert.Equal(new object[] { false, "" }, status.Last());
        Assert.Equal(first, Assert.Single(Generations("web01")));
        string log = Log("run-incr");
        Assert.Contains("Copied changes of Hard disk 1 (64 KB) to [backup1] " + Path.GetFileName(first) + "/scsi0_0_web01-000001-delta.vmdk", log);
        Assert.DoesNotContain("Running pivot backup now", log);
        Assert.Contains("Status:\t\tSUCCESS", log);
        VirtualMachine b = BackupVms(Vc()).Single(v => v.Name == "LVDR_web01");
        // Reads the backup VM's first disk file, then its extent, and checks that the extent holds
        // the changed bytes at the same offset.
        var config = (VirtualMachineConfigInfo)vc.GetProperties(null, VirtualMachine.GetMOref(b.Value), new[] { "config" })[0];
        string current = Inventory.LocalPath(((VirtualDeviceFileBackingInfo)config.hardware.device.OfType<VirtualDisk>().First().backing).fileName);
        // For a descriptor line such as RW 128 VMFSSPARSE "x-delta.vmdk", group 1 is x-delta.vmdk,
        // which is resolved inside the first generation.
        string extent = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(current), "RW \\d+ \\S+ \"(.*)\"").Groups[1].Value;
        Assert.Equal(change, File.ReadAllBytes(Path.Combine(first, extent)).Skip(200000).Take(change.Length));
      } finally {
        CleanUp(new[] { 501 }, new[] { "web01" });
      }
    }

    [Fact]
    public void StopBackupEndsTheRunAndReportsTheVMsNotDoneAsInterrupted() {
      // test01 already exists. stop1 to stop3 are created on datastore1 for this test, after any
      // folders left by an earlier run are removed.
      string[] vms = { "test01", "stop1", "stop2", "stop3" };
      foreach (string n in vms.Skip(1)) {
        if (Directory.Exists(Inventory.LocalPath("[datastore1] " + n))) Directory.Delete(Inventory.LocalPath("[datastore1] " + n), true);
        Inventory.AddVm(n, "datastore1", "esx1.lab.local", 64, 1, "otherGuest", new long[] { 64 }, null);
      }
      LVDRBackup vc = Vc();
      try {
        NewSet(401, "run-stop", "backup1", vms.Select(n => vc.VmList.Single(v => v.Name == n).Value).ToArray());
        // Exports go one VM after another, so a stop sent early leaves some VMs undone.
        LVDRManager.GetInstance().DbData.ChangeValueOfMethodParameter("run-stop", "export", "parallelexport", false);
        LVDRManager.GetInstance().DbData.UpdateParameters();
        Assert.Empty(Service.Send(dsclient_commands.startBackup, 401));
        var msgs = new List<object[]>();
        // Polls until the run has logged something, so that stopBackup reaches a run that is
        // already under way.
        while (msgs.Count == 0) { msgs.AddRange(Messages(401)); Thread.Sleep(200); }
        Assert.Empty(Service.Send(dsclient_commands.stopBackup, 401));
        var status = new List<object[]>();
        // With start false, Run only collects messages and status until the stopped run ends.
        msgs.AddRange(Run(401, status, false));
        Assert.Equal(new object[] { false, "ERROR: Interruption by canceled backup (stop)." }, status.Last());
        Assert.Contains(msgs, m => m[0].Equals(2) && m[1].Equals("ERROR: -----> S T O P >>> request detected (via vCenter)"));
        // At least one of the four VMs got no generation folder.
        Assert.Contains(vms, n => Generations(n).Length == 0);
        string log = Log("run-stop");
        Assert.Contains("ERROR: Interruption by canceled backup (stop).", log);
        Assert.Contains("Running this backup group has been interrupted/stopped", log);
      } finally {
        CleanUp(new[] { 401 }, vms);
        foreach (VirtualMachine v in vc.VmList.Where(v => vms.Skip(1).Contains(v.Name))) vc.GetVimVcenter(null).UnregisterVM(VirtualMachine.GetMOref(v.Value));
        foreach (string n in vms.Skip(1)) Directory.Delete(Inventory.LocalPath("[datastore1] " + n), true);
      }
    }

    [Fact]
    public void AFinishedRunMailsItsReportWithTheLogAttachedWhenAsked() {
      // Port 0 lets the system pick a free port; its number goes into MailSettings as @p.
      var smtp = new TcpListener(IPAddress.Loopback, 0);
      smtp.Start();
      try {
        // @d is the log folder with a trailing slash, the text the report must quote as the log
        // location when no log is attached.
        Sql("DELETE FROM MailSettings; INSERT INTO MailSettings VALUES ('127.0.0.1', @p, 0, '', '', 'lvdr@lvdr.test', @d); INSERT INTO MailRecipients VALUES ('admin@lvdr.test')",
            ((IPEndPoint)smtp.LocalEndpoint).Port, Logs + "/");
        NewSet(801, "run-mail", "nods1", "vm-0");
        foreach (bool attach in new[] { false, true }) {
          // The first pass removes the DebugLevel row and the second sets it to attachToEmail.
          // With the row set, the mail must carry the log file (-run-mail.log) instead of its
          // location.
          Sql(attach ? "INSERT INTO Settings VALUES ('DebugLevel', @p)" : "DELETE FROM Settings WHERE name = 'DebugLevel'", "attachToEmail");
          // Started before the run so the listener is accepting when the report is sent; Wait then
          // allows it 10 s.
          Task<string> mail = Task.Run(() => Receive(smtp));
          Run(801, new List<object[]>());
          Assert.True(mail.Wait(10000));
          Assert.Contains("RCPT TO:<admin@lvdr.test>", mail.Result);
          Assert.Contains(", Group: run-mail, Status: ERROR", mail.Result);
          Assert.Equal(attach, mail.Result.IndexOf("-run-mail.log", StringComparison.Ordinal) >= 0);
          Assert.Equal(!attach, mail.Result.Contains("Logfile location for this backup group: " + Logs + "/"));
        }
      } finally {
        smtp.Stop();
        Sql("DELETE FROM MailSettings; DELETE FROM MailRecipients; DELETE FROM Settings WHERE name = 'DebugLevel'");
        CleanUp(new[] { 801 }, new string[0]);
      }
    }

    // An SMTP server for one session: the client's lines and the message.
    static string Receive(TcpListener l) {
      // Serves one connection. It greets with 220, answers 250 after every client line until QUIT
      // or the end of the stream, and records each line.
      using (TcpClient c = l.AcceptTcpClient()) {
        var r = new StreamReader(c.GetStream());
        var w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        var text = new StringBuilder();
        w.WriteLine("220 lvdr.test");
        for (string line; (line = r.ReadLine()) != null && line != "QUIT"; w.WriteLine("250 ok")) {
          text.AppendLine(line);
          // After DATA it answers 354 and records the message lines up to the lone dot. The loop's
          // 250 then follows the dot and accepts the message.
          if (line == "DATA") {
            w.WriteLine("354 go on");
            for (string d; (d = r.ReadLine()) != "."; ) text.AppendLine(d);
          }
        }
        w.WriteLine("221 bye");
        return text.ToString();
      }
    }

    static void NewSet(int id, string name, string datastore, params string[] vms) {
      Assert.Empty(Service.Send(dsclient_commands.createBackupGroup, id, name, @"DOMAIN\127.0.0.10", "administrator", "vcenter-pw", datastore, "127.0.0.11", "root", "esx1-pw", false, false, 100));
      foreach (string vm in vms) Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, id, "DC1", vm, "", 1, false));
    }

    // startBackup (when start), then the log messages and getStatus until the run has ended; then GetLogMessage ends.
    static List<object[]> Run(int id, List<object[]> status, bool start = true) {
      if (start) Assert.Empty(Service.Send(dsclient_commands.startBackup, id));
      var msgs = new List<object[]>();
      // Polls every 500 ms, reading the running flag from the first element of each getStatus
      // reply; no sleep follows the last poll.
      for (bool running = true; running; Thread.Sleep(running ? 500 : 0)) {
        msgs.AddRange(Messages(id));
        status.Add(Service.Send(dsclient_commands.getStatus, id));
        running = (bool)status.Last()[0];
      }
      // Every message must have been drained by the time the run has ended.
      Assert.Empty(Messages(id));
      return msgs;
    }

    static List<object[]> Messages(int id) {
      var l = new List<object[]>();
      // Send throwing InvalidOperationException marks the queue as empty and ends the loop, so an
      // empty list means nothing was queued.
      try { for (;;) l.Add(Service.Send(dsclient_commands.GetLogMessage, id)); } catch (InvalidOperationException) { }
      return l;
    }

    /// <summary>
    /// Newest file, by last write time, among the *-&lt;set&gt;.txt logs.
    /// </summary>
    static string Log(string set) => File.ReadAllText(Directory.GetFiles(Logs, "*-" + set + ".txt").OrderBy(File.GetLastWriteTimeUtc).Last());

    /// <summary>
    /// Generation folders of the VM in the backup1 root, named Local DS-VDR_&lt;vm&gt;_ followed by
    /// a time stamp.
    /// </summary>
    static string[] Generations(string vm) => Directory.GetDirectories(Inventory.LocalPath("[backup1] "), "Local DS-VDR_" + vm + "_*");

    // a session of its own on the vCenter stand-in, with its inventory
    internal static LVDRBackup Vc() {
      var b = new LVDRBackup(null);
      // InitService returns 0 on success and takes the password encrypted.
      Assert.Equal(0, b.InitService("127.0.0.10", "administrator", LVDRComponent.Encrypt("vcenter-pw")));
      b.GetSingleInventory();
      return b;
    }

    /// <summary>
    /// Single throws when the backup folder is absent, which is why CleanUp checks for the folder
    /// first.
    /// </summary>
    static List<VirtualMachine> BackupVms(LVDRBackup vc) => vc.GetVmsInVc(VmFolder.GetMOref(vc.FolderListFull.Single(f => f.Name == "Local DS-VDR Backup").Id));

    // Removes the sets, the VMs' backups (registered VMs, generations, the marker file beside them).
    static void CleanUp(int[] sets, string[] vms) {
      // Results are not asserted here, unlike in NewSet.
      foreach (int id in sets) Service.Send(dsclient_commands.removeBackupGroup, id);
      LVDRBackup vc = Vc();
      if (vc.FolderListFull.Any(f => f.Name == "Local DS-VDR Backup"))
        foreach (VirtualMachine b in BackupVms(vc).Where(v => vms.Any(n => v.Name == "LVDR_" + n))) vc.GetVimVcenter(null).UnregisterVM(VirtualMachine.GetMOref(b.Value));
      foreach (string vm in vms) {
        foreach (string g in Generations(vm)) Directory.Delete(g, true);
        // File.Delete does nothing when the file is absent, so this also works for VMs that were
        // never backed up.
        File.Delete(Inventory.LocalPath("[backup1] " + vm));
      }
    }

    static void Sql(string sql, params object[] values) {
      using (var c = new MySqlConnection(Props.GetAppSettings("ConnectionString"))) {
        c.Open();
        var cmd = new MySqlCommand(sql, c);
        // The first value binds @p and every later one binds @d, so statements use only these two
        // names.
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue(i == 0 ? "@p" : "@d", values[i]);
        cmd.ExecuteNonQuery();
      }
    }
  }
}
