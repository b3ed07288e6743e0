/*
 * A selectable tab entry that shows a title and a right-hand symbol, marks itself as selected on
 * request, and passes mouse clicks to the main window together with its assigned command. setValue
 * stores the title in the Title dependency property, which the label and symbol reach through
 * their DataContext, and stores the command in a plain field. The click handler reads that field,
 * so a command should be assigned before the tab is clicked.
 */
using Photooptimizer.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Photooptimizer.Controls {
	/// <summary>
	/// Interaction logic for TabMenuItem.xaml
	/// </summary>
	public partial class TabMenuItem : UserControl {
		#region fields

		private MainCommands m_MainCommand;

		// Using a DependencyProperty as the backing store for Title.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(TabMenuItem),
			new PropertyMetadata(null));
		#endregion

		#region construction
		/// <summary>
		/// Constructor.
		/// </summary>
		public TabMenuItem() {
			// One time initialisation.
			InitializeComponent();
			// Pointing both child controls at this control lets their XAML bindings read Title
			// without any extra wiring.
			label.DataContext = this;
			favorite.DataContext = this;
			selectionBox.Visibility = Visibility.Hidden;
			MouseDown += onMouseDown;
			MouseEnter += onMouseEnter;
		}
		public void SetRightSymbol(string symbol) {
			favorite.Content = symbol;
		}
		public void showSelectionBox(Boolean show) {
			// The box and both Tags are switched together, so the selected state is carried by
			// visibility and by the Tag text; hiding it resets the Tags to an empty string.
			if (show) {
				selectionBox.Visibility = Visibility.Visible;
				label.Tag = "selected";
				favorite.Tag = "selected";
			}
			else {
				selectionBox.Visibility = Visibility.Hidden;
				label.Tag = "";
				favorite.Tag = "";
			}
		}
		public void setValue(Ash_Lang2.Interop.TranslationObject title, MainCommands mainCommands) {
			Title = title;
			MainCommand = mainCommands;
		}
		#endregion

		#region eventhandler
		private void onMouseDown(object sender, MouseButtonEventArgs e) {
			// The handler is registered on this control's own MouseDown, so sender is this tab,
			// and the main window receives both the command and the tab that raised it.
			MainWindow.Instance.handleToolTabMenuItem(m_MainCommand, sender as TabMenuItem);
		}
		private void onMouseEnter(object sender, MouseEventArgs e) {
			
		}
		#endregion
		#region properties
		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		public object Title {
			get { return GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}
		/// <summary>
		/// This is a plain CLR property, so changing it raises no change notification and nothing
		/// bound to it updates.
		/// </summary>
		public MainCommands MainCommand {
			get { return m_MainCommand; }
			set { m_MainCommand = value; }
		}

		#endregion
	}
}
