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
    public partial class ConverterAgentInternalTargetStorageLayout : DynamicData {
        private bool diskToDiskMigrationField;
        
        private ConverterAgentInternalTargetStorageLayoutTargetDiskInfo[] disksField;
        
        private ConverterAgentInternalTargetStorageLayoutTargetVolumeInfo[] volumesField;
        
        private string targetProductVersionField;
        
        /// <remarks/>
        public bool diskToDiskMigration {
            get {
                return this.diskToDiskMigrationField;
            }
            set {
                this.diskToDiskMigrationField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("disks")]
        public ConverterAgentInternalTargetStorageLayoutTargetDiskInfo[] disks {
            get {
                return this.disksField;
            }
            set {
                this.disksField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("volumes")]
        public ConverterAgentInternalTargetStorageLayoutTargetVolumeInfo[] volumes {
            get {
                return this.volumesField;
            }
            set {
                this.volumesField = value;
            }
        }
        
        /// <remarks/>
        public string targetProductVersion {
            get {
                return this.targetProductVersionField;
            }
            set {
                this.targetProductVersionField = value;
            }
        }
    }
}
