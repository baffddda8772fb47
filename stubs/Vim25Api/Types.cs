// Stand-in for the vSphere SDK client (Vim25Api): the SDK data types, with only the members the project uses.
using System;

namespace Vim25Api {
  [Serializable] public class ManagedObjectReference { public string type; public string Value; }
  [Serializable] public class DynamicProperty { public string name; public object val; }
  /// <summary>
  /// ObjectContent and the other data types here have no base class, unlike the SDK, where most
  /// data objects derive from the common DynamicData type.
  /// </summary>
  [Serializable] public class ObjectContent { public ManagedObjectReference obj; public DynamicProperty[] propSet; }
  [Serializable] public class SelectionSpec { public string name; }
  [Serializable] public class TraversalSpec : SelectionSpec { public string type, path; public bool skip; public SelectionSpec[] selectSet; }
  [Serializable] public class ObjectSpec { public ManagedObjectReference obj; public bool skip; public SelectionSpec[] selectSet; }
  [Serializable] public class PropertySpec { public string type; public bool all, allSpecified; public string[] pathSet; }
  [Serializable] public class PropertyFilterSpec { public PropertySpec[] propSet; public ObjectSpec[] objectSet; }
  [Serializable] public class AboutInfo { public string name, fullName, version, apiType, apiVersion; }
  [Serializable] public class ServiceContent {
    public AboutInfo about;
    public ManagedObjectReference rootFolder, propertyCollector, searchIndex, sessionManager, taskManager, extensionManager, fileManager, virtualDiskManager, customFieldsManager;
  }
  [Serializable] public class UserSession { public string key, userName; }

  public enum TaskInfoState { queued, running, success, error }
  [Serializable] public class TaskInfo {
    public string key, name, descriptionId; public ManagedObjectReference task, entity; public TaskInfoState state; public bool cancelled, cancelable;
    public LocalizedMethodFault error; public object result; public int progress; public LocalizableMessage description;
  }
  [Serializable] public class LocalizedMethodFault { public MethodFault fault; public string localizedMessage; }
  [Serializable] public class MethodFault { public LocalizedMethodFault faultCause; public LocalizableMessage[] faultMessage; }
  [Serializable] public class LocalizableMessage { public string key, message; }

  [Serializable] public class VirtualMachineConfigInfo {
    public bool changeTrackingEnabled, changeTrackingEnabledSpecified, template; public string uuid, version, name, guestId, guestFullName, annotation;
    public VirtualMachineConfigInfoDatastoreUrlPair[] datastoreUrl; public OptionValue[] extraConfig; public VirtualMachineFileInfo files;
    public FaultToleranceConfigInfo ftInfo; public VirtualHardware hardware;
  }
  [Serializable] public class VirtualMachineConfigInfoDatastoreUrlPair { public string name, url; }
  [Serializable] public class VirtualHardware { public VirtualDevice[] device; public int memoryMB, numCPU; }
  [Serializable] public class VirtualMachineFileInfo { public string vmPathName, snapshotDirectory; }
  [Serializable] public class OptionValue { public string key; public object value; }
  [Serializable] public class FaultToleranceConfigInfo { public int role; }
  [Serializable] public class FaultTolerancePrimaryConfigInfo : FaultToleranceConfigInfo { public ManagedObjectReference[] secondaries; }
  public enum VirtualMachineConnectionState { connected, disconnected, orphaned, inaccessible, invalid }
  public enum VirtualMachinePowerState { poweredOff, poweredOn, suspended }
  [Serializable] public class VirtualMachineRuntimeInfo {
    public VirtualMachineConnectionState connectionState; public ManagedObjectReference host; public VirtualMachinePowerState powerState;
    public DateTime bootTime; public bool bootTimeSpecified;
  }
  public enum VirtualMachineToolsStatus { toolsNotInstalled, toolsNotRunning, toolsOld, toolsOk }
  [Serializable] public class GuestInfo { public VirtualMachineToolsStatus toolsStatus; public string toolsVersion, guestFullName, ipAddress; }
  /// <summary>
  /// VirtualMachineSummary has no members in this stub, unlike the SDK type, which carries the
  /// machine's runtime, guest, config and quick-stats data.
  /// </summary>
  [Serializable] public class VirtualMachineSummary { }
  [Serializable] public class VirtualMachineFileLayout { public VirtualMachineFileLayoutDiskLayout[] disk; public VirtualMachineFileLayoutSnapshotLayout[] snapshot; }
  [Serializable] public class VirtualMachineFileLayoutDiskLayout { public int key; public string[] diskFile; }
  [Serializable] public class VirtualMachineFileLayoutSnapshotLayout { public ManagedObjectReference key; public string[] snapshotFile; }
  [Serializable] public class VirtualMachineSnapshotInfo { public ManagedObjectReference currentSnapshot; public VirtualMachineSnapshotTree[] rootSnapshotList; }
  [Serializable] public class VirtualMachineSnapshotTree {
    public ManagedObjectReference snapshot, vm; public int id; public string name, description; public DateTime createTime;
    public VirtualMachineSnapshotTree[] childSnapshotList;
  }
  [Serializable] public class DiskChangeInfo { public long startOffset, length; public DiskChangeExtent[] changedArea; }
  [Serializable] public class DiskChangeExtent { public long start, length; }

