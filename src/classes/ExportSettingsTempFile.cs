/*
 * Builds the parameter set for exporting an image to a temporary file in a given format. The
 * common entries come first. jpg, png and webp then add a fixed file name and that format's
 * default settings; any other format gets only the common entries.
 */
using Peru;
using Photooptimizer.export.classes;
using Photooptimizer.Interop.classes;

namespace Photooptimizer.classes
{
    public class ExportSettingsTempFile
    {
        public static PO_CommandParametersObject CreateExportSettings(Uri ActualFilename, ExportFormat format)
        {
            PO_CommandParametersObject Parameters = new PO_CommandParametersObject();
            Parameters.AddInt("mode", 1);
            Parameters.AddString("metasourceuri", ActualFilename.ToString());
            Parameters.AddInt("fileformat", (int)format);
            Parameters.AddInt("removeMetaData", 0);
            Parameters.AddInt("storetotempfile", 1);

            if (format == ExportFormat.jpg)
            {
                Parameters.AddString("filename", "tmp.jpg");
                Parameters.AddInt("jpg_quality", Globals.JPEG_DEFAULT_QUALITY);
            }
            else if (format == ExportFormat.png)
            {
                Parameters.AddString("filename", "tmp.png");
                Parameters.AddInt("png_removealpha", 0);
                Parameters.AddInt("png_interlaced", 0);
                Parameters.AddInt("png_cmpressionlevel", Globals.REG_EXPORT_PNG_DEFAULTCOMPRESSIONLEVEL);
            }
            else if (format == ExportFormat.webp)
            {
                Parameters.AddString("filename", "tmp.webp");
                Parameters.AddInt("webp_lossless", 1);

                ExportSettingsWEBP webp = new ExportSettingsWEBP();
                webp.init();
                // init must run first, because an empty preset list would add no webp_preset_
                // entries. The default Outdoor preset adds its four values, e.g. sns-strength 80.
                webp.AddPresetValuesToCommandParameters(Parameters, webp.DefaultPreset);
            }

            return Parameters;
        }
    }
}
