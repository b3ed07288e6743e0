/*
 * Holds the shared constants and lookup helpers the rest of the application reads. These are
 * numeric picture ids and id offsets, window-message numbers, single-bit command prefixes,
 * setting-name strings with some default values, and help-topic ids. Each static method is a
 * switch table keyed on a MainCommands value or a parameter-id string, and none keeps state of its
 * own, so they can be called in any order. Text lookups come as a plain string or as a
 * TranslationObject tied to a WPF target and property, and the toolbar lookup falls back to the
 * main-menu one. Permission checks read flags from a PoApp.AppFeatures value, and the folder
 * helpers build paths that end in a backslash.
 */
using System;
using System.IO;
using Photooptimizer.Interop.classes;
using System.Windows;
using Ash_Lang2.Interop;


namespace Photooptimizer.classes
{
    /// <summary>
    /// Every member is const or static, so callers reach each value and helper as Globals.Name
    /// without creating an instance. Every static field is readonly, so no member can be reassigned
    /// after the type is initialised, and the helpers below keep no state between calls.
    /// </summary>
    public class Globals 
    {
        // define the classes for the access from plugins and imageeffects and image markup
        public const int PictureIdOriginal = 0;
        /// <summary>
        /// These picture ids are const, and C# copies a const value into each compiled caller. A
        /// plugin or other assembly built against one of these numbers keeps the old number until
        /// it is rebuilt. Renumbering an existing id therefore leaves old and new callers using
        /// different numbers for the same slot, while adding a fresh, unused number affects no
        /// existing caller.
        /// </summary>
        public const int PictureIdModified = 1;
        public const int PictureIdLive = 2;

        /// <summary>
        /// Ids from here up to 14 must stay pairwise distinct and keep clear of 9, as the comments
        /// below explain. Two slots sharing a number could not be told apart by any code that
        /// compares ids, so a new slot needs a number not yet in the list.
        /// </summary>
        public const int PictureIdRedEye = 3;
        public const int PictureIdRotetedPreview45 = 4;
        public const int PictureIdWatermarkOverlay = 5;
        public const int PictureIdBleaching = 6;
        public const int PictureIdCloneArea = 7;
        public const int PictureIdRemoveSpot = 8;
        // For the IImageView interface, the value of 9 is already taken for "PictureIdImageFilter" (which only gets used with COM plug-ins).

        // Although technically not needed since this is computed as preview, the value 9 cannot be used since this is taken in CPoIImageView.
        // Therefore, re-use the value 10. This value can be also used by plugins.
        public const int PictureIdRotetedPreview225 = 10;

        /// <summary>
        /// Numbering resumes at 11 because 10 was taken out of order above. The full set of plain
        /// ids is 0 to 8 and 10 to 14, with 9 as the only gap.
        /// </summary>
        public const int PictureIdXCut = 11;
        public const int PictureIdChangeBackgroundBG = 12;
        public const int PictureIdChangeBackgroundFG = 13;
        /// <summary>
        /// This is the highest plain id. The offsets below start at 1000, so any offset id built by
        /// adding a non-negative value to an offset is at least 1000 and can never equal a plain
        /// id. The offsets are also 2000 apart. Background ids run from 1000 to 2999 and frame ids
        /// from 3000 to 4999 as long as the added value stays below 2000, and overlay ids start at
        /// 5000.
        /// </summary>
        public const int PictureIdModified100Percent = 14;

        // when ignore modified is applied, this is the offset of the background image id (background image is unique for each result!). 
        public const int PictureIdViewImageBackgroundOffset = 1000;

        // when ignore modified is applied, this is the offset of the frame image id
        public const int PictureIdViewImageFrameOffset = 3000;

        // when ignore modified is applied, this is the offset of the overlay image id
        public const int PictureIdViewImageOverlayOffset = 5000;

        public const int SECURITY_VALUE = 874188716;
        /// <summary>
        /// Base for the custom message numbers below. 0x700 is 1792, so WM_USER_TEST_HANDLE works
        /// out to 1892 and WM_USER_PROGRESS to 1942. Changing this base moves both derived numbers
        /// by the same amount, because they are computed from it at compile time.
        /// </summary>
        public const int WM_USER = 0x700;

        // message sent when test handle is called
        public const int WM_USER_TEST_HANDLE = WM_USER + 100;

        // message sent when progress is reported
        public const int WM_USER_PROGRESS = WM_USER + 150;

        // available toolbar commands
        public static readonly UInt64 toolbarAllowedPrefix = 0x1000000000000000;
        /// <summary>
        /// Each prefix is a single set bit, four bits apart. The one above is bit 60, and this one
        /// and the following ones are bits 56, 52, 48, 44 and 40. Because no two share a bit, they
        /// can be combined with OR in one UInt64 and tested separately with AND. They are static
        /// readonly rather than const, so they cannot appear as case labels in a switch.
        /// </summary>
        public static readonly UInt64 directCommandprefix = 0x100000000000000;
        public static readonly UInt64 viewModePrefix = 0x10000000000000;
        public static readonly UInt64 ainetprefix = 0x1000000000000;
        public static readonly UInt64 batchallowedprefix = 0x100000000000;
        /// <summary>
        /// This is the lowest of the six prefix bits, 1 shifted left by 40. Anything kept in the
        /// lower 40 bits of the same UInt64 never touches a prefix bit, so those bits stay free for
        /// other data.
        /// </summary>
        public static readonly UInt64 stayopenUndoPrefix = 0x10000000000;

        // Maximum size used for live previews (like filter clone)
        public static readonly int PreviewThumbnailSize = 200;
        /// <summary>
        /// Like the preview size above, this is static readonly, so every caller reads the field at
        /// run time. A changed value here reaches callers in other assemblies without recompiling
        /// them, unlike the const picture ids.
        /// </summary>
        public static readonly int PreviewRotationMaxAngle = 140;
        /// <summary>
        /// This item limit is a plain int of 3000. As a readonly field it can be read but not
        /// reassigned anywhere, so it stays fixed for the life of the process.
        /// </summary>
        public static readonly int MaximumItemsInListview = 3000;