  [Serializable] public class VirtualMachineConfigSpec {
    public string annotation, name, guestId, version; public bool changeTrackingEnabled, changeTrackingEnabledSpecified; public VirtualDeviceConfigSpec[] deviceChange;
    public OptionValue[] extraConfig; public VirtualMachineFileInfo files; public long memoryMB; public bool memoryMBSpecified; public int numCPUs; public bool numCPUsSpecified;
  }
  public enum VirtualDeviceConfigSpecOperation { add, remove, edit }
  public enum VirtualDeviceConfigSpecFileOperation { create, destroy, replace }
  [Serializable] public class VirtualDeviceConfigSpec {
    public VirtualDeviceConfigSpecOperation operation; public bool operationSpecified; public VirtualDeviceConfigSpecFileOperation fileOperation; public bool fileOperationSpecified;
    public VirtualDevice device;
  }
  [Serializable] public class VirtualMachineCloneSpec { public VirtualMachineRelocateSpec location; public bool powerOn, template; }
  [Serializable] public class VirtualMachineRelocateSpec { public ManagedObjectReference datastore, pool, host; }
  [Serializable] public class VirtualDiskSpec { public string diskType, adapterType; }
  [Serializable] public class ResourceConfigSpec { public ResourceAllocationInfo cpuAllocation, memoryAllocation; }
  [Serializable] public class ResourceAllocationInfo {
    public long reservation; public bool reservationSpecified, expandableReservation, expandableReservationSpecified; public long limit; public bool limitSpecified; public SharesInfo shares;
  }
  [Serializable] public class SharesInfo { public int shares; public SharesLevel level; }
  public enum SharesLevel { low, normal, high, custom }
  /// <summary>
  /// ComputeResourceConfigSpec is empty here, unlike the SDK type, which has its own settings such
  /// as the swap-file placement, so ClusterConfigSpecEx gets only DRS per-machine entries from it.
  /// </summary>
  [Serializable] public class ComputeResourceConfigSpec { }
  [Serializable] public class ClusterConfigSpecEx : ComputeResourceConfigSpec { public ClusterDrsVmConfigSpec[] drsVmConfigSpec; }
  [Serializable] public class ClusterDrsVmConfigSpec { public ClusterDrsVmConfigInfo info; }
  [Serializable] public class ClusterDrsVmConfigInfo { public ManagedObjectReference key; public bool enabled, enabledSpecified; public DrsBehavior behavior; }
  public enum DrsBehavior { Manual, PartiallyAutomated, FullyAutomated }
  [Serializable] public class ClusterConfigInfoEx { public ClusterDrsConfigInfo drsConfig; public ClusterDrsVmConfigInfo[] drsVmConfig; }
  [Serializable] public class ClusterDrsConfigInfo { public bool enabled, enabledSpecified; }
  [Serializable] public class VirtualMachineProfileSpec { }

