/*
 * Reads inventory and tasks from vCenter through the Vim25 API and keeps this backup job's own
 * vCenter task and extension in step with the configured backup groups. GetVmsInVc walks the tree
 * from the root folder and refreshes latestBackupVMsCount. GetNewProxyIp hands out proxy addresses
 * from proxy groups, sharing htProxyGroupLatestIp and the IPaddressesProxyGlobal table, and checks
 * them against backupVMsList. InitVcCustomTask must run before FinishVcCustomTask, because it
 * stores the task reference in globalVCtaskState. CancelAllLVDRJobs builds on
 * GetAllRunningLVDRTasks. The remaining members browse datastore folders, write per-VM details to
 * the job logs and copy cached inventory lists from another instance.
 */
namespace Seldara.LVDR
{
    using Seldara.LVDR.DB;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Management;
    using System.Net;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using System.Security.Cryptography;
    using System.Threading;
    using System.Web.Services;
    using Vim25Api;

    public partial class LVDRBackup : LVDRVcCom
    {
        /// <summary>
        /// Builds one PropertyCollector query rooted at the vCenter root folder and returns the VMs
        /// it finds, each with its name set. When folderRef is given, a VM whose reported parent
        /// has a different managed object Value is dropped. When folderRef is null, every VM found
        /// is returned. As a side effect, latestBackupVMsCount is reset to the number of returned
        /// VMs that IsLVDRBackupVmName accepts.
        /// </summary>
        public List<VirtualMachine> GetVmsInVc(ManagedObjectReference folderRef)
        {
            // Datacenter and Folder objects are in the filter with all=false and no pathSet, so no
            // properties are requested for them. Their contents carry no VirtualMachine type and
            // are dropped by the type check in the loop.
            PropertySpec datacenterProps = new PropertySpec {
                type = "Datacenter",
                all = false,
                allSpecified = true
            };
            PropertySpec folderProps = new PropertySpec {
                type = "Folder",
                all = false,
                allSpecified = true
            };
            // Only name and parent are fetched. The parent is needed solely for the folderRef
            // comparison.
            PropertySpec vmProps = new PropertySpec {
                type = "VirtualMachine",
                all = false,
                allSpecified = true,
                pathSet = new string[] { "name", "parent" }
            };
            // Each TraversalSpec below ends in a SelectionSpec that refers to "traverseChild" by
            // name, so after reaching a host, hostFolder, vmFolder or vApp the walk re-enters the
            // recursive Folder spec.
            TraversalSpec computeResourceToHost = new TraversalSpec {
                type = "ComputeResource",
                path = "host",
                skip = false,
                selectSet = new SelectionSpec[] { new SelectionSpec() }
            };
            computeResourceToHost.selectSet[0].name = "traverseChild";
            TraversalSpec datacenterToHostFolder = new TraversalSpec {
                type = "Datacenter",
                path = "hostFolder",
                skip = false,
                selectSet = new SelectionSpec[] { new SelectionSpec() }
            };
            datacenterToHostFolder.selectSet[0].name = "traverseChild";
            // skip=true means the vmFolder object itself is not reported, but the traversal still
            // continues into its children.
            TraversalSpec datacenterToVmFolder = new TraversalSpec {
                type = "Datacenter",
                path = "vmFolder",
                skip = true,
                selectSet = new SelectionSpec[] { new SelectionSpec() }
            };
            datacenterToVmFolder.selectSet[0].name = "traverseChild";
            // Follows the VirtualApp property named by VMFOLDER_VM so that VMs held inside vApps
            // are reached too.
            TraversalSpec vAppToVm = new TraversalSpec {
                type = "VirtualApp",
                path = VMFOLDER_VM,
                skip = false,
                selectSet = new SelectionSpec[] { new SelectionSpec() }
            };
            vAppToVm.selectSet[0].name = "traverseChild";
            TraversalSpec traverseChild = new TraversalSpec {
                type = "Folder",
                name = "traverseChild",
                path = "childEntity",
                skip = false
            };
            traverseChild.selectSet = new SelectionSpec[] { new SelectionSpec(), datacenterToVmFolder, computeResourceToHost, datacenterToHostFolder, vAppToVm };
            try
            {
                // When the server's about.version starts with "2", the vApp traversal is dropped,
                // giving four specs instead of five. For example, a version of "2.5" takes this
                // branch. If reading the version throws, the five-spec list is kept.
                if (base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).about.version.StartsWith("2"))
                {
                    traverseChild.selectSet = new SelectionSpec[] { new SelectionSpec(), datacenterToVmFolder, computeResourceToHost, datacenterToHostFolder };
                }
            }
            catch
            {
            }
            traverseChild.selectSet[0].name = traverseChild.name;
            ObjectSpec objectSpec = new ObjectSpec();
            int attempt = 0;
            // Up to 5 attempts, with a 15 s pause (TIMEOUT_VIX_GUESTINFO) after each failed one. If all
            // attempts fail, obj stays null and the query below goes ahead without a root.
            while (attempt < 5)
            {
                try
                {
                    // The service content is fetched again on every attempt, so a retry sees a
                    // fresh reply rather than a cached one.
                    objectSpec.obj = base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).rootFolder;
                    break;
                }
                catch (Exception exception)
                {
                    base.WriteToLog(null, "ERROR: Failed to fetch rootFolder from vCenter (" + attempt + ", 5 ret).", LOGLEVEL_TWO);
                    base.WriteToLog(null, exception.ToString(), LOGLEVEL_THREE);
                }
                attempt++;
                Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
            }
            // The walk starts at the root folder and is driven only by traverseChild and the specs
            // it links to.
            objectSpec.selectSet = new SelectionSpec[] { traverseChild };
            PropertyFilterSpec filter = new PropertyFilterSpec {
                propSet = new PropertySpec[] { vmProps, datacenterProps, folderProps },
                objectSet = new ObjectSpec[] { objectSpec }
            };
            ObjectContent[] contents = null;
            attempt = 0;
            // Same policy of 5 attempts with a 15 s pause. If every attempt fails or returns null,
            // contents is null and the loop below throws NullReferenceException.
            while (attempt < 5)
            {
                try
                {
                    // A null reply is treated like a failure and retried, with the same pause as
                    // an exception.
                    contents = base.GetVimVcenter(null).RetrieveProperties(base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).propertyCollector, new PropertyFilterSpec[] { filter });
                    if (contents != null)
                    {
                        break;
                    }
                }
                catch (Exception exception)
                {
                    base.WriteToLog(null, "ERROR: Failed to load VMs from vCenter (" + attempt + ", 5 ret).", LOGLEVEL_TWO);
                    base.WriteToLog(null, exception.ToString(), LOGLEVEL_THREE);
                }
                attempt++;
                Thread.Sleep(TIMEOUT_VIX_GUESTINFO);
            }
            ManagedObjectReference objVal = null;
            DynamicProperty[] dynamicPropertyArr = null;
            DynamicProperty property = null;
            List<VirtualMachine> vms = new List<VirtualMachine>();
            for (int i = 0; i < contents.Length; i++)
            {
                ObjectContent content = contents[i];
                objVal = content.obj;
                dynamicPropertyArr = content.propSet;
                // otherParent marks a machine whose parent differs from folderRef, so it is left out.
                bool otherParent = false;
                // Only VirtualMachine contents that carry properties become VirtualMachine
                // objects, built from the moref Value.
                if ((dynamicPropertyArr != null) && (objVal.type == "VirtualMachine"))
                {
                    VirtualMachine machine = new VirtualMachine(objVal.Value);
                    try
                    {
                        for (int j = 0; j < dynamicPropertyArr.Length; j++)
                        {
                            property = dynamicPropertyArr[j];
                            // Array-valued properties are ignored. Only name and parent are acted
                            // on, compared case-insensitively.
                            if ((property != null) && !property.val.GetType().IsArray)
                            {
                                if (property.name.ToLower() == "name")
                                {
                                    machine.Name = property.val.ToString();
                                }
                                else if (((property.name.ToLower() == "parent") && (folderRef != null)) && !((ManagedObjectReference) property.val).Value.Equals(folderRef.Value))
                                {
                                    otherParent = true;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    // An exception while reading properties is swallowed, so the machine is still
                    // added with whatever name was read, unless a parent mismatch had already been
                    // flagged.
                    if (!otherParent)
                    {
                        vms.Add(machine);
                    }
                }
            }
            // The count is rebuilt from this call's result, so with a folderRef it reflects only
            // that folder's VMs.
            base.latestBackupVMsCount = 0;
            foreach (VirtualMachine vm in vms)
            {
                if (base.IsLVDRBackupVmName(vm))
                {
                    base.latestBackupVMsCount++;
                }
            }
            return vms;
        }

        /// <summary>
        /// Returns network settings for a free proxy IP taken from any proxy group that lists host
        /// s by IP, or null if there is none. Within each group, the search starts at startIp, or
        /// just after the last address recorded for that group. It skips addresses already in
        /// IPaddressesProxyGlobal and addresses that answer a ping. An address is also skipped if
        /// it matches an existing proxy VM that cannot be removed. A chosen address is added to the
        /// global table and recorded as the group's latest.
        /// </summary>
        protected ProxyNetConfig GetNewProxyIp(HostSystem s)
        {
            if (s == null)
            {
                return null;
            }
            // htProxyGroupLatestIp maps a proxy group id to the string form of the last address
            // tried or handed out, so later calls resume after it.
            if (this.htProxyGroupLatestIp == null)
            {
                this.htProxyGroupLatestIp = new Hashtable();
            }
            // Every read and write of the shared address table below happens under this lock, so
            // two jobs cannot take the same address.
            lock (this.IPaddressesProxyGlobal)
            {
                // Up to four passes over all groups. An address that answers a ping is recorded as
                // the group's latest, so the next pass starts one beyond it. This lets each group
                // step past up to four addresses in use.
                int pass = 0;
                do
                {
                    IPAddress ip = null;
                    foreach (LVDR_DataSet.ProxyGroupRow row in base.dp.DataSet.ProxyGroup)
                    {
                        string endBound;
                        IPAddress endAddress;
                        bool hostInGroup = false;
                        foreach (LVDR_DataSet.ProxyGroupEsxRow groupHost in base.dp.DataSet.ProxyGroupEsx)
                        {
                            // A host belongs to a group when a ProxyGroupEsx row pairs the group's
                            // id with the host's IP from LVDRComponent.GetIp.
                            if ((groupHost.proxygroupId == row.id) && (groupHost.esxIp == LVDRComponent.GetIp(s)))
                            {
                                hostInGroup = true;
                                break;
                            }
                        }
                        if (hostInGroup)
                        {
                            // A group with no recorded address starts at its startIp. An
                            // unparsable startIp skips the group for this pass.
                            if (!this.htProxyGroupLatestIp.Contains(row.id))
                            {
                                try
                                {
                                    ip = IPAddress.Parse(row.startIp);
                                }
                                catch
                                {
                                    base.WriteToLog(null, "WARNING: Failed to parse startIp: " + row.startIp, LOGLEVEL_TWO);
                                    continue;
                                }
                            }
                            else
                            {
                                // Otherwise the search resumes one address after the last one
                                // recorded for this group.
                                ip = IPAddress.Parse(this.htProxyGroupLatestIp[row.id].ToString());
                                ip = LVDRComponent.IncrementIP(ip);
                            }
                            endBound = row.endIp;
                            try
                            {
                                if ((int.Parse(row.endIp.Substring(row.endIp.LastIndexOf(".") + 1)) + 1) < 256)
                                {
                                    endBound = (int.Parse(row.endIp.Substring(row.endIp.LastIndexOf(".") + 1)) + 1).ToString();
                                    endBound = row.endIp.Substring(0, row.endIp.LastIndexOf(".") + 1) + endBound;
                                }
                            }
                            catch
                            {
                            }
                            endAddress = IPAddress.Parse(endBound);
                            // Steps past addresses already taken in the shared table, whichever
                            // backup group holds them, while the bound is still above the
                            // candidate.
                            while (this.IPaddressesProxyGlobal.Contains(ip.ToString()) && IPaddressIsBigger(endAddress, ip))
                            {
                                ip = LVDRComponent.IncrementIP(ip);
                            }
                            // The range is used up when the candidate is still taken or has
                            // reached the bound. The group's latest entry is not updated in these
                            // two cases.
                            if (this.IPaddressesProxyGlobal.Contains(ip.ToString()))
                            {
                                base.WriteToLog(null, "Proxy IP detection, exceeded proxy group ip range (ip addresses in use), proceeding with next proxy group...", LOGLEVEL_THREE);
                            }
                            else if (!IPaddressIsBigger(endAddress, ip))
                            {
                                base.WriteToLog(null, "Proxy IP detection, exceeded proxy group ip range, proceeding with next proxy group...", LOGLEVEL_THREE);
                            }
                            else if (base.PrintPingStats(null, ip.ToString()))
                            {
                                base.WriteToLog(null, "IP: " + ip.ToString() + " in use. Trying next in range.", LOGLEVEL_THREE);
                                if (this.htProxyGroupLatestIp.Contains(row.id))
                                {
                                    this.htProxyGroupLatestIp[row.id] = ip.ToString();
                                }
                                else
                                {
                                    this.htProxyGroupLatestIp.Add(row.id, ip.ToString());
                                }
                            }
                            else
                            {
                                VirtualMachine machine = base.backupVMsList.Find(vvv => vvv.Name.StartsWith("lvdrepx") && vvv.Name.EndsWith("_" + ip.ToString().Substring(ip.ToString().LastIndexOf(".") + 1)));
                                if (machine == null)
                                {
                                    base.WriteToLog(null, "New proxy ip detected: " + ip.ToString(), LOGLEVEL_THREE);
                                    // The address is reserved in the shared table, with this job's
                                    // backup group as its value, before the config is returned.
                                    this.IPaddressesProxyGlobal.Add(ip.ToString(), base._backupGroup);
                                    ProxyNetConfig config = new ProxyNetConfig {
                                        Ip = ip
                                    };
                                    try
                                    {
                                        // A netmask or gateway that cannot be parsed is left unset
                                        // rather than failing the allocation.
                                        config.NetMask = IPAddress.Parse(row.netMask);
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        config.Gateway = IPAddress.Parse(row.gateway);
                                    }
                                    catch
                                    {
                                    }
                                    config.Network = row.network;
                                    config.Datastore = row.datastore;
                                    // Recording the handed-out address makes the next call for
                                    // this group start just after it.
                                    if (this.htProxyGroupLatestIp.Contains(row.id))
                                    {
                                        this.htProxyGroupLatestIp[row.id] = ip.ToString();
                                    }
                                    else
                                    {
                                        this.htProxyGroupLatestIp.Add(row.id, ip.ToString());
                                    }
                                    return config;
                                }
                                base.WriteToLog(null, "WARNING: Possibly unused proxy detected, VM-name: lvdrepx_" + base._backupGroup + "_" + ip.ToString().Substring(ip.ToString().LastIndexOf(".") + 1), LOGLEVEL_THREE);
                                try
                                {
                                    // If the VM's vmPathName is still found through the search
                                    // index in its datacenter, the VM is reloaded with
                                    // GetVirtualMachine. Otherwise it is dropped from
                                    // backupVMsList.
                                    if ((machine.Config != null) && (machine.Config.files != null) && (base.GetVimVcenter(null).FindByDatastorePath(base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).searchIndex, Datacenter.GetMOref(base.FindDatacenter(machine).Id), machine.Config.files.vmPathName) != null))
                                    {
                                        machine = GetVirtualMachine(machine);
                                    }
                                    else
                                    {
                                        base.backupVMsList.Remove(machine);
                                    }
                                    if (machine == null)
                                    {
                                        base.WriteToLog(null, "WARNING: Failed to get the VM, skipping trying to remove...", LOGLEVEL_THREE);
                                        base.backupVMsList.Remove(machine);
                                    }
                                    else if ((machine.Runtime.powerState == VirtualMachinePowerState.poweredOff) && base.DestroyProxyVMvCenter(machine))
                                    {
                                        base.WriteToLog(null, "Removed unused: " + ip.ToString(), LOGLEVEL_THREE);
                                        // After the old proxy is removed, the address is reserved
                                        // and returned exactly as in the free-address branch
                                        // above.
                                        this.IPaddressesProxyGlobal.Add(ip.ToString(), base._backupGroup);
                                        ProxyNetConfig config = new ProxyNetConfig {
                                            Ip = ip
                                        };
                                        try
                                        {
                                            config.NetMask = IPAddress.Parse(row.netMask);
                                        }
                                        catch
                                        {
                                        }
                                        try
                                        {
                                            config.Gateway = IPAddress.Parse(row.gateway);
                                        }
                                        catch
                                        {
                                        }
                                        config.Network = row.network;
                                        config.Datastore = row.datastore;
                                        if (this.htProxyGroupLatestIp.Contains(row.id))
                                        {
                                            this.htProxyGroupLatestIp[row.id] = ip.ToString();
                                        }
                                        else
                                        {
                                            this.htProxyGroupLatestIp.Add(row.id, ip.ToString());
                                        }
                                        return config;
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // Any failure while checking or removing the old proxy is
                                    // logged, and the search moves on to the next group.
                                    base.WriteToLog(null, "WARNING: Caught exception when trying to remove previously existing proxy-VM: " + exception.ToString(), LOGLEVEL_THREE);
                                }
                            }
                        }
                    }
                    pass++;
                }
                while (pass < 4);
            }
            // Reached when no group containing the host yielded an address in four passes, or when
            // no group contains the host.
            return null;
        }

        /// <summary>
        /// Reads the task manager's recentTask list and returns the full TaskInfo of each task
        /// whose info.descriptionId starts with "LVDR", whatever its state. Failures on one task
        /// are logged or ignored. A failure to read the list returns the tasks collected so far, or
        /// an empty list.
        /// </summary>
        public List<TaskInfo> GetAllRunningLVDRTasks()
        {
            List<TaskInfo> list = new List<TaskInfo>();
            try
            {
                foreach (ManagedObjectReference reference in (ManagedObjectReference[]) base.GetProperties(null, base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).taskManager, new string[] { "recentTask" }, null)[0])
                {
                    try
                    {
                        // IndexOf(...) != 0 means the text does not begin with "LVDR". For
                        // example, "LVDR.x" is kept and "vim.x" is skipped.
                        if (base.GetProperties(null, reference, new string[] { "info.descriptionId" }, null)[0].ToString().IndexOf("LVDR") != 0)
                        {
                            continue;
                        }
                        try
                        {
                            // The full info is fetched in a separate call. If that call fails, the
                            // task is left out silently.
                            list.Add((TaskInfo) base.GetProperties(null, reference, new string[] { "info" }, null)[0]);
                        }
                        catch
                        {
                        }
                        continue;
                    }
                    catch (Exception exception)
                    {
                        base.WriteToLog(null, "Failed to check for Local DS-VDR vCenter (get all running Local DS-VDR tasks, desc):\r\n" + exception.ToString(), LOGLEVEL_TWO);
                        continue;
                    }
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// Does nothing when ExportMethod is "import". Otherwise it builds an extension descriptor
        /// with one task type per backup group, then registers it or updates the existing one under
        /// LVDRvCenterExtensionKey. It then creates a task for this job on a datacenter, sets it to
        /// running and starts the background task-state checker. Any failure is logged, and in that
        /// case globalVCtaskState stays unset.
        /// </summary>
        protected void InitVcCustomTask()
        {
            Extension vimExt = null;
            if (base.ExportMethod != "import")
            {
                try
                {
                    string productName = "Local DS-VDR";
                    Extension extension = null;
                    Description description = new Description {
                        label = productName,
                        summary = productName
                    };
                    ExtensionClientInfo clientInfo = new ExtensionClientInfo {
                        company = "Seldara, Inc",
                        description = description,
                        type = "win32",
                        version = "14.2.0.0",
                        url = "http://www.seldara.example"
                    };
                    KeyValue clientLabel = new KeyValue {
                        key = "LVDR.client.win32.label",
                        value = description.label
                    };
                    KeyValue clientSummary = new KeyValue {
                        key = "LVDR.client.win32.summary",
                        value = productName
                    };
                    KeyValue extensionLabel = new KeyValue {
                        key = "LVDR.label",
                        value = productName
                    };
                    KeyValue extensionSummary = new KeyValue {
                        key = "LVDR.summary",
                        value = productName
                    };
                    ExtensionResourceInfo resource = new ExtensionResourceInfo {
                        locale = "en",
                        module = "extension",
                        data = new KeyValue[] { clientLabel, clientSummary, extensionLabel, extensionSummary }
                    };
                    List<KeyValue> resourceData = new List<KeyValue>();
                    resourceData.Add(clientLabel);
                    resourceData.Add(clientSummary);
                    resourceData.Add(extensionLabel);
                    resourceData.Add(extensionSummary);
                    extension = new Extension {
                        description = description,
                        version = "14.2.0.0",
                        key = LVDRvCenterExtensionKey,
                        lastHeartbeatTime = DateTime.Now,
                        client = new ExtensionClientInfo[] { clientInfo },
                        resourceList = new ExtensionResourceInfo[] { resource }
                    };
                    // The array is sized from the BackupGroups row count. The loop below fills one
                    // slot per row, in row order.
                    ExtensionTaskTypeInfo[] taskTypes = new ExtensionTaskTypeInfo[new DataProvider().DataSet.BackupGroups.Rows.Count];
                    ExtensionTaskTypeInfo info = null;
                    KeyValue taskString = new KeyValue();
                    int index = 0;
                    foreach (LVDR_DataSet.BackupGroupsRow row in new DataProvider().DataSet.BackupGroups.Rows)
                    {
                        info = new ExtensionTaskTypeInfo {
                            taskID = "LVDR.Local DS-VDR Job: " + row.Name + " (" + ConvertBackupMethodString(row.ExportMethod) + ")"
                        };
                        taskTypes[index] = info;
                        index++;
                        // Each task type gets a "<taskID>.label" and a "<taskID>.summary" resource
                        // string, both with the same display text.
                        taskString = new KeyValue {
                            key = info.taskID + ".label",
                            value = "Local DS-VDR Job: " + row.Name + " (" + ConvertBackupMethodString(row.ExportMethod) + ")"
                        };
                        resourceData.Add(taskString);
                        taskString = new KeyValue {
                            key = info.taskID + ".summary",
                            value = "Local DS-VDR Job: " + row.Name + " (" + ConvertBackupMethodString(row.ExportMethod) + ")"
                        };
                        resourceData.Add(taskString);
                    }
                    resource.data = resourceData.ToArray();
                    extension.resourceList[0] = resource;
                    extension.taskList = taskTypes;
                    // When no extension exists under LVDRvCenterExtensionKey, the descriptor is
                    // registered. A registration failure is only logged, and task creation is
                    // still attempted.
                    if ((vimExt = base.GetVimVcenter(null).FindExtension(base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).extensionManager, LVDRvCenterExtensionKey)) == null)
                    {
                        try
                        {
                            base.GetVimVcenter(null).RegisterExtension(base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).extensionManager, extension);
                        }
                        catch (Exception exception)
                        {
                            base.WriteToLog(null, "WARNING: Failed to create ext: " + exception.ToString(), LOGLEVEL_TWO);
                        }
                    }
                    else
                    {
                        // Checks the registered task types against this job's ID. When an entry
                        // does not match, the new descriptor, whose task list covers all current
                        // backup groups, is sent with UpdateExtension.
                        bool registered = false;
                        foreach (ExtensionTaskTypeInfo registeredTaskType in vimExt.taskList)
                        {
                            if (registeredTaskType.taskID == ("LVDR.Local DS-VDR Job: " + this._backupGroup + " (" + ConvertBackupMethodString(this.ExportMethod) + ")"))
                            {
                                registered = true;
                                break;
                            }
                            if (!registered)
                            {
                                vimExt.taskList = extension.taskList;
                                base.GetVimVcenter(null).UpdateExtension(base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).extensionManager, extension);
                            }
                        }
                    }
                    // The datacenter comes from the first BackupItems row of this backup group. An
                    // empty name means no such row was found.
                    string datacenterName = "";
                    foreach (LVDR_DataSet.BackupItemsRow backupItem in new DataProvider().DataSet.BackupItems.Rows)
                    {
                        if (backupItem.backupGroup == this._backupGroup)
                        {
                            datacenterName = backupItem.datacenter;
                            break;
                        }
                    }
                    Datacenter dObj = null;
                    if (datacenterName == "")
                    {
                        dObj = base.datacenterList[0];
                    }
                    else
                    {
                        // Matches names case-insensitively after trimming the stored name, and
                        // falls back to the first datacenter when no name matches.
                        dObj = base.datacenterList.Find(dd => !string.IsNullOrEmpty(dd.Name) && (dd.Name.ToLower() == datacenterName.Trim().ToLower()));
                        if (dObj == null)
                        {
                            dObj = base.datacenterList[0];
                        }
                    }
                    // The task is created on the chosen datacenter, with the cancelable flag set
                    // to true.
                    TaskInfo task = base.GetVimVcenter(null).CreateTask(base.GetVimVcenter(null).RetrieveServiceContent(LVDRComponent.ServiceInstance).taskManager, Datacenter.GetMOref(dObj.Id), "LVDR.Local DS-VDR Job: " + this._backupGroup + " (" + ConvertBackupMethodString(this.ExportMethod) + ")", "Local DS-VDR", true, null, null);
                    base.GetVimVcenter(null).SetTaskState(task.task, TaskInfoState.running, null, null);
                    base.WriteToLog(null, "Custom vCenter task: '" + ((TaskInfo) base.GetProperties(null, task.task, new string[] { "info" }, null)[0]).state + "'", LOGLEVEL_TWO);
                    // The background worker is started here, and the task reference it and
                    // FinishVcCustomTask rely on is kept in globalVCtaskState.
                    this.bwGlobalVCtaskStateChecker.DoWork += new DoWorkEventHandler(this.globalVCtaskStateChecker_DoWork);
                    this.bwGlobalVCtaskStateChecker.WorkerReportsProgress = true;
                    this.bwGlobalVCtaskStateChecker.WorkerSupportsCancellation = true;
                    this.bwGlobalVCtaskStateChecker.RunWorkerAsync();
                    this.globalVCtaskState = task.task;
                }
                catch (Exception exception)
                {
                    base.WriteToLog(null, "INFO: failed to create custom vCenter task", LOGLEVEL_TWO);
                    base.WriteToLog(null, exception.ToString(), LOGLEVEL_TWO);
                }
                new LocalizableMessage { key = "Local DS-VDR task description" };
            }
        }

        /// <summary>
        /// Closes the task created by InitVcCustomTask. A null or empty finalState, or
        /// LVDRComponent.ERROR, sets progress to 100 and marks the task as errored with a failure
        /// description. Any other value marks it as succeeded. Nothing happens when no task was
        /// created, and failures are logged only.
        /// </summary>
        protected void FinishVcCustomTask(string finalState)
        {
            base.WriteToLog(null, "Setting the vCenter custom task to completed (" + this.globalVCtaskState + ", " + finalState + ")", LOGLEVEL_TWO);
            try
            {
                if (this.globalVCtaskState != null)
                {
                    LocalizableMessage info = new LocalizableMessage {
                        key = "Local DS-VDR task description"
                    };
                    // An empty state counts as failure. For example, both "" and
                    // LVDRComponent.ERROR take this branch.
                    if (string.IsNullOrEmpty(finalState) || (finalState == LVDRComponent.ERROR))
                    {
                        info.message = "Job failed with errors";
                        base.GetVimVcenter(null).UpdateProgress(this.globalVCtaskState, 100);
                        LocalizedMethodFault fault = new LocalizedMethodFault {
                            fault = new MethodFault(),
                            localizedMessage = finalState
                        };
                        fault.localizedMessage = "Error: " + LVDRVcCom.ConvertBackupMethodString(base.ExportMethod) + " for one ore more machines failed!";
                        fault.fault.faultCause = new LocalizedMethodFault();
                        fault.fault.faultMessage = new LocalizableMessage[] { new LocalizableMessage() };
                        base.GetVimVcenter(null).SetTaskDescription(this.globalVCtaskState, info);
                        base.GetVimVcenter(null).SetTaskState(this.globalVCtaskState, TaskInfoState.error, null, null);
                    }
                    else
                    {
                        info.message = "Job succeeded";
                        base.GetVimVcenter(null).SetTaskDescription(this.globalVCtaskState, info);
                        // On success, the task state is passed as the task result as well.
                        base.GetVimVcenter(null).SetTaskState(this.globalVCtaskState, TaskInfoState.success, new object[] { TaskInfoState.success }, null);
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are written both to the event log, as a warning, and to the regular log,
                // and are not rethrown.
                base.WriteToLog(null, "WARNING: Failed to set the vCenter custom task completed state", EventLogEntryType.Warning, 17, false);
                base.WriteToLog(null, exception.ToString(), LOGLEVEL_TWO);
            }
        }

        /// <summary>
        /// Sets isStopped, then cancels running or queued LVDR tasks. An empty taskId cancels all
        /// of them. A given taskId cancels only the running or queued task that matches it. Returns
        /// false only if listing or iterating the tasks throws.
        /// </summary>
        public bool CancelAllLVDRJobs(string taskId)
        {
            this.isStopped = true;
            try
            {
                foreach (TaskInfo task in this.GetAllRunningLVDRTasks())
                {
                    if ((task.state == TaskInfoState.running) || (task.state == TaskInfoState.queued))
                    {
                        // A failed cancel on one task is ignored, so the remaining tasks are still
                        // processed.
                        try
                        {
                            if (string.IsNullOrEmpty(taskId))
                            {
                                base.GetVimVcenter(null).CancelTask(task.task);
                            }
                            else
                            {
                                if (taskId == task.task.Value)
                                {
                                    base.GetVimVcenter(null).CancelTask(task.task);
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Lists the entries of a datastore folder. A path under LVDRComponent.VMFS_VOLUMES_DIR
        /// without a "[" is first rewritten into bracket form: "&lt;prefix&gt;ds1/vm/a" becomes
        /// "[ds1]vm/a". The datastore is found by the name between the brackets, and the folder is
        /// searched with pattern "*" and a folder query. Only entries with a non-empty path are
        /// returned. Any failure is logged and gives an empty list.
        /// </summary>
        public List<FileInfo> BrowseDir(string dir)
        {
            List<FileInfo> list = new List<FileInfo>();
            if (!dir.Contains("[") && (dir.IndexOf(LVDRComponent.VMFS_VOLUMES_DIR) == 0))
            {
                // Drops the prefix, then turns the first path segment into the bracketed datastore
                // name and keeps the rest after the slash.
                dir = dir.Substring(LVDRComponent.VMFS_VOLUMES_DIR.Length);
                int length = dir.IndexOf("/");
                dir = "[" + dir.Substring(0, length) + "]" + dir.Substring(length + 1);
            }
            object[] objArray = null;
            Datastore datastore = null;
            try
            {
                List<Datastore> datastores = base.GetDatastores(base.GetVimVcenter(null));
                if (datastores == null)
                {
                    base.WriteToLog(null, "ERROR: Fetching datastores failed. Aborting...", EventLogEntryType.Error, 17, false);
                }
                // The datastore name is the text between the first character and the first "]", so
                // the path is expected to start with "[".
                datastore = datastores.Find(ddd => ddd.Name == dir.Substring(1, dir.IndexOf("]") - 1));
                if (datastore == null)
                {
                    base.WriteToLog(null, "ERROR: Fetching datastore failed (FetchFilesInDir35). Aborting...", EventLogEntryType.Error, 17, false);
                    base.WriteToLog(null, "Fetching datastore failed in FetchFilesInDir35", LOGLEVEL_TWO);
                    base.WriteToLog(null, "Dir: " + dir, LOGLEVEL_TWO);
                }
                // esxspec is a shared field, so each call overwrites its pattern and query before
                // searching.
                this.esxspec.matchPattern = new string[] { "*" };
                this.esxspec.query = new FileQuery[] { new FolderFileQuery() };
                // WaitForValuesVC is read as [0] for the final task state, [1] for the fault on
                // failure and [2] for the search result.
                objArray = this.WaitForValuesVC(null, base.GetVimVcenter(null).SearchDatastore_Task(datastore.HostDatastoreBrowser, dir, this.esxspec));
                if (objArray[0].Equals(TaskInfoState.success))
                {
                    HostDatastoreBrowserSearchResults results = (HostDatastoreBrowserSearchResults) objArray[2];
                    if ((results != null) && (results.file != null))
                    {
                        foreach (FileInfo file in results.file)
                        {
                            if ((file != null) && !string.IsNullOrEmpty(file.path))
                            {
                                list.Add(file);
                            }
                        }
                    }
                }
                else
                {
                    base.WriteToLog(null, " FetchFilesInDir failed. Negative result ('" + ((LocalizedMethodFault) objArray[1]).localizedMessage + "').", LOGLEVEL_TWO);
                }
            }
            catch (Exception exception)
            {
                base.WriteToLog(null, "WARNING: FetchFilesInDir failed " + exception.ToString(), EventLogEntryType.Error, 17, false);
            }
            return list;
        }

        /// <summary>
        /// Turning logging on calls SetLogPath each time the property is set to true. Turning it
        /// off only clears the flag.
        /// </summary>
        public bool LoggingToFile
        {
            set
            {
                this.loggingToFileEnabled = value;
                if (this.loggingToFileEnabled)
                {
                    this.SetLogPath();
                }
            }
            get
            {
                return this.loggingToFileEnabled;
            }
        }

        /// <summary>
        /// Writes per-VM details for the job report. It adds an export-host line and a guest-info
        /// line through Elog, then the source and backup container paths through eLog. A null VM or
        /// any exception only produces a warning in the log.
        /// </summary>
        protected void LogVmStats(VirtualMachine v, HostSystem s)
        {
            if (v == null)
            {
                base.WriteToLog(null, "WARNING: failed writing VM log, due unset VM.", LOGLEVEL_THREE);
            }
            else
            {
                try
                {
                    // The backup line is built first, and the source line is put in front of it,
                    // so the final text lists Source Container before Backup Container.
                    string message = "\r\n\tBackup Container: " + base.BackupDirAgent(v, v.Timestamp) + "\r\n";
                    message = "\r\n\tSource Container: " + SourceContainerPath(v) + message;
                    if (s != null)
                    {
                        // Host product and state are printed only when the VM's own Runtime and
                        // Config are set. Otherwise the line notes that the VM details are unset.
                        if ((v.Runtime != null) && (v.Config != null))
                        {
                            this.Elog.Add(v, 6, "\r\n\tExport Host: " + s.Name + " (" + s.Config.product.fullName + ", " + s.Runtime.connectionState.ToString() + ", " + s.Runtime.powerState.ToString() + ")", v.Name);
                        }
                        else
                        {
                            this.Elog.Add(v, 6, "\r\n\tExport Host: " + s.Name + " (VM details unset)", v.Name);
                        }
                    }
                    else
                    {
                        this.Elog.Add(v, 6, "\r\n\tExport Host: Invalid/Inaccessible", v.Name);
                    }
                    // Builds one summary, for example "<guest OS> - <tools version> (<tools
                    // status>), <config version>, poweredOn, disk.enableUUID = true (app
                    // consistent)". Parts whose source object is null are left out.
                    string parameterValue = "";
                    if (v.GuestInfo != null)
                    {
                        if (string.IsNullOrEmpty(v.GuestInfo.guestFullName))
                        {
                            parameterValue = "<OS not set> - ";
                        }
                        else
                        {
                            parameterValue = v.GuestInfo.guestFullName + " - ";
                        }
                        // Tools count as missing when the version is empty or contains
                        // "notinstalled", compared case-insensitively.
                        if (string.IsNullOrEmpty(v.GuestInfo.toolsVersion) || v.GuestInfo.toolsVersion.ToLower().Contains("notinstalled"))
                        {
                            parameterValue = parameterValue + "Tools not installed, ";
                        }
                        else
                        {
                            parameterValue = parameterValue + v.GuestInfo.toolsVersion + " (" + v.GuestInfo.toolsStatus.ToString() + "), ";
                        }
                    }
                    else
                    {
                        parameterValue = "Guest info unavailable, ";
                    }
                    if (v.Config != null)
                    {
                        parameterValue = parameterValue + v.Config.version + ", ";
                    }
                    if (v.Runtime != null)
                    {
                        parameterValue = parameterValue + v.Runtime.powerState.ToString() + ", ";
                    }
                    // The enableuuid flag alone decides whether the VM is reported as app
                    // consistent or file consistent.
                    if (v.enableuuid)
                    {
                        parameterValue = parameterValue + "disk.enableUUID = true (app consistent)";
                    }
                    else
                    {
                        parameterValue = parameterValue + "disk.enableUUID = false (file consistent)";
                    }
                    this.Elog.Add(v, 6, "\r\n\r\n\tGuestinfo: " + parameterValue + "\r\n", v.Name);
                    this.eLog.Add(v, 6, message + "\r\n");
                }
                catch (Exception exception)
                {
                    base.WriteToLog(null, "WARNING: failed writing VM log, due unset VM: " + exception.ToString(), LOGLEVEL_THREE);
                }
            }
        }

        /// <summary>
        /// Takes over cached inventory from another instance. Each list is a new List holding the
        /// same element references, so the VMs, hosts and other objects are shared, not cloned.
        /// ReconfigureData runs for each copied VM, and then AcceptChanges on the VmGroups and
        /// VirtualMachines tables marks the resulting row changes as committed.
        /// </summary>
        public void CopyData(LVDRBackup b)
        {
            base.vmList = new List<VirtualMachine>(b.vmList);
            this.exportProxiesIncB = new List<VirtualMachine>(b.exportProxiesIncB);
            base.backupVMsList = new List<VirtualMachine>(b.backupVMsList);
            foreach (VirtualMachine machine in base.vmList)
            {
                base.ReconfigureData(machine);
            }
            // Runs after the ReconfigureData loop, so the row edits made there are no longer
            // pending when AcceptChanges returns.
            base.dp.DataSet.VmGroups.AcceptChanges();
            base.dp.DataSet.VirtualMachines.AcceptChanges();
            base.computeResourceList = new List<ComputeResource>(b.computeResourceList);
            base.datacenterList = new List<Datacenter>(b.datacenterList);
            base.hostFolderList = new List<HostFolder>(b.hostFolderList);
            base.hostList = new List<HostSystem>(b.hostList);
            base.datastores = new List<Datastore>(b.datastores);
            base.folderList = new List<VmFolder>(b.folderList);
            base.folderListFull = new List<VmFolder>(b.folderListFull);
            base.vAppList = new List<VirtualApp>(b.vAppList);
            base.resourcePoolList = new List<ResourcePool>(b.resourcePoolList);
        }
    }
}
