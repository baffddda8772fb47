using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Seldara.LVDR.SocketInterface {
  /// <summary>
  /// The hardware cookie: a hash of this machine's network adapter addresses and processor count.
  /// </summary>
  public static class HardwareKeyGen {
    static Int64 key;

    public static Int64 Value() {
      if (key == 0) {
        string hw = String.Join(";", NetworkInterface.GetAllNetworkInterfaces()
          .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
          .Select(n => n.GetPhysicalAddress().ToString()).OrderBy(a => a)) + ";" + Environment.ProcessorCount;
        using (SHA256 sha = SHA256.Create())
          key = BitConverter.ToInt64(sha.ComputeHash(Encoding.ASCII.GetBytes(hw)), 0);
      }
      return key;
    }
  }
}
