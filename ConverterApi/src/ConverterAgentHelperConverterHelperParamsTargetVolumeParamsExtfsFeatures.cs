namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentHelperConverterHelperParamsTargetVolumeParamsExtfsFeatures : DynamicData {

        private bool dirIndexField;

        private bool filetypeField;

        private bool hasJournalField;

        private bool journalDevField;

        private bool resizeInodeField;

        private bool sparseSuperField;

        private bool extentField;

        private bool extentFieldSpecified;

        private bool flexBgField;

        private bool flexBgFieldSpecified;

        private bool uninitBgField;

        private bool uninitBgFieldSpecified;

        private long inodesCountField;

        private bool inodesCountFieldSpecified;

        public bool dirIndex {
            get {
                return this.dirIndexField;
            }
            set {
                this.dirIndexField = value;
            }
        }
        
        public bool filetype {
            get {
                return this.filetypeField;
            }
            set {
                this.filetypeField = value;
            }
        }
        
        public bool hasJournal {
            get {
                return this.hasJournalField;
            }
            set {
                this.hasJournalField = value;
            }
        }
        
        public bool journalDev {
            get {
                return this.journalDevField;
            }
            set {
                this.journalDevField = value;
            }
        }
        
        public bool resizeInode {
            get {
                return this.resizeInodeField;
            }
            set {
                this.resizeInodeField = value;
            }
        }
        
        public bool sparseSuper {
            get {
                return this.sparseSuperField;
            }
            set {
                this.sparseSuperField = value;
            }
        }
        
        public bool extent {
            get {
                return this.extentField;
            }
            set {
                this.extentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool extentSpecified {
            get {
                return this.extentFieldSpecified;
            }
            set {
                this.extentFieldSpecified = value;
            }
        }
        
        public bool flexBg {
            get {
                return this.flexBgField;
            }
            set {
                this.flexBgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool flexBgSpecified {
            get {
                return this.flexBgFieldSpecified;
            }
            set {
                this.flexBgFieldSpecified = value;
            }
        }
        
        public bool uninitBg {
            get {
                return this.uninitBgField;
            }
            set {
                this.uninitBgField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool uninitBgSpecified {
            get {
                return this.uninitBgFieldSpecified;
            }
            set {
                this.uninitBgFieldSpecified = value;
            }
        }
        
        public long inodesCount {
            get {
                return this.inodesCountField;
            }
            set {
                this.inodesCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool inodesCountSpecified {
            get {
                return this.inodesCountFieldSpecified;
            }
            set {
                this.inodesCountFieldSpecified = value;
            }
        }
    }
}
