/*
 * Code-behind for a user control that only runs InitializeComponent in its constructor; all other
 * content comes from its XAML.
 */
using System.Windows;
using System.Windows.Controls;

using Photooptimizer.printing.classes;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;
using Photooptimizer.classes;

namespace Photooptimizer
{
    /// <summary>
    /// Interaction logic for Image8.xaml
    /// </summary>
    public partial class Image8 : UserControl
    {
      public Image8()
        {
            this.InitializeComponent();
        }
    }
}
