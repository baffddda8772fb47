/*
 * Tests that drive the in-process service through Service.Send and Service.Error, then check the
 * outcome in two places: a freshly loaded DataProvider data set, and the in-memory inventory that
 * LVDRManager.GetInstance() holds for the vCenter at Vc. Each test creates its sets under fixed
 * IDs and names and removes them at the end, so later tests do not see leftover sets. The sync
 * test starts with a stale set and expects EndSync to keep only what was sent between StartSync
 * and EndSync.
 */
using System.Linq;
using Seldara.LVDR;
using Seldara.LVDR.DB;
using Seldara.LVDR.SocketInterface;
using Xunit;

namespace LVDR.Tests {
  // Items of a set, a set's rename and removal, and the resynchronisation, sent to the in-process service.
  public class SetAndSyncTests {
    /// <summary>
    /// Key of the vCenter in LVDRManager's VC map, and the only host the sync test expects to be
    /// stored with IsVirtualCenter true.
    /// </summary>
    const string Vc = "127.0.0.10";

    /// <summary>
    /// Every set uses the same vCenter credentials and backup host; only the export host and its
    /// login vary, and they default to empty strings.
    /// </summary>
    static void CreateSet(int id, string name, string exportHost = "", string user = "", string pass = "") =>
      Service.Send(dsclient_commands.createBackupGroup, id, name, Vc, "administrator", "vcenter-pw", "backup1", exportHost, user, pass, false, false, 100);

    static object[] SyncSet(int id, string name) =>
      Service.Send(dsclient_commands.syncDBSet, id, name, Vc, "administrator", "vcenter-pw", "backup1", "127.0.0.11", "root", "esx1-pw", false, false);

    static LVDRBackup Inventory => (LVDRBackup)LVDRManager.GetInstance().VC[Vc];
    static string Vm(string name) => Inventory.VmList.Find(v => v.Name == name).Value;
    /// <summary>
    /// Formats each row of a set as ID + disk + "/" + maxGen and sorts the result, so a whole-VM
    /// row reads "&lt;vm&gt;/2" and a disk row reads "&lt;vm&gt;-scsi0:1/2".
    /// </summary>
    static string[] Items(LVDR_DataSet data, string set) =>
      data.BackupItems.Where(r => r.backupGroup == set).Select(r => r.ID + r.disk + "/" + r.maxGen).OrderBy(s => s).ToArray();
    /// <summary>
    /// Reads membership from the manager's in-memory view, not from the database, so it checks a
    /// different store than Items.
    /// </summary>
    static bool InGroup(string set, string vm) => LVDRManager.GetInstance().FetchVMsInBackupGroup(set).Any(v => v.Value == vm);

