namespace ConverterApi {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterServerConversionConversionJobSpec : ConverterServerJobAbstractConversionBasedJobSpec {
        private ConverterServerConversionP2VSourceModificationSpec p2vSourceModificationSpecField;

        private ManagedObjectReference parentFolderField;

        private bool synchronizeImmediatelyField;

        private bool synchronizeImmediatelyFieldSpecified;

        private System.DateTime synchronizationStartTimeField;

        private bool synchronizationStartTimeFieldSpecified;

        public ConverterServerConversionP2VSourceModificationSpec p2vSourceModificationSpec {
            get {
                return this.p2vSourceModificationSpecField;
            }
            set {
                this.p2vSourceModificationSpecField = value;
            }
        }

        public ManagedObjectReference parentFolder {
            get {
                return this.parentFolderField;
            }
            set {
                this.parentFolderField = value;
            }
        }

        public bool synchronizeImmediately {
            get {
                return this.synchronizeImmediatelyField;
            }
            set {
                this.synchronizeImmediatelyField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool synchronizeImmediatelySpecified {
            get {
                return this.synchronizeImmediatelyFieldSpecified;
            }
            set {
                this.synchronizeImmediatelyFieldSpecified = value;
            }
        }

        public System.DateTime synchronizationStartTime {
            get {
                return this.synchronizationStartTimeField;
            }
            set {
                this.synchronizationStartTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool synchronizationStartTimeSpecified {
            get {
                return this.synchronizationStartTimeFieldSpecified;
            }
            set {
                this.synchronizationStartTimeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterServerConversionConversionParamsUpdateSpec))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterBaseConversionParamsUpdateSpec : DynamicData {
        private ConverterReconfigParams reconfigParamsField;

        private bool doCustomizeField;

        private bool doCustomizeFieldSpecified;

        private ConverterCustomizationParams customizationParamsField;

        private bool doInstallToolsField;

        private bool doInstallToolsFieldSpecified;

        private bool removeRestoreCheckpointsField;

        private bool removeRestoreCheckpointsFieldSpecified;

        private string agentSslThumbprintField;

        private bool unsetAgentSslThumbprintField;

        private bool unsetAgentSslThumbprintFieldSpecified;

        private ConverterThrottlingParamsUpdateSpec throttlingField;

        public ConverterReconfigParams reconfigParams {
            get {
                return this.reconfigParamsField;
            }
            set {
                this.reconfigParamsField = value;
            }
        }

        public bool doCustomize {
            get {
                return this.doCustomizeField;
            }
            set {
                this.doCustomizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doCustomizeSpecified {
            get {
                return this.doCustomizeFieldSpecified;
            }
            set {
                this.doCustomizeFieldSpecified = value;
            }
        }

        public ConverterCustomizationParams customizationParams {
            get {
                return this.customizationParamsField;
            }
            set {
                this.customizationParamsField = value;
            }
        }

        public bool doInstallTools {
            get {
                return this.doInstallToolsField;
            }
            set {
                this.doInstallToolsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doInstallToolsSpecified {
            get {
                return this.doInstallToolsFieldSpecified;
            }
            set {
                this.doInstallToolsFieldSpecified = value;
            }
        }

        public bool removeRestoreCheckpoints {
            get {
                return this.removeRestoreCheckpointsField;
            }
            set {
                this.removeRestoreCheckpointsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool removeRestoreCheckpointsSpecified {
            get {
                return this.removeRestoreCheckpointsFieldSpecified;
            }
            set {
                this.removeRestoreCheckpointsFieldSpecified = value;
            }
        }

        public string agentSslThumbprint {
            get {
                return this.agentSslThumbprintField;
            }
            set {
                this.agentSslThumbprintField = value;
            }
        }

        public bool unsetAgentSslThumbprint {
            get {
                return this.unsetAgentSslThumbprintField;
            }
            set {
                this.unsetAgentSslThumbprintField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool unsetAgentSslThumbprintSpecified {
            get {
                return this.unsetAgentSslThumbprintFieldSpecified;
            }
            set {
                this.unsetAgentSslThumbprintFieldSpecified = value;
            }
        }

        public ConverterThrottlingParamsUpdateSpec throttling {
            get {
                return this.throttlingField;
            }
            set {
                this.throttlingField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterServerConversionConversionParamsUpdateSpec : ConverterBaseConversionParamsUpdateSpec {
        private bool doReconfigField;

        private bool doReconfigFieldSpecified;

        private bool doFinalizeField;

        private bool doFinalizeFieldSpecified;

        private System.DateTime synchronizationStartTimeField;

        private bool synchronizationStartTimeFieldSpecified;

        private bool clearServicesToSuspendField;

        private bool clearServicesToSuspendFieldSpecified;

        private string[] servicesToSuspendField;

        private bool powerOnTargetVMField;

        private bool powerOnTargetVMFieldSpecified;

        private bool shutdownSourceField;

        private bool shutdownSourceFieldSpecified;

        public bool doReconfig {
            get {
                return this.doReconfigField;
            }
            set {
                this.doReconfigField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doReconfigSpecified {
            get {
                return this.doReconfigFieldSpecified;
            }
            set {
                this.doReconfigFieldSpecified = value;
            }
        }

        public bool doFinalize {
            get {
                return this.doFinalizeField;
            }
            set {
                this.doFinalizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doFinalizeSpecified {
            get {
                return this.doFinalizeFieldSpecified;
            }
            set {
                this.doFinalizeFieldSpecified = value;
            }
        }

        public System.DateTime synchronizationStartTime {
            get {
                return this.synchronizationStartTimeField;
            }
            set {
                this.synchronizationStartTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool synchronizationStartTimeSpecified {
            get {
                return this.synchronizationStartTimeFieldSpecified;
            }
            set {
                this.synchronizationStartTimeFieldSpecified = value;
            }
        }

        public bool clearServicesToSuspend {
            get {
                return this.clearServicesToSuspendField;
            }
            set {
                this.clearServicesToSuspendField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool clearServicesToSuspendSpecified {
            get {
                return this.clearServicesToSuspendFieldSpecified;
            }
            set {
                this.clearServicesToSuspendFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("servicesToSuspend")]
        public string[] servicesToSuspend {
            get {
                return this.servicesToSuspendField;
            }
            set {
                this.servicesToSuspendField = value;
            }
        }

        public bool powerOnTargetVM {
            get {
                return this.powerOnTargetVMField;
            }
            set {
                this.powerOnTargetVMField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool powerOnTargetVMSpecified {
            get {
                return this.powerOnTargetVMFieldSpecified;
            }
            set {
                this.powerOnTargetVMFieldSpecified = value;
            }
        }

        public bool shutdownSource {
            get {
                return this.shutdownSourceField;
            }
            set {
                this.shutdownSourceField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool shutdownSourceSpecified {
            get {
                return this.shutdownSourceFieldSpecified;
            }
            set {
                this.shutdownSourceFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterEvaluationLicenseSource))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterLocalLicenseSource))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterLicenseSource : DynamicData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterEvaluationLicenseSource : ConverterLicenseSource {
        private long remainingHoursField;

        private bool remainingHoursFieldSpecified;

        public long remainingHours {
            get {
                return this.remainingHoursField;
            }
            set {
                this.remainingHoursField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool remainingHoursSpecified {
            get {
                return this.remainingHoursFieldSpecified;
            }
            set {
                this.remainingHoursFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterLocalLicenseSource : ConverterLicenseSource {
        private string licenseKeyField;

        public string licenseKey {
            get {
                return this.licenseKeyField;
            }
            set {
                this.licenseKeyField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterEventFilterSpecByUsername : DynamicData {
        private bool systemUserField;

        private string[] userListField;

        public bool systemUser {
            get {
                return this.systemUserField;
            }
            set {
                this.systemUserField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("userList")]
        public string[] userList {
            get {
                return this.userListField;
            }
            set {
                this.userListField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterEventFilterSpecByTime : DynamicData {
        private System.DateTime beginTimeField;

        private bool beginTimeFieldSpecified;

        private System.DateTime endTimeField;

        private bool endTimeFieldSpecified;

        public System.DateTime beginTime {
            get {
                return this.beginTimeField;
            }
            set {
                this.beginTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool beginTimeSpecified {
            get {
                return this.beginTimeFieldSpecified;
            }
            set {
                this.beginTimeFieldSpecified = value;
            }
        }

        public System.DateTime endTime {
            get {
                return this.endTimeField;
            }
            set {
                this.endTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool endTimeSpecified {
            get {
                return this.endTimeFieldSpecified;
            }
            set {
                this.endTimeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterEventFilterSpec : DynamicData {
        private ConverterEventFilterSpecByTime timeRangeField;

        private ConverterEventFilterSpecByUsername userNameField;

        private int eventChainIdField;

        private bool eventChainIdFieldSpecified;

        private ConverterEventType[] typeField;

        private string[] typeIdField;

        private ManagedObjectReference jobField;

        public ConverterEventFilterSpecByTime timeRange {
            get {
                return this.timeRangeField;
            }
            set {
                this.timeRangeField = value;
            }
        }

        public ConverterEventFilterSpecByUsername userName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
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

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool eventChainIdSpecified {
            get {
                return this.eventChainIdFieldSpecified;
            }
            set {
                this.eventChainIdFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("type")]
        public ConverterEventType[] type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("typeId")]
        public string[] typeId {
            get {
                return this.typeIdField;
            }
            set {
                this.typeIdField = value;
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

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterParamsAgentCustomizationParams : DynamicData {
        private bool doCustomizeField;

        private bool doCustomizeFieldSpecified;

        private ConverterCustomizationParams customizationParamsField;

        private bool doInstallToolsField;

        private bool doInstallToolsFieldSpecified;

        private bool doUninstallAgentField;

        private bool doUninstallAgentFieldSpecified;

        public bool doCustomize {
            get {
                return this.doCustomizeField;
            }
            set {
                this.doCustomizeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doCustomizeSpecified {
            get {
                return this.doCustomizeFieldSpecified;
            }
            set {
                this.doCustomizeFieldSpecified = value;
            }
        }

        public ConverterCustomizationParams customizationParams {
            get {
                return this.customizationParamsField;
            }
            set {
                this.customizationParamsField = value;
            }
        }

        public bool doInstallTools {
            get {
                return this.doInstallToolsField;
            }
            set {
                this.doInstallToolsField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doInstallToolsSpecified {
            get {
                return this.doInstallToolsFieldSpecified;
            }
            set {
                this.doInstallToolsFieldSpecified = value;
            }
        }

        public bool doUninstallAgent {
            get {
                return this.doUninstallAgentField;
            }
            set {
                this.doUninstallAgentField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doUninstallAgentSpecified {
            get {
                return this.doUninstallAgentFieldSpecified;
            }
            set {
                this.doUninstallAgentFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterConversionRuntimeEnvironmentInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterRuntimeEnvironmentInfo : DynamicData {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterConversionRuntimeEnvironmentInfo : ConverterRuntimeEnvironmentInfo {
        private int networkBandwidthInMbpsField;

        private int maxConnectionField;

        private bool maxConnectionFieldSpecified;

        public int networkBandwidthInMbps {
            get {
                return this.networkBandwidthInMbpsField;
            }
            set {
                this.networkBandwidthInMbpsField = value;
            }
        }

        public int maxConnection {
            get {
                return this.maxConnectionField;
            }
            set {
                this.maxConnectionField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxConnectionSpecified {
            get {
                return this.maxConnectionFieldSpecified;
            }
            set {
                this.maxConnectionFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterParamsAgentCloningParams : DynamicData {
        private ConverterComputerSpec sourceField;

        private ConverterComputerHardwareInfo targetHardwareInfoField;

        private ConverterParamsStorageMapping storageMappingField;

        private string[] prevBitmapIdsField;

        private string nextBitmapIdField;

        private bool snapshotSourceField;

        private bool snapshotSourceFieldSpecified;

        private bool doPersistNextBitmapIdField;

        private bool doPersistNextBitmapIdFieldSpecified;

        private string cloningModeField;

        private string[] servicesToSuspendField;

        private ConverterThrottlingParams throttlingParamsField;

        private bool skipCopyingRestoreCheckpointDataField;

        private bool skipCopyingRestoreCheckpointDataFieldSpecified;

        private bool skipUnwantedFilesField;

        private bool skipUnwantedFilesFieldSpecified;

        private bool doReconfigField;

        private bool doReconfigFieldSpecified;

        private ConverterHelperVmNetworkParams helperVmNetworkParamsField;

        private bool optimizedPartitionAlignmentField;

        private bool optimizedPartitionAlignmentFieldSpecified;

        private bool useProxyModeField;

        private bool useProxyModeFieldSpecified;

        public ConverterComputerSpec source {
            get {
                return this.sourceField;
            }
            set {
                this.sourceField = value;
            }
        }

        public ConverterComputerHardwareInfo targetHardwareInfo {
            get {
                return this.targetHardwareInfoField;
            }
            set {
                this.targetHardwareInfoField = value;
            }
        }

        public ConverterParamsStorageMapping storageMapping {
            get {
                return this.storageMappingField;
            }
            set {
                this.storageMappingField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("prevBitmapIds")]
        public string[] prevBitmapIds {
            get {
                return this.prevBitmapIdsField;
            }
            set {
                this.prevBitmapIdsField = value;
            }
        }

        public string nextBitmapId {
            get {
                return this.nextBitmapIdField;
            }
            set {
                this.nextBitmapIdField = value;
            }
        }

        public bool snapshotSource {
            get {
                return this.snapshotSourceField;
            }
            set {
                this.snapshotSourceField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool snapshotSourceSpecified {
            get {
                return this.snapshotSourceFieldSpecified;
            }
            set {
                this.snapshotSourceFieldSpecified = value;
            }
        }

        public bool doPersistNextBitmapId {
            get {
                return this.doPersistNextBitmapIdField;
            }
            set {
                this.doPersistNextBitmapIdField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doPersistNextBitmapIdSpecified {
            get {
                return this.doPersistNextBitmapIdFieldSpecified;
            }
            set {
                this.doPersistNextBitmapIdFieldSpecified = value;
            }
        }

        public string cloningMode {
            get {
                return this.cloningModeField;
            }
            set {
                this.cloningModeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute("servicesToSuspend")]
        public string[] servicesToSuspend {
            get {
                return this.servicesToSuspendField;
            }
            set {
                this.servicesToSuspendField = value;
            }
        }

        public ConverterThrottlingParams throttlingParams {
            get {
                return this.throttlingParamsField;
            }
            set {
                this.throttlingParamsField = value;
            }
        }

        public bool skipCopyingRestoreCheckpointData {
            get {
                return this.skipCopyingRestoreCheckpointDataField;
            }
            set {
                this.skipCopyingRestoreCheckpointDataField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool skipCopyingRestoreCheckpointDataSpecified {
            get {
                return this.skipCopyingRestoreCheckpointDataFieldSpecified;
            }
            set {
                this.skipCopyingRestoreCheckpointDataFieldSpecified = value;
            }
        }

        public bool skipUnwantedFiles {
            get {
                return this.skipUnwantedFilesField;
            }
            set {
                this.skipUnwantedFilesField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool skipUnwantedFilesSpecified {
            get {
                return this.skipUnwantedFilesFieldSpecified;
            }
            set {
                this.skipUnwantedFilesFieldSpecified = value;
            }
        }

        public bool doReconfig {
            get {
                return this.doReconfigField;
            }
            set {
                this.doReconfigField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doReconfigSpecified {
            get {
                return this.doReconfigFieldSpecified;
            }
            set {
                this.doReconfigFieldSpecified = value;
            }
        }

        public ConverterHelperVmNetworkParams helperVmNetworkParams {
            get {
                return this.helperVmNetworkParamsField;
            }
            set {
                this.helperVmNetworkParamsField = value;
            }
        }

        public bool optimizedPartitionAlignment {
            get {
                return this.optimizedPartitionAlignmentField;
            }
            set {
                this.optimizedPartitionAlignmentField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool optimizedPartitionAlignmentSpecified {
            get {
                return this.optimizedPartitionAlignmentFieldSpecified;
            }
            set {
                this.optimizedPartitionAlignmentFieldSpecified = value;
            }
        }

        public bool useProxyMode {
            get {
                return this.useProxyModeField;
            }
            set {
                this.useProxyModeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useProxyModeSpecified {
            get {
                return this.useProxyModeFieldSpecified;
            }
            set {
                this.useProxyModeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterServerConversionConversionJobInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterServerJobJobInfo : DynamicData {
        private string keyField;

        private string ownerField;

        private string stateField;

        private ManagedObjectReference activeTaskField;

        private System.DateTime creationTimeField;

        private System.DateTime lastModifiedTimeField;

        private LocalizedMethodFault mostRecentErrorField;

        private int numConsecutiveErrorsField;

        private System.DateTime lastRunStartTimeField;

        private bool lastRunStartTimeFieldSpecified;

        private System.DateTime lastRunCompleteTimeField;

        private bool lastRunCompleteTimeFieldSpecified;

        private System.DateTime nextRunStartTimeField;

        private bool nextRunStartTimeFieldSpecified;

        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }

        public string owner {
            get {
                return this.ownerField;
            }
            set {
                this.ownerField = value;
            }
        }

        public string state {
            get {
                return this.stateField;
            }
            set {
                this.stateField = value;
            }
        }

        public ManagedObjectReference activeTask {
            get {
                return this.activeTaskField;
            }
            set {
                this.activeTaskField = value;
            }
        }

        public System.DateTime creationTime {
            get {
                return this.creationTimeField;
            }
            set {
                this.creationTimeField = value;
            }
        }

        public System.DateTime lastModifiedTime {
            get {
                return this.lastModifiedTimeField;
            }
            set {
                this.lastModifiedTimeField = value;
            }
        }

        public LocalizedMethodFault mostRecentError {
            get {
                return this.mostRecentErrorField;
            }
            set {
                this.mostRecentErrorField = value;
            }
        }

        public int numConsecutiveErrors {
            get {
                return this.numConsecutiveErrorsField;
            }
            set {
                this.numConsecutiveErrorsField = value;
            }
        }

        public System.DateTime lastRunStartTime {
            get {
                return this.lastRunStartTimeField;
            }
            set {
                this.lastRunStartTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastRunStartTimeSpecified {
            get {
                return this.lastRunStartTimeFieldSpecified;
            }
            set {
                this.lastRunStartTimeFieldSpecified = value;
            }
        }

        public System.DateTime lastRunCompleteTime {
            get {
                return this.lastRunCompleteTimeField;
            }
            set {
                this.lastRunCompleteTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lastRunCompleteTimeSpecified {
            get {
                return this.lastRunCompleteTimeFieldSpecified;
            }
            set {
                this.lastRunCompleteTimeFieldSpecified = value;
            }
        }

        public System.DateTime nextRunStartTime {
            get {
                return this.nextRunStartTimeField;
            }
            set {
                this.nextRunStartTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nextRunStartTimeSpecified {
            get {
                return this.nextRunStartTimeFieldSpecified;
            }
            set {
                this.nextRunStartTimeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterServerConversionConversionJobInfo : ConverterServerJobJobInfo {
        private ManagedObjectReference jobField;

        private ConverterComputerSpec targetVmField;

        private ManagedObjectReference scheduledTaskField;

        private string sourceField;

        private string targetField;

        private bool editableField;

        private bool editableFieldSpecified;

        private string descriptionIdField;

        public ManagedObjectReference job {
            get {
                return this.jobField;
            }
            set {
                this.jobField = value;
            }
        }

        public ConverterComputerSpec targetVm {
            get {
                return this.targetVmField;
            }
            set {
                this.targetVmField = value;
            }
        }

        public ManagedObjectReference scheduledTask {
            get {
                return this.scheduledTaskField;
            }
            set {
                this.scheduledTaskField = value;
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

        public bool editable {
            get {
                return this.editableField;
            }
            set {
                this.editableField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool editableSpecified {
            get {
                return this.editableFieldSpecified;
            }
            set {
                this.editableFieldSpecified = value;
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterLicenseFeatureInfo : DynamicData {
        private string keyField;

        private string featureNameField;

        private string featureDescriptionField;

        private System.DateTime expiresOnField;

        private bool expiresOnFieldSpecified;

        public string key {
            get {
                return this.keyField;
            }
            set {
                this.keyField = value;
            }
        }

        public string featureName {
            get {
                return this.featureNameField;
            }
            set {
                this.featureNameField = value;
            }
        }

        public string featureDescription {
            get {
                return this.featureDescriptionField;
            }
            set {
                this.featureDescriptionField = value;
            }
        }

        public System.DateTime expiresOn {
            get {
                return this.expiresOnField;
            }
            set {
                this.expiresOnField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool expiresOnSpecified {
            get {
                return this.expiresOnFieldSpecified;
            }
            set {
                this.expiresOnFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterSnapshotInfo : DynamicData {
        private int snapshotIdField;

        private string snapshotTypeField;

        private string backupTypeField;

        private System.DateTime backupTimeField;

        private bool backupTimeFieldSpecified;

        private string bitmapIdField;

        public int snapshotId {
            get {
                return this.snapshotIdField;
            }
            set {
                this.snapshotIdField = value;
            }
        }

        public string snapshotType {
            get {
                return this.snapshotTypeField;
            }
            set {
                this.snapshotTypeField = value;
            }
        }

        public string backupType {
            get {
                return this.backupTypeField;
            }
            set {
                this.backupTypeField = value;
            }
        }

        public System.DateTime backupTime {
            get {
                return this.backupTimeField;
            }
            set {
                this.backupTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool backupTimeSpecified {
            get {
                return this.backupTimeFieldSpecified;
            }
            set {
                this.backupTimeFieldSpecified = value;
            }
        }

        public string bitmapId {
            get {
                return this.bitmapIdField;
            }
            set {
                this.bitmapIdField = value;
            }
        }
    }
}
