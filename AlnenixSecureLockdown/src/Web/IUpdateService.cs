using System;
using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://remote.example/SecureLockdown", ConfigurationName="IUpdateService")]
    public interface IUpdateService
    {
        [OperationContractAttribute(Action="http://remote.example/SecureLockdown:getLatestAvailableVersionIn", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: MessageParameterAttribute(Name="response")]
        Alnenix.SecureLockdown.Ver GetLatestAvailableVersion(string token, string appName);
    }
}
