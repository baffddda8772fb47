/*
 * Queries remote Windows hosts through WMI using one set of credentials. The constructor decrypts
 * the password into shared ConnectionOptions with impersonation, and each query builds a scope on
 * the host's root\cimv2 namespace. GetDiskInfo pings first and returns null when there is no
 * usable reply. Otherwise it returns the name, size and free space of disks with DriveType 3.
 * GetWindowsInfo joins caption, description and version for each operating system entry.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace Seldara.LVDR.WMI
{
    public class WMIinfo
    {
        private ConnectionOptions oConn = null;

        private ManagementScope oMs = null;

        private ObjectQuery oQuery = null;

        private ManagementObjectSearcher oSearcher = null;

        public WMIinfo(string user, string password)
        {
            oConn = new ConnectionOptions();
            oConn.Impersonation = ImpersonationLevel.Impersonate;
            oConn.Username = user;
            oConn.Password = LVDRComponent.Decrypt(password, false);
            oConn.Authentication = AuthenticationLevel.Default;
        }


        public ManagementObjectCollection GetDiskInfo(string host)
        {

            using (Ping ping = new Ping())
            {

                try
                {
                    PingReply reply = ping.Send(host);
                    // Callers must handle a null result, which comes from a ping exception, a null
                    // reply or a reply without options, as well as an empty collection.
                    if (reply == null) return null;
                    if (reply.Options == null) return null;
                }
                catch (Exception e)
                {
                    return null;
                }
                finally
                {
                    if (ping != null) ping.Dispose();
                }
            }
            
            // Scope, query and searcher are stored in fields that every call replaces.
            oMs = new ManagementScope(@"\\" + host + @"\root\cimv2", oConn);
            oQuery = new ObjectQuery("select FreeSpace,Size,Name from Win32_LogicalDisk where DriveType=3");

            oSearcher = new ManagementObjectSearcher(oMs, oQuery);
            return oSearcher.Get();
        }


        public string GetWindowsInfo(string host)
        {
            oMs = new ManagementScope(@"\\" + host + @"\root\cimv2", oConn);
            oQuery = new ObjectQuery("Select * from Win32_operatingSystem");

            oSearcher = new ManagementObjectSearcher(oMs, oQuery);
            string hostInfo = "";
            foreach (ManagementObject item in oSearcher.Get())
            {
                hostInfo += "\r\n" + item["Caption"] + " ";
                hostInfo += item["Description"] + " ";
                // A missing Version makes ToString throw, while a missing Caption or Description
                // is joined as empty text.
                hostInfo += item["Version"].ToString();
            }
            return hostInfo;
        }
    }
}
