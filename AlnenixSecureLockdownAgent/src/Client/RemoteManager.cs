using System;
using System.ServiceModel;
using Alnenix.SecureLockdown.Web;
using Alnenix.Utilities;

namespace Alnenix.SecureLockdown.Client
{
    /// <summary>
    /// The agent's calls to the remote server's instance service.
    /// </summary>
    public static class RemoteManager
    {
        public static RemoteResponse SendDetails(string token, InstanceState state, InstanceInfo info)
        {
            using (RemoteInstanceServiceClient svc = GetRemoteSvcClient())
            {
                return svc.UpdateInstanceDetails(token, info);
            }
        }

        public static RemoteResponse SendHeartbeat(string token, InstanceState state)
        {
            using (RemoteInstanceServiceClient svc = GetRemoteSvcClient())
            {
                return svc.Heartbeat(token, state);
            }
        }

        /// <summary>
        /// The next command waiting for this instance, or null when there is none.
        /// </summary>
        public static RemoteCommand GetNextCommand(string token)
        {
            using (RemoteInstanceServiceClient svc = GetRemoteSvcClient())
            {
                return svc.GetNextCommand(token);
            }
        }

        public static void SendCommandResult(string token, CommandResult result)
        {
            using (RemoteInstanceServiceClient svc = GetRemoteSvcClient())
            {
                svc.PostResult(token, result);
            }
        }

        private static RemoteInstanceServiceClient GetRemoteSvcClient()
        {
            return GetClient<RemoteInstanceServiceClient, IRemoteInstanceService>("RemoteInstanceServiceEndPoint", "http://remote.example/services/RemoteInstanceService.svc");
        }

        /// <summary>
        /// A client of the remote server's services: the endpoint configured by that name, else
        /// the default address, through the proxy in use.
        /// </summary>
        internal static TClient GetClient<TClient, TChannel>(string endpointName, string defaultAddress)
            where TClient : ClientBase<TChannel>
            where TChannel : class
        {
            TClient webServiceClient = null;
            if (ConfigurationUtils.ConfigDefinesEndPoint(endpointName))
            {
                webServiceClient = (TClient)Activator.CreateInstance(typeof(TClient), endpointName);
            }
            else
            {
                BasicHttpBinding binding = new BasicHttpBinding();
                EndpointAddress endptAddress = new EndpointAddress(defaultAddress);
                webServiceClient = (TClient)Activator.CreateInstance(typeof(TClient), binding, endptAddress);
            }

            NetworkUtils.VerifyProxySetting(webServiceClient.Endpoint);
            return webServiceClient;
        }
    }
}
