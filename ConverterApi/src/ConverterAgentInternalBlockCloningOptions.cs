namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentInternalBlockCloningOptions : DynamicData {
        
        private int maxBandwidthField;
        
        private bool maxBandwidthFieldSpecified;
        
        private ConverterAgentInternalDiskCreationOptions creationOptionsField;
        
        private bool setDDBGeometryField;
        
        private bool skipBadBlocksField;
        
        private ConverterAgentInternalDiskSizes sourceDimensionsField;
        
        public int maxBandwidth {
            get {
                return this.maxBandwidthField;
            }
            set {
                this.maxBandwidthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool maxBandwidthSpecified {
            get {
                return this.maxBandwidthFieldSpecified;
            }
            set {
                this.maxBandwidthFieldSpecified = value;
            }
        }
        
        public ConverterAgentInternalDiskCreationOptions creationOptions
        {
            get
            {
                return this.creationOptionsField;
            }
            set
            {
                this.creationOptionsField = value;
            }
        }
        
        public bool setDDBGeometry
        {
            get
            {
                return this.setDDBGeometryField;
            }
            set
            {
                this.setDDBGeometryField = value;
            }
        }
        
        public bool skipBadBlocks
        {
            get
            {
                return this.skipBadBlocksField;
            }
            set
            {
                this.skipBadBlocksField = value;
            }
        }
        
        public ConverterAgentInternalDiskSizes sourceDimensions
        {
            get
            {
                return this.sourceDimensionsField;
            }
            set
            {
                this.sourceDimensionsField = value;
            }
        }
    }
}
