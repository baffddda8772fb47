namespace ConverterApi {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConverterAgentInternalDeviceMappingResult : DynamicData {
        private VirtualMachineConfigSpec configField;
        
        private ConverterAgentInternalDeviceMappingAlert[] alertsField;
        
        private ConverterAgentInternalTargetStorageLayout targetStorageLayoutField;
        
        /// <remarks/>
        public VirtualMachineConfigSpec config {
            get {
                return this.configField;
            }
            set {
                this.configField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("alerts")]
        public ConverterAgentInternalDeviceMappingAlert[] alerts {
            get {
                return this.alertsField;
            }
            set {
                this.alertsField = value;
            }
        }
        
        /// <remarks/>
        public ConverterAgentInternalTargetStorageLayout targetStorageLayout {
            get {
                return this.targetStorageLayoutField;
            }
            set {
                this.targetStorageLayoutField = value;
            }
        }
    }
}
