using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using Peru;
using Photooptimizer.Interop.classes;
using Photooptimizer.Controls;
using Photooptimizer.classes;

namespace Photooptimizer.ToolMenuPanels
{
	public interface IMenuItemMainSubPanel
	{
        /// <summary>
		///  wird beim Erzeugen der Instanz aufgerufen. Dies ist der spätmögliche Zeitpunkt
		///  der Initialisierung.
		/// </summary>
		int initPanel();
		/// <summary>
		/// Returns false when the panel cannot handle the command with these parameters.
		/// </summary>
		bool InitParams(MainCommands command, PO_CommandParamInfoObject ParamInfo, int nUserValue);
		/// <summary>
		/// Undoes the pending action; bUpdateImages asks for the images to be redrawn.
		/// </summary>
		void cancelAction(bool bDefault, bool bUpdateImages);
		/// <summary>
		/// Called after InitParams, once setup is complete.
		/// </summary>
		void endInit();
	}
}