        /// <summary>
        /// Setting-name strings start here. Code that looks entries up by these strings sees a
        /// different entry once a value is edited, while renaming a field without touching its
        /// value changes nothing at run time. The field names carry a REG_ prefix, but a few of the
        /// fields below hold default numbers instead of names.
        /// </summary>
        public static readonly string REG_FIRSTSTART = "firstStart";
        public static readonly string REG_LASTFOLDER = "lastFolder";
        public static readonly string REG_LASTFOLDER_LUTFOLDER = "lastLutFolder";
        public static readonly string REG_EXAMPLE_FOLDER = "exampleFolder";
        public static readonly string REG_OPENFILE_LASTFOLDER = "openfileLastFolder";
        public static readonly string REG_VIEWMODENAME = "viewMode";
        public static readonly string REG_WATERMARK_STATE = "watermarkState";
        public static readonly string REG_WATERMARK_ASPECTRATIO = "watermarkAspectRatio";
        public static readonly string REG_WATERMARK_TEXT = "watermarkText";
        public static readonly string REG_WATERMARK_URI = "watermarkUri";
        public static readonly string REG_WATERMARK_LASTFOLDER = "lastWatermarkFolder";
        public static readonly string REG_WATERMARK_FONTNAME = "watermarkFontName";
        public static readonly string REG_WATERMARK_FONTCOLOR = "watermarkFontColor";
        public static readonly string REG_WATERMARK_FONTSTYLE = "watermarkFontStyle";
        public static readonly string REG_WATERMARK_OPACITY = "watermarkOpacity";
        public static readonly string REG_WATERMARK_POSX = "watermarkPosX";
        public static readonly string REG_WATERMARK_POSY = "watermarkPosY";
        public static readonly string REG_WATERMARK_SCALEX = "watermarkScaleX";
        public static readonly string REG_WATERMARK_SCALEY = "watermarkScaleY";
        public static readonly string REG_CHANGEBACKGROUND_LASTFOLDER = "lastchangeBGFolder";
        public static readonly string REG_CHANGEBACKGROUND_OPACITY = "changeBGOpacity";
        public static readonly string REG_CHANGEBACKGROUND_ASPECTRATIO = "chnageBGAspectRatio";
        public static readonly string REG_WALLPAPER_MODE = "wallpapermode";
        public static readonly string REG_IMAGEAGE_COLORMODE = "imageageColorMode";
        public static readonly string REG_IMAGEAGE_BACKGROUND = "imageageBackground";
        public static readonly string REG_IMAGEAGE_BRIGHTNESS = "imageageBrightness";
        public static readonly string REG_IMAGEAGE_CONTRAST = "imageageContrast";
        public static readonly string REG_IMAGEFRAME_FRAME = "imageframeFrame";
        public static readonly string REG_IMAGEOVERLAY_OVERLAY = "imageoverlayoverlay";
        public static readonly string REG_IMAGEFILTERS_STANDARD = "imageeffectsStandard";
        public static readonly string REG_IMAGEFILTERS_OWN = "imageeffectsOwn";
        public static readonly string REG_EDITRECT_MINHEIGHT = "editRectMinHeight";
        public static readonly string REG_EDITRECT_MINWIDTH = "editRectMinWidth";
        public static readonly string REG_BUTTONCOMMAND_PREF = "usertoolcommands_";
        public static readonly string REG_FILELISTSTATE = "fileliststate";
        public static readonly string REG_FILELISTSCALE = "filelistscale";
        public static readonly string REG_ROTATE_BGCOLOR = "rotateBGColor";
        public static readonly string REG_SHEAR_BGCOLOR = "shearBGColor";
        public static readonly string REG_WAVE_BGCOLOR = "waveBGColor";
        public static readonly string REG_ROTATE_MODE = "rotateMode";
        public static readonly string REG_RESIZE_SIZE = "resizeSize";
        public static readonly string REG_REMOVESPOT_RADIUS = "removespotRadius";
        public static readonly string REG_CLONEAREA_RADIUS = "cloneareaRadius";
        public static readonly string REG_XCUT_BGCOLOR = "xcutBGColor";
        public static readonly string REG_CURRENT_LANGUAGE = "langID";
        public static readonly string REG_STOREMETADATA = "storeMetaData";
        public static readonly string REG_USESYSTEMPRINTDIALOG = "useSystemPrintDialog";
        public static readonly string REG_USEORIGINALFILEDATE = "useOriginalFileDate";
        /// <summary>
        /// The value jpegQuality also appears in REG_EXPORT_JPEG_QUALITY further down, so both
        /// fields name the same key string. Any read or write through one of them addresses the
        /// same entry as the other.
        /// </summary>
        public static readonly string REG_JPEGQUALITY = "jpegQuality";
        /// <summary>
        /// This is a default number, not a key string, though it sits among the keys. It is the
        /// quality value of 92 paired with the jpegQuality keys.
        /// </summary>
        public static readonly int JPEG_DEFAULT_QUALITY = 92;
        public static readonly string REG_INVERTMOUSEWHEEL = "invertMousewheel";
        public static readonly string REG_ADDSUBFOLDER = "addSubfolder";
        public static readonly string REG_SORTLIST = "sortList";
        public static readonly string REG_SORTDIRECTION = "sortDirection";
        public static readonly string REG_LAST_SAVEAS_DIRECTORY = "lastSaveAsDirectory";
        public static readonly string REG_FIRSTROWHEIGHT = "firstrowheight";
        public static readonly string REG_SECONDROWHEIGHT = "secondrowheight";
        public static readonly string REG_FIRSTCOLUMNWIDTH = "firstcolumnwidth";
        public static readonly string REG_SECONDCOLUMNWIDTH = "seconcolumnwidth";
        public static readonly string REG_DONT_SHOW_ASHUPLOAD_DISCLAIMER = "dontShowAshuploadDisclaimer";
        public static readonly string REG_WINDOW_RECT_X = "window_rect_x";
        public static readonly string REG_WINDOW_RECT_Y = "window_rect_y";
        public static readonly string REG_WINDOW_RECT_WIDTH = "window_rect_width";
        public static readonly string REG_WINDOW_RECT_HEIGHT = "window_rect_height";
        public static readonly string REG_WINDOW_MAXIMIZED = "window_maximized";
        public static readonly string REG_SHOW_PROCESSINGFEEDBACK = "show_Processing_Feedback";
        public static readonly string REG_SHOW_SINGLEFEEDBACK = "show_Single_Feedback";
        /// <summary>
        /// Default of 0 for the processing-feedback setting. It is an int rather than a bool, so
        /// whatever reads it compares against this number.
        /// </summary>
        public static readonly int SHOWPROCESSINGFEEDBACK_DEFAULT = 0;
        public static readonly string REG_PRINTDIALOG_TOP_MARGIN = "printdialog_margintop";
        public static readonly string REG_PRINTDIALOG_BOTTOM_MARGIN = "printdialog_marginbottom";
        public static readonly string REG_PRINTDIALOG_LEFT_MARGIN = "printdialog_marginleft";
        public static readonly string REG_PRINTDIALOG_RIGHT_MARGIN = "printdialog_marginright";
        public static readonly string REG_PRINTDIALOG_IMAGE_SPACING = "printdialog_imagespacing";
        public static readonly string REG_PRINTDIALOG_IMAGE_SIZE_HEIGHT = "printdialog_imagesize_height";
        public static readonly string REG_PRINTDIALOG_IMAGE_SIZE_WIDTH = "printdialog_imagesize_width";
        public static readonly string REG_PRINTDIALOG_SHOW_GRIDLINES = "printdialog_show_gridlines";
        public static readonly string REG_PRINTDIALOG_IMAGE_SPACING_ENABLED = "printdialog_image_spacing_enabled";
        public static readonly string REG_PRINTDIALOG_IMAGES_PER_PAGE = "printdialog_images_per_page";
        /// <summary>
        /// Size, colour and font that a print header or footer starts with.
        /// </summary>
        public static readonly int HEADERTEXTSIZE_DEFAULT = 12;
        /// <summary>
        /// The colour uses the #RRGGBB hex form, with all three channels at zero, which is black.
        /// </summary>
        public static readonly string HEADERTEXTCOLOR_DEFAULT = "#000000";
        public static readonly string HEADERFONT_DEFAULT = "Arial";
        public static readonly string REG_CUT_ASPECTRATIOMODE = "cuttAspectRatioMode";
        public static readonly string REG_FILELIST_SORTMETHOD = "filelistSortMethod";
        public static readonly string REG_EXPORT_MODE = "exportmode";
        public static readonly string REG_EXPORT_REMOVEMETADATA = "removemetadata";
        /// <summary>
        /// Same string as REG_JPEGQUALITY above. The general setting and the export setting
        /// therefore share one key, and a change made through either field is seen through the
        /// other.
        /// </summary>
        public static readonly string REG_EXPORT_JPEG_QUALITY = "jpegQuality";
        public static readonly string REG_EXPORT_JPEG_CHROMASETTINGS = "jpegchromasetting";
        public static readonly string REG_EXPORT_PNG_REMOVEALPHA = "pngremovealpha";
        public static readonly string REG_EXPORT_PNG_COMPRESSIONLEVEL = "pngcompressionlevel";
        public static readonly string REG_EXPORT_PNG_INTERLACED = "pnginterlaced";
        public static readonly string REG_EXPORT_PNG_PRESETVALUE = "pngpreset";
        public static readonly string REG_EXPORT_WEBP_PRESET = "webppreset";
        public static readonly string REG_EXPORT_WEBP_LOSSLESS = "webplossless";
        public static readonly string REG_EXPORT_WEBP_QUALITY = "webpquality";
        /// <summary>
        /// Despite the REG_ prefix, this field and the next hold default numbers, not key strings.
        /// They are 75 for WebP quality and 7 for the PNG compression level.
        /// </summary>
        public static readonly int REG_EXPORT_WEBP_DEFAULT_QUALITY = 75;
        public static readonly int REG_EXPORT_PNG_DEFAULTCOMPRESSIONLEVEL = 7;

        /// <summary>
        /// Help-topic ids start here. MainCommandToHelpId returns some of them for their matching
        /// commands and an empty string for commands it does not map. The others are read directly
        /// by whatever code needs a specific topic.
        /// </summary>
        public static readonly string HelpIDUninstallInstructions = "pop_uninstall_instructions";
        public static readonly string HelpIDCutAndScale = "pop_cutandscale_module";
        public static readonly string HelpIDPerspective = "pop_perspective_module";
        public static readonly string HelpIDRotate = "pop_rotate_module";
        public static readonly string HelpIDCut = "pop_cut_module";
        public static readonly string HelpIDImageAge = "pop_imageage_module";
        public static readonly string HelpIDImageOverlay = "pop_imageoverlay_module";
        public static readonly string HelpIDWatermark = "pop_watermark_module";
        public static readonly string HelpIDText = "pop_text_module";
        public static readonly string HelpIDRedEye = "pop_redeye_module";
        public static readonly string HelpIDBleaching = "pop_bleaching_module";
        public static readonly string HelpIDCloneArea = "pop_clonearea_module";
        public static readonly string HelpIDRemoveSpot = "pop_removespot_module";
        public static readonly string HelpIDSettings = "pop_settings_module";
        public static readonly string HelpIDToolbar = "pop_toolbar_module";
        public static readonly string HelpIDWallpaper = "pop_wallpaper_module";
        public static readonly string HelpIDReduceNoise = "pop_reducenoise_module";
        public static readonly string HelpIDMedian = "pop_median_module";
        public static readonly string HelpIDBlur = "pop_blur_module";
        public static readonly string HelpIDSharpen = "pop_sharpen_module";
        public static readonly string HelpIDColorTone = "pop_colortone_module";
        public static readonly string HelpIDPrintDialog = "pop_printdialog";
        public static readonly string HelpIDExportDialogSingleExtension = "pop_exportdialog_single";
        public static readonly string HelpIDExportDialogMultipleExtension = "pop_exportdialog_multiple";
        /// <summary>
        /// HelpIDContents and HelpIDContent hold the identical string, so either field leads to the
        /// same topic.
        /// </summary>
        public static readonly string HelpIDContents = "pop_contents";
        public static readonly string HelpIDContent = "pop_contents";
        public static readonly string HelpIDExportMail = "pop_export_mail";
        public static readonly string HelpIDExportAshupload = "pop_export_ashupload";
        public static readonly string HelpIDBrightnessContrast = "pop_brightnesscontrast_module";
        public static readonly string HelpIDGamma = "pop_gamma_module";
        public static readonly string HelpIDHueSaturation = "pop_saturation_module";
        public static readonly string HelpIDColorCorrection = "pop_ColorCorrection_module";
        public static readonly string HelpIDWave = "pop_wave_module";
        public static readonly string HelpIDShear = "pop_shear_module";
        public static readonly string HelpIDSwirl = "pop_swirl_module";
        public static readonly string HelpIDCharcoal = "pop_charcoal_module";
        public static readonly string HelpIDSketch = "pop_sketch_module";
        public static readonly string HelpIDEmboss = "pop_emboss_module";
        public static readonly string HelpIDOilpaint = "pop_oilpaint_module";
        public static readonly string HelpIDPosterize = "pop_posterize_module";
        public static readonly string HelpIDShade = "pop_shade_module";
        public static readonly string HelpIDThresholdadaptive = "pop_thresholdadaptive_module";
        public static readonly string HelpIDSolarize = "pop_solarize_module";
        public static readonly string HelpIDSpread = "pop_spread_module";
        public static readonly string HelpIDThreshold = "pop_threshold_module";
        public static readonly string HelpIDBlueshift = "pop_blueshift_module";
        public static readonly string HelpIDBluradaptive = "pop_bluradaptive_module";
        public static readonly string HelpIDBlurmotion = "pop_blurmotion_module";
        public static readonly string HelpIDSharpenadaptive = "pop_sharpenadaptive_module";
        public static readonly string HelpIDResize = "pop_resize_module";
        public static readonly string HelpIDEyeBleach = "pop_eyebleach_module";
        public static readonly string HelpIDLipsColor = "pop_lipscolor_module";
        public static readonly string HelpIDImageFrame = "pop_imageframe_module";
        public static readonly string HelpIDImplode = "pop_imageimplode_module";
        public static readonly string HelpIDLightCurves = "pop_lightcurves_module";
        /// <summary>
        /// MainCommandToHelpId returns this id for the standard-filters command, and
        /// HelpIDFiltersUser for the own-filters command.
        /// </summary>
        public static readonly string HelpIDFiltersPelmerel = "pop_imagefilters_default";
        public static readonly string HelpIDFiltersUser = "pop_imagefilters_own";
        public static readonly string HelpIDFiltersAddFolder = "pop_imagefilters_addFolder";
        public static readonly string HelpIDMixNoise = "pop_mix_noise_module";
        public static readonly string HelpIDMixColor = "pop_mix_color_module";
        public static readonly string HelpIDMixRotateMirror = "pop_mix_rotate_mirror_module";
        public static readonly string HelpIDMaxImages = "pop_maxnumber_images";
        /// <summary>
        /// This is a bare file name with no folder. To build a full path, join it to a folder
        /// passed through CorrectFolderName, which supplies the trailing backslash.
        /// </summary>
        public static readonly string FavoritesFileName = "favorites.xml";


