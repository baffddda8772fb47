/*
 * Service runs the program inside the test process and speaks its binary socket protocol, and
 * ServiceTests uses it to check the listener's commands. Every message is a 16-bit command number
 * or reply status, then tagged values, ended by the tag 127. The tags are 1 for an int, 2 for a
 * bool, 3 for a zero-terminated string of one byte per char, and 4 for a long. The static
 * constructor runs once, before Send is first used by any test class. All tests therefore share
 * one service and one database, which it empties first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using MySqlConnector;
using Seldara.LVDR;
using Seldara.LVDR.DB;
using Seldara.LVDR.SocketInterface;
using Xunit;

namespace LVDR.Tests {
  // The service started as mono-service starts it: Program's Main (run here, so the exe is the entry assembly whose
  // file version checkVersion reads) hands its services to ServiceBase.Run, the first (the listener) is started on
  // a database emptied of sets and hosts. Send talks to it on 127.0.0.1:4407.
  public static class Service {
    /// <summary>
    /// The reply text while the service is still loading; the static constructor polls until
    /// checkToolStatus returns something else.
    /// </summary>
    const string Initializing = "Tool is initializing, please wait...";
    static ServiceBase[] services;

    /// <summary>
    /// Takes the place of ServiceBase.Run, so Main's services are kept here instead of being handed
    /// to a service controller.
    /// </summary>
    static void Run(ServiceBase[] s) { services = s; }

    static Service() {
      using (var c = new MySqlConnection(Props.GetAppSettings("ConnectionString"))) {
        c.Open();
        // Clears sets, items, parameters and hosts of earlier runs so they cannot clash with the
        // IDs and names the tests use.
        new MySqlCommand("DELETE FROM Hosts; DELETE FROM BackupGroups; DELETE FROM BackupItems; DELETE FROM Parameters", c).ExecuteNonQuery();
      }
      // Points ServiceBase's non-public static RunService delegate at Run before Main executes, so
      // Main's call lands in Run.
      FieldInfo run = typeof(ServiceBase).GetField("RunService", BindingFlags.Static | BindingFlags.NonPublic);
      run.SetValue(null, Delegate.CreateDelegate(run.FieldType, typeof(Service).GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic)));
      // Runs Program's Main in this AppDomain, so the executable becomes the entry assembly.
      AppDomain.CurrentDomain.ExecuteAssembly(typeof(BackupManager).Assembly.Location);
      // ForceStart is looked up on the listener's own type and called without arguments.
      services[0].GetType().GetMethod("ForceStart").Invoke(services[0], null);
      // Polls every 200 ms. A SocketException means nothing is listening yet and leaves status
      // null; the initializing text means the service is still loading.
      for (object status = null; status == null || Initializing.Equals(status); Thread.Sleep(200))
        try { status = Send(dsclient_commands.checkToolStatus)[0]; } catch (SocketException) { }
    }

    // Sends one command with its values; returns the reply's values, or throws with the error text.
    public static object[] Send(dsclient_commands cmd, params object[] args) {
      // One connection per command. Reply reads up to the end tag, so the connection is disposed
      // only after the whole answer has arrived.
      using (var client = new TcpClient("127.0.0.1", 4407)) {
        byte[] req = Request(cmd, args);
        client.GetStream().Write(req, 0, req.Length);
        return Reply(client.GetStream());
      }
    }

    /// <summary>
    /// Example: checkVersion with "7.0" writes the command short, then tag 3, the bytes of "7.0"
    /// and a 0. With 0L it writes tag 4 and eight bytes. A char becomes one byte, so only chars
    /// below 256 survive. Any value that is not an int, bool or string is unboxed as long, which
    /// throws InvalidCastException for other types.
    /// </summary>
    public static byte[] Request(dsclient_commands cmd, params object[] args) {
      var req = new MemoryStream();
      var w = new BinaryWriter(req);
      w.Write((short)cmd);
      foreach (object a in args) {
        if (a is int) { w.Write((short)1); w.Write((int)a); }
        else if (a is bool) { w.Write((short)2); w.Write((bool)a); }
        else if (a is string) { w.Write((short)3); w.Write(((string)a).Select(ch => (byte)ch).ToArray()); w.Write((byte)0); }
        else { w.Write((short)4); w.Write((long)a); }
      }
      // 127 closes the values, so no value tag can be 127.
      w.Write((short)127);
      return req.ToArray();
    }

    /// <summary>
    /// Reads the status short, then values until tag 127. Any tag other than 1, 2 and 4 is read as
    /// a zero-terminated string. A non-zero status throws with the first value as its message, so
    /// an error reply must start with a string.
    /// </summary>
    public static object[] Reply(Stream stream) {
      var r = new BinaryReader(stream);
      short status = r.ReadInt16();
      var values = new List<object>();
      for (short tag; (tag = r.ReadInt16()) != 127; ) {
        if (tag == 1) values.Add(r.ReadInt32());
        else if (tag == 2) values.Add(r.ReadBoolean());
        else if (tag == 4) values.Add(r.ReadInt64());
        else {
          var s = new List<char>();
          for (byte b; (b = r.ReadByte()) != 0; ) s.Add((char)b);
          values.Add(new string(s.ToArray()));
        }
      }
      if (status != 0) throw new InvalidOperationException((string)values[0]);
      return values.ToArray();
    }

    /// <summary>
    /// Returns the error text of a command that must fail. The assertion fails if the command
    /// succeeds.
    /// </summary>
    public static string Error(dsclient_commands cmd, params object[] args) =>
      Assert.Throws<InvalidOperationException>(() => Send(cmd, args)).Message;
  }

  public class ServiceTests {
    const string Vc = "127.0.0.10", VcUser = "administrator", VcPass = "vcenter-pw";

    /// <summary>
    /// The set gets three empty strings, two false flags and the given licence count.
    /// </summary>
    static object[] CreateSet(int id, string name, int licences) =>
      Service.Send(dsclient_commands.createBackupGroup, id, name, @"DOMAIN\" + Vc, VcUser, VcPass, "backup1", "", "", "", false, false, licences);

    [Fact]
    public void CheckToolStatusAndCheckVersionHandOutTheCookieThenRefuseAnother() {
      Assert.StartsWith("Tool is ", (string)Service.Send(dsclient_commands.checkToolStatus)[0]);
      // A cookie of 0 asks for the hardware cookie, which comes back as the only value. The
      // returned cookie is then accepted with an empty reply, and cookie+1 is refused.
      long cookie = (long)Service.Send(dsclient_commands.checkVersion, "7.0", 0L, "7.0", "1.0", "W").Single();
      Assert.Equal(HardwareKeyGen.Value(), cookie);
      Assert.Empty(Service.Send(dsclient_commands.checkVersion, "7.0", cookie, "7.0", "1.0", "L"));
      Assert.Equal("Local DS-VDR Tool hardware cookie does not match.", Service.Error(dsclient_commands.checkVersion, "7.0", cookie + 1, "7.0", "1.0", "W"));
      // A client version of 8.0 against the tool's 7.0 is refused, and the error text starts with
      // the tool's version.
      Assert.StartsWith("Local DS-VDR Tool version: 7.0.0.0", Service.Error(dsclient_commands.checkVersion, "8.0", 0L, "7.0", "1.0", "W"));
    }

    [Fact]
    public void SyncLicenseHandsOutTheCookieAndCountsTheVMs() {
      // A zero cookie gets back 0 and the cookie, while 1L is refused.
      object[] reply = Service.Send(dsclient_commands.syncLicense, 0L, 5);
      Assert.Equal(new object[] { 0, HardwareKeyGen.Value() }, reply);
      Assert.Equal("Hardware cookie does not match.", Service.Error(dsclient_commands.syncLicense, 1L, 5));
    }

    [Fact]
    public void CreateBackupGroupWritesTheSetAndItsVCenter() {
      Assert.Empty(CreateSet(1, "set1", 10));
      var data = new DataProvider().DataSet;
      LVDR_DataSet.BackupGroupsRow set = data.BackupGroups.FindByName("set1");
      // The given ID becomes SetID and the export method is export. A Hosts row for the vCenter is
      // marked IsVirtualCenter, the export host has the same address, and backup1 is stored as the
      // Backup Datastore parameter.
      Assert.Equal(1, set.SetID);
      Assert.Equal("export", set.ExportMethod);
      LVDR_DataSet.HostsRow vc = data.Hosts.FindByCredentialsID(set.VcHost);
      Assert.True(vc.IsVirtualCenter && vc.Address == Vc && vc.UserName == VcUser);
      Assert.Equal(Vc, data.Hosts.FindByCredentialsID(set.ExportHost).Address);
      Assert.Equal("backup1", new DataProvider().FindByBackupGroupExportMethodName("set1", "export", "Backup Datastore").Value);
      // A second set with the same name is refused, and so is a set with a licence count of 0.
      Assert.Equal("Group name already exists", Assert.Throws<InvalidOperationException>(() => CreateSet(2, "set1", 10)).Message);
      Assert.Equal("The licensing limit has been reached.", Assert.Throws<InvalidOperationException>(() => CreateSet(3, "set3", 0)).Message);
    }

    [Fact]
    public void GetVCentersListsTheConfiguredVCenter() {
      // Any refusal is ignored. The list holds only this address because the hosts table was
      // emptied and every test set uses the same vCenter.
      try { CreateSet(4, "vcenters", 10); } catch (InvalidOperationException) { }
      Assert.Equal(new object[] { Vc }, Service.Send(dsclient_commands.getVCenters));
    }

    [Fact]
    public void ConverterCredentialsAreStoredAndReadBack() {
      // Setting the credentials twice leaves only the second password.
      Assert.Empty(Service.Send(dsclient_commands.setConverterCredentials, "convadmin", "old-pass"));
      Assert.Empty(Service.Send(dsclient_commands.setConverterCredentials, "convadmin", "Conv-pass1"));
      Assert.Equal(new object[] { "convadmin", "Conv-pass1" }, Service.Send(dsclient_commands.getConverterCredentials));
    }

    // A request that arrives in pieces (here cut after its first byte, then inside a string) is read whole, and a
    // second request on the same connection is read from its own command number.
    [Fact]
    public void RequestsSplitOverReadsOrSentOnOneConnectionAreAnswered() {
      byte[] status = Service.Request(dsclient_commands.checkToolStatus), version = Service.Request(dsclient_commands.checkVersion, "7.0", 0L, "7.0", "1.0", "W");
      using (var client = new TcpClient("127.0.0.1", 4407) { ReceiveTimeout = 20000 }) {
        NetworkStream stream = client.GetStream();
        // Sends the first cut bytes, waits half a second, then sends the rest.
        void SendInTwo(byte[] req, int cut) {
          stream.Write(req, 0, cut);
          Thread.Sleep(500);
          stream.Write(req, cut, req.Length - cut);
        }
        // Cutting after byte 1 splits the 16-bit command number itself.
        SendInTwo(status, 1);
        Assert.StartsWith("Tool is ", (string)Service.Reply(stream)[0]);
        SendInTwo(version, 5);  // cut after the first "7"
        Assert.Equal(HardwareKeyGen.Value(), (long)Service.Reply(stream).Single());
      }
    }

    [Fact]
    public void UnknownCommandNumbersAreRefused() {
      // Each of 0, 27 and 127 gets an error reply with this text.
      foreach (int cmd in new[] { 0, 27, 127 })
        Assert.Equal("Unknown command", Service.Error((dsclient_commands)cmd));
    }
  }
}
