namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentHelperConverterHelperParamsTargetVolumeParams : DynamicData {

        private int partitionNumberField;

        private bool partitionNumberFieldSpecified;

        private bool primaryField;

        private bool activeField;

        private string fileSystemField;

        private long volumeCapacityInBytesField;

        private string sourceMountPointField;

        private long spaceUsedInBytesField;

        private string labelField;

        private string lvNameField;

        private ConverterAgentHelperConverterHelperParamsTargetVolumeParamsExtfsFeatures extfsFeaturesField;

        private ConverterAgentHelperConverterHelperParamsTargetVolumeParamsXfsFeatures xfsFeaturesField;

        public int partitionNumber {
            get {
                return this.partitionNumberField;
            }
            set {
                this.partitionNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool partitionNumberSpecified {
            get {
                return this.partitionNumberFieldSpecified;
            }
            set {
                this.partitionNumberFieldSpecified = value;
            }
        }
        
        public bool primary {
            get {
                return this.primaryField;
            }
            set {
                this.primaryField = value;
            }
        }
        
        public bool active {
            get {
                return this.activeField;
            }
            set {
                this.activeField = value;
            }
        }
        
        public string fileSystem {
            get {
                return this.fileSystemField;
            }
            set {
                this.fileSystemField = value;
            }
        }
        
        public long volumeCapacityInBytes {
            get {
                return this.volumeCapacityInBytesField;
            }
            set {
                this.volumeCapacityInBytesField = value;
            }
        }
        
        public string sourceMountPoint {
            get {
                return this.sourceMountPointField;
            }
            set {
                this.sourceMountPointField = value;
            }
        }
        
        public long spaceUsedInBytes {
            get {
                return this.spaceUsedInBytesField;
            }
            set {
                this.spaceUsedInBytesField = value;
            }
        }
        
        public string label {
            get {
                return this.labelField;
            }
            set {
                this.labelField = value;
            }
        }
        
        public string lvName {
            get {
                return this.lvNameField;
            }
            set {
                this.lvNameField = value;
            }
        }
        
        public ConverterAgentHelperConverterHelperParamsTargetVolumeParamsExtfsFeatures extfsFeatures {
            get {
                return this.extfsFeaturesField;
            }
            set {
                this.extfsFeaturesField = value;
            }
        }
        
        public ConverterAgentHelperConverterHelperParamsTargetVolumeParamsXfsFeatures xfsFeatures {
            get {
                return this.xfsFeaturesField;
            }
            set {
                this.xfsFeaturesField = value;
            }
        }
    }
}
