/*
 * Static helpers that forward feedback, legal-link and upgrade requests to Ash_Inet, each by
 * passing a fixed target key or menu item.
 */
using Common;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System;
using System.Windows;

namespace Photooptimizer.classes
{
    public static class AshInetHelper
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public static void ExecuteAshInetFeedbackFunction()
        {
            Ash_Inet.AshInetManager.OpenWebTargetInBrowser("feedback");
        }

        /// <summary>
        /// Only the Eula and Privacy link types are mapped to browser targets; any other value
        /// throws ArgumentException with no message.
        /// </summary>
        public static void OpenLegalLink(AboutDialog.LinkType type)
        {
            if (type == AboutDialog.LinkType.Eula)
            {
                Ash_Inet.AshInetManager.OpenWebTargetInBrowser("eula");
            }
            else if (type == AboutDialog.LinkType.Privacy)
            {
                Ash_Inet.AshInetManager.OpenWebTargetInBrowser("privacypolicy");
            }
            else
            {
                throw new ArgumentException();
            }
        }

        public static Ash_Inet.Ash_Inet2.AinetResult ExecuteAshInetProcessUpgrades()
        {
            // The Ash_Inet2 result is returned unchanged to the caller; the window handle comes
            // from the main window's AshInetInteropWindow.
            return Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(MainWindow.Instance.AshInetInteropWindow.EnsureHandle(), 10);
        }
    }
}
