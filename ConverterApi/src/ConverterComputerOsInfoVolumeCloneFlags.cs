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
    public partial class ConverterComputerOsInfoVolumeCloneFlags : DynamicData {
        private long minSizeInBytesField;
        
        private bool canBeSkippedField;
        
        private bool canBeResizedField;
        
        private bool canBeMovedToAnotherDiskField;
        
        private bool canChangeClusterSizeField;
        
        private bool canChangeClusterSizeFieldSpecified;
        
        private bool canChangeTypeField;
        
        private bool canChangeTypeFieldSpecified;
        
        /// <remarks/>
        public long minSizeInBytes {
            get {
                return this.minSizeInBytesField;
            }
            set {
                this.minSizeInBytesField = value;
            }
        }
        
        /// <remarks/>
        public bool canBeSkipped {
            get {
                return this.canBeSkippedField;
            }
            set {
                this.canBeSkippedField = value;
            }
        }
        
        /// <remarks/>
        public bool canBeResized {
            get {
                return this.canBeResizedField;
            }
            set {
                this.canBeResizedField = value;
            }
        }
        
        /// <remarks/>
        public bool canBeMovedToAnotherDisk {
            get {
                return this.canBeMovedToAnotherDiskField;
            }
            set {
                this.canBeMovedToAnotherDiskField = value;
            }
        }
        
        /// <remarks/>
        public bool canChangeClusterSize {
            get {
                return this.canChangeClusterSizeField;
            }
            set {
                this.canChangeClusterSizeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canChangeClusterSizeSpecified {
            get {
                return this.canChangeClusterSizeFieldSpecified;
            }
            set {
                this.canChangeClusterSizeFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public bool canChangeType {
            get {
                return this.canChangeTypeField;
            }
            set {
                this.canChangeTypeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool canChangeTypeSpecified {
            get {
                return this.canChangeTypeFieldSpecified;
            }
            set {
                this.canChangeTypeFieldSpecified = value;
            }
        }
    }
}
