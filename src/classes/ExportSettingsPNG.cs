/*
 * Maps the PNG preset captions shown to the user to fixed preset ids and back, and decides whether
 * compression applies to a chosen preset. init fills three entries whose captions come from Lang
 * and whose ids stay fixed. It must run before any lookup, and calling it again appends duplicate
 * entries. Both conversions scan the list in order and fall back to the Generic entry when nothing
 * matches.
 */
using Ash_Lang2.Interop;
using System;
using System.Collections.Generic;

namespace Photooptimizer.classes
{
    public class ExportSettingsPNG
    {
        public struct PresetValue
        {
            public string InfoText;
            public string RegId;
        }
        public List<PresetValue> m_PresetList = new List<PresetValue>();

        protected string m_DefaultPresetInfoText;
        protected string m_DefaultPresetRegId;
        protected string m_DrawingPresetInfoText;

        public void init()
        {
            m_PresetList.Add(new PresetValue()
            {
                InfoText = Lang._("Photooptimizer.png.preset.generic", "Generic"),
                RegId = "Generic"
            });
            m_PresetList.Add(new PresetValue()
            {
                InfoText = Lang._("Photooptimizer.png.preset.photo", "Photo"),
                RegId = "Photo"
            });
            m_PresetList.Add(new PresetValue()
            {
                InfoText = Lang._("Photooptimizer.png.preset.drawing", "Drawing"),
                RegId = "Drawing"
            });
            // Fetched with the same language key as the first entry, so DefaultPreset equals that
            // entry's caption.
            m_DefaultPresetInfoText = Lang._("Photooptimizer.png.preset.generic", "Generic");
            m_DefaultPresetRegId = "Generic";
            m_DrawingPresetInfoText = Lang._("Photooptimizer.png.preset.drawing", "Drawing");
        }
        public int DefaultCompressionLevel
        {
            get { return Globals.REG_EXPORT_PNG_DEFAULTCOMPRESSIONLEVEL; }
        }

        public void FillPresetComboList(List<string> list)
        {
            foreach (PresetValue presetvalue in m_PresetList)
            {
                list.Add(presetvalue.InfoText);
            }
        }
        public bool CompressionEnabled(string presetName)
        {
            // Compares against the translated caption, not the id. Only the Drawing caption turns
            // compression off; any other string, including an unknown one, leaves it on.
            return presetName.CompareTo(m_DrawingPresetInfoText) != 0;
        }
        public string DefaultPreset
        {
            get { return m_DefaultPresetInfoText; }
        }
        public string RegistryValueToPresetvalueString(string sValue)
        {
            foreach (PresetValue presetvalue in m_PresetList)
            {
                // Ids are fixed English words, so this lookup does not depend on the current
                // language.
                if (presetvalue.RegId.CompareTo(sValue) == 0)
                {
                    return presetvalue.InfoText;
                }
            }
            return DefaultPreset;
        }
        public string PresetvalueToRegistryValueString(string sValue)
        {
            foreach (PresetValue presetvalue in m_PresetList)
            {
                if (presetvalue.InfoText.CompareTo(sValue) == 0)
                {
                    return presetvalue.RegId;
                }
            }
            // Any caption not in the list, including an empty string, maps to "Generic".
            return m_DefaultPresetRegId;
        }
    }
}
