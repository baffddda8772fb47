namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterAgentInternalObjectLocator : DynamicData {
        
        private ManagedObjectReference objField;
        
        private ConverterAgentInternalServerLocator serverField;
        
        public ManagedObjectReference obj {
            get {
                return this.objField;
            }
            set {
                this.objField = value;
            }
        }
        
        public ConverterAgentInternalServerLocator server {
            get {
                return this.serverField;
            }
            set {
                this.serverField = value;
            }
        }
    }
}
