
/*
 * Command ids stored as ulong values: getBindingFromCommand and IMenuItemMainSubPanel.InitParams
 * take a MainCommands value, and HandleDoCommand6iEndlessProgress takes a UInt64 command, which is
 * the enum's underlying type. Many values set marker bits far above a low id, and these bits sort
 * commands into prefix groups. Some names are aliases that share another member's value. Because
 * the low ids overlap like bit patterns, HasFlag between two members can be true even when they
 * differ.
 */
namespace Photooptimizer.classes
{
	/// <summary>
	/// Every member has an explicit value, and a member added without one would take the previous
	/// value plus one, so one appended after nofilter_zoom4 would become 0x100000004066. The
	/// largest value, 0x1100100000000422, stays below 2^63, so a cast to long stays positive.
	/// </summary>
	public enum MainCommands : ulong
	{
		/// <summary>
		/// Zero is also default(MainCommands), so an unassigned field or array slot reads as none.
		/// </summary>
		none				= 0,

		autofunctions		= 1,
		implode             = 0x1000110000000002,

		/// <summary>
		/// Twelve-digit values such as 0x100000000004 set only bit 44 above their low id; the menu,
		/// arrangement, list and help ids use the same form.
		/// </summary>
		usertoolsedit		= 0x100000000004,
		usertoolsnone		= 0x100000000008,

		/// <summary>
		/// Bit 52, the leading 1 of these 14-digit values, is set in the eight vm_ members, vm_cube
		/// to vm_preview below included, and in no other member.
		/// </summary>
		vm_original			= 0x10000000000010,
		vm_modified			= 0x10000000000011,
		vm_horizontal		= 0x10000000000012,
		vm_vertical			= 0x10000000000014,

		nextfile			= 0x00020,
		prevfile			= 0x00021,

		store				= 0x1000000000000022,

		autooptimize		= 0x100000000024,

		effectsfolder		= 0x100000000028,

		/// <summary>
		/// The mirror and rotate values share the top digits 0x11001 and differ only in low bits,
		/// so mirror_v.HasFlag(mirror_h) is true: 0x1100100000000041 contains every bit of
		/// 0x1100100000000040.
		/// </summary>
		mirror_h			= 0x1100100000000040,
		mirror_v			= 0x1100100000000041,
		rotate_l			= 0x1100100000000042,
		rotate_r			= 0x1100100000000044,

		image_age			= 0x1000000000000080,
		red_eye				= 0x1000010000000081,
		alignhorizont		= 0x1000000000000082,
		perspective			= 0x1000000000000084,
		watermark			= 0x1000000000000088,
		
		text				= 0x1000000000000100,
		
		sepia				= 0x1100100000000101,
		greyscale			= 0x1100100000000102,
		invert				= 0x1100100000000104,

		/// <summary>
		/// The 0x100001 prefix is bit 60 plus bit 40: blur is 0x1000000000000000 + 0x10000000000 +
		/// 0x108 = 0x1000010000000108.
		/// </summary>
		blur				= 0x1000010000000108,
		sharpen				= 0x1000010000000110,
		median				= 0x1000010000000111,
		image_overlay		= 0x1000000000000112,

		autoreducenoise		= 0x1100100000000114,

		email				= 0x1000100000000118,
		savecompress		= 0x1000000000000120,
		wallpaper			= 0x1000000000000121,
		print				= 0x1000100000000122,
		undo				= 0x1100100000000124,

		/// <summary>
		/// bright_contr and the zoom and move ids below fit in the low 12 bits and set no prefix
		/// bit at all.
		/// </summary>
		bright_contr		= 0x128,
		zoom_plus			= 0x140,
		zoom_minus			= 0x141,
		zoom_fit			= 0x142,
		move_left			= 0x144,
		move_right			= 0x148,
		move_up				= 0x180,
		move_down			= 0x181,
		move_switch			= 0x182,
		/// <summary>
		/// Bits 60 and 44 over the low id: 0x1000000000000000 + 0x100000000000 + 0x184.
		/// </summary>
		settings			= 0x1000100000000184,
		filter_pelmerel		= 0x1000100000000188,
		filter_user			= 0x1000100000000200,

