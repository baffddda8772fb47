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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ConverterAgentInternalNoNetworkConfiguredDeviceMappingAlert))]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class ConverterAgentInternalDeviceDroppedDeviceMappingAlert : ConverterAgentInternalDeviceMappingAlert {
    }
}
