/*
 * Holds the display state of one entry in an image-age list: a title, two integer modes, a preview
 * bitmap, an effect bitmap and a flag for showing the preview. Each property setter stores its
 * value and then raises PropertyChanged with the property's name, so bound views refresh. Equality
 * and the hash depend only on the effect and color modes, so two entries with the same modes count
 * as the same item whatever their title or images.
 */
using Peru;
using System.ComponentModel; // for INotifyPropertyChanged
using System.Windows.Media.Imaging; //for BitmapFrame etc.

namespace Photooptimizer.classes
{
    public class ImageAgeListBoxItem : INotifyPropertyChanged
    {
        private string m_sTitle = "";
        public event PropertyChangedEventHandler PropertyChanged;
        private int m_nEffectMode;
        private int m_nColorMode;
        private BitmapSource m_PreviewImage;
        private BitmapSource m_EffectImage;
        private bool m_bShowPreview;

        /// <summary>
        /// Null or an object of another type is never equal; the title, images and preview flag
        /// take no part in the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            ImageAgeListBoxItem objAsItem = obj as ImageAgeListBoxItem;
            if (objAsItem == null)
            {
                return false;
            }
            else
            {
                return  this.m_nEffectMode == objAsItem.m_nEffectMode && this.m_nColorMode == objAsItem.m_nColorMode;
            }
        }
        public override int GetHashCode()
        {
            // Built only from the two modes that Equals compares, so equal items always get equal
            // hashes; for example modes 3 and 2 sum to 5, and 5 shifted right by 16 gives 0.
            return (m_nEffectMode + m_nColorMode) >> 16;
        }

        public int ColorMode
        {
            get
            {
                return m_nColorMode;
            }

            set
            {
                m_nColorMode = value;
                firePropertyChanged("ColorMode");
            }
        }

        public int EffectMode
        {
            get
            {
                return m_nEffectMode;
            }

            set
            {
                m_nEffectMode = value;
                firePropertyChanged("EffectMode");
            }
        }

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
                // A non-null preview switches the preview flag on, after PreviewImage has been
                // announced; assigning null leaves the flag as it was.
                if (value != null)
                {
                    ShowPreview = true;
                }
            }
        }

        public bool ShowPreview
        {
            get
            {
                return m_bShowPreview;
            }
            set
            {
                m_bShowPreview = value;
                firePropertyChanged("ShowPreview");
            }
        }

        public string Title
        {
            get
            {
                return m_sTitle;
            }
            set
            {
                m_sTitle = value;
                firePropertyChanged("Title");
            }

        }

        public BitmapSource EffectImage
        {
            get
            {
                return m_EffectImage;
            }
            set
            {
                m_EffectImage = value;
                firePropertyChanged("EffectImage");
            }

        }

      }
}
