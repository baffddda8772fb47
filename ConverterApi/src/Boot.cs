namespace ConverterApi {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterBootConfigInfoBcdEntryInfo : ConverterBootConfigInfoBootLoaderEntryInfo {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterBootConfigInfoGrubEntryInfo : ConverterBootConfigInfoBootLoaderEntryInfo {
        
        private string rootDiskField;
        
        private string kernelField;
        
        private string initrdField;
        
        public string rootDisk {
            get {
                return this.rootDiskField;
            }
            set {
                this.rootDiskField = value;
            }
        }
        
        public string kernel {
            get {
                return this.kernelField;
            }
            set {
                this.kernelField = value;
            }
        }
        
        public string initrd {
            get {
                return this.initrdField;
            }
            set {
                this.initrdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:converter")]
    public partial class ConverterBootConfigInfoBootIniEntryInfo : ConverterBootConfigInfoBootLoaderEntryInfo {
        
        private string arcnameField;
        
        private string systemDirectoryField;
        
        public string arcname {
            get {
                return this.arcnameField;
            }
            set {
                this.arcnameField = value;
            }
        }
        
        public string systemDirectory {
            get {
                return this.systemDirectoryField;
            }
            set {
                this.systemDirectoryField = value;
            }
        }
    }
}
