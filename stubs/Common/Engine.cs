// Stands in for the native image engine's interop classes (PoApp, PO_*): WPF imaging codecs (WebP through SkiaSharp); rotate/mirror/greyscale/invert/undo, crop, resize, free rotation, straighten and perspective done for real; other commands a successful no-op; settings in a small file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using SkiaSharp;

namespace Photooptimizer.Interop.classes
{
    /// <summary>The engine's application object: settings store, file checks, loaders, backups, edition.</summary>
    public sealed class PoApp
    {
        private static readonly Lazy<PoApp> s_Instance = new Lazy<PoApp>(() => new PoApp());
        public static PoApp Instance { get { return s_Instance.Value; } }

        public class AppFeatures
        {
            // Locked edition by default; only a test's own call changes these two.
            public bool bLockNon2022Commands = true;
            public bool bAllowBatchProcessingOptimize = false;
            // The rest follow the product src/Codeman.cs names (Photo Optimizer Pro 26).
            public bool bAllowOnlyPOPro26CommandsInToolbar = true;
            public bool bAllowOnlyPO11CommandsInToolbar;
            public bool bAllowOnly20XXCommandsToolbar;
            public bool bAllowOnlyFreeCommandsToolbar;
            public bool bMultipleTabMenus = true;
            public bool bEnableLutFiles = true;
            public bool bExtendedExportDialog = true;
            public bool bShowFavorites = true;
            public bool bShowFeedback = true;
        }

        public AppFeatures Features { get; } = new AppFeatures();

        internal static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Photooptimizer");
        private static readonly string s_sDefaultDatabaseFolder = Path.Combine(DataFolder, "Backups");
        private const string BackupPattern = "*.pobackup";

        // the picture formats: description, extensions, writable
        internal static readonly (string Desc, string[] Exts, bool Save)[] Formats =
        {
            ("JPEG", new[] { ".jpg", ".jpeg", ".jpe", ".jfif" }, true),
            ("PNG", new[] { ".png" }, true),
            ("TIFF", new[] { ".tif", ".tiff" }, true),
            ("BMP", new[] { ".bmp", ".dib" }, true),
            ("GIF", new[] { ".gif" }, true),
            ("JPEG XR", new[] { ".jxr", ".wdp", ".hdp" }, true),
            ("WebP", new[] { ".webp" }, true),
            ("HEIF", new[] { ".heic", ".heif" }, false),
            ("Icon", new[] { ".ico" }, false),
        };

        private readonly string m_sSettingsFile = Path.Combine(DataFolder, "settings.txt");
        private readonly Dictionary<string, string> m_aSettings = new Dictionary<string, string>();
        private readonly List<string> m_aSessionBackups = new List<string>();
        private IntPtr m_hWnd;
        private volatile bool m_bBreakCallbacks;

        private PoApp()
        {
            // the install-time setting: the sample folder is the user's Pictures folder
            m_aSettings["user/exampleFolder"] = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            if (File.Exists(m_sSettingsFile))
            {
                foreach (string sLine in File.ReadAllLines(m_sSettingsFile))
                {
                    int n = sLine.IndexOf('=');
                    if (n > 0)
                        m_aSettings[Uri.UnescapeDataString(sLine.Substring(0, n))] = Uri.UnescapeDataString(sLine.Substring(n + 1));
                }
            }
        }

        #region settings
        private string Get(string sKey)
        {
            lock (m_aSettings)
            {
                string sValue;
                return m_aSettings.TryGetValue(sKey, out sValue) ? sValue : null;
            }
        }