        /// <summary>
        /// Turns a raw long into a MainCommands value only when the number equals a defined member;
        /// every other number becomes usertoolsnone. Callers can therefore pass the result on
        /// without checking membership again.
        /// </summary>
        public static MainCommands GetValidMainCommand(long nId)
        {
            // try to find this value
            Array cValues = Enum.GetValues(typeof(MainCommands));
            // A cast from a number to an enum never throws and never checks membership.
            // (MainCommands)nId simply carries the number, so an undefined id would slip through
            // without the loop below.
            MainCommands cCommand = (MainCommands)nId;

            // Linear scan over every defined member, so its cost grows with the size of the enum,
            // and the first equal value returns at once. Each element comes back boxed as object
            // and is cast back to MainCommands for the comparison. A number that is a bitwise
            // combination of members matches nothing unless that exact number is itself a member.
            foreach (object o in cValues)
            {
                if ((MainCommands)o == cCommand)
                {
                    return cCommand;
                }
            }
            // Reached for any number that no member has. The caller gets usertoolsnone, the same
            // value GetDefaultUserTool returns for slots it does not fill, rather than an
            // exception.
            return MainCommands.usertoolsnone;
        }
        /// <summary>
        /// Maps a live-action parameter id to display text by returning Lang._ called with a
        /// per-parameter key and English text. Each case label is a const string from
        /// LiveActionParameter.Constants, because C# string switch cases need compile-time
        /// constants. Two constants with equal values would not compile, so every id here is
        /// distinct.
        /// </summary>
        public static string TranslateLiveActionParam(string sId)
        {
            // A string switch compares exactly and is case-sensitive. A null id, or one that
            // differs only in letter case from a constant, matches no case and goes to default.
            switch (sId)
            {
                case LiveActionParameter.Constants.Brightness:
                    return Lang._("Photooptimizer.Param.Brightness", "Brightness");
                case LiveActionParameter.Constants.Contrast:
                    return Lang._("Photooptimizer.Param.Contrast", "Contrast");
                case LiveActionParameter.Constants.Hue:
                    return Lang._("Photooptimizer.Param.Hue", "Hue");
                case LiveActionParameter.Constants.Saturation:
                    return Lang._("Photooptimizer.Param.Saturation", "Saturation");
                case LiveActionParameter.Constants.Temperature:
                    return Lang._("Photooptimizer.Param.Temperature", "Temperature");
                case LiveActionParameter.Constants.Gamma:
                    return Lang._("Photooptimizer.Param.Gamma", "Gamma");
                case LiveActionParameter.Constants.Lightness:
                    return Lang._("Photooptimizer.Param.Lightness", "Lightness");
                case LiveActionParameter.Constants.Radius:
                    return Lang._("Photooptimizer.Param.Radius", "Radius");
                case LiveActionParameter.Constants.Strength:
                    return Lang._("Photooptimizer.Param.Strength", "Strength");
                case LiveActionParameter.Constants.Angle:
                    return Lang._("Photooptimizer.Param.Angle", "Angle");
                // The four corner values x1, x2, y1 and y2 keep short lowercase English text,
                // unlike the capitalised words used by the other parameters.
                case LiveActionParameter.Constants.X1VALUE:
                    return Lang._("Photooptimizer.Param.X1Value", "x1");
                case LiveActionParameter.Constants.X2VALUE:
                    return Lang._("Photooptimizer.Param.X2Value", "x2");
                case LiveActionParameter.Constants.Y1VALUE:
                    return Lang._("Photooptimizer.Param.Y1Value", "y1");
                case LiveActionParameter.Constants.Y2VALUE:
                    return Lang._("Photooptimizer.Param.Y2Value", "y2");                    
                case LiveActionParameter.Constants.ColorMode:
                    return Lang._("Photooptimizer.Param.ColorMode", "Color mode");
                case LiveActionParameter.Constants.Background:
                    return Lang._("Photooptimizer.Param.Background", "Background");
                case LiveActionParameter.Constants.Overlay:
                    return Lang._("Photooptimizer.Param.Overlay", "Overlay");
                case LiveActionParameter.Constants.Frame:
                    return Lang._("Photooptimizer.Param.Frame", "Frame");
				case LiveActionParameter.Constants.Level:
					return Lang._("Photooptimizer.Param.Level", "Level");
				case LiveActionParameter.Constants.Dither:
					return Lang._("Photooptimizer.Param.Dither", "Dither");
                case LiveActionParameter.Constants.XPercent:
                    return Lang._("Photooptimizer.Param.XPercent", "Width (%)");
                case LiveActionParameter.Constants.YPercent:
                    return Lang._("Photooptimizer.Param.YPercent", "Height (%)");
                case LiveActionParameter.Constants.Size:
                    return Lang._("Photooptimizer.Param.Size", "Size");
                case LiveActionParameter.Constants.Azimuth:
                    return Lang._("Photooptimizer.Param.Azimuth", "Azimuth");
                case LiveActionParameter.Constants.Elevation:
                    return Lang._("Photooptimizer.Param.Elevation", "Elevation");
                // The two flag-like parameters here get sentence-style English text rather than a
                // single noun, so their labels are much longer than the rest.
                case LiveActionParameter.Constants.DISABLECOLORSHADING:
                    return Lang._("Photooptimizer.Param.ColorShading", "Disable color shading");
                case LiveActionParameter.Constants.ADDITIONALGREYSCALE:
                    return Lang._("Photooptimizer.Param.AdditionalGreyscale", "Convert image to greyscale first");
                case LiveActionParameter.Constants.X:
                    return Lang._("Photooptimizer.Param.X", "X");
                case LiveActionParameter.Constants.Y:
                    return Lang._("Photooptimizer.Param.Y", "Y");
                case LiveActionParameter.Constants.XAngle:
                    return Lang._("Photooptimizer.Param.XAngle", "Angle (X)");
                case LiveActionParameter.Constants.YAngle:
                    return Lang._("Photooptimizer.Param.YAngle", "Angle (Y)");
                case LiveActionParameter.Constants.Solarize:
                    return Lang._("Photooptimizer.Param.Solarize", "Solarize");
                case LiveActionParameter.Constants.Amount:
                    return Lang._("Photooptimizer.Param.Amount", "Amount");
                case LiveActionParameter.Constants.Offset:
                    return Lang._("Photooptimizer.Param.Offset", "Offset");
                case LiveActionParameter.Constants.Width:
                    return Lang._("Photooptimizer.Param.Width", "Width");
                case LiveActionParameter.Constants.Height:
                    return Lang._("Photooptimizer.Param.Height", "Height");
                case LiveActionParameter.Constants.Threshold:
                    return Lang._("Photooptimizer.Param.Threshold", "Threshold");
                case LiveActionParameter.Constants.DashLength:
                    return Lang._("Photooptimizer.Param.DashLength", "Dash length");
                case LiveActionParameter.Constants.Amplitude:
                    return Lang._("Photooptimizer.Param.Amplitude", "Amplitude");
                case LiveActionParameter.Constants.WaveLength:
                    return Lang._("Photooptimizer.Param.Wave Length", "Wave length");
                case LiveActionParameter.Constants.Factor:
                    return Lang._("Photooptimizer.Param.Factor", "Factor");
                case LiveActionParameter.Constants.Sigma:
                    return Lang._("Photooptimizer.Param.Sigma", "Sigma");
                case LiveActionParameter.Constants.Opacity:
                    return Lang._("Photooptimizer.Param.Opacity", "Opacity");
                // Red, green and blue channel parameters. Each key follows the same
                // Photooptimizer.Param.Name pattern as the rest of this switch.
                case LiveActionParameter.Constants.COLORRED:
                    return Lang._("Photooptimizer.Param.ColorRed", "Red");

                case LiveActionParameter.Constants.COLORGREEN:
                    return Lang._("Photooptimizer.Param.ColorGreen", "Green");

                case LiveActionParameter.Constants.COLORBLUE:
                    return Lang._("Photooptimizer.Param.ColorBlue", "Blue");
                // The default text is a literal that is not passed through Lang._. An unmapped id
                // therefore shows the same word whatever language is active, and adding a
                // parameter constant without a case here leads to this text.
                default:
                    return "unknown";
            }
        }
            

