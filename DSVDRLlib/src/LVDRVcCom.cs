/*
 * Wraps vSphere web-service calls made through a vCenter binding (GetVimVcenter), plus SSH
 * sessions to ESX hosts, for a backup component. GetInventory fills the shared in-memory lists of
 * hosts, VMs, compute resources, folders, resource pools, vApps and datastores from
 * property-collector queries. It also mirrors VMs, their disks and their backup-group disks into
 * the DataProvider's dataset; several lookup helpers then search those lists instead of the
 * server. Task-based operations such as CBT reconfiguration, file deletion, snapshot removal and
 * revert, destroy and FT creation start a task and block in WaitForValues, which returns an array
 * of state, fault and result. Export-host sessions are cached in two hashtables, reused by GetSSH
 * after a liveness check and torn down by DisposeEsxSessions. Disconnect drops the dataset and the
 * lists, so it has to be the last call on an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Seldara.LVDR.DB;
using Tamir.SharpSsh.jsch;
using SshLib;
using Vim25Api;
using System.Collections.Specialized;
using System.Data;
using System.Text.RegularExpressions;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;


namespace Seldara.LVDR {
    /// <summary>
    /// Contains methods handling the communication between LVDRControler and a vCenter.
    /// Also contains helper methods.
    /// </summary>
    [Serializable()]
    public class LVDRVcCom : LVDRComponent {

        public const string ExportHostListDelimiter = "; ";

        /// <summary>
        /// VMs collected by GetInventory and AddVapp. FilterBackupVMs later moves every VM it
        /// recognises as a backup copy into backupVMsList, so after GetInventory this holds only
        /// the remaining source candidates.
        /// </summary>
        protected List<VirtualMachine> vmList;
        protected List<VirtualMachine> backupVMsList;
        /// <summary>
        /// Hosts from the inventory. GetVmHost, IsIncrementalCompatibleESX and the compute-resource
        /// linking in GetInventory search it by Id (the MOR value), so it has to be filled before
        /// they run.
        /// </summary>
        protected List<HostSystem> hostList;
        protected List<ComputeResource> computeResourceList;
        protected List<Datacenter> datacenterList;
        /// <summary>
        /// VM-to-datacenter assignments read by DeleteFileVcenter and PoweredOnVMinDir to scope the
        /// datastore-path lookup. A VM without an entry makes the indexer throw, which both methods
        /// catch and treat as a failure.
        /// </summary>
        protected Dictionary<VirtualMachine, Datacenter> currentDatacenterMap = new Dictionary<VirtualMachine, Datacenter>();

        /// <summary>
        /// ctor
        /// </summary>
        public LVDRVcCom() {
            // Every list is created empty here because GetInventory only appends to them. The two
            // hashtables cache export-host sessions: the web-service one is keyed by host IP, the
            // SSH one by IP or by VM name plus IP (see ConnectAgent).
            eLog = new EventLogger();
            dp = new DataProvider();
            vmList = new List<VirtualMachine>();
            backupVMsList = new List<VirtualMachine>();
            hostList = new List<HostSystem>();
            computeResourceList = new List<ComputeResource>();
            datacenterList = new List<Datacenter>();
            folderList = new List<VmFolder>();
            hostFolderList = new List<HostFolder>();
            resourcePoolList = new List<ResourcePool>();
            folderListFull = new List<VmFolder>();
            datastores = new List<Datastore>();
            vAppList = new List<VirtualApp>();

            exportHostSessionsWebService = new Hashtable();
            exportHostSessionsSSH = new Hashtable();
        }


        /// <summary>
        /// Builds a spec with the same default allocation for CPU and memory: normal shares, no
        /// reservation, an expandable reservation and limit -1, which the vSphere API reads as
        /// unlimited. Each *Specified flag is set because the generated proxy leaves out value-type
        /// fields whose flag is false.
        /// </summary>
        public static ResourceConfigSpec CreateResourceConfigSpec() {
            SharesInfo sh = new SharesInfo();
            sh.level = SharesLevel.normal;
            sh.shares = 0;

            ResourceAllocationInfo raInfo = new ResourceAllocationInfo();
            raInfo.limit = -1;
            raInfo.limitSpecified = true;
            raInfo.shares = sh;
            raInfo.reservation = 0;
            raInfo.reservationSpecified = true;
            raInfo.expandableReservation = true;
            raInfo.expandableReservationSpecified = true;

            // A second allocation object is built instead of reusing raInfo, so the CPU and memory
            // entries are separate instances; only the SharesInfo object is shared between them.
            ResourceAllocationInfo raInfo2 = new ResourceAllocationInfo();
            raInfo2.limit = -1;
            raInfo2.limitSpecified = true;
            raInfo2.shares = sh;
            raInfo2.reservation = 0;
            raInfo2.reservationSpecified = true;
            raInfo2.expandableReservation = true;
            raInfo2.expandableReservationSpecified = true;


            ResourceConfigSpec resConfig = new ResourceConfigSpec();
            resConfig.cpuAllocation = raInfo;
            resConfig.memoryAllocation = raInfo2;
            return resConfig;
        }

        /// <summary>
        /// Tears down the cached web-service binding for one host, found by the host's IP in
        /// exportHostSessionsWebService. Abort comes first to stop pending requests, then cookies
        /// and the container are dropped. The Logout that follows is best effort and its failure is
        /// ignored. The hashtable entry itself stays; DisposeEsxSessions clears the table after
        /// calling this for each export host.
        /// </summary>
        protected void DisconnectEsxClient(HostSystem hs) {
            VimBinding binding = (VimBinding)exportHostSessionsWebService[GetIp(hs)];

            try {
                if (binding != null) {
                    binding.Abort();
                    binding.CookieContainer = null;

                    if (binding.Container != null) {
                        binding.Container.Dispose();
                    }
                    try {
                        binding.Logout(binding.RetrieveServiceContent(ServiceInstance).sessionManager);
                    }
                    catch {
                    }
                    binding.Dispose();
                    binding = null;
                }


            }
            catch (Exception e) {
                try {
                    // Failures go straight to the Windows event log rather than WriteToLog, and a
                    // failure of that write is swallowed as well.
                    EventLog.WriteEntry("Local DS-VDR", "LVDR Backup Disconnect failed: " + e.Message);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Closes an SSH session if one is given; a failure is logged at level three and not
        /// rethrown.
        /// </summary>
        protected void DisconnectAgent(SshComm sshClient) {
            try {
                if (sshClient != null) {
                    sshClient.Close();
                }
            }
            catch (Exception e) {
                WriteToLog(null, "WARNING: Closing ssh connection failed: " + e.ToString(), LOGLEVEL_THREE);
            }
        }

        /// <summary>
        /// Closes the cached export-host sessions: the web-service binding of each host in
        /// exportHosts, then every SSH session in exportHostSessionsSSH, and finally empties both
        /// caches. Each step has its own catch, so one failing host does not stop the others.
        /// Because the caches end up empty, GetSSH and ConnectAgent open fresh sessions afterwards.
        /// </summary>
        protected void DisposeEsxSessions() {
            try {
                //close web service connections
                foreach (HostSystem hs in exportHosts) {
                    try {
                        DisconnectEsxClient(hs);
                    }
                    catch {
                    }
                }

                //close ssh connections
                IDictionaryEnumerator enumerator = exportHostSessionsSSH.GetEnumerator();
                while (enumerator.MoveNext()) {
                    try {
                        DisconnectAgent((SshComm)enumerator.Value);
                    }
                    catch {
                    }
                }

                //try cleanup
                try {
                    // Clearing comes only after every session was closed, because the hashtables
                    // hold the only references used here to reach those sessions.
                    exportHostSessionsWebService.Clear();
                }
                catch {
                }
                try {
                    exportHostSessionsSSH.Clear();
                }
                catch {
                }

            }
            catch {
                WriteToLog(null, "ERROR: Disconnecting from ESX host failed.", EventLogEntryType.Error, 17, false);
            }
        }


        /// <summary>
        /// Disables and then re-enables the change block tracking. Required to restart the change block tracking on a VM.
        /// </summary>
        /// <param name="v">VirtualMachine found in the datacenters </param>
        /// <returns></returns>
        public bool DisableEnableChangeBlockTracking(VirtualMachine v) {

            // Two gates come before any reconfiguration: IsIncrementalCompatible (hardware version
            // and hosting ESX), then the ESX version check again when the host is in hostList. A
            // null VM or one that fails a gate returns false without any task being started.
            if (!IsIncrementalCompatible(v)) {
                WriteToLog(v, "VM is not incremental compatible. CBT not enabled.", LOGLEVEL_TWO);
                return false;
            }

            // A null from this lookup means the hosting ESX is not in the inventory, and the
            // second version check is skipped.
            if (hostList.Find(
                delegate (HostSystem s) {
                    return s.Id == v.Runtime.host.Value;
                }
                ) != null) {
                if (!IsIncrementalCompatibleESX(v,
                    hostList.Find(
                    delegate (HostSystem s) {
                        return s.Id == v.Runtime.host.Value;
                    }
                    )
                    )
                    ) {
                    WriteToLog(v, "Hosting ESX is not incremental compatible. CBT not enabled.", LOGLEVEL_TWO);
                    return false;
                }
            }

            WriteToLog(v, "Checking for block change tracking...", LOGLEVEL_TWO);

            if (v == null) {
                WriteToLog(v, "WARNING: Failed to disable block change tracking (source VM not set)", LOGLEVEL_TWO);
                return false;
            }
            else {
                // If tracking is already on, the method returns true without touching the VM. The
                // disable/enable cycle runs only for VMs where tracking is off.
                if (v.Config.changeTrackingEnabled) {
                    return true;
                }
            }

            // First trying to disable the change block tracking.
            VirtualMachineConfigSpec vmConfigSpec = new VirtualMachineConfigSpec();
            // Step one turns tracking off through ReconfigVM_Task and waits for the task. A
            // failure here is only logged and recorded in eLog; the method still goes on to the
            // enable step.
            vmConfigSpec.changeTrackingEnabled = false;
            vmConfigSpec.changeTrackingEnabledSpecified = true;

            ManagedObjectReference mor;
            object[] results;

            // Both reconfigure calls use the vCenter binding for v and address the VM by its MOR
            // value.
            mor = GetVimVcenter(v).ReconfigVM_Task(VirtualMachine.GetMOref(v.Value), vmConfigSpec);
            results = WaitForValuesVC(v, mor);

            // WaitForValuesVC returns [state, fault, result]; on failure slot 1 holds the
            // LocalizedMethodFault whose message is logged.
            if (results[0].Equals(TaskInfoState.success)) {
                WriteToLog(v, "SUCCESS: Disabled VMware Block Change Tracking.", LOGLEVEL_THREE);
            }
            else {
                LocalizedMethodFault fault = (LocalizedMethodFault)results[1];
                string outString = "WARNING: Failed to disable VMware Block Change Tracking. Reason: " + fault.localizedMessage;
                eLog.Add(v, EventLogger.SOURCE_SYS_ERR, "Failed to disable VMware Block Change Tracking.");
                WriteToLog(v, outString, LOGLEVEL_TWO);
            }

            //----------------------------------------------------------------------------------------------------------------

            // Now trying to enable the change block tracking.
            WriteToLog(v, "Trying to enable block change tracking...", LOGLEVEL_TWO);

            // A fresh spec is built for the enable step. The result of this second task alone
            // decides the return value: true on success, false otherwise.
            vmConfigSpec = new VirtualMachineConfigSpec();
            vmConfigSpec.changeTrackingEnabled = true;
            vmConfigSpec.changeTrackingEnabledSpecified = true;


            mor = GetVimVcenter(v).ReconfigVM_Task(VirtualMachine.GetMOref(v.Value), vmConfigSpec);
            results = WaitForValuesVC(v, mor);

            if (results[0].Equals(TaskInfoState.success)) {
                WriteToLog(v, "SUCCESS: Enabled VMware Block Change Tracking.", LOGLEVEL_TWO);
                WriteToLog(v, "Block Change Tracking enabled. Running pivot backup now", LOGLEVEL_TWO);
            }
            else {
                LocalizedMethodFault fault = (LocalizedMethodFault)results[1];
                string outString = "WARNING: Failed to enable VMware Block Change Tracking. Reason: " + fault.localizedMessage;
                eLog.Add(v, EventLogger.SOURCE_SYS_ERR, "Failed to enable VMware Block Change Tracking.");
                WriteToLog(v, outString, LOGLEVEL_TWO);

                return false;
            }

            return true;
        }


        /// <summary>
        /// Disconnect from a ESX
        /// </summary>
        public void Disconnect() {
            // Ends the vCenter session and releases the dataset and the inventory lists. The lists
            // are set to null, so any later call that reads vmList, hostList or the folder and
            // pool lists throws. GC.Collect forces a full collection after the references are
            // dropped. Failures are logged and not rethrown.
            try {
                this.DisconnectVcenter();
                if ((this.dp != null) && (this.dp.DataSet != null)) {
                    this.dp.DataSet.Dispose();
                }
                this.dp = null;
                this.eLog = null;
                this.cc = null;
                this.vmList = null;
                this.hostList = null;
                this.computeResourceList = null;
                this.datacenterList = null;
                this.folderList = null;
                this.hostFolderList = null;
                this.resourcePoolList = null;
                GC.Collect(); // Just in case ;)
            }
            catch (Exception e) {
                WriteToLog(null, "LVDR Backup Disconnect vCenter failed: " + e.Message, LOGLEVEL_THREE);
            }
        }

        /// <summary>
        /// Deletes a file on a vcenter
        /// </summary>
        /// <param name="v">VM corresponding to this file process</param>
        /// <param name="pathToFileVim">e.g. [lindisk1] u1042/u1042_1.vmdk</param>
        /// <param name="datacenter">https://pubs.vmware.com/vsphere-60/index.jsp?topic=%2Fcom.vmware.wssdk.apiref.doc%2Fvim.fileManager.html#delete</param>
        /// <returns></returns>
        public bool DeleteFileVcenter(VirtualMachine v, string pathToFileVim, Vim25Api.ManagedObjectReference datacenter, bool isVM) {
            // Up to three attempts, but only exceptions lead to another attempt. A powered-on VM,
            // a failed unregister or a failed delete task returns false at once, and an exception
            // on the third attempt returns false too. The first successful delete returns true
            // from inside the loop.
            if (String.IsNullOrEmpty(pathToFileVim)) {
                return false;
            }

            for (int attempt = 0; attempt < 3; attempt++) {

                try {
                    // _service is reassigned on each attempt to the binding GetVimVcenter returns
                    // for this VM.
                    _service = GetVimVcenter(v);

                    //deregister a vm prior it's folder will be deleted (if this is a vm to delete)
                    if (isVM) {
                        // For a VM directory, deletion is refused while a VM whose vmx lies there
                        // is powered on, or suspended with a boot time. Otherwise the VM
                        // registered at that vmx is unregistered first, so the inventory does not
                        // keep an entry whose files are about to be removed.
                        if (PoweredOnVMinDir(v, pathToFileVim) != null) {
                            WriteToLog(v, "WARNING: DeleteFileVcenter: Powered-on VM detected. Deletion is skipped.", LOGLEVEL_TWO);
                            return false;
                        }

                        ManagedObjectReference mor = null;
                        if (!String.IsNullOrEmpty(FindVmxFileByDir(v, pathToFileVim))) {
                            // FindByDatastorePath resolves the vmx path to a registered VM within
                            // the datacenter stored for v. A null result means no VM is registered
                            // there, and nothing is unregistered.
                            if ((mor = _service.FindByDatastorePath(_service.RetrieveServiceContent(ServiceInstance).searchIndex, Datacenter.GetMOref(currentDatacenterMap[v].Id), FindVmxFileByDir(v, pathToFileVim))) != null) {
                                try {
                                    GetVimVcenter(v).UnregisterVM(mor);
                                }
                                catch {
                                    WriteToLog(v, "WARNING: DeleteFileVcenter: Failed to unregister a VM to delete. Deletion is skipped.", LOGLEVEL_TWO);
                                    return false;
                                }
                            }
                        }
                    }

                    //do not execute delete task (do not depend on compatible platform), if the parameter was not set
                    if (datacenter == null) {
                        return false;
                    }

                    //delete task (wait till it's finished)
                    object[] result = null;
                    WriteToLog(v, "Trying to delete file '" + pathToFileVim + "'", LOGLEVEL_TWO);
                    // DeleteDatastoreFile_Task takes the path in datastore notation plus the
                    // datacenter MOR that scopes the datastore name. WaitForValuesVC blocks until
                    // the task ends.
                    result = WaitForValuesVC(v, _service.DeleteDatastoreFile_Task(_service.RetrieveServiceContent(ServiceInstance).fileManager, pathToFileVim, datacenter));
                    if (!result[0].Equals(Vim25Api.TaskInfoState.success)) {
                        WriteToLog(v, "INFO: Deletion of file failed: " + ((Vim25Api.LocalizedMethodFault)result[1]).localizedMessage, LOGLEVEL_TWO);
                        return false;
                    }
                    else {
                        WriteToLog(v, SUCCESS, LOGLEVEL_TWO);
                    }
                }
                catch (Exception e) {
                    WriteToLog(v, "Failed to delete the file: \r\n" + e.ToString(), LOGLEVEL_TWO);

                    // attempt runs 0, 1, 2: exceptions on 0 and 1 continue the loop, and one on 2
                    // ends with false.
                    if (attempt > 1) {
                        return false;
                    }
                    else {
                        continue;
                    }
                }

                return true;
            }

            return true;
        }




        protected bool DestroyProxyVMvCenter(VirtualMachine vm) {
            if (vm == null) {
                return false;
            }
            // Only VMs whose name begins with lvdrepx are destroyed; any other name, or a null VM,
            // returns false without a server call. A VM that is not powered off is powered off
            // first and destroyed only if that task succeeds; a powered-off VM goes straight to
            // Destroy_Task. Each result check also rejects a null, empty or non-state first
            // element, which is what WaitForValues produces when it gives up.
            if (!vm.Name.StartsWith("lvdrepx")) {
                return false;
            }

            if (vm.Runtime.powerState != VirtualMachinePowerState.poweredOff) {
                object[] results = WaitForValuesVC(null, GetVimVcenter(vm).PowerOffVM_Task(VirtualMachine.GetMOref(vm.Value)));
                if ((results != null) && (results.Length > 0) && (results[0] is TaskInfoState) && ((TaskInfoState)results[0] == TaskInfoState.success)) {
                    results = WaitForValuesVC(null, GetVimVcenter(vm).Destroy_Task(VirtualMachine.GetMOref(vm.Value)));
                    if ((results != null) && (results.Length > 0) && (results[0] is TaskInfoState) && ((TaskInfoState)results[0] == TaskInfoState.success)) {
                        return true;
                    }
                }
            }
            else {
                object[] results = WaitForValuesVC(null, GetVimVcenter(vm).Destroy_Task(VirtualMachine.GetMOref(vm.Value)));
                if ((results != null) && (results.Length > 0) && (results[0] is TaskInfoState) && ((TaskInfoState)results[0] == TaskInfoState.success)) {
                    return true;
                }
            }

            // Reached whenever a power-off or destroy task did not succeed; the warning names the
            // VM before false is returned.
            WriteToLog(null, "WARNING: Failed to destroy a proxy VM: " + vm.Name, LOGLEVEL_THREE);
            return false;
        }

        /// <summary>
        /// Builds one property-collector query from the root folder that returns all properties of
        /// datacenters, folders, VMs, hosts and compute resources. The recursive spec named
        /// traverseChild walks Folder.childEntity and branches into datacenter vmFolder and
        /// hostFolder, compute-resource hosts and vApp VMs. Each branch points back to
        /// traverseChild by name, so the walk continues below it. The query is tried up to five
        /// times; null is returned if none succeeds.
        /// </summary>
        public ObjectContent[] GetFullContents() {

            PropertySpec pSpecDC = new PropertySpec();
            pSpecDC.type = "Datacenter";
            pSpecDC.all = true;
            pSpecDC.allSpecified = true;
            PropertySpec pSpecF = new PropertySpec();
            pSpecF.type = "Folder";
            pSpecF.all = true;
            pSpecF.allSpecified = true;

            //VM
            PropertySpec pSpecV = new PropertySpec();
            pSpecV.type = "VirtualMachine";
            pSpecV.all = true;
            pSpecV.allSpecified = true;

            PropertySpec pSpecHost = new PropertySpec();
            pSpecHost.type = "HostSystem";
            pSpecHost.all = true;
            pSpecHost.allSpecified = true;

            PropertySpec pSpecCrs = new PropertySpec();
            pSpecCrs.type = "ComputeResource";
            pSpecCrs.all = true;
            pSpecCrs.allSpecified = true;


            // These branch specs have no name of their own. They are embedded directly in
            // traverseChild's selectSet, and their own selectSet refers back to traverseChild
            // through a SelectionSpec that holds only that name.
            TraversalSpec folderTrvslSpec = new TraversalSpec();
            folderTrvslSpec.type = "Datacenter";
            folderTrvslSpec.path = "vmFolder";
            folderTrvslSpec.skip = false;
            folderTrvslSpec.selectSet = new SelectionSpec[1];
            folderTrvslSpec.selectSet[0] = new SelectionSpec();
            folderTrvslSpec.selectSet[0].name = "traverseChild";

            TraversalSpec crsTrvslSpec = new TraversalSpec();
            crsTrvslSpec.type = "ComputeResource";
            crsTrvslSpec.path = "host";
            crsTrvslSpec.skip = false;
            crsTrvslSpec.selectSet = new SelectionSpec[1];
            crsTrvslSpec.selectSet[0] = new SelectionSpec();
            crsTrvslSpec.selectSet[0].name = "traverseChild";


            TraversalSpec dcTrvslSpec = new TraversalSpec();
            dcTrvslSpec.type = "Datacenter";
            dcTrvslSpec.path = "hostFolder";
            dcTrvslSpec.skip = false;
            dcTrvslSpec.selectSet = new SelectionSpec[1];
            dcTrvslSpec.selectSet[0] = new SelectionSpec();
            dcTrvslSpec.selectSet[0].name = "traverseChild";

            TraversalSpec vmTrvslSpec = new TraversalSpec();
            vmTrvslSpec.type = "VirtualApp";
            vmTrvslSpec.path = VMFOLDER_VM;
            vmTrvslSpec.skip = false;
            vmTrvslSpec.selectSet = new SelectionSpec[1];
            vmTrvslSpec.selectSet[0] = new SelectionSpec();
            vmTrvslSpec.selectSet[0].name = "traverseChild";

            TraversalSpec dcVM = new TraversalSpec();
            dcVM.type = "Folder";
            dcVM.name = "traverseChild";
            dcVM.path = "childEntity";
            dcVM.skip = false;
            dcVM.selectSet = new SelectionSpec[5];
            dcVM.selectSet[0] = new SelectionSpec();
            dcVM.selectSet[1] = folderTrvslSpec;
            dcVM.selectSet[2] = crsTrvslSpec;
            dcVM.selectSet[3] = dcTrvslSpec;
            dcVM.selectSet[4] = vmTrvslSpec;


            // overwrite for version 2
            try {
                // A standalone host (apiType hostagent) or a server whose version starts with 2
                // gets a four-entry selectSet without the VirtualApp branch. If reading the about
                // info throws, the five-entry set stays.
                if (((GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).about.apiType.ToLower() == "hostagent") || (GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).about.version.StartsWith("2")))) {
                    dcVM.selectSet = new SelectionSpec[4];
                    dcVM.selectSet[0] = new SelectionSpec();
                    dcVM.selectSet[1] = folderTrvslSpec;
                    dcVM.selectSet[2] = crsTrvslSpec;
                    dcVM.selectSet[3] = dcTrvslSpec;
                }
            }
            catch { }
            //======== end of the overwrite for version 2

            dcVM.selectSet[0].name = dcVM.name;

            ObjectSpec oSpec = new ObjectSpec();
            oSpec.obj = GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).rootFolder;
            oSpec.selectSet = new SelectionSpec[1] { dcVM };

            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[] {
        pSpecV,pSpecHost, pSpecCrs, pSpecDC, pSpecF
      };

            pfSpec.objectSet = new ObjectSpec[] { oSpec };

            ObjectContent[] contents = null;

            // The 30 s sleep runs after every failed or empty attempt, the fifth included. A
            // complete failure therefore costs about 150 s of waiting on top of the calls
            // themselves.
            for (int i = 0; i < 5; i++) {
                try {
                    contents = GetVimVcenter(null).RetrieveProperties(GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).propertyCollector, new PropertyFilterSpec[] { pfSpec });

                    if (contents != null) {
                        break;
                    }
                }
                catch (Exception ex) {
                    WriteToLog(null, "ERROR: Failed to load inventory from vCenter.", LOGLEVEL_TWO);
                    WriteToLog(null, ex.ToString(), LOGLEVEL_TWO);
                }
                Thread.Sleep(30000);
            }
            return contents;
        }

        /// <summary>
        /// Refreshes one VM from the server. It fetches all properties of the VM whose MOR value is
        /// vmToUpdate.Value and copies them onto that same object, which is also the return value.
        /// Config, layout, runtime, snapshot and guest info are assigned by runtime type; name,
        /// parent and resourcePool are assigned by property name. Of the array-valued properties
        /// only network is kept. Up to three fetch attempts run with no pause; if all fail, the
        /// object comes back unchanged.
        /// </summary>
        public VirtualMachine GetVirtualMachine(VirtualMachine vmToUpdate) {
            PropertySpec ps = new PropertySpec();
            ps.type = "VirtualMachine";
            ps.all = true;
            ps.allSpecified = true;

            ObjectSpec os = new ObjectSpec();
            os.obj = VirtualMachine.GetMOref(vmToUpdate.Value);

            // Create PropertyFilterSpec using the PropertySpec and ObjectPec
            // created above.
            PropertyFilterSpec pfs = new PropertyFilterSpec();
            pfs.propSet = new PropertySpec[] { ps };
            pfs.objectSet = new ObjectSpec[] { os };

            ObjectContent[] objectContent = null;

            int i = 0;
            for (; i < 3; i++) {
                try {
                    objectContent = GetVimVcenter(vmToUpdate).RetrieveProperties(GetVimVcenter(vmToUpdate).RetrieveServiceContent(ServiceInstance).propertyCollector, new PropertyFilterSpec[] { pfs });
                }
                catch (Exception e) {
                    WriteToLog(vmToUpdate, "ERROR: An exception was caught in the method LVDRBackup.GetVirtualMachine (" + vmToUpdate.Name + ", " + i + ", 3 ret): " + e.Message, LOGLEVEL_THREE);
                    continue;
                }
                break;
            }

            ManagedObjectReference moRef = null;
            DynamicProperty[] dynProps = null;
            DynamicProperty dynProp = null;

            // Only the first ObjectContent is read. The query has no traversal, so only the VM
            // itself can be in the result.
            if (objectContent != null && objectContent.Length > 0) {
                ObjectContent oc = objectContent[0];
                moRef = oc.obj;
                dynProps = oc.propSet;
                if (dynProps != null && moRef.type == "VirtualMachine") {
                    vmToUpdate.Value = moRef.Value;
                    for (int j = 0; j < dynProps.Length; j++) {
                        dynProp = dynProps[j];
                        if (dynProp == null) continue;
                        // Array-valued properties go to the else branch; checking the type first
                        // keeps arrays away from the single-value tests below.
                        if (!dynProp.val.GetType().IsArray)  // Check if the return object is an array
                        {
                            if (dynProp.name.ToLower() == "name") {
                                vmToUpdate.Name = dynProp.val.ToString();
                            }

                            if (dynProp.val is VirtualMachineConfigInfo) {
                                VirtualMachineConfigInfo vmConfigInfo = ((VirtualMachineConfigInfo)dynProp.val);
                                vmToUpdate.Config = vmConfigInfo;
                                // enableuuid becomes true when an extraConfig key contains
                                // enableuuid and its value reads true, both compared
                                // case-insensitively; for example key disk.EnableUUID with value
                                // TRUE. It is never set back to false here.
                                if ((vmConfigInfo != null) && (vmConfigInfo.extraConfig != null)) {
                                    foreach (OptionValue opv in vmConfigInfo.extraConfig) {
                                        if ((opv.key != null) && (opv.key.ToLower().Contains("enableuuid")) && (opv.value != null) && (opv.value.ToString().ToLower() == "true")) {
                                            vmToUpdate.enableuuid = true;
                                        }
                                    }
                                }
                            }

                            if (dynProp.val is VirtualMachineFileLayout) {
                                vmToUpdate.Layout = ((VirtualMachineFileLayout)dynProp.val);
                            }

                            if (dynProp.val is VirtualMachineRuntimeInfo) {
                                vmToUpdate.Runtime = ((VirtualMachineRuntimeInfo)dynProp.val);
                            }

                            if (dynProp.val is VirtualMachineSnapshotInfo) {
                                vmToUpdate.Snapshot = ((VirtualMachineSnapshotInfo)dynProp.val);
                            }

                            if (dynProp.val is GuestInfo) {
                                vmToUpdate.GuestInfo = ((GuestInfo)dynProp.val);
                            }

                            if (dynProp.val is ManagedObjectReference) {
                                if (dynProp.name == "parent") {
                                    ManagedObjectReference parent = ((ManagedObjectReference)dynProp.val);
                                    vmToUpdate.Parent = parent;
                                }
                                else if (dynProp.name == "resourcePool") {
                                    ManagedObjectReference resourcePool = ((ManagedObjectReference)dynProp.val);
                                    vmToUpdate.ResourcePool = resourcePool;
                                }
                            }
                        }
                        else {
                            if (dynProp.name == "network") {
                                ManagedObjectReference[] network = (ManagedObjectReference[])dynProp.val;
                                vmToUpdate.Network = network;
                            }
                        }
                    }
                }
            }


            return vmToUpdate;

        }

        /// <summary>
        /// Counts snapshot layouts. It starts from the cached vm.Layout and replaces it with a
        /// fresh layout read when that succeeds; a failed read silently keeps the cached value. No
        /// layouts gives 0.
        /// </summary>
        protected int GetNumberOfSnapshots(VirtualMachine vm) {
            VirtualMachineFileLayoutSnapshotLayout[] layouts = vm.Layout.snapshot;

            // Try to fetch the latest, if not fall back to the first
            try {
                layouts = ((VirtualMachineFileLayout)GetProperties(vm, VirtualMachine.GetMOref(vm.Value), new string[] { "layout" }, null)[0]).snapshot;
            }
            catch {
            }

            if (layouts != null) {
                return layouts.Length;
            }
            return 0;
        }



        /// <summary>
        /// Matches the VM's runtime host MOR value against the Ids in hostList; returns null when
        /// that host was not loaded into the inventory.
        /// </summary>
        public HostSystem GetVmHost(VirtualMachine vm) {
            foreach (HostSystem hs in hostList) {
                if (hs.Id == vm.Runtime.host.Value) {
                    return hs;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps each datastore name to its URL from the VM's config; NameValueCollection joins
        /// repeated names with commas on Get. Returns null, not an empty collection, when the
        /// config lists no datastore URLs. FindDataStoreUrl relies on its catch to turn that null
        /// into an empty string.
        /// </summary>
        protected NameValueCollection GetDatastoreUrlPairs(VirtualMachine vm) {
            VirtualMachineConfigInfoDatastoreUrlPair[] datastoreUrl = vm.Config.datastoreUrl;
            NameValueCollection datastoreUrlPairs = new NameValueCollection();

            if (datastoreUrl != null) {
                for (int i = 0; i < datastoreUrl.Length; i++) {
                    datastoreUrlPairs.Add(datastoreUrl[i].name, datastoreUrl[i].url);
                }
                return datastoreUrlPairs;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Stores on each Disk the changeId its backing had in the VM's current snapshot, not in
        /// the running VM, by reading that snapshot's config. The snapshot reference is read in a
        /// loop of three passes with a 10 s pause after a failed pass; an exception on the third
        /// pass returns false. Disks are matched to devices by key. A disk with no match, a null
        /// backing or another backing type is logged and left unchanged, and the method still
        /// returns true.
        /// </summary>
        protected bool FetchCurrentChangeId(VirtualMachine v, List<Disk> diskList) {
            WriteToLog(v, "Trying to read changeId...", LOGLEVEL_THREE);
            ManagedObjectReference rootSnap = null;
            for (int i = 0; i < 3; i++) {
                try {
                    rootSnap = ((VirtualMachineSnapshotInfo)GetProperties(v, VirtualMachine.GetMOref(v.Value), new string[] { "snapshot" }, null)[0]).currentSnapshot;
                }
                catch (Exception e) {
                    WriteToLog(v, "ERROR: Caught exception in FetchCurrentChangeId: " + e.ToString(), LOGLEVEL_THREE);
                    if (i > 1) {
                        return false;
                    }
                    Thread.Sleep(10000);
                }
            }

            VirtualMachineConfigInfo cfg = (VirtualMachineConfigInfo)GetProperties(v, rootSnap, new string[] { "config" }, null)[0];

            bool found = false;
            foreach (Disk dd in diskList) {
                foreach (VirtualDevice dv in cfg.hardware.device) {
                    // found is reset for each device and set only on a successful match. After the
                    // inner loop it tells whether this disk received a changeId.
                    found = false;
                    if (dv is VirtualDisk && dv.key == int.Parse(dd.Key.ToString())) { // this seems to be the same key as in unitnumber
                        WriteToLog(v, "DISK (currentCid): " + dv.deviceInfo.label + " " + dv.key, LOGLEVEL_THREE);
                        if (dv.backing == null) {
                            WriteToLog(v, "WARNING: backing null", LOGLEVEL_THREE);
                            break;
                        }

                        // Only the flat version 2 backing type is read for changeId here; any
                        // other backing type is skipped with a warning.
                        if (!(dv.backing is VirtualDiskFlatVer2BackingInfo)) {
                            WriteToLog(v, "WARNING: invalid backing", LOGLEVEL_THREE);
                            break;
                        }
                        WriteToLog(v, "CurrentChangeId: " + ((VirtualDiskFlatVer2BackingInfo)dv.backing).changeId, LOGLEVEL_THREE);
                        dd.currentChangeId = ((VirtualDiskFlatVer2BackingInfo)dv.backing).changeId;
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    WriteToLog(v, "ERROR: Did not find a changeId for disk: " + dd.Key + " " + dd.DiskFiles[0], LOGLEVEL_TWO);
                }
            }
            return true;
        }

        public string LogPath {
            get {
                return _fullLogPath;
            }
        }

        /// <summary>
        /// Depth-first search for a pool called name anywhere below pool p, over the flat
        /// ObjectContent array from GetResourcePools. Each level rescans the whole array for
        /// entries whose parent value equals the current pool's Id. It compares their names exactly
        /// with the trimmed search name and recurses into children that do not match; the first hit
        /// wins. For Resources &gt; A &gt; B, searching B from Resources finds child A, which does
        /// not match, recurses with A and returns B's MOR. Empty or null arguments give null.
        /// </summary>
        protected ManagedObjectReference FindSubResourcePool(ObjectContent[] objects, ResourcePool p, string name) {
            if (objects == null) return null;
            if (objects.Length < 1) return null;
            if (p == null) return null;
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Trim();
            if (string.IsNullOrEmpty(name)) return null;

            for (int i = 0; i < objects.Length; i++) {
                ObjectContent objContent = objects[i];
                var resPool = new ResourcePool(objContent.obj.Value);

                foreach (DynamicProperty dp in objContent.propSet) {
                    if (dp.name == "name") {
                        resPool.Name = dp.val.ToString();
                    }
                    else if (dp.name == "parent") {
                        resPool.Parent = ((ManagedObjectReference)dp.val);
                    }
                }

                if ((resPool.Parent != null) && (resPool.Parent.Value == p.Id)) {
                    if (resPool.Name == name) {
                        return ResourcePool.GetMOref(resPool.Id);
                    }

                    ManagedObjectReference ret = null;
                    ret = FindSubResourcePool(objects, resPool, name);
                    if (ret != null) {
                        return ret;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Looks up a pool by name inside datacenter d. For each compute resource whose parent host
        /// folder is exactly d's host folder, it finds that resource's root pool and searches below
        /// it with FindSubResourcePool. The first match across compute resources is returned.
        /// Compute resources placed in subfolders of the host folder fail the parent test, so their
        /// pools are not searched. computeResourceList must already be filled by GetInventory.
        /// </summary>
        protected ManagedObjectReference FindResourcePool(Datacenter d, string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (d == null) return null;
            if (d.HostFolder == null) return null;
            if (computeResourceList == null) return null;
            if (computeResourceList.Count < 1) return null;
            if (string.IsNullOrEmpty(name)) return null;
            if (string.IsNullOrEmpty(name.Trim())) return null;

            ObjectContent[] rpools = GetResourcePools();
            if (rpools == null) return null;
            if (rpools.Length < 1) return null;

            foreach (ComputeResource cr in computeResourceList) {
                if (cr.ParentHostFolder != null && cr.ParentHostFolder.Value == d.HostFolder.Value) {

                    for (int i = 0; i < rpools.Length; i++) {
                        bool fName = false;
                        bool fParent = false;

                        ObjectContent objContent = rpools[i];
                        var resPool = new ResourcePool(objContent.obj.Value);


                        // fName and fParent must both hold for the same entry: its name equals
                        // DEFAULT_RESOURCE_POOL and its parent is this compute resource.
                        foreach (DynamicProperty dp in objContent.propSet) {
                            if (dp.name == "name") {
                                if (dp.val.ToString() == DEFAULT_RESOURCE_POOL) {
                                    resPool.Name = dp.val.ToString();
                                    fName = true;
                                }
                            }
                            else if (dp.name == "parent") {
                                if (((ManagedObjectReference)dp.val).Value == cr.Id) {
                                    resPool.Parent = ((ManagedObjectReference)dp.val);
                                    fParent = true;
                                }
                            }
                        }

                        // The subtree search queries GetResourcePools again, so each root pool
                        // found costs another full property-collector round trip.
                        ManagedObjectReference rpRef = null;
                        if (fName && fParent) {
                            // we need to find the matching subfolder
                            rpRef = FindSubResourcePool(GetResourcePools(), resPool, name);
                        }

                        if (rpRef != null) {
                            return rpRef;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks that the VM's resourcePool reference appears among the pools from
        /// GetResourcePools, and returns the server's MOR object for it. A null VM, a VM without a
        /// pool, a failed query or no match gives null.
        /// </summary>
        protected ManagedObjectReference GetResourcePool(VirtualMachine vm) {
            if (vm == null) return null;
            if (vm.ResourcePool == null) return null;
            ObjectContent[] resourcePools =  GetResourcePools();
            ObjectContent resourcePool = null;
            if ((resourcePools != null) && (resourcePools.Length != 0)) {
                for (int i = 0; i < resourcePools.Length; i++) {
                    resourcePool = resourcePools[i];
                    if (resourcePool.obj.Value == vm.ResourcePool.Value) {
                        return resourcePool.obj;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Fetches all properties of every resource pool reachable from the root folder.
        /// traverseChild walks folder children, and dc2h enters a datacenter's host folder and
        /// continues with traverseChild. cp2r moves from a compute resource to its root pool, and
        /// rp2rp follows resourcePool child links recursively, so nested pools at any depth are
        /// returned. Any exception gives null.
        /// </summary>
        protected ObjectContent[] GetResourcePools() {
            PropertySpec pSpecRP = new PropertySpec();
            pSpecRP.type = "ResourcePool";           
            pSpecRP.all = true;
            pSpecRP.allSpecified = true;

            TraversalSpec dcHS = new TraversalSpec();
            dcHS.type = "Datacenter";
            dcHS.path = "hostFolder";
            dcHS.name = "dc2h";
            dcHS.selectSet = new SelectionSpec[1];
            dcHS.selectSet[0] = new SelectionSpec();
            dcHS.selectSet[0].name = "traverseChild";

            TraversalSpec crsRP = new TraversalSpec();
            crsRP.type = "ComputeResource";
            crsRP.path = "resourcePool";
            crsRP.name = "cp2r";
            crsRP.selectSet = new SelectionSpec[1];
            crsRP.selectSet[0] = new SelectionSpec();
            crsRP.selectSet[0].name = "rp2rp";

            TraversalSpec rpRP = new TraversalSpec();
            rpRP.type = "ResourcePool";
            rpRP.path = "resourcePool";
            rpRP.name = "rp2rp";
            rpRP.selectSet = new SelectionSpec[1];
            rpRP.selectSet[0] = new SelectionSpec();
            rpRP.selectSet[0].name = "rp2rp";

            TraversalSpec folderTrvslSpec = new TraversalSpec();
            folderTrvslSpec.type = "Folder";
            folderTrvslSpec.name = "traverseChild";
            folderTrvslSpec.path = "childEntity";
            folderTrvslSpec.skip = false;
            folderTrvslSpec.selectSet = new SelectionSpec[4];
            folderTrvslSpec.selectSet[0] = new SelectionSpec();
            folderTrvslSpec.selectSet[1] = dcHS;
            folderTrvslSpec.selectSet[2] = crsRP;
            // rpRP has to be in this selectSet so that the name rp2rp, used by cp2r and by rp2rp
            // itself, resolves to a spec.
            folderTrvslSpec.selectSet[3] = rpRP;
            folderTrvslSpec.selectSet[0].name = folderTrvslSpec.name;


            ObjectSpec oSpec = new ObjectSpec();
            oSpec.obj = GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).rootFolder;
            oSpec.selectSet = new SelectionSpec[1] { folderTrvslSpec };

            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[] { pSpecRP };
            pfSpec.objectSet = new ObjectSpec[] { oSpec };

            try {
                return GetVimVcenter(null).RetrieveProperties(GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).propertyCollector, new PropertyFilterSpec[] { pfSpec });
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Fetches only the name of each datacenter reached through folder children from the root
        /// folder; any error gives null.
        /// </summary>
        protected ObjectContent[] GetDatacenters() {
            PropertySpec pSpecDC = new PropertySpec();
            pSpecDC.type = "Datacenter";
            pSpecDC.pathSet = new string[] { "name" };
            pSpecDC.all = false;
            pSpecDC.allSpecified = true;
            TraversalSpec folderTrvslSpec = new TraversalSpec();
            folderTrvslSpec.type = "Folder";
            folderTrvslSpec.name = "traverseChild";
            folderTrvslSpec.path = "childEntity";
            folderTrvslSpec.skip = false;
            folderTrvslSpec.selectSet = new SelectionSpec[1];
            folderTrvslSpec.selectSet[0] = new SelectionSpec();
            folderTrvslSpec.selectSet[0].name = folderTrvslSpec.name;
            ObjectSpec oSpec = new ObjectSpec();
            oSpec.obj = GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).rootFolder;
            oSpec.selectSet = new SelectionSpec[1] { folderTrvslSpec };
            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[] { pSpecDC };
            pfSpec.objectSet = new ObjectSpec[] { oSpec };
            try {
                return GetVimVcenter(null).RetrieveProperties(GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).propertyCollector, new PropertyFilterSpec[] { pfSpec });
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Collects all properties of every datastore listed by the datacenters under rootFolder,
        /// through the binding and property collector the caller passes in, so the caller picks
        /// which connection is queried. There are three attempts with a 15 s pause after each
        /// failure; after the third failure the result is null.
        /// </summary>
        protected ObjectContent[] GetDatastores(VimBinding vs, ManagedObjectReference rootFolder, ManagedObjectReference propertyCollector) {
            PropertySpec pSpecDC = new PropertySpec();
            pSpecDC.type = "Datastore";
            pSpecDC.all = true;
            pSpecDC.allSpecified = true;

            TraversalSpec datastoreTrvslSpec = new TraversalSpec();
            datastoreTrvslSpec.type = "Datacenter";
            datastoreTrvslSpec.path = "datastore";
            datastoreTrvslSpec.skip = false;
            datastoreTrvslSpec.selectSet = new SelectionSpec[1];
            datastoreTrvslSpec.selectSet[0] = new SelectionSpec();
            datastoreTrvslSpec.selectSet[0].name = "traverseChild";

            TraversalSpec folderTrvslSpec = new TraversalSpec();
            folderTrvslSpec.type = "Folder";
            folderTrvslSpec.name = "traverseChild";
            folderTrvslSpec.path = "childEntity";
            folderTrvslSpec.skip = false;
            folderTrvslSpec.selectSet = new SelectionSpec[2];
            folderTrvslSpec.selectSet[0] = new SelectionSpec();
            folderTrvslSpec.selectSet[1] = datastoreTrvslSpec;
            folderTrvslSpec.selectSet[0].name = folderTrvslSpec.name;

            ObjectSpec oSpec = new ObjectSpec();
            oSpec.obj = rootFolder;
            oSpec.selectSet = new SelectionSpec[1] { folderTrvslSpec };

            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[] { pSpecDC };
            pfSpec.objectSet = new ObjectSpec[] { oSpec };

            ObjectContent[] result = null;

            for ( int attempt = 0; attempt<3; attempt++  ) {
                try {
                    result = vs.RetrieveProperties(propertyCollector, new PropertyFilterSpec[] { pfSpec });
                }
                catch (Exception e) {
                    WriteToLog(null, "WARNING: Failed to fetch datastores (GetDatastores, retry: "+attempt+"): "+e.Message, LOGLEVEL_THREE);
                    Thread.Sleep(15000);
                    continue;
                }
                break;
            }
            return result;
        }

        /// <summary>
        /// Turns raw datastore objects into Datastore instances, keeping only entries that have a
        /// name and a browser. Entries with the same name and the same summary URL are merged into
        /// one Datastore whose Hosts array holds the earlier mounts followed by the new ones. For
        /// example, two results for ds1 with the same URL and 2 and 3 mounts become one entry with
        /// 5 mounts. A null binding returns null.
        /// </summary>
        protected List<Datastore> GetDatastores(VimBinding vs) {
            if (vs == null) return null;
            List<Datastore> retList = new List<Datastore>();

            ObjectContent[] ocn = null;

            // This outer retry only catches failures from RetrieveServiceContent; failures of the
            // query itself are already retried and swallowed inside the other overload.
            for (int attempt = 0; attempt < 3; attempt++) {
                try {
                    ocn = GetDatastores(vs, vs.RetrieveServiceContent(ServiceInstance).rootFolder, vs.RetrieveServiceContent(ServiceInstance).propertyCollector);
                }
                catch (Exception e) {
                    WriteToLog(null, "WARNING: Failed to fetch datastores (GetDatastores (serviceInstance), retry: " + attempt+"): " + e.Message, LOGLEVEL_THREE);
                    Thread.Sleep(15000);
                    continue;
                }
                break;
            }

            string name = "";
            string id = "";
            ManagedObjectReference hostDatastoreBrowser = null;
            DatastoreHostMount[] hosts = null;
            DatastoreSummary summary = null;
            DatastoreInfo info = null;
            foreach (ObjectContent oc in ocn) {
                id = oc.obj.Value;
                foreach (DynamicProperty dp in oc.propSet) {
                    if (dp.name == "summary") {
                        summary =  (DatastoreSummary)dp.val;
                        name = summary.name;
                    }
                    else if (dp.name == "browser") {
                        hostDatastoreBrowser = (ManagedObjectReference)dp.val;
                    }
                    else if (dp.name == "host") {
                        hosts = (DatastoreHostMount[])dp.val;
                    }
                    else if (dp.name == "info") {
                        info = (DatastoreInfo)dp.val;
                    }
                }
                if ((!String.IsNullOrEmpty(name)) && (hostDatastoreBrowser != null)) {
                    var res = new Datastore(name, id);
                    res.HostDatastoreBrowser = hostDatastoreBrowser;
                    res.Hosts = hosts;
                    res.Summary = summary;
                    res.Info = info;
                    Datastore existingDs = retList.Find(d_ => d_.Name == res.Name && d_.Summary.url == res.Summary.url);
                    if (existingDs == null) {                        
                        retList.Add(res);                        
                    }
                    else {
                        DatastoreHostMount[] newHostMounts = new DatastoreHostMount[existingDs.Hosts.Length + res.Hosts.Length];
                        int i = 0;
                        foreach (DatastoreHostMount dhm in existingDs.Hosts) {
                            newHostMounts.SetValue(dhm, i);
                            i++;
                        }
                        foreach (DatastoreHostMount dhm in res.Hosts) {
                            newHostMounts.SetValue(dhm, i);
                            i++;
                        }
                        existingDs.Hosts = newHostMounts;
                    }
                }
            }
            hostDatastoreBrowser = null;
            hosts = null;
            name = null;
            id = null;
            summary = null;
            info = null;
            return retList;
        }


        /// <summary>
        /// Fetches all properties of folders and vApps below each datacenter's VM folder, starting
        /// at the root folder. traverseChild walks Folder.childEntity, and the branch stored in
        /// datastoreTrvslSpec follows Datacenter.vmFolder. There is no branch into vApps, so vApps
        /// nested in vApps are not returned here; AddVapp collects those. Servers whose apiVersion
        /// starts with 2 are asked for folders only. An error of the query is logged and gives
        /// null.
        /// </summary>
        protected ObjectContent[] GetFolders() {
            PropertySpec pSpecDC = new PropertySpec();
            pSpecDC.type = "Folder";
            pSpecDC.all = true;
            pSpecDC.allSpecified = true;

            PropertySpec pSpecVapp = new PropertySpec();
            pSpecVapp.type = "VirtualApp";
            pSpecVapp.all = true;
            pSpecVapp.allSpecified = true;


            TraversalSpec datastoreTrvslSpec = new TraversalSpec();
            datastoreTrvslSpec.type = "Datacenter";
            datastoreTrvslSpec.path = "vmFolder";
            datastoreTrvslSpec.skip = false;
            datastoreTrvslSpec.selectSet = new SelectionSpec[1];
            datastoreTrvslSpec.selectSet[0] = new SelectionSpec();
            datastoreTrvslSpec.selectSet[0].name = "traverseChild";

            TraversalSpec folderTrvslSpec = new TraversalSpec();
            folderTrvslSpec.type = "Folder";
            folderTrvslSpec.name = "traverseChild";
            folderTrvslSpec.path = "childEntity";
            folderTrvslSpec.skip = false;
            folderTrvslSpec.selectSet = new SelectionSpec[2];
            folderTrvslSpec.selectSet[0] = new SelectionSpec();
            folderTrvslSpec.selectSet[1] = datastoreTrvslSpec;
            folderTrvslSpec.selectSet[0].name = folderTrvslSpec.name;


            ObjectSpec oSpec = new ObjectSpec();
            oSpec.obj = GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).rootFolder;
            oSpec.selectSet = new SelectionSpec[1] { folderTrvslSpec };

            PropertyFilterSpec pfSpec = new PropertyFilterSpec();
            pfSpec.propSet = new PropertySpec[] { pSpecDC, pSpecVapp };
            if (GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).about.apiVersion.IndexOf("2") == 0) {
                pfSpec.propSet = new PropertySpec[] { pSpecDC };
            }
            pfSpec.objectSet = new ObjectSpec[] { oSpec };

            try {
                return GetVimVcenter(null).RetrieveProperties(GetVimVcenter(null).RetrieveServiceContent(ServiceInstance).propertyCollector, new PropertyFilterSpec[] { pfSpec });
            }
            catch (Exception e) {
                WriteToLog(null, "ERROR: Failed to fetch folders: " + e, LOGLEVEL_TWO);
            }
            return null;
        }


        /// <summary>
        /// Returns the full datastore path of the first .vmx file found in dirContainer, or null. A
        /// path that does not start with [ is converted from host-path form first. Only directories
        /// on BackupDatastore are searched; anything else returns null with a warning. Example:
        /// [bk] vm1 gives [bk] vm1/vm1.vmx when the search finds vm1.vmx.
        /// </summary>
        public string FindVmxFileByDir(VirtualMachine v, string dirContainer) {
            if (String.IsNullOrEmpty(dirContainer)) {
                return null;
            }
            if (!dirContainer.StartsWith("[")) {
                dirContainer = ConvertLinuxPathToAPIformat(dirContainer);
            }
            if (!dirContainer.StartsWith("[" + BackupDatastore)) {
                WriteToLog(v, "WARNING: Skipped detecting vmx file for: " + dirContainer + " (" + BackupDatastore + ")", LOGLEVEL_THREE);
                return null;
            }


            var searchSpec = new HostDatastoreBrowserSearchSpec();

            searchSpec.searchCaseInsensitive = false;
            searchSpec.searchCaseInsensitiveSpecified = true;
            searchSpec.sortFoldersFirst = true;
            searchSpec.sortFoldersFirstSpecified = true;
            try {
                // GetDatastores queries the server, so every call builds a new datastore list;
                // Find takes the first entry named BackupDatastore.
                Datastore ds = GetDatastores(GetVimVcenter(v)).Find(ddd => ddd.Name == BackupDatastore);

                if (ds == null) {
                    WriteToLog(v, "ERROR: Fetching datastore failed (FindVmxPathByDir). Aborting...", LOGLEVEL_THREE);
                    WriteToLog(v, "Fetching datastore failed in FindVmxPathByDir", LOGLEVEL_THREE);
                    WriteToLog(v, "Dir: " + dirContainer, LOGLEVEL_THREE);
                    WriteToLog(v, "SnapDs: " + BackupDatastore, LOGLEVEL_THREE);
                    return null;
                }
                // The match pattern is *.vmx with a case-sensitive search requested; the EndsWith
                // test below lowercases the path as a second filter.
                searchSpec.matchPattern = new string[] { "*.vmx" };
                WriteToLog(v, dirContainer, LOGLEVEL_THREE);
                object[] results = WaitForValuesVC(v, GetVimVcenter(v).SearchDatastore_Task(ds.HostDatastoreBrowser, dirContainer, searchSpec));
                // results[0] is the task state and results[2] the search result object.
                if (results[0].Equals(TaskInfoState.success)) {
                    HostDatastoreBrowserSearchResults s = (HostDatastoreBrowserSearchResults)results[2];
                    if ((s != null) && (s.file != null)) {
                        foreach (FileInfo fi in s.file) {
                            {
                                if ((fi != null) && (!String.IsNullOrEmpty(fi.path)) && (fi.path.ToLower().EndsWith(".vmx"))) {
                                    WriteToLog(v, "Vmx file detected in '" + dirContainer + "': " + fi.path, LOGLEVEL_THREE);
                                    // A slash is appended only when missing, so [bk] vm1/ and [bk]
                                    // vm1 give the same result.
                                    dirContainer = dirContainer.Trim();
                                    if (!dirContainer.EndsWith("/")) {
                                        dirContainer = dirContainer + "/";
                                    }

                                    return dirContainer + fi.path;
                                }
                            }
                        }
                    }
                }
                else {
                    WriteToLog(v, "FindVmxPathByDir failed to browse for vmx file.", LOGLEVEL_TWO);
                }
            }
            catch (Exception e) {
                WriteToLog(v, "WARNING: FindVmxPathByDir " + dirContainer + " failed.", LOGLEVEL_TWO);
                WriteToLog(v, e.ToString(), LOGLEVEL_TWO);
            }

            return null;
        }
        /// <summary>
        /// Builds a Disk list from the VM's cached hardware and layout, with no server call.
        /// Controllers are collected first so each disk can be linked to its controller by
        /// controllerKey. SCSI controllers count as shared unless sharing is noSharing; IDE ones
        /// are marked shared and SATA ones not. A disk's files come from vm.Layout entries with the
        /// same key. A disk with the same label and key is added once. Any exception is logged and
        /// the disks found so far are returned.
        /// </summary>
        public List<Disk> GetDiskNodes(VirtualMachine vm) {
            List<ScsiController> scsiControllers = new List<ScsiController>();
            List<Disk> resVal = new List<Disk>();

            if (vm == null || vm.Config == null || vm.Config.hardware == null) {
                return resVal;
            }

            VirtualDevice[] vds = vm.Config.hardware.device;
            if (vds != null) {
                try {

                    #region Find SCSI controllers
                    for (int i = 0; i < vds.Length; i++) {
                        bool sharedBus = true;
                        if (vds[i] is VirtualSCSIController) {
                            VirtualSCSIController sc = ((VirtualSCSIController)vds[i]);
                            if (sc.sharedBus == VirtualSCSISharing.noSharing) {
                                sharedBus = false;
                            }
                            // ScsiController is used for all three controller kinds;
                            // DiskControllerType tells them apart.
                            scsiControllers.Add((new ScsiController(sc.key, sc.busNumber, sharedBus, DiskControllerType.SCSI)));
                        }
                        else if (vds[i] is VirtualIDEController) {
                            VirtualIDEController sc = ((VirtualIDEController)vds[i]);
                            scsiControllers.Add((new ScsiController(sc.key, sc.busNumber, sharedBus, DiskControllerType.IDE)));
                        }
                        else if (vds[i] is VirtualAHCIController) {
                            VirtualAHCIController sc = ((VirtualAHCIController)vds[i]);
                            scsiControllers.Add((new ScsiController(sc.key, sc.busNumber, false, DiskControllerType.SATA)));
                        }
                    }
                    #endregion

                    int i1 = 0;

                    for (int i = 0; i < vds.Length; i++) {
                        i1 = 0;
                        if (vds[i] is VirtualDisk)  // Use if you want to check for a specific device type
                        {
                            VirtualDisk disk = ((VirtualDisk)vds[i]);
                            VirtualDeviceBackingInfo diskBackinginfo = disk.backing;

                            // control the unit number from 0 and going up
                            int uNumber = -1;
                            int cntrlKey = -1;

                            if (disk.unitNumberSpecified) { uNumber = disk.unitNumber; }
                            if (disk.controllerKeySpecified) { cntrlKey = disk.controllerKey; }

                            VirtualMachineFileLayoutDiskLayout[] dLayout = vm.Layout.disk;
                            StringCollection diskFileNames = new StringCollection();
                            if (dLayout != null) {
                                for (int l = 0; l < dLayout.Length; l++) {
                                    if (dLayout[l] != null && dLayout[l].key == disk.key) {
                                        for (int k = 0; k < dLayout[l].diskFile.Length; k++) {
                                            diskFileNames.Add(dLayout[l].diskFile[k]);
                                        }
                                    }

                                }
                            }

                            ScsiController cntrl =
                            scsiControllers.Find(
                            delegate (ScsiController sc) {
                                return sc.Key == cntrlKey;
                            }
                            );

                            if (resVal.Find(
                            delegate (Disk kkk) {
                                return (kkk.Label == disk.deviceInfo.label) && (kkk.Key == disk.key);
                            }
                            ) == null) {
                                resVal.Add(
                                new Disk(
                                  disk.deviceInfo.label,
                                  i1,
                                  disk.key,
                                  uNumber,
                                  cntrl,
                                  diskFileNames,
                                  diskBackinginfo,
                                  disk.deviceInfo.summary,
                                  disk.capacityInKB
                                )
                                );
                            }
                            i1 = i1 + 1; // disk counter
                        }
                    }
                }
                catch (Exception e1) {
                    WriteToLog(vm, "WARNING: Failed to fetch disk nodes (GetDiskNodes): " + e1.ToString(), LOGLEVEL_TWO);
                }
            }
            return resVal;
        }






        /// <summary>
        /// Opens an SSH session to a host and caches it in exportHostSessionsSSH. First it tries
        /// the credentials of the Hosts row matching the host name, or else its IP. If that fails,
        /// each Hosts row whose Address equals the IP is tried in turn until one connects. Without
        /// a connection the host is removed from exportHosts and false is returned. The cache key
        /// is the IP, or for a VM the VM name, a fixed separator string and the IP. GetSSH builds
        /// the same key, so both must change together.
        /// </summary>
        protected bool ConnectAgent(HostSystem exportHostSystem, VirtualMachine v) {
            SshComm sshClient = new SshComm();
            if (exportHostSystem == null) {
                return false;
            }
            bool connected = false;

            string esxIpConnectionString = GetIp(exportHostSystem);
            if (v != null) {
                esxIpConnectionString = v.Name + "Local DS-VDR" + GetIp(exportHostSystem);
            }

            string esxIp = GetIp(exportHostSystem);

            string usedUserName = null;
            string usedPassword = null;

            Seldara.LVDR.DB.LVDR_DataSet.HostsRow foundHostRow = FindByAddress(exportHostSystem.Name, true);

            if (foundHostRow == null) {
                foundHostRow = FindByAddress(GetIp(exportHostSystem), true);
            }

            try {
                // Any exception here, a missing Hosts row included, just leaves connected false
                // and falls through to the row scan.
                connected = sshClient.Connect(esxIp, foundHostRow.UserName, LVDRComponent.Decrypt(foundHostRow.Password, false), null, false);
            }
            catch {
            }

            if (!connected) {
                foreach (Seldara.LVDR.DB.LVDR_DataSet.HostsRow hRow in dp.DataSet.Hosts.Rows) {
                    try {
                        //compare the IPs of the Esx in scope with the Esx-Hosts credentials in the Host Form
                        if (hRow.Address == esxIp)
                        {
                            sshClient = new SshComm();
                            connected = sshClient.Connect(esxIp, hRow.UserName, LVDRComponent.Decrypt(hRow.Password, false), null, false);
                            //if successfully connected
                            if (connected)
                            {
                                // store the credentials to be used by the LVDR
                                usedUserName = hRow.UserName;
                                // usedUserName and usedPassword are set only by this fallback
                                // scan, and the password stays in its stored encrypted form. They
                                // are passed to UpdatePreferredLoginForESX when CleanHostsLogins
                                // is on.
                                usedPassword = hRow.Password;
                                break; //need to break out of it 
                            }
                        }
                    }
                    catch (JSchException jsche) {
                        WriteToLog(v, "WARNING: Connecting to ESX server failed (" + exportHostSystem.Name + ").", EventLogEntryType.Error, 0, false);
                        // An auth fail message adds a hint about the stored credentials; other SSH
                        // errors are logged in full together with ping statistics.
                        if (jsche.ToString().ToLower().IndexOf("auth fail") > 0) {
                            WriteToLog(v, "Verify the login data used to connect to the ESX server. Check the login credentials for the export host in the Host Form.", EventLogEntryType.Error, 0, false);
                        }
                        else {
                            WriteToLog(v, jsche.ToString(), EventLogEntryType.Error, 0, false);
                            PrintPingStats(v, esxIp);
                        }
                        connected = false;
                    }
                    catch (Exception e1) {
                        WriteToLog(v, "WARNING: Connecting to ESX server failed.\r\n" + e1.ToString(), LOGLEVEL_TWO);
                        PrintPingStats(v, esxIp);
                        connected = false;
                    }
                }
            }

            if (!connected) {
                // The host is removed from exportHosts, and its product name, connection state and
                // power state are read for the log line.
                exportHosts.Remove(exportHostSystem);
                WriteToLog(null, "WARNING: Dropped ESX (Login Failed): " + exportHostSystem.Name + " (" + exportHostSystem.Config.product.fullName + ", " + exportHostSystem.Runtime.connectionState + ", " + exportHostSystem.Runtime.powerState + ")", EventLogEntryType.Warning, 17, true);
                return false;
            }

            WriteToLog(v, "Connected with ESX (SSH): " + esxIp, LOGLEVEL_TWO);

            if (CleanHostsLogins) {
                if ((!String.IsNullOrEmpty(usedUserName)) && (!String.IsNullOrEmpty(usedPassword))) {
                    UpdatePreferredLoginForESX(exportHostSystem, usedUserName, usedPassword);
                }
            }

            // store the logged in sshClient in a hash so that we can later reuse it
            try {
                // An existing entry under the same key is overwritten with the new session; this
                // is how GetSSH's reconnect hands back a fresh client.
                if (exportHostSessionsSSH.Contains(esxIpConnectionString)) {
                    exportHostSessionsSSH[esxIpConnectionString] = sshClient;
                }
                else {
                    exportHostSessionsSSH.Add(esxIpConnectionString, sshClient);
                }
            }
            catch {
                eLog.Add(v, EventLogger.SOURCE_SYS_ERR, "Double ESX access detected (SSH)");
                WriteToLog(v, "WARNING: Double ESX access detected (SSH) ...", LOGLEVEL_TWO);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns a working SSH session for host s. The cached one is reused when a test ls
        /// command exits with 0. If the test fails or throws, or nothing is cached, ConnectAgent is
        /// called and the session it stored under the same key is returned. Each success updates
        /// s.latestSuccessfullContact; each failure is logged with ping statistics. Null comes back
        /// when no session could be obtained, and at once for a null host or a host without an IP.
        /// </summary>
        public SshComm GetSSH(VirtualMachine v, HostSystem s) {
            if (s == null) {
                return null;
            }
            if (string.IsNullOrEmpty(GetIp(s))) {
                WriteToLog(v, "WARNING: Failed to fetch IP for " + s.Name + ", failed to get a session.", LOGLEVEL_TWO);
                return null;
            }

            SshComm sshClient = null;

            // The key must be built exactly as in ConnectAgent; otherwise a new connection would
            // be stored under a key this method never reads.
            string hashString = GetIp(s);
            if (v != null) {
                hashString = v.Name + "Local DS-VDR" + GetIp(s);
            }

            try {
                if (exportHostSessionsSSH.Contains(hashString)) {
                    sshClient = exportHostSessionsSSH[hashString] as SshComm;
                }


                if (sshClient != null) {
                    WriteToLog(v, "Reusing export session: " + hashString + " (SSH), latest contact: " + s.latestSuccessfullContact, LOGLEVEL_THREE);

                    string stdOut = "";
                    string errOut = "";

                    // check for a closed socket

                    try {
                        // The exit code of a plain ls is the liveness test; any non-zero code
                        // counts as a dead session and triggers a reconnect.
                        if (sshClient.SendCommand("ls", ref stdOut, ref errOut) != 0) {
                            WriteToLog(v, "GetSSH failed: " + stdOut + " (err) " + errOut, LOGLEVEL_THREE);
                            try {
                                // ConnectAgent overwrites the cache entry, so reading the
                                // hashtable again returns the new client and not the failed one.
                                if (ConnectAgent(s, v) && exportHostSessionsSSH.Contains(hashString)) {
                                    WriteToLog(v, "Reconnect succeeded for " + s.Name + " (GetSSH).", LOGLEVEL_TWO);
                                    s.latestSuccessfullContact = DateTime.Now;
                                    return exportHostSessionsSSH[hashString] as SshComm;
                                }
                                else {
                                    try {
                                        WriteToLog(v, "GetSSH failed (retry)", LOGLEVEL_THREE);
                                        if (!PrintPingStats(v, GetIp(s))) {
                                            WriteToLog(v, "WARNING: Ping to proxy GetSSH (ESX) " + GetIp(s) + " failed", LOGLEVEL_THREE);
                                        }
                                    }
                                    catch {
                                    }
                                }
                            }
                            catch (Exception e) {
                                WriteToLog(v, "GetSSH failed (retry): " + e.ToString(), LOGLEVEL_THREE);
                                try {
                                    if (!PrintPingStats(v, GetIp(s))) {
                                        WriteToLog(v, "WARNING: Ping to proxy GetSSH (ESX) " + GetIp(s) + " failed", LOGLEVEL_THREE);
                                    }
                                }
                                catch {
                                }
                            }
                        }
                        else {
                            s.latestSuccessfullContact = DateTime.Now;
                            return sshClient;
                        }
                    }
                    catch (Exception e) {
                        WriteToLog(v, "GetSSH " + GetIp(s) + "): failed: " + e.ToString(), LOGLEVEL_THREE);
                        try {
                            if (ConnectAgent(s, v) && exportHostSessionsSSH.Contains(hashString)) {
                                WriteToLog(v, "Reconnect succeeded for " + s.Name + " (GetSSH, a).", LOGLEVEL_TWO);
                                s.latestSuccessfullContact = DateTime.Now;
                                return exportHostSessionsSSH[hashString] as SshComm;
                            }
                            else {
                                try {
                                    WriteToLog(v, "GetSSH failed (retry, a)", LOGLEVEL_THREE);
                                    if (!PrintPingStats(v, GetIp(s))) {
                                        WriteToLog(v, "WARNING: Ping to proxy GetSSH (ESX) " + GetIp(s) + " failed", LOGLEVEL_THREE);
                                    }
                                }
                                catch {
                                }
                            }
                        }
                        catch (Exception e1) {
                            WriteToLog(null, "GetSSH failed (retry, b): " + e1.ToString(), LOGLEVEL_THREE);
                            try {
                                if (!PrintPingStats(v, GetIp(s))) {
                                    WriteToLog(v, "WARNING: Ping to proxy " + GetIp(s) + " failed, b", LOGLEVEL_THREE);
                                }
                            }
                            catch {
                            }
                        }
                    }
                }
                else {
                    try {
                        if (ConnectAgent(s, v) && exportHostSessionsSSH.Contains(hashString)) {
                            WriteToLog(v, "Connect succeeded for " + s.Name + " (GetSSH).", LOGLEVEL_TWO);
                            s.latestSuccessfullContact = DateTime.Now;
                            return exportHostSessionsSSH[hashString] as SshComm;
                        }
                        else {
                            try {
                                WriteToLog(v, "GetSSH failed (retry, connect)", LOGLEVEL_THREE);
                                if (!PrintPingStats(v, GetIp(s))) {
                                    WriteToLog(null, "WARNING: Ping to proxy GetSSH (ESX) " + GetIp(s) + " failed", LOGLEVEL_THREE);
                                }
                            }
                            catch {
                            }
                        }
                    }
                    catch (Exception e) {
                        WriteToLog(v, "GetSSH failed (retry): " + e.ToString(), LOGLEVEL_THREE);
                        try {
                            if (!PrintPingStats(v, GetIp(s))) {
                                WriteToLog(v, "WARNING: Ping to proxy GetSSH (ESX) " + GetIp(s) + " failed", LOGLEVEL_THREE);
                            }
                        }
                        catch {
                        }
                    }
                }


            }
            catch {
            }
            WriteToLog(v, "Could not detect/create session, login attempt for ESX (SSH): " + s.Name + " failed", LOGLEVEL_TWO);
            return null;

        }

        /// <summary>
        /// Same depth-first search as FindSubResourcePool, over folder objects from GetFolders. An
        /// exact name match among f's direct children returns that folder's MOR; children that do
        /// not match are searched in turn. f itself is never matched, and null or empty arguments
        /// give null.
        /// </summary>
        protected ManagedObjectReference FindSubFolder(ObjectContent[] objects, VmFolder f, string name) {
            if (objects == null) return null;
            if (objects.Length < 1) return null;
            if (f == null) return null;
            if (string.IsNullOrEmpty(name)) return null;
            if (string.IsNullOrEmpty(name.Trim())) return null;

            for (int i = 0; i < objects.Length; i++) {
                ObjectContent objContent = objects[i];
                var folder = new VmFolder(objContent.obj.Value);

                foreach (DynamicProperty dp in objContent.propSet) {
                    if (dp.name == "name") {
                        folder.Name = dp.val.ToString();
                    }
                    else if (dp.name == "parent") {
                        folder.Parent = ((ManagedObjectReference)dp.val);
                    }
                }

                // Comparing the parent value with f.Id picks out f's direct children.
                if (folder.Parent != null && f.Id == folder.Parent.Value) {
                    if (folder.Name == name) {
                        return VmFolder.GetMOref(folder.Id);
                    }

                    ManagedObjectReference ret = null;
                    ret = FindSubFolder(objects, folder, name);
                    if (ret != null) {
                        return ret;
                    }
                }

            }
            return null;
        }

        /// <summary>
        /// Finds a VM folder by name in datacenter d. From the GetFolders result it takes the first
        /// entry whose parent is the datacenter itself; with GetFolders' traversal that is the
        /// datacenter's root VM folder. It returns whatever FindSubFolder finds below that entry,
        /// null included, and other entries are not examined afterwards. The root VM folder itself
        /// never matches by name.
        /// </summary>
        protected ManagedObjectReference FindFolder(Datacenter d, string name) {
            if (string.IsNullOrEmpty(name)) return null;
            if (string.IsNullOrEmpty(name.Trim())) return null;
            if (d == null) return null;

            ObjectContent[] folders = GetFolders();
            if (folders == null) return null;
            if (folders.Length < 1) return null;
            for (int i = 0; i < folders.Length; i++) {
                bool fName = false;
                bool fParent = false;
                ObjectContent objContent = folders[i];
                var folder = new VmFolder(objContent.obj.Value);


                foreach (DynamicProperty dp in objContent.propSet) {
                    if (dp.name == "parent") {
                        if (((ManagedObjectReference)dp.val).Value == d.Id) {
                            folder.Parent = ((ManagedObjectReference)dp.val);
                            fParent = true;

                            return FindSubFolder(folders, folder, name); // we need to find the matching subfolder
                        }
                    }
                    if (fName && fParent) {
                        break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the MORs of every object GetFolders returns, in the same order, so vApps are
        /// included when the server sends them. Null when nothing came back.
        /// </summary>
        protected ManagedObjectReference[] FindAllVmFolders() {
            ObjectContent[] folders = GetFolders();

            ObjectContent objContent = null;

            ManagedObjectReference[] returnFolders = null;

            if (folders != null && folders.Length > 0) {
                returnFolders = new ManagedObjectReference[folders.Length];

                for (int i = 0; i < folders.Length; i++) {
                    objContent = folders[i];
                    ManagedObjectReference moRef = objContent.obj;
                    returnFolders[i] = moRef;
                }
            }
            return returnFolders;
        }

        /// <summary>
        /// Returns the URL recorded for datastoreName in the VM's config, or null when that name is
        /// not listed. An empty string comes back when the lookup throws, for example when the VM
        /// lists no datastore URLs and GetDatastoreUrlPairs returns null.
        /// </summary>
        protected string FindDataStoreUrl(VirtualMachine vm, string datastoreName) {
            try {
                return this.GetDatastoreUrlPairs(vm).Get(datastoreName);
            }
            catch {
                return string.Empty;
            }
        }

        /// <summary>
        /// Removes the VM's current snapshot; removeChildren also removes the snapshots below it.
        /// The snapshot MOR is built from vm.Snapshot.currentSnapshot, so a VM without snapshot
        /// info throws here instead of returning false. True comes back only when the remove task
        /// succeeds. A failed call or task is logged and recorded in eLog and gives false, as does
        /// a null VM.
        /// </summary>
        protected bool CommitSnapshot(VirtualMachine vm, bool removeChildren) {
            if (vm != null) {
                ManagedObjectReference snapshot = new ManagedObjectReference();
                snapshot.type = "VirtualMachineSnapshot";

                snapshot.Value = vm.Snapshot.currentSnapshot.Value;
                ManagedObjectReference taskmor = null;

                // Name and uuid are read inside a try so that missing config data cannot stop the
                // commit; only the name is used, in the error message.
                string vmName = "";
                string uuid = "";
                try {
                    vmName = vm.Name;
                    uuid = vm.Config.uuid;
                }
                catch {
                }

                try {
                    WriteToLog(vm, "Trying to remove (commit) snapshot.", LOGLEVEL_TWO);
                    taskmor = GetVimVcenter(vm).RemoveSnapshot_Task(snapshot, removeChildren, false, false); // options must be set to false
                }
                catch (Exception e) {
                    WriteToLog(vm, "ERROR: Exception caught in method CommitSnapshot (" + vmName + "). " + e.Message, EventLogEntryType.Warning, 0, true);
                    eLog.Add(vm, EventLogger.SOURCE_COM_ERR, "Exception caught in method CommitSnapshot");
                }


                if (taskmor != null) {
                    object[] results = WaitForValuesVC(vm, taskmor);

                    // results[0] is checked for null first because WaitForValues returns three
                    // nulls when it gives up.
                    if ((results[0] != null) && results[0].Equals(TaskInfoState.success)) {
                        WriteToLog(vm, "SUCCESS: Snapshot comitted successfully.", LOGLEVEL_TWO);
                        return true;
                    }
                    else {
                        WriteToLog(vm, "ERROR: Failed to commit snapshot.", EventLogEntryType.Warning, 0, true);
                        try {
                            WriteToLog(vm, ((LocalizedMethodFault)results[1]).localizedMessage, LOGLEVEL_TWO);
                        }
                        catch {
                            WriteToLog(vm, "Failed to log error reason (commit snapshot)", LOGLEVEL_TWO);
                        }
                        eLog.Add(vm, EventLogger.SOURCE_COM_ERR, "Failed to commit snapshot");
                        return false;
                    }
                }
            }
            return false;

        }


        /// <summary>
        /// Used twice: as the vm property path in the GetFullContents traversal and the AddVapp
        /// property list, and as the folder name excluded from folderList and hostFolderList.
        /// Changing it affects both uses.
        /// </summary>
        public const string VMFOLDER_VM = "vm";
        public const string VMFOLDER_DVM = "Discovered Virtual Machine";
        public const string VMFOLDER_DataCenterVM = "Datacenters";
        /// <summary>
        /// Name of the root pool under each compute resource; FindResourcePool uses it to find
        /// where its search starts.
        /// </summary>
        public const string DEFAULT_RESOURCE_POOL = "Resources";

        public const string DEFAULT_VDR_BACKUP_VMFOLDER = "Local DS-VDR Backup";
        public const string DEFAULT_VDR_TMP_VMFOLDER = "Local DS-VDR Tmp";
        public const string DEFAULT_VDR_BACKUP_RESOURCEPOOL = "Local DS-VDR Backup";

        protected const string CONFIG_KEY_BACKUP_IN_PROGRESS = "backupInProgress";
        protected const string CONFIG_KEY_CHECKPOINT_VMSTATE = "checkpoint.vmState";

        /// <summary>
        /// Base directory on the remote host; the log directory and wrapper script paths below are
        /// built from it.
        /// </summary>
        protected const string LVDR_ROOT_DIR = "/opt/lvdr/lvdrba/";
        protected const string REMOTE_LOGFILE_PATH = LVDR_ROOT_DIR + "log/";
        public const string WRAPPER_SCRIPT_PATH = LVDR_ROOT_DIR + "bin/lvdrba";

        /// <summary>
        /// folderList keeps only named VM folders with a parent, without the vm and discovered-VM
        /// folders; folderListFull keeps every folder GetInventory reads.
        /// </summary>
        protected List<VmFolder> folderList;
        protected List<HostFolder> hostFolderList;
        protected List<ResourcePool> resourcePoolList;
        protected List<VmFolder> folderListFull;
        protected List<VirtualApp> vAppList;
        /// <summary>
        /// vApps whose name carries the backup prefix go here instead of vAppList (see AddVapp).
        /// </summary>
        protected List<VirtualApp> vAppBackupList = new List<VirtualApp>();
        protected List<Datastore> datastores;

        /// <summary>
        /// Number of VMs the last FilterBackupVMs run moved into backupVMsList; reset at the start
        /// of each run.
        /// </summary>
        protected int latestBackupVMsCount = 0;

        /// <summary>
        /// Points the VM's snapshot directory at newSnapDir by reconfiguring with the VM's current
        /// file info and the new directory. The reconfigure task is started but not awaited; a
        /// fixed 2 s pause follows instead, so the change may still be pending on return. An empty
        /// directory returns without any change, and failures are logged as warnings, not rethrown.
        /// </summary>
        protected void ReconfigureSnapshotDir(VirtualMachine v, string newSnapDir) {
            VirtualMachineConfigSpec vmConfig = new VirtualMachineConfigSpec();
            vmConfig.files = v.Config.files;
            if (String.IsNullOrEmpty(newSnapDir)) {
                return;
            }
            vmConfig.files.snapshotDirectory = newSnapDir;

            try {
                WriteToLog(v, "Changing the snapshot directory to: " + vmConfig.files.snapshotDirectory, LOGLEVEL_TWO);
                GetVimVcenter(v).ReconfigVM_Task(VirtualMachine.GetMOref(v.Value), vmConfig);
                Thread.Sleep(2000);
            }
            catch (Exception e) {
                WriteToLog(v, "WARNING: Failed to change the snapshot directory", EventLogEntryType.Warning, 37, true);
                WriteToLog(v, e.ToString(), LOGLEVEL_TWO);
            }
        }

        /// <summary>
        /// True when moRefValToFind is an ancestor of the folder moRefValToTraverse, following
        /// Parent links through hostFolderList only; the starting folder itself does not count. The
        /// walk ends with false as soon as a folder is missing from that list or has no parent.
        /// Example: with host &gt; A &gt; B, calling with host and B finds B, sees parent A and
        /// recurses with A, which returns true because A's parent is host.
        /// </summary>
        public bool IsInHostFolder(string moRefValToFind, string moRefValToTraverse) {
            if (string.IsNullOrEmpty(moRefValToFind)) { return false; }
            if (string.IsNullOrEmpty(moRefValToTraverse)) { return false; }
            HostFolder curFolder = hostFolderList.Find(
                         delegate (HostFolder h) {
                             return h.Id == moRefValToTraverse;
                         }
                           );
            if (curFolder == null) { return false; }
            if (curFolder.Parent == null) { return false; }

            if (curFolder.Parent.Value == moRefValToFind) { return true; }

            return IsInHostFolder(moRefValToFind, curFolder.Parent.Value);
        }

        /// <summary>
        /// Returns hf when hf is d's host folder. Otherwise it looks up hf's parent in
        /// hostFolderList and returns that parent when the parent's own parent is the host folder,
        /// else it recurses with the parent. Example: for host &gt; A &gt; B called with B, parent
        /// A is found, A's parent is the host folder, so A is returned. A missing parent, or a
        /// folder absent from hostFolderList, gives null.
        /// </summary>
        protected HostFolder FindMostUpperHostFolder(HostFolder hf, Datacenter d) {
            if (hf == null) { return null; }
            if (hf.Parent == null) { return null; }
            if (d == null) { return null; }
            if (d.HostFolder == null) { return null; }
            if (hf.Id == d.HostFolder.Value) {
                return hf;
            }

            HostFolder curFolder = hostFolderList.Find(
                        delegate (HostFolder ff) {
                            return ff.Id == hf.Parent.Value;
                        }
                          );
            if (curFolder == null) { return null; }
            if (curFolder.Parent == null) { return null; }
            if (curFolder.Parent.Value == d.HostFolder.Value) {
                return curFolder;
            }

            return FindMostUpperHostFolder(curFolder, d);
        }

        public List<VirtualMachine> VmList {
            get {
                return vmList;
            }
            set {
                vmList = value;
            }
        }

        public List<VirtualMachine> BackupVmList {
            get {
                return backupVMsList;
            }
            set {
                backupVMsList = value;
            }
        }

        /// <summary>
        /// Builds a multi-line report of the file versions of five installed components under the
        /// Service folder of the InstallDir setting. The first missing file or failed read ends the
        /// report: the versions gathered so far are kept, and an error line with the exception
        /// message is appended.
        /// </summary>
        public string VersionsRunning {
            get {
                string ret = "";

                try {


                    FileVersionInfo fv;
                    fv = FileVersionInfo.GetVersionInfo(Props.GetAppSettings("InstallDir") + "\\Service\\DSVDRLListenerService.exe");

                    ret += "DSVDRLListenerService.exe, Version=" + fv.FileVersion;


                    fv = FileVersionInfo.GetVersionInfo(Props.GetAppSettings("InstallDir") + "\\Service\\DSVDRLlib.dll");

                    ret += " \r\n" + "DSVDRLlib.dll, Version=" + fv.FileVersion;


                    fv = FileVersionInfo.GetVersionInfo(Props.GetAppSettings("InstallDir") + "\\Service\\DorleVo.dll");

                    ret += " \r\n" + "DorleVo.dll, Version=" + fv.FileVersion;

                    fv = FileVersionInfo.GetVersionInfo(Props.GetAppSettings("InstallDir") + "\\Service\\SocketInterface.dll");

                    ret += " \r\n" + "SocketInterface.dll, Version=" + fv.FileVersion;

                    fv = FileVersionInfo.GetVersionInfo(Props.GetAppSettings("InstallDir") + "\\Service\\VMware_VDR_Lib.dll");

                    ret += " \r\n" + "VMware_VDR_Lib.dll, Version=" + fv.FileVersion;
                }
                catch (Exception e) {
                    ret += "Failed to detect some of version for running components. \r\n";
                    ret += e.Message;
                }
                return ret;
            }
        }

        /// <summary>
        /// Waits on a task with no host given, so the task is read through the vCenter connection
        /// chosen by GetProperties.
        /// </summary>
        public object[] WaitForValuesVC(VirtualMachine v, ManagedObjectReference objectMor) {
            return WaitForValues(v, objectMor, null);
        }
        /// <summary>
        /// Polls the task's info about once a second until it reaches success or error, then
        /// returns { state, fault, result }; on success the fault slot is null. Progress is logged
        /// only when it rises. A stop request ends the wait early. Null info or a failed read
        /// increments a counter and waits counter × 30 s; a good read resets it, and the eleventh
        /// failure in a row gives up after about 1650 s of back-off. Early exits return three
        /// nulls, so results[0] is null.
        /// </summary>
        protected object[] WaitForValues(VirtualMachine v, ManagedObjectReference objectMor, HostSystem s) {
            int bTemp = 0;
            bool inFinites = false;
            int lastProgress = -1;
            while (!inFinites) {
                Thread.Sleep(1000);
                TaskInfo info = null;
                try {
                    info = (TaskInfo)GetProperties(v, objectMor, new string[] { "info" }, s)[0];

                    // lastProgress starts at -1, so the first reading, even 0 %, is logged.
                    if (lastProgress < info.progress) {
                        WriteToLog(v, "TASK PROGRESS: " + info.name + ": " + info.progress + " % (" + info.state + ")", LOGLEVEL_TWO);
                        lastProgress = info.progress;
                    }

                    // The stop check only runs after a successful read; during a run of failed
                    // reads a stop request is seen once a read succeeds again.
                    if (stopRequested) {
                        WriteToLog(v, "WARNING: Stop request detected, waiting for this task is stopped.", LOGLEVEL_TWO);
                        break;
                    }

                    if (info == null) {
                        WriteToLog(v, "WARNING: TaskInfo is null", LOGLEVEL_TWO);
                        bTemp += 1;
                        if (bTemp > 10) {
                            WriteToLog(v, "ERROR: Tracing the task failed. Please verify the result manually or remove optionally the export that failed.", LOGLEVEL_TWO);
                            break;
                        }
                        Thread.Sleep(bTemp * 30000);
                        continue;
                    }
                    bTemp = 0;
                    if (info.state == TaskInfoState.error) {
                        // On error, info.error travels in slot 1, which callers cast to
                        // LocalizedMethodFault for its message; slot 2 carries info.result in both
                        // outcomes.
                        object[] retVal = { TaskInfoState.error, info.error, info.result };
                        return retVal;
                    }
                    if (info.state == TaskInfoState.success) {
                        object[] retVal = { TaskInfoState.success, null, info.result };
                        return retVal;
                    }
                }
                catch (Exception e) {
                    WriteToLog(v, "Failed to fetch task state...", LOGLEVEL_TWO);
                    WriteToLog(v, e.ToString(), LOGLEVEL_THREE);
                    bTemp += 1;
                    if (bTemp > 10) {
                        WriteToLog(v, "ERROR: Tracing the task failed (exc.). Please verify the result manually or remove optionally the export that failed.", LOGLEVEL_TWO);
                        break;
                    }
                    Thread.Sleep(bTemp * 30000);
                    continue;
                }
            }
            return new Object[3];
        }


        /// <summary>
        /// Formats a disk as controller kind, bus number and unit number, for example ide1:0,
        /// sata0:2 or scsi0:1. Anything that is neither IDE nor SATA is written as scsi. A null
        /// disk or controller gives null.
        /// </summary>
        public static string BuildDiskIdent(Disk dd) {
            if (dd == null) { return null; }
            if (dd.Controller == null) { return null; }
            if (dd.Controller.IsIde) {
                return "ide" + dd.Controller.BusNumber + ":" + dd.UnitNumber;
            }
            else if (dd.Controller.IsSATA) {
                return "sata" + dd.Controller.BusNumber + ":" + dd.UnitNumber;
            }
            else {
                return "scsi" + dd.Controller.BusNumber + ":" + dd.UnitNumber;
            }
        }

        /// <summary>
        /// Always uses the scsi prefix. A negative bus or unit, such as the -1 used for unspecified
        /// values, gives null.
        /// </summary>
        public static string BuildDiskIdent(int bus, int unit) {
            if (bus < 0) { return null; }
            if (unit < 0) { return null; }
            return "scsi" + bus + ":" + unit;
        }

        /// <summary>
        /// Fetches basic properties for all supported managed entities
        /// </summary>
        /// <returns>Retrieve inventory</returns>
        protected void GetInventory() {
            // Loads the inventory in a fixed order. One full-contents query is read twice: first
            // for hosts, so hostList is complete before compute resources link their hosts, then
            // for VMs, compute resources, host folders and datacenters. Next come VM folders and
            // vApps, after which FilterBackupVMs separates the backup VMs, then resource pools and
            // datastores. A fetch that throws is rethrown as a new exception; a null result just
            // skips that stage.
            WriteToLog(null, "PROGRESS: loading main inventory", LOGLEVEL_TWO);
            ObjectContent[] objects = null;
            try {
                objects = this.GetFullContents();
            }
            catch {
                throw new Exception("Unable to load inventory from vCenter");
            }

            WriteToLog(null, "PROGRESS: processing main inventory", LOGLEVEL_TWO);

            if (objects != null) {
                ManagedObjectReference moRef = null;
                DynamicProperty[] dynProps = null;
                DynamicProperty dynProp = null;

                if (objects.Length > 0) {
                    for (int i = 0; i < objects.Length; i++) {
                        ObjectContent oc = objects[i];
                        moRef = oc.obj;
                        dynProps = oc.propSet;

                        if (moRef.type == "HostSystem") {

                            HostSystem host = new HostSystem(moRef.Value);
                            for (int j = 0; j < dynProps.Length; j++) {
                                dynProp = dynProps[j];
                                if (dynProp == null) continue;

                                if (dynProp.name == "name") {
                                    host.Name = dynProp.val.ToString();
                                }
                                else if (dynProp.val is HostConfigInfo) {
                                    host.Config = (HostConfigInfo)dynProp.val;
                                }
                                else if (dynProp.val is HostRuntimeInfo) {
                                    host.Runtime = (HostRuntimeInfo)dynProp.val;
                                }
                                else if (dynProp.name == "parent") {
                                    ManagedObjectReference parent = ((ManagedObjectReference)dynProp.val);
                                    host.Parent = parent;
                                }
                                else if (dynProp.name == "network") {
                                    ManagedObjectReference[] networkRefs = (ManagedObjectReference[])dynProp.val;
                                    foreach (ManagedObjectReference mor in networkRefs) {
                                        // Each network's name costs one extra server call.
                                        host.networkNames.Add(GetProperties(null, mor, new string[] { "name" }, null)[0].ToString());
                                    }
                                }
                            }
                            hostList.Add(host);
                        }
                    }
                    // then the VirtualMachines
                    for (int i = 0; i < objects.Length; i++) {
                        ObjectContent oc = objects[i];
                        moRef = oc.obj;
                        dynProps = oc.propSet;
                        if (dynProps != null) {
                            if (moRef.type == "VirtualMachine") {
                                try {
                                    VirtualMachine vm = new VirtualMachine(moRef.Value);
                                    vm.OriginalConfig = new List<VmHierarchy>();
                                    vm.ModifiedConfig = new List<VmHierarchy>();
                                    for (int j = 0; j < dynProps.Length; j++) {
                                        dynProp = dynProps[j];
                                        if (dynProp == null) continue;

                                        if (!dynProp.val.GetType().IsArray)  // Check if the return object is an array
                                        {
                                            if (dynProp.name.ToLower() == "name") {
                                                vm.Name = dynProp.val.ToString();
                                            }

                                            if (dynProp.val is VirtualMachineConfigInfo) {

                                                VirtualMachineConfigInfo vmConfigInfo = ((VirtualMachineConfigInfo)dynProp.val);
                                                vm.Config = vmConfigInfo;

                                                if ((vmConfigInfo != null) && (vmConfigInfo.extraConfig != null)) {
                                                    foreach (OptionValue opv in vmConfigInfo.extraConfig) {
                                                        if ((opv.key != null) && (opv.key.ToLower().Contains("enableuuid")) && (opv.value != null) && (opv.value.ToString().ToLower() == "true")) {
                                                            vm.enableuuid = true;
                                                        }
                                                    }
                                                }
                                            }

                                            if (dynProp.val is VirtualMachineFileLayout) {
                                                VirtualMachineFileLayout vmFileLayout = ((VirtualMachineFileLayout)dynProp.val);
                                                vm.Layout = vmFileLayout;
                                            }

                                            if (dynProp.val is VirtualMachineRuntimeInfo) {
                                                VirtualMachineRuntimeInfo vmRuntimeInfo = ((VirtualMachineRuntimeInfo)dynProp.val);
                                                vm.Runtime = vmRuntimeInfo;
                                            }

                                            if (dynProp.val is VirtualMachineSnapshotInfo) {
                                                VirtualMachineSnapshotInfo vmSnapshotInfo = ((VirtualMachineSnapshotInfo)dynProp.val);

                                                vm.Snapshot = vmSnapshotInfo;
                                            }

                                            if (dynProp.val is GuestInfo) {
                                                vm.GuestInfo = ((GuestInfo)dynProp.val);
                                            }

                                            if (dynProp.val is ManagedObjectReference) {
                                                if (dynProp.name == "parent") {
                                                    ManagedObjectReference parent = ((ManagedObjectReference)dynProp.val);
                                                    vm.Parent = parent;
                                                }
                                                else if (dynProp.name == "resourcePool") {
                                                    ManagedObjectReference resourcePool = ((ManagedObjectReference)dynProp.val);
                                                    vm.ResourcePool = resourcePool;
                                                }
                                            }
                                        }
                                    }
                                    // VMs whose ftInfo.role is 2 or higher are left out. VMs
                                    // without config or FT info, or with a lower role, are written
                                    // to the dataset and kept in vmList.
                                    if ((vm.Config == null) || (vm.Config.ftInfo == null) || (vm.Config.ftInfo.role < 2)) {
                                        ReconfigureData(vm);
                                        vmList.Add(vm);
                                    }
                                }
                                catch (Exception e) {
                                    WriteToLog(null, "ERROR: Parsing VM properties failed: " + e.ToString(), LOGLEVEL_TWO);
                                }
                            }
                            else if (moRef.type == "ComputeResource" || moRef.type == "ClusterComputeResource") {
                                ComputeResource cr = new ComputeResource(moRef.Value);
                                cr.Type = moRef.type;
                                for (int j = 0; j < dynProps.Length; j++) {
                                    dynProp = dynProps[j];

                                    if (dynProp == null) continue;

                                    if (dynProp.name == "parent") {
                                        cr.ParentHostFolder = ((ManagedObjectReference)dynProp.val);
                                    }
                                    else if (dynProp.name == "name") {
                                        cr.Name = dynProp.val.ToString();
                                    }
                                    else if (dynProp.name == "resourcePool") {
                                        ManagedObjectReference mor = ((ManagedObjectReference)dynProp.val);
                                        cr.ResourcePool = mor;
                                    }
                                    else if (dynProp.name == "host") {
                                        ManagedObjectReference[] hostRef = (ManagedObjectReference[])dynProp.val;
                                        cr.Host = new HostSystem[hostRef.Length];

                                        for (int h = 0; h < hostRef.Length; h++) {
                                            // Hosts come from hostList, filled by the first pass;
                                            // a host missing there is fetched directly with its
                                            // name and config.
                                            if ((hostList != null) && (hostList.Find(
                                               delegate (HostSystem sss) {
                                                   return sss.Id == hostRef[h].Value;
                                               }
                                               ) != null)) {
                                                cr.Host[h] = hostList.Find(
                                                   delegate (HostSystem sss) {
                                                       return sss.Id == hostRef[h].Value;
                                                   }
                                                   );
                                            }
                                            else {
                                                WriteToLog(null, "---------->>>> UNUSED code run", LOGLEVEL_THREE);
                                                // GetProperties returns values in the order of the
                                                // requested names: op[0] is the name and op[1] the
                                                // config.
                                                object[] op = GetProperties(null, hostRef[h], new string[] { "name", "config" }, null);
                                                string name = (string)op[0];
                                                var hostSys = new HostSystem(hostRef[h].Value);
                                                HostConfigInfo cfg = (HostConfigInfo)op[1];
                                                hostSys.Name = name;
                                                hostSys.Config = cfg;
                                                cr.Host.SetValue(hostSys, h);
                                            }
                                        }
                                    }
                                    else if (dynProp.name == "configurationEx") {
                                        // configurationEx is a ClusterConfigInfoEx only for
                                        // clusters; for a plain compute resource the cast throws,
                                        // and DRSenabled is left as it was.
                                        try {
                                            ClusterConfigInfoEx clusterConfigInfo = (ClusterConfigInfoEx)dynProp.val;

                                            if (clusterConfigInfo.drsConfig.enabled) {
                                                cr.DRSenabled = true;
                                            }
                                        }
                                        catch {
                                        }
                                    }
                                }
                                computeResourceList.Add(cr);
                            }
                            else if (moRef.type == "Folder") {


                                try {
                                    HostFolder folder = new HostFolder(moRef.Value);
                                    for (int j = 0; j < dynProps.Length; j++) {
                                        dynProp = dynProps[j];
                                        if (dynProp == null) continue;

                                        if (dynProp.name == "parent") {
                                            folder.Parent = ((ManagedObjectReference)dynProp.val);
                                        }
                                        else if (dynProp.name == "name") {
                                            folder.Name = dynProp.val.ToString();
                                        }
                                    }
                                    // A host folder is kept only if it is named, has a parent, is
                                    // not the vm or discovered-VM folder, and has an id starting
                                    // with group-h, ha-folder-host or group-d.
                                    if (!string.IsNullOrEmpty(folder.Name) && (folder.Name != VMFOLDER_VM) && (folder.Name != VMFOLDER_DVM) && (folder.Parent != null)) {
                                        if ((folder.Id.StartsWith("group-h")) || (folder.Id.StartsWith("ha-folder-host")) || (folder.Id.StartsWith("group-d"))) {
                                            hostFolderList.Add(folder);
                                        }
                                    }
                                }
                                catch {
                                }
                            }
                            else if (moRef.type == "Datacenter") {
                                Datacenter dc = new Datacenter(moRef.Value);
                                for (int j = 0; j < dynProps.Length; j++) {
                                    dynProp = dynProps[j];
                                    if (dynProp == null) continue;

                                    if (dynProp.name == "name") {
                                        dc.Name = dynProp.val.ToString();
                                    }
                                    else if (dynProp.name == "hostFolder") {
                                        dc.HostFolder = ((ManagedObjectReference)dynProp.val);
                                    }
                                    else if (dynProp.name == "vmFolder") {
                                        dc.VMFolder = ((ManagedObjectReference)dynProp.val);
                                    }
                                    else if (dynProp.name.ToLower() == "parent") {
                                        dc.Parent = ((ManagedObjectReference)dynProp.val);
                                    }




                                }
                                datacenterList.Add(dc);

                            }
                        }
                    }

                    // AcceptChanges marks the rows ReconfigureData added as unchanged in the
                    // dataset.
                    dp.DataSet.VmGroups.AcceptChanges();
                    dp.DataSet.VirtualMachines.AcceptChanges();
                }
            }

            WriteToLog(null, "PROGRESS: loading folder inventory and vApps", LOGLEVEL_TWO);
            objects = null;
            try {
                objects = this.GetFolders();
            }
            catch {
                throw new Exception("Unable to load VmFolders from vCenter");
            }

            if (objects != null) {
                ManagedObjectReference moRef = null;
                DynamicProperty[] dynProps = null;
                DynamicProperty dynProp = null;


                if (objects.Length > 0) {
                    for (int i = 0; i < objects.Length; i++) {
                        ObjectContent oc = objects[i];
                        moRef = oc.obj;
                        dynProps = oc.propSet;
                        if (dynProps != null) {
                            if (moRef.type == "Folder") {
                                try {
                                    VmFolder folder = new VmFolder(moRef.Value);
                                    for (int j = 0; j < dynProps.Length; j++) {
                                        dynProp = dynProps[j];
                                        if (dynProp == null) continue;

                                        if (dynProp.name == "parent") {
                                            folder.Parent = ((ManagedObjectReference)dynProp.val);
                                        }
                                        else if (dynProp.name == "name") {
                                            folder.Name = dynProp.val.ToString();
                                        }
                                        else if (dynProp.name == "childEntity") {
                                            folder.Children = (ManagedObjectReference[])dynProp.val;
                                        }
                                    }
                                    // folderList applies the name and parent filter;
                                    // folderListFull takes every folder, vm and unparented ones
                                    // included.
                                    if (!string.IsNullOrEmpty(folder.Name) && (folder.Name != VMFOLDER_VM) && (folder.Name != VMFOLDER_DVM) && (folder.Parent != null)) {
                                        folderList.Add(folder);
                                    }
                                    folderListFull.Add(folder);

                                }
                                catch {
                                }
                            }
                            else if (moRef.type == "VirtualApp") {
                                try {
                                    VirtualApp vApp = new VirtualApp(moRef.Value);
                                    for (int j = 0; j < dynProps.Length; j++) {
                                        dynProp = dynProps[j];
                                        if (dynProp == null) continue;

                                        if (dynProp.name == "parent") {
                                            vApp.Parent = ((ManagedObjectReference)dynProp.val);
                                        }
                                        else if (dynProp.name == "name") {
                                            vApp.Name = dynProp.val.ToString();
                                        }
                                        else if (dynProp.name == "vAppConfig") {
                                            vApp.VappConfigInfo = (VAppConfigInfo)dynProp.val;
                                        }
                                        else if (dynProp.name == "summary") {
                                            vApp.Summary = (VirtualAppSummary)dynProp.val;
                                        }
                                        else if (dynProp.name == "childConfiguration") {
                                            vApp.ResourceConfigurationSpec = (ResourceConfigSpec[])dynProp.val;
                                        }
                                        else if (dynProp.name == "resourcePool") {
                                            vApp.ResourcePool = (ManagedObjectReference[])dynProp.val;
                                        }
                                    }

                                    // vApp.ResourcePool holds the vApp's child pools and vApps;
                                    // AddVapp walks them for nested vApps and their VMs.
                                    AddVapp(vApp.Name, moRef, vApp.Parent, vApp.ResourcePool, vApp.ResourceConfigurationSpec, vApp.Summary);
                                }
                                catch {

                                }
                            }
                        }
                    }
                }
            }
            // This runs after the vApp pass because AddVapp appends VMs to vmList, and those must
            // be filtered too.
            FilterBackupVMs();
            WriteToLog(null, "PROGRESS: loading resource pools", LOGLEVEL_TWO);

            objects = null;
            try {
                objects = this.GetResourcePools();
            }
            catch {
                throw new Exception("Unable to load ResourcePools from vCenter");
            }

            if (objects != null) {
                ManagedObjectReference moRef = null;
                DynamicProperty[] dynProps = null;
                DynamicProperty dynProp = null;
                if (objects.Length > 0) {

                    for (int i = 0; i < objects.Length; i++) {
                        ObjectContent oc = objects[i];
                        moRef = oc.obj;
                        dynProps = oc.propSet;
                        // Entries without properties are skipped. Every ResourcePool found, each
                        // compute resource's root pool included, is added to resourcePoolList.
                        if (dynProps == null) continue;

                        if (moRef.type == "ResourcePool") {
                            try {
                                var resourcePool = new ResourcePool(moRef.Value);
                                for (int j = 0; j < dynProps.Length; j++) {
                                    dynProp = dynProps[j];
                                    if (dynProp == null) continue;

                                    if (dynProp.name == "parent") {
                                        resourcePool.Parent = ((ManagedObjectReference)dynProp.val);
                                    }
                                    else if (dynProp.name == "name") {
                                        resourcePool.Name = dynProp.val.ToString();
                                    }

                                }
                                resourcePoolList.Add(resourcePool);
                            }
                            catch {

                            }
                        }
                    }
                }
            }
            WriteToLog(null, "PROGRESS: loading datastores", LOGLEVEL_TWO);
            // datastores is replaced by a freshly built list rather than appended to.
            this.datastores = GetDatastores(GetVimVcenter(null));
            WriteToLog(null, "PROGRESS: finished loading main inventory", LOGLEVEL_TWO);
        }

        /// <summary>
        /// Records a vApp and walks the children passed as MOR references. For each child, name,
        /// parent, childConfiguration, summary, vm and resourcePool are read, and dynProps indices
        /// 0 to 5 follow that order. A child whose summary is a VirtualAppSummary is a nested vApp
        /// and is added recursively. Each VM in a child's vm list is loaded with GetVirtualMachine,
        /// written to the dataset and appended to vmList. The vApp goes to vAppBackupList when its
        /// name has the backup prefix, else to vAppList.
        /// </summary>
        protected void AddVapp(string name, ManagedObjectReference mor, ManagedObjectReference parent, ManagedObjectReference[] children, ResourceConfigSpec[] res, VirtualAppSummary summary) {
            try {
                VirtualApp vApp = new VirtualApp(mor.Value);
                vApp.Parent = parent;
                vApp.ResourceConfigurationSpec = res;
                vApp.Name = name;
                vApp.Summary = summary;

                VirtualMachine newVm = null;
                foreach (ManagedObjectReference mor2 in children) {

                    object[] dynProps = GetProperties(null, mor2, new string[] { "name", "parent", "childConfiguration", "summary", VMFOLDER_VM, "resourcePool" }, null);

                    if (dynProps[3] is VirtualAppSummary) {
                        AddVapp((string)dynProps[0], mor2, (ManagedObjectReference)dynProps[1], (ManagedObjectReference[])dynProps[5], (ResourceConfigSpec[])dynProps[2], (VirtualAppSummary)dynProps[3]);
                    }

                    // Index 4 is the child's vm property. VMs directly under the top-level vApp
                    // are not read here; they come from the vm branch of the GetFullContents
                    // traversal.
                    ManagedObjectReference[] vms = (ManagedObjectReference[])dynProps[4];
                    if ((vms != null) && (vms.Length != 0)) {
                        foreach (ManagedObjectReference vmmor in vms) {
                            try {
                                VirtualMachine v = new VirtualMachine(vmmor.Value);
                                newVm = GetVirtualMachine(v);

                                //Adding needed
                                ReconfigureData(newVm);
                                vmList.Add(newVm);
                            }
                            catch {
                            }
                        }
                    }
                }

                if (name.StartsWith("Local DS-VDR_")) {
                    vAppBackupList.Add(vApp);
                }
                else {
                    vAppList.Add(vApp);
                }
            }
            catch (Exception e) {
                WriteToLog(null, "ERROR adding vApps: " + e.ToString(), LOGLEVEL_TWO);
            }
        }

        /// <summary>
        /// Writes one Disks row per virtual disk of the VM, holding bus number, unit number, label,
        /// key, size in GB and file name. It then reads backup-group assignments from extraConfig
        /// into VmGroupsDisks and into the VM's OriginalConfig and ModifiedConfig. Controllers are
        /// collected first so a disk's controllerKey can be turned into a bus number; an unknown
        /// key gives bus 0.
        /// </summary>
        private void FillDisksTable(VirtualMachine vm) {
            List<ScsiController>
              scsiControllers = new List<ScsiController>();
            if (vm == null || vm.Config == null || vm.Config.hardware == null) {
                return;
            }
            VirtualDevice[] vds = vm.Config.hardware.device;
            if (vds != null) { 



                // First, find SCSI controllers
                for (int i = 0; i < vds.Length; i++) {
                    if (vds[i] is VirtualSCSIController) {
                        bool sharedBus = true;
                        VirtualSCSIController sc = (VirtualSCSIController)vds[i];
                        if (sc.sharedBus == VirtualSCSISharing.noSharing) {
                            sharedBus = false;
                        }
                        scsiControllers.Add(new ScsiController(sc.key,
                          sc.busNumber, sharedBus,DiskControllerType.SCSI));
                    }
                    else if (vds[i] is VirtualIDEController) {
                        VirtualIDEController sc = (VirtualIDEController)vds[i];
                        scsiControllers.Add(new ScsiController(sc.key,
                          sc.busNumber, false, DiskControllerType.IDE));
                    }
                    else if (vds[i] is VirtualAHCIController) {
                        VirtualAHCIController sc = (VirtualAHCIController)vds[i];
                        scsiControllers.Add(new ScsiController(sc.key,
                          sc.busNumber, false, DiskControllerType.SATA));
                    }
                }

                for (int i = 0; i < vds.Length; i++) {
                    if (vds[i] is VirtualDisk)  // Use if you want to check for a specific device type
                    {
                        VirtualDisk disk = (VirtualDisk)vds[i];

                        string label = disk.deviceInfo.label;
                        float capInKB = disk.capacityInKB;
                        // Capacity in GB is KB divided by 1024 × 1024, rounded to two decimals
                        // with banker's rounding; 1,500,000 KB gives 1.4305… and is stored as
                        // 1.43.
                        float div = 1024 * 1024;
                        float capInGB = 0;
                        try {
                            capInGB = capInKB / div;
                        }
                        catch {
                        }
                        decimal capacity = Decimal.Round(new decimal(capInGB), 2, MidpointRounding.ToEven);
                        // The backing is cast to a file backing to read its datastore and file
                        // name. A disk with another backing type throws, and the exception reaches
                        // the handler in ReconfigureData.
                        VirtualDeviceFileBackingInfo backing = (VirtualDeviceFileBackingInfo)disk.backing;
                        ManagedObjectReference datastore = backing.datastore;
                        string filename = backing.fileName;

                        int unitNumber = -1;
                        int controllerKey = -1;
                        if (disk.unitNumberSpecified) { unitNumber = disk.unitNumber; }
                        if (disk.controllerKeySpecified) { controllerKey = disk.controllerKey; }

                        int key = disk.key;

                        int controllerNumber = 0;

                        foreach (ScsiController ss in scsiControllers) {
                            if (ss.Key == controllerKey) {
                                controllerNumber = ss.BusNumber;
                                break;
                            }
                        }

                        // A row is added only if none exists for this VM's MOR value with the same
                        // unit and bus, so repeated calls do not duplicate disks.
                        if (dp.DataSet.Disks.Select("vmname='" + vm.Value + "' AND unitnumber=" + unitNumber + " AND busnumber=" + controllerNumber).Length == 0)
                            dp.DataSet.Disks.Rows.Add(
                           vm.Value,
                           controllerNumber,
                           unitNumber,
                           label,
                           key,
                           capacity,
                           filename
                         );
                    }
                }
                dp.DataSet.Disks.AcceptChanges();
                // extraConfig keys of the form backup.group.N name the backup groups, and the
                // value is the group id. Hashtable.Add throws for a repeated N and the catch
                // swallows it, so the first entry for each N is kept.
                string scsiRegExp = @"^backup\.group\.[0-9]+$";
                System.Collections.Hashtable scsiRegExpCol = new System.Collections.Hashtable();

                if (vm.Config.extraConfig != null)
                    for (int i = 0; i < vm.Config.extraConfig.Length; i++) {
                        try {
                            string key = vm.Config.extraConfig[i].key;
                            string val = vm.Config.extraConfig[i].value.ToString();
                            if (System.Text.RegularExpressions.Regex.IsMatch(key, scsiRegExp)) {

                                int bkGroup = int.Parse(System.Text.RegularExpressions.Regex.Match(key, @"[0-9]+$").Value);
                                scsiRegExpCol.Add(bkGroup, val);
                            }
                        }
                        catch {
                        }
                    }


                foreach (System.Collections.DictionaryEntry de in scsiRegExpCol) {
                    // Disk assignments for group N are keys of the form backup.group.N.disk.M.
                    string scsiRegExp2 = "^backup\\.group\\." + de.Key.ToString() + "\\.disk\\.[0-9]+$";

                    //prolog: fill diskids table
                    VmHierarchy tmp = new VmHierarchy(de.Value.ToString());
                    // Two separate VmHierarchy objects are filled identically, so ModifiedConfig
                    // can be changed later without altering OriginalConfig.
                    VmHierarchy tmp2 = new VmHierarchy(de.Value.ToString());
                    for (int i = 0; i < vm.Config.extraConfig.Length; i++) {
                        string key = vm.Config.extraConfig[i].key;
                        string val = vm.Config.extraConfig[i].value.ToString();

                        if (System.Text.RegularExpressions.Regex.IsMatch(key, scsiRegExp2)) {
                            int idx = -1;
                            try {
                                idx++;
                                // The first number in the value is taken as the bus and the last
                                // number as the unit: scsi1:3 gives bus 1 and unit 3.
                                int bkUnitController = int.Parse(System.Text.RegularExpressions.Regex.Match(val, @"[0-9]+").Value);
                                int bkUnitNumber = int.Parse(System.Text.RegularExpressions.Regex.Match(val, @"[0-9]+$").Value);

                                //check if we found the row in the disks-table
                                foreach (System.Data.DataRow dr in dp.DataSet.Disks.Rows) {
                                    // A group disk is linked to this VM's Disks row with the same
                                    // bus and unit; that row's key, label, size and path are
                                    // copied into the new VmGroupsDisks row.
                                    if ((dr["vmName"].ToString() == vm.Value) && (dr["BusNumber"].ToString() == bkUnitController.ToString()) && (dr["UnitNumber"].ToString() == bkUnitNumber.ToString())) {
                                        System.Data.DataRow drVmGroupDisk = dp.DataSet.VmGroupsDisks.NewRow();

                                        drVmGroupDisk["Index"] = idx;
                                        drVmGroupDisk["Key"] = dr["Key"];
                                        drVmGroupDisk["UnitNumber"] = dr["UnitNumber"];
                                        drVmGroupDisk["BusNumber"] = dr["BusNumber"];
                                        drVmGroupDisk["Label"] = dr["Label"];
                                        drVmGroupDisk["vmName"] = dr["vmName"];
                                        drVmGroupDisk["Size"] = dr["Size"];
                                        drVmGroupDisk["DatastorePath"] = dr["DatastorePath"];
                                        drVmGroupDisk["GroupId"] = de.Value.ToString();

                                        // The group id is embedded in a DataTable filter, so
                                        // single quotes are doubled to keep the expression valid.
                                        if (dp.DataSet.VmGroupsDisks.Select("groupid='" + de.Value.ToString().Replace("'", "''") + "' AND unitnumber=" + dr["UnitNumber"] + " AND busnumber=" + dr["BusNumber"] + " AND vmname='" + dr["vmName"] + "'").Length == 0) {
                                            dp.DataSet.VmGroupsDisks.Rows.Add(drVmGroupDisk);
                                            tmp.Disks.Add("scsi" + bkUnitController.ToString() + ":" + bkUnitNumber.ToString());
                                            tmp2.Disks.Add("scsi" + bkUnitController.ToString() + ":" + bkUnitNumber.ToString());
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                            catch {
                                break;
                            }
                        }
                    }
                    // The group is attached to the VM only when its BackupGroup is not empty.
                    if (tmp.BackupGroup != String.Empty) {
                        vm.OriginalConfig.Add(tmp);
                        vm.ModifiedConfig.Add(tmp2);
                    }
                    else {
                        tmp = null;
                        tmp2 = null;
                    }
                    dp.DataSet.VmGroupsDisks.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Turns the VM's vmx path from datastore notation into its directory on the host file
        /// system, with a trailing slash. For example, [ds1] vm1/vm1.vmx becomes VMFS_VOLUMES_DIR
        /// followed by ds1/vm1/. If the conversion throws, the raw vmPathName is returned; if the
        /// VM or its config is missing, null.
        /// </summary>
        public string SourceContainerPath(VirtualMachine v) {
            string sourceContainer = null;
            try {
                sourceContainer = v.Config.files.vmPathName;

                try {
                    // Found out that we can not use the old original path, becuase
                    // then the source disks can be added too which is an error when
                    // we want to revert the snapshot since it will revert any disks.
                    string newSourceContainer = v.Config.files.vmPathName.Replace("] ", "/");
                    newSourceContainer = newSourceContainer.Replace("[", "");
                    newSourceContainer = VMFS_VOLUMES_DIR + newSourceContainer;
                    int idx = newSourceContainer.LastIndexOf("/");
                    newSourceContainer = newSourceContainer.Substring(0, idx);
                    sourceContainer = newSourceContainer + "/";
                }
                catch {
                }
            }
            catch {
            }
            return sourceContainer;
        }


        /// <summary>
        /// Lowercases the text, skips to five characters past the start of capacity, then to two
        /// characters past the next comma, reads up to the next space and divides that number by
        /// 1024. For Capacity 1073741824 (1024 file blocks * 1048576), 524288000 (500 blocks) avail
        /// it reads 524288000 and returns 512000.
        /// </summary>
        public static long CalcFreeSpaceInKb(string vmkfstoolsOutput) {
            vmkfstoolsOutput = vmkfstoolsOutput.ToLower();
            vmkfstoolsOutput = vmkfstoolsOutput.Substring(vmkfstoolsOutput.IndexOf("capacity") + 5);
            vmkfstoolsOutput = vmkfstoolsOutput.Substring(vmkfstoolsOutput.IndexOf(",") + 2);
            long capacity = System.Convert.ToInt64(vmkfstoolsOutput.Substring(0, vmkfstoolsOutput.IndexOf(" ")));
            return (long)capacity / 1024;
        }

        /// <summary>
        /// Passes the service URI, user name and encrypted password to Connect_vCenter and returns
        /// its result unchanged.
        /// </summary>
        public int InitService(string serviceUri, string username, string encPassword) {
            return Connect_vCenter(serviceUri, username, encPassword);
        }


        /// <summary>
        /// Requires virtual hardware version 7 or above and a hosting ESX with major version 4 or
        /// above. The number is read from the config version after its first four characters:
        /// vmx-07 gives 7 and passes, vmx-04 gives 4 and fails. A version that does not parse is
        /// only logged, and the host check still decides. A null VM returns false.
        /// </summary>
        protected bool IsIncrementalCompatible(VirtualMachine v) {
            if (v == null) {
                return false;
            }

            int tempVersion = 0;

            if (int.TryParse(v.Config.version.Substring(4), out tempVersion)) {
                if (int.Parse(v.Config.version.Substring(4)) < 7) {
                    WriteToLog(v, "WARNING: Block Change Tracking requires ESX4/vCenter 4 and virtual hardware version 7 or above. Detected: " + v.Config.version, LOGLEVEL_THREE);
                    try {
                        WriteToLog(v, "IsIncrementalCompatible: vm.config.version: "+v.Config.version, LOGLEVEL_THREE);
                    }
                    catch {
                    }
                    return false;
                }
            }
            else {
                WriteToLog(v, "WARNING: failed to parse virtual hardware version: " + v.Config.version, LOGLEVEL_TWO);
            }

            if (!IsIncrementalCompatibleESX(v, hostList.Find(
                delegate (HostSystem hhTmp) {
                    return hhTmp.Id == v.Runtime.host.Value;
                })
                )
                ) {
                try {
                    WriteToLog(v, "Hosting ESX is not valid for incremental backup...", LOGLEVEL_THREE);
                }
                catch {
                }
                return false;
            }

            return true;


        }

        /// <summary>
        /// Looks exportHost up again in hostList by Id, so the inventory copy with its config is
        /// used; a host not in hostList returns false. Only the first character of the product
        /// version is parsed: 4.1.0 gives 4 and passes, 3.5.0 gives 3 and fails.
        /// </summary>
        protected bool IsIncrementalCompatibleESX(VirtualMachine v, HostSystem exportHost) {
            if (exportHost == null) {
                return false;
            }
            HostSystem exportHost2 = hostList.Find(
                delegate (HostSystem hhTmp) {
                    return hhTmp.Id == exportHost.Id;
                });

            if (exportHost2 == null) {
                return false;
            }

            if (int.Parse(exportHost2.Config.product.version.Substring(0, 1)) < 4) {
                WriteToLog(v, "WARNING: Block Change Tracking requires ESX4/vCenter 4 and virtual hardware version 7 or above. Host is: " + exportHost2.Config.product.version + " " + exportHost2.Name, LOGLEVEL_THREE);
                return false;
            }


            return true;
        }

        /// <summary>
        /// True when the setting stored under the shown name for the current backup group and
        /// export method has the trimmed value currentHost. A missing setting or any error gives
        /// false.
        /// </summary>
        public bool ForceCurrentHost {
            get {
                try {
                    return (dp.FindByBackupGroupExportMethodName(_backupGroup,ExportMethod, "disabledExport Host").Value.Trim() == "currentHost");
                }
                catch {
                }
                return false;
            }
        }

        /// <summary>
        /// True as soon as any Settings row is named nossh, whatever its value; errors give false.
        /// </summary>
        public bool ForceApiExport {
            get {
                try {
                    foreach (DataRow row in dp.DataSet.Settings.Rows) {
                        if (((LVDR_DataSet.SettingsRow)row).name == "nossh") {
                            return true;
                        }
                    }
                }
                catch {
                }

                return false;
            }
        }

        /// <summary>
        /// True when API export is forced globally, the host has forceWebservice set, or its
        /// product full name contains 3i or ESXi. ForceApiExport is checked before the null test,
        /// so a null host returns true while it is on and false otherwise. A failed read of the
        /// product name logs an event-log warning and gives false.
        /// </summary>
        public bool IsEsx35compatible(HostSystem s) {
            if (ForceApiExport) return true;

            if (s == null) {
                return false;
            }
            if (s.forceWebservice) {
                return true;
            }
            try {
                if ((s.Config.product.fullName.Contains("3i")) || (s.Config.product.fullName.Contains("ESXi"))) {
                    return true;
                }
            }
            catch {
                WriteToLog(null, "WARNING: Detecting ESX version failed.", EventLogEntryType.Warning, 17, false);
            }
            return false;
        }

        /// <summary>
        /// Converts in both directions between stored method keys and display names. export and
        /// import, in any case, become their display names, and the exact display names become
        /// export, import and vcb again. The key vcb must be lower-case and maps to a display name
        /// marked as missing. Null or empty input is returned unchanged, and anything else gives
        /// null. Example: EXPORT gives VMware Export, and VMware Export gives export.
        /// </summary>
        public static string ConvertBackupMethodString(string s) {
            if (String.IsNullOrEmpty(s)) { return s; }

            if (s.ToLower() == "export") {
                return "VMware Export";
            }

            if (s.ToLower() == "import") {
                return "VMware Live Convert";
            }

            if (s == "vcb") {
                return "VMware VCB Export (missing!)"; // at this time there is no v3 DS-VDRL support for v2
            }

            if (s == "VMware VCB Export") {
                return "vcb";
            }

            if (s == "VMware Export") {
                return "export";
            }

            if (s == "VMware Live Convert") {
                return "import";
            }

            return null;
        }

        /// <summary>
        /// Decides whether v is a backup copy of orig for the current backup group, first by name
        /// and then by path. A name with the backup prefix must end with the group name. The
        /// original name is then the text between the prefix and the first match of the current or
        /// the old timestamp pattern, or the whole name must be prefix, orig name, underscore and
        /// group. Names marked (invalid) or (orphaned) are rejected. Otherwise the vmx path must
        /// contain BackupDir35 for orig and its timestamp.
        /// </summary>
        public bool IsLVDRBackupOfVMfromCurrentBackupGroup(VirtualMachine v, VirtualMachine orig) {
            if (v == null) { return false; }
            if (string.IsNullOrEmpty(v.Name)) { return false; }
            if (orig == null) { return false; }
            if (string.IsNullOrEmpty(orig.Name)) { return false; }

            string backupPrefix = "Local DS-VDR_";
            if (v.Name.IndexOf(backupPrefix) == 0) {
                //    Local DS-VDR_vm1_timestamp
                //    Local DS-VDR_vm1_LocalDisk-1
                try {
                    // LastIndexOf equal to the name length minus the group length means the name
                    // ends with the group name.
                    if (v.Name.LastIndexOf(_backupGroup) != (v.Name.Length - _backupGroup.Length)) {
                        return false;
                    }
                    // A failed Regex.Match has Index 0, which is not greater than the prefix
                    // length, so the name comparison only runs when the pattern was found after
                    // the prefix.
                    if ((System.Text.RegularExpressions.Regex.Match(v.Name, timestampLocationPattern).Index > backupPrefix.Length) && (orig.Name == v.Name.Substring(backupPrefix.Length, System.Text.RegularExpressions.Regex.Match(v.Name, timestampLocationPattern).Index - backupPrefix.Length))) {
                        return true;
                    }
                    if ((System.Text.RegularExpressions.Regex.Match(v.Name, oldTimestampLocationPattern).Index > backupPrefix.Length) && (orig.Name == v.Name.Substring(backupPrefix.Length, System.Text.RegularExpressions.Regex.Match(v.Name, oldTimestampLocationPattern).Index - backupPrefix.Length))) {
                        return true;
                    }
                    if (v.Name == backupPrefix + orig.Name + "_" + _backupGroup) {
                        return true;
                    }
                }
                catch {
                }
            }
            if (v.Name.Contains("(invalid)") || v.Name.Contains("(orphaned)")) {
                WriteToLog(orig, "WARNING: Possible name mismatch (backup VM detection) detected: " + v.Name, LOGLEVEL_TWO);
                return false;
            }

            if (v.Config == null) {
                // A VM read without config is completed from the server before the path test; if
                // it still has none, the answer is false.
                v.Config = (VirtualMachineConfigInfo)GetProperties(v, VirtualMachine.GetMOref(v.Value), new string[] { "config" }, null)[0];
            }
            if (v.Config == null) {
                return false;
            }
            if (v.Config.files.vmPathName.Contains(BackupDir35(orig, orig.Timestamp))) {
                WriteToLog(orig, "Detected baseVM/backupVM by path: " + v.Name + " " + v.Config.files.vmPathName, LOGLEVEL_TWO);
                return true;
            }


            return false;
        }


        /// <summary>
        /// Returns the VM registered at the vmx in dir when it is powered on, or suspended with a
        /// boot time set; otherwise null. The vmx is located with FindVmxFileByDir, so only
        /// directories on BackupDatastore can match. The VM is looked up by datastore path in the
        /// datacenter recorded for v in currentDatacenterMap. Any error, a missing map entry
        /// included, is logged and gives null.
        /// </summary>
        protected VirtualMachine PoweredOnVMinDir(VirtualMachine v, string dir) {
            WriteToLog(v, "Checking for powered-on VMs in dir: " + dir, LOGLEVEL_TWO);
            if (string.IsNullOrEmpty(dir)) {
                return null;
            }
            if (!dir.StartsWith("[")) {
                dir = ConvertLinuxPathToAPIformat(dir);
            }
            try {
                VimBinding vb = GetVimVcenter(v);

                ManagedObjectReference resultMor = null;

                if (String.IsNullOrEmpty(FindVmxFileByDir(v, dir))) {
                    WriteToLog(v, "WARNING: Failed to find vmx file in '" + dir + "'", LOGLEVEL_TWO);
                    return null;
                }

                if ((resultMor = vb.FindByDatastorePath(vb.RetrieveServiceContent(ServiceInstance).searchIndex, Datacenter.GetMOref(currentDatacenterMap[v].Id), FindVmxFileByDir(v, dir))) != null) {

                    VirtualMachineRuntimeInfo vmri = (VirtualMachineRuntimeInfo)GetProperties(v, resultMor, new string[] { "runtime" }, null)[0];
                    // A suspended VM counts only if bootTimeSpecified is set in its runtime info.
                    if ((vmri.powerState == VirtualMachinePowerState.poweredOn) || ((vmri.powerState == VirtualMachinePowerState.suspended) && (vmri.bootTimeSpecified))) {
                        return GetVirtualMachine(new VirtualMachine(resultMor.Value));
                    }
                }
            }
            catch (Exception e) {
                WriteToLog(v, "WARNING: PoweredOnVMinDir " + dir + " failed.", LOGLEVEL_TWO);
                WriteToLog(v, e.ToString(), LOGLEVEL_TWO);
            }
            return null;
        }

        /// <summary>
        /// Moves every VM that IsLVDRBackupVmName recognises from vmList to backupVMsList and
        /// counts them. After a removal the index steps back, so the element that slid into
        /// position i is checked too. For [a, B1, B2, c], removing B1 at i = 1 moves B2 to index 1;
        /// i drops to 0 and the loop increment brings it back to 1.
        /// </summary>
        protected void FilterBackupVMs() {
            latestBackupVMsCount = 0;
            for (int i = 0; i < vmList.Count; i++) {
                if (IsLVDRBackupVmName(vmList[i])) {
                    backupVMsList.Add(vmList[i]);
                    vmList.Remove(vmList[i]);
                    if (i >= 0) {
                        i--;
                    }
                    latestBackupVMsCount += 1;
                }
            }
        }

        /// <summary>
        /// Joins the VM's datastore names with a comma and a space, for example ds1, ds2; TrimEnd
        /// removes the final separator. A VM without config or datastore URLs gives an empty
        /// string.
        /// </summary>
        protected string GetDatastoreNames(VirtualMachine vm) {
            string str = string.Empty;
            if (vm.Config != null) {
                try {
                    if (vm.Config.datastoreUrl != null) {
                        for (int i = 0; i < vm.Config.datastoreUrl.Length; i++) {
                            str = str + vm.Config.datastoreUrl[i].name + ", ";
                        }
                        str = str.TrimEnd(new char[] { ',', ' ' });
                    }
                }
                catch {
                }
            }
            return str;
        }

        /// <summary>
        /// Same as GetDatastoreNames, but joins the datastore URLs.
        /// </summary>
        protected string GetDatastoreUrls(VirtualMachine vm) {
            string str = string.Empty;
            if (vm.Config != null) {
                try {
                    if (vm.Config.datastoreUrl != null) {
                        for (int i = 0; i < vm.Config.datastoreUrl.Length; i++) {
                            str = str + vm.Config.datastoreUrl[i].url + ", ";
                        }
                        str = str.TrimEnd(new char[] { ',', ' ' });
                    }
                }
                catch {
                }
            }
            return str;
        }


        /// <summary>
        /// Mirrors a VM into the dataset once, only when VirtualMachines has no row matching the
        /// VM's MOR value. It first adds a VmGroups row for each BackupItems entry whose ID is that
        /// value, unless the group already holds the VM. Then it adds the VirtualMachines row, and
        /// the disk rows through FillDisksTable. The index i counts the VM's BackupItems entries in
        /// row order, including those whose group row already existed. VMs without a value or
        /// config are skipped, and errors are logged.
        /// </summary>
        protected void ReconfigureData(VirtualMachine vm) {

            if (vm == null) {
                return;
            }

            if (String.IsNullOrEmpty(vm.Value)) {
                return;
            }

            if (vm.Config == null) {
                return;
            }
            try {
                if (dp.DataSet.VirtualMachines.Select("name='" + vm.Value + "'").Length < 1) {
                    int i = 0;
                    foreach (LVDR_DataSet.BackupItemsRow row in dp.DataSet.BackupItems.Rows) {
                        if (row.ID == vm.Value) {
                            if (dp.DataSet.VmGroups.Select("vmname='" + vm.Value + "' AND groupid='" + row.backupGroup.Replace("'", "''") + "'").Length < 1) {
                                dp.DataSet.VmGroups.Rows.Add(
                                row.backupGroup,
                                vm.Value,
                                vm.Config.uuid,
                                GetDatastoreNames(vm),
                                GetDatastoreUrls(vm),
                                i
                                );
                            }
                            i++;
                        }
                    }
                    dp.DataSet.VirtualMachines.AddVirtualMachinesRow(
                    vm.Name,
                    vm.Value,
                    vm.Config.uuid,
                    GetDatastoreNames(vm),
                    GetDatastoreUrls(vm)
                    );
                    try {
                        this.FillDisksTable(vm);
                    }
                    catch (Exception e1) {
                        WriteToLog(null, "ERROR: Adding VM failed (fillDisksTable): " + e1.ToString(), LOGLEVEL_TWO);
                    }
                }
            }
            catch (Exception e) {
                WriteToLog(null, "ERROR: Adding VM failed (getinventory): " + e.ToString(), LOGLEVEL_TWO);
            }
        }

        /// <summary>
        /// Creates the FT secondary for v on v.FaultToleranceSecondaryVmHost and waits for the
        /// task; only a successful task returns true. A failed task or an exception is logged and
        /// recorded in eLog, and false is returned.
        /// </summary>
        protected bool TurnOnFaultTolerance(VirtualMachine v) {
            WriteToLog(v, "FaultTolerance mode VM detected, enabling FT now...", LOGLEVEL_TWO);
            if (v == null) {
                WriteToLog(v, "ERROR: VirtualMachine not valid (null)", LOGLEVEL_TWO);
                return false;
            }

            try {
                object[] results = WaitForValues(v,
                                      GetVimVcenter(v).CreateSecondaryVM_Task(
                                      VirtualMachine.GetMOref(v.Value), v.FaultToleranceSecondaryVmHost), null
                                      );

                if ((results != null) && (results.Length > 0)) {
                    if (results[0].Equals(TaskInfoState.success)) {
                        WriteToLog(v, SUCCESS, LOGLEVEL_TWO);
                        return true;
                    }
                }

                WriteToLog(v, "ERROR: Failed to enable FT", LOGLEVEL_TWO);
                eLog.Add(v, EventLogger.SOURCE_COM_ERR, "Failed to enable FT for the backup period. Skipped.");
            }
            catch (Exception e) {
                WriteToLog(v, "WARNING: Failed to enable FT: " + e.ToString(), LOGLEVEL_THREE);
                eLog.Add(v, EventLogger.SOURCE_COM_ERR, "Failed to enable FT");
            }
            return false;
        }

        /// <summary>
        /// Overload that searches the VM's own directory and logs under that same VM.
        /// </summary>
        protected Hashtable FetchVmsnFilesVcenter(VirtualMachine v, Hashtable skipKnownFiles) {
            return this.FetchVmsnFilesVcenter(v, v, skipKnownFiles);
        }

        /// <summary>
        /// Lists the .vmsn files in the directory that holds vToSearchFor's vmx and returns them as
        /// hashtable keys with empty values, leaving out any path already in skipKnownFiles. It
        /// first finds the VM datastore whose name matches the vmx path and refreshes it, with up
        /// to three attempts and an 8 s pause after an exception. Then it reads the datastore's
        /// browser and searches. Null means the datastore, browser or search could not be reached.
        /// A search task that does not succeed gives an empty table.
        /// </summary>
        protected Hashtable FetchVmsnFilesVcenter(VirtualMachine vLog, VirtualMachine vToSearchFor, Hashtable skipKnownFiles) {


            WriteToLog(vLog, "Fetching vmsn files...", LOGLEVEL_TWO);

            Hashtable returnedFiles = new Hashtable();
            ManagedObjectReference befMor = null;
            int attempt = 0;
            while (attempt < 3) {
                attempt++;
                try {
                    ManagedObjectReference[] dses = (ManagedObjectReference[])GetProperties(vLog, VirtualMachine.GetMOref(vToSearchFor.Value), new string[] { "datastore" }, null)[0];

                    foreach (ManagedObjectReference dser in dses) {
                        // The datastore is chosen by comparing each name with the datastore part
                        // that FindDatastoreName extracts from the vmx path.
                        if (GetProperties(vLog, dser, new string[] { "name" }, null)[0].ToString() == FindDatastoreName(vToSearchFor.Config.files.vmPathName)) {
                            befMor = dser;
                            try {
                                GetVimVcenter(vLog).RefreshDatastore(dser);
                            }
                            catch {
                                WriteToLog(vLog, "WARNING: Failed to refresh datastore", LOGLEVEL_TWO);
                            }
                            break;
                        }
                    }
                }
                catch (Exception e) {
                    WriteToLog(vLog, "ERROR: FetchVmdkFilesTarget: Failed to fetch datastores: " + e.ToString(), LOGLEVEL_THREE);
                    Thread.Sleep(8000);
                    WriteToLog(vLog, "Retry...", LOGLEVEL_THREE);
                }
                if (befMor != null) {
                    break;
                }
                WriteToLog(vLog, "ERROR: Failed to fetch datastore browser, failed to fetch vmsn files.", LOGLEVEL_TWO);

                if (attempt > 2) {
                    return null;
                }
            }

            // befMor is reused: it first holds the datastore and is then replaced by that
            // datastore's browser reference.
            befMor = (ManagedObjectReference)GetProperties(vLog, befMor, new string[] { "browser" }, null)[0];

            if (befMor == null) {
                WriteToLog(vLog, "ERROR: Failed to fetch datastore browser, failed to fetch vmsn files.", LOGLEVEL_TWO);
                return null;
            }

            try {

               
                WriteToLog(vLog, "Fetching vmsn files: " + befMor.Value + " " + befMor.type, LOGLEVEL_TWO);

                FileQueryFlags tmpFileQueryFlags = new FileQueryFlags();
                tmpFileQueryFlags.fileSize = true;
                tmpFileQueryFlags.fileType = true;
                tmpFileQueryFlags.modification = false;
                tmpFileQueryFlags.fileOwner = false;
                tmpFileQueryFlags.fileOwnerSpecified = true;

                HostDatastoreBrowserSearchSpec tmpSpec = new HostDatastoreBrowserSearchSpec();
                tmpSpec.searchCaseInsensitive = false;
                tmpSpec.searchCaseInsensitiveSpecified = true;
                tmpSpec.sortFoldersFirst = true;
                tmpSpec.sortFoldersFirstSpecified = true;
                tmpSpec.details = tmpFileQueryFlags;
                tmpSpec.matchPattern = new string[] { "*.vmsn" };

                // The search directory is vmPathName up to and including its last slash: [ds1]
                // vm1/vm1.vmx gives [ds1] vm1/.
                WriteToLog(vLog, "Browsing: " + vToSearchFor.Config.files.vmPathName.Substring(0, vToSearchFor.Config.files.vmPathName.LastIndexOf("/") + 1), LOGLEVEL_TWO);

                object[] results = WaitForValues(vLog, GetVimVcenter(vLog).SearchDatastore_Task(
                                                         befMor,
                                                         vToSearchFor.Config.files.vmPathName.Substring(0, (vToSearchFor.Config.files.vmPathName.LastIndexOf("/") + 1)),
                                                         tmpSpec),
                                                         null);

                WriteToLog(vLog, "Finished: " + results + " " + vToSearchFor.Config.files.vmPathName.Substring(0, (vToSearchFor.Config.files.vmPathName.LastIndexOf("/") + 1)), LOGLEVEL_THREE);

                if (results[0].Equals(TaskInfoState.success)) {
                    HostDatastoreBrowserSearchResults hdbsr = (HostDatastoreBrowserSearchResults)results[2];

                    if ((hdbsr.file == null) || (hdbsr.file.Length < 1)) {
                        return returnedFiles;
                    }

                    // skipKnownFiles lets callers ask only for files that are new since an earlier
                    // listing; a null table returns every file found.
                    foreach (FileInfo sndFi in hdbsr.file) {
                        WriteToLog(vLog, "Fetch vmsn: " + sndFi.path, LOGLEVEL_THREE);
                        if (skipKnownFiles == null) {
                            WriteToLog(vLog, "Matching vmsn file (empty): " + sndFi.path, LOGLEVEL_THREE);
                            returnedFiles.Add(sndFi.path, String.Empty);
                        }
                        else if (!skipKnownFiles.Contains(sndFi.path)) {
                            WriteToLog(vLog, "Matching vmsn file: " + sndFi.path, LOGLEVEL_THREE);
                            returnedFiles.Add(sndFi.path, String.Empty);
                        }
                    }
                    WriteToLog(vLog, SUCCESS, LOGLEVEL_TWO);
                }
            }
            catch (Exception e) {
                WriteToLog(vLog, "ERROR: FetchVmsnFiles failed (excp). ", LOGLEVEL_TWO);
                WriteToLog(vLog, e.ToString(), LOGLEVEL_THREE);
                return null;
            }
            return returnedFiles;
        }



        /// <summary>
        /// Removes the snapshot that FindLatestLVDRSnapshot picks among all snapshots carrying the
        /// fixed temporary name anywhere in the VM's snapshot tree, without removing its children.
        /// Nothing happens when the VM has no snapshot info or no such snapshot. A task that does
        /// not succeed is logged as a warning.
        /// </summary>
        protected void RemoveTempLVDRSnapshot(VirtualMachine lvdrVM)
        {
            if (lvdrVM != null)
            {
                VirtualMachineSnapshotTree latestLVDRSnapshot = null;
                List<VirtualMachineSnapshotTree> allLVDRSnapshotInTree = new List<VirtualMachineSnapshotTree>();

                if (lvdrVM.Snapshot != null)
                {
                    foreach (VirtualMachineSnapshotTree v in lvdrVM.Snapshot.rootSnapshotList)
                    {
                        allLVDRSnapshotInTree.AddRange(GetAllLVDRSnapshotsFromSubTree(v));
                    }
                    latestLVDRSnapshot = FindLatestLVDRSnapshot(allLVDRSnapshotInTree);
                }

                if ((latestLVDRSnapshot != null) && (latestLVDRSnapshot.name.Equals("Local DS-VDR Snapshot")))
                {
                    ManagedObjectReference mmTask = GetVimVcenter(lvdrVM).RemoveSnapshot_Task(latestLVDRSnapshot.snapshot,
                        false, false, false);

                    if (mmTask != null)
                    {
                        object[] results = WaitForValuesVC(lvdrVM, mmTask);
                        if ((results == null) || (results.Length == 0) || (!results[0].Equals(TaskInfoState.success)))
                        {
                            try
                            {
                                WriteToLog(lvdrVM, "ERROR: Returned from vCenter when cleaning up temporary snapshot: " + ((LocalizedMethodFault)results[1]).localizedMessage, EventLogEntryType.Warning, 17, true);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every snapshot with the fixed name in this subtree, children first, so a node
        /// comes after all of its matching descendants.
        /// </summary>
        private List<VirtualMachineSnapshotTree> GetAllLVDRSnapshotsFromSubTree(VirtualMachineSnapshotTree t)
        {
            List<VirtualMachineSnapshotTree> listToReturn = new List<VirtualMachineSnapshotTree>();
            if (t.childSnapshotList != null)
            {
                foreach (VirtualMachineSnapshotTree v in t.childSnapshotList)
                {
                    listToReturn.AddRange(GetAllLVDRSnapshotsFromSubTree(v));
                }
            }
            if (t.name.Equals("Local DS-VDR Snapshot"))
            {
                listToReturn.Add(t);
            }
            return listToReturn;
        }

        /// <summary>
        /// Picks one snapshot from the list. The first entry is taken, and each later one replaces
        /// the current choice when its id or its creation time is greater than the current
        /// choice's. With A (id 3, 10:00) followed by B (id 4, 11:00), B is returned. An empty list
        /// gives null.
        /// </summary>
        private VirtualMachineSnapshotTree FindLatestLVDRSnapshot(List<VirtualMachineSnapshotTree> LVDRSnapshotList)
        {
            Int64 currentMaxSnapshotID = Int64.MinValue;
            DateTime currenMaxCreateTime = DateTime.MinValue;
            VirtualMachineSnapshotTree maxTimeSnapshotTree = null;
            
            foreach (VirtualMachineSnapshotTree v in LVDRSnapshotList)
            {
                if (v.name.Equals("Local DS-VDR Snapshot"))
                {
                    if (maxTimeSnapshotTree == null || v.id > currentMaxSnapshotID || v.createTime>currenMaxCreateTime)
                    {
                        currentMaxSnapshotID = v.id;
                        currenMaxCreateTime = v.createTime;
                        maxTimeSnapshotTree = v;
                    }
                }
            }
            return maxTimeSnapshotTree;
        }

        /// <summary>
        /// Reverts the VM to the same snapshot RemoveTempLVDRSnapshot would pick, running the
        /// revert on exportHost and passing bSuppressPowerOn for the power-on option. Success is
        /// logged at info level. A task that does not succeed, or an exception, is logged as a
        /// warning and the method returns.
        /// </summary>
        protected void RevertTargetToLastestLVDRSnapshot(VirtualMachine lvdrVM, HostSystem exportHost, bool bSuppressPowerOn)
        {
            if (lvdrVM != null)
            {
                VirtualMachineSnapshotTree latestLVDRSnapshot = null;
                List<VirtualMachineSnapshotTree> allLVDRSnapshotInTree = new List<VirtualMachineSnapshotTree>();



                if (lvdrVM.Snapshot != null)
                {
                    foreach (VirtualMachineSnapshotTree v in lvdrVM.Snapshot.rootSnapshotList)
                    {
                        allLVDRSnapshotInTree.AddRange(GetAllLVDRSnapshotsFromSubTree(v));
                    }
                    latestLVDRSnapshot = FindLatestLVDRSnapshot(allLVDRSnapshotInTree);
                }

                if ((latestLVDRSnapshot != null) && (latestLVDRSnapshot.name.Equals("Local DS-VDR Snapshot")))
                {
                    try
                    {
                        // exportHost must not be null: its Id is passed to HostSystem.GetMOref,
                        // and the exception a null host causes is handled by the catch below.
                        ManagedObjectReference mmTask = GetVimVcenter(lvdrVM).RevertToSnapshot_Task(latestLVDRSnapshot.snapshot,
                            HostSystem.GetMOref(exportHost.Id), bSuppressPowerOn, bSuppressPowerOn);

                        if (mmTask != null)
                        {
                            object[] results = WaitForValuesVC(lvdrVM, mmTask);
                            if ((results != null) && (results.Length > 0) && (results[0].Equals(TaskInfoState.success)))
                            {
                                WriteToLog(lvdrVM, "INFO: Target VM (" + lvdrVM.Name + ") is reverted to current snapshot \"Local DS - VDR Snapshot\"", LOGLEVEL_TWO);
                            }
                            else
                            {
                                try
                                {
                                    WriteToLog(lvdrVM, "ERROR: Returned from vCenter when reverting to current snapshot: " + ((LocalizedMethodFault)results[1]).localizedMessage, EventLogEntryType.Warning, 17, true);
                                    return;
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        WriteToLog(lvdrVM, "ERROR: Cannot revert to latest LVDR snapshot: " + e.Message, EventLogEntryType.Warning, 17, true);
                    }
                }
            }
        }

    }
}
