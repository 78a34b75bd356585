using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class RemoteInstanceServiceClient : System.ServiceModel.ClientBase<Alnenix.SecureLockdown.Web.IRemoteInstanceService>, Alnenix.SecureLockdown.Web.IRemoteInstanceService
    {

        public RemoteInstanceServiceClient()
        {
        }

        public RemoteInstanceServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public RemoteInstanceServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public RemoteInstanceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public RemoteInstanceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public Alnenix.SecureLockdown.RemoteResponse UpdateInstanceDetails(string token, Alnenix.SecureLockdown.InstanceInfo info)
        {
            return base.Channel.UpdateInstanceDetails(token, info);
        }
        
        public Alnenix.SecureLockdown.RemoteCommand GetNextCommand(string token)
        {
            return base.Channel.GetNextCommand(token);
        }
        
        public Alnenix.SecureLockdown.RemoteResponse Heartbeat(string token, Alnenix.SecureLockdown.InstanceState state)
        {
            return base.Channel.Heartbeat(token, state);
        }
        
        public void PostResult(string token, Alnenix.SecureLockdown.CommandResult result)
        {
            base.Channel.PostResult(token, result);
        }
    }
}
