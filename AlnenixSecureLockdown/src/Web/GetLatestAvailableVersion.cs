using System;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://remote.example/SecureLockdown")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://remote.example/SecureLockdown", IsNullable=false)]
    public class GetLatestAvailableVersion {
        
        public string token;
        
        public string appName;
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://remote.example/SecureLockdown")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://remote.example/SecureLockdown", IsNullable=false)]
    public class GetLatestAvailableVersionResponse {
        
        public Ver response;
    }
}
