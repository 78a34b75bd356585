/*
 * Abstract server-side base for the remote instance contract, which subclasses implement operation
 * by operation.
 */
using System;
using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    /// <summary>
    /// PerCall creates a fresh service object for each request, so fields hold nothing between
    /// calls.
    /// </summary>
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class RemoteInstanceServiceBase : IRemoteInstanceService
    {
        public abstract RemoteResponse UpdateInstanceDetails(string token, InstanceInfo info);

        public abstract RemoteCommand GetNextCommand(string token);

        public abstract RemoteResponse Heartbeat(string token, InstanceState state);

        public abstract void PostResult(string token, CommandResult result);
    }
}
