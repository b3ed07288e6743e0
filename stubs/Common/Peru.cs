// Stands in for the outside library `Peru` (file URIs, paths, file system questions, name sorting, engine log level, monitors), written on System.IO and System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using SysUri = System.Uri;
using Screen = System.Windows.Forms.Screen;

namespace Peru
{
    /// <summary>An absolute URI ("file:///C:/a/b.jpg"), compared by value; a native path is accepted too.</summary>
    public class Uri
    {
        private readonly string m_sUri;

        public Uri(string sUri)
        {
            SysUri uri;
            if (string.IsNullOrEmpty(sUri))
                m_sUri = "";
            else if (SysUri.TryCreate(sUri, UriKind.Absolute, out uri))
                m_sUri = uri.AbsoluteUri;
            else
                m_sUri = new SysUri(Path.GetFullPath(sUri)).AbsoluteUri;
        }

        public string Filename { get { return Pathes.GetFilename(this); } }
        public string FileExtension { get { return Pathes.GetFileExtension(this); } }
        public bool IsEmpty { get { return m_sUri.Length == 0; } }
        public Uri ParentFolderURI { get { return Pathes.GetParentFolderUri(this); } }

        public override string ToString() { return m_sUri; }
        public override bool Equals(object obj) { Uri other = obj as Uri; return other != null && string.Equals(m_sUri, other.m_sUri, StringComparison.OrdinalIgnoreCase); }
        public override int GetHashCode() { return global::System.StringComparer.OrdinalIgnoreCase.GetHashCode(m_sUri); }
    }

    public static class Pathes
    {
        public static Uri NativePathToUri(string sPath) { return string.IsNullOrEmpty(sPath) ? null : new Uri(sPath); }

        public static string UriToNativePath(Uri uri)
        {
            if (uri == null || uri.IsEmpty)
                return "";
            SysUri u = new SysUri(uri.ToString());
            return u.IsFile ? u.LocalPath : SysUri.UnescapeDataString(u.AbsolutePath);
        }

        public static string GetScheme(Uri uri) { return uri == null || uri.IsEmpty ? "" : new SysUri(uri.ToString()).Scheme; }
        public static string GetFilename(Uri uri) { return Path.GetFileName(UriToNativePath(uri)); }
        public static string GetFileExtension(Uri uri) { return Path.GetExtension(UriToNativePath(uri)); }
        public static string GetFileNameWithoutExtension(Uri uri) { return Path.GetFileNameWithoutExtension(UriToNativePath(uri)); }
        public static bool HasFilename(Uri uri) { return GetFilename(uri).Length > 0; }
        public static bool HasFileExtension(Uri uri) { return GetFileExtension(uri).Length > 0; }
        public static bool HasParentFolder(Uri uri) { return GetParentFolder(uri) != null; }

