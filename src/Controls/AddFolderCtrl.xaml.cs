using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// The "add folder" tile of the effects-folder dialog.
  /// </summary>
  public partial class AddFolderCtrl : UserControl
  {
    public AddFolderCtrl()
    {
      InitializeComponent();
      labelText.Text = Lang._("Photooptimizer.EffectFolder.AddFolder", "Add folder...");
    }
  }
}
