/*
 * A navigation bar for wizard pages. The user control turns clicks on its previous, next, cancel
 * and help buttons into its own events, and through INavigationControl it lets the host wizard
 * show, hide, enable or relabel those buttons. The help topic passed to the constructor is stored
 * in OwnHelpTopic and sent with each help click.
 */
using Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Photooptimizer
{
    public partial class NavigationControl : System.Windows.Controls.UserControl, INavigationControl
    {
        public NavigationControl(string sHelpTopic)
        {
            InitializeComponent();
            this.OwnHelpTopic = sHelpTopic;
        }

        #region property
        public event RoutedEventHandler AbortClick;
        /// <summary>
        /// The getter returns an empty string whatever caption the setter put on the button, so the
        /// caption cannot be read back through this property.
        /// </summary>
        public string NextButtonText
        {
            get { return ""; }
            set { this.NextButton.Content = value; }
        }
        public event RoutedEventHandler NextClick;
        public event RoutedEventHandler PrevClick;
        #endregion

        #region event handling
        private void CancelButton_Click(object sender, EventArgs e)
        {
            // The event is raised only when a handler is attached, and the event args are null, so
            // handlers must not read them.
            if (AbortClick != null)
            {
                AbortClick(this, null);
            }
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (NextClick != null)
            {
                NextClick(this, null);
            }
        }

        private void PreviousButton_Click(object sender, EventArgs e)
        {
            if (PrevClick != null)
            {
                PrevClick(this, null);
            }
        }

        public event Common.Wizard.Delegates.HelpClickHandler HelpClick;

        /// <summary>
        /// The help icon responds to a mouse button event, not a Click. It sends OwnHelpTopic, not
        /// HelpTopic, to handlers.
        /// </summary>
        private void HelpButton_Click(object sender, MouseButtonEventArgs e)
        {
            if (HelpClick != null)
                HelpClick(this, OwnHelpTopic);
        }
        #endregion

        #region INavigationControl implementation
        public bool PreviousButtonVisible
        {
            // Collapsed, not Hidden, so a hidden button takes up no layout space.
            set { this.PrevButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool AbortButtonVisible
        {
            set { this.CancelButton.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool PreviousButtonEnabled { get { return this.PrevButton.IsEnabled; } set { this.PrevButton.IsEnabled = value; } }

        public string PreviousButtonText
        {
            get { return "";  }
            set { this.PrevButton.Content = value; }
        }

        /// <summary>
        /// This value is only stored. The control's own help clicks report OwnHelpTopic instead.
        /// </summary>
        public string HelpTopic { get; set; }
        
        public string OwnHelpTopic { get; set;  }
        
        public bool NextButtonEnabled { get { return this.NextButton.IsEnabled; } set { this.NextButton.IsEnabled = value; } }

        public bool HelpButtonEnabled { get { return this.HelpIcon.IsEnabled; } set { this.HelpIcon.IsEnabled = value; } }

        /// <summary>
        /// Always reports enabled and ignores assignments, so the cancel button's enabled state
        /// cannot be changed through the interface.
        /// </summary>
        public bool AbortButtonEnabled { get { return true; } set {} }

        public void NextButtonToCenter()
        {
            NextButton.HorizontalAlignment = HorizontalAlignment.Center;
        }
        
        /// <summary>
        /// Explicit interface implementation that forwards to the control's own WPF Visibility.
        /// </summary>
        Visibility INavigationControl.Visibility
        {
            get
            {
                return this.Visibility;
            }
            set
            {
                this.Visibility = value;
            }
        }
        #endregion
    }
}
