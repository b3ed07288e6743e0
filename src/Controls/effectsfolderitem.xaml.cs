/*
 * Control that shows a folder path with open and delete buttons, bound to its own
 * EffectsFolderItemData instance. The data object raises PropertyChanged for Path and
 * DeleteButtonVisibility so the XAML bindings follow changes. The open button hands the path to
 * the shell.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Photooptimizer.Controls
{
  /// <summary>
  /// Interaktionslogik für EffectsFolderItem.xaml
  /// </summary>
  public partial class EffectsFolderItem : UserControl
  {
    // Raised by the delete button with the item's Data as parameter; the dialog's list handles it.
    public static readonly RoutedCommand ItemDeleteClicked = new RoutedCommand("ItemDeleteClicked", typeof(EffectsFolderItem));

    /// <summary>
    /// The setter is private and the constructor creates the instance once, so callers change Path
    /// on this object rather than replacing it.
    /// </summary>
    public EffectsFolderItemData Data
    {
      get;
      private set;
    }


    public EffectsFolderItem()
    {
      InitializeComponent();
      this.Data = new EffectsFolderItemData();
      this.DataContext = Data;
      // The data class defaults this to Hidden, so the constructor turns the delete button on for
      // every item.
      this.Data.DeleteButtonVisibility = Visibility.Visible;
    }

    private void OnDeleteFolderButtonClick(object sender, EventArgs e)
    {
    }

    private void OnOpenFolderButtonClick(object sender, EventArgs e)
    {
      // Process.Start with a folder path lets the shell open that folder; an empty or missing path
      // makes the call throw.
      Process.Start(Data.Path);
    }



    public class EffectsFolderItemData : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;


      string m_sPath;
      public string Path
      {
        get { return this.m_sPath; }
        set
        {
          this.m_sPath = value;
          firePropertyChanged("Path");
        }
      }


      /// <summary>
      /// Hidden until set; EffectsFolderItem's constructor overrides it to Visible.
      /// </summary>
      Visibility m_DeleteButtonVisibility= Visibility.Hidden;
      public Visibility DeleteButtonVisibility
      {
        get { return this.m_DeleteButtonVisibility; }
        set
        {
          this.m_DeleteButtonVisibility = value;
          firePropertyChanged("DeleteButtonVisibility");
        }
      }

      private void firePropertyChanged(string sName)
      {
        // With no subscribers there is nothing to notify, so the null check skips the call.
        if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(sName));
      }
    }
  }
}
