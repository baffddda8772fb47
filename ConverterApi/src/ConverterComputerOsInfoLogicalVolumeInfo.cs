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
    public partial class ConverterComputerOsInfoLogicalVolumeInfo : DynamicData {
        private string volumeIdField;
        
        private string[] mountPointField;
        
        private ConverterComputerOsInfoVolumeCloneFlags volumeCloneFlagsField;
        
        /// <remarks/>
        public string volumeId {
            get {
                return this.volumeIdField;
            }
            set {
                this.volumeIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mountPoint")]
        public string[] mountPoint {
            get {
                return this.mountPointField;
            }
            set {
                this.mountPointField = value;
            }
        }
        
        /// <remarks/>
        public ConverterComputerOsInfoVolumeCloneFlags volumeCloneFlags {
            get {
                return this.volumeCloneFlagsField;
            }
            set {
                this.volumeCloneFlagsField = value;
            }
        }
    }
}
