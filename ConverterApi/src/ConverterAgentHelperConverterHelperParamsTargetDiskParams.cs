namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentHelperConverterHelperParamsTargetDiskParams : DynamicData {
        private ConverterDiskAttachPoint attachPointField;
        
        private int sourceBiosNumberField;
        
        private bool sourceBiosNumberFieldSpecified;
        
        private bool lvgField;
        
        private bool lvgFieldSpecified;
        
        private string lvgNameField;
        
        private bool gptField;
        
        private bool gptFieldSpecified;
        
        private int diskSignatureField;
        
        private bool diskSignatureFieldSpecified;
        
        private string diskGuidField;
        
        private ConverterAgentHelperConverterHelperParamsTargetVolumeParams[] volumeField;
        
        public ConverterDiskAttachPoint attachPoint {
            get {
                return this.attachPointField;
            }
            set {
                this.attachPointField = value;
            }
        }
        
        public int sourceBiosNumber {
            get {
                return this.sourceBiosNumberField;
            }
            set {
                this.sourceBiosNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sourceBiosNumberSpecified {
            get {
                return this.sourceBiosNumberFieldSpecified;
            }
            set {
                this.sourceBiosNumberFieldSpecified = value;
            }
        }
        
        public bool lvg {
            get {
                return this.lvgField;
            }
            set {
                this.lvgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool lvgSpecified {
            get {
                return this.lvgFieldSpecified;
            }
            set {
                this.lvgFieldSpecified = value;
            }
        }
        
        public string lvgName {
            get {
                return this.lvgNameField;
            }
            set {
                this.lvgNameField = value;
            }
        }
        
        public bool gpt {
            get {
                return this.gptField;
            }
            set {
                this.gptField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool gptSpecified {
            get {
                return this.gptFieldSpecified;
            }
            set {
                this.gptFieldSpecified = value;
            }
        }
        
        public int diskSignature {
            get {
                return this.diskSignatureField;
            }
            set {
                this.diskSignatureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool diskSignatureSpecified {
            get {
                return this.diskSignatureFieldSpecified;
            }
            set {
                this.diskSignatureFieldSpecified = value;
            }
        }
        
        public string diskGuid {
            get {
                return this.diskGuidField;
            }
            set {
                this.diskGuidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("volume")]
        public ConverterAgentHelperConverterHelperParamsTargetVolumeParams[] volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
            }
        }
    }
}