        /// <summary>
        /// Returns the default command for user-tool slot nId. There are two fixed layouts: one
        /// used when either restricting flag in features is set, and one used otherwise. Any slot
        /// number outside the chosen layout returns usertoolsnone.
        /// </summary>
        public static MainCommands GetDefaultUserTool(int nId, PoApp.AppFeatures features)
        {
            // With either bAllowOnlyPOPro26CommandsInToolbar or bAllowOnlyPO11CommandsInToolbar
            // set, optimizeall takes slot 0. Every other default moves one slot to the right,
            // giving six slots numbered 0 to 5.
            if (features.bAllowOnlyPOPro26CommandsInToolbar || features.bAllowOnlyPO11CommandsInToolbar)
            {
                switch (nId)
                {
                    // Example: nId 3 gives rotate_l here but rotate_r in the layout below, because
                    // of the one-slot shift. nId 0 gives optimizeall here and undo below.
                    case 0:
                        return MainCommands.optimizeall;
                    case 1:
                        return MainCommands.undo;
                    case 2:
                        return MainCommands.undo_all;
                    case 3:
                        return MainCommands.rotate_l;
                    case 4:
                        return MainCommands.rotate_r;
                    case 5:
                        return MainCommands.settings;

                }
                // Slot 6 and above, and any negative nId, land here. So does any slot the switch
                // above has no case for.
                return MainCommands.usertoolsnone;
            }
            // Five-slot layout, numbered 0 to 4, without optimizeall. It holds undo, undo_all,
            // rotate_l, rotate_r and settings, in that order.
            switch (nId)
            {
                case 0:
                    return MainCommands.undo;
                case 1:
                    return MainCommands.undo_all;
                case 2:
                    return MainCommands.rotate_l;
                case 3:
                    return MainCommands.rotate_r;
                case 4:
                    return MainCommands.settings;


            }
            // Reached for slot 5 and above, or for a negative nId.
            return MainCommands.usertoolsnone;

        }

        /// <summary>
        /// Returns a usage hint for only three commands, bleaching, clonearea and removespot, each
        /// of which asks for a cursor radius. The hint is Lang._ called with a per-tool key and
        /// English text.
        /// </summary>
        public static string GetCommandDescription(MainCommands command)
        {
            switch (command)
            {
                case MainCommands.bleaching:
                    return Lang._("Photooptimizer.Bleaching.Description", "Select a cursor radius. Then, click and drag on the image to bleach the area below the cursor.");
                case MainCommands.clonearea:
                    return Lang._("Photooptimizer.CloneArea.Description", "First, select a cursor radius. Then, click into the image to select the target area. After that, move the second circle to the desired source area to copy its contents into the target area.");
                case MainCommands.removespot:
                    return Lang._("Photooptimizer.RemoveSpot.Description", "Select a cursor radius and click directly into the image to remove a spot underneath the cursor.");
                default:
                    // Every other command gets an empty string, never null, so callers test for
                    // empty when deciding whether to show a hint.
                    return "";

            }

        }


        /// <summary>
        /// Maps a command to its help-topic id from the HelpID fields above. Only the effect
        /// commands listed here have a topic through this path.
        /// </summary>
        public static string MainCommandToHelpId(MainCommands command)
        {
            switch (command)
            {
                // The bare HelpIDColorCorrection here and the Globals.-prefixed names below all
                // refer to fields of this same class, so the prefix makes no difference to the
                // result.
                case MainCommands.color_correction:
                    return HelpIDColorCorrection;
                case MainCommands.image_overlay:
                    return Globals.HelpIDImageOverlay;
                case MainCommands.autoreducenoise:
                    return Globals.HelpIDReduceNoise;
                case MainCommands.median:
                    return Globals.HelpIDMedian;
                case MainCommands.blur:
                    return Globals.HelpIDBlur;
                case MainCommands.sharpen:
                    return Globals.HelpIDSharpen;
                case MainCommands.hue_sat_light:
                    return Globals.HelpIDHueSaturation;
                case MainCommands.bright_contr:
                    return Globals.HelpIDBrightnessContrast;
                case MainCommands.gamma:
                    return Globals.HelpIDGamma;
                case MainCommands.wave:
                    return Globals.HelpIDWave;
                case MainCommands.shear:
                    return Globals.HelpIDShear;
                case MainCommands.swirl:
                    return Globals.HelpIDSwirl;
                case MainCommands.charcoal:
                    return Globals.HelpIDCharcoal;
                case MainCommands.emboss:
                    return Globals.HelpIDEmboss;
                case MainCommands.sketch:
                    return Globals.HelpIDSketch;
                case MainCommands.oilpaint:
                    return Globals.HelpIDOilpaint;
                case MainCommands.posterize:
                    return Globals.HelpIDPosterize;
                case MainCommands.shade:
                    return Globals.HelpIDShade;
                case MainCommands.thresholdadaptive:
                    return Globals.HelpIDThresholdadaptive;
                case MainCommands.solarize:
                    return Globals.HelpIDSolarize;
                // shakeify maps to the Spread topic, matching the Spread text both translation
                // tables give this command.
                case MainCommands.shakeify:
                    return Globals.HelpIDSpread;
                case MainCommands.threshold:
                    return Globals.HelpIDThreshold;
                case MainCommands.blueshift:
                    return Globals.HelpIDBlueshift;
                case MainCommands.blur_adaptive:
                    return Globals.HelpIDBluradaptive;
                case MainCommands.blur_local_motion:
                    return Globals.HelpIDBlurmotion;
                case MainCommands.sharpen_adaptive:
                    return Globals.HelpIDSharpenadaptive;
                case MainCommands.implode:
                    return Globals.HelpIDImplode;

                // The two filter commands get separate topics: the default-filter topic and the
                // own-filter topic.
                case MainCommands.filter_pelmerel:
                    return Globals.HelpIDFiltersPelmerel;
                case MainCommands.filter_user:
                    return Globals.HelpIDFiltersUser;

                // Commands without a case, including many with a HelpID field such as rotate, cut
                // or watermark, return an empty string. Callers must treat empty as "no topic".
                default:
                    return "";
            }
        }

