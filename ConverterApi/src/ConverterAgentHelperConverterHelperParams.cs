namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentHelperConverterHelperParams : DynamicData {
        
        private ConverterAgentHelperConverterHelperParamsTargetDiskParams[] diskField;
        
        private ConverterComputerOsInfoOsVersion osVersionField;
        
        private string[] skippedSourceMountPointsField;
        
        private bool doReconfigField;
        
        private bool doReconfigFieldSpecified;
        
        private bool keepSparseFileField;
        
        private bool keepSparseFileFieldSpecified;
        
        private bool useSudoField;
        
        private bool useSudoFieldSpecified;
        
        private bool optimizedPartitionAlignmentField;
        
        private bool optimizedPartitionAlignmentFieldSpecified;
        
        private string currentEfiBootEntryField;
        
        private ConverterComputerOsInfoBootLoaderInfo bootLoaderInfoField;
        
        private string dracutField;
        
        private bool callGrubInstallField;
        
        private bool callGrubInstallFieldSpecified;
        
        private bool usePredictableInterfaceNamesField;
        
        private bool usePredictableInterfaceNamesFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute("disk")]
        public ConverterAgentHelperConverterHelperParamsTargetDiskParams[] disk {
            get {
                return this.diskField;
            }
            set {
                this.diskField = value;
            }
        }
        
        public ConverterComputerOsInfoOsVersion osVersion {
            get {
                return this.osVersionField;
            }
            set {
                this.osVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("skippedSourceMountPoints")]
        public string[] skippedSourceMountPoints {
            get {
                return this.skippedSourceMountPointsField;
            }
            set {
                this.skippedSourceMountPointsField = value;
            }
        }
        
        public bool doReconfig {
            get {
                return this.doReconfigField;
            }
            set {
                this.doReconfigField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool doReconfigSpecified {
            get {
                return this.doReconfigFieldSpecified;
            }
            set {
                this.doReconfigFieldSpecified = value;
            }
        }
        
        public bool keepSparseFile {
            get {
                return this.keepSparseFileField;
            }
            set {
                this.keepSparseFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool keepSparseFileSpecified {
            get {
                return this.keepSparseFileFieldSpecified;
            }
            set {
                this.keepSparseFileFieldSpecified = value;
            }
        }
        
        public bool useSudo {
            get {
                return this.useSudoField;
            }
            set {
                this.useSudoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool useSudoSpecified {
            get {
                return this.useSudoFieldSpecified;
            }
            set {
                this.useSudoFieldSpecified = value;
            }
        }
        
        public bool optimizedPartitionAlignment
        {
            get
            {
                return this.optimizedPartitionAlignmentField;
            }
            set
            {
                this.optimizedPartitionAlignmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool optimizedPartitionAlignmentSpecified {
            get {
                return this.optimizedPartitionAlignmentFieldSpecified;
            }
            set {
                this.optimizedPartitionAlignmentFieldSpecified = value;
            }
        }
        
        public string currentEfiBootEntry
        {
            get
            {
                return this.currentEfiBootEntryField;
            }
            set
            {
                this.currentEfiBootEntryField = value;
            }
        }
        
        public ConverterComputerOsInfoBootLoaderInfo bootLoaderInfo
        {
            get
            {
                return this.bootLoaderInfoField;
            }
            set
            {
                this.bootLoaderInfoField = value;
            }
        }
        
        public string dracut
        {
            get
            {
                return this.dracutField;
            }
            set
            {
                this.dracutField = value;
            }
        }
        
        public bool callGrubInstall {
            get {
                return this.callGrubInstallField;
            }
            set {
                this.callGrubInstallField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool callGrubInstallSpecified {
            get {
                return this.callGrubInstallFieldSpecified;
            }
            set {
                this.callGrubInstallFieldSpecified = value;
            }
        }
        
        public bool usePredictableInterfaceNames {
            get {
                return this.usePredictableInterfaceNamesField;
            }
            set {
                this.usePredictableInterfaceNamesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool usePredictableInterfaceNamesSpecified {
            get {
                return this.usePredictableInterfaceNamesFieldSpecified;
            }
            set {
                this.usePredictableInterfaceNamesFieldSpecified = value;
            }
        }
    }
}
