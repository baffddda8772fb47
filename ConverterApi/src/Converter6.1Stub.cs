using System.Xml.Serialization;

namespace ConverterApi {
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MonthlyTaskScheduler))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MonthlyByWeekdayTaskScheduler))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MonthlyByDayTaskScheduler))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(WeeklyTaskScheduler))]
    public class DailyTaskScheduler : HourlyTaskScheduler {
        
        private int hourField;
        
        /// <remarks/>
        public int hour {
            get {
                return this.hourField;
            }
            set {
                this.hourField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MonthlyByWeekdayTaskScheduler))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MonthlyByDayTaskScheduler))]
    public class MonthlyTaskScheduler : DailyTaskScheduler {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    public class MonthlyByWeekdayTaskScheduler : MonthlyTaskScheduler {
        
        private WeekOfMonth offsetField;
        
        private DayOfWeek weekdayField;
        
        /// <remarks/>
        public WeekOfMonth offset {
            get {
                return this.offsetField;
            }
            set {
                this.offsetField = value;
            }
        }
        
        /// <remarks/>
        public DayOfWeek weekday {
            get {
                return this.weekdayField;
            }
            set {
                this.weekdayField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    public class MonthlyByDayTaskScheduler : MonthlyTaskScheduler {
        
        private int dayField;
        
        /// <remarks/>
        public int day {
            get {
                return this.dayField;
            }
            set {
                this.dayField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    public class WeeklyTaskScheduler : DailyTaskScheduler {
        
        private bool sundayField;
        
        private bool mondayField;
        
        private bool tuesdayField;
        
        private bool wednesdayField;
        
        private bool thursdayField;
        
        private bool fridayField;
        
        private bool saturdayField;
        
        /// <remarks/>
        public bool sunday {
            get {
                return this.sundayField;
            }
            set {
                this.sundayField = value;
            }
        }
        
        /// <remarks/>
        public bool monday {
            get {
                return this.mondayField;
            }
            set {
                this.mondayField = value;
            }
        }
        
        /// <remarks/>
        public bool tuesday {
            get {
                return this.tuesdayField;
            }
            set {
                this.tuesdayField = value;
            }
        }
        
        /// <remarks/>
        public bool wednesday {
            get {
                return this.wednesdayField;
            }
            set {
                this.wednesdayField = value;
            }
        }
        
        /// <remarks/>
        public bool thursday {
            get {
                return this.thursdayField;
            }
            set {
                this.thursdayField = value;
            }
        }
        
        /// <remarks/>
        public bool friday {
            get {
                return this.fridayField;
            }
            set {
                this.fridayField = value;
            }
        }
        
        /// <remarks/>
        public bool saturday {
            get {
                return this.saturdayField;
            }
            set {
                this.saturdayField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    public class OnceTaskScheduler : TaskScheduler {
        
        private System.DateTime runAtField;
        
        private bool runAtFieldSpecified;
        
        /// <remarks/>
        public System.DateTime runAt {
            get {
                return this.runAtField;
            }
            set {
                this.runAtField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool runAtSpecified {
            get {
                return this.runAtFieldSpecified;
            }
            set {
                this.runAtFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    public class AfterStartupTaskScheduler : TaskScheduler {
        
        private int minuteField;
        
        /// <remarks/>
        public int minute {
            get {
                return this.minuteField;
            }
            set {
                this.minuteField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterEstimationResult : DynamicData {
        
        private float percentCompleteField;
        
        private bool percentCompleteFieldSpecified;
        
        private int estimatedTimeRemainingInSecField;
        
        private bool estimatedTimeRemainingInSecFieldSpecified;
        
        /// <remarks/>
        public float percentComplete {
            get {
                return this.percentCompleteField;
            }
            set {
                this.percentCompleteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool percentCompleteSpecified {
            get {
                return this.percentCompleteFieldSpecified;
            }
            set {
                this.percentCompleteFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int estimatedTimeRemainingInSec {
            get {
                return this.estimatedTimeRemainingInSecField;
            }
            set {
                this.estimatedTimeRemainingInSecField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool estimatedTimeRemainingInSecSpecified {
            get {
                return this.estimatedTimeRemainingInSecFieldSpecified;
            }
            set {
                this.estimatedTimeRemainingInSecFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterServerJobJobRunSpec : DynamicData {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterTransactionParams : DynamicData {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterLicenseInfo : DynamicData {
        
        private string entityIdField;
        
        private bool p2vProtectionEnabledField;
        
        private bool srmSanEnabledField;
        
        private bool srmHbrEnabledField;
        
        private bool evaluationField;
        
        private bool expiredField;
        
        private System.DateTime expiresOnField;
        
        private bool expiresOnFieldSpecified;
        
        private int totalField;
        
        private int usedField;
        
        /// <remarks/>
        public string entityId {
            get {
                return this.entityIdField;
            }
            set {
                this.entityIdField = value;
            }
        }
        
        /// <remarks/>
        public bool p2vProtectionEnabled {
            get {
                return this.p2vProtectionEnabledField;
            }
            set {
                this.p2vProtectionEnabledField = value;
            }
        }
        
        /// <remarks/>
        public bool srmSanEnabled {
            get {
                return this.srmSanEnabledField;
            }
            set {
                this.srmSanEnabledField = value;
            }
        }
        
        /// <remarks/>
        public bool srmHbrEnabled {
            get {
                return this.srmHbrEnabledField;
            }
            set {
                this.srmHbrEnabledField = value;
            }
        }
        
        /// <remarks/>
        public bool evaluation {
            get {
                return this.evaluationField;
            }
            set {
                this.evaluationField = value;
            }
        }
        
        /// <remarks/>
        public bool expired {
            get {
                return this.expiredField;
            }
            set {
                this.expiredField = value;
            }
        }
        
        /// <remarks/>
        public System.DateTime expiresOn {
            get {
                return this.expiresOnField;
            }
            set {
                this.expiresOnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool expiresOnSpecified {
            get {
                return this.expiresOnFieldSpecified;
            }
            set {
                this.expiresOnFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int total {
            get {
                return this.totalField;
            }
            set {
                this.totalField = value;
            }
        }
        
        /// <remarks/>
        public int used {
            get {
                return this.usedField;
            }
            set {
                this.usedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterAgentManagerAgentDeploymentResult : DynamicData {
        
        private ConverterAgentManagerDeploymentStatus statusField;
        
        private string sslThumbprintField;
        
        /// <remarks/>
        public ConverterAgentManagerDeploymentStatus status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        /// <remarks/>
        public string sslThumbprint {
            get {
                return this.sslThumbprintField;
            }
            set {
                this.sslThumbprintField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterDefaultVMReconfigurationParamsResult : DynamicData {
        
        private ConverterDefaultVMReconfigurationParams defaultVMReconfigurationParamsField;
        
        private ConverterPropertyInfo[] infoField;
        
        /// <remarks/>
        public ConverterDefaultVMReconfigurationParams defaultVMReconfigurationParams {
            get {
                return this.defaultVMReconfigurationParamsField;
            }
            set {
                this.defaultVMReconfigurationParamsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("info")]
        public ConverterPropertyInfo[] info {
            get {
                return this.infoField;
            }
            set {
                this.infoField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterDefaultVMReconfigurationParams : DynamicData {
        
        private ConverterConversionParams conversionParamsField;
        
        private ConverterVMReconfigurationCapabilities vmReconfigurationCapabilitiesField;
        
        /// <remarks/>
        public ConverterConversionParams conversionParams {
            get {
                return this.conversionParamsField;
            }
            set {
                this.conversionParamsField = value;
            }
        }
        
        /// <remarks/>
        public ConverterVMReconfigurationCapabilities vmReconfigurationCapabilities {
            get {
                return this.vmReconfigurationCapabilitiesField;
            }
            set {
                this.vmReconfigurationCapabilitiesField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterConversionParams : DynamicData {
        
        private bool doCloneField;
        
        private bool doCloneFieldSpecified;
        
        private ConverterCloningParams cloningParamsField;
        
        private bool doReconfigField;
        
        private bool doReconfigFieldSpecified;
        
        private ConverterReconfigParams reconfigParamsField;
        
        private bool doInstallToolsField;
        
        private bool doInstallToolsFieldSpecified;
        
        private bool doCustomizeField;
        
        private bool doCustomizeFieldSpecified;
        
        private ConverterCustomizationParams customizationParamsField;
        
        private bool doUninstallAgentField;
        
        private bool doUninstallAgentFieldSpecified;
        
        private bool powerOnTargetVMField;
        
        private bool powerOnTargetVMFieldSpecified;
        
        private bool removeRestoreCheckpointsField;
        
        private bool removeRestoreCheckpointsFieldSpecified;
        
        private ConverterHelperVmNetworkParams helperVmNetworkParamsField;
        
        private ConverterThrottlingParams throttlingParamsField;
        
        /// <remarks/>
        public bool doClone {
            get {
                return this.doCloneField;
            }
            set {
                this.doCloneField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doCloneSpecified {
            get {
                return this.doCloneFieldSpecified;
            }
            set {
                this.doCloneFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ConverterCloningParams cloningParams {
            get {
                return this.cloningParamsField;
            }
            set {
                this.cloningParamsField = value;
            }
        }
        
        /// <remarks/>
        public bool doReconfig {
            get {
                return this.doReconfigField;
            }
            set {
                this.doReconfigField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doReconfigSpecified {
            get {
                return this.doReconfigFieldSpecified;
            }
            set {
                this.doReconfigFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ConverterReconfigParams reconfigParams {
            get {
                return this.reconfigParamsField;
            }
            set {
                this.reconfigParamsField = value;
            }
        }
        
        /// <remarks/>
        public bool doInstallTools {
            get {
                return this.doInstallToolsField;
            }
            set {
                this.doInstallToolsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doInstallToolsSpecified {
            get {
                return this.doInstallToolsFieldSpecified;
            }
            set {
                this.doInstallToolsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool doCustomize {
            get {
                return this.doCustomizeField;
            }
            set {
                this.doCustomizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doCustomizeSpecified {
            get {
                return this.doCustomizeFieldSpecified;
            }
            set {
                this.doCustomizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ConverterCustomizationParams customizationParams {
            get {
                return this.customizationParamsField;
            }
            set {
                this.customizationParamsField = value;
            }
        }
        
        /// <remarks/>
        public bool doUninstallAgent {
            get {
                return this.doUninstallAgentField;
            }
            set {
                this.doUninstallAgentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doUninstallAgentSpecified {
            get {
                return this.doUninstallAgentFieldSpecified;
            }
            set {
                this.doUninstallAgentFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool powerOnTargetVM {
            get {
                return this.powerOnTargetVMField;
            }
            set {
                this.powerOnTargetVMField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool powerOnTargetVMSpecified {
            get {
                return this.powerOnTargetVMFieldSpecified;
            }
            set {
                this.powerOnTargetVMFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool removeRestoreCheckpoints {
            get {
                return this.removeRestoreCheckpointsField;
            }
            set {
                this.removeRestoreCheckpointsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool removeRestoreCheckpointsSpecified {
            get {
                return this.removeRestoreCheckpointsFieldSpecified;
            }
            set {
                this.removeRestoreCheckpointsFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public ConverterHelperVmNetworkParams helperVmNetworkParams {
            get {
                return this.helperVmNetworkParamsField;
            }
            set {
                this.helperVmNetworkParamsField = value;
            }
        }
        
        /// <remarks/>
        public ConverterThrottlingParams throttlingParams {
            get {
                return this.throttlingParamsField;
            }
            set {
                this.throttlingParamsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterCloningParams : DynamicData {
        
        private ConverterTargetVmSpec targetField;
        
        private ConverterStorageParams storageParamsField;
        
        private ConverterNetworkParams networkParamsField;
        
        private ConverterBasicHardwareParams basicHardwareParamsField;
        
        private ConverterIncrementalP2VCloningParams incrementalP2VCloningParamsField;
        
        private string[] prevBitmapIdsField;
        
        private string nextBitmapIdField;
        
        private bool snapshotSourceField;
        
        private bool snapshotSourceFieldSpecified;
        
        private bool preserveDeviceBackingField;
        
        private bool preserveDeviceBackingFieldSpecified;
        
        private bool preserveIdentityField;
        
        private bool preserveIdentityFieldSpecified;
        
        private bool doSynchronizeField;
        
        private bool doSynchronizeFieldSpecified;
        
        private bool doFinalizeField;
        
        private bool doFinalizeFieldSpecified;
        
        private string[] servicesToSuspendField;
        
        private bool useProxyModeField;
        
        private bool useProxyModeFieldSpecified;
        
        /// <remarks/>
        public ConverterTargetVmSpec target {
            get {
                return this.targetField;
            }
            set {
                this.targetField = value;
            }
        }
        
        /// <remarks/>
        public ConverterStorageParams storageParams {
            get {
                return this.storageParamsField;
            }
            set {
                this.storageParamsField = value;
            }
        }
        
        /// <remarks/>
        public ConverterNetworkParams networkParams {
            get {
                return this.networkParamsField;
            }
            set {
                this.networkParamsField = value;
            }
        }
        
        /// <remarks/>
        public ConverterBasicHardwareParams basicHardwareParams {
            get {
                return this.basicHardwareParamsField;
            }
            set {
                this.basicHardwareParamsField = value;
            }
        }
        
        /// <remarks/>
        public ConverterIncrementalP2VCloningParams incrementalP2VCloningParams {
            get {
                return this.incrementalP2VCloningParamsField;
            }
            set {
                this.incrementalP2VCloningParamsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("prevBitmapIds")]
        public string[] prevBitmapIds {
            get {
                return this.prevBitmapIdsField;
            }
            set {
                this.prevBitmapIdsField = value;
            }
        }
        
        /// <remarks/>
        public string nextBitmapId {
            get {
                return this.nextBitmapIdField;
            }
            set {
                this.nextBitmapIdField = value;
            }
        }
        
        /// <remarks/>
        public bool snapshotSource {
            get {
                return this.snapshotSourceField;
            }
            set {
                this.snapshotSourceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool snapshotSourceSpecified {
            get {
                return this.snapshotSourceFieldSpecified;
            }
            set {
                this.snapshotSourceFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool preserveDeviceBacking {
            get {
                return this.preserveDeviceBackingField;
            }
            set {
                this.preserveDeviceBackingField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool preserveDeviceBackingSpecified {
            get {
                return this.preserveDeviceBackingFieldSpecified;
            }
            set {
                this.preserveDeviceBackingFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool preserveIdentity {
            get {
                return this.preserveIdentityField;
            }
            set {
                this.preserveIdentityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool preserveIdentitySpecified {
            get {
                return this.preserveIdentityFieldSpecified;
            }
            set {
                this.preserveIdentityFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool doSynchronize {
            get {
                return this.doSynchronizeField;
            }
            set {
                this.doSynchronizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doSynchronizeSpecified {
            get {
                return this.doSynchronizeFieldSpecified;
            }
            set {
                this.doSynchronizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool doFinalize {
            get {
                return this.doFinalizeField;
            }
            set {
                this.doFinalizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doFinalizeSpecified {
            get {
                return this.doFinalizeFieldSpecified;
            }
            set {
                this.doFinalizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("servicesToSuspend")]
        public string[] servicesToSuspend {
            get {
                return this.servicesToSuspendField;
            }
            set {
                this.servicesToSuspendField = value;
            }
        }
        
        /// <remarks/>
        public bool useProxyMode {
            get {
                return this.useProxyModeField;
            }
            set {
                this.useProxyModeField = value;
            }
        }
        
        /// <remarks/>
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
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterTargetVmSpec : DynamicData {
        
        private string nameField;
        
        private ConverterTargetVmSpecVmLocation locationField;
        
        private string productVersionField;
        
        private string hardwareVersionField;
        
        /// <remarks/>
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        public ConverterTargetVmSpecVmLocation location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        /// <remarks/>
        public string productVersion {
            get {
                return this.productVersionField;
            }
            set {
                this.productVersionField = value;
            }
        }
        
        /// <remarks/>
        public string hardwareVersion {
            get {
                return this.hardwareVersionField;
            }
            set {
                this.hardwareVersionField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterTargetVmSpecManagedVmLocation))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterTargetVmSpecHostedVmLocation))]
    public class ConverterTargetVmSpecVmLocation : DynamicData {
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterTargetVmSpecManagedVmLocation : ConverterTargetVmSpecVmLocation {
        
        private ConverterVimConnectionSpec vimConnectField;
        
        private ManagedObjectReference vmFolderField;
        
        private ManagedObjectReference hostField;
        
        private ManagedObjectReference resourcePoolField;
        
        private ManagedObjectReference computeResourceField;
        
        private string vmFolderNameField;
        
        private string hostNameField;
        
        private string resourcePoolNameField;
        
        private string computeResourceNameField;
        
        /// <remarks/>
        public ConverterVimConnectionSpec vimConnect {
            get {
                return this.vimConnectField;
            }
            set {
                this.vimConnectField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference vmFolder {
            get {
                return this.vmFolderField;
            }
            set {
                this.vmFolderField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference resourcePool {
            get {
                return this.resourcePoolField;
            }
            set {
                this.resourcePoolField = value;
            }
        }
        
        /// <remarks/>
        public ManagedObjectReference computeResource {
            get {
                return this.computeResourceField;
            }
            set {
                this.computeResourceField = value;
            }
        }
        
        /// <remarks/>
        public string vmFolderName {
            get {
                return this.vmFolderNameField;
            }
            set {
                this.vmFolderNameField = value;
            }
        }
        
        /// <remarks/>
        public string hostName {
            get {
                return this.hostNameField;
            }
            set {
                this.hostNameField = value;
            }
        }
        
        /// <remarks/>
        public string resourcePoolName {
            get {
                return this.resourcePoolNameField;
            }
            set {
                this.resourcePoolNameField = value;
            }
        }
        
        /// <remarks/>
        public string computeResourceName {
            get {
                return this.computeResourceNameField;
            }
            set {
                this.computeResourceNameField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterTargetVmSpecHostedVmLocation : ConverterTargetVmSpecVmLocation {
        
        private string directoryField;
        
        private string vmxFileNameField;
        
        private string networkUsernameField;
        
        private string networkPasswordField;
        
        /// <remarks/>
        public string directory {
            get {
                return this.directoryField;
            }
            set {
                this.directoryField = value;
            }
        }
        
        /// <remarks/>
        public string vmxFileName {
            get {
                return this.vmxFileNameField;
            }
            set {
                this.vmxFileNameField = value;
            }
        }
        
        /// <remarks/>
        public string networkUsername {
            get {
                return this.networkUsernameField;
            }
            set {
                this.networkUsernameField = value;
            }
        }
        
        /// <remarks/>
        public string networkPassword {
            get {
                return this.networkPasswordField;
            }
            set {
                this.networkPasswordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public class ConverterStorageParams : DynamicData {
        
        private string cloningModeField;
        
        private string diskControllerTypeField;
        
        private ConverterStorageParamsTargetDiskParams[] targetDiskParamsField;
        
        private bool skipUnwantedFilesField;
        
        private bool skipUnwantedFilesFieldSpecified;
        
        private string vmxDatastoreNameField;
        
        private int resizeRatioField;
        
        private bool resizeRatioFieldSpecified;
        
        private long minVolumeSizeField;
        
        private bool minVolumeSizeFieldSpecified;
        
        private bool optimizedPartitionAlignmentField;
        
        private bool optimizedPartitionAlignmentFieldSpecified;
        
        /// <remarks/>
        public string cloningMode {
            get {
                return this.cloningModeField;
            }
            set {
                this.cloningModeField = value;
            }
        }
        
        /// <remarks/>
        public string diskControllerType {
            get {
                return this.diskControllerTypeField;
            }
            set {
                this.diskControllerTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("targetDiskParams")]
        public ConverterStorageParamsTargetDiskParams[] targetDiskParams {
            get {
                return this.targetDiskParamsField;
            }
            set {
                this.targetDiskParamsField = value;
            }
        }
        
        /// <remarks/>
        public bool skipUnwantedFiles {
            get {
                return this.skipUnwantedFilesField;
            }
            set {
                this.skipUnwantedFilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool skipUnwantedFilesSpecified {
            get {
                return this.skipUnwantedFilesFieldSpecified;
            }
            set {
                this.skipUnwantedFilesFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string vmxDatastoreName {
            get {
                return this.vmxDatastoreNameField;
            }
            set {
                this.vmxDatastoreNameField = value;
            }
        }
        
        /// <remarks/>
        public int resizeRatio {
            get {
                return this.resizeRatioField;
            }
            set {
                this.resizeRatioField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool resizeRatioSpecified {
            get {
                return this.resizeRatioFieldSpecified;
            }
            set {
                this.resizeRatioFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public long minVolumeSize {
            get {
                return this.minVolumeSizeField;
            }
            set {
                this.minVolumeSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minVolumeSizeSpecified {
            get {
                return this.minVolumeSizeFieldSpecified;
            }
            set {
                this.minVolumeSizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool optimizedPartitionAlignment {
            get {
                return this.optimizedPartitionAlignmentField;
            }
            set {
                this.optimizedPartitionAlignmentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool optimizedPartitionAlignmentSpecified {
            get {
                return this.optimizedPartitionAlignmentFieldSpecified;
            }
            set {
                this.optimizedPartitionAlignmentFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStorageParamsHostedTargetDiskParams))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterStorageParamsManagedTargetDiskParams))]
    public class ConverterStorageParamsTargetDiskParams : DynamicData {
        
        private string sourceDiskIdField;
        
        private ConverterStorageParamsVolumeCloningParams[] volumesToCloneField;
        
        private string diskTypeField;
        
        private bool lvgField;
        
        private bool lvgFieldSpecified;
        
        private bool gptField;
        
        private bool gptFieldSpecified;
        
        /// <remarks/>
        public string sourceDiskId {
            get {
                return this.sourceDiskIdField;
            }
            set {
                this.sourceDiskIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("volumesToClone")]
        public ConverterStorageParamsVolumeCloningParams[] volumesToClone {
            get {
                return this.volumesToCloneField;
            }
            set {
                this.volumesToCloneField = value;
            }
        }
        
        /// <remarks/>
        public string diskType {
            get {
                return this.diskTypeField;
            }
            set {
                this.diskTypeField = value;
            }
        }
        
        /// <remarks/>
        public bool lvg {
            get {
                return this.lvgField;
            }
            set {
                this.lvgField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lvgSpecified {
            get {
                return this.lvgFieldSpecified;
            }
            set {
                this.lvgFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool gpt {
            get {
                return this.gptField;
            }
            set {
                this.gptField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool gptSpecified {
            get {
                return this.gptFieldSpecified;
            }
            set {
                this.gptFieldSpecified = value;
            }
        }
    }
}