		arrangevertical		= 0x100000000201,
		arrangehorizontal	= 0x100000000202,
		saveas				= 0x1000000000000400,
		openfolder			= 0x1000100000000401,
		openfile			= 0x1000100000000402,

		remove_file			= 0x100000000404,
		clear_list			= 0x100000000408,

		deleteallbackups	= 0x1000100000000412,

		exitprogram			= 0x100000000414,

		refresh				= 0x1000100000000418,

		window				= 0x100000000420,
		fullscreen			= 0x100000000421,
		undo_all			= 0x1100100000000422,

		language			= 0x100000000424,

		helpcontents		= 0x100000000428,
		helpabout			= 0x100000000440,

		delete				= 0x1000100000000441,
		selectall			= 0x100000000442,
		unselect			= 0x100000000444,
		optimizeall			= 0x1000100000000448,

		rotate				= 0x1000000000000480,

		cut					= 0x1000000000000800,

		/// <summary>
		/// This group starts with 0x01001 instead of 0x1: bit 60 is clear and bits 56 and 44 are
		/// set, the same bits as brightness_incr to no_redeye below.
		/// </summary>
		autonormalize		= 0x0100100000000801,
		autogamma			= 0x0100100000000802,
		autolevel			= 0x0100100000000804,

		swirl				= 0x1000010000000808,
		resize				= 0x1000000000000810,
		charcoal			= 0x1000010000000811,
		autodespeckle		= 0x0100100000000812,

		emboss				= 0x1000000000000814,
		oilpaint			= 0x1000010000000818,

		sketch				= 0x1000000000000820,
		posterize			= 0x1000000000000821,

		shade				= 0x1000010000000822,

		thresholdadaptive	= 0x1000010000000824,

		shear				= 0x1000010000000828,

		solarize			= 0x1000000000000840,

		spread				= 0x1000010000000841,
		threshold			= 0x1000010000000842,
		wave				= 0x1000010000000844,

		addnoise			= 0x1100000000000848,

		blueshift			= 0x1000000000000880,

		autocontrast		= 0x0100100000000881,
		autosharpen			= 0x0100100000000882,
		bluradaptive		= 0x1000010000001000,
		blurmotion			= 0x1000010000001001,
		sharpenadaptive		= 0x1000010000001002,
		hue_sat_light		= 0x1004,
		gamma				= 0x1008,
		/// <summary>
		/// bleaching shares this value below; a switch cannot repeat a value in two case labels, so
		/// it can list only one of the two names.
		/// </summary>
		bleaching_tooth=0x1000010000001010,
		clonearea		=0x1000010000001011,
		removespot		=0x1000010000001012,

		image_frame		= 0x1000000000001018,

		ashwebupload	= 0x1000100000001020,

		color_correction		=0x1000010000001021,
		light_curves			=0x1000010000001022,

		/// <summary>
		/// Menu ids set only bit 44 and use low ids from 0x2000 upward; several of them have _new
		/// aliases below.
		/// </summary>
		mn_bas					= 0x100000002000,
		mn_bas_colorcorr		= 0x100000002001,
		mn_bas_rotate			= 0x100000002002,
		mn_face					= 0x100000002004,
		mn_eff					= 0x100000002008,
		mn_eff_color			= 0x100000002010,
		mn_eff_artistic			= 0x100000002011,
		mn_eff_sharpen			= 0x100000002012,
		mn_eff_noise			= 0x100000002014,
		mn_eff_distort			= 0x100000002018,
		mn_export				= 0x100000002020,

		mn_eff_manipulate			= 0x100000002021,
		mn_favorites				= 0x100000002022,
		/// <summary>
		/// mix_rotate_mirror and mix_color set bits 44 and 40, while mix_noise, eleven digits long,
		/// sets bit 40 alone above its low id 0x2028.
		/// </summary>
		mix_rotate_mirror			= 0x110000002024,
		mix_noise					= 0x10000002028,
		mix_color					= 0x110000002040,
		mn_filter_lutfiles			= 0x100000002041,

