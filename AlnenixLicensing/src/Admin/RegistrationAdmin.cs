/*
 * Helps administrator tools move licensing messages between files, the licensing web service and
 * Registration objects. Activation requests and online trial requests go through a
 * RegistrationService instance. That instance uses the system default proxy whenever the proxy is
 * not bypassed for the service URL. Offline trials take two steps: CreateTrialRequestFile writes
 * an encrypted trial request on the client machine, and CreateTrialFromFile later reads an
 * encrypted trial response file and checks it against this application and machine before building
 * a trial Registration. The proxy helpers share one test: they compare the URI that GetProxy
 * returns with the target itself.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using Alnenix.Licensing.Client;
using Alnenix.Licensing.RegistrationService;
using Alnenix.Utilities;

namespace Alnenix.Licensing.Admin
{
	public static class RegistrationAdmin
	{
		/// <summary>
		/// Static method used by administrator applications to process client license requests.
		/// This method must be supplied with a file containing the serilaized string of an
		/// activation request issued by a client application. The method will 
		/// send the file to the licensing web service for processing and will return
		/// the result describing the success (or failure) of activation. 
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public static string ProcessActivationRequest(string fileName)
		{
			if (!File.Exists(fileName))
			{
				var msg = String.Format("File {0} does not exist", fileName);
				var ex = new System.ArgumentException(msg);
				throw ex;
			}
			var serializedRequestString = "";
			using (StreamReader reader = System.IO.File.OpenText(fileName))
			{
				serializedRequestString = reader.ReadToEnd();
				reader.Close();
			}
			// Decoding throws if the file text is not valid Base64 or does not deserialize as an
			// ActivationRequest, so a bad file fails before the service is contacted; the service
			// still receives the raw file text.
			var request = ActivationRequest.FromEncryptedBase64String(serializedRequestString);

			RegistrationService.RegistrationService svc = new RegistrationService.RegistrationService();
			if (IsProxyServerInUse(svc.Url))
			{
				svc.Proxy = GetProxyInUse(svc.Url);
			}
			// The service's reply string is handed back to the caller unchanged.
			string response = svc.Register(serializedRequestString);
			return response;
		}

		/// <summary>
		/// Requests a trial from the licensing web service and returns the
		/// resulting trial registration.
		/// </summary>
		/// <param name="appName"></param>
		/// <returns></returns>
		public static Registration CreateTrial(string appName)
		{
			var machineId = RegistrationManager.GetCurrentMachineId(appName);
			TrialRequest request = new TrialRequest(appName, machineId);
			var serializedRequestString = request.ToEcryptedBase64String();
			RegistrationService.RegistrationService svc = new RegistrationService.RegistrationService();
			if (IsProxyServerInUse(svc.Url))
			{
				svc.Proxy = GetProxyInUse(svc.Url);
			}
			var serializedResponseString = svc.RequestTrial(serializedRequestString);
			TrialResponse response = TrialResponse.FromEncryptedBase64String(serializedResponseString);
			// The expiry comes from the service's TrialResponse, and the license key is null
			// because a trial is not tied to one.
			Registration registration = new Registration(appName, (Guid?)null, machineId, ActivationStatus.Trial, response.TrialExpires);
			return registration;
		}

		public static void CreateTrialRequestFile(string appName, string fileName)
		{
			var machineId = RegistrationManager.GetCurrentMachineId(appName);
			TrialRequest request = new TrialRequest(appName, machineId);
			string serializedRequestString = request.ToEcryptedBase64String();
			// ASCII is enough for Base64 text, and CreateTrialFromFile reads with the same
			// encoding; passing false overwrites any existing file.
			using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.ASCII))
			{
				writer.Write(serializedRequestString);
				writer.Close();
			}
		}

		public static Registration CreateTrialFromFile(string appName, string fileName)
		{
			if (appName.Length == 0)
			{
				var msg = String.Format("A non empty application name argument is required");
				var ex = new System.ArgumentException(msg);
				throw ex;
			}
			if (!File.Exists(fileName))
			{
				var msg = String.Format("File {0} does not exist", fileName);
				var ex = new System.ArgumentException(msg);
				throw ex;
			}
			string serializedRequestString = "";
			using (StreamReader reader = new StreamReader(fileName, Encoding.ASCII, false))
			{
				serializedRequestString = reader.ReadToEnd();
				reader.Close();
			}

			// The file must hold a TrialResponse, not the request written by
			// CreateTrialRequestFile; the response carries the original request, which the checks
			// below use.
			TrialResponse response = TrialResponse.FromEncryptedBase64String(serializedRequestString);

			var machineId = RegistrationManager.GetCurrentMachineId(appName);
			var simpleMachineId = RegistrationManager.GetSimpleMachineId();
			if (response.TrialRequest.ApplicationName != appName)
				throw new RegistrationException("Trial file was prepared for a different application.", "ApplicationName");
			// Either machine id form is accepted, ignoring case, so a file prepared with the
			// simple id still matches this machine.
			if (!(String.Equals(response.TrialRequest.MachineId, machineId, StringComparison.OrdinalIgnoreCase)
					|| String.Equals(response.TrialRequest.MachineId, simpleMachineId, StringComparison.OrdinalIgnoreCase))
				)
				throw new RegistrationException("Trial file was prepared for a different machine.", "MachineId");
			// Expiry is 30 days from the moment the file is applied, and the machine id stored is
			// the one from the file.
			Registration registration = new Registration(appName, (Guid?)null, response.TrialRequest.MachineId, ActivationStatus.Trial, DateTime.Now.AddDays(30));
			return registration;
		}

		public static bool IsProxyServerInUse(Uri target)
		{
			var proxy = System.Net.WebRequest.DefaultWebProxy;
			var proxyForTarget = proxy.GetProxy(target);
			// A bypassed target connects directly, so no proxy counts as in use even if GetProxy
			// returned something else.
			if (proxy.IsBypassed(target)) return false;
			if (target.ToString() != proxyForTarget.ToString()) return true;
			return false;
		}

		public static bool IsProxyServerInUse(string targetUrl)
		{
			// new Uri throws UriFormatException for a malformed URL, before any proxy check.
			return IsProxyServerInUse(new Uri(targetUrl));
		}


		public static IWebProxy GetProxyInUse(Uri target)
		{
			IWebProxy proxy = System.Net.WebRequest.DefaultWebProxy;
			var proxyForTarget = proxy.GetProxy(target);
			if (proxy.IsBypassed(target)) return null;
			if (target.ToString() != proxyForTarget.ToString())
				return proxy;
			return null;
		}

		public static IWebProxy GetProxyInUse(string targetUrl)
		{
			return GetProxyInUse(new Uri(targetUrl));
		}
		public static Uri GetProxyUriInUse(Uri target)
		{
			var proxy = System.Net.WebRequest.DefaultWebProxy;
			var proxyForTarget = proxy.GetProxy(target);
			if (proxy.IsBypassed(target)) return null;
			if (target.ToString() != proxyForTarget.ToString())
				return proxyForTarget;
			return null;
		}
	}
}
