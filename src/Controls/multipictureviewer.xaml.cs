/*
 * Thumbnail list that shows bitmap and URI pairs as MultiPreviewItem entries in an observable
 * collection bound to the list box. Three background workers feed it: one fills the list from
 * scratch, one replaces every item's image and URI in place, and one replaces a single item. Each
 * starter cancels running workers, copies its input into a struct and starts its worker. The
 * worker pushes changes to the UI thread through Dispatcher.Invoke, where the cancel flag is
 * checked before the collection is touched. When a worker completes, the main window is asked to
 * update its enabled state and all three worker fields are cleared.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.classes;
using Peru;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Common;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Uri = Peru.Uri;


namespace Photooptimizer.Controls
{
  /// <summary>
  /// Interaktionslogik für MultipictureViewer.xaml
  /// </summary>
  public partial class MultipictureViewer : UserControl
  {
    static private readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

    /// <summary>
    /// Changed only inside Dispatcher.Invoke callbacks or on the UI thread, while the workers read
    /// its Count from their own threads.
    /// </summary>
    ObservableCollection<MultiPreviewItem> m_multiPicItems = new ObservableCollection<MultiPreviewItem>();
    /// <summary>
    /// Holds array copies made with ToArray, so later edits to the caller's lists do not reach a
    /// running worker.
    /// </summary>
    struct ThreadInfoStruct
    {
      public BitmapSource[] m_Bitmaps;
      public Uri[] m_Uris;
    }
    BackgroundWorker m_MultiListFillWorker;
    BackgroundWorker m_MultiListRefreshWorker;

    struct ThreadSigleInfoStruct
    {
      public int m_nId;
      public BitmapSource m_Bitmap;
      public Uri m_Uri;
    }
    BackgroundWorker m_SingleItemRefreshWorker;
    public MultipictureViewer()
    {
      InitializeComponent();
      this.multiPictureViewerListBox.ItemsSource = m_multiPicItems;
    }

    public void ClearAll()
    {
      m_multiPicItems.Clear();
    }
    public int Count()
    {
      return m_multiPicItems.Count;
    }
    public void CancelThreads()
    {
      if (m_MultiListFillWorker != null)
      {
        m_MultiListFillWorker.CancelAsync();
      }
      if (m_MultiListRefreshWorker != null)
      {
        m_MultiListRefreshWorker.CancelAsync();
      }
      if (m_SingleItemRefreshWorker != null)
      {
        m_SingleItemRefreshWorker.CancelAsync();
      }
    }
    /// <summary>
    /// nId indexes the current items; an id outside 0 to Count-1 is dropped by the worker without
    /// any change.
    /// </summary>
    public void refreshSingleBitmap(int nId, BitmapSource bitmap, Uri uri)
    {
      this.CancelThreads();

      m_SingleItemRefreshWorker = new POBackgroundWorker(false);
      m_SingleItemRefreshWorker.DoWork += new DoWorkEventHandler(RefreshSingleItemThread);
      m_SingleItemRefreshWorker.WorkerSupportsCancellation = true;
      ThreadSigleInfoStruct tis = new ThreadSigleInfoStruct();
      tis.m_nId = nId;
      tis.m_Bitmap = bitmap.Clone();
      tis.m_Uri = uri;
      m_SingleItemRefreshWorker.RunWorkerAsync(tis);
      m_SingleItemRefreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_MultiListWorkers_RunWorkerCompleted);

    }

    public void refreshMultipictureBitmaps(List<BitmapSource> bitmaps, List<Uri> uris)
    {
      this.CancelThreads();
      m_MultiListRefreshWorker = new POBackgroundWorker(false);
      m_MultiListRefreshWorker.DoWork += new DoWorkEventHandler(RefreshMultiFileListThread);
      m_MultiListRefreshWorker.WorkerSupportsCancellation = true;
      ThreadInfoStruct tis = new ThreadInfoStruct();
      tis.m_Bitmaps = bitmaps.ToArray();
      tis.m_Uris = uris.ToArray();
      m_MultiListRefreshWorker.RunWorkerAsync(tis);
      m_MultiListRefreshWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_MultiListWorkers_RunWorkerCompleted);
    }

    private void FillMultiFileListThread(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker)sender;
      ThreadInfoStruct tis = (ThreadInfoStruct)e.Argument;

      // Runs over the shorter of the two arrays, so surplus entries are ignored; 5 bitmaps with 3
      // URIs add 3 items.
      for (int count = 0; count < Math.Min(tis.m_Bitmaps.Length, tis.m_Uris.Length); count++)
      {

        // Each item is built on the worker thread, and only the Add runs on the UI thread; Invoke
        // waits for each add, so items arrive in input order.
        MultiPreviewItem item = new MultiPreviewItem(tis.m_Bitmaps[count]);
        item.imageUri = tis.m_Uris[count];
        this.multiPictureViewerListBox.Dispatcher.Invoke(
          DispatcherPriority.Normal,
          new Action(
            () =>
            {
              // Cancellation is checked only inside the UI callback, so after a cancel the loop
              // keeps going but every remaining add is skipped.
              if (worker.CancellationPending == true)
              {
                return;
              }
              this.m_multiPicItems.Add(item);
            }));
      }
    }
    private void RefreshMultiFileListThread(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker)sender;
      ThreadInfoStruct tis = (ThreadInfoStruct)e.Argument;

      // An in-place refresh needs exactly one bitmap and one URI per existing item; 4 items with 5
      // bitmaps cancels and leaves the list unchanged.
      if (tis.m_Bitmaps.Length != m_multiPicItems.Count || tis.m_Uris.Length != m_multiPicItems.Count)
      {
        worker.CancelAsync();
        return;
      }

      int count = 0;
      while (count < m_multiPicItems.Count)
      {

        this.multiPictureViewerListBox.Dispatcher.Invoke(
          DispatcherPriority.Normal,
          new Action(
            () =>
            {
              if (worker.CancellationPending == true)
              {
                return;
              }
              // count is captured by the lambda, but Invoke is synchronous, so count++ runs only
              // after this callback has used the current index.
              m_multiPicItems[count].imageObject = tis.m_Bitmaps[count];
              m_multiPicItems[count].imageUri=tis.m_Uris[count];
            }));
        count++;
      }
    }

    private void RefreshSingleItemThread(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker)sender;
      ThreadSigleInfoStruct tis = (ThreadSigleInfoStruct)e.Argument;

      // Checked on the worker thread against the item count at that moment; valid ids run from 0
      // to Count-1.
      if (tis.m_nId < 0 || tis.m_nId >= m_multiPicItems.Count)
      {
        worker.CancelAsync();
        return;
      }

      this.multiPictureViewerListBox.Dispatcher.Invoke(
        DispatcherPriority.Normal,
        new Action(
          () =>
          {
            if (worker.CancellationPending == true)
            {
              return;
            }
            m_multiPicItems[tis.m_nId].imageObject = tis.m_Bitmap;
            m_multiPicItems[tis.m_nId].imageUri = tis.m_Uri;
          }));
    }

    /// <summary>
    /// Compares only counts, not contents, so a new list of the same size is ignored here;
    /// replacing images in place is done by refreshMultipictureBitmaps.
    /// </summary>
    public void setMultipictureBitmaps(List<BitmapSource> bitmaps, List<Uri> uris)
    {
      if(m_multiPicItems.Count == bitmaps.Count)
      {
        return;
      }
      this.CancelThreads();
      // Clearing on the UI thread before the worker starts means the fill always begins from an
      // empty list.
      m_multiPicItems.Clear();

      if (m_MultiListFillWorker != null)
      {
        m_MultiListFillWorker.CancelAsync();
      }
      m_MultiListFillWorker = new POBackgroundWorker(false);
      m_MultiListFillWorker.DoWork += new DoWorkEventHandler(FillMultiFileListThread);
      m_MultiListFillWorker.WorkerSupportsCancellation = true;
      ThreadInfoStruct tis = new ThreadInfoStruct();
      tis.m_Bitmaps = bitmaps.ToArray();
      tis.m_Uris = uris.ToArray();
      m_MultiListFillWorker.RunWorkerAsync(tis);
      m_MultiListFillWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.m_MultiListWorkers_RunWorkerCompleted);
    }

    void m_MultiListWorkers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      try
      {
        // Any exception from this cleanup is logged instead of propagating.
        MainWindow.Instance.HandleUpdateEnable();
        if (m_MultiListFillWorker != null)
        {
          m_MultiListFillWorker = null;
        }
        if (m_MultiListRefreshWorker != null)
        {
          m_MultiListRefreshWorker = null;
        }
        if (m_SingleItemRefreshWorker != null)
        {
          m_SingleItemRefreshWorker = null;
        }
      }
      catch(Exception exc)
      {
        log.Exception(exc);
      }
    }

    /// <summary>
    /// Returns null for an empty list, otherwise the URI of the first item.
    /// </summary>
    public Uri GetFirstItemUri()
    {
      if (m_multiPicItems.Count == 0)
      {
        return null;
      }
      else
      {
        return m_multiPicItems[0].imageUri;
      }
    }
  }
}
