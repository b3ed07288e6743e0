// Stand-in for the outside library Ash_Inet (online menu, web targets, problem reports, registration): works offline, never unlocks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace Ash_Inet
{
    public static class Ash_Inet2
    {
        public enum AinetResult { AINET_RESULT_FAILED, AINET_RESULT_WILL_CLOSE_APP }
        public enum AinetMenuID { AID_UNKNOWN }
        public enum AinetMenuType { AINET_MENU_TOOLBAR, AINET_MENU_MYPELMEREL, AINET_MENU_HELP }

        private static readonly List<string> s_reportFiles = new List<string>();
        private static string s_productLang = "en-us";

        /// <summary>No online item (upgrades included) can be processed without the online service: says so and fails.</summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int itemId)
        {
            AshInetManager.ShowOffline("Online item " + itemId);
            return AinetResult.AINET_RESULT_FAILED;
        }

        /// <summary>No online menu entries exist here.</summary>
        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return 0;
        }

        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        public static void ainet_FreeWideString(IntPtr str)
        {
            if (str != IntPtr.Zero)
                Marshal.FreeHGlobal(str);
        }

        public static void ainet_SetProductLang(string langFullId)
        {
            s_productLang = langFullId;
        }

        public static void ainet_ProblemReportClearFiles()
        {
            lock (s_reportFiles) s_reportFiles.Clear();
        }

        public static void ainet_ProblemReportAddFile(string path)
        {
            lock (s_reportFiles) s_reportFiles.Add(path);
        }

        /// <summary>Nothing is sent: the report (a note plus copies of the added files) is written to a new folder beside the logs.</summary>
        public static void ainet_ProblemReportSend(IntPtr hwndOwner)
        {
            string folder = Path.Combine(AshInetManager.GetLogPath(), "ProblemReports", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            Directory.CreateDirectory(folder);
            string[] files;
            lock (s_reportFiles) files = s_reportFiles.ToArray();
            foreach (string file in files)
            {
                if (File.Exists(file))
                    File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            File.WriteAllLines(Path.Combine(folder, "report.txt"), new[] { "Date: " + DateTime.Now.ToString("u"), "Language: " + s_productLang, "Files:" }.Concat(files));
            MessageBox.Show("The problem report was saved to:\n" + folder, "Problem report");
        }
    }

    public static class AshInetManager
    {
        public static void OpenWebTargetInBrowser(string target)
        {
            ShowOffline(target);
        }

        public static void OpenWebTargetInBrowser2(string target, string extra)
        {
            ShowOffline(target);
        }

        /// <summary>The log folder: %LOCALAPPDATA%\&lt;program name&gt;\Logs.</summary>
        public static string GetLogPath()
        {
            string product = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            return Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product, "Logs")).FullName;
        }

        /// <summary>Licence service: this stand-in never reports the full version.</summary>
        public static bool RegistrationManagerIsFullVersion()
        {
            return false;
        }

        /// <summary>Licence service: there is no registration key.</summary>
        public static string GetRegistrationKey()
        {
            return string.Empty;
        }

        internal static void ShowOffline(string target)
        {
            MessageBox.Show("'" + target + "' needs the online service, which is not available in this build.", "Online service");
        }
    }
}
