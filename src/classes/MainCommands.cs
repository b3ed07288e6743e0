using Peru.Interop.UserLang.classes;

namespace Photooptimizer.classes
{
	/// <summary>
	/// Command ids are 64-bit flag patterns. The low bits make each id unique, and the high hex
	/// digits seem to group the commands by kind.
	/// </summary>
	public enum MainCommands : ulong
	{
		/// <summary>
		/// Zero means no command; autofunctions uses 1, so no other id may take that value.
		/// </summary>
		none				= 0,

		/// <summary>
		/// autofunctions equals 1, and bit 0 is also set in many ids, so treat it as a plain value,
		/// not a flag to test.
		/// </summary>
		autofunctions		= 1,
		implode             = 0x1000110000000002,

		usertoolsedit		= 0x100000000004,
		usertoolsnone		= 0x100000000008,

		/// <summary>
		/// The view modes share one prefix; vm_horizontal and vm_vertical are the two-picture
		/// layouts.
		/// </summary>
		vm_original			= 0x10000000000010,
		vm_modified			= 0x10000000000011,
		vm_horizontal		= 0x10000000000012,
		vm_vertical			= 0x10000000000014,

		/// <summary>
		/// Navigation and zoom ids carry no high bits, unlike the editing commands.
		/// </summary>
		nextfile			= 0x00020,
		prevfile			= 0x00021,

		store				= 0x1000000000000022,

		autooptimize		= 0x100000000024,

		effectsfolder		= 0x028,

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

		bright_contr		= 0x128,
		zoom_plus			= 0x140,
		zoom_minus			= 0x141,
		zoom_fit			= 0x142,
		move_left			= 0x144,
		move_right			= 0x148,
		move_up				= 0x180,
		move_down			= 0x181,
		move_switch			= 0x182,
		settings			= 0x1000100000000184,
		filter_pelmerel		= 0x1000100000000188,
		filter_user			= 0x1000100000000200,

		arrangevertical		= 0x0201,
		arrangehorizontal	= 0x0202,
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
		/// The automatic corrections start with the 0x01 digit, without the leading 0x10 of most
		/// edit commands.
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
		bleaching_tooth=0x1000010000001010,
		clonearea		=0x1000010000001011,
		removespot		=0x1000010000001012,

		image_frame		= 0x1000000000001018,

		ashwebupload	= 0x1000100000001020,

		color_correction		=0x1000010000001021,
		light_curves			=0x1000010000001022,

		/// <summary>
		/// mn_ ids open menu groups rather than run an edit.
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
		/// mix_ ids combine several functions; mix_noise has one hex digit fewer than its
		/// neighbours, so it differs in value.
		/// </summary>
		mix_rotate_mirror			= 0x110000002024,
		mix_noise					= 0x10000002028,
		mix_color					= 0x110000002040,
		mn_filter_lutfiles			= 0x100000002041,
	}
}
