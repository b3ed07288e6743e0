using System.Windows;
using System.Windows.Controls;
using Photooptimizer.classes;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// The file list's thumbnail-size slider. The size is kept in the main window (which the list items read) and in
  /// REG_FILELISTSCALE.
  /// </summary>
  public partial class FileListSlider : UserControl
  {
    private IFileListBox m_FilesListBox;

    public FileListSlider()
    {
      InitializeComponent();
    }

    public void Init(IFileListBox filesListBox)
    {
      slider.Value = MainWindow.Instance.LoadInt(Globals.REG_FILELISTSCALE, (int)MainWindow.Instance.GetFileListItemScaleValue());
      m_FilesListBox = filesListBox;
      UpdateItemSizes();
    }

    private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // Nothing is stored or resized until Init has set the stored value.
      if (m_FilesListBox == null)
        return;
      MainWindow.Instance.StoreInt(Globals.REG_FILELISTSCALE, (int)slider.Value);
      UpdateItemSizes();
    }

    private void UpdateItemSizes()
    {
      MainWindow.Instance.SetFileListItemScaleValue(slider.Value);
      m_FilesListBox.HandleUpdateItemSizes();
    }
  }
}
