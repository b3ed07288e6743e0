/*
 * Runs a modal export dialog that restores the last used JPEG, PNG or WebP options from stored
 * settings, shows a delayed preview with an estimated file size, and writes the image to disk on
 * save. HandleShowModal must be given the image processor before the window loads, because the
 * Loaded handler queries it and then starts the timer that HandleShowModal creates. Option changes
 * invalidate the cached size of the selected format and restart a single-shot timer. Its tick runs
 * HandleCalculatePreviewData on a worker thread while the UI thread keeps pumping messages. Saving
 * builds a parameter object through CreateExportSettings and runs ExportImage on a second worker
 * thread. On success the options are stored and the written file name is handed back through
 * HandleShowModal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;

using Photooptimizer.export.classes;
using Photooptimizer.Dialogs;
using Photooptimizer.Interop;
using Photooptimizer.Interop.classes;
using Photooptimizer.classes;
using PO_Pathes = Photooptimizer.Interop.classes.PO_Pathes;
using Photooptimizer.classes.utils;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

using Uri = Peru.Uri;

namespace Photooptimizer.export
{    
    public partial class ExportDialog : PoBaseWindow
    {
        // pars
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Supplied by HandleShowModal before ShowDialog. Every image query, preview and export
        /// below goes through it, and HandleCalculatePreviewData returns at once while it is null.
        /// </summary>
        private PO_ImageProcessorObject m_ImageProcessorObject;
        /// <summary>
        /// Bound as DataContext; its PropertyChanged notifications drive size invalidation and the
        /// preview timer.
        /// </summary>
        private ExportSettingsData m_data;
        /// <summary>
        /// Stays false until ExportDialog_Loaded has restored every stored option, so the
        /// notifications raised while restoring neither clear cached sizes nor restart the timer.
        /// </summary>
        private bool m_WindowLoaded;
        /// <summary>
        /// Created in HandleShowModal and set to null by the close, abort and save paths, so every
        /// handler checks it for null before use.
        /// </summary>
        private DispatcherTimer m_Timer;

        /// <summary>
        /// Delay in milliseconds between the last option change and the preview calculation. Each
        /// change stops and restarts the timer, so only a pause of this length triggers work.
        /// </summary>
        private int m_nUpdateIntervall = 250; // running time for calculate new preview image
        /// <summary>
        /// Guards against reentry, because the message pumping in HandleCalculatePreviewData can
        /// deliver another timer tick while a calculation is still running.
        /// </summary>
        private bool m_bPreviewRunning = false;

        // filesizes
        private long[] m_ActualMetaDataSizes = new long[] { -1, -1, -1, -1, -1 };
        /// <summary>
        /// Indexed by (int)ExportFormat like the metadata array, with -1 meaning the size must be
        /// recomputed. Entries start at 0 and are only recalculated once something sets them to -1.
        /// </summary>
        private long[] m_nActualFileSizes = new long[5];

        // filenames
        private Uri m_ActualFilename;
        /// <summary>
        /// Target name passed in by the caller. In single-extension mode it is both the required
        /// destination and the source of the initial format.
        /// </summary>
        private Uri m_DesiredExportFilename;
        /// <summary>
        /// Set only after a successful export and returned to the caller through HandleShowModal.
        /// </summary>
        private Uri m_WrittenFilename;

        // management
        protected BitmapSource         m_ImageObject;
        /// <summary>
        /// Prefix for every stored option key, so single-extension and multiple-extension modes
        /// keep separate settings.
        /// </summary>
        protected string               m_RegPrefix = "";

        // used to read different registry key
        // dialog is then called in single mode or multiple mode
        public ExportDialog(ExportDialogMode mode, Uri ActualFilename, Uri Newfilename)
        {
            // Single-extension keys are the default; multiple-extension mode switches to its own
            // prefix.
            m_RegPrefix = "export_se_";
            if (mode == ExportDialogMode.MultipleExtensions)
            { 
                m_RegPrefix = "export_me_"; 
            }
            m_ActualFilename = ActualFilename;
            m_DesiredExportFilename = Newfilename;
            m_WrittenFilename = null;

            m_ImageProcessorObject = null;
            m_WindowLoaded = false;
            m_ImageObject = null;

            // create data model and update bindings to combobox
            m_data = new ExportSettingsData(mode);
            // The PropertyChanged handler is attached before InitializeComponent, but it ignores
            // everything until m_WindowLoaded is set.
            DataContext = m_data;
            m_data.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(m_data_PropertyChanged);

            InitializeComponent();
            Init();
            Owner = MainWindow.Instance;
            // Registry values and the preview are only set up once the window has loaded, because
            // by then HandleShowModal has supplied the image processor.
            Loaded += ExportDialog_Loaded;
        }

        /// <summary>
        /// Matches the lower-cased extension exactly, so ".PNG" gives png. A null URI, ".jpeg" or
        /// any other unknown extension falls back to jpg.
        /// </summary>
        public static ExportFormat UriToFormat(Uri Newfilename)
        {
            if (Newfilename == null)
            {
                return ExportFormat.jpg;
            }
            String extension = Newfilename.FileExtension.ToLower();
            if (extension.CompareTo(".jpg") == 0)
            {
                return ExportFormat.jpg;
            }
            if (extension.CompareTo(".png") == 0)
            {
                return ExportFormat.png;
            }
            if (extension.CompareTo(".webp") == 0)
            {
                return ExportFormat.webp;
            }
            return ExportFormat.jpg;
        }

        /// <summary>
        /// Inverse of UriToFormat for the three known formats; None, max_value and any other value
        /// give ".jpg".
        /// </summary>
        public static String ExportFormatToExtension(ExportFormat format)
        {
            switch (format)
            {
                case ExportFormat.jpg:
                    {
                        return ".jpg";
                    }
                case ExportFormat.png:
                    {
                        return ".png";
                    }
                case ExportFormat.webp:
                    {
                        return ".webp";
                    }
                default:
                    {
                        return ".jpg";
                    }
            }
        }

        /// <summary>
        /// Accepts only values strictly between None and max_value. A stored 0, a negative number
        /// or anything from max_value up becomes jpg.
        /// </summary>
        public static ExportFormat RegValueToExportFormat(int nValue)
        {
            if ((nValue <= (int)ExportFormat.None) || (nValue >= (int)ExportFormat.max_value))
            {
                return ExportFormat.jpg;
            }
            return (ExportFormat)nValue;
        }

        /// <summary>
        /// True only when the extension is the canonical one for its format. For example, ".PNG"
        /// maps to png and then to ".png", which matches, while ".jpeg" maps to jpg and then to
        /// ".jpg", which does not.
        /// </summary>
        public static bool SupportsFile(Uri Newfilename)
        {
            return ExportFormatToExtension(UriToFormat(Newfilename)) == Newfilename.FileExtension.ToLower();
        }

        /// <summary>
        /// Zero and negative sizes leave the label as it was, so the call with 0 during loading
        /// does not overwrite it.
        /// </summary>
        void UpdateFileSizeLabel(long nValue)
        {
            if(nValue <= 0)
            {
                return;
            }
            FileSizeLabel.Content = common.DataSizeToString1Digit(nValue);
        }

        void ExportDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // ermitteln, welches dateiformat wir verwenden
            ExportFormat exportformat = ExportFormat.jpg;
            // Without a desired file name the format stays jpg.
            if (m_DesiredExportFilename != null)
            {
                exportformat = UriToFormat(m_DesiredExportFilename);
            }
            // In multiple-extension mode the last stored format replaces the one derived from the
            // file name.
            if (m_data.Mode == ExportDialogMode.MultipleExtensions)
            {
                // last used is choosen as default in multi extension mode
                exportformat = RegValueToExportFormat(MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_MODE, 0));
            }
            // get colorspace
            using (PO_CommandParametersObject resultObject = m_ImageProcessorObject.GetImageInfos())
            {
                // Colour defaults are only initialised when the image processor reports success;
                // otherwise m_data keeps its own defaults.
                if (resultObject.GetResultValue() >= 0)
                {
                    // define colorspace offset
                    int nColorspace = resultObject.GetInt("colorspace", 0);
                    bool bHasAlpha = false;
                    // A missing "alphachannel" entry reads as 1 and so counts as having alpha.
                    if (resultObject.GetInt("alphachannel", 1) != 0)
                    {
                        bHasAlpha = true;
                    }
                    // values depending on image properties
                    m_data.initColorDataValues(nColorspace, bHasAlpha);
                }
            }

            // Marks both cached sizes of the starting format as unknown, so the first preview
            // computes them.
            m_ActualMetaDataSizes[(int)exportformat] = -1;
            m_nActualFileSizes[(int)exportformat] = -1;

            // read data form registry
            // first common elements
            RemoveMetadataCheckBox.IsChecked = (MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_REMOVEMETADATA, 0) != 0);
            // set last used export format
            m_data.SelectedFormat = exportformat;

            // then element depending on format
            // first jpg
            m_data.ChromaComboValue = m_data.JPGSettings.RegistryValueToChromaOptionString(MainWindow.Instance.LoadString(m_RegPrefix + Globals.REG_EXPORT_JPEG_CHROMASETTINGS, ""));
            // Some options are restored through the controls and others through m_data; the save
            // step later reads all of them from m_data.
            jpgQualitySlider.Value = MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_JPEG_QUALITY, Globals.JPEG_DEFAULT_QUALITY);
            // then png
            m_data.PngRemoveAlphaChecked = (MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_PNG_REMOVEALPHA, 0) != 0);
            PngInterlacedCheckBox.IsChecked = (MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_PNG_INTERLACED, 0) != 0);
            m_data.pngPresetComboValue = m_data.PNGSettings.RegistryValueToPresetvalueString(MainWindow.Instance.LoadString(m_RegPrefix + Globals.REG_EXPORT_PNG_PRESETVALUE, ""));
            m_data.CompressionLevelSliderValue = MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_PNG_COMPRESSIONLEVEL, m_data.PNGSettings.DefaultCompressionLevel);
            // then webp
            m_data.webpPresetComboValue = m_data.WEBPSettings.RegistryIdtoPresetValue(MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_WEBP_PRESET, 0));
            webpQualitySlider.Value = MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_WEBP_QUALITY, Globals.REG_EXPORT_WEBP_DEFAULT_QUALITY);
            webpLosslessCheckBox.IsChecked = (MainWindow.Instance.LoadInt(m_RegPrefix + Globals.REG_EXPORT_WEBP_LOSSLESS, 0) != 0);

            // set radiobuttons visible
            if (m_data.Mode == ExportDialogMode.MultipleExtensions)
            {
                // setting radiobutton data
                switch (m_data.SelectedFormat)
                {
                    // Checks the radio button that matches the restored format. Formats other than
                    // png and webp fall back to the jpg button.
                    case ExportFormat.png:
                        radio_formatpng.IsChecked = true;
                        break;
                    case ExportFormat.webp:
                        radio_formatwebp.IsChecked = true;
                        break;
                    default:
                        radio_formatjpg.IsChecked = true;
                        break;
                }
            }
            
            // set image source
            previewScrollViewer.Init();
            // The scroll viewer forwards its input to the preview control, which shows the
            // original image until setModifiedImage provides the converted one.
            picturePreview.Init(previewScrollViewer, null);
            previewScrollViewer.inputEventListener = picturePreview;
            picturePreview.setOriginalImageData(m_ImageProcessorObject);
            picturePreview.InvalidateVisual();
            // set new filesize
            UpdateFileSizeLabel(0);

            // Set only after all restores above, so their change notifications were ignored; the
            // timer is then restarted once explicitly to produce the first preview.
            m_WindowLoaded = true;
            // The timer exists here only because HandleShowModal creates it before calling
            // ShowDialog.
            if (m_Timer != null)
            {
                // restart timer for update image
                m_Timer.Stop();
                m_Timer.Start();
            }

        }

        public bool HandleShowModal(PO_ImageProcessorObject imageProcessor, ref Uri ExportedFileName)
        {
            // The out name stays null unless a save succeeds.
            ExportedFileName = null;
            // export of current image was selected, dialog was called not from output tab / main window
            if ((m_data.Mode == ExportDialogMode.SingleExtension) && (m_DesiredExportFilename == null))
            {
                return false;
            }

            // Must be assigned before ShowDialog, because ExportDialog_Loaded calls GetImageInfos
            // on it during the show.
            m_ImageProcessorObject = imageProcessor;

            // create timer and not start now!
            m_Timer = new DispatcherTimer();
            // Created but not started; ExportDialog_Loaded starts it once the settings are in
            // place.
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);

            // show dialog and wait for result
            bool bResult = this.ShowDialog().GetValueOrDefault();
            // The options are stored only when the dialog ends with a true result, which only
            // SaveAndExit sets after a successful export. Cancelling or a failed save leaves the
            // stored settings untouched.
            if(bResult)
            {
                // save data to registry
                // save both data sections
                if (m_data.Mode == ExportDialogMode.MultipleExtensions)
                {
                    // The chosen format is remembered only in multiple-extension mode;
                    // single-extension mode always derives it from the target name.
                    MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_MODE, (int)m_data.SelectedFormat);
                }
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_REMOVEMETADATA, (m_data.removeMetaDataChecked ? 1 : 0));

                // jpg
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_JPEG_QUALITY, m_data.jpgQualityValue);
                MainWindow.Instance.StoreString(m_RegPrefix + Globals.REG_EXPORT_JPEG_CHROMASETTINGS, m_data.JPGSettings.ChromaOptionToRegistryValueString(m_data.ChromaComboValue));
                
                // png
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_PNG_REMOVEALPHA, (m_data.PngRemoveAlphaChecked ? 1 : 0));
                MainWindow.Instance.StoreString(m_RegPrefix + Globals.REG_EXPORT_PNG_PRESETVALUE, m_data.PNGSettings.PresetvalueToRegistryValueString(m_data.pngPresetComboValue));
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_PNG_INTERLACED, (m_data.pngInterlacedChecked ? 1 : 0));
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_PNG_COMPRESSIONLEVEL, m_data.CompressionLevelSliderValue);
                
                // webp
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_WEBP_PRESET, m_data.WEBPSettings.PresetValueToRegistryId(m_data.webpPresetComboValue));
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_WEBP_QUALITY, m_data.WEBPCompressionLevelSliderValue);
                MainWindow.Instance.StoreInt(m_RegPrefix + Globals.REG_EXPORT_WEBP_LOSSLESS, (m_data.webpLosslessChecked ? 1 : 0));
            }
            // Null unless SaveAndExit succeeded.
            ExportedFileName = m_WrittenFilename;
            return bResult;
        }

        /// <summary>
        /// Stopping first turns the repeating DispatcherTimer into a single shot; it runs again
        /// only when something restarts it.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Force timer to stop
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
            // call main function to calculate new image data
            HandleCalculatePreviewData();
        }

        void m_data_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications from bindings and restores during setup are ignored.
            if (!m_WindowLoaded)
            {
                return;
            }
            // special case, remove metadata checck changed, size calculation is not influenced
            // do nothing but call timer
            if (!e.PropertyName.Equals("removeMetaDataChecked"))
            {
                // same for png interlaced (does not affect size)
                if (e.PropertyName.Equals("pngPresetComboValue"))
                {
                    // deactivate png compression level if dependant setting was changed
                    bool bEnabled = m_data.PNGSettings.CompressionEnabled(m_data.pngPresetComboValue);
                    // Compression is switched on or off to match the PNG preset, and
                    // CreateExportSettings later sends level 0 while it is off.
                    m_data.pngCompressionEnabled = bEnabled;
                    // force filesize calculation
                    m_nActualFileSizes[(int)m_data.SelectedFormat] = -1;
                }
                else
                {
                    // some other value was changed, invalidate filesize
                    m_nActualFileSizes[(int)m_data.SelectedFormat] = -1;
                }
            }
            // Every accepted notification, including the metadata checkbox, restarts the delay. A
            // change of the metadata option alone keeps the cached file size, so the worker can
            // skip the image conversion.
            if (m_Timer != null)
            {
                // restart timer for update image
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Builds the command parameters for three uses: metadata size estimation (bForMetaData),
        /// preview size estimation, and the real export (bForRealExport with a file name).
        /// </summary>
        PO_CommandParametersObject CreateExportSettings(bool bForMetaData, bool bForRealExport, Uri ExportFilename)
        {
            PO_CommandParametersObject exportSettings = new PO_CommandParametersObject();
            // A real export without a usable file name returns only an "error" entry of -1 and
            // none of the format settings.
            if (bForRealExport)
            {
                if ((ExportFilename == null) || ExportFilename.IsEmpty)
                {
                    exportSettings.AddInt("error", -1);
                    return exportSettings;
                }
            }

            // common settings
            exportSettings.AddInt("mode", 1);
            // The source file is always named, so metadata can be taken from it.
            exportSettings.AddString("metasourceuri", m_ActualFilename.ToString());
            exportSettings.AddInt("fileformat", (int)m_data.SelectedFormat);
            // The file name, the metadata removal flag and "storetotempfile" of 0 are only sent
            // for a real export; the preview calls leave them out.
            if (bForRealExport)
            {
                // only used in real export
                exportSettings.AddInt("removeMetaData", (m_data.removeMetaDataChecked ? 1 : 0));
                exportSettings.AddString("filename", ExportFilename.ToString());
                exportSettings.AddInt("storetotempfile", 0);
            }

            // format depending settings
            if (m_data.SelectedFormat == ExportFormat.jpg)
            {
                // The metadata estimate leaves out the quality, but it can still carry the
                // sampling factor.
                int nQuality = m_data.jpgQualityValue;
                if (!bForMetaData)
                {
                    exportSettings.AddInt("jpg_quality", nQuality);
                }
                // The chroma sampling option is only sent below quality 90. For example, quality
                // 85 adds "jpg_samplingfactor", while quality 90 or above leaves it out.
                if (nQuality < 90)
                {
                    exportSettings.AddString("jpg_samplingfactor", m_data.JPGSettings.getValidChromaOption(m_data.ChromaComboValue));
                }
            }
            else if (m_data.SelectedFormat == ExportFormat.png)
            {
                // PNG always sends the alpha and interlace flags, plus a compression level that is
                // forced to 0 while the preset disables compression.
                exportSettings.AddInt("png_removealpha", (m_data.PngRemoveAlphaChecked ? 1 : 0));
                exportSettings.AddInt("png_interlaced", (m_data.pngInterlacedChecked ? 1 : 0));
                if (m_data.pngCompressionEnabled)
                {
                    exportSettings.AddInt("png_cmpressionlevel", m_data.CompressionLevelSliderValue);
                }
                else
                {
                    exportSettings.AddInt("png_cmpressionlevel", 0);
                }
            }
            else if(m_data.SelectedFormat == ExportFormat.webp)
            {
                // read parameters from webp settings control
                bool bLossless = m_data.webpLosslessChecked;
                // The quality is only sent for lossy WebP; the preset then adds its own entries to
                // the same object.
                exportSettings.AddInt("webp_lossless", (bLossless ? 1 : 0));
                if (!bLossless)
                {
                    exportSettings.AddInt("webp_quality", m_data.WEBPCompressionLevelSliderValue);
                }
                // every webp preset has its own parameters
                m_data.WEBPSettings.AddPresetValuesToCommandParameters(exportSettings, m_data.webpPresetComboValue);
            }

            return exportSettings;
        }

        void HandleCalculatePreviewData()
        {
            // Without an image processor there is nothing to preview.
            if (m_ImageProcessorObject == null)
                return;

            // a calculation is still running, try again once it has finished
            if (m_bPreviewRunning)
            {
                // A tick that arrives during a running calculation is deferred by restarting the
                // delay instead of starting a second worker.
                if (m_Timer != null)
                {
                    m_Timer.Stop();
                    m_Timer.Start();
                }
                return;
            }
            // Cleared again after the wait below; the error path clears it too, because the
            // clearing comes before the error check.
            m_bPreviewRunning = true;
            // Format and metadata flag are captured on the UI thread before the worker starts, so
            // the cache slots and the final checks use the values that were valid at the start.
            int nFormat = (int)m_data.SelectedFormat;

            bool bRemoveMeta = m_data.removeMetaDataChecked;
            // Stays 0 when metadata is removed or its size is already cached. The update below
            // therefore leaves the cached value alone, while the error check still sees 0 and
            // passes.
            long nResultMetaSize = 0;

            // The worker fills the cache arrays and m_ImageObject; the UI thread reads them only
            // after the loop below has seen the thread finish.
            Thread WorkerThread = new Thread(delegate()
            {
                try
                {
                    // The metadata size is estimated only when metadata is kept and no value has
                    // been cached for this format yet.
                    if (bRemoveMeta == false)
                    {
                        if (m_ActualMetaDataSizes[nFormat] < 0)
                        {
                            using (PO_CommandParametersObject metadataCalculatingSettings = CreateExportSettings(true, false, null))
                            {
                                nResultMetaSize = m_ImageProcessorObject.exporttool_tryGuessExifDataSize(metadataCalculatingSettings);
                            }
                        }
                    }
                    // Image conversion is skipped when this format's size is still cached, for
                    // example after only the metadata checkbox changed.
                    if (m_nActualFileSizes[nFormat] < 0)
                    {
                        using (PO_CommandParametersObject previewCalculatingSettings = CreateExportSettings(false, false, null))
                        {
                            // Starts at the cached value, which is negative here, so if the call
                            // leaves it unchanged the result still counts as a failure.
                            long nActualSize = m_nActualFileSizes[nFormat];
                            m_ImageObject = m_ImageProcessorObject.Exporttool_tryGetResultImage(previewCalculatingSettings, ref nActualSize);
                            // If the call throws, the catch below logs the exception and the entry
                            // stays negative, which shows the error message.
                            m_nActualFileSizes[nFormat] = nActualSize;
                        }
                    }
                }
                catch( Exception e)
                {
                    log.Exception(e);
                }
            });
            // run real work
            WorkerThread.SetApartmentState(ApartmentState.STA);
            // The worker runs in a single-threaded apartment.
            WorkerThread.Priority = ThreadPriority.Normal;
            // with show indicator

            WorkerThread.Start();
            // The progress indicator animates while the loop below waits.
            BeginStoryboard((Storyboard)Resources["ShowProgressIndicator"]);
            
            // Waits in 50 ms steps and pumps UI messages between them, so the window and its
            // animation stay responsive. That pumping is also what lets timer ticks and clicks
            // re-enter this method during the wait.
            while ((WorkerThread.Join(50) == false) && (WorkerThread.IsAlive))
            {
                if (Application.Current != null)
                    ((Common.AshApplication)Application.Current).DoEvents();
            }
            // Reset before the error check, so a failed run does not block later previews.
            m_bPreviewRunning = false;
            BeginStoryboard((Storyboard)Resources["HideProgressIndicator"]);

            // A negative file size or a negative metadata estimate counts as a failure. The label
            // is cleared, and the preview image is not updated.
            if ((m_nActualFileSizes[nFormat] < 0) || (nResultMetaSize < 0))
            {
                // Keine Daten erhalten
                // resultdaten vorhalten
                FileSizeLabel.Content = "";
                string sError = Ash_Lang2.Interop.Lang._("Photooptimizer.ExportDialog.ErrorConverting.Message", "Could not convert the image.\n\nError code: %ERRORCODE%");
                // When both values are negative, the error code of the file size is the one shown.
                if (m_nActualFileSizes[nFormat] < 0)
                {
                    // fehler beim pictureabruf
                    sError = sError.Replace("%ERRORCODE%", m_nActualFileSizes[nFormat].ToString());
                }
                else
                {
                    // fehler bei exifgrössenabruf
                    sError = sError.Replace("%ERRORCODE%", nResultMetaSize.ToString());
                }
                new POMessagebox(Ash_Lang2.Interop.Lang._("Photooptimizer.ExportDialog.ErrorConverting.Caption", "Converting error"),
                    sError,
                    POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK).HandleShowModal();
                return;
            }
            // Only a fresh positive estimate is stored; nResultMetaSize is 0 when the cached value
            // was used.
            if((!bRemoveMeta) && (nResultMetaSize > 0))
            {
                // we got a value for metadata, cache added extra, because we do not know if done in final export
                m_ActualMetaDataSizes[nFormat] = nResultMetaSize;
                // One MiB (1,048,576 bytes) is added on top of the estimate. For example, an
                // estimate of 20,000 bytes is stored as 1,068,576.
                m_ActualMetaDataSizes[nFormat] += (1024 * 1024);
                
            }
            // Ergebnisgrössen anzeigen
            // anzeigelabel setzen
            if ((!bRemoveMeta) && (m_ActualMetaDataSizes[nFormat] > 0))
            {
                // With metadata kept, the label shows conversion size plus cached metadata size.
                // For example, 500,000 + 1,068,576 displays about 1.5 MB.
                UpdateFileSizeLabel(m_nActualFileSizes[nFormat] + m_ActualMetaDataSizes[nFormat]);
            }
            else
            {
                UpdateFileSizeLabel(m_nActualFileSizes[nFormat]);
            }
            // m_ImageObject keeps its previous value when the conversion was skipped because the
            // size was cached.
            picturePreview.setModifiedImage(m_ImageObject);
            picturePreview.InvalidateVisual();
        }

        #region dialog buttons

        /// <summary>
        /// The timer is set to null so that no handler restarts it while the dialog closes; setting
        /// DialogResult ends ShowDialog with false.
        /// </summary>
        void DialogCloseButton_Click(object sender, EventArgs e)
        {
            // Force timer to stop
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }
            DialogResult = false;
        }

        /// <summary>
        /// The help topic depends on the dialog mode.
        /// </summary>
        void HelpButton_Click(object sender, MouseButtonEventArgs e)
        {
            if (m_data.Mode == ExportDialogMode.SingleExtension)
            {
                MainWindow.Instance.ShowHelp(Globals.HelpIDExportDialogSingleExtension);
            }
            else
            {
                MainWindow.Instance.ShowHelp(Globals.HelpIDExportDialogMultipleExtension);
            }
        }

        void SaveButton_Click(object sender, EventArgs e)
        {
            // Force timer to stop
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }

            // Single-extension mode writes straight to the given target without asking for a name
            // or checking whether the file already exists.
            if (m_data.Mode == ExportDialogMode.SingleExtension)
            {
                // for single extension mode save directly, destination filename is ready
                SaveAndExit(m_DesiredExportFilename);
                return;
            }

            // open savedialog
            String path = Peru.Pathes.UriToNativePath(Peru.Pathes.GetParentFolderUri(m_ActualFilename));
            // The save dialog opens in the source file's folder, with the source base name and the
            // extension of the selected format.
            String name = Peru.Pathes.GetFileNameWithoutExtension(m_ActualFilename);
            string extension = ExportFormatToExtension(m_data.SelectedFormat);

            // A null URI with cancelled left false means no save happens but the dialog stays
            // open.
            Uri newfileuri = null;
            bool cancelled = false;
            bool bExists = false;
            // The call reports through bExists whether the chosen path is an existing file; an
            // empty return means the save dialog was dismissed.
            string szNewFilename = MainWindow.Instance.OpenSaveAsDialog(path, name, extension, true, ref bExists);
            // An empty name skips every step below except the timer restart at the end.
            if (szNewFilename != "")
            {
                newfileuri = Peru.Pathes.NativePathToUri(szNewFilename);
                // The overwrite question is asked only when the save dialog reports the file as
                // existing and it really exists on disk; answering No cancels.
                if (bExists)
                {
                    // if selected filename already exists, ask user whether to overwrite it
                    if (Peru.System.FileExists(newfileuri))
                    {
                        // The placeholder is replaced with the chosen file's name.
                        string szText = Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.FileExists", "The file '%NAME%' already exists.\nDo you want to overwrite the file?");
                        szText = szText.Replace("%NAME%", newfileuri.Filename);
                        // HandleShowModal returning false, meaning No, marks the save as
                        // cancelled.
                        cancelled = (new POMessagebox(Ash_Lang2.Interop.Lang._("Photooptimizer.Warning.Caption", "Warning"), szText, 
                            POMessagebox.MessageImage.Question, POMessagebox.MessageButton.YesNo).HandleShowModal() == false);
                    }
                }
                // save dialog was closed with okay and user agreed to overwrite / file does not exists / saveas was cancelled
                if (!cancelled)
                {
                    // ask for read only
                    cancelled = PoApp.Instance.IsFileOnReadOnlyMedium(newfileuri);
                    // A target on read-only media is refused with a message, and the URI is
                    // cleared so nothing is written.
                    if (cancelled)
                    {
                        string szText = Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.SaveAsReadOnly.text", "The file '%NAME%' cannot be saved because it is on a read-only medium. \n\nPlease save to another location.");
                        szText = szText.Replace("%NAME%", newfileuri.Filename);
                        new POMessagebox(Ash_Lang2.Interop.Lang._("Photooptimizer.Mainwindow.SaveAsReadOnly.title", "Cannot save"), szText,
                            POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK).HandleShowModal();
                        newfileuri = null;
                    }
                }
            }
            // SaveAndExit runs only for an accepted, writable target.
            if (!cancelled)
            {
                if (newfileuri != null)
                {
                    // save and destroy window
                    SaveAndExit(newfileuri);
                }
            }
            // dialog stays open, resume preview updates
            if (m_Timer != null)
            {
                // Runs for every path that leaves the dialog open. After SaveAndExit the timer is
                // null, so it is not restarted then.
                m_Timer.Start();
            }
        }

        void SaveAndExit(Uri ExportFileName)
        {
            // ask for overwrite not done, already done by save dialog, always overwrite
            // Force timer to stop
            if (m_Timer != null)
            {
                // The timer is disposed of here because, on success or failure, the dialog closes
                // afterwards.
                m_Timer.Stop();
                m_Timer = null;
            }

            // Stays -1 if the export throws, so an exception is reported as a failed save.
            int nErrorCode = -1;
            // The export runs on a worker thread with the same wait-and-pump loop as the preview,
            // so the progress animation keeps running.
            Thread SaveThread = new Thread(delegate()
            {
                try
                {
                    // CreateExportSettings is called with bForRealExport set, so it includes the
                    // file name and the metadata removal flag.
                    using (PO_CommandParametersObject exportSettings = CreateExportSettings(false, true, ExportFileName))
                    {
                        using (PO_CommandParametersObject resultObject = m_ImageProcessorObject.ExportImage(exportSettings))
                        {
                            // Negative result values mean failure; zero and above count as
                            // success.
                            nErrorCode = resultObject.GetResultValue();
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
            });
            // run real work
            SaveThread.SetApartmentState(ApartmentState.STA);
            SaveThread.Priority = ThreadPriority.Normal;
            // with show indicator

            SaveThread.Start();
            BeginStoryboard((Storyboard)Resources["ShowProgressIndicator"]);

            // Waits in 50 ms steps and pumps UI messages until the save thread ends.
            while ((SaveThread.Join(50) == false) && (SaveThread.IsAlive))
            {
                if (Application.Current != null)
                    ((Common.AshApplication)Application.Current).DoEvents();
            }
            BeginStoryboard((Storyboard)Resources["HideProgressIndicator"]);

            // A failed export shows the error code and then closes the dialog with false, so
            // HandleShowModal neither stores options nor returns a file name.
            if (nErrorCode < 0)
            {
                // error saving, exit with output
                m_WrittenFilename = null;

                string sError = Ash_Lang2.Interop.Lang._("Photooptimizer.ExportDialog.ErrorConvertSave.Message", "Could not Save the image.\n\nError code: %ERRORCODE%");
                sError = sError.Replace("%ERRORCODE%", nErrorCode.ToString());
                new POMessagebox(Ash_Lang2.Interop.Lang._("Photooptimizer.ExportDialog.ErrorConverting.Caption", "Converting error"),
                    sError,
                    POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK).HandleShowModal();
                // The dialog closes rather than staying open for a retry.
                DialogResult = false;
                return;
            }
            // Must be set before DialogResult, because HandleShowModal reads it once ShowDialog
            // returns.
            m_WrittenFilename = ExportFileName;
            DialogResult = true;
        }

        /// <summary>
        /// Behaves like the close button: the timer stops and is released, and the dialog returns
        /// false.
        /// </summary>
        void AbortButton_Click(object sender, EventArgs e)
        {
            // Force timer to stop
            if (m_Timer != null)
            {
                // Setting the timer to null keeps later handlers from restarting it.
                m_Timer.Stop();
                m_Timer = null;
            }
            DialogResult = false;
        }

        /// <summary>
        /// Size changes of the scroll viewer are forwarded so the preview can recompute its layout.
        /// </summary>
        void PreviewScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            picturePreview.OnSizeChanged(e);
        }

        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {
            // Metadata removal is reset for every format, but only the options of the selected
            // format go back to their defaults.
            RemoveMetadataCheckBox.IsChecked = false;
            // Each branch restores the same defaults that ExportDialog_Loaded uses when no stored
            // value exists.
            if (m_data.SelectedFormat == ExportFormat.jpg)
            {
                jpgQualitySlider.Value = Globals.JPEG_DEFAULT_QUALITY;
                m_data.ChromaComboValue = m_data.JPGSettings.DefaultChromaOption;
            }
            else if(m_data.SelectedFormat == ExportFormat.png)
            {
                m_data.CompressionLevelSliderValue = m_data.PNGSettings.DefaultCompressionLevel;
                m_data.PngRemoveAlphaChecked = false;
                m_data.pngPresetComboValue = m_data.PNGSettings.DefaultPreset;
                PngInterlacedCheckBox.IsChecked = false;
            }
            else if(m_data.SelectedFormat == ExportFormat.webp)
            {
                m_data.webpPresetComboValue = m_data.WEBPSettings.DefaultPreset;
                webpQualitySlider.Value = Globals.REG_EXPORT_WEBP_DEFAULT_QUALITY;
                webpLosslessCheckBox.IsChecked = false;
            }
            // force direct filesize re-evaluation (options changed)
           m_nActualFileSizes[(int)m_data.SelectedFormat] = -1;
            // restart timer for update image
            if (m_Timer != null)
            {
                // The notifications from the resets already restart the timer; restarting it here
                // as well starts a fresh delay.
                m_Timer.Stop();
                m_Timer.Start();
            }
        }
        private void radio_FormatChecked(object sender, RoutedEventArgs e)
        {
            // The timer is stopped but not restarted here; m_data_PropertyChanged restarts it if
            // m_data reports the format change.
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }
            // The Tag of the radio button carries the format number.
            RadioButton rb = sender as RadioButton;
            int nValue = 0;
            try
            {
                // A missing or non-numeric Tag throws here and falls back to 0, which selects jpg.
                nValue = int.Parse(rb.Tag.ToString());
            }
            catch
            {
                nValue = 0;
            }
            // Tag 1 selects png, 2 selects webp, and every other value selects jpg.
            if (nValue == 1)
            {
                m_data.SelectedFormat = ExportFormat.png;
            }
            else if (nValue == 2)
            {
                m_data.SelectedFormat = ExportFormat.webp;
            }
            else
            {
                m_data.SelectedFormat = ExportFormat.jpg;
            }
        }

        #endregion

    }
}
