/*
 * Toggle button with three image dependency properties for the normal, hover and checked states,
 * which a template or style can bind to; the button itself never reads them. OnToggle is
 * overridden empty, so a click does not flip IsChecked, and the checked state changes only when it
 * is set from code or a binding. The constructor gives the button a hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Photooptimizer.classes;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace Photooptimizer.Controls
{
  public class ListToggleButton : ToggleButton
  {
    /// <summary>
    /// Each of the three icon properties defaults to null.
    /// </summary>
    public static readonly DependencyProperty NormalIconProperty =
      DependencyProperty.Register("NormalIcon", typeof(ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

    public static readonly DependencyProperty HoverIconProperty =
      DependencyProperty.Register("HoverIcon", typeof(ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

    public static readonly DependencyProperty CheckedIconProperty =
      DependencyProperty.Register("CheckedIcon", typeof(ImageSource), typeof(ListToggleButton), new PropertyMetadata(null));

    public ListToggleButton()
    {
      Cursor = Cursors.Hand;
    }

    /// <summary>
    /// The base ToggleButton flips IsChecked here; with an empty override Click still fires, but
    /// the checked state stays under outside control.
    /// </summary>
    protected override void OnToggle()
    {
    }

    [Description("Gets or sets the normal icon of the button.")]
    [Category("Layout")]
    public ImageSource NormalIcon
    {
      get { return (ImageSource)GetValue(NormalIconProperty); }
      set { SetValue(NormalIconProperty, value); }
    }

    [Description("Gets or sets the hover icon of the button.")]
    [Category("Layout")]
    public ImageSource HoverIcon
    {
      get { return (ImageSource)GetValue(HoverIconProperty); }
      set { SetValue(HoverIconProperty, value); }
    }

    [Description("Gets or sets the checked icon of the button.")]
    [Category("Layout")]
    public ImageSource CheckedIcon
    {
      get { return (ImageSource)GetValue(CheckedIconProperty); }
      set { SetValue(CheckedIconProperty, value); }
    }
  }
}