		/// <summary>
		/// Other spellings of the commands above; they share the value, so the translation and
		/// licence tables that use these names also serve the commands the menus send.
		/// </summary>
		about					= helpabout,
		/// <summary>
		/// For a shared value, Enum.ToString and Enum.GetName may return either name, so autorotate
		/// can print as alignhorizont; Enum.Parse on either name yields 0x1000000000000082.
		/// </summary>
		autorotate				= alignhorizont,
		bleaching				= bleaching_tooth,
		blur_adaptive			= bluradaptive,
		blur_local_motion		= blurmotion,
		sharpen_adaptive		= sharpenadaptive,
		shakeify				= spread,
		deselect				= unselect,
		mirror_horizontal		= mirror_h,
		mirror_vertical			= mirror_v,
		zoom_in					= zoom_plus,
		zoom_out				= zoom_minus,
		zoom_auto				= zoom_fit,
		left					= move_left,
		right					= move_right,
		up						= move_up,
		down					= move_down,
		switch_view				= move_switch,
		view_original			= vm_original,
		view_result				= vm_modified,
		view_tile_horizont		= vm_horizontal,
		view_tile_vert			= vm_vertical,
		mn_new					= mn_bas,
		mn_correction_new		= mn_bas_colorcorr,
		mn_rotate_mirror_new	= mn_bas_rotate,
		mn_face_new				= mn_face,
		mn_effects_new			= mn_eff,
		mn_eff_new				= mn_eff_color,
		mn_art_new				= mn_eff_artistic,
		mn_noise_new			= mn_eff_noise,
		mn_distort_new			= mn_eff_distort,
		auto_contrast			= autocontrast,
		/// <summary>
		/// Enum.Parse matches names case-sensitively by default, so the text grayScale resolves to
		/// this alias while grayscale needs ignoreCase.
		/// </summary>
		grayScale				= greyscale,

		/// <summary>
		/// Ids that no dispatch test needs a prefix for; they reach the plain switch cases.
		/// editCut is the parameter count that the cut command passes with its four edges.
		/// </summary>
		editCut					= 4,
		/// <summary>
		/// Low ids 0x4001 to 0x4026 set no prefix bits; the members after them keep counting up to
		/// 0x4065 under their own prefixes, and each low id belongs to one value only.
		/// </summary>
		INFO					= 0x4001,
		autom					= 0x4002,
		automat					= 0x4003,
		ainet_handle_sendlog	= 0x4004,
		autoexportfolder		= 0x4005,
		suppressevents			= 0x4006,
		helpsearch				= 0x4007,
		helpidsupport			= 0x4008,
		helpidupgrade			= 0x4009,
		helpidpurchase			= 0x400A,
		zoom_wheel_in			= 0x400B,
		zoom_wheel_out			= 0x400C,
		zoom_orig				= 0x400D,
		unchange				= 0x400E,
		despeckle				= 0x400F,
		edge					= 0x4010,
		blurss1					= 0x4011,
		blurss2					= 0x4012,
		monochrome				= 0x4013,
		vignetting				= 0x4014,
		sharp					= 0x4015,
		smooth					= 0x4016,
		export_websize			= 0x4017,
		bl_free					= 0x4018,
		bl_sharp				= 0x4019,
		bl_smooth				= 0x401A,
		contact					= 0x401B,
		hp						= 0x401C,
		oldversion				= 0x401D,
		mainscreen_set_mode		= 0x401E,
		mainscreen_set_modeagent	= 0x401F,
		mainscreen_set_modeagentplus	= 0x4020,
		mainscreen_set_modeaiphoto	= 0x4021,
		mx_remove				= 0x4022,
		filter_replicated		= 0x4023,
		filter_undo				= 0x4024,
		photobooth_action		= 0x4025,
		photobooth_effect		= 0x4026,

