using System;

namespace Alnenix.SecureLockdown.Client
{
    public static class SettingsManager
    {
        /// <summary>
        /// The details the remote server keeps of this instance: the machine name, the OS version
        /// and the installed product's version (the agent's own), named after the application.
        /// </summary>
        public static InstanceInfo GetInstanceInfo(string appName)
        {
            InstanceInfo info = new InstanceInfo();
            info.MachineName = Environment.MachineName;
            info.OSVersion = new Ver(Environment.OSVersion.Platform.ToString(), Environment.OSVersion.Version);
            info.Version = new Ver(appName, typeof(SettingsManager).Assembly.GetName().Version);
            return info;
        }
    }
}
