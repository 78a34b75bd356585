using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Xunit;

// The registry and the programs' files are global under Mono: test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SecureLockdown.Tests
{
	/// <summary>Shared test helpers: the build output folder, programs run under mono.</summary>
	static class TestEnv
	{
		public static string BinDir
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		/// <summary>Runs one of the product's programs from the test output folder as its user would: mono Program.exe args.</summary>
		/// <param name="eventLogDir">Where Mono's local event log writes the program's entries; none when null.</param>
		public static ProgramRun RunProgram(string exeName, string arguments, int timeoutMs = 60000, string eventLogDir = null)
		{
			ProcessStartInfo info = MonoStartInfo(exeName, arguments);
			if (eventLogDir != null)
				info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + eventLogDir;
			info.WorkingDirectory = BinDir;
			using (Process process = Process.Start(info))
			{
				var stdout = process.StandardOutput.ReadToEndAsync();
				var stderr = process.StandardError.ReadToEndAsync();
				if (!process.WaitForExit(timeoutMs))
				{
					process.Kill();
					throw new TimeoutException(exeName + " " + arguments + " did not end");
				}
				return new ProgramRun { ExitCode = process.ExitCode, Output = stdout.Result + stderr.Result };
			}
		}

		/// <summary>mono Program.exe args from the test output folder, its output redirected.</summary>
		public static ProcessStartInfo MonoStartInfo(string exeName, string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, exeName) + "\" " + arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			return info;
		}
	}

	/// <summary>A stand-in from stubs/ (mono Name.exe args) running while the test needs it, its output kept.</summary>
	sealed class StandInRun : IDisposable
	{
		readonly Process _Process;
		readonly StringBuilder _Output = new StringBuilder();

		/// <param name="ready">What the stand-in prints once it listens.</param>
		public StandInRun(string exeName, string arguments, string ready)
		{
			_Process = Process.Start(TestEnv.MonoStartInfo(exeName, arguments));
			_Process.OutputDataReceived += (sender, e) => { lock (_Output) _Output.AppendLine(e.Data); };
			_Process.ErrorDataReceived += (sender, e) => { lock (_Output) _Output.AppendLine(e.Data); };
			_Process.BeginOutputReadLine();
			_Process.BeginErrorReadLine();
			WaitFor(ready);
		}

		public string Output
		{
			get { lock (_Output) return _Output.ToString(); }
		}

		/// <summary>Waits up to 30 s for the stand-in to print the text (it prints each call it receives).</summary>
		public void WaitFor(string text)
		{
			for (int i = 0; i < 300 && !Output.Contains(text); i++)
				Thread.Sleep(100);
			Assert.True(Output.Contains(text), _Process.StartInfo.Arguments + " did not print \"" + text + "\":\n" + Output);
		}

		public void Dispose()
		{
			if (!_Process.HasExited)
				_Process.Kill();
			_Process.WaitForExit();
			_Process.Dispose();
		}
	}

	class ProgramRun
	{
		public int ExitCode;
		public string Output;
	}

	/// <summary>
	/// Saves a registry key (values and subkeys) when made and puts it back when disposed, removing
	/// it when it did not exist: registry state is global under Mono.
	/// </summary>
	sealed class RegistrySnapshot : IDisposable
	{
		readonly RegistryKey _Root;
		readonly string _Path;
		readonly Node _Saved;
		// The outermost key of the path that the test will make, so that no empty parent is left behind.
		readonly string _Made;

		class Node
		{
			public Dictionary<string, Tuple<object, RegistryValueKind>> Values = new Dictionary<string, Tuple<object, RegistryValueKind>>();
			public Dictionary<string, Node> SubKeys = new Dictionary<string, Node>();
		}

		public RegistrySnapshot(RegistryKey root, string path)
		{
			_Root = root;
			_Path = path;
			using (RegistryKey key = root.OpenSubKey(path))
				_Saved = key == null ? null : Save(key);
			string[] parts = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 1; i <= parts.Length && _Saved == null && _Made == null; i++)
			{
				string part = i == parts.Length ? path : string.Join(@"\", parts, 0, i);
				using (RegistryKey key = root.OpenSubKey(part))
					if (key == null)
						_Made = part;
			}
		}

		static Node Save(RegistryKey key)
		{
			Node node = new Node();
			foreach (string name in key.GetValueNames())
				node.Values[name] = Tuple.Create(key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames), key.GetValueKind(name));
			foreach (string name in key.GetSubKeyNames())
				using (RegistryKey sub = key.OpenSubKey(name))
					node.SubKeys[name] = Save(sub);
			return node;
		}

		static void Restore(RegistryKey key, Node node)
		{
			foreach (var value in node.Values)
				key.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
			foreach (var sub in node.SubKeys)
				using (RegistryKey subKey = key.CreateSubKey(sub.Key))
					Restore(subKey, sub.Value);
		}

		public void Dispose()
		{
			_Root.DeleteSubKeyTree(_Path, false);
			if (_Made != null)
				_Root.DeleteSubKeyTree(_Made, false);
			if (_Saved != null)
				using (RegistryKey key = _Root.CreateSubKey(_Path))
					Restore(key, _Saved);
		}
	}
}
