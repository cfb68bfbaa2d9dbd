// Stand-in for the TI Connect programs (TIConnect.exe, TIDeviceExplorer.exe, TIScreenCapture.exe,
// TIDataEditor.exe), which are other programs: it only shows that it was started, by printing its
// name and arguments, and by writing them to "started.txt" in its working folder.
using System;
using System.IO;
using System.Reflection;

namespace TIConnectApps
{
	public class TIConnectApp
	{
		public static void Main(string[] args)
		{
			string location = Assembly.GetEntryAssembly().Location;
			string line = location.Substring(location.LastIndexOfAny(new char[] { '/', '\\' }) + 1) + " " + string.Join(" ", args);
			Console.WriteLine(line);
			File.AppendAllText("started.txt", line.TrimEnd() + Environment.NewLine);
		}
	}
}
