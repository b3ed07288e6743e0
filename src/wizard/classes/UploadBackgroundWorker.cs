/*
 * Base worker for wizard uploads: it keeps the shared WizardWindowData, supports cancellation, and
 * offers status and preview events that subclasses raise during their work.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Photooptimizer.wizard.classes
{
    public class UploadBackgroundWorker : BackgroundWorker
    {
        public delegate void UpdateStatusEventHandler(object sender, string message, double position, double maximum);
        public delegate void UpdateImageEventHandler(object sender, ImageSource source);

        protected WizardWindowData data;

        public event UpdateStatusEventHandler UpdateStatus;
        public event UpdateImageEventHandler UpdateImage;

        public UploadBackgroundWorker(WizardWindowData data)
        {
            this.data = data;
            data.PropertyChanged += data_PropertyChanged;
            WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Cancels only when IsAborted is set to true after this worker subscribed in its
        /// constructor; a value already true at construction does not trigger it.
        /// </summary>
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WizardWindowData.IsAbortedPropertyName && data.IsAborted)
                CancelAsync();
        }

        /// <summary>
        /// Handlers run synchronously on whichever thread calls this, e.g. the worker thread when
        /// called from DoWork.
        /// </summary>
        protected void fireUpdateStatus(string message, double position, double maximum)
        {
            if (UpdateStatus != null)
                UpdateStatus(this, message, position, maximum);
        }
        protected void fireUpdateImage(ImageSource source)
        {
            if (UpdateImage != null)
                UpdateImage(this, source);
        }
    }
}
