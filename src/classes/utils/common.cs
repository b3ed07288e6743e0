using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.wizard.classes;

namespace Photooptimizer.classes.utils
{
    /// <summary>
    /// Small helpers shared by the windows, panels, editors and workers.
    /// </summary>
    public static class common
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Height of the primary screen in device independent pixels.
        /// </summary>
        public static int GetMonitorHeight()
        {
            return roundToInt(SystemParameters.PrimaryScreenHeight);
        }

        public static int roundToInt(double fValue)
        {
            return (int)Math.Round(fValue, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// A byte count with the largest fitting unit and two decimals, e.g. 2306867 gives "2.20 MB".
        /// </summary>
        public static string DataSizeToString(long nSize)
        {
            return formatDataSize(nSize, "0.00");
        }

        /// <summary>
        /// As DataSizeToString, with one decimal, e.g. 2306867 gives "2.2 MB".
        /// </summary>
        public static string DataSizeToString1Digit(long nSize)
        {
            return formatDataSize(nSize, "0.0");
        }

        private static string formatDataSize(long nSize, string sFormat)
        {
            string[] aUnits = { "Bytes", "KB", "MB", "GB", "TB" };
            double fSize = nSize;
            int nUnit = 0;
            while (fSize >= 1024.0 && nUnit < aUnits.Length - 1)
            {
                fSize /= 1024.0;
                nUnit++;
            }
            return (nUnit == 0 ? nSize.ToString() : fSize.ToString(sFormat)) + " " + aUnits[nUnit];
        }

        /// <summary>
        /// True if sPath is the folder sParent itself or lies anywhere below it (case-insensitive,
        /// trailing separators ignored).
        /// </summary>
        public static bool isChildOf(string sPath, string sParent)
        {
            return toFolderPath(sPath).StartsWith(toFolderPath(sParent), StringComparison.OrdinalIgnoreCase);
        }

        private static string toFolderPath(string sPath)
        {
            return Path.GetFullPath(sPath).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
        }

        public static string GetProVersionName()
        {
            return Codeman.ApplicationName;
        }

        /// <summary>
        /// A frozen in-memory copy of the pixels, so the result no longer depends on its source and
        /// can be handed to other threads.
        /// </summary>
        public static BitmapSource copyImage(BitmapSource source)
        {
            int nWidth = source.PixelWidth;
            int nHeight = source.PixelHeight;
            int nStride = (nWidth * source.Format.BitsPerPixel + 7) / 8;
            byte[] aPixels = new byte[nStride * nHeight];
            source.CopyPixels(new Int32Rect(0, 0, nWidth, nHeight), aPixels, nStride, 0);
            BitmapSource copy = BitmapSource.Create(nWidth, nHeight, source.DpiX, source.DpiY, source.Format, source.Palette, aPixels, nStride);
            copy.Freeze();
            return copy;
        }

        /// <summary>
        /// Prepares a picture for mail and upload as the wizard data says: converted to JPEG if
        /// IsConvertJpeg, then also shrunk to MailMaxPixels if IsMaxSize, keeping the metadata if
        /// IsKeepMetadata. Without conversion the original uri is returned.
        /// </summary>
        public static Peru.Uri convertAndResizePicture(Peru.Uri sourceUri, WizardWindowData data, ref int nErrorCode)
        {
            int nMaxSize = (data.IsConvertJpeg && data.IsMaxSize) ? data.MailMaxPixels : -1;
            return convertAndOrResizePicture(sourceUri, data.IsConvertJpeg, nMaxSize, data.IsKeepMetadata, ref nErrorCode);
        }

        /// <summary>
        /// Writes the picture to a new temporary file, as JPEG if bConvertToJpeg (else in its own
        /// format) and with its longer side shrunk to nMaxSize if nMaxSize is positive and
        /// smaller. With nothing to do the source uri is returned. On failure nErrorCode is -1 and
        /// null is returned.
        /// </summary>
        public static Peru.Uri convertAndOrResizePicture(Peru.Uri sourceUri, bool bConvertToJpeg, int nMaxSize, bool bKeepMetadata, ref int nErrorCode)
        {
            nErrorCode = 0;
            if (!bConvertToJpeg && nMaxSize <= 0)
            {
                return sourceUri;
            }
            try
            {
                string sSourcePath = Peru.Pathes.UriToNativePath(sourceUri);
                BitmapDecoder decoder;
                using (FileStream stream = File.OpenRead(sSourcePath))
                {
                    decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                }
                BitmapFrame frame = decoder.Frames[0];

                BitmapSource image = frame;
                int nLongSide = Math.Max(frame.PixelWidth, frame.PixelHeight);
                if (nMaxSize > 0 && nLongSide > nMaxSize)
                {
                    double fScale = (double)nMaxSize / nLongSide;
                    image = new TransformedBitmap(frame, new ScaleTransform(fScale, fScale));
                }

                BitmapEncoder encoder = bConvertToJpeg ? new JpegBitmapEncoder { QualityLevel = Globals.JPEG_DEFAULT_QUALITY } : BitmapEncoder.Create(decoder.CodecInfo.ContainerFormat);
                // Metadata is carried over only between the same file formats.
                BitmapMetadata metadata = null;
                if (bKeepMetadata && frame.Metadata != null && decoder.CodecInfo.ContainerFormat == encoder.CodecInfo.ContainerFormat)
                {
                    metadata = (BitmapMetadata)frame.Metadata.Clone();
                }
                encoder.Frames.Add(BitmapFrame.Create(image, null, metadata, frame.ColorContexts));

                string sTargetFolder = Path.Combine(Path.GetTempPath(), "Photooptimizer", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(sTargetFolder);
                string sTargetPath = Path.Combine(sTargetFolder, Path.GetFileNameWithoutExtension(sSourcePath) + (bConvertToJpeg ? ".jpg" : Path.GetExtension(sSourcePath)));
                using (FileStream stream = File.Create(sTargetPath))
                {
                    encoder.Save(stream);
                }
                return Peru.Pathes.NativePathToUri(sTargetPath);
            }
            catch (Exception e)
            {
                log.Exception(e);
                nErrorCode = -1;
                return null;
            }
        }

        /// <summary>
        /// A left-to-right text in the system's message font, black until the caller sets a brush.
        /// </summary>
        public static FormattedText createTextObject(string sText, double fEmSize)
        {
            Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            return new FormattedText(sText, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, fEmSize, Brushes.Black, 1.0);
        }

        public static bool uriHasScheme(Peru.Uri uri, string sScheme)
        {
            return string.Equals(Peru.Pathes.GetScheme(uri), sScheme, StringComparison.OrdinalIgnoreCase);
        }
    }
}
