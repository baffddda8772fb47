namespace ConverterApi {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public partial class DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public partial class ManagedObjectReference {
        private string typeField;
        private string valueField;
        [XmlAttribute] public string type { get { return this.typeField; } set { this.typeField = value; } }
        [XmlText] public string Value { get { return this.valueField; } set { this.valueField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class MethodFault : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class LocalizedMethodFault : DynamicData {
        private MethodFault faultField;
        private string localizedMessageField;
        public MethodFault fault { get { return this.faultField; } set { this.faultField = value; } }
        public string localizedMessage { get { return this.localizedMessageField; } set { this.localizedMessageField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ObjectContent : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    [XmlInclude(typeof(OnceTaskScheduler))]
    [XmlInclude(typeof(AfterStartupTaskScheduler))]
    [XmlInclude(typeof(HourlyTaskScheduler))]
    public class TaskScheduler : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    [XmlInclude(typeof(DailyTaskScheduler))]
    public class HourlyTaskScheduler : TaskScheduler { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterAgentInternalLiveSourceComputerSpec))]
    public class ConverterAgentInternalSourceComputerSpec : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterServerJobAbstractConversionBasedJobSpec))]
    public class ConverterServerJobJobSpec : DynamicData {
        private string nameField;
        private string descriptionField;
        private System.DateTime firstRunField;
        private bool firstRunFieldSpecified;
        private bool startSuspendedField;
        private bool startSuspendedFieldSpecified;
        public string name { get { return this.nameField; } set { this.nameField = value; } }
        public string description { get { return this.descriptionField; } set { this.descriptionField = value; } }
        public System.DateTime firstRun { get { return this.firstRunField; } set { this.firstRunField = value; } }
        [XmlIgnore] public bool firstRunSpecified { get { return this.firstRunFieldSpecified; } set { this.firstRunFieldSpecified = value; } }
        public bool startSuspended { get { return this.startSuspendedField; } set { this.startSuspendedField = value; } }
        [XmlIgnore] public bool startSuspendedSpecified { get { return this.startSuspendedFieldSpecified; } set { this.startSuspendedFieldSpecified = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterServerConversionConversionJobSpec))]
    public class ConverterServerJobAbstractConversionBasedJobSpec : ConverterServerJobJobSpec {
        private ConverterComputerSpec sourceField;
        private ConverterConversionParams conversionParamsField;
        public ConverterComputerSpec source { get { return this.sourceField; } set { this.sourceField = value; } }
        public ConverterConversionParams conversionParams { get { return this.conversionParamsField; } set { this.conversionParamsField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterServerContent))]
    public class ConverterServiceContent : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterServerContent : ConverterServiceContent {
        private ManagedObjectReference sessionManagerField;
        private ManagedObjectReference queryManagerField;
        private ManagedObjectReference agentManagerField;
        private ManagedObjectReference conversionManagerField;
        private ManagedObjectReference taskManagerField;
        public ManagedObjectReference sessionManager { get { return this.sessionManagerField; } set { this.sessionManagerField = value; } }
        public ManagedObjectReference queryManager { get { return this.queryManagerField; } set { this.queryManagerField = value; } }
        public ManagedObjectReference agentManager { get { return this.agentManagerField; } set { this.agentManagerField = value; } }
        public ManagedObjectReference conversionManager { get { return this.conversionManagerField; } set { this.conversionManagerField = value; } }
        public ManagedObjectReference taskManager { get { return this.taskManagerField; } set { this.taskManagerField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterUserSession : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterComputerSpec : DynamicData {
        private ConverterComputerSpecComputerLocation locationField;
        public ConverterComputerSpecComputerLocation location { get { return this.locationField; } set { this.locationField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterComputerSpecLiveComputerLocation))]
    public class ConverterComputerSpecComputerLocation : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterComputerSpecLiveComputerLocation : ConverterComputerSpecComputerLocation {
        private string hostnameField;
        private string usernameField;
        private string passwordField;
        private string sslThumbprintField;
        private string osTypeField;
        public string hostname { get { return this.hostnameField; } set { this.hostnameField = value; } }
        public string username { get { return this.usernameField; } set { this.usernameField = value; } }
        public string password { get { return this.passwordField; } set { this.passwordField = value; } }
        public string sslThumbprint { get { return this.sslThumbprintField; } set { this.sslThumbprintField = value; } }
        public string osType { get { return this.osTypeField; } set { this.osTypeField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVimConnectionSpec : DynamicData {
        private string hostnameField;
        private string sslThumbprintField;
        private bool verifyPeerField;
        private bool verifyPeerFieldSpecified;
        private ConverterVimConnectionSpecVimCredentials credentialsField;
        public string hostname { get { return this.hostnameField; } set { this.hostnameField = value; } }
        public string sslThumbprint { get { return this.sslThumbprintField; } set { this.sslThumbprintField = value; } }
        public bool verifyPeer { get { return this.verifyPeerField; } set { this.verifyPeerField = value; } }
        [XmlIgnore] public bool verifyPeerSpecified { get { return this.verifyPeerFieldSpecified; } set { this.verifyPeerFieldSpecified = value; } }
        public ConverterVimConnectionSpecVimCredentials credentials { get { return this.credentialsField; } set { this.credentialsField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterVimConnectionSpecLoginVimCredentials))]
    public class ConverterVimConnectionSpecVimCredentials : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVimConnectionSpecLoginVimCredentials : ConverterVimConnectionSpecVimCredentials {
        private string usernameField;
        private string passwordField;
        public string username { get { return this.usernameField; } set { this.usernameField = value; } }
        public string password { get { return this.passwordField; } set { this.passwordField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterNetworkParams : DynamicData {
        private ConverterNetworkParamsNicParams[] nicField;
        private bool preserveNicCountField;
        private bool preserveNicCountFieldSpecified;
        private bool preserveNicMappingField;
        private bool preserveNicMappingFieldSpecified;
        [XmlElement("nic")] public ConverterNetworkParamsNicParams[] nic { get { return this.nicField; } set { this.nicField = value; } }
        public bool preserveNicCount { get { return this.preserveNicCountField; } set { this.preserveNicCountField = value; } }
        [XmlIgnore] public bool preserveNicCountSpecified { get { return this.preserveNicCountFieldSpecified; } set { this.preserveNicCountFieldSpecified = value; } }
        public bool preserveNicMapping { get { return this.preserveNicMappingField; } set { this.preserveNicMappingField = value; } }
        [XmlIgnore] public bool preserveNicMappingSpecified { get { return this.preserveNicMappingFieldSpecified; } set { this.preserveNicMappingFieldSpecified = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    [XmlInclude(typeof(ConverterNetworkParamsManagedNicParams))]
    public class ConverterNetworkParamsNicParams : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterNetworkParamsManagedNicParams : ConverterNetworkParamsNicParams {
        private bool connectedField;
        private bool connectedFieldSpecified;
        private string networkNameField;
        public bool connected { get { return this.connectedField; } set { this.connectedField = value; } }
        [XmlIgnore] public bool connectedSpecified { get { return this.connectedFieldSpecified; } set { this.connectedFieldSpecified = value; } }
        public string networkName { get { return this.networkNameField; } set { this.networkNameField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHelperVmNetworkParams : DynamicData {
        private bool useDhcpField;
        private bool useDhcpFieldSpecified;
        private ConverterHelperVmNetworkParamsStaticNetworkParams staticNetworkParamsField;
        public bool useDhcp { get { return this.useDhcpField; } set { this.useDhcpField = value; } }
        [XmlIgnore] public bool useDhcpSpecified { get { return this.useDhcpFieldSpecified; } set { this.useDhcpFieldSpecified = value; } }
        public ConverterHelperVmNetworkParamsStaticNetworkParams staticNetworkParams { get { return this.staticNetworkParamsField; } set { this.staticNetworkParamsField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterHelperVmNetworkParamsStaticNetworkParams : DynamicData {
        private string hostnameField;
        private string subnetMaskField;
        private string gatewayField;
        public string hostname { get { return this.hostnameField; } set { this.hostnameField = value; } }
        public string subnetMask { get { return this.subnetMaskField; } set { this.subnetMaskField = value; } }
        public string gateway { get { return this.gatewayField; } set { this.gatewayField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterBasicHardwareParams : DynamicData {
        private int numCPUsField;
        private bool numCPUsFieldSpecified;
        private long memoryMBField;
        private bool memoryMBFieldSpecified;
        public int numCPUs { get { return this.numCPUsField; } set { this.numCPUsField = value; } }
        [XmlIgnore] public bool numCPUsSpecified { get { return this.numCPUsFieldSpecified; } set { this.numCPUsFieldSpecified = value; } }
        public long memoryMB { get { return this.memoryMBField; } set { this.memoryMBField = value; } }
        [XmlIgnore] public bool memoryMBSpecified { get { return this.memoryMBFieldSpecified; } set { this.memoryMBFieldSpecified = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStorageParamsHostedTargetDiskParams : ConverterStorageParamsTargetDiskParams { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStorageParamsManagedTargetDiskParams : ConverterStorageParamsTargetDiskParams {
        private string datastoreNameField;
        public string datastoreName { get { return this.datastoreNameField; } set { this.datastoreNameField = value; } }
    }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VMwareDVSFeatureCapability : DVSFeatureCapability { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterCustomizationParams : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterThrottlingParams : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigParams : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterPropertyInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterVMReconfigurationCapabilities : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterThrottlingParamsUpdateSpec : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterStorageParamsVolumeCloningParams : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterServerConversionP2VSourceModificationSpec : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterReconfigPrerequisites : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterParamsStorageMapping : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterIncrementalP2VCloningParams : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterAgentInternalTargetStorageLayoutTargetVolumeInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterAgentInternalTargetStorageLayoutTargetDiskInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterAgentInternalLiveComputerSpec : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterAgentInternalDiskSizes : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:converter")]
    public class ConverterAgentInternalDiskCreationOptions : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class AboutInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineAffinityInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualDevice : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ResourceAllocationInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ManagedByInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ElementDescription : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineNetworkShaperInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineFlagInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineFileInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineDefaultPowerOpInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineConsolePreferences : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineConfigSpec : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VirtualMachineBootOptions : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VAppPropertyInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VAppProductInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VAppOvfSectionInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VAppIPAssignmentInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class VAppEntityConfigInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ToolsConfigInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ScheduledHardwareUpgradeInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class ReplicationConfigSpec : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class OptionValue : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class LatencySensitivity : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class HostServiceTicket : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class HostCpuIdInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class FaultToleranceConfigInfo : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class DVSRollbackCapability : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class DVSHealthCheckCapability : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, DebuggerStepThrough, DesignerCategory("code"), XmlType(Namespace="urn:vim25")]
    public class DVSBackupRestoreCapability : DynamicData { }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterEventType { info, warning, error }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:vim25")]
    public enum WeekOfMonth { first, second, third, fourth, last }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:vim25")]
    public enum DayOfWeek { sunday, monday, tuesday, wednesday, thursday, friday, saturday }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterTaskInfoState { queued, running, success, error }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterServiceStartType { automatic, manual, disabled }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterServiceInfoServiceState { stopped, running }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterNetworkInfoHostedNicInfoConnectionType { bridged, hostOnly, nat }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterHyperVInventoryInfoHyperVInventoryVirtualMachineItemPowerState { poweredOff, poweredOn, suspended }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterDiagnosticManagerBundleFormat { zip }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterDiagnosticManagerBundleContent { logs, config }
    [GeneratedCode("wsdl", "4.6.1055.0"), Serializable, XmlType(Namespace="urn:converter")]
    public enum ConverterAgentManagerDeploymentStatus { success, rebootRequired }
}
