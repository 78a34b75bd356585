using System;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://remote.example/SecureLockdown/Data", IsNullable = true)]
    public class RemoteResponse {
        
        public long LastUserActivity;

        public long LastSpecificActivity;

        public short CommandCount;

        public RemoteResponse() { }
        
        public RemoteResponse(short commandCount, long lastUserActivity)
        {
            this.LastUserActivity = lastUserActivity;
            this.CommandCount = commandCount;
        }

        public RemoteResponse(short commandCount, long lastUserActivity, long lastSpecificActivity)
        {
            this.LastUserActivity = lastUserActivity;
            this.LastSpecificActivity = lastSpecificActivity;
            this.CommandCount = commandCount;
        }
    }
}
