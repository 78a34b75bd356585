using System;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://remote.example/SecureLockdown/Data", IsNullable = false)]
    public enum ApplicationState
    {
        Unknown = 0,

        Running = 1,

        NotRunning = 2,

        Updating = 3,

        Partial = 4,
    }
}
