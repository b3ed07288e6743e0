/*
 * Start-screen control whose buttons forward to the main window's open-file and open-folder
 * commands, and whose sample link opens the sample folder. After Init binds IsEnabled to the main
 * window's start-screen binding, the enabled state drives visibility, so the control collapses
 * whenever that binding disables it.
 */
using Photooptimizer.classes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;
using System.ComponentModel;
using System.Windows.Media.Animation;
using Microsoft.Win32;

namespace Photooptimizer.Controls
{
  public partial class DragFilesHereCtrl : UserControl
  {
    public DragFilesHereCtrl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Calls InitializeComponent a second time and reads MainWindow.Instance, so it has to run
    /// after the main window exists; the design-mode check keeps the designer away from it.
    /// </summary>
    public void Init()
    {
      InitializeComponent();
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        this.SetBinding(IsEnabledProperty, MainWindow.Instance.GetStartScreenVisibilityBinding());
      }
    }

    private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      this.Visibility = this.IsEnabled == true ? Visibility.Visible : Visibility.Collapsed;
    }

    private void AddFileButton_Click(object sender, EventArgs e)
    {
      MainWindow.Instance.HandleMainCommands(MainCommands.openfile, false);
    }

    private void AddFolderButton_Click(object sender, EventArgs e)
    {
      MainWindow.Instance.HandleMainCommands(MainCommands.openfolder, false);
    }

    private void OpenSampleFolder_MouseUp(object sender, MouseButtonEventArgs e)
    {
      MainWindow.Instance.OpenSampleFolder();
    }

    /// <summary>
    /// Issues the same command as AddFileButton_Click.
    /// </summary>
    private void Button_AddImage_Click(object sender, EventArgs e)
    {
      MainWindow.Instance.HandleMainCommands(MainCommands.openfile, false);
    }
  }
}
