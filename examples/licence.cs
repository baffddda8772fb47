// Example of the licence library (001 DorleVo): sets credentials, connects, asks for licensed VMs.
// Build and run: see README.md, "The licence library".
using System;

class LicenceExample {
  static void Main() {
    DorleVo.Interface.SetCredentials("admin", "secret");
    bool connected = DorleVo.Interface.Connect("127.0.0.1");
    Console.WriteLine("Connected: " + connected);
    Console.WriteLine("Licensed VMs: " + DorleVo.Interface.GetLicensedVMs(5, 12345));
  }
}
