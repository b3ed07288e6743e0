/*
 * Code-behind for the PrintPage user control: the constructor loads its XAML through
 * InitializeComponent, and each instance creates its own logger.
 */
using System.Windows;
using System.Windows.Controls;

using Photooptimizer.Controls;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace Photooptimizer.printing.classes
{
    /// <summary>
    /// Interaktionslogik für PrintPage.xaml
    /// </summary>
    public partial class PrintPage : UserControl
    {
        ILog m_log = LogfileManager.Instance.GetCurrentClassLogger();

        public PrintPage()
        {
            InitializeComponent();
        }
    }
}
