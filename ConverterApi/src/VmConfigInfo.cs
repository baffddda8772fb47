namespace ConverterApi {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VAppConfigInfo))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
    public partial class VmConfigInfo : DynamicData {
        
        private VAppProductInfo[] productField;
        
        private VAppPropertyInfo[] propertyField;
        
        private VAppIPAssignmentInfo ipAssignmentField;
        
        private string[] eulaField;
        
        private VAppOvfSectionInfo[] ovfSectionField;
        
        private string[] ovfEnvironmentTransportField;
        
        private bool installBootRequiredField;
        
        private int installBootStopDelayField;
        
        [System.Xml.Serialization.XmlElementAttribute("product")]
        public VAppProductInfo[] product {
            get {
                return this.productField;
            }
            set {
                this.productField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("property")]
        public VAppPropertyInfo[] property {
            get {
                return this.propertyField;
            }
            set {
                this.propertyField = value;
            }
        }
        
        public VAppIPAssignmentInfo ipAssignment {
            get {
                return this.ipAssignmentField;
            }
            set {
                this.ipAssignmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("eula")]
        public string[] eula {
            get {
                return this.eulaField;
            }
            set {
                this.eulaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ovfSection")]
        public VAppOvfSectionInfo[] ovfSection {
            get {
                return this.ovfSectionField;
            }
            set {
                this.ovfSectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ovfEnvironmentTransport")]
        public string[] ovfEnvironmentTransport {
            get {
                return this.ovfEnvironmentTransportField;
            }
            set {
                this.ovfEnvironmentTransportField = value;
            }
        }
        
        public bool installBootRequired {
            get {
                return this.installBootRequiredField;
            }
            set {
                this.installBootRequiredField = value;
            }
        }
        
        public int installBootStopDelay {
            get {
                return this.installBootStopDelayField;
            }
            set {
                this.installBootStopDelayField = value;
            }
        }
    }
}
