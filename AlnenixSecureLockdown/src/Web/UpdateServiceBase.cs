/*
 * Abstract server-side base for the update contract. PerCall gives each version query its own
 * fresh instance.
 */
using System;
using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class UpdateServiceBase : IUpdateService
    {
        public abstract Ver GetLatestAvailableVersion(string token, string appName);
    }
}
