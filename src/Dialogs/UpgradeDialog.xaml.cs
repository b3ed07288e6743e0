/*
 * Shows a modal prompt saying that a given command belongs to the pro version, and reports the
 * user's answer through DialogResult. The constructor fills the message from a localized template.
 * The more button starts the upgrade process and closes with false.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;

namespace Photooptimizer.Dialogs
{
	/// <summary>
	/// Interaction logic for UpgradeDialog.xaml
	/// </summary>
	public partial class UpgradeDialog : PoBaseWindow
	{
		public UpgradeDialog(MainCommands command)
		{
			InitializeComponent();
			Init();

			Owner = MainWindow.Instance;
			CenterOnParent(MainWindow.Instance);

			// The translated command name is used for the %COMMAND% placeholder in the template.
			string commandTranslation = Globals.GetCommandTranslation(command);
			String message = Lang._("Photooptimizer.UpgradeDialog.messageToPro", 
				   "You will find '%COMMAND%' and many other great features in %PROVERSION%");           
			message = message.Replace("%COMMAND%", commandTranslation);

			String versionName = common.GetProVersionName();
			message = message.Replace("%PROVERSION%", versionName);

			MessageTextBlock.Text = message;

		}

		private void OnYesButtonClick(object sender, EventArgs e)
		{
			DialogResult = true;
			Close();
		}

		private void OnMoreButtonClick(object sender, EventArgs e)
		{
			AshInetHelper.ExecuteAshInetProcessUpgrades();                        
			DialogResult = false;
			Close();            
		}


		private void closeImage_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Closing with the corner image counts as a yes only while the OK button is shown, and
			// as a no otherwise.
			if (OKButton.Visibility == Visibility.Visible)
			{
				DialogResult = true;
			}
			else
			{
				DialogResult = false;
			}
			Close();
		}
	}
}