        // ---------------------------------------- Command translation ------------------------------------------------------------------
        #region Command translation
        public static string GetCommandTranslation(MainCommands command)
        {
            // do that in this way for translation by Wingenerator
           Lang._("Photooptimizer.CMainWindow.MenuFile.OpenFile", "Open File...");
           // Its result is discarded, like the call before it. Neither call affects the switch
           // below or the returned text.
           Lang._("Photooptimizer.CMainWindow.MenuSettings.Skins", "Skins...");
            

            // Plain-string text for a command: each case returns Lang._ for a key and English
            // text. Any command without a case returns an empty string, such as usertoolsedit,
            // export_websize or the three mix_ commands. GetMenuTranslationObject keeps a parallel
            // table with its own copy of each key, and a few keys differ between the two. A change
            // to a command's text therefore has to be made in both places.
            switch (command)
            {

            // The empty toolbar placeholder still gets visible text here. usertoolsedit has no
            // case and so returns an empty string.
            case MainCommands.usertoolsnone:
                return Lang._("Photooptimizer.CMainWindow.Menu.None","Empty placeholder");
            // --------------------------------- Format -------------------------------------
            case MainCommands.nextfile:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.NextFile","Next file");
            case MainCommands.prevfile:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.PrevFile","Previous file");
            case MainCommands.store:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.SaveFile","Save");
            case MainCommands.mirror_horizontal:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.MirrorHorizontal","Mirror horizontally");
            case MainCommands.mirror_vertical:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.MirrorVertical","Mirror vertically");
            case MainCommands.rotate_l:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.RotateLeft","Rotate left");
            case MainCommands.rotate_r:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.RotateRight","Rotate right");
            case MainCommands.image_age:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.ImageAge","Image age");
            // autofunctions and autooptimize are separate commands with separate keys and texts,
            // Optimize and Auto optimize.
            case MainCommands.autofunctions:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.AutoImage","Optimize");
            // The key here is MenuEdit.Optimize, while the menu table uses MenuEdit.AutoOptimize
            // for the same command. The plain string and the menu object are therefore looked up
            // under different keys.
            case MainCommands.autooptimize:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.Optimize","Auto optimize");
            case MainCommands.effectsfolder:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.ManageEffectsFolder","Manage effect folders");
            case MainCommands.red_eye:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.CorrectRedEyes","Remove red eyes");
            case MainCommands.settings:
                return Lang._("Photooptimizer.CMainWindow.MenuSettings.Settings","General options...");
            case MainCommands.saveas:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.SaveFileAs","Save copy");
            case MainCommands.openfolder:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.AddFolder","Add folder...");
            case MainCommands.openfile:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.AddFile","Add file...");
            case MainCommands.remove_file:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.RemoveFile","Remove");
            case MainCommands.clear_list:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.ClearList","Clear list");
            case MainCommands.exitprogram:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.ExitProgram","Exit");
            case MainCommands.print:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.Print","Print...");
            case MainCommands.delete:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.Delete","Delete...");
            case MainCommands.perspective:
                return Lang._("Photooptimizer.Menu.Perspective","Perspective");
            // color_correction and mn_correction_new both read Correction in English but use
            // different keys, so their translations can diverge.
            case MainCommands.color_correction:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.Correction","Correction");
            case MainCommands.undo:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.Undo","Undo");
            case MainCommands.undo_all:
                return Lang._("Photooptimizer.CMainWindow.UndoAll","Undo all");
            case MainCommands.helpcontents:
                return Lang._("Photooptimizer.CMainWindow.MenuHelp.Contents","Contents");
            case MainCommands.watermark:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.Watermark","Watermark");
            case MainCommands.arrangevertical:
                return Lang._("Photooptimizer.ArrangeItemsMultipleLines","Arrange items in multiple lines");
            case MainCommands.arrangehorizontal:
                return Lang._("Photooptimizer.ArrangeItemsSingleLine","Arrange items in a single line");
            // --------------------------------- Image Effects -------------------------------------
            case MainCommands.mn_new:
                return Lang._("Photooptimizer.CMainWindow.Basics","Basics");
            case MainCommands.mn_correction_new:
                return Lang._("Photooptimizer.CMainWindow.Correction","Correction");
            case MainCommands.mn_rotate_mirror_new:
                return Lang._("Photooptimizer.CMainWindow.RotateMirror","Rotate / Mirror");
            case MainCommands.mn_face_new:
                return Lang._("Photooptimizer.CMainWindow.Face","Face");
            case MainCommands.mn_effects_new:
                return Lang._("Photooptimizer.CMainWindow.Effects","Effects");
            case MainCommands.mn_eff_new:
                return Lang._("Photooptimizer.CMainWindow.ColorEffects","Color");
            case MainCommands.mn_art_new:
                return Lang._("Photooptimizer.CMainWindow.Artistic","Artistic");
            case MainCommands.bright_contr:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.BrightnessContrast","Brightness / Contrast");
            case MainCommands.hue_sat_light:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.HueSaturation","Hue / Saturation");
            case MainCommands.gamma:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.Gamma","Gamma");
            case MainCommands.mn_eff_sharpen:
                return Lang._("Photooptimizer.CMainWindow.SharpenBlur","Sharpen / Blurs");
            case MainCommands.blur:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.Blur","Blur");
            case MainCommands.sharpen:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.Sharpen","Sharpen");
            case MainCommands.median:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.Median","Median");
            case MainCommands.blur_adaptive:
                return Lang._("Photooptimizer.CMainWindow.BlurAdaptive","Adaptive blur");
            case MainCommands.blur_local_motion:
                return Lang._("Photooptimizer.CMainWindow.BlurMotion","Motion blur");
            case MainCommands.sharpen_adaptive:
                return Lang._("Photooptimizer.CMainWindow.SharpenAdaptive","Adaptive sharpen");
            case MainCommands.wave:
                return Lang._("Photooptimizer.CMainWindow.Wave","Wave");
            case MainCommands.shear:
                return Lang._("Photooptimizer.CMainWindow.Shear","Shear");
            case MainCommands.sketch:
                return Lang._("Photooptimizer.CMainWindow.Sketch","Sketch");
            case MainCommands.charcoal:
                return Lang._("Photooptimizer.CMainWindow.Charcoal","Charcoal");
            case MainCommands.emboss:
                return Lang._("Photooptimizer.CMainWindow.Emboss","Emboss");
            case MainCommands.oilpaint:
                return Lang._("Photooptimizer.CMainWindow.Oilpaint","Oilpaint");
            case MainCommands.posterize:
                return Lang._("Photooptimizer.CMainWindow.Posterize","Posterize");
            case MainCommands.shade:
                return Lang._("Photooptimizer.CMainWindow.Shade","Shade");
            case MainCommands.thresholdadaptive:
                return Lang._("Photooptimizer.CMainWindow.ThresholdAdaptive","Adaptive threshold");
            case MainCommands.solarize:
                return Lang._("Photooptimizer.CMainWindow.Solarize","Solarize");
            case MainCommands.shakeify:
                return Lang._("Photooptimizer.CMainWindow.Spread","Spread");
            case MainCommands.threshold:
                return Lang._("Photooptimizer.CMainWindow.Threshold","Threshold");
            case MainCommands.sepia:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.Sepia","Sepia");
            case MainCommands.greyscale:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.GreyScale","Greyscale");
            case MainCommands.invert:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.InvertColors","Invert colors");
            case MainCommands.autoreducenoise:
                return Lang._("Photooptimizer.CMainWindow.MenuEffects.AutoReduceNoise","Reduce noise");
            case MainCommands.autogamma:
                return Lang._("Photooptimizer.CMainWindow.AutoGamma","Auto gamma");
            case MainCommands.autolevel:
                return Lang._("Photooptimizer.CMainWindow.AutoLevel","Auto level");
            case MainCommands.autodespeckle:
                return Lang._("Photooptimizer.CMainWindow.AutoDespeckle","Auto despeckle");
            // The key is spelled Autocontrast here and AutoContrast in the menu table.
            // autonormalize also differs, with Normalize here and AutoNormalize there.
            case MainCommands.autocontrast:
                return Lang._("Photooptimizer.CMainWindow.Autocontrast","Auto contrast");
            case MainCommands.autosharpen:
                return Lang._("Photooptimizer.CMainWindow.AutoSharpen","Auto sharpen");
            case MainCommands.autonormalize:
                return Lang._("Photooptimizer.CMainWindow.Normalize","Auto normalize");
            case MainCommands.blueshift:
                return Lang._("Photooptimizer.CMainWindow.BlueShift","Blue shift");
            case MainCommands.addnoise:
                return Lang._("Photooptimizer.CMainWindow.AddNoise","Add noise");
            case MainCommands.mn_noise_new:
                return Lang._("Photooptimizer.CMainWindow.Noise","Noise");
            case MainCommands.mn_distort_new:
                return Lang._("Photooptimizer.CMainWindow.Distort","Distort");
            case MainCommands.implode:
                return Lang._("Photooptimizer.CMainWindow.ImplodeExplode","Implode / Explode");
            case MainCommands.light_curves:
                return Lang._("Photooptimizer.Menu.LightCurves","Light Curves");
            case MainCommands.image_frame: 
                return Lang._("Photooptimizer.CMainWindow.ImageFrame","Frame");
            case MainCommands.image_overlay: 
                return Lang._("Photooptimizer.CMainWindow.Overlay","Overlay");
            case MainCommands.zoom_in:
                return Lang._("Photooptimizer.CMainWindow.MenuView.ZoomIn","Zoom in");
            case MainCommands.zoom_out:
                return Lang._("Photooptimizer.CMainWindow.MenuView.ZoomOut","Zoom out");
            case MainCommands.zoom_auto:
                return Lang._("Photooptimizer.CMainWindow.MenuView.ZoomAll","Zoom all");
            case MainCommands.left:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Left","Move left");
            case MainCommands.right:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Right","Move right");
            case MainCommands.up:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Up","Move up");
            case MainCommands.down:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Down","Move down");
            case MainCommands.switch_view:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Switch","Switch");
            case MainCommands.view_original:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Original","Original");
            case MainCommands.view_result:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Result","Result");
            case MainCommands.view_tile_horizont:
                return Lang._("Photooptimizer.CMainWindow.MenuView.TileHorizontal","Tile horizontal");
            case MainCommands.view_tile_vert:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Tilevertical","Tile vertical");
            case MainCommands.about:
                return Lang._("Photooptimizer.CMainWindow.MenuHelp.About","About...");
            case MainCommands.selectall:
                return Lang._("Photooptimizer.CMainWindow.SelectAll","Select all");
            case MainCommands.deselect:
                return Lang._("Photooptimizer.CMainWindow.Deselect","Deselect");
            case MainCommands.optimizeall:
                return Lang._("Photooptimizer.CMainWindow.OptimizeAll","Optimize all");
            case MainCommands.email:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.Email","E-mail");
            case MainCommands.ashwebupload:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.Ashwebupload","Pelmerel Web Upload");
            case MainCommands.wallpaper:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.Wallpaper","Wallpaper");
            case MainCommands.savecompress:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.SaveAndCompress","Save & Compress");
            case MainCommands.deleteallbackups:
                return Lang._("Photooptimizer.CMainWindow.MenuFile.DeleteAllBackups","Delete all backups...");
            case MainCommands.refresh:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Refresh","Refresh");
            case MainCommands.rotate:
                return Lang._("Photooptimizer.CMainWindow.Rotate","Free rotation");
            case MainCommands.cut:
                return Lang._("Photooptimizer.CMainWindow.Menu.Crop","Crop");
            case MainCommands.autorotate:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.AdjustHorizont","Adjust horizontal disalignment");
            case MainCommands.swirl:
                return Lang._("Photooptimizer.CMainWindow.Swirl","Swirl");
            case MainCommands.resize:
                return Lang._("Photooptimizer.CMainWindow.Resize","Resize");
            case MainCommands.window:
                return Lang._("Photooptimizer.CMainWindow.MenuView.Window","Window");
            case MainCommands.fullscreen:
                return Lang._("Photooptimizer.CMainWindow.MenuView.FullScreen","Full screen");
            case MainCommands.language:
                return Lang._("Photooptimizer.CMainWindow.MenuSettings.Language","Language...");
            case MainCommands.text:
                return Lang._("Photooptimizer.CMainWindow.MenuEdit.Text","Text");
            case MainCommands.bleaching:
                return Lang._("Photooptimizer.CMainWindow.Bleaching","Whiten teeth");
            case MainCommands.removespot:
                return Lang._("Photooptimizer.CMainWindow.RemoveSpots","Remove spots");
            case MainCommands.clonearea:
                return Lang._("Photooptimizer.CMainWindow.CloneArea","Clone area");
            case MainCommands.filter_pelmerel:
                return Lang._("Photooptimizer.CMainWindow.StandardFilters","Standard Filters");
            case MainCommands.filter_user:
                return Lang._("Photooptimizer.CMainWindow.OwnFilters","Own Filters");
            case MainCommands.mn_export:
                return Lang._("Photooptimizer.CMainWindow.Export","Export");

            case MainCommands.mn_filter_lutfiles:
                return Lang._("Photooptimizer.CMainWindow.FilterLut", "Filter / LUTs");

            // Any command without a case ends here with an empty string, so a newly added enum
            // member shows no text until a case is written for it.
            default: // is not a povalue
                return "";
            }
        }

        #endregion

        // --------------------------------------- Main menu translation -----------------------------------------
#region Main menu translation

