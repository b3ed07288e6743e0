/*
 * Drives the upload status page of the wizard: it starts the upload worker when the page is
 * entered, shows its progress, filename and preview images, and marks the shared wizard data as
 * aborted once the run ends. The worker's events arrive off the UI thread, so every UI change goes
 * through the Dispatcher. Preview images cross-fade: SetImage puts the new picture on an overlay
 * and starts a storyboard, and the storyboard's Completed handler moves it into the base image.
 * The UploadBackgroundWorker property must be set before OnEnter, because OnEnter starts that
 * worker directly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Photooptimizer.wizard.classes;
using Ash_Lang2.Interop;
using Photooptimizer.Dialogs;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Common;

using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Photooptimizer.wizard
{
    /// <summary>
    /// Interaction logic for StatusPage.xaml
    /// </summary>
    public partial class StatusPage : UserControl, Common.IWizardPage
    {
        /// <summary>
        /// Cross-fade storyboard taken from the page resources; it is reused for every new preview
        /// image.
        /// </summary>
        private Storyboard fadeAnimation = null;
        ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Shared wizard state: it holds IsAborted, the captions and messages, and the bottom-bar
        /// flag that the wizard window watches.
        /// </summary>
        WizardWindowData data = null;
        private UploadBackgroundWorker _uploadBackgroundWorker = null;

        public StatusPage(WizardWindowData data)
        {
            InitializeComponent();

            this.data = data;

            // The cast fails if the resource is missing or is not a Storyboard, so the XAML must
            // define "ImageFadeAnimation".
            fadeAnimation = (Storyboard)Resources["ImageFadeAnimation"];
            fadeAnimation.Completed += new EventHandler(fadeAnimation_Completed);

            ProgressStatusLabel.Content = "";
            // The progress indicator starts transparent; the Show and Hide storyboards animate it
            // in and out.
            ProgressIndicator.Opacity = 0;

        }

        public UploadBackgroundWorker UploadBackgroundWorker
        {
            get
            {
                return _uploadBackgroundWorker;
            }

            set
            {
                // Each assignment subscribes to the events of the new worker, so a worker assigned
                // twice would deliver each event twice.
                _uploadBackgroundWorker = value;
                _uploadBackgroundWorker.UpdateStatus += new Photooptimizer.wizard.classes.UploadBackgroundWorker.UpdateStatusEventHandler(_uploadBackgroundWorker_UpdateStatus);
                _uploadBackgroundWorker.UpdateImage += new Photooptimizer.wizard.classes.UploadBackgroundWorker.UpdateImageEventHandler(_uploadBackgroundWorker_UpdateImage);
                _uploadBackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_uploadBackgroundWorker_RunWorkerCompleted);
            }
        }

        /// <summary>
        /// Runs when the worker finishes. It always hides the progress indicator, reports any error
        /// in a modal box, and finally sets IsAborted to true, which lets CanLeavePage succeed and
        /// is the change that WizardWindow reacts to.
        /// </summary>
        void _uploadBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ShowProgress(false);

            // With no event args, the method returns before IsAborted is set, so the page stays
            // locked.
            if (e == null)
            {
                return;
            }

            if (e.Error != null)
            {
                log.Error(e.Error.ToString());
                new POMessagebox(Lang._("Photooptimizer.MoveDatabase.Error.Title", "Error"), e.Error.Message, POMessagebox.MessageImage.Error, POMessagebox.MessageButton.OK, "").HandleShowModal();
            }

            // The finish dialog appears only when the run neither failed nor was cancelled or aborted,
            // and only when data.Result is non-zero.
            if (e.Error == null && !e.Cancelled && !data.IsAborted)
            {
                if (data.Result != 0)
                {
                    string UploadFinishDialogCaption = data.UploadFinishedCaption;
                    string UploadFinishDialogMessage = data.UploadFinishedMessage;

                    // The bar is forced to full, because the last status report may have been
                    // below Maximum.
                    Progress.Value = Progress.Maximum;

                    POMessagebox dlg = new POMessagebox
                    (
                        UploadFinishDialogCaption,
                        UploadFinishDialogMessage,
                        POMessagebox.MessageImage.Information,
                        POMessagebox.MessageButton.OK,
                        ""
                    );
                    dlg.HandleShowModal();
                }
                else
                {
                    Progress.Value = Progress.Maximum;
                }
            }

            // This runs after success, error and cancel alike; it turns the flag into "run
            // finished" for the rest of the wizard.
            data.IsAborted = true;
        }

        public void OnEntered(bool nextPage)
        {
        }

        void _uploadBackgroundWorker_UpdateImage(object sender, ImageSource source)
        {
            SetImage(source);
        }

        /// <summary>
        /// Status reports from the worker. UploadingMessage is read on the worker's thread, and the
        /// UI is updated synchronously on the dispatcher.
        /// </summary>
        void _uploadBackgroundWorker_UpdateStatus(object sender, string message, double position, double maximum)
        {
            string UploadingString = data.UploadingMessage;

            this.Dispatcher.Invoke
            (
                (System.Action)(() =>
                {
                    CurrentFilenameLabelDescr.Content = UploadingString + " ";
                    CurrentFilenameLabel.Content = "\"" + message + "\"";

                    // The bar only moves forward: a report with a smaller position than the one
                    // shown leaves both the bar and the percentage text unchanged. For example,
                    // 512 of 2048 is formatted with "{0:0%}" as "25%".
                    if (position > Progress.Value)
                    {
                        Progress.Value = position;
                        ProgressStatusLabel.Content = string.Format("{0:0%}", position / maximum);
                    }
                    // Maximum is updated on every report, even when the position was not applied.
                    Progress.Maximum = maximum;
                }
            )
            );
        }

        /// <summary>
        /// When the fade ends, the faded-in image becomes the base image and the overlay becomes
        /// transparent again, ready for the next SetImage.
        /// </summary>
        void fadeAnimation_Completed(object sender, EventArgs e)
        {
            PreviewImage.Opacity = 1;
            PreviewImage.Source = PreviewImageFade.Source;
            PreviewImageFade.Opacity = 0;
        }

        /// <summary>
        /// Callable from any thread: it runs synchronously on the dispatcher, sets the overlay
        /// source and restarts the fade.
        /// </summary>
        public void SetImage(ImageSource image)
        {
            this.Dispatcher.Invoke
            (
                (System.Action)
                (
                    () =>
                    {
                        PreviewImageFade.Source = image;
                        this.BeginStoryboard(fadeAnimation);
                    }
                )
            );
        }

        #region IWizardPage Members

        public bool CanLeavePage(bool nextPage)
        {
            // The page can be left only after the run has completed or the abort button was
            // pressed, since both set IsAborted.
            return data.IsAborted;
        }

        /// <summary>
        /// Hides the navigation bar while uploading. RunWorkerAsync throws if the worker is already
        /// running, so entering the page again during an upload fails.
        /// </summary>
        public void OnEnter(bool nextPage)
        {
            data.IsBottombarVisible = false;
            ShowProgress(true);
            _uploadBackgroundWorker.RunWorkerAsync();
        }

        public void OnLeave(bool nextPage)
        {
            // Restores the navigation bar that OnEnter hid.
            data.IsBottombarVisible = true;
        }

        public IWizardPage Prev { get; set; }

        public IWizardPage Next { get; set; }

        #endregion

        private void AbortButton_Click(object sender, EventArgs e)
        {
            // Sets only the shared flag; the completion handler then skips the finish dialog and
            // CanLeavePage returns true.
            data.IsAborted = true;
        }

        /// <summary>
        /// Marshals the storyboard choice onto the UI thread, so it can be called from the worker's
        /// completion path or from any other thread.
        /// </summary>
        public void ShowProgress(bool bProgressVisible)
        {
            this.Dispatcher.Invoke
            (
                System.Windows.Threading.DispatcherPriority.Normal,
                (System.Action)
                (
                    () =>
                    {
                        handleProgressStoryboards(bProgressVisible);
                    }
                )
            );
        }

        private void handleProgressStoryboards(bool bProgressVisible)
        {
            if (bProgressVisible)
            {
                BeginStoryboard((Storyboard)Resources["ShowProgressIndicator"]);
            }
            else
            {
                BeginStoryboard((Storyboard)Resources["HideProgressIndicator"]);
            }
        }


        #region IWizardPage Members

        public string HelpTopic
        {
            get { return string.Empty; }
        }

        #endregion
    }
}
