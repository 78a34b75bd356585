using System;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://remote.example/SecureLockdown/Data", IsNullable = false)]
    public enum SettingId
    {

        AllowDesktop = 0,

        NoDrives = 1,

        NoBackButton = 2,

        NoFileMru = 3,

        NoPlacesBar = 4,

        NoViewOnDrive = 5,

        TaskbarNoNotification = 6,

        NoSetFolders = 7,
    }
}
