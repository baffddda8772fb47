using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Seldara.LVDR;
using Seldara.LVDR.SocketInterface;
using Vim25Api;
using Xunit;

namespace LVDR.Tests {
  // Physical machines of the Converter stand-in (stubs/Converter/machines.xml) and the scheduler, through the services of
  // Program (Service). Each test removes the sets, folders and VMs it adds. The import run takes over a minute: it reads
  // disk sizes through WMI, which Mono lacks, three times 30 s apart.
  public class PhysicalAndSchedulerTests {
    const string Pm = "127.0.0.31";

    /// <summary>
    /// Sends createBackupGroup with the ID, the name, the domain-qualified vCenter address, its
    /// login and the backup datastore, followed by whatever further values the caller passes.
    /// </summary>
    static object[] CreateSet(int id, string name, params object[] more) =>
      Service.Send(dsclient_commands.createBackupGroup, new object[] { id, name, @"DOMAIN\127.0.0.10", "administrator", "vcenter-pw", "backup1" }.Concat(more).ToArray());

    /// <summary>
    /// Invokes a non-public instance method by name. Reflection wraps any exception it throws in a
    /// TargetInvocationException.
    /// </summary>
    static object Call(object o, string method, params object[] args) =>
      o.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);

    [Fact]
    public void AnImportSetConvertsItsCheckedMachineIntoARegisteredBackupVm() {
      Assert.Empty(Service.Send(dsclient_commands.setConverterCredentials, "convadmin", "Conv-pass1"));
      Assert.Empty(Service.Send(dsclient_commands.checkPtoV));
      Assert.Empty(CreateSet(50, "p2vset", "127.0.0.11", "root", "esx1-pw", false, false, 10, true));
      string[] before = Directory.GetFileSystemEntries(Inventory.LocalPath("[backup1]"));
      try {
        Assert.Empty(Service.Send(dsclient_commands.getPhysicalHostDetails, Pm, "Administrator", "Win-pass1", false));
        // A wrong machine password comes back as an error reply, whose text Service.Error returns.
        Assert.Equal("Incorrect user name or password for " + Pm + ".", Service.Error(dsclient_commands.getPhysicalHostDetails, Pm, "Administrator", "wrong", false));
        // An unknown set ID is refused, and nothing is added.
        Assert.Equal("cannot find backup set with ID: 99", Service.Error(dsclient_commands.addToPhysicalGroup, 99, "DC1", Pm, "Administrator", "Win-pass1", 2));
        Assert.Empty(Service.Send(dsclient_commands.addToPhysicalGroup, 50, "DC1", Pm, "Administrator", "Win-pass1", 2));
        Assert.Empty(Service.Send(dsclient_commands.startBackup, 50));
        object[] status;
        // Polls once a second while the first reply value is true, giving up after three minutes.
        for (DateTime end = DateTime.Now.AddMinutes(3); (bool)(status = Service.Send(dsclient_commands.getStatus, 50))[0] && DateTime.Now < end; Thread.Sleep(1000)) { }
        Assert.False((bool)status[0]);
        // Every value after the first must be a null or empty string.
        Assert.True(status.Skip(1).All(e => string.IsNullOrEmpty((string)e)));
        // The import's folder is the only new directory named after the machine. Its suffix after
        // the last underscore is the timestamp: a folder ending in _240305-1432 gives 240305-1432.
        // The same timestamp names the .vmx file and, joined to the address with a hyphen, the
        // registered VM.
        string dir = Directory.GetDirectories(Inventory.LocalPath("[backup1]"), "Local DS-VDR_" + Pm + "_*").Except(before).Single();
        string stamp = dir.Substring(dir.LastIndexOf('_') + 1);
        Assert.True(File.Exists(Path.Combine(dir, Pm + "_" + stamp + ".vmx")) && Directory.Exists(Path.Combine(dir, LVDRBackup.VDR_SUCC_DIR)));
        LVDRBackup vc = BackupRunTests.Vc();
        VimBinding vim = vc.GetVimVcenter(null);
        // The converted VM is looked up in DC1's backup folder by machine address and timestamp.
        // Its .vmx path must point into that folder on backup1.
        ManagedObjectReference vm = vim.FindByInventoryPath(vim.RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex, "DC1/vm/Local DS-VDR Backup/" + Pm + "-" + stamp);
        Assert.Equal("[backup1] Local DS-VDR_" + Pm + "_" + stamp + "/" + Pm + "_" + stamp + ".vmx", vc.GetProperties(null, vm, new[] { "config.files.vmPathName" })[0]);
        // Unregisters the VM before the machine is removed. A second removal is refused because
        // the machine is no longer in the database.
        vim.UnregisterVM(vm);
        Assert.Empty(Service.Send(dsclient_commands.removePhysicalMachine, Pm));
        Assert.Equal("Physical machine not found in database", Service.Error(dsclient_commands.removePhysicalMachine, Pm));
      } finally {
        Service.Send(dsclient_commands.removeBackupGroup, 50);
        // Deletes every file or folder on backup1 that was not there before the test, whether or
        // not the run succeeded.
        foreach (string e in Directory.GetFileSystemEntries(Inventory.LocalPath("[backup1]")).Except(before))
          if (Directory.Exists(e)) Directory.Delete(e, true); else File.Delete(e);
      }
    }

