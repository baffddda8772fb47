/*
 * Tests LVDRManager.GetInstance and GetVcInventories with two vCenter rows added to the database,
 * one with a wrong password. GetInstance(true) returns a new instance on each call, and
 * GetInstance(false) returns the current one. The VC map then holds only the vCenter that logged
 * in. The finally block disconnects and removes the added rows.
 */
using System.Linq;
using Seldara.LVDR;
using Seldara.LVDR.DB;
using Xunit;

namespace LVDR.Tests {
  // Needs the MariaDB database of db.sh and the vCenter of stubs/Vim25Api/vim25api.xml (127.0.0.11 is an ESX there).
  public class ManagerTests {
    [Fact]
    public void GetInstanceBuildsItsInventoryFromTheVcenterRowsOfTheDatabase() {
      DataProvider dp = new DataProvider();
      // IDs above the current maximum keep the added rows apart from existing hosts.
      int id = dp.DataSet.Hosts.Select(r => r.CredentialsID).DefaultIfEmpty(0).Max();
      LVDR_DataSet.HostsRow[] rows = { Vcenter(dp, ++id, "127.0.0.10", "vcenter-pw"), Vcenter(dp, ++id, "127.0.0.11", "wrong-pw") };
      dp.UpdateHosts();
      LVDRManager tm = null;
      try {
        LVDRManager first = LVDRManager.GetInstance(true);
        tm = LVDRManager.GetInstance(true);
        Assert.NotSame(first, tm);
        Assert.Same(tm, LVDRManager.GetInstance(false));
        tm.GetVcInventories(true);
        Assert.False(tm.VC.Contains("127.0.0.11"));
        LVDRBackup bak = (LVDRBackup)tm.VC["127.0.0.10"];
        // Assert.Subset checks that the three expected names are all among the VM names.
        Assert.Subset(bak.VmList.Select(v => v.Name).ToHashSet(), new[] { "web01", "db01", "test01" }.ToHashSet());
      } finally {
        if (tm != null) tm.Disconnect();
        foreach (LVDR_DataSet.HostsRow r in rows) r.Delete();
        dp.UpdateHosts();
        // GetInstance(true) disconnected the manager the service holds; a cancelled sync makes the service load it again.
        Service.Send(Seldara.LVDR.SocketInterface.dsclient_commands.StartSync);
        Service.Error(Seldara.LVDR.SocketInterface.dsclient_commands.EndSync, false);
      }
    }

    static LVDR_DataSet.HostsRow Vcenter(DataProvider dp, int id, string address, string password) {
      LVDR_DataSet.HostsRow row = dp.DataSet.Hosts.NewHostsRow();
      row.CredentialsID = id;
      row.Address = address;
      row.UserName = "administrator";
      row.Password = LVDRComponent.Encrypt(password);
      row.IsVirtualCenter = true;
      row.IsPhysical = false;
      dp.DataSet.Hosts.Rows.Add(row);
      return row;
    }
  }
}
