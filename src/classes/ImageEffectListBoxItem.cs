/*
 * Holds one entry of an effect list: a preview bitmap, a full file path and an optional LUT title,
 * from which a display title is derived. Setting the path or the LUT title recomputes the title
 * and raises PropertyChanged for Title, while the preview bitmap raises its own notification.
 */
using System;
using System.IO;
using Peru;
using System.ComponentModel; // for INotifyPropertyChanged
using System.Windows.Media.Imaging; //for BitmapFrame etc.

namespace Photooptimizer.classes
{
    public class ImageEffectListBoxItem : INotifyPropertyChanged
    {
        private string m_sTitle = "";
        private string m_sFullpath = "";
        public event PropertyChangedEventHandler PropertyChanged;
        private BitmapSource m_PreviewImage;
        private string m_sLutTitle = "";

        private void firePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public BitmapSource PreviewImage
        {
            get
            {
                return m_PreviewImage;
            }
            set
            {
                m_PreviewImage = value;
                firePropertyChanged("PreviewImage");
            }
        }


        /// <summary>
        /// The LUT title wins when anything is left after trimming slashes, backslashes, spaces and
        /// quotes; otherwise the file name without extension is used, trimmed of slashes and
        /// spaces, then cut to 25 characters. Example: an empty LUT title and the path
        /// C:\luts\warm.cube give warm.
        /// </summary>
        public void UpdateTitle()
        {
            m_sTitle = m_sLutTitle;
            if (m_sTitle.Length > 0)
            {
                m_sTitle = m_sTitle.Trim(new char[] { '\\', '/', ' ', '"' });
            }
            if (m_sTitle.Length == 0)
            {
                m_sTitle = m_sTitle = Path.GetFileNameWithoutExtension(m_sFullpath);
            }
            if (m_sTitle.Length > 0)
            {
                m_sTitle = m_sTitle.Trim(new char[] { '\\', '/', ' '});
            }
            if (m_sTitle.Length > 25)
            {
                m_sTitle = m_sTitle = m_sTitle.Substring(0, 25);
            }
            firePropertyChanged("Title");

        }


        public string FullPath
        {
            get
            {
                return m_sFullpath;
            }

            set
            {
                m_sFullpath = value;
                //determine title
                UpdateTitle();
            }
        }

        public void SetLutTitle(string sLutTitle)
        {
            m_sLutTitle = sLutTitle;
            UpdateTitle();
        }


        /// <summary>
        /// Read-only; it changes only through UpdateTitle, which FullPath and SetLutTitle call.
        /// </summary>
        public string Title
        {
            get
            {
                return m_sTitle;
            }
        }

      }
}
