/*
 * A window that hosts a wizard control, owned by the main window. The wizard's Finish and Abort
 * clicks become the window's DialogResult. Changes to the shared wizard data drive navigation: the
 * bottom-bar flag shows or hides the wizard's navigation controls, and a change to IsAborted moves
 * to the next page or hides the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Photooptimizer.Dialogs;
using Photooptimizer.classes;
using Photooptimizer.wizard.classes;
using Common.Wizard.Interfaces;
using Common.Wizard.Delegates;
using Ash_Lang2.Interop;

namespace Photooptimizer.wizard
{
    /// <summary>
    /// Interaction-Logik für wizardwindow.xaml
    /// </summary>
    public partial class WizardWindow : PoBaseWindow
    {
        private WizardWindowData data = null;
        private IWizard wizard = null;

        public WizardWindow(IWizard wizard, WizardWindowData data)
        {
            InitializeComponent();

            // Setting the owner keeps the window tied to the main window.
            this.Owner = MainWindow.Instance;

            wizardContent.Content = wizard;
            this.wizard = wizard;

            Init();

            wizard.FinishClick += new RoutedEventHandler(wizard_FinishClick);
            wizard.AbortClick += new AbortClickHandler(wizard_AbortClick);

            this.data = data;
            // Subscribed after the data field is assigned, because the handler reads this.data.
            data.PropertyChanged += new PropertyChangedEventHandler(data_PropertyChanged);
        }

        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WizardWindowData.IsBottombarVisiblePropertyName)
            {
                if (data.IsBottombarVisible)
                {
                    wizard.ShowNavigationControl(true);
                }
                else
                {
                    wizard.HideNavigationControl(true);
                }
            }

            // Any change to IsAborted advances to the next page if there is one, whatever its new
            // value; only on the last page does a true value hide the window.
            if (e.PropertyName == WizardWindowData.IsAbortedPropertyName)
            {
                if (wizard.CurrentPage.Next != null)
                {
                    wizard.NextPage();
                }
                else if (data.IsAborted)
                {
                    Hide();
                }
            }
        }

        void wizard_FinishClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }

        void wizard_AbortClick(object sender, Common.IWizardPage currentPage)
        {
            DialogResult = false;
        }

        private void ImageButton_Click(object sender, EventArgs e)
        {
            DialogResult = false;
        }
    }
}
