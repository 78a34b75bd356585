using System;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown
{
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.DataContractAttribute()]
    public class RemoteServiceFault
    {

        private string _Message;

        private string _Field;

        public RemoteServiceFault() { }

        public RemoteServiceFault(string message)
        {
            this._Message = message;
        }

        public RemoteServiceFault(string message, string field)
        {
            this._Message = message;
            this._Field = field;
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get { return _Message; }
            set { this._Message = value; }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Field
        {
            get { return _Field; }
            set { _Field = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://remote.example/SecureLockdown/Data", IsNullable=true)]
    public class ScreenshotCommandResult : CommandResult {
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] Screenshot;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://remote.example/SecureLockdown/Data", IsNullable=true)]
    public class SettingsCommandResult : CommandResult {
        
        public string Settings;
    }
}
