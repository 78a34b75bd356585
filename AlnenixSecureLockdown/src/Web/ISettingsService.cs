using System;
using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://remote.example/SecureLockdown", ConfigurationName="ISettingsService")]
    public interface ISettingsService
    {
        [OperationContractAttribute(Action="http://remote.example/SecureLockdown:getInstanceSettingsIn", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: MessageParameterAttribute(Name="response")]
        string GetInstanceSettings(string token, int sourceId, bool waitForLatest);
    }
}