		/// <summary>
		/// Further view modes, with the view-mode prefix.
		/// </summary>
		vm_cube					= 0x10000000004027,
		vm_cubic				= 0x10000000004028,
		vm_sphere				= 0x10000000004029,
		vm_preview				= 0x1000000000402A,

		/// <summary>
		/// Image commands run directly by the image processor, batched when several are selected.
		/// </summary>
		brightness_incr			= 0x010010000000402B,
		/// <summary>
		/// Built the same way as autonormalize: 0x0100000000000000 + 0x100000000000 + 0x402B.
		/// </summary>
		brightness_decr			= 0x010010000000402C,
		contrast_incr			= 0x010010000000402D,
		contrast_decr			= 0x010010000000402E,
		autocolor				= 0x010010000000402F,
		auto_saturation			= 0x0100100000004030,
		no_redeye				= 0x0100100000004031,
		/// <summary>
		/// Alias of auto_saturation; both are 0x0100100000004030, so parsing either name gives the
		/// same value.
		/// </summary>
		autosaturation			= auto_saturation,

		/// <summary>
		/// Image commands that handleDoMainCommand lists by name; batched when several are selected.
		/// </summary>
		brightness				= 0x100000004032,
		exposure				= 0x100000004033,
		color_temperature		= 0x100000004034,
		brightness_auto			= 0x100000004035,
		color_temperature_auto	= 0x100000004036,
		autofix					= 0x100000004037,
		autosharpness			= 0x100000004038,

		/// <summary>
		/// Ids known only to the batch check, which is reached with the batch-allowed prefix.
		/// </summary>
		multiexport				= 0x100000004039,
		/// <summary>
		/// These set the same bit 44 as the block above and as the menu ids, so only the low id
		/// tells them apart.
		/// </summary>
		addimagetoclipbord		= 0x10000000403A,
		revert					= 0x10000000403B,
		redo					= 0x10000000403C,
		usertoolsadd			= 0x10000000403D,
		usertoolsdelete			= 0x10000000403E,
		showlog					= 0x10000000403F,
		resetcounter			= 0x100000004040,
		nofilter_scan			= 0x100000004041,
		filter_31				= 0x100000004042,
		filter_29_black			= 0x100000004043,
		filter_29_grey			= 0x100000004044,
		filter_29_white			= 0x100000004045,
		filter_30_black			= 0x100000004046,
		filter_30_grey			= 0x100000004047,
		filter_30_white			= 0x100000004048,
		nofilter_open			= 0x100000004049,
		nofilter_undo			= 0x10000000404A,
		nofilter_redo			= 0x10000000404B,
		nofilter_checktransparency	= 0x10000000404C,
		nofilter_cropdialog		= 0x10000000404D,
		nofilter_signature		= 0x10000000404E,
		nofilter_blendwatermark	= 0x10000000404F,
		nofilter_advsharpening	= 0x100000004050,
		nofilter_raw			= 0x100000004051,
		nofilter_pan			= 0x100000004052,
		nofilter_defaultcurves	= 0x100000004053,
		nofilter_zoomin			= 0x100000004054,
		nofilter_zoomout		= 0x100000004055,
		nofilter_zoomfit		= 0x100000004056,
		nofilter_zoom100		= 0x100000004057,
		nofilter_toggletools	= 0x100000004058,
		nofilter_togglemenu		= 0x100000004059,
		nofilter_togglethumbs	= 0x10000000405A,
		nofilter_togglestatus	= 0x10000000405B,
		nofilter_goforward		= 0x10000000405C,
		nofilter_goback			= 0x10000000405D,
		nofilter_fullscreen		= 0x10000000405E,
		nofilter_filelist		= 0x10000000405F,
		nofilter_zoom1_1		= 0x100000004060,
		nofilter_zoom1_2		= 0x100000004061,
		nofilter_zoom1_5		= 0x100000004062,
		nofilter_zoom2			= 0x100000004063,
		nofilter_zoom3			= 0x100000004064,
		nofilter_zoom4			= 0x100000004065,
	}
}
