/*
 * Runs a console agent for one application named by the "-e" argument. It first checks the
 * argument and the local registration, then retries authentication until it gets a session token.
 * After that the main thread loops every half second, starts a background heartbeat each time the
 * current interval has passed, and re-reads the registration every 15 minutes. Each heartbeat
 * reports lockdown and running state, may start the command worker, sets the next interval from
 * the server's reply and may restart lockdown. Both workers and the loop coordinate through the
 * shared static fields.
 */
using System;
using System.Linq;
using Alnenix.Licensing.Client;
using Alnenix.Licensing;
using Alnenix.SecureLockdown.Client;
using System.ComponentModel;
using Microsoft.Win32;
using Alnenix.SecureLockdown.Utilities;
using Alnenix.Utilities;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Alnenix.SecureLockdown.Agent
{
    class AgentService
    {
        /// <summary>
        /// Runs Heartbeat off the main thread; the loop starts it only when it is not busy, so at
        /// most one heartbeat is in flight.
        /// </summary>
        private static BackgroundWorker _HeartbeatSender = new BackgroundWorker();
        /// <summary>
        /// Runs ProcessCommand, started from Heartbeat only when the server reports pending
        /// commands and this worker is idle, so commands are handled one per run.
        /// </summary>
        private static BackgroundWorker _CommandProcessor = new BackgroundWorker();
        private static Registration _Reg;
        /// <summary>
        /// Stays empty until authentication succeeds; the startup retry loop tests its length, and
        /// every remote call passes it.
        /// </summary>
        private static String _Token = string.Empty;
        private static RemoteLicenseType _LicenseType;
        /// <summary>
        /// While false, the next heartbeat first sends full instance details; a successful enable
        /// or disable lockdown command sets it back to false.
        /// </summary>
        private static Boolean _Initialized = false;
        private static int _Errors = 0;
        private static String _AppName = string.Empty;
        /// <summary>
        /// Event log source for all entries; the static constructor switches to a fallback name if
        /// the source cannot be checked or created.
        /// </summary>
        private static String _EventSourceName = "Secure Lockdown Agent";
        /// <summary>
        /// Cleared by a successful uninstall-key command, which lets the main loop exit after its
        /// current pass.
        /// </summary>
        private static Boolean _Continue = true;
        private static Boolean _LogInfo = false;
        /// <summary>
        /// Current heartbeat period, switched between 20 seconds and the initial value after each
        /// heartbeat.
        /// </summary>
        private static int _IntervalSeconds = 0;
        /// <summary>
        /// Fixed once after authentication: 40 for trial licenses, 90 otherwise.
        /// </summary>
        private static int _InitialIntervalSeconds = 0;
        /// <summary>
        /// Gates the automatic start of lockdown in Heartbeat; true unless the registry value
        /// disables it.
        /// </summary>
        private static Boolean _EnableSLMonitoring = false;


        // Import the kernel32 library, and gain reference to the GetConsoleWindow method.
        [DllImport("kernel32.dll")]
        static extern IntPtr GetConsoleWindow();

        /// <summary>
        /// Show or Hide the console window
        /// </summary>
        /// <param name="hWnd">Handle to the instance window.  Get window handle using GetConsoleWindow</param>
        /// <param name="nCmdShow">0 to hide, 5 to show</param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Values passed to ShowWindow; SW_HIDE is used when the "-h" argument is given.
        /// </summary>
        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        /// <summary>
        /// Runs before Main; if checking or creating the source throws, entries go to the fallback
        /// source name instead.
        /// </summary>
        static AgentService()
        {
            try
            {
                if (!EventLog.SourceExists(_EventSourceName))
                {
                    EventLog.CreateEventSource(_EventSourceName, null);
                }
            }
            catch
            {
                _EventSourceName = "Secure Lockdown";
            }
        }

        /// <summary>
        /// Order matters: the logging and monitoring flags are read only after _AppName is set,
        /// because both build their registry key path from it.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                if (!StringUtils.HasNamedArgument(args, "-e"))
                {
                    TraceError("Argument -e is required.");
                    return;
                }

                if (StringUtils.HasNamedArgument(args, "-h"))
                {
                    IntPtr console = GetConsoleWindow();
                    ShowWindow(console, SW_HIDE);
                }

                _AppName = StringUtils.GetNamedArgument(args, "-e");
                _LogInfo = IsLoggingEnabled();
                _EnableSLMonitoring = IsSLMonitoringEnabled();

                if (!LockdownApplications.IsValidApplication(_AppName))
                {
                    TraceError("Argument -e is required to be a vailid application name. Invalid (" + _AppName + ")");
                    return;
                }

                _Reg = RegistrationManager.GetCurrentRegistration(_AppName);
                if (!_Reg.IsRegistered())
                {
                    TraceError("Application is not registered.");
                    return;
                }
                if (_Reg.Status == ActivationStatus.BlockedLicenseType)
                {
                    TraceError("Application uses unsupported license type.");
                    return;
                }

                TraceInformation("Getting license key");
                // When the registration holds no license key, a freshly generated Guid is used for
                // authentication instead.
                Guid licenseKey = _Reg.LicenseKey == null ? Guid.NewGuid() : _Reg.LicenseKey.Value;
                TraceInformation("Working with license key");
                TraceInformation("Authenticating");
                // Repeats until the token is non-empty; each exception is logged and followed by a
                // 90 second pause, while a reply with an empty token repeats the call immediately.
                while (_Token.Length == 0)
                {
                    try
                    {
                        Alnenix.Licensing.AuthenticationResponse authRes = Alnenix.Licensing.AuthenticationManager.Authenticate(licenseKey, _Reg.MachineId, Environment.UserName);
                        _Token = authRes.SessionToken;
                        _LicenseType = authRes.LicenseType;
                    }
                    catch (Exception ex)
                    {
                        TraceError(ex.ToString());
                        System.Threading.Thread.Sleep(1000 * 90);
                    }
                }
                TraceInformation("Authentication token received");

                TraceInformation("Wiring events");
                // Handlers are attached once, before the first run; attaching them again would run
                // each handler twice per run.
                _HeartbeatSender.DoWork += new DoWorkEventHandler(Heartbeat);
                _HeartbeatSender.RunWorkerCompleted += new RunWorkerCompletedEventHandler(HeartbeatCompleted);
                _CommandProcessor.DoWork += new DoWorkEventHandler(ProcessCommand);
                _CommandProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessCommandCompleted);
                // Both timers start now, and the first heartbeat runs right away, so the next one
                // is due one full interval later.
                DateTime lastHeartbeat = DateTime.Now;
                TimeSpan sinceHeartbeat;
                DateTime lastRegistrationCheck = DateTime.Now;
                _InitialIntervalSeconds = _LicenseType == RemoteLicenseType.Trial ? 40 : 90;
                _IntervalSeconds = _InitialIntervalSeconds;

                TraceInformation("Running first heartbeat");
                _HeartbeatSender.RunWorkerAsync();

                TimeSpan t2;
                int i = 0;

                // Each pass ends with a 500 ms sleep; an exception in a pass is logged and counted
                // without leaving the loop.
                while (_Continue)
                {
                    try
                    {
                        sinceHeartbeat = DateTime.Now.Subtract(lastHeartbeat);
                        i++;

                        // i counts 1 to 20, then resets to 1, so after the first report the
                        // elapsed time is printed every 19 passes, about every 9.5 seconds, to the
                        // console only.
                        if (i % 20 == 0)
                        {
                            TraceInformation("Millis passed " + sinceHeartbeat.TotalMilliseconds, true);
                            i = 1;
                        }

                        // With a 90 second interval this fires once more than 90000 ms have
                        // passed; if the worker is still busy, lastHeartbeat is left unchanged, so
                        // the next pass retries 500 ms later.
                        if (sinceHeartbeat.TotalMilliseconds > 1000 * _IntervalSeconds)
                        {
                            if (!_HeartbeatSender.IsBusy)
                            {
                                _HeartbeatSender.RunWorkerAsync();
                                lastHeartbeat = DateTime.Now;                                
                            }
                            else
                            {
                                TraceInformation("HeartbeatSender IsBusy");
                            }                            
                        }

                        // Once more than 15 minutes have passed, the registration is fetched
                        // again; if it is gone, Main returns and the agent stops.
                        t2 = DateTime.Now.Subtract(lastRegistrationCheck);
                        if (t2.TotalMinutes > 15)
                        {
                            Registration registration = RegistrationManager.GetCurrentRegistration(_AppName);
                            if (!registration.IsRegistered())
                            {
                                TraceInformation("Application is no longer registered.");
                                return;
                            }
                            lastRegistrationCheck = DateTime.Now;
                        }

                        System.Threading.Thread.Sleep(500);
                    }
                    catch (Exception ex)
                    {
                        _Errors++;
                        TraceError(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                _Errors++;
                TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Runs on the heartbeat worker thread and reads and writes _Initialized and
        /// _IntervalSeconds, which the main loop and command worker also use.
        /// </summary>
        private static void Heartbeat(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                if (worker.CancellationPending)
                {
                    TraceInformation("Worker.CancellationPending");
                    return;
                }

                RemoteResponse hbResponse;
                // A single snapshot serves both as the reported state and as the basis for the
                // restart decision below.
                InstanceState state = GetInstanceState();
                InstanceInfo instance;

                // On the first run, and after lockdown is enabled or disabled, instance details
                // are sent before the regular heartbeat; the heartbeat's reply then replaces the
                // details reply.
                if (!_Initialized)
                {
                    TraceInformation("Initializing remote communication");
                    instance = SettingsManager.GetInstanceInfo(_AppName);
                    TraceInformation("OS: " + instance.OSVersion.ToString(), true);
                    hbResponse = RemoteManager.SendDetails(_Token, state, instance);
                    _Initialized = true;
                }
                TraceInformation("Sending heartbeat");
                hbResponse = RemoteManager.SendHeartbeat(_Token, state);
                // Starts the command worker only when it is idle; further pending commands are
                // picked up by later heartbeats, one per run.
                if (hbResponse.CommandCount > 0 && !_CommandProcessor.IsBusy)
                {
                    _CommandProcessor.RunWorkerAsync();
                }

                // Recent specific activity within the last 600 seconds, so going with super charged 20 second heartbeats
                if(hbResponse.LastSpecificActivity > 0 && hbResponse.LastSpecificActivity < 600)
                {
                    // For example, a value of 120 gives 20 second heartbeats, while 0 or 600 and
                    // above restore the initial interval; the main loop uses the new value on its
                    // next pass.
                    _IntervalSeconds = 20;
                }
                else
                {
                    _IntervalSeconds = _InitialIntervalSeconds;
                }

                Boolean isInstanceAlnenixPlayBox = SecureLockdownUtils.IsAlnenixPlayBox();

                //If Secure Lockdown is enabled, but not running, start it.
                if (state.LockdownState == LockdownState.Enabled 
                    && state.ApplicationState != ApplicationState.Running 
                    && !isInstanceAlnenixPlayBox 
                    && _EnableSLMonitoring)
                {
                    TraceInformation("Lockdown Enabled, but not running. Starting");                    
                    // Runs only if lockdown is enabled but not running, the machine is not a play
                    // box and monitoring is not disabled in the registry; after a failed start the
                    // next heartbeat sees the same state and tries again.
                    Boolean didStart = SecureLockdownUtils.StartSLUsingTaskScheduler();
                    if (!didStart)
                    {
                        TraceError("Unable to start Lockdown from Agent");
                    }
                }
            }
            catch (Exception ex)
            {
                _Errors++;
                TraceError(ex.ToString());
            }
        }
        /// <summary>
        /// Logs any exception the worker reports on completion.
        /// </summary>
        private static void HeartbeatCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                TraceError(e.Error.ToString());
            }
        }
        private static void ProcessCommandCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                TraceError(e.Error.ToString());
            }
        }
        /// <summary>
        /// Fetches one command, where null means there is nothing to do; the result is sent back
        /// whether or not it succeeded, before the agent acts on it.
        /// </summary>
        private static void ProcessCommand(object sender, DoWorkEventArgs e)
        {
            try
            {
                RemoteCommand command = RemoteManager.GetNextCommand(_Token);
                if (command != null)
                {
                    TraceInformation("Executing command - " + ((CommandId)command.CommandID).ToString());
                    CommandResult cmdResult = CommandHandler.ExecuteCommand(_AppName, _Token, command);
                    RemoteManager.SendCommandResult(_Token, cmdResult);
                    if (cmdResult.Outcome == CommandOutcome.Success)
                    {
                        TraceInformation("Command succeeded.");
                        if (command.CommandID == (int)CommandId.UninstallKey)
                        {
                            // Lets the main loop end after its current pass, which stops the
                            // agent.
                            _Continue = false;
                        }

                        if(command.CommandID == (int)CommandId.EnableLockdown || command.CommandID == (int)CommandId.DisableLockdown)
                        {
                            // Forces the next heartbeat to resend instance details so the server
                            // sees the new lockdown state.
                            _Initialized = false;
                        }
                    }
                    else
                    {
                        TraceInformation("Previous command did not succeed. Reason: " + cmdResult.Message);
                    }
                }                
            }
            catch(Exception ex)
            {
                TraceError("Error processing command: " + ex.ToString());
            }
        }
        /// <summary>
        /// Builds a fresh snapshot on each call from two separate queries, so the two values may be
        /// read at slightly different moments.
        /// </summary>
        private static InstanceState GetInstanceState()
        {
            InstanceState state = new InstanceState();

            ApplicationState iState = (SecureLockdownUtils.IsRunning()) ? ApplicationState.Running : ApplicationState.NotRunning;
            LockdownState lState = (SecureLockdownUtils.IsEnabled()) ? LockdownState.Enabled : LockdownState.Disabled;
            state.LockdownState = lState;
            state.ApplicationState = iState;
            return state;
        }

        /// <summary>
        /// Errors go to both the event log and the console, whatever the logging setting.
        /// </summary>
        private static void TraceError(String text)
        {
            EventLog.WriteEntry(_EventSourceName, text, EventLogEntryType.Error);
            Console.WriteLine("Error: "+text);
        }
        /// <summary>
        /// Always writes to the console; the event log gets the entry only when registry logging is
        /// enabled and noLog is false.
        /// </summary>
        private static void TraceInformation(String text, bool noLog)
        {
            Console.WriteLine(text);
            if (!_LogInfo)
            {
                return;
            }
            if (!noLog)
            {
                EventLog.WriteEntry(_EventSourceName, text, EventLogEntryType.Information);
            }         
        }

        private static void TraceInformation(String text)
        {
            TraceInformation(text, false);
        }

        private static Boolean IsLoggingEnabled()
        {
            // Reads EnableSLAgentLogging under the current user's Software\Alnenix\<app> key; only
            // exactly 1 enables logging, and a missing value falls back to 0.
            int enableLogging = RegistryUtilities.GetSubKeyValue<int>(Registry.CurrentUser, @"Software\Alnenix\" + _AppName, "EnableSLAgentLogging", 0);
            return enableLogging == 1;
        }

        private static Boolean IsSLMonitoringEnabled()
        {
            // Since we're checking for DisableSLMonitoring, 1 is bad, and default should be 0
            int disableSLMonitoring = RegistryUtilities.GetSubKeyValue<int>(Registry.CurrentUser, @"Software\Alnenix\" + _AppName, "SLAgentDisableSLMonitoring", 0);
            // A missing value gives 0 and leaves monitoring on; 1, or any other nonzero value such
            // as 2, turns it off.
            return disableSLMonitoring == 0;
        }
    }
}
