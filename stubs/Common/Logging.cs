// Stands in for the outside library `Common`: its logging (Common.Logging.Interfaces.ILog, Common.Logging.Classes.LogfileManager).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Common.Logging.Interfaces;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string message);
        void Error(string message);
        void Exception(System.Exception ex);
    }
}

namespace Common.Logging.Classes
{
    /// <summary>
    /// Writes timestamped lines of all loggers into one log file per program run. Lines logged before
    /// the file is opened (AshApplication.InitializeLogManager) are kept and written when it opens.
    /// </summary>
    public sealed class LogfileManager
    {
        public static LogfileManager Instance { get; } = new LogfileManager();

        private const int MaxPendingLines = 10000;
        private readonly object m_Lock = new object();
        private readonly List<string> m_Pending = new List<string>();
        private StreamWriter m_Writer;

        /// <summary>Folder of the open log file; null while none is open.</summary>
        public string LogFolder { get; private set; }

        /// <summary>Full path of the open log file; null while none is open.</summary>
        public string LogFile { get; private set; }

        /// <summary>The folder used when no other is given: the program's folder in the local application data.</summary>
        private static string DefaultLogFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProgramName, "Logs");
            }
        }

        private static string ProgramName
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.GetName().Name : "Common";
            }
        }

        /// <summary>Returns a logger named after the class that calls this.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ILog GetCurrentClassLogger()
        {
            Type type = new StackFrame(1, false).GetMethod()?.DeclaringType;
            // Lambdas and iterators live in compiler-made nested classes; name the class that holds them.
            while (type != null && type.Name.StartsWith("<") && type.DeclaringType != null)
                type = type.DeclaringType;
            return new ClassLogger(type != null ? type.FullName : "?");
        }

        /// <summary>Opens a new log file in folder (the default folder when empty). The same folder keeps the open file.</summary>
        internal void Open(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                folder = DefaultLogFolder;
            lock (m_Lock)
            {
                try
                {
                    string full = Path.GetFullPath(folder);
                    if (m_Writer != null && string.Equals(full, LogFolder, StringComparison.OrdinalIgnoreCase))
                        return;
                    Directory.CreateDirectory(full);
                    string file = Path.Combine(full, ProgramName + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log");
                    StreamWriter writer = new StreamWriter(new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
                    m_Writer?.Dispose();
                    m_Writer = writer;
                    LogFolder = full;
                    LogFile = file;
                    foreach (string line in m_Pending)
                        m_Writer.WriteLine(line);
                    m_Pending.Clear();
                }
                catch (Exception)
                {
                    // Logging never breaks the program; an unusable folder leaves the previous state.
                }
            }
        }

        internal void Write(string level, string name, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + Thread.CurrentThread.ManagedThreadId + "] " + level + " " + name + " - " + message;
            lock (m_Lock)
            {
                try
                {
                    if (m_Writer != null)
                        m_Writer.WriteLine(line);
                    else if (m_Pending.Count < MaxPendingLines)
                        m_Pending.Add(line);
                }
                catch (Exception)
                {
                    // It is called from catch blocks, so it must never throw.
                }
            }
        }

        private sealed class ClassLogger : ILog
        {
            private readonly string m_Name;

            public ClassLogger(string name)
            {
                m_Name = name;
            }

            public void Info(string message)
            {
                Instance.Write("INFO ", m_Name, message);
            }

            public void Error(string message)
            {
                Instance.Write("ERROR", m_Name, message);
            }

            public void Exception(Exception ex)
            {
                Instance.Write("EXCEP", m_Name, ex == null ? "(null)" : ex.ToString());
            }
        }
    }
}
