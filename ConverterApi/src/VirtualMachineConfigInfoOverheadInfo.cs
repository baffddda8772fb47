namespace ConverterApi {
    using System;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;
    
    
    /// <summary>
    ///Remarks:
    ///   <para>This data object type describes the amount of memory and swap space used as estimated overhead for powering on a virtual machine.</para>
    ///</summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:vim25")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class VirtualMachineConfigInfoOverheadInfo : DynamicData {
        private long initialMemoryReservationField;
        
        private bool initialMemoryReservationFieldSpecified;
        
        private long initialSwapReservationField;
        
        private bool initialSwapReservationFieldSpecified;
        
        /// <remarks/>
        public long initialMemoryReservation {
            get {
                return this.initialMemoryReservationField;
            }
            set {
                this.initialMemoryReservationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool initialMemoryReservationSpecified {
            get {
                return this.initialMemoryReservationFieldSpecified;
            }
            set {
                this.initialMemoryReservationFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public long initialSwapReservation {
            get {
                return this.initialSwapReservationField;
            }
            set {
                this.initialSwapReservationField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool initialSwapReservationSpecified {
            get {
                return this.initialSwapReservationFieldSpecified;
            }
            set {
                this.initialSwapReservationFieldSpecified = value;
            }
        }
    }
}
