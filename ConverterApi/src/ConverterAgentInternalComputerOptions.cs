namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentInternalComputerOptions : DynamicData {
        
        private bool nfsField;
        
        private bool nfsFieldSpecified;
        
        private bool readOnlyVolumesField;
        
        private bool readOnlyVolumesFieldSpecified;
        
        private bool nonPersistentDisksField;
        
        private bool nonPersistentDisksFieldSpecified;
        
        private bool pnpDriverField;
        
        private bool pnpDriverFieldSpecified;
        
        private string mountDirField;
        
        private bool nameJctsAfterGosDrvLtrsField;
        
        private bool nameJctsAfterGosDrvLtrsFieldSpecified;
        
        private bool useCachedIoField;
        
        private bool useCachedIoFieldSpecified;
        
        public bool nfs {
            get {
                return this.nfsField;
            }
            set {
                this.nfsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nfsSpecified {
            get {
                return this.nfsFieldSpecified;
            }
            set {
                this.nfsFieldSpecified = value;
            }
        }
        
        public bool readOnlyVolumes {
            get {
                return this.readOnlyVolumesField;
            }
            set {
                this.readOnlyVolumesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool readOnlyVolumesSpecified {
            get {
                return this.readOnlyVolumesFieldSpecified;
            }
            set {
                this.readOnlyVolumesFieldSpecified = value;
            }
        }
        
        public bool nonPersistentDisks
        {
            get
            {
                return this.nonPersistentDisksField;
            }
            set
            {
                this.nonPersistentDisksField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nonPersistentDisksSpecified {
            get {
                return this.nonPersistentDisksFieldSpecified;
            }
            set {
                this.nonPersistentDisksFieldSpecified = value;
            }
        }
        
        public bool pnpDriver {
            get {
                return this.pnpDriverField;
            }
            set {
                this.pnpDriverField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool pnpDriverSpecified {
            get {
                return this.pnpDriverFieldSpecified;
            }
            set {
                this.pnpDriverFieldSpecified = value;
            }
        }
        
        public string mountDir {
            get {
                return this.mountDirField;
            }
            set {
                this.mountDirField = value;
            }
        }
        
        public bool nameJctsAfterGosDrvLtrs {
            get {
                return this.nameJctsAfterGosDrvLtrsField;
            }
            set {
                this.nameJctsAfterGosDrvLtrsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool nameJctsAfterGosDrvLtrsSpecified {
            get {
                return this.nameJctsAfterGosDrvLtrsFieldSpecified;
            }
            set {
                this.nameJctsAfterGosDrvLtrsFieldSpecified = value;
            }
        }
        
        public bool useCachedIo {
            get {
                return this.useCachedIoField;
            }
            set {
                this.useCachedIoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useCachedIoSpecified {
            get {
                return this.useCachedIoFieldSpecified;
            }
            set {
                this.useCachedIoFieldSpecified = value;
            }
        }
    }
}
