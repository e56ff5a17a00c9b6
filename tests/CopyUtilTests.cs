/*
 * Runs CopyUtil.exe end to end against real files and checks the copied files, its standard output
 * and its log. xUnit builds a new instance for each test, so the constructor gives every test a
 * fresh folder holding from, to and log subfolders, a copy of the exe and a source file a.txt, and
 * Dispose deletes that folder afterwards. Run rewrites the config and starts the program, and
 * TakeLog reads the logs and then clears them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace DALVIMEX.Tests
{
	/// <summary>
	/// Runs the built CopyUtil.exe as its users do: copied into a temporary folder of its own,
	/// with a CopyUtil.exe.config there, under mono with MONO_IOMAP=all.
	/// </summary>
	public class CopyUtilTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
		/// folder.
		/// </summary>
		private readonly string Folder = Path.Combine(Path.GetTempPath(), "CopyUtilTests_" + Guid.NewGuid().ToString("N"));

		public CopyUtilTests()
		{
			Directory.CreateDirectory(Path.Combine(Folder, "from"));
			Directory.CreateDirectory(Path.Combine(Folder, "to"));
			Directory.CreateDirectory(Path.Combine(Folder, "log"));
			// The exe must already sit in the test's base directory, or every test fails here.
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CopyUtil.exe"), Path.Combine(Folder, "CopyUtil.exe"));
			File.WriteAllText(Path.Combine(Folder, "from", "a.txt"), "text of a");
		}

		public void Dispose()
		{
			Directory.Delete(Folder, true);
		}

		private string Run(string arg, string turnOffVerbose = "False", string debugMode = "False")
		{
			// The config is rewritten before every run, so each run sees only the flags passed to
			// this call.
			File.WriteAllText(Path.Combine(Folder, "CopyUtil.exe.config"),
				"<configuration><appSettings>" +
				"<add key=\"DebugMode\" value=\"" + debugMode + "\" />" +
				"<add key=\"TurnOffVerbose\" value=\"" + turnOffVerbose + "\" />" +
				"<add key=\"KeepResponseCopy\" value=\"False\" />" +
				"<add key=\"LogPath\" value=\"" + Path.Combine(Folder, "log") + "\" />" +
				"<add key=\"FromPath\" value=\"" + Path.Combine(Folder, "from") + "\" />" +
				"<add key=\"ToPath\" value=\"" + Path.Combine(Folder, "to") + "\" />" +
				"</appSettings></configuration>");
			// The quotes keep an argument such as "a.txt|b.txt" as a single command-line argument.
			ProcessStartInfo info = new ProcessStartInfo("mono", "CopyUtil.exe \"" + arg + "\"");
			info.WorkingDirectory = Folder;
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				// Output is read to the end before waiting, so a full output pipe cannot stall the
				// child process.
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		// The text of the logs written so far; they are removed, so the next run's log stands alone.
		private string TakeLog()
		{
			string[] logs = Directory.GetFiles(Path.Combine(Folder, "log"), "CopyUtil_Log_*.txt");
			string text = string.Concat(logs.Select(File.ReadAllText));
			foreach (string log in logs)
			{
				File.Delete(log);
			}
			return text;
		}

		[Fact]
		public void CopiesFromPathFileToToPathAndLogsEachStep()
		{
			string output = Run("a.txt|b.txt");

			Assert.Equal("text of a", File.ReadAllText(Path.Combine(Folder, "to", "b.txt")));
			Assert.Contains("File copy over", output);
			Assert.Contains("File copy over", TakeLog());
			Assert.Equal("v.2018.02.11", File.ReadAllText(Path.Combine(Folder, "CopyUtil.Version.txt")).Trim());
			Assert.True(Directory.Exists(Path.Combine(Folder, "CopyUtil_Files")));
		}

		[Fact]
		public void LogsErrorsAndLeavesTargetsAlone()
		{
			// A missing source is reported only in the log, and standard output stays free of
			// "Error".
			string output = Run("x.txt|y.txt");
			Assert.Contains("Error: Input file 'x.txt' does not exist in folder", TakeLog());
			Assert.DoesNotContain("Error", output);
			Assert.False(File.Exists(Path.Combine(Folder, "to", "y.txt")));

			// This time the target already exists, so the copy must fail and leave the old text in
			// place.
			File.WriteAllText(Path.Combine(Folder, "to", "b.txt"), "old b");
			Run("a.txt|b.txt");
			Assert.Contains("Error: ", TakeLog());
			Assert.Equal("old b", File.ReadAllText(Path.Combine(Folder, "to", "b.txt")));

			// With no "|" separator, the name is logged as an argument.
			Run("a.txt");
			Assert.Contains("Argument: a.txt", TakeLog());
		}

		[Fact]
		public void HonoursTurnOffVerboseDebugModeAndAnExistingVersionFile()
		{
			File.WriteAllText(Path.Combine(Folder, "CopyUtil.Version.txt"), "old version");

			// TurnOffVerbose is "True", and DebugMode is given as "TRUE" in capitals.
			string output = Run("a.txt|b.txt", "True", "TRUE");

			Assert.Equal("", output);
			string log = TakeLog();
			Assert.Contains("Processing: a.txt|b.txt", log);
			Assert.DoesNotContain("fromfile:", log);
			Assert.Equal("text of a", File.ReadAllText(Path.Combine(Folder, "to", "b.txt")));
			// The version file already existed, so it must not be overwritten.
			Assert.Equal("old version", File.ReadAllText(Path.Combine(Folder, "CopyUtil.Version.txt")));
		}
	}
}
