/*
 * Holds one preview bitmap and its source URI as a binding item for a multi-image preview. Only
 * replacing the bitmap raises PropertyChanged; setting the URI stays silent, and the constructor
 * sets only the bitmap, leaving the URI null.
 */
using System;
using System.ComponentModel; // for INotifyPropertyChanged
using System.Windows.Media.Imaging; //for BitmapFrame etc.

namespace Photooptimizer.classes
{
    class MultiPreviewItem : INotifyPropertyChanged
    {
        BitmapSource m_ImageObject;
        Peru.Uri m_Uri;

        public MultiPreviewItem(BitmapSource source)
        {
            m_ImageObject = source;
        }


        public Peru.Uri imageUri
        {
            get { return m_Uri; }
            set
            {
                m_Uri = value;
                //do not notify, causes disposing of image in PictureView
            }
        }
        public BitmapSource imageObject
        {
            get
            {
                return m_ImageObject;
            }
            set
            {
                m_ImageObject = value;
                firePropertyChanged("imageObject");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void firePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
