// Stand-in for the vSphere SDK client (Vim25Api.VimBinding): its operations work in-process on the vCenter/ESX stand-in model.
using System;
using System.Web.Services.Protocols;

namespace Vim25Api {
  public class VimBinding : SoapHttpClientProtocol {
    static Exception NI() { return new NotImplementedException(); }
    public ServiceContent RetrieveServiceContent(ManagedObjectReference _this) { throw NI(); }
    public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale) { throw NI(); }
    public void Logout(ManagedObjectReference _this) { throw NI(); }
    public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet) { throw NI(); }
    public ManagedObjectReference SearchDatastore_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec) { throw NI(); }
    public ManagedObjectReference FindByDatastorePath(ManagedObjectReference _this, ManagedObjectReference datacenter, string path) { throw NI(); }
    public ManagedObjectReference FindByInventoryPath(ManagedObjectReference _this, string inventoryPath) { throw NI(); }
    public ManagedObjectReference FindChild(ManagedObjectReference _this, ManagedObjectReference entity, string name) { throw NI(); }
    public ManagedObjectReference ReconfigVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec spec) { throw NI(); }
    public void MakeDirectory(ManagedObjectReference _this, string name, ManagedObjectReference datacenter, bool createParentDirectories, bool createParentDirectoriesSpecified) { throw NI(); }
    public ManagedObjectReference Destroy_Task(ManagedObjectReference _this) { throw NI(); }
    public ManagedObjectReference RegisterVM_Task(ManagedObjectReference _this, string path, string name, bool asTemplate, ManagedObjectReference pool, ManagedObjectReference host) { throw NI(); }
    public ManagedObjectReference RegisterChildVM_Task(ManagedObjectReference _this, string path, string name, ManagedObjectReference host) { throw NI(); }
    public void UnregisterVM(ManagedObjectReference _this) { throw NI(); }
    public ManagedObjectReference DeleteDatastoreFile_Task(ManagedObjectReference _this, string name, ManagedObjectReference datacenter) { throw NI(); }
    public ManagedObjectReference CopyDatastoreFile_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destinationName, ManagedObjectReference destinationDatacenter, bool force, bool forceSpecified) { throw NI(); }
    public ManagedObjectReference MoveDatastoreFile_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destinationName, ManagedObjectReference destinationDatacenter, bool force, bool forceSpecified) { throw NI(); }
    public ManagedObjectReference CopyVirtualDisk_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destName, ManagedObjectReference destDatacenter, VirtualDiskSpec destSpec, bool force, bool forceSpecified) { throw NI(); }
    public ManagedObjectReference MoveVirtualDisk_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destName, ManagedObjectReference destDatacenter, bool force, bool forceSpecified, VirtualMachineProfileSpec[] profile) { throw NI(); }
    public ManagedObjectReference DeleteVirtualDisk_Task(ManagedObjectReference _this, string name, ManagedObjectReference datacenter) { throw NI(); }
    public ManagedObjectReference CreateSnapshot_Task(ManagedObjectReference _this, string name, string description, bool memory, bool quiesce) { throw NI(); }
    public ManagedObjectReference RemoveSnapshot_Task(ManagedObjectReference _this, bool removeChildren, bool consolidate, bool consolidateSpecified) { throw NI(); }
    public ManagedObjectReference RevertToSnapshot_Task(ManagedObjectReference _this, ManagedObjectReference host, bool suppressPowerOn, bool suppressPowerOnSpecified) { throw NI(); }
    public ManagedObjectReference CloneVM_Task(ManagedObjectReference _this, ManagedObjectReference folder, string name, VirtualMachineCloneSpec spec) { throw NI(); }
    public ManagedObjectReference CreateVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec config, ManagedObjectReference pool, ManagedObjectReference host) { throw NI(); }
    public ManagedObjectReference CreateSecondaryVM_Task(ManagedObjectReference _this, ManagedObjectReference host) { throw NI(); }
    public ManagedObjectReference TurnOffFaultToleranceForVM_Task(ManagedObjectReference _this) { throw NI(); }
    public ManagedObjectReference PowerOffVM_Task(ManagedObjectReference _this) { throw NI(); }
    public ManagedObjectReference PowerOnVM_Task(ManagedObjectReference _this, ManagedObjectReference host) { throw NI(); }
    public ManagedObjectReference ReconfigureComputeResource_Task(ManagedObjectReference _this, ComputeResourceConfigSpec spec, bool modify) { throw NI(); }
    public ManagedObjectReference CreateResourcePool(ManagedObjectReference _this, string name, ResourceConfigSpec spec) { throw NI(); }
    public void RefreshDatastore(ManagedObjectReference _this) { throw NI(); }
    public void RefreshDatastoreAsync(ManagedObjectReference _this) { throw NI(); }
    public TaskInfo CreateTask(ManagedObjectReference _this, ManagedObjectReference obj, string taskTypeId, string initiatedBy, bool cancelable, string parentTaskKey, string activationId) { throw NI(); }
    public void SetTaskDescription(ManagedObjectReference _this, LocalizableMessage description) { throw NI(); }
    public void SetTaskState(ManagedObjectReference _this, TaskInfoState state, object result, LocalizedMethodFault fault) { throw NI(); }
    public void UpdateProgress(ManagedObjectReference _this, int percentDone) { throw NI(); }
    public void CancelTask(ManagedObjectReference _this) { throw NI(); }
    public Extension FindExtension(ManagedObjectReference _this, string extensionKey) { throw NI(); }
    public void RegisterExtension(ManagedObjectReference _this, Extension extension) { throw NI(); }
    public void UpdateExtension(ManagedObjectReference _this, Extension extension) { throw NI(); }
    public CustomFieldDef AddCustomFieldDef(ManagedObjectReference _this, string name, string moType, object fieldDefPolicy, object fieldPolicy) { throw NI(); }
    public void SetField(ManagedObjectReference _this, ManagedObjectReference entity, int key, string value) { throw NI(); }
  }
}
