/*
 * Part of the backup class that works against vCenter objects: it finds a VM's ethernet cards
 * attached to a given distributed portgroup, returns or creates a VM folder by name in a
 * datacenter, and gathers the stored backup generations of every VM in the backup group into one
 * table. Folder lookup uses the shared folderListFull list and currentDatacenterMap, and the
 * generation search reports progress through the given worker, which it also stores on the
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Remoting;
using System.Management;
using System.Net.Sockets;
using System.Data;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;

using Vim25Api;
using SshLib;



namespace Seldara.LVDR
	{
	public partial class LVDRBackup : LVDRVcCom
		{


		public List<VirtualEthernetCard> FindEthernetDevicesForDVS(VirtualMachine v, ManagedObjectReference nic)
			{
			// Only a DVPortgroupConfigInfo config yields a key; any other kind of network leaves
			// the key empty, so an empty list is returned.
			object[] objs = GetProperties(v, nic, new string[] { "config" }, null);
			string switchUuid = "";
			List<VirtualEthernetCard> VMNics = new List<VirtualEthernetCard>();
			if (objs[0] is DVPortgroupConfigInfo) {
				switchUuid = ((DVPortgroupConfigInfo)objs[0]).key;
				}
			if (!string.IsNullOrEmpty(switchUuid))
				{
				foreach (VirtualDevice device in v.Config.hardware.device)
					{
					if (device is VirtualEthernetCard)
						{
						VirtualEthernetCard ethCardTemp = (VirtualEthernetCard)device;
						// The card's portgroup key is compared case-insensitively with the
						// portgroup key; cards with other backings are skipped.
						if (ethCardTemp.backing is VirtualEthernetCardDistributedVirtualPortBackingInfo
							&& ((VirtualEthernetCardDistributedVirtualPortBackingInfo)ethCardTemp.backing).port.portgroupKey
							.ToLower().Equals(switchUuid.ToLower()))
							{
							VMNics.Add(ethCardTemp);
							}
						}
					}
				}
			return VMNics;
			}


		protected ManagedObjectReference CreateFolderInVC(Datacenter dc, string folderName, VirtualMachine vm)
			{
			if (dc == null)
				{
				return null;
				}
			if (string.IsNullOrEmpty(folderName))
				{
				return null;
				}
			// Remove leading and trailing spaces from the folder name.
			folderName = folderName.Trim();

			ManagedObjectReference _vmFolderMo2;
			try {


				// Check whether folder already exists
				foreach (VmFolder fldr in folderListFull)
					{
					// Only folders in the VM's current datacenter count, and the first whose name
					// equals the trimmed name exactly is reused. A failed lookup is only logged,
					// and creation still goes ahead.
					if (IsInDatacenter(fldr, currentDatacenterMap[vm]))
						{
						if (fldr.Name == folderName)
							{
							return VmFolder.GetMOref(fldr.Id);
							}
						}
					} // foreach

				} catch (System.Exception e) {
					WriteToLog(vm, ("ERROR: Fetching VmFolder failed." + "\r\n" + e.ToString()), System.Diagnostics.EventLogEntryType.Warning, 0, true);
					}



			// The new folder is created under the datacenter's root vmFolder.
			_vmFolderMo2 = CreateVmFolder(vm, (ManagedObjectReference)this.GetProperties(
				vm, Datacenter.GetMOref(dc.Id), new string[] { "vmFolder" }, null)[0], folderName);

			if (_vmFolderMo2 == null)
				{
				
				// If the folder could not be created, fall back to the datacenter's vm folder,
				// and as a last resort to the vm's own parent folder.
				try {
					return (ManagedObjectReference)this.GetProperties(
						vm, Datacenter.GetMOref(dc.Id), new string[] { "vmFolder" }, null)[0];
					} catch {}

				// Reached only when reading the datacenter's vmFolder throws.
				_vmFolderMo2 = vm.Parent;
				}
			return _vmFolderMo2;
			}





		public DataTable SearchGenerationsForCurrenBackupGroup(BackgroundWorker bw)
			{
			this.bw = bw;
			DataTable ret = new DataTable();
			ret.Columns.Add("name");
			ret.Columns.Add("path");
			ret.Columns.Add("succ");
			ret.Columns.Add("size");
			ret.Columns.Add("incb");
			ret.Columns.Add("chkDelGen");
			ret.Columns.Add("vmidvc");

			if (string.IsNullOrEmpty(_backupGroup))
			  {
				UpdateProgressThread(PROGRESS_STEP_0, null, "Error (no backupgroup specified)");
				return ret;
				}


			DataRow row = null;
			VMsToRunTotal = VMsInBackupGroup.Count;
			int counter = 0;
			foreach (VirtualMachine vm in VMsInBackupGroup)
				{
				// Integer division: with 3 VMs, 100 / 3 = 33, so progress runs 0, 33, 66 before
				// the final 100; with more than 100 VMs every step reports 0. An empty group skips
				// the loop, so there is no division by zero.
				bw.ReportProgress(100 / VMsToRunTotal * counter++);
					
				UpdateProgressThread(-17, null, "Fetching generations (" + vm.Name + ")...");
				Thread.Sleep(2000);
				DataTable res = FindGenerationsSorted(null, vm, this.GetVimVcenter(vm));
				if (res != null && res.Rows.Count > 0)
					{
					foreach (DataRow srcrow in res.Rows)
						{
						row = ret.NewRow();
						row["name"] = vm.Name;
						row["path"] = srcrow[LVDRBackup.DTA_COL_DIR];
						row["succ"] = srcrow[LVDRBackup.DTA_COL_SUCC];
						try
							{
						  // Kilobytes become whole megabytes, e.g. 5,000,000 KB gives 4882; a
						  // value that does not parse is stored as "-1".
						  row["size"] = long.Parse(srcrow[LVDRBackup.DTA_COL_SPACE_KB].ToString()) / 1024;
							}
						catch {row["size"] = "-1"; }
						row["incb"] = "";
						row["vmidvc"] = vm.Value;
						ret.Rows.Add(row);
						}
					}
				}
			// Marks every added row as unchanged.
			ret.AcceptChanges();
			bw.ReportProgress(100);
			return ret;
					


			}




		public void RunBackupAndMail(string ScheduleInf, Hashtable VMsRunningBackup, Hashtable IPsGloballyInUse)
			{
			// Passes null for the last argument of the four-argument overload.
			RunBackupAndMail(ScheduleInf, VMsRunningBackup, IPsGloballyInUse, null);
			}

   
    private String escapeFileChars(String filename) {
    	// Removes the characters Windows forbids in file names; a name made only of them comes
    	// back empty.
    	return filename.Replace("*", "")
    					.Replace("/", "")
						.Replace("\\", "")
						.Replace(":", "")
						.Replace("?", "")
						.Replace("\"", "")
						.Replace("<", "")
						.Replace(">", "")
						.Replace("|", "");
    }
	}


	}