  [Serializable] public class VirtualDevice {
    public int key; public Description deviceInfo; public VirtualDeviceBackingInfo backing; public VirtualDeviceConnectInfo connectable;
    public int controllerKey; public bool controllerKeySpecified; public int unitNumber; public bool unitNumberSpecified;
  }
  [Serializable] public class VirtualController : VirtualDevice { public int busNumber; }
  [Serializable] public class VirtualSCSIController : VirtualController { public VirtualSCSISharing sharedBus; }
  [Serializable] public class VirtualLsiLogicController : VirtualSCSIController { }
  [Serializable] public class VirtualIDEController : VirtualController { }
  [Serializable] public class VirtualSATAController : VirtualController { }
  [Serializable] public class VirtualAHCIController : VirtualSATAController { }
  public enum VirtualSCSISharing { noSharing, physicalSharing, virtualSharing }
  [Serializable] public class VirtualDisk : VirtualDevice { public long capacityInKB; }
  [Serializable] public class VirtualCdrom : VirtualDevice { }
  [Serializable] public class VirtualEthernetCard : VirtualDevice { public string addressType; }
  [Serializable] public class VirtualPCNet32 : VirtualEthernetCard { }
  [Serializable] public class Description { public string label, summary; }
  [Serializable] public class VirtualDeviceConnectInfo { public bool startConnected, connected; }
  /// <summary>
  /// VirtualDeviceBackingInfo is an empty base here, so only the backing subclasses below add
  /// members.
  /// </summary>
  [Serializable] public class VirtualDeviceBackingInfo { }
  [Serializable] public class VirtualDeviceFileBackingInfo : VirtualDeviceBackingInfo { public string fileName; public ManagedObjectReference datastore; }
  [Serializable] public class VirtualDiskFlatVer2BackingInfo : VirtualDeviceFileBackingInfo { public string diskMode, changeId; public bool thinProvisioned; }
  [Serializable] public class VirtualDiskRawDiskMappingVer1BackingInfo : VirtualDeviceFileBackingInfo { public string diskMode; }
  [Serializable] public class VirtualCdromIsoBackingInfo : VirtualDeviceFileBackingInfo { }
  [Serializable] public class VirtualDeviceDeviceBackingInfo : VirtualDeviceBackingInfo { public string deviceName; }
  [Serializable] public class VirtualEthernetCardNetworkBackingInfo : VirtualDeviceDeviceBackingInfo { }
  [Serializable] public class VirtualEthernetCardDistributedVirtualPortBackingInfo : VirtualDeviceBackingInfo { public DistributedVirtualSwitchPortConnection port; }
  [Serializable] public class DistributedVirtualSwitchPortConnection { public string portgroupKey, portKey; }
  [Serializable] public class DVPortgroupConfigInfo { public string key; }

  [Serializable] public class HostConfigInfo { public AboutInfo product; public HostNetworkInfo network; }
  [Serializable] public class HostNetworkInfo { public HostVirtualNic[] vnic; }
  [Serializable] public class HostVirtualNic { public string port; public HostVirtualNicSpec spec; }
  [Serializable] public class HostVirtualNicSpec { public HostIpConfig ip; }
  [Serializable] public class HostIpConfig { public string ipAddress; }
  public enum HostSystemConnectionState { connected, notResponding, disconnected }
  public enum HostSystemPowerState { poweredOn, poweredOff, standBy, unknown }
  [Serializable] public class HostRuntimeInfo { public HostSystemConnectionState connectionState; public HostSystemPowerState powerState; public bool inMaintenanceMode; }
  [Serializable] public class DatastoreInfo { public long freeSpace, maxFileSize; }
  [Serializable] public class DatastoreSummary { public string name, url; public long capacity, freeSpace; }
  [Serializable] public class DatastoreHostMount { public ManagedObjectReference key; }
  [Serializable] public class FileQuery { }
  [Serializable] public class FolderFileQuery : FileQuery { }
  [Serializable] public class FileQueryFlags { public bool fileType, fileSize, modification, fileOwner, fileOwnerSpecified; }
  [Serializable] public class HostDatastoreBrowserSearchSpec {
    public FileQuery[] query; public FileQueryFlags details; public string[] matchPattern; public bool searchCaseInsensitive, searchCaseInsensitiveSpecified, sortFoldersFirst, sortFoldersFirstSpecified;
  }
  [Serializable] public class HostDatastoreBrowserSearchResults { public FileInfo[] file; }
  [Serializable] public class FileInfo { public string path; public long fileSize; }

  [Serializable] public class Extension {
    public string key, version; public Description description; public ExtensionClientInfo[] client; public ExtensionTaskTypeInfo[] taskList;
    public ExtensionResourceInfo[] resourceList; public DateTime lastHeartbeatTime;
  }
  [Serializable] public class ExtensionClientInfo { public string company, type, version, url; public Description description; }
  [Serializable] public class ExtensionResourceInfo { public string locale, module; public KeyValue[] data; }
  [Serializable] public class ExtensionTaskTypeInfo { public string taskID; }
  [Serializable] public class KeyValue { public string key, value; }
  /// <summary>
  /// VAppConfigInfo, VAppConfigSpec and VirtualAppSummary are empty in this stub, unlike the SDK,
  /// where they describe vApp product, property and IP-assignment settings and the vApp's summary.
  /// </summary>
  [Serializable] public class VAppConfigInfo { }
  [Serializable] public class VAppConfigSpec { }
  [Serializable] public class VirtualAppSummary { }
  [Serializable] public class CustomFieldDef { public int key; public string name, managedObjectType; }
  [Serializable] public class CustomFieldValue { public int key; }
  [Serializable] public class CustomFieldStringValue : CustomFieldValue { public string value; }
}