        /// <summary>The parent folder as a native path; null at a root.</summary>
        public static string GetParentFolder(Uri uri)
        {
            string sPath = UriToNativePath(uri);
            if (sPath.Length == 0 || Path.GetPathRoot(sPath) == sPath)
                return null;
            return Path.GetDirectoryName(sPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        public static Uri GetParentFolderUri(Uri uri) { return NativePathToUri(GetParentFolder(uri)); }
    }

    /// <summary>File and folder questions, answered from System.IO.</summary>
    public static class System
    {
        public enum UserFilesFolderTypes
        {
            UFT_DESKTOP,
        }

        public static bool FileExists(Uri uri) { return uri != null && File.Exists(Pathes.UriToNativePath(uri)); }
        public static bool FolderExists(Uri uri) { return uri != null && Directory.Exists(Pathes.UriToNativePath(uri)); }
        public static void CreateFolder(Uri uri, bool bFlag) { Directory.CreateDirectory(Pathes.UriToNativePath(uri)); }
        public static long GetFileSize(Uri uri) { return new FileInfo(Pathes.UriToNativePath(uri)).Length; }
        public static Uri GetMainExecutableFile() { return Pathes.NativePathToUri(Process.GetCurrentProcess().MainModule.FileName); }

        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            return Pathes.NativePathToUri(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        }

        public static bool IsWinXP() { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5; }
    }

    /// <summary>Compares names as the file list sorts them: case-insensitive, digit runs by their number ("img2" before "img10").</summary>
    public class StringComparer : IDisposable
    {
        public static StringComparer CreateStringComparer(int nMode) { return new StringComparer(); }

        public void Dispose() { }

        public int CompareStrings(string s1, string s2)
        {
            int i = 0, j = 0;
            while (i < s1.Length && j < s2.Length)
            {
                if (IsDigit(s1[i]) && IsDigit(s2[j]))
                {
                    int nStart1 = i, nStart2 = j;
                    while (i < s1.Length && IsDigit(s1[i])) i++;
                    while (j < s2.Length && IsDigit(s2[j])) j++;
                    string sNumber1 = s1.Substring(nStart1, i - nStart1).TrimStart('0');
                    string sNumber2 = s2.Substring(nStart2, j - nStart2).TrimStart('0');
                    int nCompare = sNumber1.Length != sNumber2.Length ? sNumber1.Length - sNumber2.Length : string.CompareOrdinal(sNumber1, sNumber2);
                    if (nCompare != 0)
                        return nCompare;
                }
                else
                {
                    int nCompare = char.ToUpperInvariant(s1[i]).CompareTo(char.ToUpperInvariant(s2[j]));
                    if (nCompare != 0)
                        return nCompare;
                    i++;
                    j++;
                }
            }
            return (s1.Length - i) - (s2.Length - j);
        }

        private static bool IsDigit(char c) { return c >= '0' && c <= '9'; }
    }

    /// <summary>The engine's logger; only its level is set from outside.</summary>
    public class Log
    {
        public enum LogLevel
        {
            LL_ALL,
        }

        public LogLevel MinLogLevel { get; set; }
    }

    public class LogManager
    {
        public static Log Instance { get; } = new Log();
    }

    /// <summary>Lists a folder's entries; null when the folder does not exist.</summary>
    public static class FileSystemManager
    {
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri folder)
        {
            string sPath = Pathes.UriToNativePath(folder);
            return Directory.Exists(sPath) ? new FileObjectCursor(new DirectoryInfo(sPath).GetFileSystemInfos()) : null;
        }
    }

    public class FileObjectCursor : IDisposable
    {
        private readonly FileSystemInfo[] m_aEntries;
        private int m_nIndex = -1;

        internal FileObjectCursor(FileSystemInfo[] aEntries) { m_aEntries = aEntries; }

        public void Dispose() { }
        public bool Next() { return ++m_nIndex < m_aEntries.Length; }
        public bool IsFile() { return m_aEntries[m_nIndex] is FileInfo; }
        public bool IsFolder() { return m_aEntries[m_nIndex] is DirectoryInfo; }
        public Uri GetURI() { return Pathes.NativePathToUri(m_aEntries[m_nIndex].FullName); }
    }

    /// <summary>The monitors' bounds, from System.Windows.Forms.Screen.</summary>
    public static class SystemInformation
    {
        public class MonitorInformation
        {
            internal MonitorInformation(Screen screen) { VirtualBounds = screen.Bounds; }

            public Rectangle VirtualBounds { get; }
        }

        public static int GetMonitorCount() { return Screen.AllScreens.Length; }

        public static MonitorInformation GetMonitorInformationByIndex(int nIndex)
        {
            Screen[] aScreens = Screen.AllScreens;
            return nIndex >= 0 && nIndex < aScreens.Length ? new MonitorInformation(aScreens[nIndex]) : null;
        }

        public static MonitorInformation GetPrimaryMonitorInformation() { return Screen.PrimaryScreen == null ? null : new MonitorInformation(Screen.PrimaryScreen); }
    }
}
