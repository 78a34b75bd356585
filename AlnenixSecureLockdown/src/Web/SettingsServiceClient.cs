using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SettingsServiceClient : System.ServiceModel.ClientBase<Alnenix.SecureLockdown.Web.ISettingsService>, Alnenix.SecureLockdown.Web.ISettingsService
    {

        public SettingsServiceClient()
        {
        }

        public SettingsServiceClient(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        public SettingsServiceClient(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public SettingsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        public SettingsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        public string GetInstanceSettings(string token, int sourceId, bool waitForLatest)
        {
            return base.Channel.GetInstanceSettings(token, sourceId, waitForLatest);
        }
    }
}
