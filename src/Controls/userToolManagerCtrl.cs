/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent, which builds
 * the element tree from the XAML half of this partial class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using Photooptimizer.Interop;
using Peru;

namespace Photooptimizer.Controls
{
	/// <summary>
	/// Interaction logic for userToolManagerCtrl.xaml
	/// </summary>
	public partial class userToolManagerCtrl : UserControl
	{
		public userToolManagerCtrl()
		{
			this.InitializeComponent();
		}
	}
}
