using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace Photooptimizer.classes
{
    /// <summary>
    /// One picture of the file list: its uri, thumbnail, size and selection state. FileListBox
    /// mirrors a change of Selected into the ListBox selection.
    /// </summary>
    public class PreviewItem : INotifyPropertyChanged
    {
        private Peru.Uri m_Uri;
        private int m_nIndex;
        private bool m_bSelected;
        private BitmapSource m_Thumbnail;
        private double m_fItemSize;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// May run on a worker thread; the thumbnail is loaded here.
        /// </summary>
        public PreviewItem(Peru.Uri uri)
        {
            m_Uri = uri;
            ReloadThumbnail();
            RefreshSize();
        }

        public Peru.Uri uri
        {
            get { return m_Uri; }
            set { m_Uri = value; firePropertyChanged("uri"); }
        }

        public int Index
        {
            get { return m_nIndex; }
            set { m_nIndex = value; firePropertyChanged("Index"); }
        }

        /// <summary>
        /// Raises PropertyChanged only when the state changes.
        /// </summary>
        public bool Selected
        {
            get { return m_bSelected; }
            set
            {
                if (m_bSelected == value)
                    return;
                m_bSelected = value;
                firePropertyChanged("Selected");
            }
        }

        /// <summary>
        /// The frozen thumbnail, or null if it could not be loaded.
        /// </summary>
        public BitmapSource imageObject
        {
            get { return m_Thumbnail; }
        }

        /// <summary>
        /// Edge length of the item in the list: the file list's scale value.
        /// </summary>
        public double ItemSize
        {
            get { return m_fItemSize; }
        }

        public void RefreshSize()
        {
            m_fItemSize = MainWindow.Instance.GetFileListItemScaleValue();
            firePropertyChanged("ItemSize");
        }

        public void ReloadThumbnail()
        {
            int nErrorCode = 0;
            BitmapSource thumbnail = MainWindow.Instance.LoadThumbnail(m_Uri, Globals.PreviewThumbnailSize, ref nErrorCode);
            if (nErrorCode != 0)
                thumbnail = null;
            // Frozen, so the list can show a thumbnail that was loaded on another thread.
            if (thumbnail != null && !thumbnail.IsFrozen && thumbnail.CanFreeze)
                thumbnail.Freeze();
            m_Thumbnail = thumbnail;
            firePropertyChanged("imageObject");
        }

        private void firePropertyChanged(string sName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
        }
    }
}
