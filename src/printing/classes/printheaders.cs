/*
 * Models page header and footer text for printing. PrintRowValues keeps a header size and seven
 * slots, top and bottom, each holding a PrintHeaderValues. PrintHeaderValues stores text, font
 * size, font name and color, all initialized from application defaults. It raises PropertyChanged
 * only when a setter receives a value different from the stored one, so bindings refresh only on
 * real edits.
 */
using System;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace Photooptimizer.printing.classes
{
    #region helper classes
    internal class PrintRowValues
    {
        public PrintRowValues(Double headerwidth, Double headerHeight)
        {
            HeaderHeight = headerHeight;
            HeaderWidth = headerwidth;
        }

        public Double HeaderWidth
        {
            get;
            set;
        }

        public Double HeaderHeight
        {
            get;
            set;
        }

        public PrintHeaderValues TopLeft
        {
            get;
            set;
        }

        public PrintHeaderValues TopMiddle
        {
            get;
            set;
        }

        public PrintHeaderValues TopLeftLeft
        {
            get;
            set;
        }

        public PrintHeaderValues TopRight
        {
            get;
            set;
        }

        public PrintHeaderValues BottomLeft
        {
            get;
            set;
        }

        public PrintHeaderValues BottomMiddle
        {
            get;
            set;
        }

        public PrintHeaderValues BottomRight
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the TopLeft slot's text, so a row displays as its top-left header.
        /// </summary>
        public override String ToString()
        {
            return TopLeft.ToString();
        }
    }

    internal class PrintHeaderValues : INotifyPropertyChanged
    {
        Int32 m_fontSize = Photooptimizer.classes.Globals.HEADERTEXTSIZE_DEFAULT;
        String m_textColor = Photooptimizer.classes.Globals.HEADERTEXTCOLOR_DEFAULT;
        String m_fontName = Photooptimizer.classes.Globals.HEADERFONT_DEFAULT;
        String m_text = "";

        /// <summary>
        /// Subscribers receive the property name as a string, matching the names passed by each
        /// setter.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check skips raising the event when nobody has subscribed.
        /// </summary>
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public String Text
        {
            get { return m_text; }
            set
            {
                // The comparison uses the stored string, which starts as an empty string rather
                // than null.
                if (m_text.Equals(value))
                    return;
                m_text = value;
                OnPropertyChanged("Text");
            }
        }

        public Int32 FontSize
        {
            get { return m_fontSize; }
            set
            {
                // Equal sizes return early, so setting 12 when 12 is already stored raises no
                // event.
                if (m_fontSize == value)
                    return;
                m_fontSize = value;
                OnPropertyChanged("FontSize");
            }
        }

        public String FontName
        {
            get { return m_fontName; }
            set
            {
                if (m_fontName.Equals(value))
                    return;
                m_fontName = value;
                OnPropertyChanged("FontName");
            }
        }

        public String TextColor
        {
            get { return m_textColor; }
            set
            {
                // The color is held as a string and compared by ordinal equality, so differently
                // written forms of the same color count as a change.
                if (m_textColor.Equals(value))
                    return;
                m_textColor = value;
                OnPropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// Returns the header text alone, ignoring the font and color settings.
        /// </summary>
        public override String ToString()
        {
            return Text;
        }
    }
    #endregion helper classes
}
