/*
 * Code-behind for a user control whose constructor only loads its XAML; it defines no other state
 * or behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Photooptimizer.classes;
using Photooptimizer.printing.classes;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Ash_Lang2.Interop;

namespace Photooptimizer
{
    /// <summary>
    /// Interaction logic for Image4.xaml
    /// </summary>
    public partial class Image4 : UserControl
    {
        public Image4()
        {
            this.InitializeComponent();
        }
    }
}
