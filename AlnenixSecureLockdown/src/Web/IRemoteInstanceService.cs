using System;
using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://remote.example/SecureLockdown", ConfigurationName="IRemoteInstanceService")]
    public interface IRemoteInstanceService
    {
        [OperationContractAttribute(Action="http://remote.example/SecureLockdown:updateInstanceDetailsIn", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: MessageParameterAttribute(Name="response")]
        RemoteResponse UpdateInstanceDetails(string token, InstanceInfo info);
        
        [OperationContractAttribute(Action="http://remote.example/SecureLockdown:getNextCommandIn", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: MessageParameterAttribute(Name="command")]
        RemoteCommand GetNextCommand(string token);
        
        [OperationContractAttribute(Action="http://remote.example/SecureLockdown:heartbeatIn", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        [return: MessageParameterAttribute(Name="response")]
        RemoteResponse Heartbeat(string token, InstanceState state);
        
        [OperationContractAttribute(Action="http://remote.example/SecureLockdown:postResultIn", IsOneWay=true)]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        void PostResult(string token, CommandResult result);
    }
}
