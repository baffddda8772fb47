namespace ConverterApi {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.CodeDom.Compiler;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterCloningCapabilities : DynamicData {
        
        private int[] numCPUValuesField;
        
        private long minMemoryMBField;
        
        private long maxMemoryMBField;
        
        private long defaultMemoryMBField;
        
        private int supportedMaxCPUsField;
        
        private int numSupportedPhysicalSocketsField;
        
        private bool numSupportedPhysicalSocketsFieldSpecified;
        
        private int numSupportedCoresPerSocketField;
        
        private bool numSupportedCoresPerSocketFieldSpecified;
        
        private long supportedMinMemMBField;
        
        private long supportedMaxMemMBField;
        
        private long recommendedMemMBField;
        
        private int maxNumberOfNICsField;
        
        private int defaultNumberOfNICsField;
        
        private string[] supportedCloningModeField;
        
        private string[] supportedDiskCreateTypeField;
        
        private string defaultDiskCreateTypeField;
        
        private string[] supportedDiskControllerTypeField;
        
        private string defaultScsiControllerTypeField;
        
        private string defaultCdromControllerTypeField;
        
        private bool canSynchronizeField;
        
        private bool canScheduleSynchronizationField;
        
        private bool canScheduleSynchronizationFieldSpecified;
        
        private bool canPowerOnTargetMachineField;
        
        private bool canPowerOffSourceMachineField;
        
        private bool canStopServicesField;
        
        private bool canSkipUnwantedFilesField;
        
        private bool canCreateOptimizedPartitionAlignmentField;
        
        private bool canCreateOptimizedPartitionAlignmentFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute("numCPUValues")]
        public int[] numCPUValues {
            get {
                return this.numCPUValuesField;
            }
            set {
                this.numCPUValuesField = value;
            }
        }
        
        public long minMemoryMB {
            get {
                return this.minMemoryMBField;
            }
            set {
                this.minMemoryMBField = value;
            }
        }
        
        public long maxMemoryMB {
            get {
                return this.maxMemoryMBField;
            }
            set {
                this.maxMemoryMBField = value;
            }
        }
        
        public long defaultMemoryMB {
            get {
                return this.defaultMemoryMBField;
            }
            set {
                this.defaultMemoryMBField = value;
            }
        }
        
        public int supportedMaxCPUs {
            get {
                return this.supportedMaxCPUsField;
            }
            set {
                this.supportedMaxCPUsField = value;
            }
        }
        
        public int numSupportedPhysicalSockets {
            get {
                return this.numSupportedPhysicalSocketsField;
            }
            set {
                this.numSupportedPhysicalSocketsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numSupportedPhysicalSocketsSpecified {
            get {
                return this.numSupportedPhysicalSocketsFieldSpecified;
            }
            set {
                this.numSupportedPhysicalSocketsFieldSpecified = value;
            }
        }
        
        public int numSupportedCoresPerSocket {
            get {
                return this.numSupportedCoresPerSocketField;
            }
            set {
                this.numSupportedCoresPerSocketField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numSupportedCoresPerSocketSpecified {
            get {
                return this.numSupportedCoresPerSocketFieldSpecified;
            }
            set {
                this.numSupportedCoresPerSocketFieldSpecified = value;
            }
        }
        
        public long supportedMinMemMB {
            get {
                return this.supportedMinMemMBField;
            }
            set {
                this.supportedMinMemMBField = value;
            }
        }
        
        public long supportedMaxMemMB {
            get {
                return this.supportedMaxMemMBField;
            }
            set {
                this.supportedMaxMemMBField = value;
            }
        }
        
        public long recommendedMemMB {
            get {
                return this.recommendedMemMBField;
            }
            set {
                this.recommendedMemMBField = value;
            }
        }
        
        public int maxNumberOfNICs {
            get {
                return this.maxNumberOfNICsField;
            }
            set {
                this.maxNumberOfNICsField = value;
            }
        }
        
        public int defaultNumberOfNICs {
            get {
                return this.defaultNumberOfNICsField;
            }
            set {
                this.defaultNumberOfNICsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("supportedCloningMode")]
        public string[] supportedCloningMode {
            get {
                return this.supportedCloningModeField;
            }
            set {
                this.supportedCloningModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("supportedDiskCreateType")]
        public string[] supportedDiskCreateType {
            get {
                return this.supportedDiskCreateTypeField;
            }
            set {
                this.supportedDiskCreateTypeField = value;
            }
        }
        
        public string defaultDiskCreateType {
            get {
                return this.defaultDiskCreateTypeField;
            }
            set {
                this.defaultDiskCreateTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("supportedDiskControllerType")]
        public string[] supportedDiskControllerType {
            get {
                return this.supportedDiskControllerTypeField;
            }
            set {
                this.supportedDiskControllerTypeField = value;
            }
        }
        
        public string defaultScsiControllerType {
            get {
                return this.defaultScsiControllerTypeField;
            }
            set {
                this.defaultScsiControllerTypeField = value;
            }
        }
        
        public string defaultCdromControllerType {
            get {
                return this.defaultCdromControllerTypeField;
            }
            set {
                this.defaultCdromControllerTypeField = value;
            }
        }
        
        public bool canSynchronize {
            get {
                return this.canSynchronizeField;
            }
            set {
                this.canSynchronizeField = value;
            }
        }
        
        public bool canScheduleSynchronization {
            get {
                return this.canScheduleSynchronizationField;
            }
            set {
                this.canScheduleSynchronizationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canScheduleSynchronizationSpecified {
            get {
                return this.canScheduleSynchronizationFieldSpecified;
            }
            set {
                this.canScheduleSynchronizationFieldSpecified = value;
            }
        }
        
        public bool canPowerOnTargetMachine {
            get {
                return this.canPowerOnTargetMachineField;
            }
            set {
                this.canPowerOnTargetMachineField = value;
            }
        }
        
        public bool canPowerOffSourceMachine {
            get {
                return this.canPowerOffSourceMachineField;
            }
            set {
                this.canPowerOffSourceMachineField = value;
            }
        }
        
        public bool canStopServices {
            get {
                return this.canStopServicesField;
            }
            set {
                this.canStopServicesField = value;
            }
        }
        
        public bool canSkipUnwantedFiles {
            get {
                return this.canSkipUnwantedFilesField;
            }
            set {
                this.canSkipUnwantedFilesField = value;
            }
        }
        
        public bool canCreateOptimizedPartitionAlignment {
            get {
                return this.canCreateOptimizedPartitionAlignmentField;
            }
            set {
                this.canCreateOptimizedPartitionAlignmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canCreateOptimizedPartitionAlignmentSpecified {
            get {
                return this.canCreateOptimizedPartitionAlignmentFieldSpecified;
            }
            set {
                this.canCreateOptimizedPartitionAlignmentFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterValidationResult : DynamicData {
        
        private ConverterPropertyInfo[] validationInfoField;

        [System.Xml.Serialization.XmlElementAttribute("validationInfo")]
        public ConverterPropertyInfo[] validationInfo {
            get {
                return this.validationInfoField;
            }
            set {
                this.validationInfoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterSupportedTargets : DynamicData {
        
        private string[] supportedTargetsField;
        
        private string[] supportedHostedTargetsField;

        [System.Xml.Serialization.XmlElementAttribute("supportedTargets")]
        public string[] supportedTargets {
            get {
                return this.supportedTargetsField;
            }
            set {
                this.supportedTargetsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("supportedHostedTargets")]
        public string[] supportedHostedTargets {
            get {
                return this.supportedHostedTargetsField;
            }
            set {
                this.supportedHostedTargetsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterSupportedSources : DynamicData {
        
        private string[] supportedSourcesField;
        
        private string[] supportedLiveSourcesField;
        
        private string[] supportedHostedSourcesField;

        [System.Xml.Serialization.XmlElementAttribute("supportedSources")]
        public string[] supportedSources {
            get {
                return this.supportedSourcesField;
            }
            set {
                this.supportedSourcesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("supportedLiveSources")]
        public string[] supportedLiveSources {
            get {
                return this.supportedLiveSourcesField;
            }
            set {
                this.supportedLiveSourcesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("supportedHostedSources")]
        public string[] supportedHostedSources {
            get {
                return this.supportedHostedSourcesField;
            }
            set {
                this.supportedHostedSourcesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterHyperVInventoryInfo : DynamicData {
        
        private ConverterHyperVInventoryInfoHyperVInventoryVirtualMachineItem[] vmListField;

        [System.Xml.Serialization.XmlElementAttribute("vmList")]
        public ConverterHyperVInventoryInfoHyperVInventoryVirtualMachineItem[] vmList {
            get {
                return this.vmListField;
            }
            set {
                this.vmListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterHyperVInventoryInfoHyperVInventoryVirtualMachineItem : DynamicData {
        
        private string vmNameField;
        
        private string vmGUIDField;
        
        private string osFamilyField;
        
        private string osTypeField;
        
        private ConverterHyperVInventoryInfoHyperVInventoryVirtualMachineItemPowerState powerStateField;
        
        private long sizeField;

        public string vmName {
            get {
                return this.vmNameField;
            }
            set {
                this.vmNameField = value;
            }
        }
        
        public string vmGUID {
            get {
                return this.vmGUIDField;
            }
            set {
                this.vmGUIDField = value;
            }
        }
        
        public string osFamily {
            get {
                return this.osFamilyField;
            }
            set {
                this.osFamilyField = value;
            }
        }
        
        public string osType {
            get {
                return this.osTypeField;
            }
            set {
                this.osTypeField = value;
            }
        }
        
        public ConverterHyperVInventoryInfoHyperVInventoryVirtualMachineItemPowerState powerState {
            get {
                return this.powerStateField;
            }
            set {
                this.powerStateField = value;
            }
        }
        
        public long size {
            get {
                return this.sizeField;
            }
            set {
                this.sizeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterComputerInfo : DynamicData {
        
        private ConverterComputerHardwareInfo hardwareInfoField;
        
        private ConverterComputerOsInfo osInfoField;

        public ConverterComputerHardwareInfo hardwareInfo {
            get {
                return this.hardwareInfoField;
            }
            set {
                this.hardwareInfoField = value;
            }
        }
        
        public ConverterComputerOsInfo osInfo {
            get {
                return this.osInfoField;
            }
            set {
                this.osInfoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterComputerHardwareInfo : DynamicData {
        
        private ConverterStorageInfo storageField;
        
        private ConverterNetworkInfo networkField;
        
        private ConverterBasicHardwareInfo basicHardwareField;
        
        private VirtualMachineConfigInfo configInfoField;
        
        private string currentEfiBootEntryField;

        public ConverterStorageInfo storage {
            get {
                return this.storageField;
            }
            set {
                this.storageField = value;
            }
        }
        
        public ConverterNetworkInfo network {
            get {
                return this.networkField;
            }
            set {
                this.networkField = value;
            }
        }
        
        public ConverterBasicHardwareInfo basicHardware {
            get {
                return this.basicHardwareField;
            }
            set {
                this.basicHardwareField = value;
            }
        }
        
        public VirtualMachineConfigInfo configInfo {
            get {
                return this.configInfoField;
            }
            set {
                this.configInfoField = value;
            }
        }
        
        public string currentEfiBootEntry {
            get {
                return this.currentEfiBootEntryField;
            }
            set {
                this.currentEfiBootEntryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterStorageInfo : DynamicData {
        
        private ConverterStorageInfoDiskInfo[] diskField;
        
        private ConverterStorageInfoVolumeInfo[] volumeField;
        
        private ConverterBootConfigInfo bootConfigField;

        [System.Xml.Serialization.XmlElementAttribute("disk")]
        public ConverterStorageInfoDiskInfo[] disk {
            get {
                return this.diskField;
            }
            set {
                this.diskField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("volume")]
        public ConverterStorageInfoVolumeInfo[] volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
        
        public ConverterBootConfigInfo bootConfig {
            get {
                return this.bootConfigField;
            }
            set {
                this.bootConfigField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterStorageInfoDiskInfo : DynamicData {
        
        private string diskIdField;
        
        private long capacityInBytesField;
        
        private long diskUsageInBytesField;
        
        private bool diskUsageInBytesFieldSpecified;
        
        private int biosNumberField;
        
        private bool biosNumberFieldSpecified;
        
        private bool lvgField;
        
        private bool lvgFieldSpecified;
        
        private string lvgNameField;
        
        private bool gptField;
        
        private bool gptFieldSpecified;
        
        private int signatureField;
        
        private bool signatureFieldSpecified;
        
        private string diskGuidField;
        
        private int sectorSizeField;
        
        private bool sectorSizeFieldSpecified;

        public string diskId {
            get {
                return this.diskIdField;
            }
            set {
                this.diskIdField = value;
            }
        }
        
        public long capacityInBytes {
            get {
                return this.capacityInBytesField;
            }
            set {
                this.capacityInBytesField = value;
            }
        }
        
        public long diskUsageInBytes {
            get {
                return this.diskUsageInBytesField;
            }
            set {
                this.diskUsageInBytesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool diskUsageInBytesSpecified {
            get {
                return this.diskUsageInBytesFieldSpecified;
            }
            set {
                this.diskUsageInBytesFieldSpecified = value;
            }
        }
        
        public int biosNumber {
            get {
                return this.biosNumberField;
            }
            set {
                this.biosNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool biosNumberSpecified {
            get {
                return this.biosNumberFieldSpecified;
            }
            set {
                this.biosNumberFieldSpecified = value;
            }
        }
        
        public bool lvg {
            get {
                return this.lvgField;
            }
            set {
                this.lvgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lvgSpecified {
            get {
                return this.lvgFieldSpecified;
            }
            set {
                this.lvgFieldSpecified = value;
            }
        }
        
        public string lvgName {
            get {
                return this.lvgNameField;
            }
            set {
                this.lvgNameField = value;
            }
        }
        
        public bool gpt {
            get {
                return this.gptField;
            }
            set {
                this.gptField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool gptSpecified {
            get {
                return this.gptFieldSpecified;
            }
            set {
                this.gptFieldSpecified = value;
            }
        }
        
        public int signature {
            get {
                return this.signatureField;
            }
            set {
                this.signatureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool signatureSpecified {
            get {
                return this.signatureFieldSpecified;
            }
            set {
                this.signatureFieldSpecified = value;
            }
        }
        
        public string diskGuid {
            get {
                return this.diskGuidField;
            }
            set {
                this.diskGuidField = value;
            }
        }
        
        public int sectorSize {
            get {
                return this.sectorSizeField;
            }
            set {
                this.sectorSizeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sectorSizeSpecified {
            get {
                return this.sectorSizeFieldSpecified;
            }
            set {
                this.sectorSizeFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterStorageInfoVolumeInfo : DynamicData {
        
        private string volumeIdField;
        
        private string[] diskIdField;
        
        private int partitionNumberField;
        
        private bool partitionNumberFieldSpecified;
        
        private bool primaryField;
        
        private bool primaryFieldSpecified;
        
        private bool activeField;
        
        private bool activeFieldSpecified;
        
        private sbyte partitionTypeField;
        
        private bool partitionTypeFieldSpecified;
        
        private string partitionGuidField;
        
        private string partitionUuidField;
        
        private string fileSystemField;
        
        private long clusterSizeInBytesField;
        
        private bool clusterSizeInBytesFieldSpecified;
        
        private long firstClusterOffsetInBytesField;
        
        private bool firstClusterOffsetInBytesFieldSpecified;
        
        private string labelField;
        
        private long capacityInBytesField;
        
        private long spaceUsedInBytesField;
        
        private ConverterStorageInfoVolumeInfoExtfsFeatures extfsFeaturesField;
        
        private ConverterStorageInfoVolumeInfoXfsFeatures xfsFeaturesField;
        
        private string lvNameField;

        public string volumeId {
            get {
                return this.volumeIdField;
            }
            set {
                this.volumeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("diskId")]
        public string[] diskId {
            get {
                return this.diskIdField;
            }
            set {
                this.diskIdField = value;
            }
        }
        
        public int partitionNumber {
            get {
                return this.partitionNumberField;
            }
            set {
                this.partitionNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool partitionNumberSpecified {
            get {
                return this.partitionNumberFieldSpecified;
            }
            set {
                this.partitionNumberFieldSpecified = value;
            }
        }
        
        public bool primary {
            get {
                return this.primaryField;
            }
            set {
                this.primaryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool primarySpecified {
            get {
                return this.primaryFieldSpecified;
            }
            set {
                this.primaryFieldSpecified = value;
            }
        }
        
        public bool active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool activeSpecified {
            get {
                return this.activeFieldSpecified;
            }
            set {
                this.activeFieldSpecified = value;
            }
        }
        
        public sbyte partitionType {
            get {
                return this.partitionTypeField;
            }
            set {
                this.partitionTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool partitionTypeSpecified {
            get {
                return this.partitionTypeFieldSpecified;
            }
            set {
                this.partitionTypeFieldSpecified = value;
            }
        }
        
        public string partitionGuid {
            get {
                return this.partitionGuidField;
            }
            set {
                this.partitionGuidField = value;
            }
        }
        
        public string partitionUuid {
            get {
                return this.partitionUuidField;
            }
            set {
                this.partitionUuidField = value;
            }
        }
        
        public string fileSystem {
            get {
                return this.fileSystemField;
            }
            set {
                this.fileSystemField = value;
            }
        }
        
        public long clusterSizeInBytes {
            get {
                return this.clusterSizeInBytesField;
            }
            set {
                this.clusterSizeInBytesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool clusterSizeInBytesSpecified {
            get {
                return this.clusterSizeInBytesFieldSpecified;
            }
            set {
                this.clusterSizeInBytesFieldSpecified = value;
            }
        }
        
        public long firstClusterOffsetInBytes {
            get {
                return this.firstClusterOffsetInBytesField;
            }
            set {
                this.firstClusterOffsetInBytesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool firstClusterOffsetInBytesSpecified {
            get {
                return this.firstClusterOffsetInBytesFieldSpecified;
            }
            set {
                this.firstClusterOffsetInBytesFieldSpecified = value;
            }
        }
        
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        public long capacityInBytes {
            get {
                return this.capacityInBytesField;
            }
            set {
                this.capacityInBytesField = value;
            }
        }
        
        public long spaceUsedInBytes {
            get {
                return this.spaceUsedInBytesField;
            }
            set {
                this.spaceUsedInBytesField = value;
            }
        }
        
        public ConverterStorageInfoVolumeInfoExtfsFeatures extfsFeatures {
            get {
                return this.extfsFeaturesField;
            }
            set {
                this.extfsFeaturesField = value;
            }
        }
        
        public ConverterStorageInfoVolumeInfoXfsFeatures xfsFeatures {
            get {
                return this.xfsFeaturesField;
            }
            set {
                this.xfsFeaturesField = value;
            }
        }
        
        public string lvName {
            get {
                return this.lvNameField;
            }
            set {
                this.lvNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterStorageInfoVolumeInfoExtfsFeatures : DynamicData {
        
        private bool dirIndexField;
        
        private bool filetypeField;
        
        private bool hasJournalField;
        
        private bool journalDevField;
        
        private bool resizeInodeField;
        
        private bool sparseSuperField;
        
        private bool extentField;
        
        private bool extentFieldSpecified;
        
        private bool flexBgField;
        
        private bool flexBgFieldSpecified;
        
        private bool uninitBgField;
        
        private bool uninitBgFieldSpecified;
        
        private long inodesCountField;
        
        private bool inodesCountFieldSpecified;

        public bool dirIndex {
            get {
                return this.dirIndexField;
            }
            set {
                this.dirIndexField = value;
            }
        }
        
        public bool filetype {
            get {
                return this.filetypeField;
            }
            set {
                this.filetypeField = value;
            }
        }
        
        public bool hasJournal {
            get {
                return this.hasJournalField;
            }
            set {
                this.hasJournalField = value;
            }
        }
        
        public bool journalDev {
            get {
                return this.journalDevField;
            }
            set {
                this.journalDevField = value;
            }
        }
        
        public bool resizeInode {
            get {
                return this.resizeInodeField;
            }
            set {
                this.resizeInodeField = value;
            }
        }
        
        public bool sparseSuper {
            get {
                return this.sparseSuperField;
            }
            set {
                this.sparseSuperField = value;
            }
        }
        
        public bool extent {
            get {
                return this.extentField;
            }
            set {
                this.extentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool extentSpecified {
            get {
                return this.extentFieldSpecified;
            }
            set {
                this.extentFieldSpecified = value;
            }
        }
        
        public bool flexBg {
            get {
                return this.flexBgField;
            }
            set {
                this.flexBgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool flexBgSpecified {
            get {
                return this.flexBgFieldSpecified;
            }
            set {
                this.flexBgFieldSpecified = value;
            }
        }
        
        public bool uninitBg {
            get {
                return this.uninitBgField;
            }
            set {
                this.uninitBgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool uninitBgSpecified {
            get {
                return this.uninitBgFieldSpecified;
            }
            set {
                this.uninitBgFieldSpecified = value;
            }
        }
        
        public long inodesCount {
            get {
                return this.inodesCountField;
            }
            set {
                this.inodesCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool inodesCountSpecified {
            get {
                return this.inodesCountFieldSpecified;
            }
            set {
                this.inodesCountFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterStorageInfoVolumeInfoXfsFeatures : DynamicData {
        
        private int blockSizeField;
        
        private long agSizeInBlocksField;
        
        private int inodeSizeField;
        
        private int iMaxPctField;
        
        private bool ciModeField;

        public int blockSize {
            get {
                return this.blockSizeField;
            }
            set {
                this.blockSizeField = value;
            }
        }
        
        public long agSizeInBlocks {
            get {
                return this.agSizeInBlocksField;
            }
            set {
                this.agSizeInBlocksField = value;
            }
        }
        
        public int inodeSize {
            get {
                return this.inodeSizeField;
            }
            set {
                this.inodeSizeField = value;
            }
        }
        
        public int iMaxPct {
            get {
                return this.iMaxPctField;
            }
            set {
                this.iMaxPctField = value;
            }
        }
        
        public bool ciMode {
            get {
                return this.ciModeField;
            }
            set {
                this.ciModeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterBootConfigInfo : DynamicData {
        
        private ConverterBootConfigInfoBootLoaderInfo[] bootLoaderField;

        [System.Xml.Serialization.XmlElementAttribute("bootLoader")]
        public ConverterBootConfigInfoBootLoaderInfo[] bootLoader {
            get {
                return this.bootLoaderField;
            }
            set {
                this.bootLoaderField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterBootConfigInfoBootLoaderInfo : DynamicData {
        
        private ConverterBootConfigInfoBootLoaderLocationInfo bootLoaderLocationField;
        
        private ConverterBootConfigInfoBootLoaderEntryInfo[] entryField;

        public ConverterBootConfigInfoBootLoaderLocationInfo bootLoaderLocation {
            get {
                return this.bootLoaderLocationField;
            }
            set {
                this.bootLoaderLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("entry")]
        public ConverterBootConfigInfoBootLoaderEntryInfo[] entry {
            get {
                return this.entryField;
            }
            set {
                this.entryField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterBootConfigInfoBootLoaderLocationInfo : DynamicData {
        
        private string typeField;
        
        private string bootDiskIdField;
        
        private string activeVolumeIdField;

        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public string bootDiskId {
            get {
                return this.bootDiskIdField;
            }
            set {
                this.bootDiskIdField = value;
            }
        }
        
        public string activeVolumeId {
            get {
                return this.activeVolumeIdField;
            }
            set {
                this.activeVolumeIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterBootConfigInfoBcdEntryInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterBootConfigInfoGrubEntryInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterBootConfigInfoBootIniEntryInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public partial class ConverterBootConfigInfoBootLoaderEntryInfo : DynamicData {
        
        private int entryNumberField;
        
        private bool defaultEntryField;
        
        private string titleField;

        public int entryNumber {
            get {
                return this.entryNumberField;
            }
            set {
                this.entryNumberField = value;
            }
        }
        
        public bool defaultEntry {
            get {
                return this.defaultEntryField;
            }
            set {
                this.defaultEntryField = value;
            }
        }
        
        public string title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
    }
}
