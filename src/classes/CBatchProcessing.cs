/*
 * Runs one main-window command over a set of image files. Init stores the command and its
 * parameter and classifies whether it may be batched; DoBatch then checks that no file is on
 * read-only media, asks the user to confirm, and starts a background worker. The worker loads,
 * processes and saves each file in turn, reports progress through BatchProcessingStatus before
 * each file, and finally raises BatchProcessingCompleted with the changed and renamed files, an
 * optimization feedback value and any save error. Init must run before DoBatch, because both the
 * confirmation text and the worker read the stored command.
 */
using System;
using System.Runtime.InteropServices;
using Photooptimizer.Interop.classes;
using Photooptimizer.Dialogs;
using Ash_Lang2.Interop;

using ash = Ash_Lang2.Interop;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;
using Uri = Peru.Uri;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace Photooptimizer.classes
{
    public class CBatchProcessing
    {
        /// <summary>
        /// Holds the command chosen in Init; DoBatch and the worker use it, and it stays 0 until
        /// Init runs.
        /// </summary>
        private MainCommands m_Command = 0;
        /// <summary>
        /// Extra argument used only for the effect commands, where it is passed to
        /// ImageEffect_Apply.
        /// </summary>
        private string m_sCommandParam = "";

        public CBatchProcessing()
        {

        }

        /// <summary>
        /// Returns 0 when the command may be batched, -1 when it lacks the batch-allowed prefix
        /// bits, and 1 when it is listed as not batchable or not listed at all. The command and
        /// parameter are stored in every case, and DoBatch does not consult this result itself.
        /// </summary>
        public int Init( MainCommands command, string sParam1)
        {
            m_Command = command;
            m_sCommandParam = sParam1;

            // A command that has all bits of Globals.ainetprefix set is accepted before the
            // batch-prefix test and the switch.
            if ((m_Command & (MainCommands)Globals.ainetprefix) == (MainCommands)Globals.ainetprefix)
                return 0;//no problem
            // All bits of Globals.batchallowedprefix must be set; a command missing any of them
            // gets -1, which differs from the 1 returned for commands refused by the switch.
            if (((m_Command) & (MainCommands)Globals.batchallowedprefix) != (MainCommands)Globals.batchallowedprefix)
                return -1;

            switch(m_Command)
            {
                //file commands
                case MainCommands.openfolder:
                case MainCommands.openfile:
                case MainCommands.exitprogram:
                case MainCommands.multiexport:
                case MainCommands.language:
                case MainCommands.addimagetoclipbord://not restricted, should not be possible anyway
                case MainCommands.autofunctions:
                case MainCommands.print:
                case MainCommands.effectsfolder:
                case MainCommands.email:
                case MainCommands.settings:
                //edit commands
                case MainCommands.revert:
                case MainCommands.undo:
                case MainCommands.redo:
                case MainCommands.usertoolsnone:
                case MainCommands.usertoolsedit:
                case MainCommands.usertoolsadd:
                case MainCommands.usertoolsdelete:
                //service commands
                case MainCommands.helpcontents:
                case MainCommands.helpabout:
                case MainCommands.showlog:
                case MainCommands.resetcounter:
                case MainCommands.deleteallbackups:
                //furthers
                case MainCommands.refresh:
                case MainCommands.ashwebupload:
                case MainCommands.delete:
                //file list and window commands
                case MainCommands.optimizeall:
                case MainCommands.remove_file:
                case MainCommands.selectall:
                case MainCommands.unselect:
                case MainCommands.arrangehorizontal:
                case MainCommands.arrangevertical:
                case MainCommands.window:
                case MainCommands.fullscreen:

                //the menuitem "Scan Image" is a special case! It should be allowed normally.
                case MainCommands.nofilter_scan:

                    return 0;//no problem

                    //Not allowed to batch this
                //file commands
                case MainCommands.filter_31:
                case MainCommands.filter_29_black:
                case MainCommands.filter_29_grey:
                case MainCommands.filter_29_white:
                case MainCommands.filter_30_black:
                case MainCommands.filter_30_grey:
                case MainCommands.filter_30_white:

                //view commands
                case MainCommands.nofilter_open:
                case MainCommands.nofilter_undo:
                case MainCommands.nofilter_redo:
                case MainCommands.nofilter_checktransparency:
                case MainCommands.nofilter_cropdialog:
                case MainCommands.nofilter_signature:
                case MainCommands.nofilter_blendwatermark:
                case MainCommands.nofilter_advsharpening:
                case MainCommands.nofilter_raw:
                case MainCommands.nofilter_pan:
                case MainCommands.nofilter_defaultcurves:
                case MainCommands.nofilter_zoomin:
                case MainCommands.nofilter_zoomout:
                case MainCommands.nofilter_zoomfit:
                case MainCommands.nofilter_zoom100:
                case MainCommands.nofilter_toggletools:
                case MainCommands.nofilter_togglemenu:
                case MainCommands.nofilter_togglethumbs:
                case MainCommands.nofilter_togglestatus:
                case MainCommands.nofilter_goforward:
                case MainCommands.nofilter_goback:
                case MainCommands.nofilter_fullscreen:
                case MainCommands.nofilter_filelist:

                //zoom factor
                case MainCommands.nofilter_zoom1_1:
                case MainCommands.nofilter_zoom1_2:
                case MainCommands.nofilter_zoom1_5:
                case MainCommands.nofilter_zoom2:
                case MainCommands.nofilter_zoom3:
                case MainCommands.nofilter_zoom4:
                //do not allow batch processing!
                    return 1;
            }
            //fall thru, default - no batching allowed
            return 1;
        }
        
        /// <summary>
        /// Carries the owning instance and the file list to the worker as the single argument of
        /// RunWorkerAsync.
        /// </summary>
        struct BatchProcessingInfo
        {
            public CBatchProcessing m_Instance;
            public Uri[] m_Uris;
        }
    
    
        /// <summary>
        /// Pairs the URI a file was loaded from with the different URI it was saved to.
        /// </summary>
        public struct RenamedInfo
        {
            public RenamedInfo(Uri _oldName, Uri _newName)
            {
                oldName = _oldName;
                newName = _newName;
            }
            public Uri oldName;
            public Uri newName;
        }
    
        /// <summary>
        /// Raised for each file before it is processed, with the file and the fraction
        /// counter/total; returning false cancels the rest of the batch. Example: with 4 files the
        /// values are 0.25, 0.5, 0.75 and 1.0, so 1.0 is reported before the last file is worked
        /// on.
        /// </summary>
        public delegate bool BatchProcessingStatusHandler(CBatchProcessing sender, Uri currentUri, double fProgress );
        public event BatchProcessingStatusHandler BatchProcessingStatus;

        /// <summary>
        /// Raised once when the worker ends, whether it finished, was cancelled, stopped on a save
        /// error or caught an exception. OptimizingFeedbackLevel is -1 for any command but
        /// autooptimize, and nErrorCode and sErrorMessage stay 0 and empty unless saving failed.
        /// </summary>
        public delegate void BatchProcessingCompletedHandler(CBatchProcessing sender, List<Uri> changedUris, List<RenamedInfo> renamedUris, int OptimizingFeedbackLevel, int nErrorCode, string sErrorMessage );
        public event BatchProcessingCompletedHandler BatchProcessingCompleted;

    
        private void worker_doBatchProcessing(object sender, DoWorkEventArgs e)
        {
            BatchProcessingInfo info = (BatchProcessingInfo)e.Argument;
            // Counts only autooptimize files whose DoAICOptimization result was negative; it
            // reduces the divisor in the finally block.
            int nError = 0;
            int nConsideredFiles = 0;
            // Sum of the non-negative DoAICOptimization results, averaged in the finally block.
            int nTotalDecreasedValue = 0;
            string sErrorMessage = "";
            int nErrorCode = 0;

            List<Uri> changedUris = new List<Uri>();
            List<RenamedInfo> renamedUris = new List<RenamedInfo>();

            try
            {
                // One-based position of the current file, so the first progress report is 1/Length
                // rather than 0.
                int counter = 1;

                foreach (Uri uri in info.m_Uris)
                {
                    //call progress
                    if ((BatchProcessingStatus != null) && !BatchProcessingStatus(info.m_Instance, uri, (double)counter / (double)info.m_Uris.Length))
                    {
                        // Returning inside the try still runs the finally block, so
                        // BatchProcessingCompleted is raised with the files done so far.
                        e.Cancel = true;
                        return;
                    }

                    // A file that yields a null processor is skipped without an error count, but
                    // it still counts in the progress total and in the averaging divisor.
                    using (PO_ImageProcessorObject imageProcessor = PoApp.Instance.POS_LoadEditImage(uri))
                    {
                        if (imageProcessor != null)
                        {
                            GC.Collect();
                            GC.WaitForPendingFinalizers();


                            // Three processing paths: autooptimize runs the automatic optimization
                            // and collects its result, the two effect commands apply the effect
                            // named by m_sCommandParam, and every other command is passed to
                            // DoCommand as its numeric value.
                            if (m_Command == MainCommands.autooptimize)
                            {
                                int nDecreasedValue = imageProcessor.DoAICOptimization();
                                if (nDecreasedValue < 0)
                                    nError++;
                                else
                                    nTotalDecreasedValue += nDecreasedValue;
                            }
                            else if ((m_Command == MainCommands.filter_pelmerel) || (m_Command == MainCommands.filter_user))
                            {
                                imageProcessor.ImageEffect_Apply(m_sCommandParam);
                            }
                            else
                            {
                                imageProcessor.DoCommand((ulong)m_Command);
                            }

                            // Saving
                            int nSavingErrorCode = 0;

                            // saveChanges returns the URI the file ended up at and sets
                            // nSavingErrorCode; a null or equal URI records the file as changed in
                            // place, a different one as renamed.
                            Uri newUri = imageProcessor.saveChanges(ref nSavingErrorCode);
                            //add file to list of changed files
                            if (newUri != null && !newUri.Equals(uri))
                            {
                                renamedUris.Add(new RenamedInfo(uri, newUri));
                            }
                            else
                            {
                                changedUris.Add(uri);
                            }

                            // The file is recorded as changed or renamed before this check; the
                            // first save error stops the loop and keeps only its code and a
                            // message naming that file.
                            if (nSavingErrorCode != 0)
                            {
                                nErrorCode = nSavingErrorCode;
                                sErrorMessage = Lang._("Photooptimizer.Mainwindow.SaveAsReadOnly.text", "The file '%NAME%' cannot be saved because it is on a read-only medium. \n\nPlease save to another location.");
                                sErrorMessage = sErrorMessage.Replace("%NAME%", uri.Filename);
                                break;
                            }
                        }
                    }

                    counter++;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the finally block still reports
                // completion with the partial lists.
                log.Exception(ex);
            }
            finally
            {
                // Example: 4 files, 1 failed optimization and a total of 12 give 12/3 = 4. Values
                // below 3, including 0 when no file succeeded, are raised to 3, and any command
                // other than autooptimize reports -1 instead.
                int nConsidered = info.m_Uris.Length - nError;
                int nValue = nConsidered > 0 ? nTotalDecreasedValue / nConsidered : 0;
                if (nValue < 3)
                    nValue = 3;
                if (m_Command != MainCommands.autooptimize)
                    nValue = -1;
                if (BatchProcessingCompleted != null)
                    BatchProcessingCompleted(info.m_Instance, changedUris, renamedUris, nValue , nErrorCode, sErrorMessage);
            }
        }
    
        /// <summary>
        /// Returns true once the worker has been started, not when processing ends, since results
        /// arrive through BatchProcessingCompleted; returns false when a file is on read-only
        /// media, when the user declines, or when an exception is caught.
        /// </summary>
        public bool DoBatch(Uri[] uris)
        {
            try
            {
                //Check readonly state of all
                foreach (Uri uri in uris)
                {
                    // A single read-only file aborts the whole batch with a message before the
                    // user is asked to confirm.
                    if (PoApp.Instance.IsFileOnReadOnlyMedium(uri))
                    {
                        string sMsg = Lang._("Photooptimizer.BatchProcessing.WriteProtectedFolder.Message", "The selected files are read-only and cannot be processed.");
                        POMessagebox msgboxReadOnly;
                        msgboxReadOnly = new POMessagebox(Lang._("Photooptimizer.BatchProcessing.WriteProtectedFolder.Caption", "Cannot proceed"), sMsg,  POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK);
                        msgboxReadOnly.HandleShowModal();
                        return false;
                    }
                }


                string sMessage = Lang._("Photooptimizer.BatchProcessing.ConfirmBatch.Message", "Apply '%PROCESSINGCOMMAND%' to your image selection?");
                string sText = Lang._("Photooptimizer.BatchProcessing.ConfirmBatch.Caption", "Confirm batch processing");


                // The command stored by Init appears in the question under its translated name in
                // place of %PROCESSINGCOMMAND%.
                string sCommand = Globals.GetCommandTranslation(m_Command);
                sMessage = sMessage.Replace("%PROCESSINGCOMMAND%", sCommand);

                POMessagebox msgbox = new POMessagebox(sText, sMessage, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.YesNo);
                // Declining here returns before file watchers are disabled or any worker is
                // created.
                if (!msgbox.HandleShowModal())
                    return false;//cancel

                //Disable File Watchers (Otherwise watchers are fired for each changed temporary image during a batch operation)
                MainWindow.Instance.DisableFileWatchers();

                // Guarantee that the program will not lock when an unhandled exception happens in background worker.
                Common.POBackgroundWorker worker = new Common.POBackgroundWorker(false);
                worker.DoWork += new DoWorkEventHandler(this.worker_doBatchProcessing);
                // The URI array is cloned so later changes the caller makes to its own array do
                // not reach the worker; Clone copies only the array, not the Uri objects.
                worker.RunWorkerAsync(new BatchProcessingInfo() { m_Instance = this, m_Uris = (Uri[])(uris.Clone()) });

                return true;
            }
            catch (Exception caughtException)
            {
                log.Exception(caughtException);
            }
            return false;
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
    }
}
