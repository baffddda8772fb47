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
    public partial class ConverterComputerOsInfo : DynamicData {
        private ConverterComputerOsInfoOsVersion osVersionField;
        
        private string hostnameField;
        
        private string activeVolumeIdField;
        
        private string systemVolumeIdField;
        
        private ConverterComputerOsInfoLogicalVolumeInfo[] logicalVolumeInfoField;
        
        private ConverterReconfigPrerequisites reconfigPrerequisitesField;
        
        private ConverterServiceInfo[] servicesField;
        
        private ConverterComputerOsInfoCapabilities capabilitiesField;
        
        private ConverterComputerOsInfoBootLoaderInfo bootLoaderInfoField;
        
        private string dracutField;
        
        /// <remarks/>
        public ConverterComputerOsInfoOsVersion osVersion {
            get {
                return this.osVersionField;
            }
            set {
                this.osVersionField = value;
            }
        }
        
        /// <remarks/>
        public string hostname {
            get {
                return this.hostnameField;
            }
            set {
                this.hostnameField = value;
            }
        }
        
        /// <remarks/>
        public string activeVolumeId {
            get {
                return this.activeVolumeIdField;
            }
            set {
                this.activeVolumeIdField = value;
            }
        }
        
        /// <remarks/>
        public string systemVolumeId {
            get {
                return this.systemVolumeIdField;
            }
            set {
                this.systemVolumeIdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("logicalVolumeInfo")]
        public ConverterComputerOsInfoLogicalVolumeInfo[] logicalVolumeInfo {
            get {
                return this.logicalVolumeInfoField;
            }
            set {
                this.logicalVolumeInfoField = value;
            }
        }
        
        /// <remarks/>
        public ConverterReconfigPrerequisites reconfigPrerequisites {
            get {
                return this.reconfigPrerequisitesField;
            }
            set {
                this.reconfigPrerequisitesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("services")]
        public ConverterServiceInfo[] services {
            get {
                return this.servicesField;
            }
            set {
                this.servicesField = value;
            }
        }
        
        /// <remarks/>
        public ConverterComputerOsInfoCapabilities capabilities {
            get {
                return this.capabilitiesField;
            }
            set {
                this.capabilitiesField = value;
            }
        }
        
        /// <remarks/>
        public ConverterComputerOsInfoBootLoaderInfo bootLoaderInfo {
            get {
                return this.bootLoaderInfoField;
            }
            set {
                this.bootLoaderInfoField = value;
            }
        }
        
        /// <remarks/>
        public string dracut {
            get {
                return this.dracutField;
            }
            set {
                this.dracutField = value;
            }
        }
    }
}