        private void Set(string sKey, string sValue)
        {
            lock (m_aSettings)
            {
                m_aSettings[sKey] = sValue ?? "";
                Directory.CreateDirectory(DataFolder);
                File.WriteAllLines(m_sSettingsFile, m_aSettings.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)));
            }
        }

        public void StoreString(string sName, string sValue) { Set("user/" + sName, sValue); }
        public string LoadString(string sName, string sDefault) { return Get("user/" + sName) ?? sDefault; }
        public void StoreInt(string sName, int nValue) { StoreString(sName, nValue.ToString(CultureInfo.InvariantCulture)); }
        public int LoadInt(string sName, int nDefault) { return (int)LoadInt64(sName, nDefault); }
        public void StoreInt64(string sName, long nValue) { StoreString(sName, nValue.ToString(CultureInfo.InvariantCulture)); }

        public long LoadInt64(string sName, long nDefault)
        {
            long nValue;
            return long.TryParse(LoadString(sName, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue) ? nValue : nDefault;
        }

        public void StoreSystemString(string sName, string sValue) { Set("system/" + sName, sValue); }
        public string LoadSystemString(string sName, string sDefault) { return Get("system/" + sName) ?? sDefault; }

        /// <summary>The stand-in holds no product constants, so the default is the answer.</summary>
        public string LoadStaticString(string sName, string sDefault) { return sDefault; }
        #endregion

        #region window, help, shell
        public int OnWindowShown(Window mainWindow)
        {
            m_hWnd = new WindowInteropHelper(mainWindow).Handle;
            return 0;
        }

        public void BreakCallbacks() { m_bBreakCallbacks = true; }

        /// <summary>Tells the main window that the live picture is ready (WM_USER_PROGRESS, 100 %, nImageChanges: 1 shown as it is, 2 size may have changed).</summary>
        internal void PostLiveUpdate(int nImageChanges)
        {
            if (m_hWnd != IntPtr.Zero && !m_bBreakCallbacks)
                PostMessage(m_hWnd, 0x796, (IntPtr)nImageChanges, (IntPtr)100);
        }

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int nMsg, IntPtr wParam, IntPtr lParam);

        public void UpdateContextMenuEntries(string sText) { }

        /// <summary>The help viewer is a host that can't be had: says which topic, in which language, would open.</summary>
        public void ShowHelp(string sLanguageId, string sHelpTopic)
        {
            MessageBox.Show("The help topic '" + sHelpTopic + "' (language " + sLanguageId + ") needs the help viewer, which is not available in this build.", "Help");
        }
        #endregion

        #region backups of saved originals ("<ticks>_<name>.pobackup" in the database folder)
        private string DatabaseFolder { get { return LoadSystemString("databasefolder", s_sDefaultDatabaseFolder); } }

        internal void Backup(string sPath)
        {
            if (!File.Exists(sPath))
                return;
            Directory.CreateDirectory(DatabaseFolder);
            string sBackup = Path.Combine(DatabaseFolder, DateTime.Now.Ticks + "_" + Path.GetFileName(sPath) + ".pobackup");
            File.Copy(sPath, sBackup);
            lock (m_aSessionBackups)
                m_aSessionBackups.Add(Path.GetFileName(sBackup));
        }

        private string[] Backups() { return Directory.Exists(DatabaseFolder) ? Directory.GetFiles(DatabaseFolder, BackupPattern) : new string[0]; }

        public bool HasSessionBackups() { lock (m_aSessionBackups) return m_aSessionBackups.Count > 0; }

        public void DeleteSessionBackups()
        {
            lock (m_aSessionBackups)
            {
                foreach (string sName in m_aSessionBackups)
                    File.Delete(Path.Combine(DatabaseFolder, sName));
                m_aSessionBackups.Clear();
            }
        }

        public void ForceDeleteAllBackups(PO_ImageProcessorObject ipo)
        {
            foreach (string sFile in Backups())
                File.Delete(sFile);
            lock (m_aSessionBackups)
                m_aSessionBackups.Clear();
        }

        public Peru.Uri GetDatabaseFolder(PO_ImageProcessorObject ipo) { return Peru.Pathes.NativePathToUri(DatabaseFolder); }
        public long GetDataBaseSize(PO_ImageProcessorObject ipo) { return Backups().Sum(s => new FileInfo(s).Length); }

        /// <summary>0 moved, -10 same folder, -20 the drive lacks the backups' size plus a tenth, -30 the folder could not be made or the backups moved, -60 the open picture has unsaved changes.</summary>
        public int HandleChangeDatabaseFolder(PO_ImageProcessorObject ipo, bool bResetToDefault, Peru.Uri newFolder)
        {
            string sNew = bResetToDefault ? s_sDefaultDatabaseFolder : Peru.Pathes.UriToNativePath(newFolder);
            char[] aSeparators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            if (string.Equals(Path.GetFullPath(sNew).TrimEnd(aSeparators), Path.GetFullPath(DatabaseFolder).TrimEnd(aSeparators), StringComparison.OrdinalIgnoreCase))
                return -10;
            if (ipo != null && ipo.HasUnsavedChanges())
                return -60;
            long nSize = GetDataBaseSize(ipo);
            string sRoot = Path.GetPathRoot(Path.GetFullPath(sNew));
            try
            {
                if (!sRoot.StartsWith(@"\\") && new DriveInfo(sRoot).AvailableFreeSpace < nSize + nSize / 10)
                    return -20;
                Directory.CreateDirectory(sNew);
                string[] aBackups = Backups();
                // copied first, so that on a failure the old folder still holds every backup, as the dialog then says
                foreach (string sFile in aBackups)
                    File.Copy(sFile, Path.Combine(sNew, Path.GetFileName(sFile)));
                foreach (string sFile in aBackups)
                    File.Delete(sFile);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return -30;
            }
            StoreSystemString("databasefolder", sNew);
            return 0;
        }
        #endregion

        #region files and formats
        public bool IsFileOnReadOnlyMedium(Peru.Uri uri)
        {
            string sPath = Peru.Pathes.UriToNativePath(uri);
            if (File.Exists(sPath) && (File.GetAttributes(sPath) & FileAttributes.ReadOnly) != 0)
                return true;
            string sRoot = Path.GetPathRoot(sPath);
            return !string.IsNullOrEmpty(sRoot) && !sRoot.StartsWith(@"\\") && new DriveInfo(sRoot).DriveType == DriveType.CDRom;
        }

        public bool FileExists(Peru.Uri uri) { return Peru.System.FileExists(uri); }
        public void DeleteFile(Peru.Uri uri) { File.Delete(Peru.Pathes.UriToNativePath(uri)); }

        private static string Ext(Peru.Uri uri) { return Peru.Pathes.GetFileExtension(uri).ToLowerInvariant(); }
        internal static bool IsSaveExtension(string sExtension) { return Formats.Any(f => f.Save && f.Exts.Contains((sExtension ?? "").ToLowerInvariant())); }

        public bool GuessCanHandleFile(Peru.Uri uri) { return Formats.Any(f => f.Exts.Contains(Ext(uri))); }
        public bool GuessWindowsCanPrintFile(Peru.Uri uri) { return new[] { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff", ".gif" }.Contains(Ext(uri)); }

        private static string Filter(string sDesc, IEnumerable<string> aExts)
        {
            string sPatterns = string.Join(";", aExts.Select(s => "*" + s));
            return sDesc + " (" + sPatterns + ")|" + sPatterns;
        }

        public string GetSupportedFileExtensionsLoad()
        {
            return string.Join("|", new[] { Filter("All pictures", Formats.SelectMany(f => f.Exts)) }.Concat(Formats.Select(f => Filter(f.Desc, f.Exts))));
        }

        /// <summary>The writable formats, the one of sDefaultExtension first.</summary>
        public string GetSupportedFileExtensionsSave(string sDefaultExtension)
        {
            string sDefault = (sDefaultExtension ?? "").ToLowerInvariant();
            return string.Join("|", Formats.Where(f => f.Save).OrderBy(f => f.Exts.Contains(sDefault) ? 0 : 1).Select(f => Filter(f.Desc, f.Exts)));
        }

        public string GetPrefferredFileExtensionSave(string sExtension) { return IsSaveExtension(sExtension) ? sExtension : ".jpg"; }
        public bool IsSaveSupportedOnFileExtension(string sExtension) { return IsSaveExtension(sExtension); }
        #endregion

        #region loaders
        /// <summary>A frozen picture no bigger than nMaxSize; error code 1 and a 1x1 picture when the file can't be read.</summary>
        public BitmapSource LoadThumbnail(Peru.Uri uri, int nMaxSize, ref int nErrorCode)
        {
            try
            {
                BitmapSource thumbnail = EnginePicture.Load(Peru.Pathes.UriToNativePath(uri), nMaxSize).ToBitmap();
                nErrorCode = 0;
                return thumbnail;
            }
            catch (Exception)
            {
                nErrorCode = 1;
                return new EnginePicture(1, 1, null).ToBitmap();
            }
        }

        public PO_ImageProcessorObject POS_LoadEditImage(Peru.Uri uri) { return GuessCanHandleFile(uri) ? new PO_ImageProcessorObject(uri, 0) : null; }
        public PO_ImageProcessorObject POSAPP_LoadEditImagePreview(Peru.Uri uri, int nMaxSize) { return new PO_ImageProcessorObject(uri, nMaxSize); }
        public PO_ImageProcessorObject POSAPP_LoadEditImageForLutEffects(Peru.Uri uri, int nMaxSize) { return new PO_ImageProcessorObject(uri, nMaxSize); }
        public PO_WIAPRintObject POS_Create_WIAPrinter() { return new PO_WIAPRintObject(); }
        #endregion

        #region places list
        /// <summary>Fills the list with the user's Desktop, Pictures and Documents folders and the ready drives, each with a folder icon, and selects the remembered folder.</summary>
        public void FillPlacesList(IPlacesListActionHandler handler, Peru.Uri rememberedFolder)
        {
            // a 16x16 folder: its tab on the top left above the body
            EnginePicture folder = new EnginePicture(16, 16, null);
            for (int y = 2; y < 14; y++)
                for (int x = 1; x < 15; x++)
                    if (y > 3 || x < 7)
                        Buffer.BlockCopy(new byte[] { 0x40, 0xC0, 0xF0, 0xFF }, 0, folder.Px, (y * 16 + x) * 4, 4);
            PO_ImageObject icon = new PO_ImageObject(folder);
            handler.RemoveAllEntries();
            foreach (string sPath in new[] { Environment.SpecialFolder.Desktop, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyDocuments }
                .Select(f => Environment.GetFolderPath(f)).Where(Directory.Exists).Concat(DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => d.Name)))
                handler.AddEntry(Peru.Pathes.NativePathToUri(sPath), icon, Path.GetFileName(sPath).Length > 0 ? Path.GetFileName(sPath) : sPath);
            handler.SelectEntry(rememberedFolder);
        }
        #endregion
    }

    /// <summary>An immutable 32-bit BGRA picture (top-down, stride W*4).</summary>
    internal sealed class EnginePicture
    {
        public readonly int W, H;
        public readonly byte[] Px;

        public EnginePicture(int nWidth, int nHeight, byte[] aPixels)
        {
            W = nWidth;
            H = nHeight;
            Px = aPixels ?? new byte[nWidth * nHeight * 4];
        }

        public static EnginePicture Load(string sPath, int nMaxSize)
        {
            using (FileStream stream = File.OpenRead(sPath))
                return Load(stream, nMaxSize);
        }

        public static EnginePicture Load(Stream stream, int nMaxSize)
        {
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            if (nMaxSize > 0)
                image.DecodePixelWidth = nMaxSize;
            image.EndInit();
            return From(image, nMaxSize);
        }

        /// <summary>Converts to BGRA, scaled down to fit nMaxSize when that is positive.</summary>
        public static EnginePicture From(BitmapSource source, int nMaxSize)
        {
            int nLongSide = Math.Max(source.PixelWidth, source.PixelHeight);
            if (nMaxSize > 0 && nLongSide > nMaxSize)
                source = new TransformedBitmap(source, new ScaleTransform((double)nMaxSize / nLongSide, (double)nMaxSize / nLongSide));
            if (source.Format != PixelFormats.Bgra32)
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            EnginePicture picture = new EnginePicture(source.PixelWidth, source.PixelHeight, null);
            source.CopyPixels(picture.Px, picture.W * 4, 0);
            return picture;
        }

        public EnginePicture Fit(int nMaxSize) { return nMaxSize > 0 ? From(ToBitmap(), nMaxSize) : this; }

        public BitmapSource ToBitmap()
        {
            BitmapSource bitmap = BitmapSource.Create(W, H, 96, 96, PixelFormats.Bgra32, null, Px, W * 4);
            bitmap.Freeze();
            return bitmap;
        }

        public bool HasAlpha()
        {
            for (int i = 3; i < Px.Length; i += 4)
                if (Px[i] != 255)
                    return true;
            return false;
        }

        /// <summary>Quarter turn; bLeft = counter-clockwise.</summary>
        public EnginePicture Rotate(bool bLeft)
        {
            EnginePicture result = new EnginePicture(H, W, null);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    Buffer.BlockCopy(Px, (y * W + x) * 4, result.Px, (bLeft ? (W - 1 - x) * H + y : x * H + (H - 1 - y)) * 4, 4);
            return result;
        }

        /// <summary>bHorizontal swaps left and right, otherwise top and bottom.</summary>
        public EnginePicture Mirror(bool bHorizontal)
        {
            EnginePicture result = new EnginePicture(W, H, null);
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    Buffer.BlockCopy(Px, (y * W + x) * 4, result.Px, (bHorizontal ? y * W + (W - 1 - x) : (H - 1 - y) * W + x) * 4, 4);
            return result;
        }

        /// <summary>Greyscale (luminance) or, with bInvert, the negative; alpha stays.</summary>
        public EnginePicture Map(bool bInvert)
        {
            byte[] aResult = (byte[])Px.Clone();
            for (int i = 0; i < aResult.Length; i += 4)
            {
                if (bInvert)
                {
                    aResult[i] = (byte)(255 - aResult[i]);
                    aResult[i + 1] = (byte)(255 - aResult[i + 1]);
                    aResult[i + 2] = (byte)(255 - aResult[i + 2]);
                }
                else
                    aResult[i] = aResult[i + 1] = aResult[i + 2] = (byte)((114 * aResult[i] + 587 * aResult[i + 1] + 299 * aResult[i + 2] + 500) / 1000);
            }
            return new EnginePicture(W, H, aResult);
        }

        /// <summary>
        /// nWidth x nHeight picture whose pixel centres map (by map) to points of this one, sampled bilinearly;
        /// points outside are mirrored back in, or take the fill colour when bMirror is false.
        /// </summary>
        public EnginePicture Warp(int nWidth, int nHeight, Func<double, double, Point> map, bool bMirror, Color fill)
        {
            EnginePicture result = new EnginePicture(nWidth, nHeight, null);
            byte[] aFill = { fill.B, fill.G, fill.R, fill.A };
            for (int y = 0; y < nHeight; y++)
                for (int x = 0; x < nWidth; x++)
                {
                    Point point = map(x + 0.5, y + 0.5);
                    int nTarget = (y * nWidth + x) * 4;
                    if (!bMirror && (point.X < 0 || point.Y < 0 || point.X > W || point.Y > H))
                    {
                        Buffer.BlockCopy(aFill, 0, result.Px, nTarget, 4);
                        continue;
                    }
                    int x0 = (int)Math.Floor(point.X - 0.5), y0 = (int)Math.Floor(point.Y - 0.5);
                    double fx = point.X - 0.5 - x0, fy = point.Y - 0.5 - y0;
                    int nLeft = Reflect(x0, W), nRight = Reflect(x0 + 1, W), nTop = Reflect(y0, H) * W, nBottom = Reflect(y0 + 1, H) * W;
                    for (int i = 0; i < 4; i++)
                        result.Px[nTarget + i] = (byte)(((1 - fx) * Px[(nTop + nLeft) * 4 + i] + fx * Px[(nTop + nRight) * 4 + i]) * (1 - fy)
                            + ((1 - fx) * Px[(nBottom + nLeft) * 4 + i] + fx * Px[(nBottom + nRight) * 4 + i]) * fy + 0.5);
                }
            return result;
        }

        private static int Reflect(int n, int nSize)
        {
            n = (n % (2 * nSize) + 2 * nSize) % (2 * nSize);
            return n < nSize ? n : 2 * nSize - 1 - n;
        }

        /// <summary>The nWidth x nHeight part whose top-left pixel is (nLeft, nTop).</summary>
        public EnginePicture Crop(int nLeft, int nTop, int nWidth, int nHeight) { return Warp(nWidth, nHeight, (x, y) => new Point(x + nLeft, y + nTop), true, Colors.Black); }

        /// <summary>
        /// Turns by fDegrees (clockwise on screen) about the centre and scales by fScale; output pixel (x, y)
        /// lies at (x + fLeft, y + fTop) from the turned picture's centre.
        /// </summary>
        public EnginePicture Turn(double fDegrees, double fScale, double fLeft, double fTop, int nWidth, int nHeight, bool bMirror, Color fill)
        {
            double fCos = Math.Cos(fDegrees * Math.PI / 180) / fScale, fSin = Math.Sin(fDegrees * Math.PI / 180) / fScale;
            return Warp(nWidth, nHeight, (x, y) => new Point(fCos * (x + fLeft) + fSin * (y + fTop) + W / 2.0, fCos * (y + fTop) - fSin * (x + fLeft) + H / 2.0), bMirror, fill);
        }

        /// <summary>Writes the picture (null = transparent) as exactly nWidth x nHeight BGRA pixels into the buffer.</summary>
        public static bool Put(EnginePicture picture, IntPtr buffer, int nBufferSize, int nWidth, int nHeight)
        {
            if (nWidth <= 0 || nHeight <= 0 || (long)nWidth * nHeight * 4 > nBufferSize)
                return false;
            byte[] aRow = new byte[nWidth * 4];
            for (int y = 0; y < nHeight; y++)
            {
                if (picture != null)
                {
                    int nSourceRow = (int)((long)y * picture.H / nHeight) * picture.W;
                    if (nWidth == picture.W)
                        Buffer.BlockCopy(picture.Px, nSourceRow * 4, aRow, 0, aRow.Length);
                    else
                        for (int x = 0; x < nWidth; x++)
                            Buffer.BlockCopy(picture.Px, (nSourceRow + (int)((long)x * picture.W / nWidth)) * 4, aRow, x * 4, 4);
                }
                Marshal.Copy(aRow, 0, IntPtr.Add(buffer, y * nWidth * 4), aRow.Length);
            }
            return true;
        }
    }

    /// <summary>One open picture with its edit history.</summary>
    public class PO_ImageProcessorObject : IDisposable
    {
        // MainCommands values (src/classes/MainCommands.cs) of the commands done for real
        private const ulong MIRROR_H = 0x1100100000000040, MIRROR_V = 0x1100100000000041, ROTATE_L = 0x1100100000000042, ROTATE_R = 0x1100100000000044;
        private const ulong GREYSCALE = 0x1100100000000102, INVERT = 0x1100100000000104, UNDO = 0x1100100000000124, UNDO_ALL = 0x1100100000000422;
        private const ulong CUT = 0x1000000000000800, RESIZE = 0x1000000000000810, ROTATE = 0x1000000000000480, ALIGN_HORIZON = 0x1000000000000082, PERSPECTIVE = 0x1000000000000084;
        // ... and of the live actions whose panels need their own slider layout
        private const ulong SHEAR = 0x1000010000000828, WAVE = 0x1000010000000844, IMAGE_FRAME = 0x1000000000001018, IMAGE_OVERLAY = 0x1000000000000112;
        private const ulong BLEACHING_TOOTH = 0x1000010000001010, CLONEAREA = 0x1000010000001011, REMOVESPOT = 0x1000010000001012;
        private const ulong SWIRL = 0x1000010000000808, IMPLODE = 0x1000110000000002;

        private readonly object m_Lock = new object();
        private readonly Stack<EnginePicture> m_aUndo = new Stack<EnginePicture>();
        private Peru.Uri m_Uri;
        private EnginePicture m_Original, m_Current, m_Overlay;
        private bool m_bUnsaved;
        private BitmapMetadata m_JpegMetadata;
        private DateTime m_FileTime;
        private int m_nStoreMetadata, m_nUseOriginalDate, m_nQuality;
        private int m_nCircleToolSteps, m_nRedEyeIds;
        // the red-eye editor's scan rectangle (picture 3 is that part), empty outside a scan
        private Int32Rect m_RedEyeScan;
        private ulong m_nLiveCommand;
        // size of the file's picture per pixel of a scaled-down preview, for GetRealWidth/GetRealHeight
        private double m_fRealScale = 1.0;

        internal PO_ImageProcessorObject(Peru.Uri uri, int nMaxSize)
        {
            m_Uri = uri;
            UpdateParams(PoApp.Instance.LoadInt("storeMetaData", 1), PoApp.Instance.LoadInt("useOriginalFileDate", 0), PoApp.Instance.LoadInt("jpegQuality", 92));
            string sPath = Peru.Pathes.UriToNativePath(uri);
            try
            {
                m_Original = m_Current = EnginePicture.Load(sPath, nMaxSize);
                if (nMaxSize > 0)
                {
                    using (FileStream stream = File.OpenRead(sPath))
                    {
                        BitmapFrame frame = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0];
                        m_fRealScale = (double)Math.Max(frame.PixelWidth, frame.PixelHeight) / Math.Max(m_Original.W, m_Original.H);
                    }
                }
                m_FileTime = File.GetLastWriteTime(sPath);
                if (IsJpeg(Path.GetExtension(sPath)))
                {
                    using (FileStream stream = File.OpenRead(sPath))
                        m_JpegMetadata = (BitmapMetadata)BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None).Frames[0].Metadata?.Clone();
                    m_JpegMetadata?.Freeze();
                }
            }
            catch (Exception)
            {
                // not decodable: IsValid() answers false
            }
        }

        private PO_ImageProcessorObject(PO_ImageProcessorObject parent, int nMaxSize)
        {
            lock (parent.m_Lock)
            {
                m_Uri = parent.m_Uri;
                m_Original = parent.m_Original.Fit(nMaxSize);
                m_fRealScale = parent.m_fRealScale * Math.Max(parent.m_Original.W, parent.m_Original.H) / Math.Max(m_Original.W, m_Original.H);
                m_Current = parent.m_Current.Fit(nMaxSize);
                m_JpegMetadata = parent.m_JpegMetadata;
                m_FileTime = parent.m_FileTime;
                UpdateParams(parent.m_nStoreMetadata, parent.m_nUseOriginalDate, parent.m_nQuality);
            }
        }

        private static bool IsJpeg(string sExtension) { return PoApp.Formats[0].Exts.Contains(sExtension.ToLowerInvariant()); }

        public void Dispose() { }

        public bool IsValid() { return m_Current != null; }
        public string GetLoadingError() { return ""; }
        public string GetLoadingErrorId() { return ""; }
        public int GetWidth() { lock (m_Lock) return m_Current == null ? 0 : m_Current.W; }
        public int GetHeight() { lock (m_Lock) return m_Current == null ? 0 : m_Current.H; }
        public int GetRealWidth() { return (int)Math.Round(GetWidth() * m_fRealScale); }
        public int GetRealHeight() { return (int)Math.Round(GetHeight() * m_fRealScale); }

        /// <summary>Picture 0 is the original, 3 the red-eye scan rectangle's part, 4 the current picture turned 45° into the square asked for with its corners mirrored (CRotateEditor), 5 the watermark overlay, 3000+/5000+ (frames, overlays) transparent, every other id the current picture.</summary>
        public bool PutImageInBuffer(int nPictureId, IntPtr buffer, int nBufferSize, int nWidth, int nHeight)
        {
            EnginePicture picture;
            lock (m_Lock)
                picture = nPictureId == 0 ? m_Original : nPictureId == 5 ? m_Overlay : nPictureId >= 3000 && nPictureId < 7000 ? null
                    : nPictureId == 3 && !m_RedEyeScan.IsEmpty ? m_Current.Crop(m_RedEyeScan.X, m_RedEyeScan.Y, m_RedEyeScan.Width, m_RedEyeScan.Height)
                    : nPictureId == 4 ? m_Current.Turn(45, nWidth / ((m_Current.W + m_Current.H) * Math.Sqrt(0.5)), -nWidth / 2.0, -nHeight / 2.0, nWidth, nHeight, true, Colors.Black) : m_Current;
            return EnginePicture.Put(picture, buffer, nBufferSize, nWidth, nHeight);
        }

        public PO_ImageProcessorObject CreateImageProcessorPreview(int nMaxSize) { return new PO_ImageProcessorObject(this, nMaxSize); }

        public bool HasChanges() { lock (m_Lock) return m_Current != m_Original; }
        public bool HasUnsavedChanges() { lock (m_Lock) return m_bUnsaved; }
        public bool HasAlreadyEffect(ulong command) { return false; }

        #region commands
        /// <summary>0 unchanged, 1 changed, 2 changed with a new size.</summary>
        public int DoCommand(ulong command)
        {
            lock (m_Lock)
            {
                EnginePicture result;
                if (m_Current == null)
                    return 0;
                switch (command)
                {
                    case ROTATE_L: case ROTATE_R: result = m_Current.Rotate(command == ROTATE_L); break;
                    case MIRROR_H: case MIRROR_V: result = m_Current.Mirror(command == MIRROR_H); break;
                    case GREYSCALE: case INVERT: result = m_Current.Map(command == INVERT); break;
                    case UNDO:
                        if (m_aUndo.Count == 0)
                            return 0;
                        result = m_aUndo.Pop();
                        break;
                    case UNDO_ALL:
                        if (m_aUndo.Count == 0)
                            return 0;
                        m_aUndo.Clear();
                        result = m_Original;
                        break;
                    default:
                        return 0;
                }
                return Change(result, command != UNDO && command != UNDO_ALL);
            }
        }

        /// <summary>Under m_Lock: makes result the current picture, the old one pushed for undo when bUndo; answers as DoCommand.</summary>
        private int Change(EnginePicture result, bool bUndo)
        {
            if (bUndo)
                m_aUndo.Push(m_Current);
            int nResult = result.W != m_Current.W || result.H != m_Current.H ? 2 : 1;
            m_Current = result;
            m_bUnsaved = true;
            return nResult;
        }

        public int DoAICOptimization() { return 0; }

        /// <summary>
        /// Perspective (CPerspectiveEditor): the corners, in parts of the size and in the editor's order top-left,
        /// bottom-left, bottom-right, top-right, are stretched onto the whole picture; i1 is 1 when the border is
        /// extended, i2 the border mode (PerspectivePanel: black, white, mirror) for what lies outside the picture.
        /// With i1 0 the corners are first pulled in about the centre of their bounding box until none lies outside.
        /// </summary>
        public int DoCommand_4i_8f(ulong command, int count, int i1, int i2, int i3, int i4, double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            lock (m_Lock)
            {
                EnginePicture picture = m_Current;
                if (picture == null || command != PERSPECTIVE)
                    return 0;
                if (i1 == 0)
                {
                    double[] aX = { x1, x2, x3, x4 }, aY = { y1, y2, y3, y4 };
                    double cx = (aX.Min() + aX.Max()) / 2, cy = (aY.Min() + aY.Max()) / 2;
                    double t = aX.Select(x => Inside(x, cx)).Concat(aY.Select(y => Inside(y, cy))).Min();
                    x1 = cx + (x1 - cx) * t; x2 = cx + (x2 - cx) * t; x3 = cx + (x3 - cx) * t; x4 = cx + (x4 - cx) * t;
                    y1 = cy + (y1 - cy) * t; y2 = cy + (y2 - cy) * t; y3 = cy + (y3 - cy) * t; y4 = cy + (y4 - cy) * t;
                }
                // unit square onto the corners (Heckbert): (0,0) top-left, (1,0) top-right, (1,1) bottom-right, (0,1) bottom-left
                double fSumX = x1 - x4 + x3 - x2, fSumY = y1 - y4 + y3 - y2, fDet = (x4 - x3) * (y2 - y3) - (x2 - x3) * (y4 - y3);
                double g = (fSumX * (y2 - y3) - fSumY * (x2 - x3)) / fDet, h = ((x4 - x3) * fSumY - (y4 - y3) * fSumX) / fDet;
                return Change(picture.Warp(picture.W, picture.H, (x, y) =>
                {
                    double u = x / picture.W, v = y / picture.H, q = g * u + h * v + 1;
                    return new Point(((x4 - x1 + g * x4) * u + (x2 - x1 + h * x2) * v + x1) * picture.W / q, ((y4 - y1 + g * y4) * u + (y2 - y1 + h * y2) * v + y1) * picture.H / q);
                }, i2 == 2, i2 == 1 ? Colors.White : Colors.Black), true);
            }
        }

        /// <summary>The part (at most 1) of the way from c to v that stays inside 0..1.</summary>
        private static double Inside(double v, double c) { return v > 1 ? (1 - c) / (v - c) : v < 0 ? c / (c - v) : 1; }

        /// <summary>
        /// Crop (CCutEditor: left, right, top, bottom x100, right and bottom inclusive), resize (ResizePanel: width,
        /// height), free rotation (CRotateEditor: mode, degrees x1000, fill R, G, B) and straightening
        /// (CHorizontalAlignEditor: degrees x10000, crop left, right, top, bottom x100 in the turned picture).
        /// </summary>
        public int DoCommand_6i(ulong command, int nParamCount, int n1, int n2, int n3, int n4, int n5, int n6)
        {
            lock (m_Lock)
            {
                EnginePicture picture = m_Current;
                if (picture == null)
                    return 0;
                switch (command)
                {
                    case CUT: return Change(picture.Crop(n1 / 100, n3 / 100, n2 / 100 - n1 / 100 + 1, n4 / 100 - n3 / 100 + 1), true);
                    case RESIZE: return Change(picture.Warp(n1, n2, (x, y) => new Point(x * picture.W / n1, y * picture.H / n2), true, Colors.Black), true);
                    case ALIGN_HORIZON: return Change(picture.Turn(n1 / 10000.0, 1, n2 / 100.0 - picture.W / 2.0, n4 / 100.0 - picture.H / 2.0, (int)Math.Round((n3 - n2) / 100.0), (int)Math.Round((n5 - n4) / 100.0), true, Colors.Black), true);
                    case ROTATE:
                        // modes (RotatePanel): 0 and 1 shrink the turned picture's bounds into the size, 2 and 3 keep the size,
                        // 4 enlarges until no corner shows; 1 and 3 fill the corners from the picture, 0 and 2 with the colour
                        double fCos = Math.Abs(Math.Cos(n2 / 1000.0 * Math.PI / 180)), fSin = Math.Abs(Math.Sin(n2 / 1000.0 * Math.PI / 180));
                        double fBoundsW = fCos * picture.W + fSin * picture.H, fBoundsH = fSin * picture.W + fCos * picture.H, fGrow = Math.Max(fBoundsW / picture.W, fBoundsH / picture.H);
                        double fScale = n1 < 2 ? 1 / fGrow : n1 == 4 ? fGrow : 1;
                        int nWidth = n1 < 2 ? (int)Math.Round(fBoundsW * fScale) : picture.W, nHeight = n1 < 2 ? (int)Math.Round(fBoundsH * fScale) : picture.H;
                        return Change(picture.Turn(n2 / 1000.0, fScale, -nWidth / 2.0, -nHeight / 2.0, nWidth, nHeight, n1 % 2 == 1 || n1 == 4, Color.FromRgb((byte)n3, (byte)n4, (byte)n5)), true);
                    default:
                        return 0;
                }
            }
        }

        /// <summary>Result 0; the title is the effect file's name.</summary>
        public PO_ResultInfoObject ImageEffect_Apply(string sEffectUri) { return new PO_ResultInfoObject(new[] { 0 }, new[] { Path.GetFileNameWithoutExtension(sEffectUri ?? "") }); }
        #endregion

        #region live actions and tools (the picture stays as it is)
        public int InitLiveAction(ulong command, uint nProcessId, int nFlags) { m_nLiveCommand = command; return 0; }

        public PO_CommandParamInfoObject getLiveActionParamInfos(ulong command)
        {
            switch (command)
            {
                case SHEAR: return new PO_CommandParamInfoObject(-45, 45, 0, LiveActionParameter.Constants.XAngle, LiveActionParameter.Constants.YAngle, LiveActionParameter.Constants.X, LiveActionParameter.Constants.Y, LiveActionParameter.Constants.Size);
                case WAVE: return new PO_CommandParamInfoObject(0, 100, 10, LiveActionParameter.Constants.Amplitude, LiveActionParameter.Constants.WaveLength, LiveActionParameter.Constants.X, LiveActionParameter.Constants.Y, LiveActionParameter.Constants.Size);
                case BLEACHING_TOOTH: case CLONEAREA: case REMOVESPOT: return new PO_CommandParamInfoObject(1, 100, 30, LiveActionParameter.Constants.Radius);
                case IMAGE_FRAME: return new PO_CommandParamInfoObject(-1, -1, -1, LiveActionParameter.Constants.Frame);
                case IMAGE_OVERLAY: return new PO_CommandParamInfoObject(-1, -1, -1, LiveActionParameter.Constants.Overlay);
                default: return new PO_CommandParamInfoObject(-100, 100, 0, LiveActionParameter.Constants.Strength);
            }
        }

        private int LiveUpdate()
        {
            // shear, wave, swirl and implode are drawn by the program's resizable editor, which fetches the picture anew only when told the size may have changed
            PoApp.Instance.PostLiveUpdate(m_nLiveCommand == SHEAR || m_nLiveCommand == WAVE || m_nLiveCommand == SWIRL || m_nLiveCommand == IMPLODE ? 2 : 1);
            return 0;
        }

        public int UpdateLiveAction_1i_1s(int n1, string s1) { return LiveUpdate(); }
        public int UpdateLiveAction_2i_1b(int nParamCount, int n1, int n2, bool b1) { return LiveUpdate(); }
        public int UpdateLiveAction_3i_1b(int nParamCount, int n1, int n2, int n3, bool b1) { return LiveUpdate(); }
        public int UpdateLiveAction_3f(int nParamCount, double f1, double f2, double f3) { return LiveUpdate(); }
        public int UpdateLiveAction_6i(int nParamCount, int n1, int n2, int n3, int n4, int n5, int n6) { return LiveUpdate(); }
        public int UpdateLiveAction_8i(int nParamCount, int n1, int n2, int n3, int n4, int n5, int n6, int n7, int n8) { return LiveUpdate(); }
        public int EndLiveAction(bool bApply) { return 0; }

        public void CircleTool_Init(ulong toolKey) { m_nCircleToolSteps = 0; }
        public double CircleTool_GetScaleFactor(ulong toolKey) { return 1.0; }
        public void CircleTool_EndInit(ulong toolKey, bool bApply) { m_nCircleToolSteps = 0; }
        public void CircleTool_DoCircleFunction(ulong toolKey, int nFunction, double x, double y, double fRadius) { }
        public void CircleTool_MarkActualStep(ulong toolKey) { m_nCircleToolSteps++; }
        public void CircleTool_UndoLastStep(ulong toolKey) { m_nCircleToolSteps = Math.Max(0, m_nCircleToolSteps - 1); }
        public int CircleTool_GetMarkerCount(ulong toolKey) { return m_nCircleToolSteps; }

        public void RedEyeInit() { lock (m_Lock) m_RedEyeScan = Int32Rect.Empty; }
        public void RedEyeEndInit(bool bApply) { lock (m_Lock) m_RedEyeScan = Int32Rect.Empty; }
        public int RedEyeAddCircleInformation(double x, double y, double fRadius) { return m_nRedEyeIds++; }
        public int RedEyeDoScan(int x1, int y1, int x2, int y2) { lock (m_Lock) m_RedEyeScan = new Int32Rect(x1, y1, x2 - x1 + 1, y2 - y1 + 1); return 0; }
        public bool RedEyeGetCircleInformation(int nIndex, ref double x, ref double y, ref double fRadius, ref bool bIsCircle) { return false; }
        public int RedEyeRemoveIndex(int nIndex) { return 0; }

        public void WatermarkInit() { lock (m_Lock) m_Overlay = null; }
        public void WatermarkEndInit(bool bApply, double x, double y, double fWidth, double fHeight) { lock (m_Lock) m_Overlay = null; }

        /// <summary>The overlay (picture 5) is the chosen image in image mode, transparent for text; -1 when the image can't be read.</summary>
        public int WatermarkUpdateOverlayImage(int nMode, Peru.Uri imageUri, string sText, string sFontName, int nFontStyle, int nTextColorARGB, int nOpacity, int nWidth, int nHeight, bool bKeepAspectRatio, ref double fOriginalWidth, ref double fOriginalHeight)
        {
            EnginePicture overlay = null;
            if (nMode == (int)watermarkMode.image_path)
            {
                try { overlay = EnginePicture.Load(Peru.Pathes.UriToNativePath(imageUri), 0); }
                catch (Exception) { return -1; }
                if (bKeepAspectRatio)
                {
                    double f = Math.Min((double)nWidth / overlay.W, (double)nHeight / overlay.H);
                    nWidth = Math.Max(1, (int)(overlay.W * f));
                    nHeight = Math.Max(1, (int)(overlay.H * f));
                }
            }
            lock (m_Lock)
                m_Overlay = overlay;
            fOriginalWidth = nWidth;
            fOriginalHeight = nHeight;
            return 0;
        }

        public void ImageAgeGetFrameRect(int nFrameMode, ref double fTop, ref double fBottom, ref double fLeft, ref double fRight, ref double fWidth, ref double fHeight)
        {
            fTop = fBottom = fLeft = fRight = 0;
            fWidth = GetWidth();
            fHeight = GetHeight();
        }
        #endregion

        #region save and export
        /// <summary>Encodes by extension (WebP through SkiaSharp); null when nothing writes it (HEIF, icons).</summary>
        private byte[] Encode(EnginePicture picture, string sExtension, int nQuality, bool bMetadata, bool bRemoveAlpha, bool bInterlace)
        {
            BitmapEncoder encoder;
            switch (sExtension.ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": case ".jpe": case ".jfif": encoder = new JpegBitmapEncoder { QualityLevel = Math.Max(1, Math.Min(100, nQuality)) }; break;
                case ".png": encoder = new PngBitmapEncoder { Interlace = bInterlace ? PngInterlaceOption.On : PngInterlaceOption.Off }; break;
                case ".tif": case ".tiff": encoder = new TiffBitmapEncoder(); break;
                case ".bmp": case ".dib": encoder = new BmpBitmapEncoder(); break;
                case ".gif": encoder = new GifBitmapEncoder(); break;
                case ".jxr": case ".wdp": case ".hdp": encoder = new WmpBitmapEncoder(); break;
                case ".webp": return EncodeWebp(picture, nQuality);
                default: return null;
            }
            BitmapSource bitmap = picture.ToBitmap();
            if (bRemoveAlpha)
                bitmap = new FormatConvertedBitmap(bitmap, PixelFormats.Bgr24, null, 0);
            encoder.Frames.Add(BitmapFrame.Create(bitmap, null, bMetadata && encoder is JpegBitmapEncoder ? m_JpegMetadata : null, null));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>WPF has no WebP encoder; nQuality -1 is lossless (at libwebp's default effort, 75).</summary>
        private static byte[] EncodeWebp(EnginePicture picture, int nQuality)
        {
            using (SKBitmap bitmap = new SKBitmap(new SKImageInfo(picture.W, picture.H, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
            {
                Marshal.Copy(picture.Px, 0, bitmap.GetPixels(), picture.Px.Length);
                using (SKPixmap pixmap = bitmap.PeekPixels())
                using (SKData data = pixmap.Encode(new SKWebpEncoderOptions(nQuality < 0 ? SKWebpEncoderCompression.Lossless : SKWebpEncoderCompression.Lossy, nQuality < 0 ? 75 : nQuality)))
                    return data.ToArray();
            }
        }

        /// <summary>WPF reads WebP only where Windows has a WebP codec.</summary>
        private static EnginePicture DecodeWebp(byte[] aData)
        {
            using (SKCodec codec = SKCodec.Create(new SKMemoryStream(aData)))
            using (SKBitmap bitmap = SKBitmap.Decode(codec, new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul)))
                return new EnginePicture(bitmap.Width, bitmap.Height, bitmap.Bytes);
        }

        /// <summary>0 written, -1 not written (no encoder for the format, or the file could not be written).</summary>
        private int Save(string sPath, string sExtension, int nQuality, bool bMetadata, bool bRemoveAlpha, bool bInterlace, bool bBackup)
        {
            try
            {
                EnginePicture picture;
                lock (m_Lock)
                    picture = m_Current;
                byte[] aData = Encode(picture, sExtension, nQuality, bMetadata, bRemoveAlpha, bInterlace);
                if (aData == null)
                    return -1;
                if (bBackup)
                    PoApp.Instance.Backup(sPath);
                File.WriteAllBytes(sPath, aData);
                if (m_nUseOriginalDate != 0 && m_FileTime != default(DateTime))
                    File.SetLastWriteTime(sPath, m_FileTime);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>Overwrites the file (a backup of it is kept); a format that can't be written is saved as JPEG beside it and that uri returned.</summary>
        public Peru.Uri saveChanges(ref int nResult)
        {
            string sPath = Peru.Pathes.UriToNativePath(m_Uri);
            if (!PoApp.IsSaveExtension(Path.GetExtension(sPath)))
                sPath = Path.ChangeExtension(sPath, ".jpg");
            Peru.Uri uri = Peru.Pathes.NativePathToUri(sPath);
            nResult = Save(sPath, Path.GetExtension(sPath), m_nQuality, m_nStoreMetadata != 0, false, false, true);
            if (nResult == 0)
                SetSaved(uri);
            return uri;
        }

        public void SaveAs(Peru.Uri uri, ref int nResult)
        {
            string sPath = Peru.Pathes.UriToNativePath(uri);
            nResult = Save(sPath, Path.GetExtension(sPath), m_nQuality, m_nStoreMetadata != 0, false, false, false);
            if (nResult == 0)
                SetSaved(uri);
        }

        private void SetSaved(Peru.Uri uri)
        {
            lock (m_Lock)
            {
                m_Uri = uri;
                m_bUnsaved = false;
            }
        }

        public void UpdateParams(int nStoreMetadata, int nUseOriginalDate, int nQuality)
        {
            m_nStoreMetadata = nStoreMetadata;
            m_nUseOriginalDate = nUseOriginalDate;
            m_nQuality = nQuality;
        }

        /// <summary>Writes the current picture beside the settings and makes it the desktop wallpaper (modes 0..4: stretch, center, tile, fit, fill).</summary>
        public int exportImageAsWallpaper(int nMode)
        {
            string sPath = Path.Combine(PoApp.DataFolder, "Wallpaper.bmp");
            Directory.CreateDirectory(PoApp.DataFolder);
            if (Save(sPath, ".bmp", 0, false, false, false, false) != 0)
                return -1;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop", true))
            {
                key.SetValue("WallpaperStyle", new[] { "2", "0", "0", "6", "10" }[nMode]);
                key.SetValue("TileWallpaper", nMode == 2 ? "1" : "0");
            }
            return SystemParametersInfo(0x14, 0, sPath, 3) ? 0 : -1;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SystemParametersInfo(int nAction, int nParam, string sParam, int nWinIni);

        private static string FormatExtension(PO_CommandParametersObject settings)
        {
            int nFormat = settings.GetInt("fileformat", 1);
            return nFormat == 2 ? ".png" : nFormat == 3 ? ".webp" : ".jpg";
        }

        /// <summary>The quality the settings give their format: jpg_quality, or webp_quality with -1 for WebP lossless.</summary>
        private int Quality(PO_CommandParametersObject settings)
        {
            if (FormatExtension(settings) != ".webp")
                return settings.GetInt("jpg_quality", m_nQuality);
            return settings.GetInt("webp_lossless", 0) != 0 ? -1 : settings.GetInt("webp_quality", m_nQuality);
        }

        /// <summary>Writes the picture in the format the settings name (1 JPEG, 2 PNG, 3 WebP), to "filename" or, under the picture's own name, into a fresh temporary folder; "destfilename" names it.</summary>
        public PO_CommandParametersObject ExportImage(PO_CommandParametersObject settings)
        {
            PO_CommandParametersObject result = new PO_CommandParametersObject();
            if (settings.GetInt("error", 0) < 0)
            {
                result.SetResultValue(-1);
                return result;
            }
            string sExtension = FormatExtension(settings);
            string sPath = settings.GetInt("storetotempfile", 0) != 0
                ? Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "po_" + Guid.NewGuid().ToString("N"))).FullName,
                    Peru.Pathes.GetFileNameWithoutExtension(new Peru.Uri(settings.GetString("metasourceuri", ""))) + sExtension)
                : Peru.Pathes.UriToNativePath(new Peru.Uri(settings.GetString("filename", "")));
            result.SetResultValue(Save(sPath, sExtension, Quality(settings), settings.GetInt("removeMetaData", 0) == 0,
                settings.GetInt("png_removealpha", 0) != 0, settings.GetInt("png_interlaced", 0) != 0, false));
            result.AddString("destfilename", Peru.Pathes.NativePathToUri(sPath).ToString());
            return result;
        }

        public PO_CommandParametersObject GetImageInfos()
        {
            PO_CommandParametersObject result = new PO_CommandParametersObject();
            result.AddInt("colorspace", 0);
            lock (m_Lock)
                result.AddInt("alphachannel", m_Original != null && m_Original.HasAlpha() ? 1 : 0);
            return result;
        }

        public long exporttool_tryGuessExifDataSize(PO_CommandParametersObject settings) { return 0; }

        /// <summary>The picture as the export settings would encode it (frozen), and the encoded size; size -1 when the format can't be written.</summary>
        public BitmapSource Exporttool_tryGetResultImage(PO_CommandParametersObject settings, ref long nFileSize)
        {
            EnginePicture picture;
            lock (m_Lock)
                picture = m_Current;
            string sExtension = FormatExtension(settings);
            byte[] aData = Encode(picture, sExtension, Quality(settings), false,
                settings.GetInt("png_removealpha", 0) != 0, settings.GetInt("png_interlaced", 0) != 0);
            if (aData == null)
            {
                nFileSize = -1;
                return null;
            }
            nFileSize = aData.Length;
            if (sExtension == ".webp")
                return DecodeWebp(aData).ToBitmap();
            using (MemoryStream stream = new MemoryStream(aData))
                return EnginePicture.Load(stream, 0).ToBitmap();
        }
        #endregion
    }

    /// <summary>The slider layout of a live action: int values sharing one range, no bool or string values.</summary>
    public class PO_CommandParamInfoObject : IDisposable
    {
        private readonly string[] m_aNames;
        private readonly int m_nMin, m_nMax, m_nDefault;

        internal PO_CommandParamInfoObject(int nMin, int nMax, int nDefault, params string[] aNames)
        {
            m_nMin = nMin;
            m_nMax = nMax;
            m_nDefault = nDefault;
            m_aNames = aNames;
        }

        public void Dispose() { }
        public int GetUpdateIntervall() { return 100; }
        public int GetIntValueCount() { return m_aNames.Length; }

        public bool GetIntValue(int nIndex, ref string sName, ref int nMin, ref int nMax, ref int nDefault)
        {
            if (nIndex < 0 || nIndex >= m_aNames.Length)
                return false;
            sName = m_aNames[nIndex];
            nMin = m_nMin;
            nMax = m_nMax;
            nDefault = m_nDefault;
            return true;
        }

        public int GetBoolValueCount() { return 0; }
        public bool GetBoolValue(int nIndex, ref string sName, ref bool bDefault) { return false; }
        public int GetStringValueCount() { return 0; }
        public string GetStringValueName(int nIndex) { return null; }
        public string GetStringValueDefault(int nIndex) { return null; }
    }

    /// <summary>Named int and string values (export settings in, results out) and the result code.</summary>
    public class PO_CommandParametersObject : IDisposable
    {
        private readonly Dictionary<string, int> m_aInts = new Dictionary<string, int>();
        private readonly Dictionary<string, string> m_aStrings = new Dictionary<string, string>();
        private int m_nResult;

        public PO_CommandParametersObject() { }

        public void Dispose() { }
        public void AddInt(string sName, int nValue) { m_aInts[sName] = nValue; }
        public void AddString(string sName, string sValue) { m_aStrings[sName] = sValue; }
        public int GetInt(string sName, int nDefault) { int nValue; return m_aInts.TryGetValue(sName, out nValue) ? nValue : nDefault; }
        public string GetString(string sName, string sDefault) { string sValue; return m_aStrings.TryGetValue(sName, out sValue) ? sValue : sDefault; }
        public int GetResultValue() { return m_nResult; }
        internal void SetResultValue(int nResult) { m_nResult = nResult; }
    }

    /// <summary>A standalone picture (the icons of the places list).</summary>
    public class PO_ImageObject : IDisposable
    {
        private readonly EnginePicture m_Picture;

        internal PO_ImageObject(EnginePicture picture) { m_Picture = picture; }

        public void Dispose() { }
        public int GetWidth() { return m_Picture.W; }
        public int GetHeight() { return m_Picture.H; }
        public bool PutImageInBuffer(IntPtr buffer, int nBufferSize, int nWidth, int nHeight) { return EnginePicture.Put(m_Picture, buffer, nBufferSize, nWidth, nHeight); }
    }

    /// <summary>The engine's callback for a list of places (SpecialPlaces); declared here, beside the engine, so that PoApp can fill it.</summary>
    public interface IPlacesListActionHandler
    {
        int RemoveAllEntries();
        int AddEntry(Peru.Uri itemUri, PO_ImageObject icon, string sText);
        int SelectEntry(Peru.Uri uri);
    }

    public class PO_ResultInfoObject : IDisposable
    {
        private readonly int[] m_aInts;
        private readonly string[] m_aStrings;

        internal PO_ResultInfoObject(int[] aInts, string[] aStrings)
        {
            m_aInts = aInts;
            m_aStrings = aStrings;
        }

        public void Dispose() { }
        public int GetIntValueCount() { return m_aInts.Length; }
        public int GetIntValue(int nIndex) { return m_aInts[nIndex]; }
        public int GetStringValueCount() { return m_aStrings.Length; }
        public string GetStringValue(int nIndex) { return m_aStrings[nIndex]; }
    }

    /// <summary>A print job for the Windows photo printing wizard (WIA).</summary>
    public class PO_WIAPRintObject
    {
        private readonly List<string> m_aFiles = new List<string>();

        public void AddImage(Peru.Uri uri) { lock (m_aFiles) m_aFiles.Add(Peru.Pathes.UriToNativePath(uri)); }

        public void DoPrint(Window parent)
        {
            Type vectorType = Type.GetTypeFromProgID("WIA.Vector", true);
            Type dialogType = Type.GetTypeFromProgID("WIA.CommonDialog", true);
            object files = Activator.CreateInstance(vectorType);
            // Vector.Add(ref object, int) and ShowPhotoPrintingWizard(ref object) take their first argument by reference
            ParameterModifier byRef = new ParameterModifier(2), byRefOnly = new ParameterModifier(1);
            byRef[0] = byRefOnly[0] = true;
            lock (m_aFiles)
                foreach (string sFile in m_aFiles)
                    vectorType.InvokeMember("Add", BindingFlags.InvokeMethod, null, files, new object[] { sFile, 0 }, new[] { byRef }, null, null);
            dialogType.InvokeMember("ShowPhotoPrintingWizard", BindingFlags.InvokeMethod, null, Activator.CreateInstance(dialogType), new[] { files }, new[] { byRefOnly }, null, null);
        }
    }

    /// <summary>Only the target of a using alias in the export dialog.</summary>
    public static class PO_Pathes
    {
    }

    // values the engine takes (WatermarkUpdateOverlayImage nMode / nFontStyle)
    public enum watermarkMode
    {
        text = 0,
        image_path = 1,
        TEXT = 0,
    }

    public enum fontStyle
    {
        BOLD = 1,
        ITALIC = 2,
        UNDERLINE = 4,
    }

    public static class PhotoOptimizerException
    {
        public const int STATUS_OK = 0;
    }

    /// <summary>The parameter names of live actions (PO_CommandParamInfoObject).</summary>
    public class LiveActionParameter
    {
        public static class Constants
        {
            public const string Brightness = "Brightness", Contrast = "Contrast", Hue = "Hue", Saturation = "Saturation", Temperature = "Temperature";
            public const string Gamma = "Gamma", Lightness = "Lightness", Radius = "Radius", Strength = "Strength", Angle = "Angle";
            public const string X1VALUE = "X1VALUE", X2VALUE = "X2VALUE", Y1VALUE = "Y1VALUE", Y2VALUE = "Y2VALUE", ColorMode = "ColorMode";
            public const string Background = "Background", Overlay = "Overlay", Frame = "Frame", Level = "Level", Dither = "Dither";
            public const string XPercent = "XPercent", YPercent = "YPercent", Size = "Size", Azimuth = "Azimuth", Elevation = "Elevation";
            public const string DISABLECOLORSHADING = "DISABLECOLORSHADING", ADDITIONALGREYSCALE = "ADDITIONALGREYSCALE", X = "X", Y = "Y";
            public const string XAngle = "XAngle", YAngle = "YAngle", Solarize = "Solarize", Amount = "Amount", Offset = "Offset", Width = "Width";
            public const string Height = "Height", Threshold = "Threshold", DashLength = "DashLength", Amplitude = "Amplitude", WaveLength = "WaveLength";
            public const string Factor = "Factor", Sigma = "Sigma", Opacity = "Opacity", COLORRED = "COLORRED", COLORGREEN = "COLORGREEN", COLORBLUE = "COLORBLUE";
        }
    }
}

namespace IPL2
{
    // values the engine's circle tool takes (CircleTool_DoCircleFunction nFunction, picture id)
    public enum CircleToolFunctions
    {
        CircleToolFunction_Src = 0,
        CircleToolFunction_Dest = 1,
    }

    public enum PreviewType
    {
        PreviewType_LiveCircleAndClone = 7,
    }
}
