using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class UpdateServiceClient : System.ServiceModel.ClientBase<Alnenix.SecureLockdown.Web.IUpdateService>, Alnenix.SecureLockdown.Web.IUpdateService
    {

        public UpdateServiceClient()
        {
        }

        public UpdateServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public UpdateServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpdateServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public UpdateServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public Alnenix.SecureLockdown.Ver GetLatestAvailableVersion(string token, string appName)
        {
            return base.Channel.GetLatestAvailableVersion(token, appName);
        }
    }
}
