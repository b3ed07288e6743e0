/*
 * A small toolbar button whose icon, hover icon, tooltip and enabled state all come from the
 * MainCommands value assigned to it, and which asks the main window to run that command on mouse
 * down. InitIcon runs in each constructor and again every time MainCommand is set, so the visuals
 * follow the current command. The Boolean constructor can build a copy that neither reacts to
 * clicks nor binds IsEnabled.
 */
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media.Animation;
using Photooptimizer.classes;
using Xceed.Wpf.Toolkit;

namespace Photooptimizer.Controls {
	/// <summary>
	/// Interaction logic for ToolBarMenuItemSmall.xaml
	/// </summary>
	public partial class ToolBarMenuItemSmall : UserControl {
		#region fields
		private MainCommands m_MainCommand;
		private bool m_bEnableEvents;
		#endregion

		#region construction

		public ToolBarMenuItemSmall() {
			m_bEnableEvents = true;
			InitializeComponent();
			InitIcon();
			MouseDown += UserControl_MouseDown;
		}
		public ToolBarMenuItemSmall(Boolean bEnableEvents) {
			m_bEnableEvents = bEnableEvents;	// to disable dialog events
			InitializeComponent();
			InitIcon();
			if (m_bEnableEvents) MouseDown += UserControl_MouseDown;
		}
		#endregion

		#region properties
		public MainCommands MainCommand {
			get { return m_MainCommand; }
			set {
				m_MainCommand = value;
				InitIcon();
			}
		}
		#endregion
		#region methods
		/// <summary>
		/// Image paths are built from the enum name, so a command named Save loads
		/// /Resources/menu_Save.png and /Resources/menu_Save_hover.png; INFO clears the icon and
		/// gets no tooltip.
		/// </summary>
		private void InitIcon() {
			if (m_MainCommand != MainCommands.INFO) {
				String strIconName = "/Resources/menu_" + m_MainCommand + ".png";
				icon.Source = new BitmapImage(new Uri(strIconName, UriKind.Relative));
				strIconName = "/Resources/menu_" + m_MainCommand + "_hover.png";
				hovericon.Source = new BitmapImage(new Uri(strIconName, UriKind.Relative));
				// MainWindow.Instance is not available at design time, so binding is skipped
				// there; none (the value while the constructor runs) has no binding.
				if (!DesignerProperties.GetIsInDesignMode(this) && m_bEnableEvents && m_MainCommand != MainCommands.none) {
					// Each new MainCommand calls SetBinding again, replacing the previous
					// IsEnabled binding with the one for the new command.
					SetBinding(UserControl.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
				}
			}
			else {
				icon.Source = null;
			}
			if (m_MainCommand != MainCommands.INFO) {
				ToolTip = Globals.GetMenuTranslationObject(m_MainCommand, this, FrameworkElement.ToolTipProperty);
			}
		}
		#endregion

		#region handler
		private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) {
			MainWindow.Instance.HandleMainCommands(m_MainCommand, true);
		}
		private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
			// A disabled button does not play the enter animation, but the leave animation always
			// runs.
			if (!IsEnabled) {
				return;
			}
			BeginStoryboard((Storyboard)this.Resources["MouseEnterStoryboard"]);
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
			BeginStoryboard((Storyboard)this.Resources["MouseLeaveStoryboard"]);
		}
		private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// Half opacity is the only visual sign that the button is disabled, and full opacity
			// is restored as soon as it is enabled again.
			if (IsEnabled) {
				Opacity = 1.0;
			}
			else {
				Opacity = 0.5;
			}

		}
		#endregion
	}
}
