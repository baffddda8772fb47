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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalVolumeMappingNT))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalVolumeMappingW2K))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConverterAgentInternalVolumeMapping : DynamicData {
        private int newDiskSignatureField;
        
        private string newDiskGuidField;
        
        private long newPartOffsetField;
        
        private long newPartLengthField;
        
        /// <remarks/>
        public int newDiskSignature {
            get {
                return this.newDiskSignatureField;
            }
            set {
                this.newDiskSignatureField = value;
            }
        }
        
        /// <remarks/>
        public string newDiskGuid {
            get {
                return this.newDiskGuidField;
            }
            set {
                this.newDiskGuidField = value;
            }
        }
        
        /// <remarks/>
        public long newPartOffset {
            get {
                return this.newPartOffsetField;
            }
            set {
                this.newPartOffsetField = value;
            }
        }
        
        /// <remarks/>
        public long newPartLength {
            get {
                return this.newPartLengthField;
            }
            set {
                this.newPartLengthField = value;
            }
        }
    }
}
