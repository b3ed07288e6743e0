/*
 * Maps JPEG chroma captions such as "4:2:0" to the factor strings stored in settings, and maps
 * those strings back. init fills the caption table and the default caption, and it must run before
 * any other member is used. A second call throws, because Dictionary.Add rejects keys that already
 * exist. A displayed caption is the ratio key plus any non-empty info text. The default caption is
 * built the same way, so it matches the "4:2:2" entry shown in the list.
 */
using Ash_Lang2.Interop;
using System;
using System.Collections.Generic;

namespace Photooptimizer.classes
{
    public class ExportSettingsJPG
    {
        public struct ChromaValue
        {
            public string InfoText;
            public string SettingsValue;
        }
        /// <summary>
        /// Keyed by the five-character ratio; getValidChromaOption depends on every key being
        /// exactly five characters long.
        /// </summary>
        public Dictionary<string, ChromaValue> m_ChromaCaptionsList = new Dictionary<string, ChromaValue>();
        
        protected string m_DefaultChromaOption;
        public void init()
        {
            // Its first five characters, "4:2:2", are the key that getValidChromaOption falls back
            // to.
            m_DefaultChromaOption = "4:2:2 " + Lang._("Photooptimizer.jpg.ChromaValue.Default", "Default");
            m_ChromaCaptionsList.Add("4:4:4", new ChromaValue() { InfoText = Lang._("Photooptimizer.jpg.ChromaValue.BestQuality", "Best quality"), SettingsValue = "1x1,1x1,1x1" });
            m_ChromaCaptionsList.Add("4:4:0", new ChromaValue() { InfoText = "", SettingsValue = "1x2,1x1,1x1" });
            m_ChromaCaptionsList.Add("4:2:2", new ChromaValue() { InfoText = Lang._("Photooptimizer.jpg.ChromaValue.Default", "Default"), SettingsValue = "2x1,1x1,1x1" });
            m_ChromaCaptionsList.Add("4:2:0", new ChromaValue() { InfoText = "", SettingsValue = "2x2,1x1,1x1" });
            m_ChromaCaptionsList.Add("4:1:1", new ChromaValue() { InfoText = "", SettingsValue = "4x1,1x1,1x1" });
            m_ChromaCaptionsList.Add("4:1:0", new ChromaValue() { InfoText = "", SettingsValue = "4x2,1x1,1x1" });
        }
        public void FillDisplayComboList(List<string> list)
        {
            foreach(KeyValuePair<string, ChromaValue> chromaValue in m_ChromaCaptionsList )
            {
                string InfoText = chromaValue.Key;
                // Entries with empty info text show only the key, e.g. "4:2:0"; the others become
                // e.g. "4:4:4 Best quality".
                if( chromaValue.Value.InfoText.Length > 0 )
                {
                    InfoText += " " + chromaValue.Value.InfoText;
                }
                list.Add(InfoText);
            }
        }
        public string DefaultChromaOption
        {
            get { return m_DefaultChromaOption; }
        }
        public string getValidChromaOption(string sValue)
        {
            // Only the ratio prefix is looked up, so a full caption also works: "4:4:4 Best
            // quality" gives "1x1,1x1,1x1". sValue needs at least five characters, or Substring
            // throws.
            string ChromaHeader = sValue.Substring(0,5);

            if (m_ChromaCaptionsList.ContainsKey(ChromaHeader))
            {
                return m_ChromaCaptionsList[ChromaHeader].SettingsValue;
            }
            // An unknown prefix such as "5:5:5" falls back to the 4:2:2 factors "2x1,1x1,1x1".
            return m_ChromaCaptionsList[m_DefaultChromaOption.Substring(0, 5)].SettingsValue;
        }
        public string ChromaOptionToRegistryValueString(string sValue)
        {
            return getValidChromaOption(sValue);
        }
        /// <summary>
        /// Only an exact, case-sensitive match of the stored factors finds a caption. Anything else
        /// returns the default caption.
        /// </summary>
        public string RegistryValueToChromaOptionString(string sValue)
        {
            foreach (KeyValuePair<string, ChromaValue> chromaValue in m_ChromaCaptionsList)
            {
                if(chromaValue.Value.SettingsValue.CompareTo(sValue) == 0)
                {
                    // Rebuilds the same caption that FillDisplayComboList shows, e.g.
                    // "2x1,1x1,1x1" gives "4:2:2 Default".
                    return chromaValue.Key + (chromaValue.Value.InfoText.Length > 0 ? " " + chromaValue.Value.InfoText : "");
                }
            }
            return m_DefaultChromaOption;
        }
    }
}
