using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using Alnenix.Licensing;
using Alnenix.Licensing.Admin;
using Alnenix.Licensing.Client;
using Microsoft.Win32;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>The licence server stand-in (stubs/LicenceServer) on the port the test config points at, for one test class.</summary>
	public sealed class LicenceServerFixture : IDisposable
	{
		readonly Process _Process;
		readonly StringBuilder _Output = new StringBuilder();

		public LicenceServerFixture()
		{
			// Mono: the first SOAP client starts System.Web's HttpRuntime, which swaps this test domain's config file
			// (SecureLockdown.Tests.dll.config) for its web configuration; a program's own domain keeps its config.
			// Start it here and keep the test config in use.
			FieldInfo configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
			object testConfig = configSystem.GetValue(null);
			RuntimeHelpers.RunClassConstructor(typeof(System.Web.HttpRuntime).TypeHandle);
			configSystem.SetValue(null, testConfig);

			int port = new Uri(ConfigurationManager.AppSettings["RegistrationServiceUrl"]).Port;
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.BinDir, "LicenceServer.exe") + "\" " + port);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			_Process = Process.Start(info);
			_Process.OutputDataReceived += (sender, e) => { lock (_Output) _Output.AppendLine(e.Data); };
			_Process.BeginOutputReadLine();
			WaitFor("listening on http://127.0.0.1:" + port);
		}

		/// <summary>True once the stand-in has printed text (it prints each call it receives).</summary>
		public bool WaitFor(string text)
		{
			for (int i = 0; i < 100; i++)
			{
				lock (_Output)
					if (_Output.ToString().Contains(text))
						return true;
				Thread.Sleep(100);
			}
			return false;
		}

		public void Dispose()
		{
			_Process.Kill();
			_Process.WaitForExit();
			_Process.Dispose();
		}
	}

	/// <summary>006 AlnenixLicensing through its own calls; online calls go to the stand-in, which refuses them all.</summary>
	public class LicensingTests : IClassFixture<LicenceServerFixture>, IDisposable
	{
		const string App = "LicensingTestsApp";
		const string Password = "secret";
		readonly LicenceServerFixture _Server;
		readonly RegistrySnapshot _Alnenix = new RegistrySnapshot(Registry.LocalMachine, @"Software\Alnenix");
		readonly string _File = Path.GetTempFileName();

		public LicensingTests(LicenceServerFixture server)
		{
			_Server = server;
		}

		public void Dispose()
		{
			File.Delete(_File);
			_Alnenix.Dispose();
		}

		void AssertNotRegistered()
		{
			Registration reg = RegistrationManager.GetCurrentRegistration(App);
			Assert.False(reg.IsRegistered());
			Assert.False(reg.IsTrialPeriod());
		}

		[Theory]
		[InlineData("Register", typeof(RegistrationException), "Unable to register. ")]
		[InlineData("RequestTrial", typeof(SoapException), "")]
		[InlineData("Unregister", typeof(SoapException), "")]
		[InlineData("ProcessActivationRequest", typeof(SoapException), "")]
		[InlineData("Authenticate", typeof(FaultException), "")]
		public void LicenceServerRefusesEveryOnlineCall(string call, Type refusal, string prefix)
		{
			Guid key = Guid.NewGuid();
			string machineId = RegistrationManager.GetCurrentMachineId(App);
			string operation = call;
			Action action;
			switch (call)
			{
				case "Register":
					action = () => RegistrationManager.Register(App, key);
					break;
				case "RequestTrial":
					action = () => RegistrationManager.RegisterTrial(App);
					break;
				case "Unregister":
					// RegistrationManager.Unregister calls the service only for a registered application: the client's own call.
					action = () => new Alnenix.Licensing.RegistrationService.RegistrationService().Unregister(new ActivationRequest(key, machineId).ToEcryptedBase64String());
					break;
				case "ProcessActivationRequest":
					File.WriteAllText(_File, new ActivationRequest(key, machineId, App).ToEcryptedBase64String(), Encoding.ASCII);
					action = () => RegistrationAdmin.ProcessActivationRequest(_File);
					operation = "Register";
					break;
				default:
					action = () => AuthenticationManager.Authenticate(key, machineId, Environment.UserName);
					break;
			}

			Exception ex = Record.Exception(action);

			Assert.True(refusal == ex.GetType(), ex.ToString());
			Assert.Equal(prefix + "Licence server stand-in refuses " + operation, ex.Message);
			Assert.True(_Server.WaitFor("SOAPAction: http://services.alnenix.com/" + operation));
			AssertNotRegistered();
		}

		[Fact]
		public void ApplicationWithoutDataIsAnExpiredUnregisteredTrial()
		{
			Registration reg = RegistrationManager.GetCurrentRegistration(App);

			Assert.Equal(ActivationStatus.Trial, reg.Status);
			Assert.Null(reg.LicenseKey);
			Assert.True(reg.Expires < DateTime.Now);
			Assert.Equal(RegistrationManager.GetCurrentMachineId(), reg.MachineId);
			AssertNotRegistered();
			Assert.Throws<ArgumentException>(() => RegistrationManager.Unregister(App));
		}

		[Theory]
		[InlineData(App, false, typeof(ArgumentException))]
		[InlineData("", true, typeof(ArgumentException))]
		[InlineData(App, true, typeof(RegistrationException))]
		public void ActivationFileIsRefusedUnlessMadeForThisMachine(string appName, bool fileExists, Type refusal)
		{
			// an activation made for another machine id: it fails the machine check
			ActivationResponse activation = new ActivationResponse(new ActivationRequest(Guid.NewGuid(), "another-machine-id", App));
			File.WriteAllText(_File, activation.ToEcryptedBase64String(), Encoding.ASCII);
			if (!fileExists)
				File.Delete(_File);

			Assert.IsType(refusal, Record.Exception(() => RegistrationManager.RegisterFromFile(appName, _File)));
			AssertNotRegistered();
		}

		[Theory]
		[InlineData("wrong", 30, false, App, "Invalid password")]
		[InlineData(Password, -1, false, App, "Certificate expired")]
		[InlineData(Password, 30, true, App, "Certificate mismatch. Invalid license key")]
		[InlineData(Password, 30, false, "OtherApp", "Certificate mismatch. Invalid application")]
		public void CertificateFailingOneCheckIsRefused(string password, int expiresInDays, bool otherKey, string certApp, string message)
		{
			// each certificate fails exactly the check named by the message
			Guid key = Guid.NewGuid();
			ActivationCertificate cert = new ActivationCertificate(certApp, otherKey ? Guid.NewGuid() : key, DateTime.Now,
				DateTime.Now.AddDays(expiresInDays), "Org", "Dept", 1, CryptoUtils.GetMd5Hash(Password));
			File.WriteAllText(_File, cert.ToEcryptedBase64String(), Encoding.ASCII);

			RegistrationException ex = Assert.Throws<RegistrationException>(() => RegistrationManager.RegisterFromCertificateFile(App, key, _File, password));

			Assert.Equal(message, ex.Message);
			AssertNotRegistered();
		}

		[Fact]
		public void TrialRequestFileNamesThisMachineAndApplication()
		{
			RegistrationAdmin.CreateTrialRequestFile(App, _File);

			TrialRequest request = TrialRequest.FromEncryptedBase64String(File.ReadAllText(_File));
			Assert.Equal(App, request.ApplicationName);
			Assert.Equal(RegistrationManager.GetCurrentMachineId(App), request.MachineId);
		}

		[Theory]
		[InlineData("OtherApp", false, "Trial file was prepared for a different application.")]
		[InlineData(App, true, "Trial file was prepared for a different machine.")]
		public void TrialResponseForAnotherApplicationOrMachineIsRefused(string appName, bool otherMachine, string message)
		{
			TrialResponse response = new TrialResponse(new TrialRequest(appName, otherMachine ? "another-machine-id" : RegistrationManager.GetCurrentMachineId(App)));
			response.TrialExpires = DateTime.Now.AddDays(30);
			File.WriteAllText(_File, response.ToEcryptedBase64String(), Encoding.ASCII);

			RegistrationException ex = Assert.Throws<RegistrationException>(() => RegistrationManager.RegisterTrialFromFile(App, _File));

			Assert.Equal(message, ex.Message);
			AssertNotRegistered();
		}

		[Fact]
		public void TokenRoundTripsAndGarbageIsInvalid()
		{
			string token = TokenManager.MakeToken(1234567890123L);

			Assert.Equal(1234567890123L, TokenManager.ParseToken(token));
			Assert.True(TokenManager.ValidateToken(token));
			Assert.False(TokenManager.ValidateToken("not a token"));
		}

		[Fact]
		public void Md5HashVerifiesOnlyItsInput()
		{
			string hash = CryptoUtils.GetMd5Hash(Password);

			Assert.True(CryptoUtils.VerifyMd5Hash(Password, hash.ToUpperInvariant()));
			Assert.False(CryptoUtils.VerifyMd5Hash("Secret", hash));
		}
	}
}
