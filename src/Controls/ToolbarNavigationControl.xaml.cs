using System.Windows.Controls;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// One of the toolbar editor's switch, up and down buttons.
  /// </summary>
  public partial class ToolbarNavigationControl : UserControl
  {
    public ToolbarNavigationControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The arrow shown on the button.
    /// </summary>
    public string Symbol
    {
      get { return symbolText.Text; }
      set { symbolText.Text = value; }
    }
  }
}