         public static TranslationObject GetMenuTranslationObject(MainCommands command, DependencyObject target, DependencyProperty property)
        {
            // Builds the TranslationObject for a main-menu entry by passing the key, English text,
            // target and property to Lang._to. target and property are handed on untouched.
            // Commands without a case, and usertoolsedit, return null, so callers must handle null
            // before using the result.
            switch (command)
            {
            case MainCommands.usertoolsnone:
                return Lang._to("Photooptimizer.CMainWindow.Menu.None","Empty placeholder", target, property);
            // Explicit null, the same result the default branch would give; the case only makes
            // that outcome visible for usertoolsedit.
            case MainCommands.usertoolsedit:
                return null;
            // --------------------------------- Format -------------------------------------
            case MainCommands.nextfile:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.NextFile","Next file", target, property);
            case MainCommands.prevfile:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.PrevFile","Previous file", target, property);
            case MainCommands.store:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.SaveFile","Save", target, property);
            case MainCommands.mirror_horizontal:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.MirrorHorizontal","Mirror horizontally", target, property);
            case MainCommands.mirror_vertical:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.MirrorVertical","Mirror vertically", target, property);
            case MainCommands.rotate_l:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.RotateLeft","Rotate left", target, property);
            case MainCommands.rotate_r:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.RotateRight","Rotate right", target, property);
            case MainCommands.image_age:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.ImageAge","Image age", target, property);
            case MainCommands.autofunctions:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.AutoImage","Optimize", target, property);
            case MainCommands.autooptimize:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.AutoOptimize","Auto optimize", target, property);
            case MainCommands.effectsfolder:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.ManageEffectsFolder","Manage effect folders", target, property);
            case MainCommands.red_eye:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.CorrectRedEyes","Remove red eyes", target, property);
            case MainCommands.settings:
                return Lang._to("Photooptimizer.CMainWindow.MenuSettings.Settings","General options...", target, property);
            case MainCommands.saveas:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.SaveFileAs","Save copy", target, property);
            case MainCommands.openfolder:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.AddFolder","Add folder...", target, property);
            case MainCommands.openfile:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.AddFile","Add file...", target, property);
            case MainCommands.remove_file:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.RemoveFile","Remove", target, property);
            case MainCommands.clear_list:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.ClearList","Clear list", target, property);
            case MainCommands.exitprogram:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.ExitProgram","Exit", target, property);
            case MainCommands.print:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.Print","Print...", target, property);
            case MainCommands.delete:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.Delete","Delete...", target, property);
            case MainCommands.perspective:
                return Lang._to("Photooptimizer.Menu.Perspective","Perspective", target, property);
            case MainCommands.color_correction:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Correction","Correction", target, property);
            case MainCommands.undo:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Undo","Undo", target, property);
            case MainCommands.undo_all:
                return Lang._to("Photooptimizer.CMainWindow.UndoAll","Undo all", target, property);
            case MainCommands.helpcontents:
                return Lang._to("Photooptimizer.CMainWindow.MenuHelp.Contents","Contents", target, property);
            case MainCommands.watermark:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Watermark","Watermark", target, property);
            case MainCommands.arrangevertical:
                return Lang._to("Photooptimizer.ArrangeItemsMultipleLines","Arrange items in multiple lines", target, property);
            case MainCommands.arrangehorizontal:
                return Lang._to("Photooptimizer.ArrangeItemsSingleLine","Arrange items in a single line", target, property);
            // --------------------------------- Image Effects -------------------------------------
            case MainCommands.mn_new:
                return Lang._to("Photooptimizer.CMainWindow.Basics","Basics", target, property);
            case MainCommands.mn_correction_new:
                return Lang._to("Photooptimizer.CMainWindow.Correction","Correction", target, property);
            case MainCommands.mn_rotate_mirror_new:
                return Lang._to("Photooptimizer.CMainWindow.RotateMirror","Rotate / Mirror", target, property);
            case MainCommands.mn_face_new:
                return Lang._to("Photooptimizer.CMainWindow.Face","Face", target, property);
            case MainCommands.mn_effects_new:
                return Lang._to("Photooptimizer.CMainWindow.Effects","Effects", target, property);
            case MainCommands.mn_eff_new:
                return Lang._to("Photooptimizer.CMainWindow.ColorEffects","Color", target, property);
            case MainCommands.mn_art_new:
                return Lang._to("Photooptimizer.CMainWindow.Artistic","Artistic", target, property);
            case MainCommands.bright_contr:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.BrightnessContrast","Brightness / Contrast", target, property);
            case MainCommands.hue_sat_light:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.HueSaturation","Hue / Saturation", target, property);
            case MainCommands.gamma:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Gamma","Gamma", target, property);
            case MainCommands.mn_eff_sharpen:
                return Lang._to("Photooptimizer.CMainWindow.SharpenBlur","Sharpen / Blurs", target, property);
            case MainCommands.blur:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.Blur","Blur", target, property);
            case MainCommands.sharpen:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.Sharpen","Sharpen", target, property);
            case MainCommands.median:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.Median","Median", target, property);
            case MainCommands.blur_adaptive:
                return Lang._to("Photooptimizer.CMainWindow.BlurAdaptive","Adaptive blur", target, property);
            case MainCommands.blur_local_motion:
                return Lang._to("Photooptimizer.CMainWindow.BlurMotion","Motion blur", target, property);
            case MainCommands.sharpen_adaptive:
                return Lang._to("Photooptimizer.CMainWindow.SharpenAdaptive","Adaptive sharpen", target, property);
            case MainCommands.wave:
                return Lang._to("Photooptimizer.CMainWindow.Wave","Wave", target, property);
            case MainCommands.shear:
                return Lang._to("Photooptimizer.CMainWindow.Shear","Shear", target, property);
            case MainCommands.sketch:
                return Lang._to("Photooptimizer.CMainWindow.Sketch","Sketch", target, property);
            case MainCommands.charcoal:
                return Lang._to("Photooptimizer.CMainWindow.Charcoal","Charcoal", target, property);
            case MainCommands.emboss:
                return Lang._to("Photooptimizer.CMainWindow.Emboss","Emboss", target, property);
            case MainCommands.oilpaint:
                return Lang._to("Photooptimizer.CMainWindow.Oilpaint","Oilpaint", target, property);
            case MainCommands.posterize:
                return Lang._to("Photooptimizer.CMainWindow.Posterize","Posterize", target, property);
            case MainCommands.shade:
                return Lang._to("Photooptimizer.CMainWindow.Shade","Shade", target, property);
            case MainCommands.thresholdadaptive:
                return Lang._to("Photooptimizer.CMainWindow.ThresholdAdaptive","Adaptive threshold", target, property);
            case MainCommands.solarize:
                return Lang._to("Photooptimizer.CMainWindow.Solarize","Solarize", target, property);
            case MainCommands.shakeify:
                return Lang._to("Photooptimizer.CMainWindow.Spread","Spread", target, property);
            case MainCommands.threshold:
                return Lang._to("Photooptimizer.CMainWindow.Threshold","Threshold", target, property);
            case MainCommands.sepia:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.Sepia","Sepia", target, property);
            case MainCommands.greyscale:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.GreyScale","Greyscale", target, property);
            case MainCommands.invert:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.InvertColors","Invert colors", target, property);
            case MainCommands.autoreducenoise:
                return Lang._to("Photooptimizer.CMainWindow.MenuEffects.AutoReduceNoise","Reduce noise", target, property);
            case MainCommands.autogamma:
                return Lang._to("Photooptimizer.CMainWindow.AutoGamma","Auto gamma", target, property);
            case MainCommands.autolevel:
                return Lang._to("Photooptimizer.CMainWindow.AutoLevel","Auto level", target, property);
            case MainCommands.autodespeckle:
                return Lang._to("Photooptimizer.CMainWindow.AutoDespeckle","Auto despeckle", target, property);
            case MainCommands.autocontrast:
                return Lang._to("Photooptimizer.CMainWindow.AutoContrast","Auto contrast", target, property);
            case MainCommands.autosharpen:
                return Lang._to("Photooptimizer.CMainWindow.AutoSharpen","Auto sharpen", target, property);
            case MainCommands.autonormalize:
                return Lang._to("Photooptimizer.CMainWindow.AutoNormalize","Auto normalize", target, property);
            case MainCommands.blueshift:
                return Lang._to("Photooptimizer.CMainWindow.BlueShift","Blue shift", target, property);
            case MainCommands.addnoise:
                return Lang._to("Photooptimizer.CMainWindowAddNoise.","Add noise", target, property);
            case MainCommands.mn_noise_new:
                return Lang._to("Photooptimizer.CMainWindow.Noise","Noise", target, property);
            case MainCommands.mn_distort_new:
                return Lang._to("Photooptimizer.CMainWindow.Distort","Distort", target, property);
            case MainCommands.implode:
                return Lang._to("Photooptimizer.CMainWindow.ImplodeExplode","Implode / Explode", target, property);
            case MainCommands.light_curves:
                return Lang._to("Photooptimizer.Menu.LightCurves","Light Curves", target, property);
            case MainCommands.image_frame: 
                return Lang._to("Photooptimizer.CMainWindow.ImageFrame","Frame", target, property);
            case MainCommands.image_overlay: 
                return Lang._to("Photooptimizer.CMainWindow.Overlay","Overlay", target, property);
            case MainCommands.zoom_in:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.ZoomIn","Zoom in", target, property);
            case MainCommands.zoom_out:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.ZoomOut","Zoom out", target, property);
            case MainCommands.zoom_auto:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.ZoomAll","Zoom all", target, property);
            case MainCommands.left:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Left","Move left", target, property);
            case MainCommands.right:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Right","Move right", target, property);
            case MainCommands.up:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Up","Move up", target, property);
            case MainCommands.down:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Down","Move down", target, property);
            case MainCommands.switch_view:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Switch","Switch", target, property);
            case MainCommands.view_original:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Original","Original", target, property);
            case MainCommands.view_result:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Result","Result", target, property);
            case MainCommands.view_tile_horizont:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.TileHorizontal","Tile horizontal", target, property);
            case MainCommands.view_tile_vert:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Tilevertical","Tile vertical", target, property);
            case MainCommands.about:
                return Lang._to("Photooptimizer.CMainWindow.MenuHelp.About","About...", target, property);
            case MainCommands.selectall:
                return Lang._to("Photooptimizer.CMainWindow.SelectAll","Select all", target, property);
            case MainCommands.deselect:
                return Lang._to("Photooptimizer.CMainWindow.Deselect","Deselect", target, property);
            case MainCommands.optimizeall:
                return Lang._to("Photooptimizer.CMainWindow.OptimizeAll","Optimize all", target, property);
            case MainCommands.email:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.Email","E-mail", target, property);
            case MainCommands.ashwebupload:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.Ashwebupload","Pelmerel Web Upload", target, property);
            case MainCommands.wallpaper:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.Wallpaper","Wallpaper", target, property);
            case MainCommands.savecompress:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.SaveAndCompress","Save & Compress", target, property);
            case MainCommands.deleteallbackups:
                return Lang._to("Photooptimizer.CMainWindow.MenuFile.DeleteAllBackups","Delete all backups...", target, property);
            case MainCommands.refresh:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Refresh","Refresh", target, property);
            case MainCommands.rotate:
                return Lang._to("Photooptimizer.CMainWindow.Rotate","Free rotation", target, property);
            case MainCommands.cut:
                return Lang._to("Photooptimizer.CMainWindow.Menu.Crop","Crop", target, property);
            case MainCommands.autorotate:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.AdjustHorizont","Adjust horizontal disalignment", target, property);
            case MainCommands.swirl:
                return Lang._to("Photooptimizer.CMainWindow.Swirl","Swirl", target, property);
            case MainCommands.resize:
                return Lang._to("Photooptimizer.CMainWindow.Resize","Resize", target, property);
            case MainCommands.window:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.Window","Window", target, property);
            case MainCommands.fullscreen:
                return Lang._to("Photooptimizer.CMainWindow.MenuView.FullScreen","Full screen", target, property);
            case MainCommands.language:
                return Lang._to("Photooptimizer.CMainWindow.MenuSettings.Language","Language...", target, property);
            case MainCommands.text:
                return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Text","Text", target, property);
            case MainCommands.bleaching:
                return Lang._to("Photooptimizer.CMainWindow.Bleaching","Whiten teeth", target, property);
            case MainCommands.removespot:
                return Lang._to("Photooptimizer.CMainWindow.RemoveSpots","Remove spots", target, property);
            case MainCommands.clonearea:
                return Lang._to("Photooptimizer.CMainWindow.CloneArea","Clone area", target, property);
            case MainCommands.filter_pelmerel:
                return Lang._to("Photooptimizer.CMainWindow.StandardFilters","Standard Filters", target, property);
            case MainCommands.filter_user:
                return Lang._to("Photooptimizer.CMainWindow.OwnFilters","Own Filters", target, property);
            case MainCommands.mn_export:
                return Lang._to("Photooptimizer.CMainWindow.Export","Export", target, property);
            case MainCommands.mn_filter_lutfiles:
                return Lang._to("Photooptimizer.CMainWindow.FilterLut", "Filter / LUTs", target, property);
            // --------------------------------- Multilevel menus from toolbar -------------------------------------
            case MainCommands.mix_noise:
                return Lang._to("Photooptimizer.Menu.Noise","Noise", target, property);
            case MainCommands.mix_rotate_mirror:
                return Lang._to("Photooptimizer.Menu.RotateMirror","Rotate / Mirror", target, property);
            case MainCommands.mix_color:
                return Lang._to("Photooptimizer.Menu.Color","Color", target, property);
            // A null result here also reaches toolbar callers, because
            // GetToolMenuTranslationObject falls back to this method.
            default:
                return null;
        }

        }
        /// <summary>
        /// Toolbar variant of the menu lookup. The cases here use toolbar keys, most under
        /// Photooptimizer.Menu, in place of the main-menu ones. Every other command falls through
        /// to GetMenuTranslationObject, so a command missing from both tables ends up null.
        /// </summary>
        public static TranslationObject GetToolMenuTranslationObject(MainCommands command, DependencyObject target, DependencyProperty property)
        {


            switch (command)
            {
                // ------------------- menus were menuitems are in another translation file ---------------------
                case MainCommands.sharpen:
                    // sharpen and mn_eff_sharpen share one key and text here, although the
                    // main-menu table gives them Sharpen and Sharpen / Blurs.
                    return Lang._to("Photooptimizer.Menu.Sharpen","Sharpen", target, property);
                case MainCommands.mn_eff_sharpen:
                    return Lang._to("Photooptimizer.Menu.Sharpen","Sharpen", target, property);
                case MainCommands.implode:
                    return Lang._to("Photooptimizer.Menu.Implode","Implode / Explode", target, property);
                case MainCommands.image_age:
                    return Lang._to("Photooptimizer.Menu.ImageAge","Image Age", target, property);
                case MainCommands.red_eye:
                    return Lang._to("Photooptimizer.Menu.RemoveRedEyes","Remove Red Eyes", target, property);
                case MainCommands.autorotate:
                    return Lang._to("Photooptimizer.Menu.Straighten","Straighten horizon", target, property);
                case MainCommands.perspective:
                    return Lang._to("Photooptimizer.Menu.Perspective","Perspective", target, property);
                // -------------------
                case MainCommands.watermark:
                    // Same key and text as the main-menu entry. Removing this case would give the
                    // same result through the fallback, and the same holds for text just below.
                    return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Watermark","Watermark", target, property);
                case MainCommands.text:
                    return Lang._to("Photooptimizer.CMainWindow.MenuEdit.Text","Text", target, property);
                case MainCommands.blur:
                    return Lang._to("Photooptimizer.Menu.Blur","Blur", target, property);
                case MainCommands.median:
                    return Lang._to("Photooptimizer.Menu.Median","Median", target, property);
                case MainCommands.image_overlay:
                    return Lang._to("Photooptimizer.Menu.ImageOverlay","Image overlay", target, property);
                case MainCommands.mn_filter_lutfiles:
                    return Lang._to("Photooptimizer.CMainWindow.FilterLut", "Filter / LUTs", target, property);
                case MainCommands.email:
                    return Lang._to("Photooptimizer.Menu.Mail","Mail", target, property);
                case MainCommands.wallpaper:
                    return Lang._to("Photooptimizer.Menu.Wallpaper","Wallpaper", target, property);
                case MainCommands.savecompress:
                    return Lang._to("Photooptimizer.CMainWindow.MenuFile.SaveAndCompress", "Save & Compress", target, property);
                case MainCommands.print:
                    return Lang._to("Photooptimizer.Menu.Print","Print", target, property);
                case MainCommands.delete:
                    return Lang._to("Photooptimizer.Menu.Delete","Delete", target, property);
                case MainCommands.rotate:
                    return Lang._to("Photooptimizer.Menu.Rotate","Free Rotation", target, property);
                case MainCommands.cut:
                    return Lang._to("Photooptimizer.CMainWindow.Menu.Crop","Crop", target, property);
                case MainCommands.swirl:
                    return Lang._to("Photooptimizer.Menu.Swirl","Swirl", target, property);
                case MainCommands.resize:
                    return Lang._to("Photooptimizer.CMainWindow.Menu.Resize","Resize", target, property);
                case MainCommands.charcoal:
                    return Lang._to("Photooptimizer.Menu.Charcoal","Charcoal", target, property);
                case MainCommands.emboss:
                    return Lang._to("Photooptimizer.Menu.Emboss","Emboss", target, property);
                case MainCommands.oilpaint:
                    return Lang._to("Photooptimizer.Menu.Oilpaint","Oilpaint", target, property);
                case MainCommands.sketch:
                    return Lang._to("Photooptimizer.Menu.Sketch","Sketch", target, property);
                case MainCommands.posterize:
                    return Lang._to("Photooptimizer.Menu.Posterize","Posterize", target, property);
                case MainCommands.shade:
                    return Lang._to("Photooptimizer.Menu.Shade","Shade", target, property);
                case MainCommands.thresholdadaptive:
                    return Lang._to("Photooptimizer.Menu.ThresholdAdaptive","Adaptive Threshold", target, property);
                case MainCommands.shear:
                    return Lang._to("Photooptimizer.Menu.Shear","Shear", target, property);
                case MainCommands.solarize:
                    return Lang._to("Photooptimizer.Menu.Solarize","Solarize", target, property);
                case MainCommands.shakeify:
                    return Lang._to("Photooptimizer.Menu.Spread","Spread", target, property);
                case MainCommands.threshold:
                    return Lang._to("Photooptimizer.Menu.Threshold","Threshold", target, property);
                case MainCommands.wave:
                    return Lang._to("Photooptimizer.Menu.Wave","Wave", target, property);
                case MainCommands.blueshift:
                    return Lang._to("Photooptimizer.Menu.BlueShift","Blue Shift", target, property);
                case MainCommands.blur_adaptive:
                    return Lang._to("Photooptimizer.Menu.AdaptiveBlur","Adaptive Blur", target, property);
                case MainCommands.blur_local_motion:
                    return Lang._to("Photooptimizer.Menu.MotionBlur","Motion Blur", target, property);
                case MainCommands.sharpen_adaptive:
                    return Lang._to("Photooptimizer.Menu.AdaptiveSharpen","Adaptive Sharpen", target, property);
                case MainCommands.bleaching:
                    return Lang._to("Photooptimizer.Menu.WhitenTeeth","Whiten Teeth", target, property);
                case MainCommands.clonearea:
                    return Lang._to("Photooptimizer.Menu.CloneArea","Clone Area", target, property);
                case MainCommands.removespot:
                    return Lang._to("Photooptimizer.Menu.RemoveSpots","Remove Spots", target, property);
                case MainCommands.image_frame:
                    return Lang._to("Photooptimizer.Menu.ImageFrame","Frame", target, property);
                case MainCommands.ashwebupload:
                    return Lang._to("Photooptimizer.Menu.Ashwebupload","Pelmerel Web Upload", target, property);
                case MainCommands.color_correction:
                    return Lang._to("Photooptimizer.Menu.Correction","Correction", target, property);
                case MainCommands.light_curves:
                    return Lang._to("Photooptimizer.Menu.LightCurves","Light Curves", target, property);

                case MainCommands.mix_rotate_mirror:
                    return Lang._to("Photooptimizer.Menu.RotateMirror","Rotate / Mirror", target, property);
                case MainCommands.mix_color:
                    return Lang._to("Photooptimizer.Menu.Color","Color", target, property);
                case MainCommands.mix_noise:
                    return Lang._to("Photooptimizer.Menu.Noise","Noise", target, property);

                case MainCommands.filter_pelmerel:
                    return Lang._to("Photooptimizer.CMainWindow.StandardFilters","Standard Filters", target, property);
                case MainCommands.filter_user:
                    return Lang._to("Photooptimizer.CMainWindow.OwnFilters","Own Filters", target, property);
                // Fallback to the main-menu table. A null coming back from there is returned
                // unchanged.
                default:
                    return GetMenuTranslationObject(command, target, property);
            }

        }

