namespace ConverterApi {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    /// <summary>
    ///Remarks:
    ///   <para>This data object type describes a virtual machine's fork configuration as a parent and/or child virtual machine.</para>
    ///</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VirtualMachineForkConfigInfo : DynamicData {
        private bool parentEnabledField;
        
        private bool parentEnabledFieldSpecified;
        
        private string childForkGroupIdField;
        
        private string childTypeField;
        
        /// <remarks/>
        public bool parentEnabled {
            get {
                return this.parentEnabledField;
            }
            set {
                this.parentEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool parentEnabledSpecified {
            get {
                return this.parentEnabledFieldSpecified;
            }
            set {
                this.parentEnabledFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public string childForkGroupId {
            get {
                return this.childForkGroupIdField;
            }
            set {
                this.childForkGroupIdField = value;
            }
        }
        
        /// <remarks/>
        public string childType {
            get {
                return this.childTypeField;
            }
            set {
                this.childTypeField = value;
            }
        }
    }
}
