/*
 * Tests of the TI link and TI Connect helpers. The COM link declarations are checked to resolve to
 * their coclass, event interface and GUID. TIConnectUtil is checked to read the TI Connect install
 * folder from the registry and to start its four programs from that folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using QuameVik;
using TIConnectUtilLib;
using Xunit;

namespace Tests
{
	public class LinkAndConnectTests
	{
		[Fact]
		public void TheLinkDeclarationsLoad()
		{
			CoClassAttribute coClass = (CoClassAttribute)Attribute.GetCustomAttribute(typeof(TI83Talk), typeof(CoClassAttribute));
			Assert.Equal(typeof(TI83TalkClass), coClass.CoClass);
			Assert.Contains(typeof(_ILinkEvents_Event), typeof(TI83TalkClass).GetInterfaces());
			Assert.Equal(new Guid("BA497E6F-8F50-11D2-B240-00104B2B42CA"), typeof(_ILinkEvents).GUID);
		}

		[Fact]
		public void TheFourTIConnectAppsStartFromTheRegisteredFolder()
		{
			string testFolder = AppDomain.CurrentDomain.BaseDirectory;
			// The apps folder is found relative to the test output folder, four levels up.
			string apps = Path.GetFullPath(Path.Combine(testFolder, "../../../../stubs/TIConnectApps/bin/TI Connect"));
			string registry = Path.Combine(Path.GetTempPath(), "TIConnectRegistry" + Guid.NewGuid().ToString("N"));
			// Pointing Mono's registry at a new temp folder makes the test start with no TI
			// Connect key.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);

			// the folder is only kept once found, so the errors come first
			Assert.Equal("Couldn't open TI Connect registry key", Assert.Throws<Exception>(() => TIConnectUtil.ConnectDirectory).Message);
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey("TI Connect"))
			{
				// A non-string value for Installation Directory is reported as an error before the
				// real path is set.
				key.SetValue("Installation Directory", 1);
				Assert.Contains("isn't a string", Assert.Throws<Exception>(() => TIConnectUtil.ConnectDirectory).Message);
				key.SetValue("Installation Directory", apps);
			}
			string started = Path.Combine(apps, "started.txt");
			// The old log is deleted so that only the lines from this run are compared.
			File.Delete(started);

			Assert.Equal(apps, TIConnectUtil.ConnectDirectory);
			// one at a time: the stand-ins add their lines to the same file
			ThreadStart[] launchers = { TIConnectUtil.LaunchTIConnect, TIConnectUtil.LaunchDeviceExplorer, TIConnectUtil.LaunchScreenCapture, TIConnectUtil.LaunchDataEditor };
			// Each launch waits up to 100 × 100 ms for the log to reach n + 1 lines, so that the
			// four lines appear in launch order.
			for (int n = 0; n < launchers.Length; n++)
			{
				launchers[n]();
				for (int i = 0; i < 100 && (!File.Exists(started) || File.ReadAllLines(started).Length <= n); i++)
					Thread.Sleep(100);
			}
			Assert.Equal(new string[] { "TIConnect.exe", "TIDeviceExplorer.exe", "TIScreenCapture.exe", "TIDataEditor.exe" }, File.ReadAllLines(started));
		}
	}
}
