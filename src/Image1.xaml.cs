/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer
{
    /// <summary>
    /// Interaktionslogik für Image1.xaml
    /// </summary>
    public partial class Image1 : UserControl
    {
        public Image1()
        {
            InitializeComponent();
        }


    }
}
