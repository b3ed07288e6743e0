/*
 * Image switch whose icon comes from the ImageSource dependency property and whose selection state
 * is exposed through INotifyPropertyChanged. The control is its own DataContext, so its XAML binds
 * directly to Selected and SelectedOpacity, and setting Selected raises change notifications for
 * both. Hover storyboards run only while the control is enabled.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Common;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// Interaktionslogik für RotationSwitch.xaml
  /// </summary>
  public partial class RotationSwitch : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Registered under the name "ImageSource". The callback copies each new value into iconImage,
    /// including values from bindings or styles that never go through the CLR setter.
    /// </summary>
    public static readonly DependencyProperty SourceProperty =
      DependencyProperty.Register("ImageSource", typeof(BitmapSource), typeof(RotationSwitch), new PropertyMetadata(null, new PropertyChangedCallback(OnImageSourceChanged)));

    public static void OnImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      RotationSwitch switchcontrol = (RotationSwitch)d;
      switchcontrol.iconImage.Source = e.NewValue as BitmapSource;
    }
    protected bool m_bSelected;
    protected BitmapSource m_ImageObject;
    public RotationSwitch()
    {
      this.m_bSelected = false;
       InitializeComponent();
      this.DataContext = this;
    }

    private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Maps the selection to 0 or 1 so a selection overlay can bind its Opacity to it directly.
    /// </summary>
    public double SelectedOpacity
    {
      get
      {
        if (!m_bSelected) 
          return 0.0;
        return 1.0;
      }
    }

    public bool Selected
    {
      get { return m_bSelected; }
      set 
      { 
        // Both notifications fire even when the value does not change.
        m_bSelected = value;
        if(PropertyChanged != null)
        {
          PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
          PropertyChanged(this, new PropertyChangedEventArgs("SelectedOpacity"));
        } 
      }
    }
    /// <summary>
    /// Reads and writes the dependency property, so assigning here updates the shown icon.
    /// </summary>
    public BitmapSource ImageSource
    {
      get { return (BitmapSource)GetValue(SourceProperty); }
      set { m_ImageObject = value; SetValue(SourceProperty, value); }
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!IsEnabled)
        return;
      BeginStoryboard((Storyboard)Resources["MouseEnterStoryboard"]);
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      // Runs even while disabled, so a hover animation started before disabling is still reversed.
      BeginStoryboard((Storyboard)Resources["MouseLeaveStoryboard"]);
    }
    public event PropertyChangedEventHandler PropertyChanged;
  }
}
