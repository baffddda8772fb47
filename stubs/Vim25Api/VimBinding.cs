// Stand-in for the vSphere SDK client (Vim25Api.VimBinding): each operation runs in-process on the vCenter/ESX stand-in
// (Inventory) named by the binding's Url, with the session cookie that Login put in its CookieContainer.
using System;
using System.Runtime.CompilerServices;
using System.Web.Services.Protocols;

namespace Vim25Api {
  [System.Web.Services.WebServiceBinding(Name = "VimBinding", Namespace = "urn:vim25")]
  public class VimBinding : SoapHttpClientProtocol {
    T Do<T>(ManagedObjectReference _this, string type, Func<Mo, T> f, bool session = true) {
      var s = Inventory.ServerAt(Url);
      lock (Inventory.L) {
        if (session) Inventory.Session(this, s);
        return f(Inventory.Get(_this, type));
      }
    }

    void Run(ManagedObjectReference _this, string type, Action<Mo> a) { Do<object>(_this, type, o => { a(o); return null; }); }

    ManagedObjectReference Task(ManagedObjectReference _this, string type, Func<Mo, object> f, [CallerMemberName] string op = null) {
      return Do(_this, type, o => Inventory.Task(o.Ref, op, () => f(o)));
    }

    static Mo Opt(ManagedObjectReference r, string type) { return r == null ? null : Inventory.Get(r, type); }

    static TaskInfo Open(Mo t) {
      var i = (TaskInfo)t["info"];
      if (i.state == TaskInfoState.success || i.state == TaskInfoState.error) throw Inventory.Fault("The operation is not allowed in the current state.");
      return i;
    }

    public ServiceContent RetrieveServiceContent(ManagedObjectReference _this) {
      var s = Inventory.ServerAt(Url);
      lock (Inventory.L) return Inventory.Content(s);
    }

    /// <summary>
    /// locale is ignored in this stub; vSphere's Login uses it to set the locale of the new
    /// session.
    /// </summary>
    public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale) {
      return Do(_this, "SessionManager", o => Inventory.Login(this, Inventory.ServerAt(Url), userName, password), false);
    }

    public void Logout(ManagedObjectReference _this) {
      Run(_this, "SessionManager", o => Inventory.Logout(Inventory.Session(this, Inventory.ServerAt(Url))));
    }

