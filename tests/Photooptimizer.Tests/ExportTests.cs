/*
 * Checks that the JPEG, PNG and WebP export settings classes translate between the captions shown
 * in combo lists and the values kept in settings, and fall back to defaults on empty or unknown
 * input. It also checks that a temporary-file export builds parameters for its format. Each
 * settings object gets init() before any lookup.
 */
using System.Collections.Generic;
using Photooptimizer.classes;
using Photooptimizer.export.classes;
using Photooptimizer.Interop.classes;
using Xunit;

namespace Photooptimizer.Tests
{
    public class ExportTests
    {
        [Fact]
        public void JpgSettings_MapChromaCaptionsToSamplingFactorsAndBack()
        {
            var jpg = new ExportSettingsJPG();
            jpg.init();
            var combo = new List<string>();
            jpg.FillDisplayComboList(combo);

            // A caption is matched with its descriptive suffix included, and "4:4:4" becomes three
            // 1x1 factors.
            Assert.Equal("1x1,1x1,1x1", jpg.ChromaOptionToRegistryValueString("4:4:4 Best quality"));
            // Only the ratio part of a caption is given here. The unknown ratio on the next line
            // gets the fallback factors "2x1,1x1,1x1".
            Assert.Equal("2x2,1x1,1x1", jpg.getValidChromaOption("4:2:0"));
            Assert.Equal("2x1,1x1,1x1", jpg.getValidChromaOption("9:9:9 unknown"));

            // a stored choice is selected again in the combo
            foreach (var caption in combo)
                Assert.Equal(caption, jpg.RegistryValueToChromaOptionString(jpg.ChromaOptionToRegistryValueString(caption)));
            // nothing stored yet: the default caption, which the combo lists
            Assert.Equal(jpg.DefaultChromaOption, jpg.RegistryValueToChromaOptionString(""));
            Assert.Contains(jpg.DefaultChromaOption, combo);
        }

        [Fact]
        public void PngSettings_MapPresetsAndTurnCompressionOffForDrawings()
        {
            var png = new ExportSettingsPNG();
            png.init();

            // An empty stored value reads back as "Generic", and an unknown preset name is stored
            // as "Generic".
            Assert.Equal("Generic", png.RegistryValueToPresetvalueString(""));
            Assert.Equal("Drawing", png.RegistryValueToPresetvalueString(png.PresetvalueToRegistryValueString("Drawing")));
            Assert.Equal("Generic", png.PresetvalueToRegistryValueString("Unknown"));

            // Compression depends on the preset name: "Drawing" turns it off and "Photo" keeps it
            // on.
            Assert.False(png.CompressionEnabled("Drawing"));
            Assert.True(png.CompressionEnabled("Photo"));
        }

        [Fact]
        public void WebpSettings_StorePresetsByIndexAndPassTheirEncoderValues()
        {
            var webp = new ExportSettingsWEBP();
            webp.init();
            var combo = new List<string>();
            webp.FillPresetComboList(combo);

            Assert.Equal("Icon", webp.RegistryIdtoPresetValue(webp.PresetValueToRegistryId("Icon")));
            // WebP presets are stored as combo indexes. combo.Count is one past the last entry and
            // -1 is before the first, so both give the default preset.
            Assert.Equal(webp.DefaultPreset, webp.RegistryIdtoPresetValue(combo.Count));
            Assert.Equal(webp.DefaultPreset, webp.RegistryIdtoPresetValue(-1));
            Assert.Equal(webp.DefaultPresetId, webp.PresetValueToRegistryId("Unknown"));
            Assert.Contains(webp.DefaultPreset, combo);

            var text = new PO_CommandParametersObject();
            // The preset's encoder values are added as strings under "webp_preset_" keys. An
            // unknown preset adds none, so the lookup falls through to the null default.
            webp.AddPresetValuesToCommandParameters(text, "Text images");
            Assert.Equal("2", text.GetString("webp_preset_segments", null));
            Assert.Equal("0", text.GetString("webp_preset_sns-strength", null));

            var none = new PO_CommandParametersObject();
            webp.AddPresetValuesToCommandParameters(none, "Unknown");
            Assert.Null(none.GetString("webp_preset_sns-strength", null));
        }

        [Fact]
        public void PrintOfAnEditedPicture_ExportsItToATemporaryFileOfItsFormat()
        {
            // The parameter object is disposable, hence the using blocks. A png export sets the
            // temp-file flag, names the file "tmp.png", uses the default compression level and
            // keeps the source URI.
            using (var p = ExportSettingsTempFile.CreateExportSettings(new Peru.Uri("file:///pics/a.jpg"), ExportFormat.png))
            {
                Assert.Equal(1, p.GetInt("storetotempfile", 0));
                Assert.Equal((int)ExportFormat.png, p.GetInt("fileformat", 0));
                Assert.Equal("tmp.png", p.GetString("filename", null));
                Assert.Equal(Globals.REG_EXPORT_PNG_DEFAULTCOMPRESSIONLEVEL, p.GetInt("png_cmpressionlevel", -1));
                Assert.Equal("file:///pics/a.jpg", p.GetString("metasourceuri", null));
            }
            // a WebP one is lossless with the default preset's values
            using (var p = ExportSettingsTempFile.CreateExportSettings(new Peru.Uri("file:///pics/a.jpg"), ExportFormat.webp))
            {
                // The WebP temporary file is stored lossless.
                Assert.Equal(1, p.GetInt("webp_lossless", 0));
                Assert.Equal("30", p.GetString("webp_preset_filter-strength", null));
            }
        }
    }
}
