/*
 * A modal settings window that loads stored preferences into its controls, lets the user edit them
 * and writes them back only when OK is confirmed. HandleShowModal is the entry point: it records
 * the image processor and its unsaved-changes state, then calls LoadSettings, ShowDialog and, if
 * accepted, StoreSettings. The OK and Abort handlers only set m_bOk and close the window, so
 * HandleShowModal decides afterwards whether to persist anything. The browse and reset handlers
 * work differently: they go through HandleMoveDatabase and change the database folder at once
 * while the dialog is still open, regardless of how it is later closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using Photooptimizer.Interop.classes;
using Ash_Lang2.Interop;
using Common.Logging.Classes;
using Microsoft.Win32;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Common.Logging.Interfaces;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
using System.Windows.Shell;
using System.ComponentModel;
using Peru;

namespace Photooptimizer.Dialogs
{
    /// <summary>
    /// Model for the Settings dialog box.
    /// </summary>
    public partial class SettingsDialog : PoBaseWindow
    {
        /// <summary>
        /// Used by HandleMoveDatabase to record the result code and message of every move attempt.
        /// </summary>
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // flag to indicate if changes should be applied or we should abort
        bool m_bOk;
        /// <summary>
        /// Snapshot taken when the dialog opens and not refreshed while it is open; while true, the
        /// database folder text stays empty and browsing is refused.
        /// </summary>
        bool m_bHasUnsavedChanges;
        /// <summary>
        /// May be null; it is only passed on to the PoApp database-folder calls.
        /// </summary>
        PO_ImageProcessorObject m_ImageProcessor;

        /// <summary>
        /// The owner is set before Init, and the resize properties are set after it.
        /// </summary>
        public SettingsDialog()
        {
            m_bHasUnsavedChanges = false;
            m_bOk = false;
            InitializeComponent();
            this.Owner = MainWindow.Instance;
            Init();
            ResizeBorderSize = 17;
            Resizable = false;
        }

        /// <summary>
        /// Handles the show modal.
        /// </summary>
        ///<returns>1 if the settings were applied, otherwise 0.</returns>
        public int HandleShowModal(PO_ImageProcessorObject imageProcessor)
        {
            // State is reset on every call, so reusing the instance does not carry over an earlier
            // OK or unsaved-changes flag.
            m_ImageProcessor = imageProcessor;
            m_bHasUnsavedChanges = false;
            // A null processor is treated as having no unsaved changes.
            if (m_ImageProcessor != null)
                m_bHasUnsavedChanges = m_ImageProcessor.HasUnsavedChanges();
            m_bOk = false;
            LoadSettings();
            // ShowDialog blocks until OK, Abort or the window frame closes the window; a frame
            // close leaves m_bOk false, so the result is 0 and nothing is stored.
            this.ShowDialog();
            if (m_bOk)
                StoreSettings();

            return m_bOk?1:0;
        }

        /// <summary>
        /// Only JPEG quality is validated: for example 65 triggers the Yes/No warning and its
        /// answer becomes the result, while 70 passes silently.
        /// </summary>
        private bool CheckValues()
        {
            // Quality check
            if (this.qualitySlider.Value < 70)
            {
                string sText = Lang._("Photooptimizer.SettingsDialog.QualityWarning.Text",
                                      "You are using a low-quality setting that may cause a noticeable quality degradation in JPEG images.\nWould you like to proceed?");
                return
                    new POMessagebox(
                        Lang._("Photooptimizer.SettingsDialog.QualityWarning.Caption", "Quality warning"), sText,
                        POMessagebox.MessageImage.Warning, POMessagebox.MessageButton.YesNo, "").HandleShowModal();
            }
            return true;
        }

        /// <summary>
        /// Logs the current settings.
        /// </summary>
        public static void LogSettings()
        {
            // Reads the stored values rather than the control values, so after StoreSettings it
            // shows exactly what was persisted.
            PoApp.AppFeatures feat = PoApp.Instance.Features;
            ILog log = LogfileManager.Instance.GetCurrentClassLogger();
            log.Info("Settings - UseOriginalDate: " + MainWindow.Instance.LoadInt(Globals.REG_USEORIGINALFILEDATE, 0).ToString());
            log.Info("Settings - SaveMetaDate: " + MainWindow.Instance.LoadInt(Globals.REG_STOREMETADATA, 1).ToString());
            log.Info("Settings - SystemPrintDialog: " + MainWindow.Instance.LoadInt(Globals.REG_USESYSTEMPRINTDIALOG, 1).ToString());
            log.Info("Settings - InvertMouseWheel: " + MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0).ToString());
            log.Info("Settings - ListSortDirection: " + MainWindow.Instance.LoadInt(Globals.REG_SORTDIRECTION, 1).ToString());
            log.Info("Settings - JpegQuality: " + MainWindow.Instance.LoadInt(Globals.REG_JPEGQUALITY, Globals.JPEG_DEFAULT_QUALITY).ToString());
            log.Info("Settings - AddSubFolders: " + MainWindow.Instance.LoadInt(Globals.REG_ADDSUBFOLDER, 1).ToString());
            log.Info("Settings - ShowSingleProcressingFeedback: " + MainWindow.Instance.LoadInt(Globals.REG_SHOW_SINGLEFEEDBACK, 1).ToString());

            // The batch feedback value is logged only when the feature is available, because only
            // then is it shown and stored.
            if (feat.bAllowBatchProcessingOptimize)
                log.Info("Settings - ShowBatchProcressingFeedback: " + MainWindow.Instance.LoadInt(Globals.REG_SHOW_PROCESSINGFEEDBACK, Globals.SHOWPROCESSINGFEEDBACK_DEFAULT).ToString());
        }

        /// <summary>
        /// Each stored integer other than 0 checks its box, while quality goes straight into the
        /// slider.
        /// </summary>
        private void LoadSettings()
        {
            string sDesc = Lang._("Photooptimizer.SettingsDlg.RotateAndMirrorOnExif", "Rotate and mirror images based on exif-orientation");
            PoApp.AppFeatures feat = PoApp.Instance.Features;

            originaldate.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_USEORIGINALFILEDATE, 0) != 0;
            savemetadata.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_STOREMETADATA, 1) != 0;
            useSystemPrint.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_USESYSTEMPRINTDIALOG, 1) != 0;
            invertmousewheel.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0) != 0;
            listSortDirection.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_SORTDIRECTION, 1) != 0;
            qualitySlider.Value = MainWindow.Instance.LoadInt(Globals.REG_JPEGQUALITY, Globals.JPEG_DEFAULT_QUALITY);
            addSubfolder.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_ADDSUBFOLDER, 1) != 0;

            // Both branches load the single-feedback box; without the batch feature the batch box
            // is hidden and never stored.
            if (feat.bAllowBatchProcessingOptimize)
            {
                showBatchProcessingFeedback.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_SHOW_PROCESSINGFEEDBACK, Globals.SHOWPROCESSINGFEEDBACK_DEFAULT) != 0;
                showSingleFeedback.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_SHOW_SINGLEFEEDBACK, Globals.SHOWPROCESSINGFEEDBACK_DEFAULT) != 0;
            }
            else
            {
                showSingleFeedback.IsChecked = MainWindow.Instance.LoadInt(Globals.REG_SHOW_SINGLEFEEDBACK, Globals.SHOWPROCESSINGFEEDBACK_DEFAULT) != 0;
                showBatchProcessingFeedback.Visibility = Visibility.Collapsed;
            }
            UpdateDatabaseFolderText();
        }
        /// <summary>
        /// Shows an empty path when the processor has unsaved changes or no folder URI comes back;
        /// it is called after loading and after each move attempt.
        /// </summary>
        private void UpdateDatabaseFolderText()
        {
            string sPath = "";
            if( !m_bHasUnsavedChanges)
            {
                Peru.Uri dbUri = PoApp.Instance.GetDatabaseFolder(m_ImageProcessor);
                if( dbUri != null)
                    sPath = Pathes.UriToNativePath(dbUri);
            }

            databaseFolderTextBox.Text = sPath;
        }

        private void StoreSettings()
        {
            MainWindow.Instance.StoreBool(Globals.REG_USEORIGINALFILEDATE, originaldate.IsChecked);
            MainWindow.Instance.StoreBool(Globals.REG_STOREMETADATA, savemetadata.IsChecked);
            // Unlike the StoreBool calls, this one converts an unchecked or indeterminate (null)
            // state to 0 explicitly.
            MainWindow.Instance.StoreInt(Globals.REG_USESYSTEMPRINTDIALOG, useSystemPrint.IsChecked == true ? 1 : 0);
            MainWindow.Instance.StoreBool(Globals.REG_INVERTMOUSEWHEEL, invertmousewheel.IsChecked);
            MainWindow.Instance.StoreBool(Globals.REG_SORTDIRECTION, listSortDirection.IsChecked);
            // Clamps to the slider range and truncates, so 95.7 is stored as 95 and a value above
            // Maximum is stored as Maximum.
            MainWindow.Instance.StoreInt(Globals.REG_JPEGQUALITY, (int)Math.Max(qualitySlider.Minimum, Math.Min(qualitySlider.Maximum, qualitySlider.Value)));
            MainWindow.Instance.StoreBool(Globals.REG_ADDSUBFOLDER, addSubfolder.IsChecked);
            MainWindow.Instance.StoreBool(Globals.REG_SHOW_SINGLEFEEDBACK, showSingleFeedback.IsChecked);
            
            // Guarded by the same feature check that hides the batch checkbox in LoadSettings.
            if (PoApp.Instance.Features.bAllowBatchProcessingOptimize)
                MainWindow.Instance.StoreBool(Globals.REG_SHOW_PROCESSINGFEEDBACK, showBatchProcessingFeedback.IsChecked);

            // Logged after storing, so the log reflects the new values.
            LogSettings();
        }

        private void OKButton_Click(object sender, EventArgs e)
        {
            // If the user declines the quality warning, the dialog stays open for editing.
            if (!CheckValues())
            {
                return;
            }
            m_bOk = true;
            Close();
        }

        private void HelpButton_Click(object sender, MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelp(Globals.HelpIDSettings);
        }

        private void AbortButton_Click(object sender, EventArgs e)
        {
            // Nothing is stored, but any database move already done in this dialog stays in
            // effect.
            m_bOk = false;
            Close();
        }

        private void OnBrowse_Click(object sender, EventArgs e)
        {
            // Uses the snapshot taken at open time; saving the image meanwhile does not unlock
            // this until the dialog is reopened.
            if( m_bHasUnsavedChanges)
            {
                // show messagebox that the database folder can't be changed if whe have
                // unsaved changes
                string sCaption =
                    Lang._("Photooptimizer.MoveDatabase.Information.Title", "Information");

                string sText =
                    Lang._("Photooptimizer.MoveDatabase.Error.UnsavedChanges", "Currently the database folder can't be changed. Please save the changes in the opened image.");

                new POMessagebox(sCaption, sText, POMessagebox.MessageImage.Information,
                             POMessagebox.MessageButton.OK, "").HandleShowModal();
                return;
            }

            FolderBrowserDialog fbd = new FolderBrowserDialog();
            Peru.Uri dbUri = PoApp.Instance.GetDatabaseFolder( m_ImageProcessor);
            // Preselects the current database folder when one is known.
            if (dbUri != null)
                fbd.SelectedPath = Peru.Pathes.UriToNativePath(dbUri);
            string sNewFolder = "";
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sNewFolder = fbd.SelectedPath;
                if (sNewFolder == null)
                    sNewFolder = "";
            }

            // Cancelling the picker or getting an empty path does nothing.
            if (sNewFolder.Length > 0)
            {
                HandleMoveDatabase(sNewFolder, false);
            }
        }

        private void OnResetClick(object sender, EventArgs e)
        {
            // The reset flag makes HandleMoveDatabase pass a null URI, so the path is ignored.
            HandleMoveDatabase("", true);
        }

        private void HandleMoveDatabase(string sPath, bool bResetToDefault)
        {
            string sProgressTitle = Lang._("Photooptimizer.MoveDatabase.progress.title", "Moving files...");
            string sProgressText = Lang._("Photooptimizer.MoveDatabase.progress.text", "Moving backup files to the new destination...");
            string sErrorDelOldFolder = Lang._("Photooptimizer.MoveDatabase.Error.DeleteOldDataBaseFolder", "An error occurred while deleting the old database.");
            
            // Starting value used when neither branch runs (no reset and an empty path); it falls
            // through to the generic error message.
            int iRes = -30;

            if (bResetToDefault)
            {
                iRes = PoApp.Instance.HandleChangeDatabaseFolder(m_ImageProcessor, bResetToDefault, null);
            }
            else if (sPath.Length > 0)
            {
                // A trailing separator is appended, e.g. "D:\Data" becomes "D:\Data\", before the
                // install-folder check and URI conversion.
                if (!sPath.EndsWith("\\"))
                    sPath += "\\";

                string installDir = Pathes.UriToNativePath(Peru.System.GetMainExecutableFile().ParentFolderURI);
                // A target inside the main executable's folder is refused without attempting a
                // move; -70 has no case of its own and gets the generic error text.
                if (common.isChildOf(sPath, installDir))
                {
                    iRes = -70;
                }
                else
                {
                    Peru.Uri dbUri = Pathes.NativePathToUri(sPath);
                    iRes = PoApp.Instance.HandleChangeDatabaseFolder(m_ImageProcessor, bResetToDefault, dbUri);
                }
            }

            string sCaption =
                    Lang._("Photooptimizer.MoveDatabase.Error.Title", "Error");

            // Only code 0 gets the information icon and caption; every other code keeps the
            // "Error" caption with a warning icon.
            POMessagebox.MessageImage image = iRes == 0 ? POMessagebox.MessageImage.Information : POMessagebox.MessageImage.Warning;

            string sMessage = "";
            switch (iRes)
            {
                case 0:
                    sCaption =
                    Lang._("Photooptimizer.MoveDatabase.Info.Title", "Information");

                    sMessage =
                    Lang._("Photooptimizer.MoveDatabase.Success", "The database was successfully moved to the selected folder.");
                    break;
                // The remaining cases turn PoApp result codes into user text.
                case -10:
                    sMessage =
                    Lang._("Photooptimizer.MoveDatabase.SameDir.Title", "The database is already in the selected folder.");
                    break;
                case -20:
                    sMessage =
                    Lang._("Photooptimizer.MoveDatabase.Error.NotEnoughSpace", "There is not enough free disk space for the database available at the selected destination.\n\nSpace required: %NEEDEDSPACE%.");
                    // Requires the database size plus 10% with integer division: a size of 500 MB
                    // shows 550 MB.
                    long iSize = PoApp.Instance.GetDataBaseSize(m_ImageProcessor);

                    sMessage = sMessage.Replace("%NEEDEDSPACE%", common.DataSizeToString(iSize + iSize/10));
                    break;
                case -50:
                    sMessage =
                    Lang._("Photooptimizer.MoveDatabase.Error.OtherInstanceIsRunning", "The database folder can't be changed while another photo optimizer instance is running.");
                    break;
                case -60:
                    sMessage =
                        Lang._("Photooptimizer.MoveDatabase.Error.UnsavedChanges", "Currently the database folder can't be changed. Please save the changes in the opened image.");
                    break;
                default:
                    sMessage =
                    Lang._("Photooptimizer.MoveDatabase.Error.ChangeDataBaseFolder", "An error occurred while moving the database. The application will continue to use the old database.");
                    break;

            }

            // Logged at error level for every outcome, success included.
            log.Error("HandleMoveDatabase:: " + iRes + " " + sMessage);

            new POMessagebox(sCaption, sMessage, image,
                        POMessagebox.MessageButton.OK, "").HandleShowModal();
            // Refreshes the displayed folder so it matches whatever location is now in effect.
            UpdateDatabaseFolderText();
        }
    }
}
