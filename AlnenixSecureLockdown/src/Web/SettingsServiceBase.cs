/*
 * Abstract server-side base for the settings contract. PerCall builds a new instance for every
 * request.
 */
using System;
using System.ServiceModel;

namespace Alnenix.SecureLockdown.Web
{
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class SettingsServiceBase : ISettingsService
    {
        public abstract string GetInstanceSettings(string token, int sourceId, bool waitForLatest);
    }
}
