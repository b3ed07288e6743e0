/*
 * Holds the font, colour, opacity, style flags, text and image uri that the text and watermark
 * panels bind to. Each setter stores its value and raises PropertyChanged with the property's own
 * name. No setter compares old and new values, so a listener sees every assignment, including
 * repeats of the same value.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace Photooptimizer.classes
{
    /// <summary>
    /// The text and watermark panels' settings, bound by their XAML; every setter raises
    /// PropertyChanged, which the panels use to schedule a preview update.
    /// </summary>
    public class WatermarkWindowData : INotifyPropertyChanged
    {
        private FontFamily m_SelectedFontFamily;
        /// <summary>
        /// A System.Drawing colour, unlike the WPF FontFamily beside it.
        /// </summary>
        private System.Drawing.Color m_FontColor;
        /// <summary>
        /// No range is enforced; whatever the binding sets is kept.
        /// </summary>
        private double m_fOpacity;
        private bool m_bBoldChecked;
        private bool m_bItalicChecked;
        private bool m_bUnderlineChecked;
        /// <summary>
        /// Starts empty rather than null, so UserText is a string before anything is typed.
        /// </summary>
        private string m_sUserText = "";
        /// <summary>
        /// Null until a uri is assigned.
        /// </summary>
        private Peru.Uri m_UserUri;

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<FontFamily> AvailiableFontFamilies
        {
            // Read from the system on each get, and no change notification is ever raised for it.
            get { return Fonts.SystemFontFamilies; }
        }

        public FontFamily SelectedFontFamily
        {
            get { return m_SelectedFontFamily; }
            set { m_SelectedFontFamily = value; firePropertyChanged("SelectedFontFamily"); }
        }

        public System.Drawing.Color FontColor
        {
            get { return m_FontColor; }
            set { m_FontColor = value; firePropertyChanged("FontColor"); }
        }

        public double Opacity
        {
            get { return m_fOpacity; }
            set { m_fOpacity = value; firePropertyChanged("Opacity"); }
        }

        public bool BoldChecked
        {
            get { return m_bBoldChecked; }
            set { m_bBoldChecked = value; firePropertyChanged("BoldChecked"); }
        }

        public bool ItalicChecked
        {
            get { return m_bItalicChecked; }
            set { m_bItalicChecked = value; firePropertyChanged("ItalicChecked"); }
        }

        public bool UnderlineChecked
        {
            get { return m_bUnderlineChecked; }
            set { m_bUnderlineChecked = value; firePropertyChanged("UnderlineChecked"); }
        }

        public string UserText
        {
            get { return m_sUserText; }
            set { m_sUserText = value; firePropertyChanged("UserText"); }
        }

        public Peru.Uri UserUri
        {
            get { return m_UserUri; }
            set { m_UserUri = value; firePropertyChanged("UserUri"); }
        }

        private void firePropertyChanged(string sName)
        {
            // Skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
        }
    }
}
