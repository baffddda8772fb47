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
    public partial class ConverterComputerOsInfoOsVersion : DynamicData {
        private string guestOsIdField;
        
        private string displayNameField;
        
        private string osTypeField;
        
        private string osEditionField;
        
        private string distributionField;
        
        private int majorVersionField;
        
        private bool majorVersionFieldSpecified;
        
        private int minorVersionField;
        
        private bool minorVersionFieldSpecified;
        
        private string kernelVersionField;
        
        private bool os64BitField;
        
        private bool os64BitFieldSpecified;
        
        private string spLevelField;
        
        /// <remarks/>
        public string guestOsId {
            get {
                return this.guestOsIdField;
            }
            set {
                this.guestOsIdField = value;
            }
        }
        
        /// <remarks/>
        public string displayName {
            get {
                return this.displayNameField;
            }
            set {
                this.displayNameField = value;
            }
        }
        
        /// <remarks/>
        public string osType {
            get {
                return this.osTypeField;
            }
            set {
                this.osTypeField = value;
            }
        }
        
        /// <remarks/>
        public string osEdition {
            get {
                return this.osEditionField;
            }
            set {
                this.osEditionField = value;
            }
        }
        
        /// <remarks/>
        public string distribution {
            get {
                return this.distributionField;
            }
            set {
                this.distributionField = value;
            }
        }
        
        /// <remarks/>
        public int majorVersion {
            get {
                return this.majorVersionField;
            }
            set {
                this.majorVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool majorVersionSpecified {
            get {
                return this.majorVersionFieldSpecified;
            }
            set {
                this.majorVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public int minorVersion {
            get {
                return this.minorVersionField;
            }
            set {
                this.minorVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool minorVersionSpecified {
            get {
                return this.minorVersionFieldSpecified;
            }
            set {
                this.minorVersionFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string kernelVersion {
            get {
                return this.kernelVersionField;
            }
            set {
                this.kernelVersionField = value;
            }
        }
        
        /// <remarks/>
        public bool os64Bit {
            get {
                return this.os64BitField;
            }
            set {
                this.os64BitField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool os64BitSpecified {
            get {
                return this.os64BitFieldSpecified;
            }
            set {
                this.os64BitFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string spLevel {
            get {
                return this.spLevelField;
            }
            set {
                this.spLevelField = value;
            }
        }
    }
}