    public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, PropertyFilterSpec[] specSet) {
      return Do(_this, "PropertyCollector", o => Inventory.Retrieve(specSet));
    }

    public ManagedObjectReference SearchDatastore_Task(ManagedObjectReference _this, string datastorePath, HostDatastoreBrowserSearchSpec searchSpec) {
      return Task(_this, "HostDatastoreBrowser", o => Inventory.Search(datastorePath, searchSpec));
    }

    /// <summary>
    /// The datacenter argument is ignored here, while vSphere resolves the datastore path within
    /// that datacenter.
    /// </summary>
    public ManagedObjectReference FindByDatastorePath(ManagedObjectReference _this, ManagedObjectReference datacenter, string path) {
      return Do(_this, "SearchIndex", o => Inventory.FindVm(path));
    }

    public ManagedObjectReference FindByInventoryPath(ManagedObjectReference _this, string inventoryPath) {
      return Do(_this, "SearchIndex", o => Inventory.FindByPath(inventoryPath));
    }

    public ManagedObjectReference FindChild(ManagedObjectReference _this, ManagedObjectReference entity, string name) {
      return Do(_this, "SearchIndex", o => Inventory.FindChild(Inventory.Get(entity), name));
    }

    public ManagedObjectReference ReconfigVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec spec) {
      return Task(_this, "VirtualMachine", o => Inventory.Reconfig(o, spec));
    }

    public void MakeDirectory(ManagedObjectReference _this, string name, ManagedObjectReference datacenter, bool createParentDirectories, bool createParentDirectoriesSpecified) {
      Run(_this, "FileManager", o => Inventory.MakeDirectory(name, createParentDirectories && createParentDirectoriesSpecified));
    }

    public ManagedObjectReference Destroy_Task(ManagedObjectReference _this) {
      return Task(_this, "ManagedEntity", Inventory.Destroy);
    }

    public ManagedObjectReference RegisterVM_Task(ManagedObjectReference _this, string path, string name, bool asTemplate, ManagedObjectReference pool, ManagedObjectReference host) {
      return Task(_this, "Folder", o => Inventory.Register(path, name, o, Opt(pool, "ResourcePool"), Opt(host, "HostSystem"), asTemplate).Ref);
    }

    public ManagedObjectReference RegisterChildVM_Task(ManagedObjectReference _this, string path, string name, ManagedObjectReference host) {
      return Task(_this, "VirtualApp", o => Inventory.Register(path, name, null, o, Opt(host, "HostSystem")).Ref);
    }

    public void UnregisterVM(ManagedObjectReference _this) {
      Run(_this, "VirtualMachine", Inventory.Unregister);
    }

    public ManagedObjectReference DeleteDatastoreFile_Task(ManagedObjectReference _this, string name, ManagedObjectReference datacenter) {
      return Task(_this, "FileManager", o => { Inventory.Delete(name); return null; });
    }

    public ManagedObjectReference CopyDatastoreFile_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destinationName, ManagedObjectReference destinationDatacenter, bool force, bool forceSpecified) {
      return Task(_this, "FileManager", o => Inventory.CopyFiles(sourceName, destinationName, false, force && forceSpecified));
    }

    public ManagedObjectReference MoveDatastoreFile_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destinationName, ManagedObjectReference destinationDatacenter, bool force, bool forceSpecified) {
      return Task(_this, "FileManager", o => Inventory.CopyFiles(sourceName, destinationName, true, force && forceSpecified));
    }

    /// <summary>
    /// destSpec is ignored in this stub; vSphere uses it to set the disk type and adapter type of
    /// the copied disk.
    /// </summary>
    public ManagedObjectReference CopyVirtualDisk_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destName, ManagedObjectReference destDatacenter, VirtualDiskSpec destSpec, bool force, bool forceSpecified) {
      return Task(_this, "VirtualDiskManager", o => Inventory.CopyDisk(sourceName, destName, force && forceSpecified));
    }

    public ManagedObjectReference MoveVirtualDisk_Task(ManagedObjectReference _this, string sourceName, ManagedObjectReference sourceDatacenter, string destName, ManagedObjectReference destDatacenter, bool force, bool forceSpecified, VirtualMachineProfileSpec[] profile) {
      return Task(_this, "VirtualDiskManager", o => Inventory.CopyFiles(sourceName, destName, true, force && forceSpecified));
    }

    public ManagedObjectReference DeleteVirtualDisk_Task(ManagedObjectReference _this, string name, ManagedObjectReference datacenter) {
      return Task(_this, "VirtualDiskManager", o => Inventory.DeleteDisk(name));
    }

    /// <summary>
    /// quiesce is ignored in this stub; vSphere uses it to have VMware Tools quiesce the guest's
    /// file system before the snapshot is taken.
    /// </summary>
    public ManagedObjectReference CreateSnapshot_Task(ManagedObjectReference _this, string name, string description, bool memory, bool quiesce) {
      return Task(_this, "VirtualMachine", o => Inventory.Snapshot(o, name, description, memory));
    }

    public ManagedObjectReference RemoveSnapshot_Task(ManagedObjectReference _this, bool removeChildren, bool consolidate, bool consolidateSpecified) {
      return Task(_this, "VirtualMachineSnapshot", o => Inventory.RemoveSnapshot(o, removeChildren));
    }

    public ManagedObjectReference RevertToSnapshot_Task(ManagedObjectReference _this, ManagedObjectReference host, bool suppressPowerOn, bool suppressPowerOnSpecified) {
      return Task(_this, "VirtualMachineSnapshot", o => Inventory.Revert(o, suppressPowerOn && suppressPowerOnSpecified));
    }

    public ManagedObjectReference CloneVM_Task(ManagedObjectReference _this, ManagedObjectReference folder, string name, VirtualMachineCloneSpec spec) {
      return Task(_this, "VirtualMachine", o => Inventory.CloneVm(o, Inventory.Get(folder, "Folder"), name, spec));
    }

    public ManagedObjectReference CreateVM_Task(ManagedObjectReference _this, VirtualMachineConfigSpec config, ManagedObjectReference pool, ManagedObjectReference host) {
      return Task(_this, "Folder", o => Inventory.CreateVm(o, config, Inventory.Get(pool, "ResourcePool"), Opt(host, "HostSystem")).Ref);
    }

    public ManagedObjectReference CreateSecondaryVM_Task(ManagedObjectReference _this, ManagedObjectReference host) {
      return Task(_this, "VirtualMachine", o => Inventory.Secondary(o, host));
    }

    public ManagedObjectReference TurnOffFaultToleranceForVM_Task(ManagedObjectReference _this) {
      return Task(_this, "VirtualMachine", Inventory.FtOff);
    }

    public ManagedObjectReference PowerOffVM_Task(ManagedObjectReference _this) {
      return Task(_this, "VirtualMachine", o => Inventory.Power(o, false, null));
    }

    public ManagedObjectReference PowerOnVM_Task(ManagedObjectReference _this, ManagedObjectReference host) {
      return Task(_this, "VirtualMachine", o => Inventory.Power(o, true, host));
    }

    public ManagedObjectReference ReconfigureComputeResource_Task(ManagedObjectReference _this, ComputeResourceConfigSpec spec, bool modify) {
      return Task(_this, "ComputeResource", o => Inventory.Drs(o, spec, modify));
    }

    public ManagedObjectReference CreateResourcePool(ManagedObjectReference _this, string name, ResourceConfigSpec spec) {
      return Do(_this, "ResourcePool", o => Inventory.Pool(o, "ResourcePool", name, spec, null).Ref);
    }

    public ManagedObjectReference CreateVApp(ManagedObjectReference _this, string name, ResourceConfigSpec resSpec, VAppConfigSpec configSpec, ManagedObjectReference vmFolder) {
      return Do(_this, "ResourcePool", o => Inventory.Pool(o, "VirtualApp", name, resSpec, Inventory.Get(vmFolder, "Folder")).Ref);
    }

    public ManagedObjectReference CreateFolder(ManagedObjectReference _this, string name) {
      return Do(_this, "Folder", o => Inventory.Child(o, "Folder", name).Ref);
    }

    /// <summary>
    /// Only checks the session and the object type here; vSphere's RefreshDatastore refreshes the
    /// datastore's free space and capacity values.
    /// </summary>
    public void RefreshDatastore(ManagedObjectReference _this) {
      Run(_this, "Datastore", o => { });
    }

    /// <summary>
    /// Runs synchronously in this stub; vSphere's RefreshDatastoreAsync returns at once and does
    /// the refresh in the background.
    /// </summary>
    public void RefreshDatastoreAsync(ManagedObjectReference _this) {
      RefreshDatastore(_this);
    }

    public TaskInfo CreateTask(ManagedObjectReference _this, ManagedObjectReference obj, string taskTypeId, string initiatedBy, bool cancelable, string parentTaskKey, string activationId) {
      return Do(_this, "TaskManager", o => Inventory.CreateTask(Inventory.Get(obj).Ref, taskTypeId, cancelable));
    }

    public void SetTaskDescription(ManagedObjectReference _this, LocalizableMessage description) {
      Run(_this, "Task", o => ((TaskInfo)o["info"]).description = Inventory.Clone(description));
    }

    public void SetTaskState(ManagedObjectReference _this, TaskInfoState state, object result, LocalizedMethodFault fault) {
      Run(_this, "Task", o => {
        var i = Open(o);
        i.state = state;
        i.result = Inventory.Clone(result);
        i.error = Inventory.Clone(fault);
      });
    }

    public void UpdateProgress(ManagedObjectReference _this, int percentDone) {
      Run(_this, "Task", o => {
        var i = Open(o);
        if (i.state != TaskInfoState.running) throw Inventory.Fault("The operation is not allowed in the current state.");
        i.progress = percentDone;
      });
    }

    public void CancelTask(ManagedObjectReference _this) {
      Run(_this, "Task", o => {
        var i = Open(o);
        if (!i.cancelable) throw Inventory.Fault("The operation is not allowed in the current state.");
        i.cancelled = true;
      });
    }

    public Extension FindExtension(ManagedObjectReference _this, string extensionKey) {
      return Do(_this, "ExtensionManager", o => Inventory.Exts.ContainsKey(extensionKey) ? Inventory.Clone(Inventory.Exts[extensionKey]) : null);
    }

    public void RegisterExtension(ManagedObjectReference _this, Extension extension) {
      Run(_this, "ExtensionManager", o => {
        if (Inventory.Exts.ContainsKey(extension.key)) throw Inventory.Fault("A specified parameter was not correct: extension.key");
        Inventory.Exts[extension.key] = Inventory.Clone(extension);
      });
    }

    public void UpdateExtension(ManagedObjectReference _this, Extension extension) {
      Run(_this, "ExtensionManager", o => {
        if (!Inventory.Exts.ContainsKey(extension.key)) throw Inventory.Fault("The object or item referred to could not be found.");
        Inventory.Exts[extension.key] = Inventory.Clone(extension);
      });
    }

    public CustomFieldDef AddCustomFieldDef(ManagedObjectReference _this, string name, string moType, object fieldDefPolicy, object fieldPolicy) {
      return Do(_this, "CustomFieldsManager", o => Inventory.CustomField(name, moType));
    }

    public void SetField(ManagedObjectReference _this, ManagedObjectReference entity, int key, string value) {
      Run(_this, "CustomFieldsManager", o => Inventory.SetField(Inventory.Get(entity), key, value));
    }
  }
}
