/*
 * Shows a modal pro-version prompt for one command, with the command's translated name as the
 * caption and a localized message, and reports the choice through DialogResult. Yes closes with
 * true. The more button starts the upgrade process and closes with false.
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
	/// Interaction logic for UpgradeDialogPro.xaml
	/// </summary>
	public partial class UpgradeDialogPro : PoBaseWindow
	{
		public UpgradeDialogPro(MainCommands command)
		{
			InitializeComponent();
			Init();

			Owner = MainWindow.Instance;
			CenterOnParent(MainWindow.Instance);
			
			string commandTranslation = Globals.GetCommandTranslation(command);
			String message = Lang._("Photooptimizer.UpgradeDialogPro.messageToPro",
				   "You will find '%COMMAND%' and many other great features in %PROVERSION%");

			// The caption shows only the translated command name. The message below it embeds the
			// same name in the template text.
			CaptionLabel.Content = commandTranslation;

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
			// The corner image confirms only while the OK button is visible and declines
			// otherwise.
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
