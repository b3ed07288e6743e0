using System;
using System.IO;
using System.Linq;
using System.Windows;
using Ash_Lang2;
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Photooptimizer
{
    /// <summary>
    /// Starts the program: keeps the picture named on the command line and shows MainWindow
    /// (StartupUri). An unhandled exception
    /// is written to a crash file (*.crash) in the log folder, which the problem report sends along.
    /// </summary>
    public partial class App : AshApplication
    {
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private string m_sOpenFileCommand = "";

        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args.Length > 0)
                m_sOpenFileCommand = e.Args[0];

            AppDomain.CurrentDomain.UnhandledException += (s, args) => writeCrashLog(args.ExceptionObject as Exception);

            base.OnStartup(e);
        }

        /// <summary>
        /// The picture path given on the command line, or "" for none.
        /// </summary>
        public string GetOpenFileCommand()
        {
            return m_sOpenFileCommand;
        }

        /// <summary>
        /// Called once the log has been opened in its final folder.
        /// </summary>
        public void initLogs()
        {
            log.Info(Codeman.ApplicationName + " " + Codeman.VersionLong + " started on " + Environment.OSVersion
                + ", language " + AshLangManager.CurrentLanguage.FullID + ", open file '" + m_sOpenFileCommand + "'");
        }

        public bool HasCrashLogs()
        {
            return getFiles("*.crash").Length > 0;
        }

        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return getFiles("*.log").Concat(getFiles("*.crash")).ToArray();
        }

        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            string sLogFile = LogfileManager.Instance.LogFile;
            return (sLogFile != null ? new[] { sLogFile } : new string[0]).Concat(getFiles("*.crash")).ToArray();
        }

        /// <summary>
        /// Deletes the crash files once they have been reported.
        /// </summary>
        public void CleanupLastCrashes()
        {
            foreach (string sFile in getFiles("*.crash"))
            {
                try { File.Delete(sFile); }
                catch (Exception ex) { log.Exception(ex); }
            }
        }

        private string logFolder()
        {
            return LogfileManager.Instance.LogFolder ?? LogFolderOverridePath;
        }

        private string[] getFiles(string sPattern)
        {
            string sFolder = logFolder();
            return Directory.Exists(sFolder) ? Directory.GetFiles(sFolder, sPattern) : new string[0];
        }

        private void writeCrashLog(Exception ex)
        {
            try
            {
                log.Exception(ex);
                File.WriteAllText(Path.Combine(logFolder(), "crash_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".crash"),
                    Codeman.ApplicationName + " " + Codeman.VersionLong + Environment.NewLine + ex);
            }
            catch (Exception) { }
        }
    }
}
