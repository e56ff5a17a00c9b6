/*
 * Copies one file between two configured folders, driven by a single command-line argument of the
 * form source|target. Main reads settings, creates the application folder and version file, then
 * passes the arguments to WorkingThread on a new thread, which splits the argument and calls
 * CopyFile. Every step reports through WriteLog, which appends to one log file per run under the
 * LogPath setting. TurnOffVerbose, set once at the start of Main, silences the progress messages
 * but not the error lines. CreateOutputFile writes text to a target path by way of a timestamped
 * response file in the application folder.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace DALVIMEX
{
	[StandardModule]
	internal sealed class ModMain
    {
		private static string AppName;
		private static string AppFolderName;

		private static string AppVersion = "v.2018.02.11";
		/// <summary>
		/// Both settings are read once when the type is initialized, and each is compared to "TRUE"
		/// after ToUpper, so any letter case matches.
		/// </summary>
		private static string DebugMode = ConfigurationManager.AppSettings["DebugMode"];
		private static string KeepResponseCopy = ConfigurationManager.AppSettings["KeepResponseCopy"];
		private static string strErrorInMain = "";
		private static object TurnOffVerbose = false;
		/// <summary>
		/// Fixed when the type is initialized, so every WriteLog call in one run appends to the
		/// same file, and the milliseconds in the name keep separate runs apart.
		/// </summary>
		private static object fileName = "CopyUtil_Log_" + Strings.Format(DateAndTime.Now, "yyyy-MM-dd-hh-mm-ss-fff");

		[STAThread]
		public static void Main(string[] args)
		{
			// A missing key makes ToString throw, and an unparsable value makes bool.Parse throw;
			// either way the catch leaves verbose output on.
			try
			{
				TurnOffVerbose = bool.Parse(ConfigurationManager.AppSettings["TurnOffVerbose"].ToString());
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				TurnOffVerbose = false;
				ProjectData.ClearProjectError();
			}

			// NotObject on the boxed flag is true when verbose output is on.
			if (Conversions.ToBoolean(Operators.NotObject(TurnOffVerbose)))
			{

				WriteLog("Application started");
				Console.WriteLine("Application started");

				// With no argument the parameter shows as empty, and the worker thread does nothing.
				WriteLog("Params: " + (args.Length > 0 ? args[0] : ""));
				Console.WriteLine("Params: " + (args.Length > 0 ? args[0] : ""));
			}

			// CreateOutputFile builds its response path from AppFolderName, which is set only
			// here.
			AppName = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
			AppFolderName = AppName + "_Files";

			// *****************
			// Create app folder
			// *****************

			if (!Directory.Exists(System.Windows.Forms.Application.StartupPath + @"\" + AppName + "_Files"))
				Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + @"\" + AppName + "_Files");

			string VersionFile = System.Windows.Forms.Application.StartupPath + @"\" + AppName + ".Version.txt";
			if (Conversions.ToBoolean(Operators.NotObject(TurnOffVerbose)))
			{
				WriteLog("VersionFile: " + VersionFile);
				Console.WriteLine("VersionFile: " + VersionFile);

				WriteLog("AppVersion: " + AppVersion);
				Console.WriteLine("AppVersion: " + AppVersion);
			}
			// The version file is written only when it is absent, so an existing file keeps
			// whatever version it holds. Any failure is collected in strErrorInMain rather than
			// logged at once.
			if (!File.Exists(VersionFile))
			{
				try
				{
					using (StreamWriter VersionFileWriter = File.CreateText(VersionFile))
					{
						VersionFileWriter.WriteLine(AppVersion);
						VersionFileWriter.Flush();
					}

				}
				catch (Exception ex)
				{
					ProjectData.SetProjectError(ex);
					strErrorInMain = strErrorInMain + ex.Message + "\r\n";
					ProjectData.ClearProjectError();
				}
			}

			// ***************************************	
			// ***************************************	
			// Main Function
			// ***************************************
			// ***************************************
			Thread th1 = new Thread(delegate (object threadArgs)
			{
				ModMain.WorkingThread((string[])threadArgs);
			});
			// ***************************************
			// ***************************************


			th1.Start(args);

			// Debuging Only
			if (Operators.CompareString(DebugMode.ToUpper(), "TRUE", false) == 0)
			{
				WriteLog("Processing: " + (args.Length > 0 ? args[0] : ""));
			}
			// Errors collected from the version-file step are written only here, after the worker
			// has started.
			if (Operators.CompareString(strErrorInMain, "", false) != 0)
			{
				WriteLog(strErrorInMain);
			}
		}

		public static void WorkingThread(string[] args)
		{
			// The upper bound of the first dimension is the length minus one: one argument gives
			// 0, two give 1 and none gives -1, so only a call with exactly one argument copies
			// anything.
			int upperBound = Information.UBound(args, 1);

			try
			{
				if (upperBound == 0)
				{

					// "a.txt|b.txt" gives fromfile "a.txt" and toFile "b.txt", and parts after a
					// second pipe are ignored. Without a pipe, index 1 throws, and the catch logs
					// the message with the argument.
					string fromfile = args[0].Split('|')[0];
					string toFile = args[0].Split('|')[1];

					CopyFile(fromfile, toFile);

				}

			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				WriteLog("Error: " + ex.Message + " Argument: " + string.Join(" ", args));
				ProjectData.ClearProjectError();
			}
		}

		public static void CopyFile(string fromfile, string toFile)
		{
			try
			{
				if (Conversions.ToBoolean(Operators.NotObject(TurnOffVerbose)))
				{
					WriteLog("fromfile: " + fromfile);
					Console.WriteLine("fromfile: " + fromfile);

					WriteLog("toFile: " + toFile);
					Console.WriteLine("toFile: " + toFile);
				}
				// The file names are joined to these folders with a backslash, so FromPath "in"
				// and fromfile "a.txt" read "in\a.txt".
				string fromPath = ConfigurationManager.AppSettings["FromPath"];
				string toPath = ConfigurationManager.AppSettings["ToPath"];

				if (Conversions.ToBoolean(Operators.NotObject(TurnOffVerbose)))
				{
					WriteLog("fromPath: " + fromPath);
					Console.WriteLine("fromPath: " + fromPath);

					WriteLog("toPath: " + toPath);
					Console.WriteLine("toPath: " + toPath);
				}
				// ***************************																	
				// Check if file exists
				if (!File.Exists(fromPath + @"\" + fromfile))
				{
					WriteLog("Error: Input file '" + fromfile + "' does not exist in folder '" + fromPath + "'.");
					return;
				}

				// Without an overwrite flag it throws if the target already exists. The catch logs
				// the message.
				File.Copy(fromPath + @"\" + fromfile, toPath + @"\" + toFile);

				if (Conversions.ToBoolean(Operators.NotObject(TurnOffVerbose)))
				{
					WriteLog("File copy over");
					Console.WriteLine("File copy over");
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				WriteLog("Error: " + ex.Message);
				ProjectData.ClearProjectError();
			}
		}

		// ##############
		// Create Output Document
		// ##############
		public static void CreateOutputFile(string filepath, string stroutput)
		{
			string TmpAppName = Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath);
			string TmpFile = filepath;

			string ResponseFile = System.Windows.Forms.Application.StartupPath + @"\" + AppFolderName + @"\" + TmpAppName + "_" + Strings.Format(DateAndTime.Now, "yyyy-MM-dd-hh-mm-ss-fff") + ".txt";

			// The target is deleted first because the File.Copy below has no overwrite flag.
			if (File.Exists(TmpFile))
			{
				File.Delete(TmpFile);
			}
			if (File.Exists(ResponseFile))
			{
				File.Delete(ResponseFile);
			}
			try
			{
				using (StreamWriter TmpResponce = File.CreateText(ResponseFile))
				{
					TmpResponce.WriteLine(stroutput);
					TmpResponce.Flush();
				}
				File.Copy(ResponseFile, TmpFile);
				// The timestamped response file survives only when KeepResponseCopy is TRUE.
				if (Operators.CompareString(KeepResponseCopy.ToUpper(), "TRUE", false) != 0)
				{
					File.Delete(ResponseFile);
				}

			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				WriteLog("Error: " + ex.Message);
				ProjectData.ClearProjectError();
			}
		}
		// Synchronized: Main and the worker thread may both log at once to the same file.
		[MethodImpl(MethodImplOptions.Synchronized)]
		private static void WriteLog(string ErrorMsg)
		{
			// Yields the LogPath setting, a backslash, fileName and ".txt".
			string LogPath = Conversions.ToString(Operators.ConcatenateObject(Operators.ConcatenateObject(ConfigurationManager.AppSettings["LogPath"] + @"\", ModMain.fileName), ".txt"));

			if (!File.Exists(LogPath))
			{
				// The handle is disposed at once so the file is free for the append below.
				File.Create(LogPath).Dispose();
			}
			try
			{
				// Opened in append mode, so earlier lines stay. Any write failure is swallowed in
				// the catch, so logging never throws into the caller.
				StreamWriter TmpDocument2 = My.MyProject.Computer.FileSystem.OpenTextFileWriter(LogPath, true);
				TmpDocument2.WriteLine(ErrorMsg);
				TmpDocument2.Close();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				// Log File IO Error
				ProjectData.ClearProjectError();
			}
		}

	}
}