        #endregion

        /// <summary>
        /// Returns true for exactly the 16 effect commands listed below and false for every other
        /// command, including wave, shear and swirl. A command added to this group must be added as
        /// a case here.
        /// </summary>
        public static bool IsCloseLiveAction(MainCommands command)
        {
            switch (command)
            {
                case MainCommands.blueshift:
                case MainCommands.blur_adaptive:
                case MainCommands.blur_local_motion:
                case MainCommands.charcoal:
                case MainCommands.emboss:
                case MainCommands.oilpaint:
                case MainCommands.shade:
                case MainCommands.sharpen_adaptive:
                case MainCommands.sketch:
                case MainCommands.posterize:
                case MainCommands.threshold:
                case MainCommands.thresholdadaptive:
                case MainCommands.solarize:
                case MainCommands.shakeify:
                case MainCommands.blur:
                case MainCommands.sharpen:
                    return true;
                default:
                    return false;
            }
        }


        /// <summary>
        /// Decides whether command a may be used under the given feature set. When
        /// features.bLockNon2022Commands is false, every command is allowed. When it is true, the
        /// 40 commands listed below are refused and all others allowed.
        /// </summary>
        public static bool isCommandAllowedFreeVersion(MainCommands a,  PoApp.AppFeatures features)
        {

            // no restrictions? everything goes
            if (!features.bLockNon2022Commands)
                return true;
            // The refused list matches the bAllowOnlyFreeCommandsToolbar list in
            // isCommandAllowedToolbarEditor case for case, so keep the two in step when adding a
            // command. Commands absent here stay allowed, for example removespot, charcoal,
            // shakeify, sharpen and blur_adaptive.
            switch (a)
            {
                case MainCommands.mn_filter_lutfiles:

                case MainCommands.emboss:
                case MainCommands.image_age:
                case MainCommands.autorotate:
                case MainCommands.perspective:

                case MainCommands.watermark:
                case MainCommands.text:
                case MainCommands.image_overlay:
                case MainCommands.savecompress:
                case MainCommands.export_websize:

                case MainCommands.sketch:
                case MainCommands.posterize:
                case MainCommands.solarize:
                case MainCommands.blueshift:
                case MainCommands.red_eye:
                case MainCommands.bleaching:
                case MainCommands.clonearea:
                case MainCommands.image_frame:

                case MainCommands.blur:
                case MainCommands.median:
                case MainCommands.blur_local_motion:
                case MainCommands.sharpen_adaptive:
                case MainCommands.swirl:
                case MainCommands.oilpaint:

                case MainCommands.shade:
                case MainCommands.thresholdadaptive:
                case MainCommands.shear:
                case MainCommands.threshold:
                case MainCommands.wave:
                case MainCommands.email:

                case MainCommands.filter_pelmerel:
                case MainCommands.filter_user:
                case MainCommands.optimizeall:
                case MainCommands.ashwebupload:

                case MainCommands.implode:
                case MainCommands.addnoise:

                case MainCommands.sepia:
                case MainCommands.greyscale:
                case MainCommands.invert:
                case MainCommands.autoreducenoise:
                // This one return serves all 40 stacked labels above. C# allows several case
                // labels to share one body only when the earlier labels have no statements of
                // their own, so the groups are separated by blank lines only.
                return false;

               default: // can only be usertool. Returns if it was toolbarcommand
                return true;
            }
        }
    
