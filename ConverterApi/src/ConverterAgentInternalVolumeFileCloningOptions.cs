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
    public partial class ConverterAgentInternalVolumeFileCloningOptions : ConverterAgentInternalVolumeCloningOptions {
        private bool enableWriteCachingField;
        
        private bool skipTempFilesField;
        
        private bool skipTempInternetFilesField;
        
        /// <remarks/>
        public bool enableWriteCaching {
            get {
                return this.enableWriteCachingField;
            }
            set {
                this.enableWriteCachingField = value;
            }
        }
        
        /// <remarks/>
        public bool skipTempFiles {
            get {
                return this.skipTempFilesField;
            }
            set {
                this.skipTempFilesField = value;
            }
        }
        
        /// <remarks/>
        public bool skipTempInternetFiles {
            get {
                return this.skipTempInternetFilesField;
            }
            set {
                this.skipTempInternetFilesField = value;
            }
        }
    }
}
