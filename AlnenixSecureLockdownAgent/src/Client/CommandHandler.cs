using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Alnenix.Licensing.Client;
using Alnenix.SecureLockdown.Utilities;
using Alnenix.SecureLockdown.Web;
using Alnenix.Utilities;
using Microsoft.Win32;

namespace Alnenix.SecureLockdown.Client
{
    /// <summary>
    /// Carries out the remote server's commands on this instance.
    /// </summary>
    public static class CommandHandler
    {
        [DllImport("user32.dll")]
        static extern bool ExitWindowsEx(int uFlags, int dwReason);

        const int EWX_LOGOFF = 0;
        const int EWX_SHUTDOWN = 1;

        /// <summary>
        /// Runs the command and returns its result under the command's TrackingID: Success, or
        /// Failure with the reason as its message.
        /// </summary>
        public static CommandResult ExecuteCommand(string appName, string token, RemoteCommand command)
        {
            CommandResult result = new CommandResult();
            string appKey = @"Software\Alnenix\" + appName;
            try
            {
                switch ((CommandId)command.CommandID)
                {
                    case CommandId.EnableLockdown:
                        SetValue(appKey, "EnableLockdown", 1);
                        break;
                    case CommandId.DisableLockdown:
                        SetValue(appKey, "EnableLockdown", 0);
                        break;
                    case CommandId.RestartLockdown:
                        General.KillCurrentUserProcess("SecureLockdown");
                        goto case CommandId.StartLockdown;
                    case CommandId.StartLockdown:
                        Check(SecureLockdownUtils.StartSLUsingTaskScheduler(), "Unable to start Lockdown through the Task Scheduler.");
                        break;
                    case CommandId.GetScreenShot:
                        ScreenshotCommandResult screenshot = new ScreenshotCommandResult();
                        screenshot.Screenshot = TakeScreenshot();
                        result = screenshot;
                        break;
                    case CommandId.GetSettings:
                        SettingsCommandResult settings = new SettingsCommandResult();
                        settings.Settings = GetSettings(appKey);
                        result = settings;
                        break;
                    case CommandId.ApplySettings:
                        ApplySettings(appKey, command.Data);
                        break;
                    case CommandId.ApplyLatestSettings:
                        // The command's data names the settings source; none means 0.
                        int sourceId;
                        int.TryParse(command.Data, out sourceId);
                        using (SettingsServiceClient svc = RemoteManager.GetClient<SettingsServiceClient, ISettingsService>("SettingsServiceEndPoint", "http://remote.example/services/SettingsService.svc"))
                        {
                            ApplySettings(appKey, svc.GetInstanceSettings(token, sourceId, true));
                        }
                        break;
                    case CommandId.Update:
                        result.Message = Update(appName, token);
                        break;
                    case CommandId.ChangePassword:
                        SetValue(appKey, "Password", ConfigurationUtils.EncryptValue(command.Data));
                        break;
                    case CommandId.ChangePlayBoxPassword:
                        SetValue(appKey + @"\PlayBoxOpts", "Password", ConfigurationUtils.EncryptValue(command.Data));
                        break;
                    case CommandId.Logoff:
                        Check(ExitWindowsEx(EWX_LOGOFF, 0), "Unable to log off.");
                        break;
                    case CommandId.Restart:
                        SystemUtils.RebootComputer();
                        break;
                    case CommandId.Shutdown:
                        Check(ExitWindowsEx(EWX_SHUTDOWN, 0), "Unable to shut down.");
                        break;
                    case CommandId.UninstallKey:
                        RegistrationManager.Unregister(appName);
                        break;
                    default:
                        throw new NotSupportedException("Unknown command " + command.CommandID + ".");
                }
                result.Outcome = CommandOutcome.Success;
            }
            catch (Exception ex)
            {
                result.Outcome = CommandOutcome.Failure;
                result.Message = ex.Message;
            }
            result.TrackingID = command.TrackingID;
            return result;
        }

        private static void Check(bool done, string failure)
        {
            if (!done)
            {
                throw new InvalidOperationException(failure);
            }
        }

        private static void SetValue(string appKey, string name, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(appKey))
            {
                key.SetValue(name, value);
            }
        }

        /// <summary>
        /// The primary screen as a PNG.
        /// </summary>
        private static byte[] TakeScreenshot()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            using (Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height))
            using (MemoryStream png = new MemoryStream())
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                }
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        /// <summary>
        /// The settings as XML: one element per SettingId name holding its DWORD under the
        /// application's key (0 when not set).
        /// </summary>
        private static string GetSettings(string appKey)
        {
            XElement settings = new XElement("Settings");
            foreach (SettingId id in Enum.GetValues(typeof(SettingId)))
            {
                settings.Add(new XElement(id.ToString(), RegistryUtilities.GetSubKeyValue<int>(Registry.CurrentUser, appKey, id.ToString(), 0)));
            }
            return settings.ToString();
        }

        /// <summary>
        /// Stores each SettingId element of the XML as a DWORD under the application's key.
        /// </summary>
        private static void ApplySettings(string appKey, string text)
        {
            XElement settings = XElement.Parse(text);
            foreach (SettingId id in Enum.GetValues(typeof(SettingId)))
            {
                XElement setting = settings.Element(id.ToString());
                if (setting != null)
                {
                    SetValue(appKey, id.ToString(), (int)setting);
                }
            }
        }

        /// <summary>
        /// Downloads and starts the latest version's installer when the update service has a
        /// newer one than the installed version.
        /// </summary>
        private static string Update(string appName, string token)
        {
            Ver installed = SettingsManager.GetInstanceInfo(appName).Version;
            Ver latest;
            using (UpdateServiceClient svc = RemoteManager.GetClient<UpdateServiceClient, IUpdateService>("UpdateServiceEndPoint", "http://remote.example/services/UpdateService.svc"))
            {
                latest = svc.GetLatestAvailableVersion(token, appName);
            }
            if (installed.CompareTo(latest) >= 0)
            {
                return "Version " + installed + " is the latest.";
            }

            string installer = Path.Combine(Path.GetTempPath(), LockdownApplications.GetUpdateFileName(appName));
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(LockdownApplications.GetUpdateDownloadUri(appName), installer);
            }
            Process.Start(installer);
            return "Updating to version " + latest + ".";
        }
    }
}
