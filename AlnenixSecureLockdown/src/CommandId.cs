using System;
using System.Xml.Serialization;

namespace Alnenix.SecureLockdown
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18058")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://remote.example/SecureLockdown/Data")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://remote.example/SecureLockdown/Data", IsNullable = false)]
    public enum CommandId
    {

        EnableLockdown = 1,

        DisableLockdown = 2,

        GetScreenShot = 3,

        GetSettings = 4,

        ApplySettings = 5,

        Update = 6,

        ChangePassword = 7,

        Logoff = 8,

        Restart = 9,

        Shutdown = 10,

        StartLockdown = 11,

        RestartLockdown = 12,

        ChangePlayBoxPassword = 13,

        ApplyLatestSettings = 14,

        UninstallKey = 15,
    }
}
