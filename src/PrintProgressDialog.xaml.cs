/*
 * Shows a topmost window that tracks printing; each SetProgress call writes a localized page
 * counter into the label, updates the progress bar and then calls the application's DoEvents
 * before returning.
 */
using System.Windows;
using Ash_Lang2.Interop;
using Common;

namespace Photooptimizer
{
    /// <summary>
    /// Interaction logic for PrintProgressDialog.xaml
    /// </summary>
    public partial class PrintProgressDialog : Photooptimizer.Dialogs.PoBaseWindow
    {
        public PrintProgressDialog()
        {
            this.InitializeComponent();
            this.Topmost = true;
            Init();
        }

        public void SetProgress(int current, int max)
        {
            string sMessage = Lang._("Photooptimizer.printing.classes.PrintProgressDialogData.StatusMessage", "Printing Page %current% of %maximum%").Replace("%current%", current.ToString()).Replace("%maximum%", max.ToString());
            statusLabel.Content = sMessage;
            // Maximum is set before Value so the new page number is not clamped to an older,
            // smaller maximum.
            progressBar.Maximum = max;
            progressBar.Value = current;
            ((AshApplication)Application.Current).DoEvents();
        }
    }
}
