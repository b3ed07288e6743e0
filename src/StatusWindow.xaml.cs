/*
 * A progress window for a running batch. Callers on any thread can set the current file name, the
 * progress value and its maximum, and can push preview images; each call is marshalled onto the UI
 * thread with Dispatcher.Invoke. A new image cross-fades in through a storyboard taken from the
 * window resources.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Photooptimizer
{    
    public partial class StatusWindow : System.Windows.Window
    {
        Storyboard fadeAnimation;

        public event EventHandler AbortClick;

        public StatusWindow()
        {
            InitializeComponent();
            // A storyboard under this key must exist in the XAML resources, or construction fails.
            fadeAnimation = (Storyboard)this.Resources["ImageFadeAnimation"];
            fadeAnimation.Completed += fadeAnimation_Completed;
        }

        /// <summary>
        /// When the fade ends, the faded-in image becomes the base image at full opacity and the
        /// overlay goes back to transparent, ready for the next SetImage.
        /// </summary>
        void fadeAnimation_Completed(object sender, EventArgs e)
        {
            this.PreviewImage.Opacity = 1.0f;
            this.PreviewImage.Source = this.PreviewImageFade.Source;
            this.PreviewImageFade.Opacity = 0.0f;
        }

        public void SetImage(ImageSource image)
        {
            Dispatcher.Invoke(
                new Action(
                    () => 
                    {
                        this.PreviewImageFade.Source = image;
                        this.BeginStoryboard(fadeAnimation);
                    }
                )
            );
        }

        public string CurrentFilename
        {
            set { this.Dispatcher.Invoke(new Action(() => { this.CurrentFilenameLabel.Content = value; })); }
        }

        public double Position
        {
            set { this.Dispatcher.Invoke(new Action(() => { this.Progress.Value = value; })); }
        }

        public double MaxPosition
        {
            set { this.Dispatcher.Invoke(new Action(() => { this.Progress.Maximum = value; })); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The button is disabled after AbortClick is raised, so abort is requested only once.
            // If no handler is attached, the button stays enabled.
            if (AbortClick != null)
            {
                AbortClick(this, EventArgs.Empty);
                ((System.Windows.Controls.Button)sender).IsEnabled = false;
            }
        }
    }
}
