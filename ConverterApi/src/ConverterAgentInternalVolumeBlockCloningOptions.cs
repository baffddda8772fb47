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
    public partial class ConverterAgentInternalVolumeBlockCloningOptions : ConverterAgentInternalVolumeCloningOptions {
        private bool skipZeroSectorsField;
        
        private bool expandFileSystemField;
        
        private bool finalPassField;
        
        private bool useDirtyBitmapField;
        
        /// <remarks/>
        public bool skipZeroSectors {
            get {
                return this.skipZeroSectorsField;
            }
            set {
                this.skipZeroSectorsField = value;
            }
        }
        
        /// <remarks/>
        public bool expandFileSystem {
            get {
                return this.expandFileSystemField;
            }
            set {
                this.expandFileSystemField = value;
            }
        }
        
        /// <remarks/>
        public bool finalPass {
            get {
                return this.finalPassField;
            }
            set {
                this.finalPassField = value;
            }
        }
        
        /// <remarks/>
        public bool useDirtyBitmap {
            get {
                return this.useDirtyBitmapField;
            }
            set {
                this.useDirtyBitmapField = value;
            }
        }
    }
}
