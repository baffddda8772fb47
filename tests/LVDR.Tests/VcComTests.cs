/*
 * Checks LVDRVcCom against the vCenter described by vim25api.xml. That file is loaded once from
 * the folder of the Vim25Api assembly and read for the expected address, login and names. The
 * nested VcCom exposes the protected inventory lists and the DataProvider. Connected logs in, Load
 * fills the lists, and the tests compare them with the XML and check how backup folder names are
 * built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Seldara.LVDR;
using Seldara.LVDR.DB;
using Vim25Api;
using Xunit;

namespace LVDR.Tests {
  // Needs the MariaDB database of db.sh and the Vim25Api stand-in, whose data file gives the expected inventory.
  public class VcComTests {
    class VcCom : LVDRVcCom {
      /// <summary>
      /// Sets the protected group name directly; tests that need no group pass null.
      /// </summary>
      public VcCom(string group) { _backupGroup = group; }
      public void Load() => GetInventory();
      public List<HostSystem> Hosts => hostList;
      public List<Datacenter> Datacenters => datacenterList;
      public List<VmFolder> Folders => folderListFull;
      public List<Datastore> Datastores => datastores;
      public DataProvider Dp => dp;
    }

    static readonly XmlElement Data = Load();

    static XmlElement Load() {
      var x = new XmlDocument();
      x.Load(Path.Combine(Path.GetDirectoryName(typeof(VimBinding).Assembly.Location), "vim25api.xml"));
      return x.DocumentElement;
    }

    /// <summary>
    /// The name attributes of the matched elements, sorted so they compare with the sorted
    /// inventory names.
    /// </summary>
    static string[] Names(string xpath) => Data.SelectNodes(xpath).Cast<XmlElement>().Select(e => e.GetAttribute("name")).OrderBy(n => n).ToArray();

    static VcCom Connected() {
      var vc = new VcCom(null);
      // The XML holds the password in clear text, so it is encrypted the way host rows store it. A
      // result of 0 means logged in.
      Assert.Equal(0, vc.InitService(Data.GetAttribute("address"), Data.GetAttribute("user"), LVDRComponent.Encrypt(Data.GetAttribute("password"))));
      return vc;
    }

    [Fact]
    public void TheStoredPasswordLogsInAndAWrongOneIsRefused() {
      Connected();
      Assert.Equal(1, new VcCom(null).InitService(Data.GetAttribute("address"), Data.GetAttribute("user"), LVDRComponent.Encrypt("wrong")));
      // A password that was never encrypted fails too, returning 1 like a wrong one.
      Assert.Equal(1, new VcCom(null).InitService(Data.GetAttribute("address"), Data.GetAttribute("user"), "not encrypted"));
    }

    [Fact]
    public void TheInventoryIsReadFromTheVCenter() {
      VcCom vc = Connected();
      vc.Load();
      Assert.Equal(Names("datacenter"), vc.Datacenters.Select(d => d.Name).OrderBy(n => n));
      Assert.Equal(Names("//host"), vc.Hosts.Select(h => h.Name).OrderBy(n => n));
      Assert.Equal(Names("//datastore"), vc.Datastores.Select(d => d.Name).OrderBy(n => n));
      // At least one folder carries the VM-folder name and is the VMFolder of some datacenter,
      // matched by Id.
      Assert.Contains(vc.Folders, f => f.Name == LVDRVcCom.VMFOLDER_VM && vc.Datacenters.Any(d => d.VMFolder.Value == f.Id));
      // GetIp must return each host's address as listed in the XML. The previous test shows that a
      // host built with only a name yields that name.
      foreach (XmlElement h in Data.SelectNodes("//host"))
        Assert.Equal(h.GetAttribute("address"), LVDRComponent.GetIp(vc.Hosts.Single(s => s.Name == h.GetAttribute("name"))));
      foreach (XmlElement e in Data.SelectNodes("//vm")) {
        VirtualMachine vm = vc.VmList.Single(v => v.Name == e.GetAttribute("name"));
        Assert.Equal(e.GetAttribute("host"), vc.GetVmHost(vm).Name);
        Assert.Equal(((XmlElement)e.ParentNode).GetAttribute("name"), vc.FindDatacenter(vm).Name);
        Assert.NotNull(vc.Dp.DataSet.VirtualMachines.Rows.Find(vm.Value));
      }
      // No VM of the inventory has a backup VM's name.
      Assert.DoesNotContain(vc.VmList, vc.IsLVDRBackupVmName);
    }

    [Fact]
    public void BackupFoldersAreNamedAfterTheVmAndTimestamp() {
      Assert.Equal("esx9", LVDRComponent.GetIp(new HostSystem("host-9") { Name = "esx9" }));
      string group = "test-" + Guid.NewGuid().ToString("N").Substring(0, 8);
      var vc = new VcCom(group);
      LVDR_DataSet.BackupGroupsRow row = vc.Dp.DataSet.BackupGroups.NewBackupGroupsRow();
      row.Name = group;
      row.ExportMethod = DataProvider.EXPORTMETHOD_export;
      vc.Dp.DataSet.BackupGroups.Rows.Add(row);
      vc.Dp.ChangeValueOfMethodParameter(group, row.ExportMethod, DataProvider.PARAMETERNAME_BACKUPDATASTORE, "backup1");
      var vm = new VirtualMachine("vm-1") { Name = "web01" };
      // With datastore backup1 and no custom target, the folder is "[backup1]", then the prefix
      // and VM name, an underscore, the timestamp, and a trailing slash.
      string dir = vc.BackupDir35(vm, "240305-1432"), head = "[backup1] Local DS-VDR_web01";
      Assert.Equal(head + "_240305-1432/", dir);
      // Both timestamp patterns match right after the VM name, and the old pattern also matches a
      // date-only stamp.
      Assert.Equal(head.Length, Regex.Match(dir, LVDRComponent.timestampLocationPattern).Index);
      Assert.Equal(head.Length, Regex.Match(dir, LVDRComponent.oldTimestampLocationPattern).Index);
      Assert.Equal(head.Length, Regex.Match(head + "_240305/", LVDRComponent.oldTimestampLocationPattern).Index);
      // A VM named from the prefix, the VM name, the timestamp and this group counts as a backup
      // of web01 from the current group.
      Assert.True(vc.IsLVDRBackupOfVMfromCurrentBackupGroup(new VirtualMachine("vm-2") { Name = "Local DS-VDR_web01_240305-1432_" + group }, vm));
      vc.Dp.ChangeValueOfMethodParameter(group, row.ExportMethod, DataProvider.PARAMETERNAME_CUSTOMTARGETLOCATION, "/lvdr/");
      vc.Dp.ChangeValueOfMethodParameter(group, row.ExportMethod, DataProvider.PARAMETERNAME_TARGETLOCATIONVMFOLDERGROUP, "true");
      // With a custom target of /lvdr/ and the per-group VM folder switched on, the leading slash
      // is dropped. The folder moves under lvdr on the datastore, inside a folder named after the
      // VM and the group.
      Assert.Equal("[backup1] lvdr/Local DS-VDR_web01_" + group + "/Local DS-VDR_web01_240305-1432/", vc.BackupDir35(vm, "240305-1432"));
    }
  }
}
