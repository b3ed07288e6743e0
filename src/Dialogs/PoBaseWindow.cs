/*
 * Base window for the dialogs, built on ChromelessWindow, that opens each one centred on its
 * owner.
 */
using Common;
using System.Windows;
using System.Windows.Forms;

namespace Photooptimizer.Dialogs
{
    public class PoBaseWindow : ChromelessWindow
    {
        public PoBaseWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        ~PoBaseWindow()
        {

        }
    }
}
