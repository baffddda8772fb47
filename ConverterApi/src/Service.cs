namespace ConverterApi {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConverterConfigOptionsInfo : DynamicData {
        
        private ConverterConfigOptionsInfoOption[] configOptionsField;
        
        private ConverterConfigOptionsInfoOption defaultOptionField;
        
        private ConverterTargetVmSpecManagedVmLocation targetLocationField;
        
        [System.Xml.Serialization.XmlElementAttribute("configOptions")]
        public ConverterConfigOptionsInfoOption[] configOptions {
            get {
                return this.configOptionsField;
            }
            set {
                this.configOptionsField = value;
            }
        }
        
        public ConverterConfigOptionsInfoOption defaultOption {
            get {
                return this.defaultOptionField;
            }
            set {
                this.defaultOptionField = value;
            }
        }

        public ConverterTargetVmSpecManagedVmLocation targetLocation {
            get {
                return this.targetLocationField;
            }
            set {
                this.targetLocationField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConverterConfigOptionsInfoOption : DynamicData {
        private string keyField;

        private string descriptionField;

        private string versionField;

        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }

        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }

        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConverterTaskInfo : DynamicData {
        
        private string keyField;
        
        private ManagedObjectReference taskField;
        
        private string nameField;
        
        private string descriptionIdField;
        
        private string userNameField;
        
        private string sourceField;
        
        private string targetField;
        
        private ConverterTaskInfoState stateField;
        
        private bool cancelledField;
        
        private bool cancelableField;
        
        private object dataField;
        
        private LocalizedMethodFault errorField;
        
        private object resultField;
        
        private int progressField;
        
        private bool progressFieldSpecified;
        
        private int estimatedTimeRemainingField;
        
        private bool estimatedTimeRemainingFieldSpecified;
        
        private int transferRateField;
        
        private bool transferRateFieldSpecified;
        
        private System.DateTime queueTimeField;
        
        private System.DateTime startTimeField;
        
        private bool startTimeFieldSpecified;
        
        private System.DateTime completeTimeField;
        
        private bool completeTimeFieldSpecified;
        
        private int eventChainIdField;
        
        private ManagedObjectReference vcTaskField;
        
        private ConverterDiagnosticManagerTaskLogBundleInfo logBundleInfoField;
        
        private ManagedObjectReference jobField;
        
        private bool hasChildrenField;
        
        private bool hasChildrenFieldSpecified;
        
        private ManagedObjectReference parentTaskField;
        
        private ManagedObjectReference rootTaskField;
        
        private bool incrementalField;
        
        private bool incrementalFieldSpecified;
        
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public ManagedObjectReference task {
            get {
                return this.taskField;
            }
            set {
                this.taskField = value;
            }
        }
        
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string descriptionId {
            get {
                return this.descriptionIdField;
            }
            set {
                this.descriptionIdField = value;
            }
        }
        
        public string userName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        public string source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }
        
        public string target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
            }
        }
        
        public ConverterTaskInfoState state {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }
        
        public bool cancelled {
            get {
                return this.cancelledField;
            }
            set {
                this.cancelledField = value;
            }
        }
        
        public bool cancelable {
            get {
                return this.cancelableField;
            }
            set {
                this.cancelableField = value;
            }
        }
        
        public object data {
            get {
                return this.dataField;
            }
            set {
                this.dataField = value;
            }
        }
        
        public LocalizedMethodFault error {
            get {
                return this.errorField;
            }
            set {
                this.errorField = value;
            }
        }
        
        public object result {
            get {
                return this.resultField;
            }
            set {
                this.resultField = value;
            }
        }
        
        public int progress {
            get {
                return this.progressField;
            }
            set {
                this.progressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool progressSpecified {
            get {
                return this.progressFieldSpecified;
            }
            set {
                this.progressFieldSpecified = value;
            }
        }
        
        public int estimatedTimeRemaining {
            get {
                return this.estimatedTimeRemainingField;
            }
            set {
                this.estimatedTimeRemainingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool estimatedTimeRemainingSpecified {
            get {
                return this.estimatedTimeRemainingFieldSpecified;
            }
            set {
                this.estimatedTimeRemainingFieldSpecified = value;
            }
        }
        
        public int transferRate {
            get {
                return this.transferRateField;
            }
            set {
                this.transferRateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool transferRateSpecified {
            get {
                return this.transferRateFieldSpecified;
            }
            set {
                this.transferRateFieldSpecified = value;
            }
        }
        
        public System.DateTime queueTime {
            get {
                return this.queueTimeField;
            }
            set {
                this.queueTimeField = value;
            }
        }
        
        public System.DateTime startTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool startTimeSpecified {
            get {
                return this.startTimeFieldSpecified;
            }
            set {
                this.startTimeFieldSpecified = value;
            }
        }
        
        public System.DateTime completeTime {
            get {
                return this.completeTimeField;
            }
            set {
                this.completeTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool completeTimeSpecified {
            get {
                return this.completeTimeFieldSpecified;
            }
            set {
                this.completeTimeFieldSpecified = value;
            }
        }
        
        public int eventChainId {
            get {
                return this.eventChainIdField;
            }
            set {
                this.eventChainIdField = value;
            }
        }
        
        public ManagedObjectReference vcTask {
            get {
                return this.vcTaskField;
            }
            set {
                this.vcTaskField = value;
            }
        }
        
        public ConverterDiagnosticManagerTaskLogBundleInfo logBundleInfo {
            get {
                return this.logBundleInfoField;
            }
            set {
                this.logBundleInfoField = value;
            }
        }
        
        public ManagedObjectReference job {
            get {
                return this.jobField;
            }
            set {
                this.jobField = value;
            }
        }
        
        public bool hasChildren {
            get {
                return this.hasChildrenField;
            }
            set {
                this.hasChildrenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool hasChildrenSpecified {
            get {
                return this.hasChildrenFieldSpecified;
            }
            set {
                this.hasChildrenFieldSpecified = value;
            }
        }
        
        public ManagedObjectReference parentTask {
            get {
                return this.parentTaskField;
            }
            set {
                this.parentTaskField = value;
            }
        }
        
        public ManagedObjectReference rootTask {
            get {
                return this.rootTaskField;
            }
            set {
                this.rootTaskField = value;
            }
        }
        
        public bool incremental {
            get {
                return this.incrementalField;
            }
            set {
                this.incrementalField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool incrementalSpecified {
            get {
                return this.incrementalFieldSpecified;
            }
            set {
                this.incrementalFieldSpecified = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConverterDiagnosticManagerTaskLogBundleInfo : DynamicData {
        
        private string keyField;
        
        private System.DateTime timeCreatedField;
        
        private ConverterDiagnosticManagerBundleFormat formatField;
        
        private ConverterDiagnosticManagerBundleContent[] contentField;
        
        private long sizeField;
        
        private int crcField;
        
        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public System.DateTime timeCreated {
            get {
                return this.timeCreatedField;
            }
            set {
                this.timeCreatedField = value;
            }
        }
        
        public ConverterDiagnosticManagerBundleFormat format {
            get {
                return this.formatField;
            }
            set {
                this.formatField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("content")]
        public ConverterDiagnosticManagerBundleContent[] content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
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
        
        public int crc {
            get {
                return this.crcField;
            }
            set {
                this.crcField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedUnableToOpenTargetEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedBootrunSetupErrorEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedErrorCreatingDeploymentFileEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedMissingParamEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedFileAccessErrorEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedNicConfigurationEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedOnlyIpOrSubnetMaskSetEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedBothWorkgroupAndDomainSetEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedAlwaysGenerateSidOnLonghornEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedEncryptionNotSupportedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedOptionValueNotSupportedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedOptionNotSupportedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedOptionRequiredEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedInvalidSysprepFilesEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedErrorDownloadingFileEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedNoWindowsDirectoryEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedUnsupportedGuestOsVersionEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedNoPermissionsEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationFailedNoTargetEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationCanceledEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationDeployingSysprepFilesEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationInstallingVMwareToolsEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationCreatingDeploymentFileEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationSetDefaultWorkgroupEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationCheckingSysprepFilesEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationStartingGuestOsCustomizationEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationNoActionRequiredEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationRemovingSystemRestoreCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationStartingRemovingSystemRestoreEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationConnectingToTargetVmEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCustomizationStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedUnableToOpenTargetEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedUnableToLoadReconfigurationDatastoreEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedHotfixErrorEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedVstor2NotRunningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedNoPermissionsEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedNoWindowsDirectoryEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationFailedNoTargetEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationCanceledEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationSkippedNoSystemVolumeEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationApplyingReconfigurations))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationProcessingReconfigurationDatastore))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterReconfigurationStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningBitmapsIncompatibleEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningNoBitmapsActiveEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningBitmapMergeFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningBitmapDeleteFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningFailedSourceIsLargerEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningFailedNoFileLevelCloningForP2VMotionEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningFailedNoFileLevelCloningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningCanceledEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeFileLevelCloningSkippedFileEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeFileLevelCloningSkippedFileLockedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeFileLevelCloningSkippedFileBadBlockEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningBadBlockEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeFileLevelCloningNetworkThrottlingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeCloningStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningSynchronizationStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeBlockLevelCloningStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVolumeFileLevelCloningStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStoppingServicesEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStoppingSingleServiceFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStoppingServicesFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStoppingServicesCanceledEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStoppingServicesCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStoppingServicesStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterSourceSnapshottingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterSourceSnapshottingCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterSourceSnapshottingStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdateBootSectorsDiskInfoFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdatingBootSectorsEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdateBcdNotNeededEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdateBcdFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdatingBcdEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdateBootIniNotNeededEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdateBootIniFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUpdatingBootIniEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPreserveDriveLettersFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPreserveDriveLettersNotNeededEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPreservingDriveLettersEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterConnectingToHelperVmServerFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterConnectedToHelperVmServerEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterConnectingToHelperVmServerEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterObtainHelperVmIpFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterWaitingForHelperVmFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterWaitingForHelperVmEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterConnectingLiveIsoEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VUserScriptFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VUserScriptCompletedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VUserScriptStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VCreateEfiBootEntryFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VCreateEfiBootEntryEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VNetworkPatchingFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VNetworkPatchingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VInitrdPatchingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VFstabPatchingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VGrubPatchingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VReconfigureFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VReconfiguredEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VReconfiguringEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VVolumeCloneEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VVolumeCloneFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VVolumeClonedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VVolumeCloningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VDiskFormatFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VDiskFormattingEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VDiskPartitionFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUnixP2VDiskPartitioningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterCloningFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVmEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPowerOnEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPowerOnFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPoweredOnEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPoweringOnHelperVmEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterPoweringOnEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterFileCloneEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterFileCloneFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterFileClonedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterFileCloningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterDiskCloneEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterDiskCloneFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterDiskClonedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterDiskCloningEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVmParseFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterSourceVmParsingFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterTargetVmParsingFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterTargetVmRemoveFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVmRemovedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVmCreateFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterVmCreatedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterTaskEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterHostEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUninstallAgentFromHostSkippedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUninstallAgentFromHostFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUninstallingAgentFromHostEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterShutdownSourceMachineSkippedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterShutdownSourceMachineFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterShutdownSourceMachineEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterRebootingAgentMachineEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterInstallingAgentOnHostEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterHostConnectNoPermissionEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterHostConnectFailedAuthenticationEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterHostConnectFailedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterHostDisconnectedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterHostConnectedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterSessionEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterSessionTerminatedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUserNoPermissionEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUserAlreadyAuthenticatedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUserFailedAuthenticationEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUserLogoutEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterUserLoginEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterServerStartedEvent))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterGeneralEvent))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ConverterEvent : DynamicData {
        
        private int keyField;
        
        private int chainIdField;
        
        private ConverterEventType typeField;
        
        private System.DateTime createdTimeField;
        
        private string userNameField;
        
        private string fullMessageField;
        
        private ManagedObjectReference jobField;
        
        public int key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }
        
        public int chainId {
            get {
                return this.chainIdField;
            }
            set {
                this.chainIdField = value;
            }
        }
        
        public ConverterEventType type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        public System.DateTime createdTime {
            get {
                return this.createdTimeField;
            }
            set {
                this.createdTimeField = value;
            }
        }
        
        public string userName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        public string fullMessage {
            get {
                return this.fullMessageField;
            }
            set {
                this.fullMessageField = value;
            }
        }
        
        public ManagedObjectReference job {
            get {
                return this.jobField;
            }
            set {
                this.jobField = value;
            }
        }
    }
}
