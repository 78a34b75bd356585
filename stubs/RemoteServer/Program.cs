// Stand-in for the remote server that commands Secure Lockdown instances (a plain stand-in, not
// the real service): it hosts the remote instance, settings and update services that the agent
// calls, on 127.0.0.1, hands out the commands, settings and latest version given on its command
// line, serves a file as the update download and prints each call it receives.
//
//   RemoteServer.exe [-p port] [-c id[:data]]... [-s settings] [-v latestVersion] [-f updateFile]
//
// Addresses: http://127.0.0.1:port/RemoteInstanceService, /SettingsService, /UpdateService; the
// download answers http://<any host>/downloadfiles/... requests sent to this port as a proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using Alnenix.SecureLockdown;
using Alnenix.SecureLockdown.Web;

namespace RemoteServer
{
    class RemoteInstanceService : RemoteInstanceServiceBase
    {
        public override RemoteResponse UpdateInstanceDetails(string token, InstanceInfo info)
        {
            Program.Print("UpdateInstanceDetails token=" + token + " machine=" + info.MachineName + " os=" + info.OSVersion + " version=" + info.Version);
            return Program.Response();
        }

        public override RemoteResponse Heartbeat(string token, InstanceState state)
        {
            Program.Print("Heartbeat token=" + token + " application=" + state.ApplicationState + " lockdown=" + state.LockdownState);
            return Program.Response();
        }

        public override RemoteCommand GetNextCommand(string token)
        {
            lock (Program.Commands)
            {
                RemoteCommand command = Program.Commands.Count == 0 ? null : Program.Commands.Dequeue();
                Program.Print("GetNextCommand token=" + token + " -> " + (command == null ? "none" : (CommandId)command.CommandID + " tracking=" + command.TrackingID + " data=" + command.Data));
                return command;
            }
        }

        public override void PostResult(string token, CommandResult result)
        {
            string detail = "";
            if (result is SettingsCommandResult)
                detail = " settings=" + ((SettingsCommandResult)result).Settings;
            if (result is ScreenshotCommandResult)
                detail = " screenshot=" + ((ScreenshotCommandResult)result).Screenshot.Length + " bytes";
            Program.Print("PostResult token=" + token + " tracking=" + result.TrackingID + " outcome=" + result.Outcome + " message=" + result.Message + detail);
        }
    }

    class SettingsService : SettingsServiceBase
    {
        public override string GetInstanceSettings(string token, int sourceId, bool waitForLatest)
        {
            Program.Print("GetInstanceSettings token=" + token + " source=" + sourceId + " waitForLatest=" + waitForLatest + " -> " + Program.Settings);
            return Program.Settings;
        }
    }

    class UpdateService : UpdateServiceBase
    {
        public override Ver GetLatestAvailableVersion(string token, string appName)
        {
            Program.Print("GetLatestAvailableVersion token=" + token + " app=" + appName + " -> " + Program.Latest);
            return Program.Latest == null ? null : new Ver(appName, Program.Latest);
        }
    }

    static class Program
    {
        public static Queue<RemoteCommand> Commands = new Queue<RemoteCommand>();
        public static string Settings = "<Settings />";
        public static Version Latest;
        static string _UpdateFile;

        public static void Print(string text)
        {
            Console.WriteLine(text);
        }

        public static RemoteResponse Response()
        {
            lock (Commands)
                return new RemoteResponse((short)Commands.Count, 0);
        }

        static int Main(string[] args)
        {
            int port = 8733;
            for (int i = 0; i < args.Length; i += 2)
            {
                switch (i + 1 < args.Length ? args[i] : "")
                {
                    case "-p": port = int.Parse(args[i + 1]); break;
                    case "-s": Settings = args[i + 1]; break;
                    case "-v": Latest = Version.Parse(args[i + 1]); break;
                    case "-f": _UpdateFile = args[i + 1]; break;
                    case "-c":
                        string[] parts = args[i + 1].Split(new[] { ':' }, 2);
                        Commands.Enqueue(new RemoteCommand(byte.Parse(parts[0]), Commands.Count + 1, parts.Length > 1 ? parts[1] : string.Empty));
                        break;
                    default:
                        Console.Error.WriteLine("Usage: RemoteServer.exe [-p port] [-c id[:data]]... [-s settings] [-v latestVersion] [-f updateFile]");
                        return 1;
                }
            }

            string baseAddress = "http://127.0.0.1:" + port + "/";
            Host(typeof(RemoteInstanceService), typeof(IRemoteInstanceService), baseAddress + "RemoteInstanceService");
            Host(typeof(SettingsService), typeof(ISettingsService), baseAddress + "SettingsService");
            Host(typeof(UpdateService), typeof(IUpdateService), baseAddress + "UpdateService");

            HttpListener downloads = new HttpListener();
            downloads.Prefixes.Add("http://*:" + port + "/downloadfiles/");
            downloads.Start();
            Print("Remote server stand-in listening on " + baseAddress);
            while (true)
            {
                HttpListenerContext context = downloads.GetContext();
                Print("Download " + context.Request.Url + " -> " + (_UpdateFile ?? "none"));
                if (_UpdateFile == null)
                    context.Response.StatusCode = 404;
                else
                {
                    byte[] bytes = File.ReadAllBytes(_UpdateFile);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                context.Response.Close();
            }
        }

        static void Host(Type service, Type contract, string address)
        {
            ServiceHost host = new ServiceHost(service, new Uri(address));
            host.AddServiceEndpoint(contract, new BasicHttpBinding(), "");
            host.Open();
        }
    }
}
