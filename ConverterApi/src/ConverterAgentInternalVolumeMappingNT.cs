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
    public partial class ConverterAgentInternalVolumeMappingNT : ConverterAgentInternalVolumeMapping {
        private int origDiskSignatureField;
        
        private long origPartOffsetField;
        
        private long origPartLengthField;
        
        /// <remarks/>
        public int origDiskSignature {
            get {
                return this.origDiskSignatureField;
            }
            set {
                this.origDiskSignatureField = value;
            }
        }
        
        /// <remarks/>
        public long origPartOffset {
            get {
                return this.origPartOffsetField;
            }
            set {
                this.origPartOffsetField = value;
            }
        }
        
        /// <remarks/>
        public long origPartLength {
            get {
                return this.origPartLengthField;
            }
            set {
                this.origPartLengthField = value;
            }
        }
    }
}
