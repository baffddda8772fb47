/*
 * Connects to a native library over HTTPS and reads its license count. SetCredentials stores a
 * username and password in static state, which Connect later sends, so it must be called first.
 * Connect builds the address, copies it and the credentials into unmanaged ANSI strings, calls the
 * native Connect, frees the strings, and prints the native error text on failure.
 */
using System;
using System.Runtime.InteropServices;

namespace DorleVo {
  internal struct _credentials {
    public string Username;
    public string Password;
  }

  public class Interface {
    private static _credentials m_cred;

    [DllImport("VMware_VDR_Lib.dll", EntryPoint = "GetLicense")]
    static extern public int GetLicense(int usedVMs, Int64 hdwrKey);

    [DllImport("VMware_VDR_Lib.dll", EntryPoint = "Connect")]
    static extern public int Connect(IntPtr ip, IntPtr username, IntPtr password);

    [DllImport("VMware_VDR_Lib.dll", EntryPoint = "GetErrorText")]
    static extern public IntPtr GetErrorText();

    static public void SetCredentials(string user, string pass) {
      m_cred.Username = user;
      m_cred.Password = pass;
    }

    static public bool Connect(string ip) {
      string fullip = "https://" + ip + ":4411";

      IntPtr unmanaged_ip;
      IntPtr username;
      IntPtr password;

      unmanaged_ip = Marshal.StringToHGlobalAnsi(fullip);
      username = Marshal.StringToHGlobalAnsi(m_cred.Username);
      password = Marshal.StringToHGlobalAnsi(m_cred.Password);

      int result = Interface.Connect(unmanaged_ip, username, password);

      // The unmanaged copies are freed as soon as the call returns, whatever its result.
      Marshal.FreeHGlobal(unmanaged_ip);
      Marshal.FreeHGlobal(username);
      Marshal.FreeHGlobal(password);

      // Zero means success; any other value takes the error path.
      if (result == 0)
        return true;

      Console.WriteLine(Marshal.PtrToStringAnsi(Interface.GetErrorText()));

      return false;
    }

    static public int GetLicensedVMs(int usedVMs, Int64 hdwrKey) {
      return Interface.GetLicense(usedVMs, hdwrKey);
    }
  }

}
