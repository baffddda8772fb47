namespace ConverterApi {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterNetworkInfo : DynamicData {
        
        private ConverterNetworkInfoNicInfo[] nicField;
        
        [System.Xml.Serialization.XmlElementAttribute("nic")]
        public ConverterNetworkInfoNicInfo[] nic {
            get {
                return this.nicField;
            }
            set {
                this.nicField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterNetworkInfoHostedNicInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterNetworkInfoManagedNicInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterNetworkInfoLiveNicInfo))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterNetworkInfoNicInfo : DynamicData {
        
        private string nicIdField;
        
        private bool connectedField;
        
        private string labelField;
        
        public string nicId {
            get {
                return this.nicIdField;
            }
            set {
                this.nicIdField = value;
            }
        }
        
        public bool connected {
            get {
                return this.connectedField;
            }
            set {
                this.connectedField = value;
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
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterNetworkInfoHostedNicInfo : ConverterNetworkInfoNicInfo {
        
        private ConverterNetworkInfoHostedNicInfoConnectionType connectionTypeField;
        
        private bool connectionTypeFieldSpecified;
        
        public ConverterNetworkInfoHostedNicInfoConnectionType connectionType {
            get {
                return this.connectionTypeField;
            }
            set {
                this.connectionTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool connectionTypeSpecified {
            get {
                return this.connectionTypeFieldSpecified;
            }
            set {
                this.connectionTypeFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterNetworkInfoManagedNicInfo : ConverterNetworkInfoNicInfo {
        
        private string networkField;
        
        private string controllerTypeField;
        
        public string network {
            get {
                return this.networkField;
            }
            set {
                this.networkField = value;
            }
        }
        
        public string controllerType {
            get {
                return this.controllerTypeField;
            }
            set {
                this.controllerTypeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterNetworkInfoLiveNicInfo : ConverterNetworkInfoNicInfo {
        
        private string[] ipAddressField;
        
        [System.Xml.Serialization.XmlElementAttribute("ipAddress")]
        public string[] ipAddress {
            get {
                return this.ipAddressField;
            }
            set {
                this.ipAddressField = value;
            }
        }
    }
}
