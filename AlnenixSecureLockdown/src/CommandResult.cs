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
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SettingsCommandResult))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ScreenshotCommandResult))]
    public class CommandResult {
        
        public CommandOutcome Outcome;
        
        public object Result;
        
        public int TrackingID;
        
        public string Message;
    }
}
