/*
 * Holds the WebP encoder presets offered to the user and turns a chosen preset into command
 * parameters. init builds an ordered list in which each entry pairs a translated caption with
 * name/value pairs. An entry's position in that list is the number stored for it, so the order in
 * init is part of the stored format. Callers pass captions, not ids, to
 * AddPresetValuesToCommandParameters; ExportSettingsTempFile applies the default preset this way.
 * init must run before any lookup, because with an empty list every id and every caption falls
 * back to the default.
 */
using Ash_Lang2.Interop;
using Peru;
using Photooptimizer.export.classes;
using Photooptimizer.Interop.classes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Photooptimizer.classes
{
    public class ExportSettingsWEBP
    {
        public struct Preset
        {
            public string Name;
            /// <summary>
            /// Kept as a string and passed on unchanged as the parameter value.
            /// </summary>
            public string Value;
        }
        public struct PresetValueSettings
        {
            public string InfoText;
            /// <summary>
            /// Entries carry different sets of names, and only the names present are emitted, so a
            /// name missing here is simply not sent.
            /// </summary>
            public List<Preset> Presets;
        }
        /// <summary>
        /// The index in this list is the id that PresetValueToRegistryId returns and
        /// RegistryIdtoPresetValue reads.
        /// </summary>
        public List<PresetValueSettings> m_PresetList = new List<PresetValueSettings>();

        protected string m_DefaultPreset;

        public void init()
        {
            // Index 0. This entry and the next carry identical values and differ only in caption.
            m_PresetList.Add(new PresetValueSettings()
            {
                InfoText = Lang._("Photooptimizer.webp.preset.innerdoor", "Indoor"),
                Presets = new List<Preset> {
                    new Preset()
                        {
                            Name = "sns-strength",
                            Value = "80"
                        },
                        new Preset()
                        {
                            Name = "filter-sharpness",
                            Value = "4"
                        },
                        new Preset()
                        {
                            Name = "filter-strength",
                            Value = "35"
                        },
                        new Preset()
                        {
                            Name = "preprocessing",
                            Value = "0"
                        }
                }
            });
            m_PresetList.Add(new PresetValueSettings()
            {
                InfoText = Lang._("Photooptimizer.webp.preset.portrait", "Portrait"),
                Presets = new List<Preset> {
                    new Preset()
                        {
                            Name = "sns-strength",
                            Value = "80"
                        },
                        new Preset()
                        {
                            Name = "filter-sharpness",
                            Value = "4"
                        },
                        new Preset()
                        {
                            Name = "filter-strength",
                            Value = "35"
                        },
                        new Preset()
                        {
                            Name = "preprocessing",
                            Value = "0"
                        }
                }
            });
            // Index 2, the entry that both DefaultPreset and DefaultPresetId refer to; moving it
            // breaks that pairing.
            m_PresetList.Add(new PresetValueSettings()
            {
                InfoText = Lang._("Photooptimizer.webp.preset.outdoor", "Outdoor"),
                Presets = new List<Preset> {
                    new Preset()
                        {
                            Name = "sns-strength",
                            Value = "80"
                        },
                        new Preset()
                        {
                            Name = "filter-sharpness",
                            Value = "3"
                        },
                        new Preset()
                        {
                            Name = "filter-strength",
                            Value = "30"
                        },
                        new Preset()
                        {
                            Name = "preprocessing",
                            Value = "2"
                        }
                }
            });
            // Index 3, the only entry without a preprocessing pair.
            m_PresetList.Add(new PresetValueSettings()
            {
                InfoText = Lang._("Photooptimizer.webp.preset.handdrawing", "Hand Drawing"),
                Presets = new List<Preset> {
                        new Preset()
                        {
                            Name = "sns-strength",
                            Value = "25"
                        },
                        new Preset()
                        {
                            Name = "filter-sharpness",
                            Value = "6"
                        },
                        new Preset()
                        {
                            Name = "filter-strength",
                            Value = "10"
                        }
                    }
            });
            // Index 4; like Text images, it has no filter-sharpness pair.
            m_PresetList.Add(new PresetValueSettings()
            {
                InfoText = Lang._("Photooptimizer.webp.preset.icon", "Icon"),
                Presets = new List<Preset> {
                        new Preset()
                        {
                            Name = "sns-strength",
                            Value = "0"
                        },
                        new Preset()
                        {
                            Name = "filter-strength",
                            Value = "0"
                        },
                        new Preset()
                        {
                            Name = "preprocessing",
                            Value = "0"
                        }
                    }
            });
            // Index 5 and the last entry, so valid ids run from 0 to 5; it is the only entry that
            // adds segments.
            m_PresetList.Add(new PresetValueSettings()
            {
                InfoText = Lang._("Photooptimizer.webp.preset.textimages", "Text images"),
                Presets = new List<Preset> {
                        new Preset()
                        {
                            Name = "sns-strength",
                            Value = "0"
                        },
                        new Preset()
                        {
                            Name = "filter-strength",
                            Value = "0"
                        },
                        new Preset()
                        {
                            Name = "preprocessing",
                            Value = "0"
                        },
                        new Preset()
                        {
                            Name = "segments",
                            Value = "2"
                        }
                    }
            });
        }

        /// <summary>
        /// Captions are appended in list order, so when the list starts empty, a combo box index
        /// equals the preset id.
        /// </summary>
        public void FillPresetComboList(List<string> list)
        {
            foreach (PresetValueSettings presetvalue in m_PresetList)
            {
                list.Add(presetvalue.InfoText);
            }
        }

        public string DefaultPreset
        {
            // The caption of the Outdoor entry, so it matches InfoText in every language.
            get { return Lang._("Photooptimizer.webp.preset.outdoor", "Outdoor"); }
        }
        public int DefaultPresetId
        {
            // Must stay the index of the Outdoor entry in init, to match DefaultPreset.
            get { return 2; }
        }
        public string RegistryIdtoPresetValue(int nId)
        {
            // Out-of-range ids such as -1 or 6 return the Outdoor caption instead of throwing.
            if( nId < 0 || nId >= m_PresetList.Count)
            {
                return DefaultPreset;
            }
            return m_PresetList[nId].InfoText;
        }
        public int PresetValueToRegistryId(string sPreset)
        {
            // Linear scan: if two captions were identical, the first index would win. An unknown
            // caption returns 2.
            for(int i=0; i<m_PresetList.Count; i++)
            {
                if (m_PresetList[i].InfoText.CompareTo(sPreset) == 0)
                {
                    return i;
                }
            }
            return DefaultPresetId;
        }

        public void AddPresetValuesToCommandParameters(PO_CommandParametersObject Params, string sPreset)
        {
            for(int i=0; i<m_PresetList.Count; i++)
            {
                // Only the first entry whose caption matches is used. An unmatched caption adds
                // nothing, so the parameters get no webp_preset_ entries at all.
                if(m_PresetList[i].InfoText.CompareTo(sPreset) == 0)
                {
                    for(int j=0; j<m_PresetList[i].Presets.Count; j++)
                    {
                        // Each pair becomes a string parameter. Outdoor, for example, adds
                        // webp_preset_sns-strength "80", webp_preset_filter-sharpness "3",
                        // webp_preset_filter-strength "30" and webp_preset_preprocessing "2".
                        Params.AddString("webp_preset_" + m_PresetList[i].Presets[j].Name, m_PresetList[i].Presets[j].Value);
                    }
                    return;
                }
            }
        }
    }
}
