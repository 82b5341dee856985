/*
 * Finds folders from the executing assembly's location. The default log file is the current date's
 * yyyy-MM-dd.log in a Logs folder beside the assembly, or in the folder given.
 */
using System;
using System.IO;
using System.Reflection;


namespace GlobalVars
{
	public static class Paths
	{
		public static string AppPath()
		{
			// One level up from the assembly's folder: a dll in C:\App\bin gives C:\App.
			return System.IO.Directory.GetParent(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName;
		}

		public static string GetAssemblyPath()
		{
			string codeBase = Assembly.GetExecutingAssembly().CodeBase;
			UriBuilder uri = new UriBuilder(codeBase);
			string path = Uri.UnescapeDataString(uri.Uri.LocalPath);
			return Path.GetDirectoryName(path);
		}

		public static string DefaultLogPath()
		{
			return Path.Combine(GetAssemblyPath(), "Logs");
		}

		public static string DefaultLogFile(string logPath = "")
		{
            return Path.Combine(logPath == "" ? DefaultLogPath() : logPath, $"{DateTime.Now:yyyy-MM-dd}.log");
		}

	}
}
