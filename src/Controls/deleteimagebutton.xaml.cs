/*
 * A user control that shows an icon for a main command and, on mouse down, asks the main window to
 * remove the file of the PreviewItem it is bound to. Setting MainCommand reloads the normal and
 * hover icons from resources named after the command. When events are enabled and the designer is
 * not running, it also binds IsEnabled to the main window's binding for that command, and it sets
 * a translated tooltip. Hover storyboards run only while the control is enabled, and disabling it
 * halves its opacity.
 */
using Photooptimizer.classes;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// Interaktionslogik für DeleteImageButton.xaml
  /// </summary>
  public partial class DeleteImageButton : UserControl
  {
    private MainCommands m_MainCommand;
    /// <summary>
    /// Gates both the MouseDown handler and the IsEnabled binding in InitIcon; the parameterless
    /// constructor sets it to true.
    /// </summary>
    private bool m_bEnableEvents = false;
    public DeleteImageButton()
    {
      this.m_bEnableEvents = true;
      this.InitializeComponent();
      InitIcon();

      this.MouseDown += UserControl_MouseDown;
    }


    /// <summary>
    /// Passing false gives a display-only button with no click handling and no IsEnabled binding,
    /// so the command's state does not enable or disable it.
    /// </summary>
    public DeleteImageButton(bool bEnableEvents)
    {
      this.m_bEnableEvents = bEnableEvents;
      this.InitializeComponent();
      InitIcon();
      if(m_bEnableEvents == true)
        this.MouseDown += UserControl_MouseDown;
    }

    public MainCommands MainCommand
    {
      get { return m_MainCommand; }
      set 
      { 
        m_MainCommand = value;
        InitIcon();
      }
    }

    void InitIcon()
    {
      if (this.m_MainCommand != MainCommands.none)
      {
        // For example, MainCommands.openfile gives "/Resources/menu_openfile.png" here and
        // "/Resources/menu_openfile_hover.png" for the hover icon.
        string uristring = "/Resources/menu_" + this.m_MainCommand.ToString() + ".png";
        this.icon.Source = new BitmapImage(new Uri(uristring, UriKind.Relative));
        uristring = "/Resources/menu_" + this.m_MainCommand.ToString() + "_hover.png";
        this.hovericon.Source = new BitmapImage(new Uri(uristring, UriKind.Relative));
        // The design-mode check keeps the designer from reaching MainWindow.Instance.
        if (!DesignerProperties.GetIsInDesignMode(this) && m_bEnableEvents == true)
        {
          this.SetBinding(UserControl.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(m_MainCommand));
        }
      }
      else
      {
        // Only the normal icon is cleared; the hover icon keeps whatever source it had before.
        this.icon.Source= null;
      }
      if(m_MainCommand != MainCommands.none)
        this.ToolTip = Globals.GetMenuTranslationObject(m_MainCommand, this, UserControl.ToolTipProperty);
    }

    #region Events
    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // The removed file comes from the sender's DataContext, so the click does nothing unless the
      // sender is this control type and its context is a PreviewItem.
      DeleteImageButton button = sender as DeleteImageButton;
      if (button == null) return;
      PreviewItem item = button.DataContext as PreviewItem;
      if (item == null) return;
      MainWindow.Instance.HandleRemoveFile(item.uri);
    }
    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      // No hover animation starts while disabled, but the leave storyboard always runs, so a hover
      // begun before disabling is still reversed.
      if (!IsEnabled)
        return;
      BeginStoryboard((Storyboard)Resources["MouseEnterStoryboard"]);
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboard"]);
    }

    private void UserControl_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (IsEnabled)
        Opacity = 1.0;
      else
        Opacity = 0.5;
    }
    #endregion
  }
}
