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
    public partial class ConverterComputerOsInfoCapabilities : DynamicData {
        private bool canSynchronizeField;
        
        private bool canPowerOffSourceMachineField;
        
        private bool canStopServicesField;
        
        private bool canSkipUnwantedFilesField;
        
        private bool canReconfigField;
        
        private bool canCustomizeField;
        
        private bool canInstallToolsField;
        
        private string defaultCloningModeField;
        
        private string[] supportedCloningModeField;
        
        /// <remarks/>
        public bool canSynchronize {
            get {
                return this.canSynchronizeField;
            }
            set {
                this.canSynchronizeField = value;
            }
        }
        
        /// <remarks/>
        public bool canPowerOffSourceMachine {
            get {
                return this.canPowerOffSourceMachineField;
            }
            set {
                this.canPowerOffSourceMachineField = value;
            }
        }
        
        /// <remarks/>
        public bool canStopServices {
            get {
                return this.canStopServicesField;
            }
            set {
                this.canStopServicesField = value;
            }
        }
        
        /// <remarks/>
        public bool canSkipUnwantedFiles {
            get {
                return this.canSkipUnwantedFilesField;
            }
            set {
                this.canSkipUnwantedFilesField = value;
            }
        }
        
        /// <remarks/>
        public bool canReconfig {
            get {
                return this.canReconfigField;
            }
            set {
                this.canReconfigField = value;
            }
        }
        
        /// <remarks/>
        public bool canCustomize {
            get {
                return this.canCustomizeField;
            }
            set {
                this.canCustomizeField = value;
            }
        }
        
        /// <remarks/>
        public bool canInstallTools {
            get {
                return this.canInstallToolsField;
            }
            set {
                this.canInstallToolsField = value;
            }
        }
        
        /// <remarks/>
        public string defaultCloningMode {
            get {
                return this.defaultCloningModeField;
            }
            set {
                this.defaultCloningModeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("supportedCloningMode")]
        public string[] supportedCloningMode {
            get {
                return this.supportedCloningModeField;
            }
            set {
                this.supportedCloningModeField = value;
            }
        }
    }
}
