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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalVolumeFileCloningOptions))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalVolumeBlockCloningOptions))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConverterAgentInternalVolumeCloningOptions : DynamicData {
        private bool skipPageFilesField;
        
        private bool skipBadBlocksField;
        
        private bool skipSystemRestoreField;
        
        private bool compareTargetToSourceField;
        
        /// <remarks/>
        public bool skipPageFiles {
            get {
                return this.skipPageFilesField;
            }
            set {
                this.skipPageFilesField = value;
            }
        }
        
        /// <remarks/>
        public bool skipBadBlocks {
            get {
                return this.skipBadBlocksField;
            }
            set {
                this.skipBadBlocksField = value;
            }
        }
        
        /// <remarks/>
        public bool skipSystemRestore {
            get {
                return this.skipSystemRestoreField;
            }
            set {
                this.skipSystemRestoreField = value;
            }
        }
        
        /// <remarks/>
        public bool compareTargetToSource {
            get {
                return this.compareTargetToSourceField;
            }
            set {
                this.compareTargetToSourceField = value;
            }
        }
    }
}
