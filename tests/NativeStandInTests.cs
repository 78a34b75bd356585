using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Alnenix.Utilities;
using Xunit;

namespace SecureLockdown.Tests
{
	/// <summary>003's Windows helpers through the native stand-in for the Windows DLLs (stubs/native).</summary>
	public class NativeStandInTests
	{
		[Fact]
		public void DiskFreeSpaceIsTheFileSystems()
		{
			string folder = Path.GetTempPath();
			long expected = new DriveInfo(folder).AvailableFreeSpace;
			// Free space can change between the two reads, so a 1% margin plus one byte is
			// allowed; for 100,000 expected bytes the accepted range is 98,999 to 101,001.
			Assert.InRange(IOUtils.GetDiskFreeSpace(folder), expected - (expected / 100) - 1, expected + (expected / 100) + 1);
		}

		[Fact]
		public void NotConnectedToInternetWithoutAnyCall()
		{
			// Any web request the check made would reach this listener through the default proxy.
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			IWebProxy saved = WebRequest.DefaultWebProxy;
			try
			{
				WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
				Assert.False(NetworkUtils.IsConnectedToInternet());
				// Pending is true only once a connection has reached the listener, so false shows
				// the check sent no request at all.
				Assert.False(proxy.Pending());
			}
			finally
			{
				// DefaultWebProxy is process-wide, so it is restored before other tests use it.
				WebRequest.DefaultWebProxy = saved;
				proxy.Stop();
			}
		}

		[Theory]
		[InlineData("NoSuchProcessHere", "MAXIMIZE")]
		[InlineData(null, "MAXIMIZE")]
		[InlineData(null, "STRETCH")]
		public void WindowCommandReturns(string processImage, string command)
		{
			// A null image stands for this test's own process, which is always running; the test
			// passes if the call returns without throwing.
			WindowUtils.SendWindowCommandToProcess(processImage ?? Process.GetCurrentProcess().ProcessName, command);
		}
	}
}
