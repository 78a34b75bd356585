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
    public class RemoteCommand {
        
        public byte CommandID;
        
        public int TrackingID;
        
        public string Data;

        public RemoteCommand() { }

        public RemoteCommand(byte commandId, int trackingId)
            : this(commandId, trackingId, string.Empty)
        { }

        public RemoteCommand(byte commandId, int trackingId, string data)
        {
            this.CommandID = commandId;
            this.TrackingID = trackingId;
            this.Data = data;
        }
    }
}
