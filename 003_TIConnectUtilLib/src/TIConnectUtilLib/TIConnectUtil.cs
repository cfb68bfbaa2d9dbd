/*
 * Finds the TI Connect installation folder in the registry and starts one of four fixed
 * executables from it through the Windows shell. The folder is read on the first access to
 * ConnectDirectory and cached in a static field, so later launches skip the registry. Each public
 * launch method calls LaunchGeneric, which builds the full path and runs the program from that
 * folder.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;

namespace TIConnectUtilLib
{
    public class TIConnectUtil
    {
        public static string ConnectDirectory
        {
            get
            {
                // A failed lookup throws before the field is set, so it stays null and the next
                // access tries the registry again.
                if (strConnectDirectory == null)
                {
                    FindConnectDirectory();
                }
                return strConnectDirectory;
            }
        }

        // Launch various Connect apps
        public static void LaunchTIConnect()
        {
            LaunchGeneric("TIConnect.exe");
        }
        public static void LaunchDeviceExplorer()
        {
            LaunchGeneric("TIDeviceExplorer.exe");
        }
        public static void LaunchScreenCapture()
        {
            LaunchGeneric("TIScreenCapture.exe");
        }
        public static void LaunchDataEditor()
        {
            LaunchGeneric("TIDataEditor.exe");
        }

        // Generalized version of above - let's try and keep it private for now,
        // allowing only the above four applications
        private static void LaunchGeneric(string appName)
        {
            string strCommonPath = ConnectDirectory;
            string strFullPath;
            // This avoids a doubled separator: "C:\TI\" gives "C:\TI\TIConnect.exe", and "C:\TI"
            // gets a backslash added. An empty string from the registry throws here.
            if (strCommonPath[strCommonPath.Length - 1] == '\\')
            {
                strFullPath = strCommonPath + appName;
            }
            else
            {
                strFullPath = strCommonPath + "\\" + appName;
            }

            ProcessStartInfo proc_info = new ProcessStartInfo(strFullPath);
            proc_info.UseShellExecute = true;
            proc_info.Verb = "open";
            proc_info.WorkingDirectory = strCommonPath;
            proc_info.WindowStyle = ProcessWindowStyle.Normal;
            Process.Start(proc_info);
        }

        private static void FindConnectDirectory()
        {
            RegistryKey reg_hkey_cr = Registry.ClassesRoot;
            RegistryKey reg_hkey_ticonnect = reg_hkey_cr.OpenSubKey("TI Connect");

            if (reg_hkey_ticonnect == null)
            {
                throw (new Exception("Couldn't open TI Connect registry key"));
            }

            object obj_dir = reg_hkey_ticonnect.GetValue("Installation Directory");

            // This also catches a missing value, because GetValue returns null and null is not a
            // string.
            if (!(obj_dir is string))
            {
                throw (new Exception("Error: TI Connect installation directory isn't a string"));
            }

            strConnectDirectory = (string)obj_dir;
        }

        private static string strConnectDirectory = null;
    }
}
