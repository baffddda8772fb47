namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentInternalProxyInfo : DynamicData {
        
        private ManagedObjectReference proxyField;
        
        private ConverterAgentInternalObjectLocator actualField;
        
        public ManagedObjectReference proxy {
            get {
                return this.proxyField;
            }
            set {
                this.proxyField = value;
            }
        }
        
        public ConverterAgentInternalObjectLocator actual {
            get {
                return this.actualField;
            }
            set {
                this.actualField = value;
            }
        }
    }
}