        /// <summary>
        /// filter_pelmerel reads LUT files from the effects folder under the application directory.
        /// Every other mode uses the per-user local application data folder.
        /// </summary>
        public static string GetDefaultLutFolder(MainCommands mode)
    {
        // The comparison is exact, so every other command, including filter_user, takes the
        // per-user path below.
        if (mode == MainCommands.filter_pelmerel) {
            // Example: a base directory of C:\App\ gives C:\App\effects\default\imageeffects\.
            // CorrectFolderName supplies the separator first if the base directory lacks one.
            return CorrectFolderName(AppDomain.CurrentDomain.BaseDirectory) + @"effects\default\imageeffects\";
        }
        // Applies the same joining step to the local application data folder, then appends a fixed
        // two-level subfolder. The result ends with a backslash, so a file name can be appended
        // directly.
        return CorrectFolderName(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)) + @"Pelmerel\LUT Files\";
    }
    
    
    /// <summary>
    /// Normalises a folder path to backslash separators with a trailing backslash, so callers can
    /// append a file or subfolder name by plain concatenation. A null argument throws at the
    /// Replace call.
    /// </summary>
    public static string CorrectFolderName(string sFolder)
    {
        // Every forward slash becomes a backslash first, so C:/Photos/raw becomes C:\Photos\raw
        // before the ending is checked.
        sFolder = sFolder.Replace("/", @"\");
        // Adds one backslash only when it is missing. C:\Photos becomes C:\Photos\, while
        // C:\Photos\ is returned unchanged, so calling the method twice gives the same result as
        // calling it once.
        if (!sFolder.EndsWith("\\") && !sFolder.EndsWith("/"))
        {
            sFolder += "\\";
        }

        // The returned path always ends in a backslash and contains no forward slash, which both
        // GetDefaultLutFolder branches rely on when appending their subfolders.
        return sFolder;
    }

    /// <summary>
    /// Decides whether command a may be placed in the toolbar editor. The feature flags are checked
    /// in a fixed order and the first flag that is set decides: POPro26, then PO11, then free, then
    /// 20XX. With none of them set, every command is refused. Example: with both
    /// bAllowOnlyPO11CommandsInToolbar and bAllowOnlyFreeCommandsToolbar set, emboss is allowed,
    /// because the PO11 branch answers first.
    /// </summary>
    public static bool isCommandAllowedToolbarEditor(MainCommands a, PoApp.AppFeatures features)
        {


            // nothing forbidden when testing completely new commands
            if (features.bAllowOnlyPOPro26CommandsInToolbar)
                return true;

            // anything allowed except for an export to a new file type was defined. only old functions
            if (features.bAllowOnlyPO11CommandsInToolbar)
            {
                // Under this flag, savecompress is the only refused command; every other value,
                // usertoolsnone included, is allowed.
                switch (a)
                {
                    case MainCommands.savecompress:
                        return false;
                    default:
                        return true;
                }
            }

            if (features.bAllowOnlyFreeCommandsToolbar)
            {
                // Refuses the same 40 commands as isCommandAllowedFreeVersion. autorotate and text
                // are refused here, while removespot, charcoal and shakeify are allowed.
                switch (a)
                {
                    // restricted features which cannot be used in RC1 and free version
                    case MainCommands.mn_filter_lutfiles:

                    case MainCommands.emboss:
                    case MainCommands.image_age:
                    case MainCommands.autorotate:
                    case MainCommands.perspective:

                    case MainCommands.watermark:
                    case MainCommands.text:
                    case MainCommands.image_overlay:
                    case MainCommands.savecompress:
                    case MainCommands.export_websize:

                    case MainCommands.sketch:
                    case MainCommands.posterize:
                    case MainCommands.solarize:
                    case MainCommands.blueshift:
                    case MainCommands.red_eye:
                    case MainCommands.bleaching:
                    case MainCommands.clonearea:
                    case MainCommands.image_frame:

                    case MainCommands.blur:
                    case MainCommands.median:
                    case MainCommands.blur_local_motion:
                    case MainCommands.sharpen_adaptive:
                    case MainCommands.swirl:
                    case MainCommands.oilpaint:

                    case MainCommands.shade:
                    case MainCommands.thresholdadaptive:
                    case MainCommands.shear:
                    case MainCommands.threshold:
                    case MainCommands.wave:
                    case MainCommands.email:

                    case MainCommands.filter_pelmerel:
                    case MainCommands.filter_user:
                    case MainCommands.optimizeall:
                    case MainCommands.ashwebupload:

                    case MainCommands.implode:
                    case MainCommands.addnoise:

                    case MainCommands.sepia:
                    case MainCommands.greyscale:
                    case MainCommands.invert:
                    case MainCommands.autoreducenoise:
                        return false;

                    default: // can only be usertool. Returns if it was toolbarcommand
                        return true;
                }
            }
            

            // This branch is reached only when the three earlier flags are all false, so its list
            // applies only to feature sets where this is the single restricting flag.
            if (features.bAllowOnly20XXCommandsToolbar)
            {
                // Compared with the list above, this one lets autorotate and text through, but
                // also refuses removespot, charcoal and shakeify, 41 commands in all. Example:
                // text returns true here and false under the free branch.
                switch (a)
                {
                    // restricted features which cannot be used in RC1 and free version. Same as above but 2022 effects allowed
                    case MainCommands.mn_filter_lutfiles:

                    case MainCommands.emboss:
                    case MainCommands.image_age:
                    case MainCommands.perspective:

                    case MainCommands.watermark:
                    case MainCommands.image_overlay:
                    case MainCommands.savecompress:
                    case MainCommands.export_websize:

                    case MainCommands.sketch:
                    case MainCommands.posterize:
                    case MainCommands.solarize:
                    case MainCommands.blueshift:
                    case MainCommands.red_eye:
                    case MainCommands.bleaching:
                    case MainCommands.clonearea:
                    case MainCommands.removespot:
                    case MainCommands.image_frame:

                    case MainCommands.blur:
                    case MainCommands.median:
                    case MainCommands.blur_local_motion:
                    case MainCommands.sharpen_adaptive:
                    case MainCommands.swirl:
                    case MainCommands.oilpaint:

                    case MainCommands.charcoal:

                    case MainCommands.shade:
                    case MainCommands.thresholdadaptive:
                    case MainCommands.shear:
                    case MainCommands.shakeify:
                    case MainCommands.threshold:
                    case MainCommands.wave:
                    case MainCommands.email:

                    case MainCommands.filter_pelmerel:
                    case MainCommands.filter_user:
                    case MainCommands.optimizeall:
                    case MainCommands.ashwebupload:

                    case MainCommands.implode:
                    case MainCommands.addnoise:

                    case MainCommands.sepia:
                    case MainCommands.greyscale:
                    case MainCommands.invert:
                    case MainCommands.autoreducenoise:
                        return false;

                    default: // can only be usertool. Returns if it was toolbarcommand
                        return true;
                }
            }

            

            // Reached only when none of the four flags is set. Every command, usertoolsnone
            // included, is then refused, so a feature set without one of these flags offers
            // nothing in the toolbar editor.
            return false;
        }

    }
}
