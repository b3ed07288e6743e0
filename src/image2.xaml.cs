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
    /// Interaction logic for Image2.xaml
    /// </summary>
    public partial class Image2 : UserControl
    {
    
        public Image2()
        {
            this.InitializeComponent();
        }
    }
}
