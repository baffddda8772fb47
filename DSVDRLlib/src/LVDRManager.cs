/*
 * Keeps one process-wide manager that holds a vSphere inventory (an LVDRBackup) for each vCenter
 * host row of the local DataProvider, or one direct-host inventory when no vCenter is configured,
 * in a Hashtable keyed by host address. GetInstance creates or rebuilds it under a lock, and it
 * can also fill the table by copying from a RemoteBackupCache reached over .NET Remoting TCP on
 * localhost. Callers change VMs' ModifiedConfig, directly or through the group-removal methods,
 * and then UpdateVMConfig writes the changed backup-group assignments into each VM's extraConfig
 * and a custom field through a reconfigure task. UpdateCustomFieldForAllVMs rebuilds that custom
 * field for every VM from the backup groups and their disabled elements, and the WMI methods
 * refresh disk details of VCB proxies and physical machines. Disconnect closes every session and
 * sets the table to null, so GetVcInventories must rebuild it before the inventory methods are
 * used again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Management;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

using Seldara.LVDR.DB;
using Seldara.LVDR.WMI;
using Vim25Api;

namespace Seldara.LVDR
{
    /// <summary>
    /// Singleton: the constructor is protected, so instances come from GetInstance, which stores
    /// the one shared object in the static instance field.
    /// </summary>
    [Serializable]
    public class LVDRManager
    {
        /// <summary>
        /// The shared manager returned by GetInstance; it is replaced whenever GetInstance is
        /// called with refreshData set.
        /// </summary>
        protected static LVDRManager instance = null;
        /// <summary>
        /// When set, LVDRBackup objects created or reused later by this manager have file logging
        /// turned off.
        /// </summary>
        protected bool disableLoggingToFile = false;

        /// <summary>
        /// One TCP channel for the whole process, registered with remoting on first use; it also
        /// serves as the lock object that serializes GetInstance.
        /// </summary>
        protected static TcpChannel chan = new TcpChannel();
        /// <summary>
        /// Proxy to the remoting server's backup cache, assigned by CreateLocalInstanceFromRemote.
        /// </summary>
        protected static RemoteBackupCache remObject = null;

        /// <summary>
        /// Name of the vSphere custom field in which each VM's list of backup groups is shown.
        /// </summary>
        public const string CUSTFIELDS_VDR_BACKUP_GROUP = "Local DS-VDR Backup Group";
        private const string PARAMETERNAME_BACKUP_DATASTORE = "Backup Datastore";
        private const string PARAMETERNAME_EXPORTHOST = "Export Host";


        public static LVDRManager GetInstance()
        {

            return GetInstance(false, false);

        }

        public static LVDRManager GetInstance(bool refreshData)
        {
            return GetInstance(refreshData, false);
        }

        public static LVDRManager GetInstance(bool refreshData, bool allowCachedData)
        {
            // Locking the static channel object keeps two threads from creating or replacing the
            // singleton at the same moment.
            lock (chan)
            {
                if (refreshData == true)
                {
                    try
                    {
                        // On the first refresh instance is still null, so this throws and the
                        // empty catch ignores it; otherwise the old manager's sessions are closed
                        // before it is replaced.
                        instance.Disconnect();
                    }
                    catch
                    {

                    }
                    instance = new LVDRManager();
                    // With allowCachedData the new manager is filled from the remoting server
                    // instead of connecting to each vCenter here; any failure is swallowed and
                    // leaves the new manager with an empty inventory table.
                    if (allowCachedData == true)
                    {
                        // Drops the old proxy reference before a fresh one is fetched by
                        // CreateLocalInstanceFromRemote.
                        remObject = null;
                        try
                        {
                            LVDRManager.CreateLocalInstanceFromRemote();
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    // Without refreshData the existing manager is reused, and remote data is
                    // loaded only when the manager is created for the first time.
                    if (instance == null)
                    {
                        instance = new LVDRManager();
                        if (allowCachedData == true)
                        {
                            try
                            {
                                LVDRManager.CreateLocalInstanceFromRemote();
                            }
                            catch
                            {

                            }
                        }

                    }
                }
            }
            return instance;
        }


        /// <summary>
        /// Set to true by GetVcInventories and by CreateLocalInstanceFromRemote, even when loading
        /// then fails.
        /// </summary>
        protected bool initialized = false;
        /// <summary>
        /// Maps a vCenter address to its LVDRBackup; the empty-string key is used for the
        /// direct-host fallback. Set to null by Disconnect.
        /// </summary>
        protected Hashtable VCinventories = new Hashtable();

        protected DataProvider dp;

        protected LVDRManager()
        {
            initialized = false;
            dp = new DataProvider();
        }

        /// <summary>
        /// Rebuilds the inventory table from the Hosts rows flagged isvirtualcenter=1, connecting
        /// with each row's stored credentials and loading its inventory.
        /// </summary>
        public void GetVcInventories(bool showWarningsAsMessageBox)
        {

            try
            {
                // The flag is set before loading, so it stays true even if the load below throws.
                initialized = true;
                if (VCinventories == null)
                {
                    VCinventories = new Hashtable();
                }
                VCinventories.Clear();
                DataRow[] vcs = dp.DataSet.Hosts.Select("isvirtualcenter=1");
                foreach (LVDR_DataSet.HostsRow vc in vcs)
                {
                    // Hosts rows with a repeated address are loaded only once, under the first
                    // row's credentials.
                    if (!VCinventories.Contains(vc.Address))
                    {
                        LVDRBackup bak = new LVDRBackup(null);
                        if (disableLoggingToFile == true) bak.LoggingToFile = false;
                        int error = bak.InitService(vc.Address, vc.UserName, vc.Password);
                        // When showWarningsAsMessageBox is false, the inventory is loaded and kept
                        // even if InitService returned a nonzero error code; when true, only hosts
                        // that connected with code 0 are kept.
                        if ((showWarningsAsMessageBox == false) || (error == 0))
                        {
                            bak.GetSingleInventory();
                            if (VCinventories.Contains(vc.Address))
                            {
                                VCinventories[vc.Address] = bak;
                            }
                            else
                            {
                                VCinventories.Add(vc.Address, bak);
                            }
                        }
                    }
                }

                // Reached when there are no vCenter rows, or when every one of them was skipped by
                // the error check above; a default LVDRBackup is loaded as a single inventory.
                if (VCinventories.Count == 0)
                {
                    // no virtual center found
                    // probably we have a direct esx machine
                    LVDRBackup esx = new LVDRBackup(null);
                    esx.GetSingleInventory();

                    if (VCinventories.Contains(""))
                    {
                        VCinventories[""] = esx;
                    }
                    else
                    {
                        VCinventories.Add("", esx);
                    }
                }
            }
            catch (Exception e)
            {
                // log
                try
                {
                    // Any failure is written to the Windows event log under the "Local DS-VDR"
                    // source; if writing the log entry fails too, that error is ignored.
                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Failed to load vCenter inventory (LVDRManager class): " + e.ToString(), System.Diagnostics.EventLogEntryType.Warning);
                }
                catch
                {
                }

            }
        }



        //applies modified configuration by performing ReconfigureVM_Task
        //if no toolstripstatuslabel is specified it just applies configuration silently
        public bool UpdateVMConfig()
        {
            return UpdateVMConfig(null, false);
        }

        public bool UpdateVMConfig(ToolStripStatusLabel toolStripStatusLabel1)
        {
            return UpdateVMConfig(toolStripStatusLabel1, false);
        }

        /// <summary>
        /// Walks every VM of every inventory and returns true if at least one VM's ModifiedConfig
        /// differs from its OriginalConfig. Unless detectChangesOnly is set, it also pushes each
        /// such VM's groups to vSphere. Example: with ModifiedConfig [Daily, Weekly] and existing
        /// keys backup.group.0=Old, .1=X, .2=Y, the VM gets .0=Daily, .1=Weekly, .2 blanked, and
        /// the custom field becomes "Daily, Weekly".
        /// </summary>
        public bool UpdateVMConfig(ToolStripStatusLabel toolStripStatusLabel1, bool detectChangesOnly)
        {
            bool anyChanges = false;
            IDictionaryEnumerator hasht_enum = VCinventories.GetEnumerator();
            LVDRBackup bak = null;
            while (hasht_enum.MoveNext())
            {
                bak = (LVDRBackup)hasht_enum.Value;
                foreach (VirtualMachine vm in bak.VmList)
                {
                    if (!AreEqual(vm.OriginalConfig, vm.ModifiedConfig))
                    {
                        anyChanges = true;

                        if (detectChangesOnly == true)
                        {
                            // This leaves only the loop over the current inventory's VMs, so the
                            // next inventory is still checked; the return value only needs one
                            // change to be true.
                            break;
                        }
                        // A copy of the VM's extraConfig in the same order, so index j below
                        // points to the same option in both arrays.
                        List<OptionValue> newExtraConfig =
                            new List<OptionValue>(vm.Config.extraConfig.Length);
                        for (int i = 0; i < vm.Config.extraConfig.Length; i++)
                        {
                            newExtraConfig.Add(vm.Config.extraConfig[i]);
                        }
                        // Every existing backup.group.N key is blanked first, so that slots beyond
                        // the new group count end up empty rather than keeping old groups.
                        string pattern = @"^backup\.group\.[0-9]+";
                        for (int i = 0; i < newExtraConfig.Count; i++)
                        {
                            if (Regex.IsMatch(newExtraConfig[i].key, pattern))
                            {
                                try
                                {
                                    newExtraConfig[i].value = string.Empty;
                                }
                                catch
                                {
                                }
                            }
                        }
                        if (vm.ModifiedConfig.Count > 0)
                        {
                            string strCustomField = string.Empty;
                            // Slot i of ModifiedConfig is written to key backup.group.i, so the
                            // order of the list sets the key numbers.
                            for (int i = 0; i < vm.ModifiedConfig.Count; i++)
                            {
                                VmHierarchy hier = vm.ModifiedConfig[i] as VmHierarchy;
                                string currentKey = "backup.group." + i;
                                NameValueCollection copynv = new NameValueCollection(hier.Disks.Count);
                                bool backupgroupAlreadyExists = false;
                                bool[] diskAlreadyExists = new bool[copynv.Count];

                                // The extraConfig array is searched, but the value is written into
                                // newExtraConfig at the same index; this holds because
                                // newExtraConfig starts as an in-order copy of extraConfig and
                                // keys added later are only appended.
                                for (int j = 0; j < vm.Config.extraConfig.Length; j++)
                                {
                                    if (vm.Config.extraConfig[j].key == currentKey)
                                    {
                                        backupgroupAlreadyExists = true;
                                        newExtraConfig[j].value = hier.BackupGroup;
                                    }

                                }
                                if (backupgroupAlreadyExists == false)
                                {
                                    OptionValue ovNew = new OptionValue();
                                    ovNew.key = currentKey;
                                    ovNew.value = hier.BackupGroup;
                                    newExtraConfig.Add(ovNew);
                                }

                                strCustomField += hier.BackupGroup + ", ";

                            }
                            // Removes the trailing separator, for example "Daily, Weekly, "
                            // becomes "Daily, Weekly".
                            strCustomField = strCustomField.TrimEnd(new char[] { ' ', ',' });
                            bak.SetCustomField(CUSTFIELDS_VDR_BACKUP_GROUP, strCustomField, vm.Value);

                        }
                        else
                        {
                            // A VM with no groups left gets an empty custom field, and its
                            // backup.group keys stay blanked by the loop above.
                            bak.SetCustomField(CUSTFIELDS_VDR_BACKUP_GROUP, "", vm.Value);
                        }
                        ManagedObjectReference vmMor = new ManagedObjectReference();
                        vmMor.type = "VirtualMachine";
                        vmMor.Value = vm.Value;
                        VirtualMachineConfigSpec vm_ConSpec = new VirtualMachineConfigSpec();
                        if (toolStripStatusLabel1 != null)
                        {
                            toolStripStatusLabel1.Text = "Saving configuration for virtual machine " + vm.Name + "...";
                        }

                        // Lets the status label repaint before the blocking reconfigure call.
                        Application.DoEvents();
                        vm_ConSpec.extraConfig = newExtraConfig.ToArray();
                        ManagedObjectReference reconfigVM_taskMor = null;

                        bak.GetVimVcenter(vm);
                        try
                        {
                            // Any exception from the reconfigure call is swallowed, leaving the
                            // task reference null, which is handled as a failure below.
                            reconfigVM_taskMor = bak.VCservice.ReconfigVM_Task(vmMor, vm_ConSpec);
                        }
                        catch
                        {

                        }
                        // Success means the first value returned while waiting on the task equals
                        // TaskInfoState.success; only then is the local state updated.
                        if (reconfigVM_taskMor != null && bak.WaitForValuesVC(vm, reconfigVM_taskMor)[0].Equals(TaskInfoState.success))
                        {
                            // Making OriginalConfig match ModifiedConfig means AreEqual reports no
                            // change on the next call, so the VM is not reconfigured again;
                            // cloning keeps later edits of ModifiedConfig from changing
                            // OriginalConfig.
                            vm.Config.extraConfig = newExtraConfig.ToArray();
                            vm.OriginalConfig.Clear();
                            foreach (VmHierarchy item in vm.ModifiedConfig)
                            {
                                vm.OriginalConfig.Add(item.Clone() as VmHierarchy);
                            }

                            if (toolStripStatusLabel1 != null)
                            {
                                toolStripStatusLabel1.ForeColor = Color.DarkGreen;
                                toolStripStatusLabel1.Text += " OK";
                                // Sleep blocks the calling thread so the green "OK" stays visible
                                // for 0.6 seconds; a failure stays red for 1 second.
                                Thread.Sleep(600);
                                toolStripStatusLabel1.ForeColor = Color.Black;
                            }
                        }
                        else
                        {
                            if (toolStripStatusLabel1 != null)
                            {
                                toolStripStatusLabel1.ForeColor = Color.Red;
                                toolStripStatusLabel1.Text += " Failed";
                                Thread.Sleep(1000);
                                toolStripStatusLabel1.ForeColor = Color.Black;
                            }
                        }
                    }
                }
            }
            return anyChanges;
        }

        /// <summary>
        /// Equality depends on order: the lists must have the same length, and at each index the
        /// same BackupGroup and the same disks, compared by ToString, in the same order. Two nulls
        /// count as equal and one null as unequal; for example [A{d1,d2}] and [A{d2,d1}] are
        /// unequal.
        /// </summary>
        public bool AreEqual(List<VmHierarchy> list1, List<VmHierarchy> list2)
        {
            int count1 = 0, count2 = 0;
            if (list1 != null)
            {
                count1 = list1.Count;
            }
            else
            {
                if (list2 == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            if (list2 != null)
            {
                count2 = list2.Count;
            }
            else
            {
                if (list1 == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (count1 != count2)
            {
                return false;
            }
            else
            {
                //check if array items are == and in the same order
                for (int i = 0; i < count1; i++)
                {
                    if (list1[i].BackupGroup != list2[i].BackupGroup)
                    {
                        return false;
                    }
                    //for the current backup group:
                    if (list1[i].Disks.Count != list2[i].Disks.Count)
                    {
                        return false;
                    }
                    else
                    {
                        for (int j = 0; j < list1[i].Disks.Count; j++)
                        {
                            if (list1[i].Disks[j].ToString() != list2[i].Disks[j].ToString())
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }






        /// <summary>
        /// Linear, case-sensitive search of the Hosts table for the first row with this address;
        /// returns null if none matches.
        /// </summary>
        protected LVDR_DataSet.HostsRow FindByAddress(string address)
        {
            foreach (LVDR_DataSet.HostsRow hostRow in dp.DataSet.Hosts.Rows)
            {
                if (hostRow.Address == address)
                {
                    return hostRow;
                }
            }
            return null;
        }

        //this function removes the vm from the given backup group
        //it is called when the user deletes a vm from a backup group
        public void RemoveVMfromVmGroups(string grpname, string vmValue)
        {
            LVDRBackup vcBak;
            try
            {
                // Chain from group name to the group's VcHost credentials ID, then to its host
                // row, its address, and finally the inventory; any missing link throws, and the
                // method then returns without changing anything.
                vcBak = (LVDRBackup)VC[dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(grpname).VcHost).Address];
            }
            catch
            {
                return;
            }
            if (vcBak == null)
            {
                return;
            }
            // The VmGroups row is found in the inventory's own data set by group id and VM value;
            // it may be null.
            DataRow vmRow = vcBak.DbData.DataSet.VmGroups.FindByGroupIdVmName(grpname, vmValue);
            try
            {
                // Only VMs with a stored UUID are matched to a live VM, whose first hierarchy
                // entry for this group is removed from ModifiedConfig, so the next UpdateVMConfig
                // rewrites its groups.
                if (vmRow["UUID"].ToString() != "")
                {
                    string UUID = vmRow["UUID"].ToString();
                    if (!string.IsNullOrEmpty(grpname))
                    {
                        VirtualMachine vm = vcBak.VmList.Find((machine) => { return machine.UUID == UUID; });
                        for (int j = 0; vm != null && j < vm.ModifiedConfig.Count; j++)
                        {
                            if (vm.ModifiedConfig[j].BackupGroup == grpname)
                            {
                                vm.ModifiedConfig.Remove(vm.ModifiedConfig[j]);
                                break;
                            }
                        }
                    }
                }

                //delete the disk rows of this vm
                for (int i = vmRow.GetChildRows(dp.DataSet.relationVmGroups_VmGroupsDisks.RelationName).Length - 1; i >= 0; i--)
                {
                    DataRow row = vmRow.GetChildRows(dp.DataSet.relationVmGroups_VmGroupsDisks.RelationName)[i];

                    row.EndEdit();
                    row.Delete();
                }
                // AcceptChanges commits the deletions, so the disk rows leave the table at once
                // rather than staying in the Deleted state.
                vcBak.DbData.DataSet.VmGroupsDisks.AcceptChanges();
            }
            catch
            {
            }
            // If vmRow was null, the block above threw at the UUID lookup and the exception was
            // swallowed, so nothing was deleted and only AcceptChanges runs.
            if (vmRow != null)
            {
                vmRow.EndEdit();
                vmRow.Delete();
            }
            vcBak.DbData.DataSet.VmGroups.AcceptChanges();
        }

        /// <summary>
        /// Removes the group from every assigned VM's ModifiedConfig and marks those VmGroups rows
        /// deleted. Unlike RemoveVMfromVmGroups, a failed lookup of the group or its host throws to
        /// the caller.
        /// </summary>
        public void DeleteBackupGroupFromCurrentData(string bgrp)
        {
            LVDRBackup vcBak = (LVDRBackup)VC[dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(bgrp).VcHost).Address];
            if (vcBak == null)
            {
                return;
            }

            // Single quotes are doubled so that a group name containing a quote remains a valid
            // DataTable filter.
            DataRow[] vmRows = vcBak.DbData.DataSet.VmGroups.Select("groupid='" + bgrp.Replace("'", "''") + "'");
            for (int i = 0; i < vmRows.Length; i++)
            {
                if (vmRows[i]["UUID"].ToString() != "")
                {
                    string UUID = vmRows[i]["UUID"].ToString();
                    VirtualMachine vm = vcBak.VmList.Find((machine) => { return machine.UUID == UUID; });
                    for (int j = 0; vm != null && j < vm.ModifiedConfig.Count; j++)
                    {
                        if (vm.ModifiedConfig[j].BackupGroup == bgrp)
                        {
                            vm.ModifiedConfig.Remove(vm.ModifiedConfig[j]);
                            break;
                        }
                    }



                    // Rows with an empty UUID are neither changed nor deleted. The deleted rows
                    // are not accepted, so they stay in the table in the Deleted state, which
                    // readers such as FetchVMsInBackupGroup skip.
                    vmRows[i].Delete();
                }
            }

        }


        /// <summary>
        /// Asks each connected service for its API type; returns false as soon as one reports a
        /// vCenter, and true otherwise, including when the table is empty.
        /// </summary>
        public bool IsEsxOnly()
        {
            IDictionaryEnumerator hashtEnum = VCinventories.GetEnumerator();
            while (hashtEnum.MoveNext())
            {
                if (((LVDRBackup)hashtEnum.Value).VCservice.RetrieveServiceContent(LVDRComponent.ServiceInstance).about.apiType.ToLower().Contains("virtualcenter") == true)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Rebuilds the backup-group custom field on every VM in three passes: collect the groups
        /// of each VM, blank the field on all VMs, then write each VM's annotated list. Errors end
        /// the run quietly; with hideDialogs all sessions are then closed.
        /// </summary>
        public void UpdateCustomFieldForAllVMs(string field, BackgroundWorker worker, bool hideDialogs)
        {

            // Progress denominator; it begins as the total number of VMs in all inventories and is
            // enlarged later.
            int count = 0;
            int bgCount = 0;
            try
            {
                IDictionaryEnumerator hashtEnum = VCinventories.GetEnumerator();

                while (hashtEnum.MoveNext())
                {
                    count += ((LVDRBackup)hashtEnum.Value).VmList.Count;
                }
            }
            catch
            {
            }
            try
            {
                bgCount = dp.DataSet.BackupGroups.Rows.Count;
            }
            catch
            {
            }

            // With no backup groups, or no VMs, progress jumps to 100 and nothing is changed.
            if (bgCount < 1)
            {
                try
                {
                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Update Custom Fields: No backup groups found!");
                }
                catch
                {
                }

                if (worker != null)
                {
                    worker.ReportProgress(100);
                }
                return;
            }

            if (count < 1)
            {
                try
                {
                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Update Custom Fields: No assigned virtual machines found!");
                }
                catch
                {
                }

                if (worker != null)
                {
                    worker.ReportProgress(100);
                }
                return;
            }


            LVDRBackup bak = null;
            try
            {
                Hashtable backupGroupsPerVm = new Hashtable();
                try
                {
                    System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Update Custom Fields Running Now...");
                }
                catch
                {
                }

                // Only groups whose ExportMethod is "export" are considered; each one's VMs are
                // fetched through the inventory of its own vCenter.
                foreach (LVDR_DataSet.BackupGroupsRow bgRow in dp.DataSet.BackupGroups.Rows)
                {
                    if (bgRow.ExportMethod == "export")
                    {
                        bak = (LVDRBackup)VCinventories[dp.DataSet.Hosts.FindByCredentialsID(bgRow.VcHost).Address];
                        bak.Init();
                        bak.LoggingToFile = (disableLoggingToFile == false);
                        try
                        {
                            System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Update Custom Field: " + dp.DataSet.Hosts.FindByCredentialsID(bgRow.VcHost).Address);
                        }
                        catch
                        {
                        }

                        bak.FetchVMsToBackup(bgRow.Name, false);

                        if (bak.VirtualMachinesInBackupGroup.Count < 1)
                        {
                            try
                            {
                                System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Update Custom Fields: Zero fetched VMs for '" + bgRow.Name + "'!");
                            }
                            catch
                            {
                            }
                            continue;
                        }
                        // Builds a map from VM value to a ", "-joined list of group names, for
                        // example vm-12 to "Daily, Weekly".
                        foreach (VirtualMachine vm in bak.VirtualMachinesInBackupGroup)
                        {
                            if (backupGroupsPerVm.Contains(vm.Value))
                            {
                                backupGroupsPerVm[vm.Value] = backupGroupsPerVm[vm.Value] + ", " + bgRow.Name;
                            }
                            else
                            {
                                backupGroupsPerVm.Add(vm.Value, bgRow.Name);
                            }
                        }
                    }
                }

                int current = 0;
                // Progress covers both later passes: for example with 10 VMs and 4 mapped VMs
                // count is 14, so blanking ends at 10/14 = 71% and the last pass reaches 100%.
                count += backupGroupsPerVm.Count;
                foreach (LVDRBackup vcBak in VCinventories.Values)
                foreach (VirtualMachine vm in vcBak.VmList)
                {
                    // Inventories whose product full name contains "esx" (a direct host) are
                    // skipped, but the progress counter still advances for their VMs.
                    if (vcBak.VCservice.RetrieveServiceContent(LVDRComponent.ServiceInstance).about.fullName.ToLower().IndexOf("esx") == -1)
                    {
                        vcBak.SetCustomField(LVDRManager.CUSTFIELDS_VDR_BACKUP_GROUP, "", vm.Value);
                    }
                    current++;
                    if (worker != null)
                    {
                        worker.ReportProgress((100 * current) / count);
                    }
                }
                IDictionaryEnumerator hashEnum = backupGroupsPerVm.GetEnumerator();


                while (hashEnum.MoveNext())
                {
                    string bg = "";
                    // Splits the joined list back into group names, so each group is checked for
                    // this VM alone.
                    string[] backupGroups = hashEnum.Value.ToString().Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string item in backupGroups)
                    {
                        bool isDisabled = false;
                        bak = (LVDRBackup)VCinventories[dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(item).VcHost).Address];
                        bak.LoggingToFile = (disableLoggingToFile == false);

                        DataRow[] bgElems = dp.FindDisabledElements(item, null, null);

                        // Checks go from the widest to the narrowest: whole group disabled
                        // (exactly one matching element), then this VM disabled, then any of its
                        // disks, then smart elements; the first one that matches decides the
                        // label.
                        if (bgElems.Length == 1)
                        {
                            bg = bg + item + " (Group disabled), ";
                        }
                        else
                        {
                            DataRow[] vmElems = dp.FindDisabledElements(item, null, hashEnum.Key.ToString());
                            if (vmElems.Length == 1)
                            {
                                bg = bg + item + " (VM disabled), ";
                            }
                            else
                            {

                                // Matches disabled-element keys that begin with the VM value
                                // followed by the "__" separator used for disk keys just below.
                                DataRow[] diskElems = dp.DataSet.DisabledElements.Select("backupgroup='" + item.Replace("'", "''") + "' AND referenceKey like '" + hashEnum.Key + "__%'");
                                if (diskElems.Length > 0)
                                {
                                    List<Disk> disks = bak.GetDiskNodes(bak.VmList.Find((v) => { return v.Value == hashEnum.Key.ToString(); }));

                                    // Each disabled disk adds its own entry, so a VM with two
                                    // disabled disks shows the group twice with "(Disk disabled)".
                                    foreach (Disk disk in disks)
                                    {
                                        DataRow[] diskElems3 = dp.FindDisabledElements(item, null, hashEnum.Key.ToString() + "__" + disk.Key);
                                        if (diskElems3.Length > 0)
                                        {
                                            bg = bg + item + " (Disk disabled), ";
                                            isDisabled = true;
                                        }
                                    }

                                }
                                else
                                {
                                    // Smart-disabled state is checked only when the group has some
                                    // disabled elements but none of them is a disk of this VM.
                                    DataRow[] eElems = dp.DataSet.DisabledElements.Select("backupgroup='" + item.Replace("'", "''") + "'");
                                    if (eElems.Length > 0)
                                    {

                                        VirtualMachine vm = bak.VmList.Find((vt) => { return vt.Value == hashEnum.Key.ToString(); });
                                        string refKey = vm.Value;
                                        bool isSmartDisabled = bak.IsSmartDisabled(vm, item);
                                        if (isSmartDisabled == true)
                                        {
                                            bg = bg + item + " (Smart Elem. disabled), ";

                                            isDisabled = true;
                                        }
                                    }
                                }
                                // Groups with no disabled state for this VM are listed by plain
                                // name, for example "Daily, Weekly (VM disabled)".
                                if (isDisabled == false)
                                {
                                    bg = bg + item + ", ";
                                }
                            }
                        }
                    }
                    if (bg.Length > 0)
                    {
                        // Removes the trailing ", " left by the last entry added.
                        bg = bg.Substring(0, bg.Length - 2);
                    }
                    // Uses the inventory of the last group handled for this VM, and again skips
                    // direct ESX hosts.
                    if (bak.VCservice.RetrieveServiceContent(LVDRComponent.ServiceInstance).about.fullName.ToLower().IndexOf("esx") == -1)
                    {
                        bak.SetCustomField(LVDRManager.CUSTFIELDS_VDR_BACKUP_GROUP, bg, hashEnum.Key.ToString());
                    }

                    current++;
                    if (worker != null)
                    {
                        worker.ReportProgress((100 * current) / count);
                    }
                }
                // Not wrapped in its own try, so a failure here is caught by the outer catch.
                System.Diagnostics.EventLog.WriteEntry("Local DS-VDR", "Finished Updating Custom Fields (" + backupGroupsPerVm.Count + ")");
            }
            catch
            {
            }

            finally
            {
                // The disconnect runs even after an error, so the next use needs a fresh
                // GetVcInventories.
                if (hideDialogs == true)
                {
                    Disconnect();
                }
            }

        }





        public DataProvider DbData
        {
            get
            {
                return dp;
            }
        }

        /// <summary>
        /// Gathers a group's VMs from two sources: explicit VmGroups rows (non-deleted, not LVDR
        /// backup VMs) and VMs that meet the group's smart criteria. The two lists are not
        /// compared, so a VM found both ways is added twice.
        /// </summary>
        public List<VirtualMachine> FetchVMsInBackupGroup(string backupgroup)
        {
            List<VirtualMachine> vms = new List<VirtualMachine>();
            if (string.IsNullOrEmpty(backupgroup))
            {
                return vms;
            }

            // Throws if the group or its host row is unknown; returns an empty list if no
            // inventory exists for that address.
            LVDRBackup bak = (LVDRBackup)VCinventories[dp.DataSet.Hosts.FindByCredentialsID(dp.DataSet.BackupGroups.FindByName(backupgroup).VcHost).Address];
            if (bak == null)
            {
                return vms;
            }
            IEnumerator rows = bak.DbData.DataSet.VmGroups.Rows.GetEnumerator();
            while (rows.MoveNext())
            {
                LVDR_DataSet.VmGroupsRow row = (LVDR_DataSet.VmGroupsRow)rows.Current;
                if ((row.RowState != DataRowState.Deleted) && (backupgroup == row.GroupId) && (!bak.IsLVDRBackupVmName(bak.VmList.Find((vvv) => { return vvv.Value == row.VmName; }))))
                {
                    VirtualMachine vm = bak.VmList.Find((vvv) => { return vvv.Value == row.VmName; });
                    if (vm == null) continue;
                    vms.Add(vm);
                    // Each explicit VM must have a BackupItems row for this group; its datacenter
                    // name is matched without regard to case against the inventory's datacenters
                    // and stored for the VM. With no such row, indexing [0] throws.
                    string datacenterName = ((LVDR_DataSet.BackupItemsRow)dp.DataSet.BackupItems.Select("ID='" + vm.Value + "' AND backupGroup='" + backupgroup.Replace("'", "''") + "'")[0]).datacenter;
                    bak.AddDatacenterToMap(vm, (Datacenter)bak.DatacenterList.Find((dd) => { return dd.Name.ToLower() == datacenterName.ToLower(); }));
                }
            }


            foreach (VirtualMachine vm in bak.VmList)
            {
                if (bak.MatchSmartCriteria(backupgroup, (VirtualMachine)vm, dp.DataSet.SmartElements.Select("backupgroup='" + backupgroup.Replace("'", "''") + "'")) == true)
                {
                    vms.Add(vm);
                }
            }
            return vms;
        }



        public Hashtable VC
        {
            get
            {
                return VCinventories;
            }
        }



        /// <summary>
        /// Returns the first match from any inventory in hash-table order; an inventory whose
        /// lookup throws is skipped, and null is returned if none matches.
        /// </summary>
        public HostSystem FindHostByNameOrIp(string ident)
        {
            IDictionaryEnumerator hashtEnum = VC.GetEnumerator();
            while (hashtEnum.MoveNext())
            {
                try
                {
                    if (((LVDRBackup)hashtEnum.Value).FindByNameOrIpOrId(ident) != null)
                    {
                        return ((LVDRBackup)hashtEnum.Value).FindByNameOrIpOrId(ident);
                    }
                }
                catch
                {
                }
            }
            return null;
        }


        /// <summary>
        /// Closes every inventory's main session and its export-host sessions, ignoring errors,
        /// then drops the table. An empty table is kept as it is, not set to null.
        /// </summary>
        public void Disconnect()
        {
            if (VCinventories != null)
            {
                if (VCinventories.Count > 0)
                {
                    IDictionaryEnumerator hashtEnum = VCinventories.GetEnumerator();
                    while (hashtEnum.MoveNext())
                    {
                        try
                        {
                            LVDRBackup bak = (LVDRBackup)hashtEnum.Value;
                            bak.Disconnect();
                            bak.DisconnectExportHosts();
                        }
                        catch
                        {
                        }
                    }
                    VCinventories.Clear();
                    VCinventories = null;
                }
            }


        }



        /// <summary>
        /// Rebuilds VcbProxyDisks from WMI queries to each proxy that has a stored passphrase, and
        /// fills each proxy's HostInfo with its Windows details and VCB export version. Returns
        /// false if any proxy failed, although the others are still processed.
        /// </summary>
        public bool FetchVCBproxyDetails()
        {
            bool error = false;

            try
            {
                DbData.DataSet.VcbProxyDisks.Clear();
                foreach (LVDR_DataSet.VcbProxyRow row in DbData.DataSet.VcbProxy.Rows)
                {
                    if ((row.RowState != DataRowState.Deleted) && (string.IsNullOrEmpty(row.passphrase) == false))
                    {

                        try
                        {
                            WMIinfo wmi = new WMIinfo(row.username, row.passphrase);
                            ManagementObjectCollection disks = wmi.GetDiskInfo(row.host);
                            LVDR_DataSet.VcbProxyDisksRow proxyDisk = null;
                            foreach (ManagementObject disk in disks)
                            {
                                proxyDisk = DbData.DataSet.VcbProxyDisks.NewVcbProxyDisksRow();
                                proxyDisk.host = row.host;
                                // Sizes are converted from bytes to whole GB by integer division,
                                // so a disk of 536870912000 bytes with 128849018880 free reads "C:
                                // 500 / 120 GB".
                                proxyDisk.Disk = disk["Name"].ToString() + " " + (long.Parse(disk["Size"].ToString()) / (1024 * 1024 * 1024)) + " / " + (long.Parse(disk["FreeSpace"].ToString()) / (1024 * 1024 * 1024)) + " GB";

                                if (LVDRBackup.IsValidVCBdrive(proxyDisk.Disk))
                                {
                                    DbData.DataSet.VcbProxyDisks.AddVcbProxyDisksRow(proxyDisk);
                                }

                            }

                            //get the OS version and VCB version
                            row.HostInfo = wmi.GetWindowsInfo(row.host) + "\r\n";

                            LVDRBackup backup = new LVDRBackup(null);
                            // The version text is split onto separate lines by turning each "-- "
                            // into a line break.
                            row.HostInfo += backup.FetchVCBexportVersion(row.host, row.username, LVDRComponent.Decrypt(row.passphrase, false)).Replace("-- ", "\r\n");
                        }
                        catch
                        {
                            error = true;
                        }
                    }
                }
            }
            catch
            {
                error = true;
            }
            return (error == false);
        }

        /// <summary>
        /// Rebuilds the physical-disk list from WMI and stores each machine's total disk size in
        /// KB; returns false if any machine failed.
        /// </summary>
        public bool FetchPhysicalMachinesDetails()
        {
            bool error = false;

            try
            {
                DbData.physicalDisks = new List<PhysicalMachineDisk>();
                foreach (LVDR_DataSet.PhysicalMachineRow row in DbData.DataSet.PhysicalMachine.Rows)
                {
                    if ((row.RowState != DataRowState.Deleted) && (string.IsNullOrEmpty(row.passphrase) == false))
                    {
                        try
                        {
                            // Preset so a machine whose query fails keeps "<unavailable>"; disks
                            // already added to the list before the failure stay there.
                            row.DiskSpaceInKB = "<unavailable>";
                            long totalBytesInDisks = 0;
                            WMIinfo wmi = new WMIinfo(row.username, row.passphrase);
                            ManagementObjectCollection disks = wmi.GetDiskInfo(row.host);
                            foreach (ManagementObject disk in disks)
                            {
                                totalBytesInDisks += long.Parse(disk["Size"].ToString());
                                PhysicalMachineDisk mydisk = new PhysicalMachineDisk(new VirtualMachine(VirtualMachine.GeneratePhysicalId(row)), disk["Name"].ToString(), long.Parse(disk["Size"].ToString()), long.Parse(disk["FreeSpace"].ToString()));
                                DbData.physicalDisks.Add(mydisk);
                            }
                            // Bytes to KB by integer division, for example two 1 GiB disks
                            // (2147483648 bytes) give 2097152.
                            row.DiskSpaceInKB = (totalBytesInDisks / 1024).ToString();
                        }
                        catch
                        {
                            error = true;
                        }
                    }
                }
            }
            catch
            {
                error = true;
            }
            return (error == false);
        }

        public bool Initialized
        {
            get { return initialized; }
            set { initialized = value; }
        }

        public void DisableLoggingToFile()
        {
            disableLoggingToFile = true;
        }

        /// <summary>
        /// Fills the singleton from the remoting server: it builds a fresh LVDRBackup for each
        /// remote inventory, connects it with the local host row's credentials and copies the
        /// remote data in, then copies physical-machine and VCB-proxy-disk rows. instance must
        /// already be assigned, and an address missing from the local Hosts table throws.
        /// </summary>
        protected static void CreateLocalInstanceFromRemote()
        {
            try
            {
                // Registering the same channel a second time throws; that error is ignored, so
                // later calls reuse the registration.
                ChannelServices.RegisterChannel(chan);
            }
            catch
            {
            }
            string strURL = "tcp://localhost:8085/RemotingServer";

            // Gets a proxy to the server object on local port 8085; no connection is made until
            // the first member access below.
            remObject = (RemoteBackupCache)Activator.GetObject(typeof(RemoteBackupCache), strURL);

            //copy all the local LVDRBackups from remote VC
            IDictionaryEnumerator hashtEnum = ((Hashtable)remObject.Data.VC.Clone()).GetEnumerator();
            // Enumerates a clone of the remote table, and clears the local table first, so the
            // local copy has exactly the remote keys.
            LVDRManager.instance.VC.Clear();
            while (hashtEnum.MoveNext())
            {
                LVDRManager.instance.VC.Add(hashtEnum.Key, new LVDRBackup(null));
                ((LVDRBackup)LVDRManager.instance.VC[hashtEnum.Key]).LoggingToFile = false;
                ((LVDRBackup)LVDRManager.instance.VC[hashtEnum.Key]).InitService(hashtEnum.Key.ToString(), instance.FindByAddress(hashtEnum.Key.ToString()).UserName, instance.FindByAddress(hashtEnum.Key.ToString()).Password);

                ((LVDRBackup)LVDRManager.instance.VC[hashtEnum.Key]).CopyData((LVDRBackup)hashtEnum.Value);
            }

            //copy the physical machines
            foreach (LVDR_DataSet.PhysicalMachineRow row in remObject.Data.DbData.DataSet.PhysicalMachine.Rows)
            {
                LVDR_DataSet.PhysicalMachineRow newRow = LVDRManager.instance.DbData.DataSet.PhysicalMachine.NewPhysicalMachineRow();
                try
                {
                    // If the remote row's disk fields can't be read, both are set to
                    // "<unavailable>" and the row is still copied.
                    newRow.DiskInfo = row.DiskInfo;
                    newRow.DiskSpaceInKB = row.DiskSpaceInKB;
                }
                catch
                {
                    newRow.DiskInfo = "<unavailable>";
                    newRow.DiskSpaceInKB = "<unavailable>";
                }
                newRow.host = row.host;
                newRow.id = row.id;
                newRow.passphrase = row.passphrase;
                newRow.username = row.username;
                LVDRManager.instance.DbData.DataSet.PhysicalMachine.Rows.Add(newRow);
            }

            //copy the vcbproxies
            foreach (LVDR_DataSet.VcbProxyDisksRow row in remObject.Data.DbData.DataSet.VcbProxyDisks.Rows)
            {
                LVDR_DataSet.VcbProxyDisksRow newRow = LVDRManager.instance.DbData.DataSet.VcbProxyDisks.NewVcbProxyDisksRow();
                newRow.Disk = row.Disk;
                newRow.host = row.host;
                LVDRManager.instance.DbData.DataSet.VcbProxyDisks.Rows.Add(newRow);
            }





            // Marks the manager as loaded even though GetVcInventories was never called.
            LVDRManager.instance.Initialized = true;
        }
    }
}
