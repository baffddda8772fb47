/*
 * Queries a remote Windows host over WMI with credentials set once in the constructor. Each query
 * rebuilds the scope, query and searcher fields for the given host, so those fields hold only the
 * last call's objects.
 */
using System;
using System.Management; // System.Management.dll needs to be referenced

namespace Seldara.LVDR.WMI
{
	public class WMIinfo
	{
		private ConnectionOptions oConn;
		private ManagementScope oMs;
		private ObjectQuery oQuery;
		private ManagementObjectSearcher oSearcher;

		public WMIinfo(string user, string password)
		{
			oConn = new ConnectionOptions();
			oConn.Impersonation = ImpersonationLevel.Impersonate;
			oConn.Username = user;
			// The stored password is passed through LVDRComponent.Decrypt before use.
			oConn.Password = LVDRComponent.Decrypt(password, false);
			oConn.Authentication = AuthenticationLevel.Default;
		}

		//obtain disk info from remote server
		public ManagementObjectCollection GetDiskInfo(string host)
		{
			try
			{
				oMs = new ManagementScope(
				@"\\" + host + @"\root\cimv2", oConn);

				// DriveType=3 limits results to local fixed disks; any exception up to Get returns
				// null.
				oQuery = new ObjectQuery("select FreeSpace,Size,Name from Win32_LogicalDisk where DriveType=3");

				oSearcher = new ManagementObjectSearcher(oMs, oQuery);

				return oSearcher.Get();
			}
			catch (Exception)
			{
				return null;
			}
		}

		//Obtain Windows Info from remote server
		public string GetWindowsInfo(string host)
		{
			oMs = new ManagementScope(
			@"\\" + host + @"\root\cimv2", oConn);

			oQuery = new ObjectQuery("Select * from Win32_operatingSystem");

			oSearcher = new ManagementObjectSearcher(oMs, oQuery);

			// Get the properties in the management object
			string osinfo = "";
			foreach (ManagementObject oReturn in oSearcher.Get())
			{
				// Each operating system instance adds a new line of caption, description and
				// version; exceptions here are not caught.
				osinfo += "\r\n" + oReturn["Caption"] + " ";
				osinfo += oReturn["Description"] + " ";
				osinfo += oReturn["Version"].ToString();

			}

			return osinfo;
		}
	}
}
