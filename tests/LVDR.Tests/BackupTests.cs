/*
 * Integration tests of one backup group. WithGroup adds three host logins (a vCenter and two ESX
 * hosts) and a uniquely named group to the database, connects a Backup to the vCenter and loads
 * its inventory, runs the test body, and then deletes every row it added. Test bodies add backup
 * items, smart and disabled elements or method parameters to the backup's own DataProvider. Save
 * must write them before FetchVMsToBackup or the generation lookups can read them. The nested
 * Backup subclass exposes the protected generation count and the two rotation methods.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Seldara.LVDR;
using Seldara.LVDR.DB;
using Vim25Api;
using Xunit;

namespace LVDR.Tests {
  // Needs the MariaDB database of db.sh and the vCenter of stubs/Vim25Api/vim25api.xml (VMs web01, db01, test01 in DC1;
  // web01 on esx1, which mounts the datastore backup1). Every test removes the rows and folders it adds.
  public class BackupTests {
    /// <summary>
    /// Derived only so the tests can call protected members. Rotate uses RotateGenerationsFailsafe
    /// when failsafe is true and RotateGenerations otherwise, and each gets the host that GetVmHost
    /// returns for the VM.
    /// </summary>
    class Backup : LVDRBackup {
      public Backup(string group) : base(group) { }
      public int Generations(VirtualMachine v) => getGenerations(v);
      public void Rotate(VirtualMachine v, bool failsafe) {
        if (failsafe) RotateGenerationsFailsafe(GetVmHost(v), v); else RotateGenerations(GetVmHost(v), v);
      }
    }

    [Fact]
    public void TheGroupTakesItsItemsAndSmartElementsAndKnowsItsDisabledSmartElements() {
      WithGroup((b, group) => {
        VirtualMachine web = Vm(b, "web01"), test = Vm(b, "test01");
        // The item names web01's second disk node: the disk field is "-disk", that node's key and
        // ".vmdk". GetDisksToExport is then expected to return that one disk.
        Item(b, group, web.Value, "-disk" + b.GetDiskNodes(web)[1].Key + ".vmdk", 1);
        // Values fill the table's columns in their order: group, match type and pattern. TEST0?
        // must match test01, so the assertion below expects the display-name match to ignore case.
        // The disabled pattern test* marks the same VM as smart-disabled.
        Row(b.DbData.DataSet.SmartElements, group, DataProvider.DISPLAYNAMEMATCH, "TEST0?");
        Row(b.DbData.DataSet.DisabledElements, group, DataProvider.DISPLAYNAMEMATCH, "test*");
        Save(b);
        // Only rows already saved are seen here. The group then holds web01 through its item and
        // test01 through its smart element.
        b.FetchVMsToBackup(null, true);
        Assert.Equal(new[] { "test01", "web01" }, b.VirtualMachinesInBackupGroup.Select(v => v.Name).OrderBy(n => n));
        // The smart-element list holds the VM's Value string, not the VirtualMachine object.
        Assert.Equal(new object[] { test.Value }, b.VirtualMachinesInBackupGroupBySmartElement.ToArray());
        Assert.Equal("DC1", b.DatacenterMap[web].Name);
        Assert.Single(b.GetDisksToExport(web));
        Assert.True(b.IsSmartDisabled(test));
        Assert.False(b.IsSmartDisabled(web));
      });
    }

    [Fact]
    public void GenerationsComeFromTheItemOrTheGroupAndRotationKeepsTheNewest() {
      WithGroup((b, group) => {
        VirtualMachine web = Vm(b, "web01");
        Item(b, group, web.Value, "", 2);
        b.DbData.ChangeValueOfMethodParameter(group, DataProvider.EXPORTMETHOD_export, DataProvider.PARAMETERNAME_GENERATIONS, 3);
        b.DbData.ChangeValueOfMethodParameter(group, DataProvider.EXPORTMETHOD_export, DataProvider.PARAMETERNAME_BACKUPDATASTORE, "backup1");
        Save(b);
        // web01's item sets maxGen to 2. test01 has no item here, so it falls back to the group's
        // Generations parameter of 3.
        Assert.Equal(2, b.Generations(web));
        Assert.Equal(3, b.Generations(Vm(b, "test01")));
        // Four generation folders of web01 on backup1, with timestamps ending in 1 to 4, so the
        // fourth is the newest. Inventory.LocalPath turns each datastore path into a local
        // directory.
        string[] gens = Enumerable.Range(1, 4).Select(i => Inventory.LocalPath("[backup1] Local DS-VDR_web01_24010" + i + "-0100")).ToArray();
        try {
          foreach (string g in gens) {
            Directory.CreateDirectory(Path.Combine(g, LVDRBackup.VDR_SUCC_DIR));
            File.WriteAllText(Path.Combine(g, "web01.vmx"), "");
          }
          b.FetchVMsToBackup(null, false);
          // With two generations allowed and four present, the failsafe rotation removes the two
          // oldest and keeps 3 and 4. The plain rotation then keeps one fewer, leaving only 4.
          b.Rotate(web, true);
          Assert.Equal(new[] { false, false, true, true }, gens.Select(Directory.Exists));
          b.Rotate(web, false);
          Assert.Equal(new[] { false, false, false, true }, gens.Select(Directory.Exists));
        } finally {
          // Removes whatever generation folders are left, even after a failed assertion.
          foreach (string g in gens.Where(Directory.Exists)) Directory.Delete(g, true);
        }
      });
    }

    /// <summary>
    /// Throws unless exactly one VM of the loaded inventory has that name.
    /// </summary>
    static VirtualMachine Vm(LVDRBackup b, string name) => b.VmList.Single(v => v.Name == name);

    /// <summary>
    /// Adds a BackupItems row for a VM in DC1 in memory only; Save writes it.
    /// </summary>
    static void Item(LVDRBackup b, string group, string vm, string disk, int maxGen) {
      LVDR_DataSet.BackupItemsRow r = b.DbData.DataSet.BackupItems.NewBackupItemsRow();
      r.ID = vm;
      r.backupGroup = group;
      r.disk = disk;
      r.datacenter = "DC1";
      r.maxGen = maxGen;
      b.DbData.DataSet.BackupItems.Rows.Add(r);
    }

    /// <summary>
    /// DataRowCollection.Add fills the table's columns in column order.
    /// </summary>
    static void Row(DataTable t, params object[] values) => t.Rows.Add(values);

    /// <summary>
    /// Writes the four tables the tests change. WithGroup calls it again after marking rows
    /// deleted, which removes those rows from the database.
    /// </summary>
    static void Save(LVDRBackup b) {
      b.DbData.UpdateBackupItems();
      b.DbData.UpdateSmartElements();
      b.DbData.UpdateDisabledElements();
      b.DbData.UpdateParameters();
    }

    // A group of the vCenter 127.0.0.10 (with the logins of its ESX hosts) and a backup of it with the inventory loaded.
    static void WithGroup(Action<Backup, string> test) {
      // Twelve hex digits of a new GUID keep this group apart from others. The cleanup selects
      // rows by this name.
      string group = "test-" + Guid.NewGuid().ToString("N").Substring(0, 12);
      DataProvider dp = new DataProvider();
      // New CredentialsIDs start above the highest existing one (0 on an empty table), so the
      // three hosts get max+1 to max+3.
      int id = dp.DataSet.Hosts.Select(r => r.CredentialsID).DefaultIfEmpty(0).Max();
      LVDR_DataSet.HostsRow[] hosts = { Host(dp, ++id, "127.0.0.10", "administrator", "vcenter-pw"), Host(dp, ++id, "127.0.0.11", "root", "esx1-pw"), Host(dp, ++id, "127.0.0.12", "root", "esx2-pw") };
      hosts[0].IsVirtualCenter = true;
      dp.UpdateHosts();
      // In column order: the group name, a null, the vCenter's and esx1's CredentialsIDs, and the
      // export method.
      dp.DataSet.BackupGroups.Rows.Add(group, DBNull.Value, hosts[0].CredentialsID, hosts[1].CredentialsID, DataProvider.EXPORTMETHOD_export);
      dp.UpdateBackupGroups();
      Backup b = new Backup(group);
      try {
        // InitService returns 0 for a successful login and 1 for a refused one (see VcComTests).
        // The password is passed encrypted, as the Hosts rows store it.
        Assert.Equal(0, b.InitService("127.0.0.10", "administrator", LVDRComponent.Encrypt("vcenter-pw")));
        b.GetSingleInventory();
        test(b, group);
      } finally {
        // Deletes the group's rows from the backup's four tables and saves. The group row is
        // removed after Disconnect, and the host rows last.
        foreach (DataTable t in new DataTable[] { b.DbData.DataSet.BackupItems, b.DbData.DataSet.SmartElements, b.DbData.DataSet.DisabledElements, b.DbData.DataSet.Parameters })
          foreach (DataRow r in t.Select("backupgroup = '" + group + "'")) r.Delete();
        Save(b);
        b.Disconnect();
        dp.DataSet.BackupGroups.FindByName(group).Delete();
        dp.UpdateBackupGroups();
        foreach (LVDR_DataSet.HostsRow r in hosts) r.Delete();
        dp.UpdateHosts();
      }
    }

    /// <summary>
    /// Builds a host row that is neither vCenter nor physical, stores its password encrypted, and
    /// adds it unsaved. WithGroup flags the first row as the vCenter before UpdateHosts.
    /// </summary>
    static LVDR_DataSet.HostsRow Host(DataProvider dp, int id, string address, string user, string password) {
      LVDR_DataSet.HostsRow row = dp.DataSet.Hosts.NewHostsRow();
      row.CredentialsID = id;
      row.Address = address;
      row.UserName = user;
      row.Password = LVDRComponent.Encrypt(password);
      row.IsVirtualCenter = false;
      row.IsPhysical = false;
      dp.DataSet.Hosts.Rows.Add(row);
      return row;
    }
  }
}
