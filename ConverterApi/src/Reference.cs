namespace ConverterApi {
    using System.Xml.Serialization;

    #pragma warning disable 1591

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VMwareDVSFeatureCapability))]
    public partial class DVSFeatureCapability : DynamicData {
        
        private bool networkResourceManagementSupportedField;
        
        private bool vmDirectPathGen2SupportedField;
        
        private string[] nicTeamingPolicyField;
        
        private int networkResourcePoolHighShareValueField;
        
        private bool networkResourcePoolHighShareValueFieldSpecified;
        
        private DVSNetworkResourceManagementCapability networkResourceManagementCapabilityField;
        
        private DVSHealthCheckCapability healthCheckCapabilityField;
        
        private DVSRollbackCapability rollbackCapabilityField;
        
        private DVSBackupRestoreCapability backupRestoreCapabilityField;
        
        private bool networkFilterSupportedField;
        
        private bool networkFilterSupportedFieldSpecified;
        
        public bool networkResourceManagementSupported {
            get {
                return this.networkResourceManagementSupportedField;
            }
            set {
                this.networkResourceManagementSupportedField = value;
            }
        }
        
        public bool vmDirectPathGen2Supported {
            get {
                return this.vmDirectPathGen2SupportedField;
            }
            set {
                this.vmDirectPathGen2SupportedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("nicTeamingPolicy")]
        public string[] nicTeamingPolicy {
            get {
                return this.nicTeamingPolicyField;
            }
            set {
                this.nicTeamingPolicyField = value;
            }
        }
        
        public int networkResourcePoolHighShareValue {
            get {
                return this.networkResourcePoolHighShareValueField;
            }
            set {
                this.networkResourcePoolHighShareValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkResourcePoolHighShareValueSpecified {
            get {
                return this.networkResourcePoolHighShareValueFieldSpecified;
            }
            set {
                this.networkResourcePoolHighShareValueFieldSpecified = value;
            }
        }
        
        public DVSNetworkResourceManagementCapability networkResourceManagementCapability {
            get {
                return this.networkResourceManagementCapabilityField;
            }
            set {
                this.networkResourceManagementCapabilityField = value;
            }
        }
        
        public DVSHealthCheckCapability healthCheckCapability {
            get {
                return this.healthCheckCapabilityField;
            }
            set {
                this.healthCheckCapabilityField = value;
            }
        }
        
        public DVSRollbackCapability rollbackCapability {
            get {
                return this.rollbackCapabilityField;
            }
            set {
                this.rollbackCapabilityField = value;
            }
        }
        
        public DVSBackupRestoreCapability backupRestoreCapability {
            get {
                return this.backupRestoreCapabilityField;
            }
            set {
                this.backupRestoreCapabilityField = value;
            }
        }
        
        public bool networkFilterSupported {
            get {
                return this.networkFilterSupportedField;
            }
            set {
                this.networkFilterSupportedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkFilterSupportedSpecified {
            get {
                return this.networkFilterSupportedFieldSpecified;
            }
            set {
                this.networkFilterSupportedFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    public partial class DVSNetworkResourceManagementCapability : DynamicData {
        
        private bool networkResourceManagementSupportedField;
        
        private int networkResourcePoolHighShareValueField;
        
        private bool qosSupportedField;
        
        private bool userDefinedNetworkResourcePoolsSupportedField;
        
        private bool networkResourceControlVersion3SupportedField;
        
        private bool networkResourceControlVersion3SupportedFieldSpecified;
        
        public bool networkResourceManagementSupported {
            get {
                return this.networkResourceManagementSupportedField;
            }
            set {
                this.networkResourceManagementSupportedField = value;
            }
        }
        
        public int networkResourcePoolHighShareValue {
            get {
                return this.networkResourcePoolHighShareValueField;
            }
            set {
                this.networkResourcePoolHighShareValueField = value;
            }
        }
        
        public bool qosSupported {
            get {
                return this.qosSupportedField;
            }
            set {
                this.qosSupportedField = value;
            }
        }
        
        public bool userDefinedNetworkResourcePoolsSupported {
            get {
                return this.userDefinedNetworkResourcePoolsSupportedField;
            }
            set {
                this.userDefinedNetworkResourcePoolsSupportedField = value;
            }
        }
        
        public bool networkResourceControlVersion3Supported {
            get {
                return this.networkResourceControlVersion3SupportedField;
            }
            set {
                this.networkResourceControlVersion3SupportedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool networkResourceControlVersion3SupportedSpecified {
            get {
                return this.networkResourceControlVersion3SupportedFieldSpecified;
            }
            set {
                this.networkResourceControlVersion3SupportedFieldSpecified = value;
            }
        }
    }
}
