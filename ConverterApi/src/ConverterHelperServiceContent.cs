namespace ConverterApi {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:converter")]
    public class ConverterHelperServiceContent : DynamicData {
        
        private ManagedObjectReference sessionManagerField;
        
        private ManagedObjectReference propertyCollectorField;
        
        private ManagedObjectReference eventManagerField;
        
        private ManagedObjectReference taskManagerField;
        
        private ManagedObjectReference converterHelperField;
        
        private ManagedObjectReference diagnosticManagerField;
        
        private AboutInfo aboutField;

        public ManagedObjectReference sessionManager
        {
            get
            {
                return this.sessionManagerField;
            }
            set
            {
                this.sessionManagerField = value;
            }
        }

        public ManagedObjectReference propertyCollector
        {
            get
            {
                return this.propertyCollectorField;
            }
            set
            {
                this.propertyCollectorField = value;
            }
        }

        public ManagedObjectReference eventManager
        {
            get
            {
                return this.eventManagerField;
            }
            set
            {
                this.eventManagerField = value;
            }
        }

        public ManagedObjectReference taskManager
        {
            get
            {
                return this.taskManagerField;
            }
            set
            {
                this.taskManagerField = value;
            }
        }

        public ManagedObjectReference converterHelper
        {
            get
            {
                return this.converterHelperField;
            }
            set
            {
                this.converterHelperField = value;
            }
        }

        public ManagedObjectReference diagnosticManager
        {
            get
            {
                return this.diagnosticManagerField;
            }
            set
            {
                this.diagnosticManagerField = value;
            }
        }

        public AboutInfo about
        {
            get
            {
                return this.aboutField;
            }
            set
            {
                this.aboutField = value;
            }
        }
    }
}
