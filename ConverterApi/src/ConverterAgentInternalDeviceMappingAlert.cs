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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalNoGOSIdMappingAlert))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalSCSI2IDECdromMappingAlert))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalIDE2SCSIDeviceMappingAlert))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalDeviceDroppedDeviceMappingAlert))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalNoNetworkConfiguredDeviceMappingAlert))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConverterAgentInternalDeviceMappingAlert : DynamicData {
        private string alertMessageField;
        
        private bool needsForcingField;
        
        private VirtualDevice deviceField;
        
        /// <remarks/>
        public string alertMessage {
            get {
                return this.alertMessageField;
            }
            set {
                this.alertMessageField = value;
            }
        }
        
        /// <remarks/>
        public bool needsForcing {
            get {
                return this.needsForcingField;
            }
            set {
                this.needsForcingField = value;
            }
        }
        
        /// <remarks/>
        public VirtualDevice device {
            get {
                return this.deviceField;
            }
            set {
                this.deviceField = value;
            }
        }
    }
}
