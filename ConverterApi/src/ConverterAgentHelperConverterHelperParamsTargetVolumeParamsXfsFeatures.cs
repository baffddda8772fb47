namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentHelperConverterHelperParamsTargetVolumeParamsXfsFeatures : DynamicData {
        
        private int blockSizeField;
        
        private long agSizeInBlocksField;
        
        private int inodeSizeField;
        
        private int iMaxPctField;
        
        private bool ciModeField;
        
        public int blockSize {
            get {
                return this.blockSizeField;
            }
            set {
                this.blockSizeField = value;
            }
        }
        
        public long agSizeInBlocks {
            get {
                return this.agSizeInBlocksField;
            }
            set {
                this.agSizeInBlocksField = value;
            }
        }
        
        public int inodeSize {
            get {
                return this.inodeSizeField;
            }
            set {
                this.inodeSizeField = value;
            }
        }
        
        public int iMaxPct {
            get {
                return this.iMaxPctField;
            }
            set {
                this.iMaxPctField = value;
            }
        }
        
        public bool ciMode {
            get {
                return this.ciModeField;
            }
            set {
                this.ciModeField = value;
            }
        }
    }
}