    [Fact]
    public void ItemsAreAddedFromVMsAndFoldersEditedAndRemoved() {
      CreateSet(211, "items");
      string web = Vm("web01"), db = Vm("db01"), test = Vm("test01");
      // Adding the "apps" folder brings in its VMs; the later duplicate error for db01 and the
      // removal of test01 both depend on this.
      Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, 211, "DC1", Inventory.FolderList.Find(f => f.Name == "apps").Id, "", 2, false));
      Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, 211, "DC1", web, "", 2, false));
      Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, 211, "DC1", web, "scsi0:1", 2, true));
      Assert.Equal("cannot find backup set with ID: 999", Service.Error(dsclient_commands.addToBackupGroup, 999, "DC1", web, "", 2, false));
      // The unknown set is reported even with an unknown folder ID, so the set is looked up before
      // the item.
      Assert.Equal("cannot find backup set with ID: 999", Service.Error(dsclient_commands.addToBackupGroup, 999, "DC1", "group-v999", "", 2, false));
      Assert.Equal("The VM " + db + " is already part of the backup group", Service.Error(dsclient_commands.addToBackupGroup, 211, "DC1", db, "", 2, false));
      Assert.Equal("nothing to add", Service.Error(dsclient_commands.addToBackupGroup, 211, "DC1", "", "", 2, false));
      // Raises db01's maxGen from 2 to 5, which shows up as db01/5 below.
      Assert.Empty(Service.Send(dsclient_commands.editBackupGroupItem, 211, db, "", 5, "DC1"));
      Assert.Empty(Service.Send(dsclient_commands.removeBackupGroupItem, 211, test, ""));
      Assert.Equal("cannot find folder group-v999 in inventory", Service.Error(dsclient_commands.removeBackupGroupItem, 211, "group-v999", ""));
      Assert.Equal(new[] { db + "/5", web + "-scsi0:1/2", web + "/2" }.OrderBy(s => s), Items(new DataProvider().DataSet, "items"));
      Assert.True(InGroup("items", web) && !InGroup("items", test));
      Service.Send(dsclient_commands.removeBackupGroup, 211);
    }

    [Fact]
    public void DisksOfAVmAlreadyInTheSetAreRecordedAndEditedUnderThatSet() {
      CreateSet(215, "first");
      CreateSet(216, "disks");
      string web = Vm("web01");
      Service.Send(dsclient_commands.addToBackupGroup, 215, "DC1", web, "", 2, false);
      Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, 216, "DC1", web, "scsi0:0", 2, false));
      Assert.Empty(Service.Send(dsclient_commands.addToBackupGroup, 216, "DC1", web, "scsi0:1", 2, false));
      Assert.Empty(Service.Send(dsclient_commands.editBackupGroupItem, 216, web, "scsi0:1", 4, "DC1"));
      // ModifiedConfig keeps one entry per set, so web01 has a separate disk list for "first" and
      // for "disks".
      var config = Inventory.VmList.Find(v => v.Value == web).ModifiedConfig;
      Assert.Equal(new[] { "scsi0:0", "scsi0:1" }, config.Find(h => h.BackupGroup == "disks").Disks.Cast<string>());
      // The whole-VM entry under "first" lists both of web01's disks.
      Assert.Equal(2, config.Find(h => h.BackupGroup == "first").Disks.Count);
      Assert.True(InGroup("disks", web));
      Service.Send(dsclient_commands.removeBackupGroup, 215);
      Service.Send(dsclient_commands.removeBackupGroup, 216);
    }

    [Fact]
    public void ARenameReachesEveryTableAndARemovalTakesTheUnusedHostsAlong() {
      CreateSet(212, "before", "127.0.0.12", "root", "esx2-pw");
      Service.Send(dsclient_commands.addToBackupGroup, 212, "DC1", Vm("web01"), "", 2, false);
      Assert.Empty(Service.Send(dsclient_commands.editBackupGroup, 212, "after", Vc, "administrator", "vcenter-pw", "backup1", "127.0.0.12", "root", "esx2-pw", false, false));
      var data = new DataProvider().DataSet;
      Assert.Equal(212, data.BackupGroups.FindByName("after").SetID);
      Assert.Equal(new[] { Vm("web01") + "/2" }, Items(data, "after"));
      // All four parameter rows of the set must follow the rename.
      Assert.Equal(4, data.Parameters.Count(p => p.BackupGroup == "after"));
      Assert.DoesNotContain(data.BackupItems.Select(r => r.backupGroup).Concat(data.Parameters.Select(p => p.BackupGroup)), g => g == "before");
      Assert.True(InGroup("after", Vm("web01")));
      Assert.Empty(Service.Send(dsclient_commands.removeBackupGroup, 212));
      data = new DataProvider().DataSet;
      Assert.Null(data.BackupGroups.FindByName("after"));
      Assert.Empty(Items(data, "after"));
      Assert.DoesNotContain(data.Parameters, p => p.BackupGroup == "after");
      Assert.DoesNotContain(data.Hosts, h => h.Address == "127.0.0.12");
    }

    [Fact]
    public void ASyncLeavesExactlyWhatTheClientListed() {
      CreateSet(214, "stale", "127.0.0.12", "root", "esx2-pw");
      Service.Send(dsclient_commands.addToBackupGroup, 214, "DC1", Vm("db01"), "", 2, false);
      // Running the sync twice checks that a repeat gives the same result and adds no duplicate
      // rows.
      for (int i = 0; i < 2; i++) {
        Assert.Empty(Service.Send(dsclient_commands.StartSync));
        Assert.Empty(SyncSet(213, "synced"));
        Assert.Empty(Service.Send(dsclient_commands.syncDBSetItem, 213, "DC1", Vm("web01"), "", 3, false));
        Assert.Equal("cannot find backup set with ID: 999", Service.Error(dsclient_commands.syncDBSetItem, 999, "DC1", Vm("web01"), "", 3, false));
        Assert.Equal("cannot find folder group-v999 in inventory", Service.Error(dsclient_commands.syncDBSetItem, 213, "DC1", "group-v999", "", 3, false));
        // Committing drops set 214, its db01 item and its export host, because the client did not
        // list them.
        Assert.Empty(Service.Send(dsclient_commands.EndSync, true));
        var data = new DataProvider().DataSet;
        Assert.Equal(new[] { "synced" }, data.BackupGroups.Select(g => g.Name));
        Assert.Equal(new[] { Vm("web01") + "/3" }, Items(data, "synced"));
        Assert.Single(data.BackupItems);
        Assert.Equal(new[] { "127.0.0.10 True", "127.0.0.11 False" }, data.Hosts.Select(h => h.Address + " " + h.IsVirtualCenter).OrderBy(s => s));
        Assert.True(InGroup("synced", Vm("web01")));
      }
      Service.Send(dsclient_commands.StartSync);
      // Ending a sync with false is reported as a failure.
      Assert.Equal("Synchronization failed", Service.Error(dsclient_commands.EndSync, false));
      Service.Send(dsclient_commands.removeBackupGroup, 213);
    }
  }
}