    [Fact]
    public void TheSchedulerStartsItsMinuteTickAndItsRefreshWritesEachVmsBackupGroups() {
      // The services array that Service.Run kept from Main; index 1 is the scheduler.
      ServiceBase scheduler = ((ServiceBase[])typeof(Service).GetField("services", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))[1];
      // OnStart receives an empty argument array; the timer read below must then be enabled with a
      // 60000 ms interval.
      Call(scheduler, "OnStart", new object[] { new string[0] });
      var timer = (System.Timers.Timer)scheduler.GetType().GetField("timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(scheduler);
      // mono-service runs the scheduler in a process of its own: its LVDRManager is not the listener's.
      FieldInfo instance = typeof(LVDRManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
      // listener is the listener's manager. own starts null, and each refresh stores the instance
      // the scheduler used in own, then puts the listener's instance back.
      object listener = instance.GetValue(null), own = null;
      Action refresh = () => {
        instance.SetValue(null, own);
        Call(scheduler, "StartVCcustomFieldsUpdate", new object[] { null });
        own = instance.GetValue(null);
        instance.SetValue(null, listener);
      };
      LVDRBackup vc = BackupRunTests.Vc();
      // Finds the key of the backup-group custom field among the vCenter's field definitions, then
      // returns the string value stored under that key on the named VM.
      Func<string, string> field = name => {
        int key = ((CustomFieldDef[])vc.GetProperties(null, vc.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).customFieldsManager,
                                                      new[] { "field" })[0]).Single(f => f.name == LVDRManager.CUSTFIELDS_VDR_BACKUP_GROUP).key;
        object[] values = vc.GetProperties(null, VirtualMachine.GetMOref(vc.VmList.Single(v => v.Name == name).Value), new[] { "customValue" });
        return ((CustomFieldValue[])values[0]).OfType<CustomFieldStringValue>().Single(v => v.key == key).value;
      };
      // Adds one VM to a set by its Value, with an empty disk; the reply must be empty.
      Action<int, string> add = (set, name) => Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, set, "DC1", vc.VmList.Single(v => v.Name == name).Value, "", 2, false));
      try {
        Assert.True(timer.Enabled && timer.Interval == 60000);
        Assert.Empty(CreateSet(61, "sched1", "", "", "", false, false, 10));
        add(61, "web01");
        refresh();
        Assert.Equal("sched1", field("web01"));
        Assert.Empty(CreateSet(62, "sched2", "", "", "", false, false, 10));
        add(62, "web01");
        add(62, "db01");
        refresh();
        // A VM in two sets gets both names joined by a comma and a space. A VM in no set gets an
        // empty string.
        Assert.Equal(new[] { "sched1, sched2", "sched2", "" }, new[] { "web01", "db01", "test01" }.Select(field));
      } finally {
        // Stops the timer so the scheduler stops ticking in the test process.
        timer.Enabled = false;
        Service.Send(dsclient_commands.removeBackupGroup, 61);
        Service.Send(dsclient_commands.removeBackupGroup, 62);
      }
    }
  }
}
