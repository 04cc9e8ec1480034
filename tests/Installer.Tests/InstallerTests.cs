using System.Diagnostics;
using System.IO.Compression;
using aries.command.handler;
using aries.lang;
using aries.net;
using Xunit;

namespace Installer.Tests
{
	/// <summary>
	/// Installer.exe started as the service starts it, in an install folder holding the package the agent dropped.
	/// </summary>
	public class InstallerTests
	{
		/// <summary>
		/// The stamp names the log the installer writes: Installer.exe.&lt;stamp&gt;_upgrade.log.
		/// </summary>
		private const string Stamp = "20261213_120000";

		/// <summary>An install folder with Installer.exe and the Aries.dll it reads its constants from.</summary>
		private static string NewInstallFolder()
		{
			// A fresh folder per run keeps packages and logs apart.
			string root = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(root);
			foreach (string file in new[] { "Installer.exe", "Aries.dll" })
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(root, file));
			return root;
		}

		/// <summary>The service's RunInstaller: own folder as working directory, /upgrade=&lt;stamp&gt;, WAIT_EVENT set.</summary>
		private static (int exitCode, string log) RunInstaller(string root)
		{
			// "Global\" puts the event name in the machine-wide namespace, and a new GUID per run
			// keeps runs apart.
			var startInfo = new ProcessStartInfo
			{
				FileName = Path.Combine(root, "Installer.exe"),
				WorkingDirectory = root,
				UseShellExecute = false,
				Arguments = "/upgrade=" + Stamp,
				EnvironmentVariables = { { "WAIT_EVENT", @"Global\" + Guid.NewGuid() } }
			};
			using Process process = Process.Start(startInfo);
			// A hung installer fails the test after 60 s instead of blocking it.
			Assert.True(process.WaitForExit(60000));
			return (process.ExitCode, File.ReadAllText(Path.Combine(root, $"Installer.exe.{Stamp}_upgrade.log")));
		}

		private static void Write(string root, string name, string text)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(root, name)));
			File.WriteAllText(Path.Combine(root, name), text);
		}

		[Fact]
		public void UpgradeUnpacksPackageKeepsAdapterAndAgentReportsCompleted()
		{
			string root = NewInstallFolder();
			// This file already exists, so the shipped serviceadapter.cs must not replace it.
			Write(root, "adapter/serviceadapter.cs", "// mine");
			// The agent's install folder is two levels above its profiler library.
			Write(root, "bin/libAriesProfiler.so", "");
			using (ZipArchive zip = ZipFile.Open(Path.Combine(root, "upgrade.zip"), ZipArchiveMode.Create))
			{
				// The package ships Installer.exe itself, whose file version the log and the agent
				// both report.
				zip.CreateEntryFromFile(Path.Combine(root, "Installer.exe"), "Installer.exe");
				foreach (string name in new[] { "bin/agent.txt", "adapter/serviceadapter.cs", "adapter/renameadapter.cs" })
				{
					using var writer = new StreamWriter(zip.CreateEntry(name).Open());
					writer.Write("// shipped " + name);
				}
			}

			var (exitCode, log) = RunInstaller(root);

			Assert.Equal(0, exitCode);
			Assert.Equal("// shipped bin/agent.txt", File.ReadAllText(Path.Combine(root, "bin/agent.txt")));
			Assert.Equal("// shipped adapter/renameadapter.cs", File.ReadAllText(Path.Combine(root, "adapter/renameadapter.cs")));
			Assert.Equal("// mine", File.ReadAllText(Path.Combine(root, "adapter/serviceadapter.cs")));
			string version = FileVersionInfo.GetVersionInfo(Path.Combine(root, "Installer.exe")).FileVersion;
			Assert.Contains("Version: " + version, log);
			// The log names each entry by file name, then its full target path.
			Assert.Contains("ZipEntry: agent.txt to " + Path.Combine(root, "bin/agent.txt"), log);
			Assert.Contains("Skip-ZipEntry: serviceadapter.cs", log);
			Assert.Contains("Installation completed.", log);

			// The agent's upgrade-info command reads the same folder.
			Environment.SetEnvironmentVariable("CORECLR_PROFILER_PATH", Path.Combine(root, "bin/libAriesProfiler.so"));
			var reply = new MemoryStream();
			new AgentInfo().getPendingUpgradeInfo(reply, null);
			reply.Position = 0;
			var map = (TMAP)TYPE.next(new MemoryStreamReader(reply));
			Assert.Equal(version, map.get("version").StringValue);
			// 1 is what a completed installation reports here.
			Assert.Equal(1, map.get("agentResultCodeOrZero").NumberValue);
			Directory.Delete(root, true);
		}

		[Theory]
		[InlineData(false, "Package not found: ")]
		[InlineData(true, "Installation failed: InvalidDataException")]
		public void MissingOrBrokenPackageIsLoggedNotCompleted(bool broken, string logged)
		{
			string root = NewInstallFolder();
			// With no package, "Package not found" is logged. A file that is not a zip throws
			// InvalidDataException when opened.
			if (broken)
				Write(root, "upgrade.zip", "not a zip");

			var (exitCode, log) = RunInstaller(root);

			// Both failures exit with 1 after logging the version.
			Assert.Equal(1, exitCode);
			Assert.Contains("Version: ", log);
			Assert.Contains(logged, log);
			Assert.DoesNotContain("Installation completed.", log);
			Directory.Delete(root, true);
		}
	}
}
