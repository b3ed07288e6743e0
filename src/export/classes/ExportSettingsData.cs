/*
 * View model for the export dialog, raising PropertyChanged so bindings follow each setting. The
 * constructor initializes separate JPG, PNG and WebP settings objects, fills the combo lists from
 * them and selects their defaults; afterwards the dialog reads and writes values through the
 * properties. Choosing a format toggles which of the three format panels is visible, and
 * initColorDataValues decides whether the remove-alpha option is offered.
 */
using Photooptimizer.classes;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.export.classes
{
    internal class ExportSettingsData : INotifyPropertyChanged
    {
        /// <summary>
        /// Field initializers run before this body, so several values set here replace them, such
        /// as the PNG compression level taken from m_pngSettings; the WebP slider keeps its field
        /// initializer because it is not set here.
        /// </summary>
        public ExportSettingsData(ExportDialogMode mode)
        {
            m_DialogMode = mode;
            // Set through the property, but no handler can be attached yet, so the notifications
            // it raises reach no one.
            SelectedFormat = ExportFormat.jpg;

            m_removeMetaDataChecked = false;

            //init JPG Export
            m_jpgSettings.init();
            m_jpgQualityValue = Globals.JPEG_DEFAULT_QUALITY;
            // Each settings object is initialized before its combo list is filled and its default
            // read; the lists are filled in place and later exposed by reference.
            m_jpgSettings.FillDisplayComboList(m_ChromaComboList);
            m_SelectedChromaComboValue = m_jpgSettings.DefaultChromaOption;

            //init PNG Export
            m_pngSettings.init();
            CompressionLevelSliderValue = m_pngSettings.DefaultCompressionLevel;
            m_pngSettings.FillPresetComboList(m_pngPresetComboList);
            m_pngSelectedPresetComboValue = m_pngSettings.DefaultPreset;
            m_pngInterlacedChecked = false;
            m_pngCompressionEnabled = true;
            m_PngRemoveAlphaChecked = false;
            m_ImageColorTypeCode = 0;
            // The image is assumed to have alpha until initColorDataValues reports otherwise, so
            // the remove-alpha checkbox starts visible.
            m_ImageHasAlphaChannel = true;

            //init WEBP Export
            m_webpSettings.init();
            m_webpSettings.FillPresetComboList(m_PresetComboList);
            m_SelectedPresetComboValue = m_webpSettings.DefaultPreset;
            m_WebPLosslessChecked = false;
            m_webpQualityEnabled = true;

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ExportDialogMode Mode { get { return m_DialogMode; } }
        public ExportFormat SelectedFormat { get { return m_SelectedFormat; } 
            set 
            { 
                // Raises the three panel visibility properties rather than SelectedFormat itself;
                // for jpg, png or webp exactly one of them becomes Visible, so choosing png shows
                // PNGEnable and collapses the other two.
                m_SelectedFormat = value;
                notifyPropertyChanged("JPGEnable");
                notifyPropertyChanged("PNGEnable");
                notifyPropertyChanged("WEBPEnable");
            } 
        }

        /// <summary>
        /// The format chooser is hidden in SingleExtension mode, where the file name fixes the format.
        /// </summary>
        public Visibility FormatSelectionGridVisible
        {
            get
            {
                if (m_DialogMode == ExportDialogMode.SingleExtension)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Each panel property is Visible only when the selected format matches it, and any other
        /// format collapses it.
        /// </summary>
        public Visibility JPGEnable
        {
            get
            {
                if (m_SelectedFormat != ExportFormat.jpg)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility PNGEnable
        {
            get
            {
                if (m_SelectedFormat != ExportFormat.png)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility WEBPEnable
        {
            get
            {
                if (m_SelectedFormat != ExportFormat.webp)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The settings objects are returned by reference, so callers work on the same instances
        /// the constructor initialized.
        /// </summary>
        public ExportSettingsJPG JPGSettings { get { return m_jpgSettings; } }
        public ExportSettingsPNG PNGSettings { get { return m_pngSettings; } }
        public ExportSettingsWEBP WEBPSettings { get { return m_webpSettings; } }

        // Metadata
        public bool removeMetaDataChecked
        {
            get
            {
                return m_removeMetaDataChecked;
            }
            set
            {
                m_removeMetaDataChecked = value;
                notifyPropertyChanged("removeMetaDataChecked");
            }
        }

        //JPG
        public int jpgQualityValue { get { return m_jpgQualityValue; }
            set 
            { 
                m_jpgQualityValue = value;
                notifyPropertyChanged("jpgQualityValue");
            } 
        }

        /// <summary>
        /// The list is filled once in the constructor; the property has no setter and raises no
        /// change, so later edits to its contents are not announced.
        /// </summary>
        public List<string> ChromaComboList { get { return m_ChromaComboList; } }
        public string ChromaComboValue { get 
            { 
                return m_SelectedChromaComboValue;
            } 
            set 
            {
                m_SelectedChromaComboValue = value;
                notifyPropertyChanged("ChromaComboValue");
            } 
        }

        //PNG
        public int CompressionLevelSliderValue { get { return m_CompressionLevelSliderValue; } 
            set 
            { 
                m_CompressionLevelSliderValue = value;
                notifyPropertyChanged("CompressionLevelSliderValue");
            } 
        }
        public Visibility RemoveAlphaCheckboxVisibility
        {
            get
            {
                // m_ImageHasAlphaChannel has no setter apart from initColorDataValues, so bindings
                // only see a new value when that method raises this property.
                if (m_ImageHasAlphaChannel == false)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Called once the image is known; refreshes the remove-alpha checkbox visibility, which
        /// depends on bHasAlphaChannel.
        /// </summary>
        public void initColorDataValues(int nColorTypeCode, bool bHasAlphaChannel)
        {
            m_ImageColorTypeCode = nColorTypeCode;
            m_ImageHasAlphaChannel = bHasAlphaChannel;
            notifyPropertyChanged("RemoveAlphaCheckboxVisibility");
        }

        public bool PngRemoveAlphaChecked
        {
            get
            {
                return m_PngRemoveAlphaChecked;
            }
            set
            {
                m_PngRemoveAlphaChecked = value;
                notifyPropertyChanged("PngRemoveAlphaChecked");
            }
        }

        public bool pngInterlacedChecked { get { return m_pngInterlacedChecked; }
            set 
            { 
                m_pngInterlacedChecked = value;
                notifyPropertyChanged("pngInterlacedChecked");
            } 
        }
        public bool pngCompressionEnabled
        {
            get
            {
                return m_pngCompressionEnabled;
            }
            set
            {
                m_pngCompressionEnabled = value;
                notifyPropertyChanged("pngCompressionEnabled");
            }
        }
        public List<string> pngPresetComboList { get { return m_pngPresetComboList; } }
        public string pngPresetComboValue { get 
            { 
                return m_pngSelectedPresetComboValue;
            } 
            set 
            {
                m_pngSelectedPresetComboValue = value;
                notifyPropertyChanged("pngPresetComboValue");
            } 
        }

        // Webp
        public List<string> webpPresetComboList { get { return m_PresetComboList; } }
        public string webpPresetComboValue { get 
            { 
                return m_SelectedPresetComboValue;
            } 
            set 
            {
                m_SelectedPresetComboValue = value;
                notifyPropertyChanged("webpPresetComboValue");
            } 
        }

        public int WEBPCompressionLevelSliderValue { get { return m_WEBPCompressionLevelSliderValue; } 
            set 
            { 
                m_WEBPCompressionLevelSliderValue = value;
                notifyPropertyChanged("WEBPCompressionLevelSliderValue");
            } 
        }

        public bool webpLosslessChecked 
        {
            get
            {
                return m_WebPLosslessChecked;
            }
            set
            {
                m_WebPLosslessChecked = value;
                notifyPropertyChanged("webpLosslessChecked");
            }
        }

        public bool webpQualityEnabled
        {
            get
            {
                return m_webpQualityEnabled;
            }
            set
            {
                m_webpQualityEnabled = value;
                notifyPropertyChanged("webpLosslessChecked");
                notifyPropertyChanged("webpQualityEnabled");
            }
        }

        /// <summary>
        /// Every setter goes through here; the name passed must match the bound property name
        /// exactly for WPF bindings to refresh.
        /// </summary>
        private void notifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Starts as jpg, the same value the constructor sets.
        /// </summary>
        private ExportFormat m_SelectedFormat = ExportFormat.jpg;
        /// <summary>
        /// Fixed at construction and read by Mode and FormatSelectionGridVisible.
        /// </summary>
        protected ExportDialogMode m_DialogMode;

        /// <summary>
        /// Created by field initializers and initialized in the constructor; never replaced, which
        /// is why the settings properties have no setters.
        /// </summary>
        protected ExportSettingsJPG m_jpgSettings = new ExportSettingsJPG();
        protected ExportSettingsPNG m_pngSettings = new ExportSettingsPNG();
        protected ExportSettingsWEBP m_webpSettings = new ExportSettingsWEBP();

        // Metadata
        private bool m_removeMetaDataChecked;

        // JPG
        private int  m_jpgQualityValue = Globals.JPEG_DEFAULT_QUALITY;
        private string m_SelectedChromaComboValue;
        private List<string> m_ChromaComboList = new List<string>();

        // PNG
        private int m_ImageColorTypeCode;
        private bool m_PngRemoveAlphaChecked;
        /// <summary>
        /// Replaced in the constructor by m_pngSettings.DefaultCompressionLevel.
        /// </summary>
        private int m_CompressionLevelSliderValue = Globals.REG_EXPORT_PNG_DEFAULTCOMPRESSIONLEVEL;
        private bool m_ImageHasAlphaChannel = true;
        private string m_pngSelectedPresetComboValue;
        private List<string> m_pngPresetComboList = new List<string>();
        private bool m_pngInterlacedChecked;
        private bool m_pngCompressionEnabled = true;

        // Webp
        private string m_SelectedPresetComboValue;
        private bool m_WebPLosslessChecked;
        /// <summary>
        /// Not assigned by the constructor, so this initializer is the starting WebP slider value.
        /// </summary>
        private int m_WEBPCompressionLevelSliderValue = Globals.REG_EXPORT_WEBP_DEFAULT_QUALITY;
        private List<string> m_PresetComboList = new List<string>();
        private bool m_webpQualityEnabled = true;

    }
}
