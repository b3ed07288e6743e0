/*
 * Builds per-tab lists of tool commands from the application's feature flags, then fills
 * toolMenuList with one menuItemMain for the tab the caller picks. InitMenuStructures must run
 * before anything else: it sizes the tab array and calls fillToolMenuArray and fillMixActionArray.
 * Each list's first entry acts as its key, either a tab name or a mixed-group button, and the
 * lookup methods return that key. fillActualToolMenu clears and rebuilds the visible items and
 * attaches a sub panel from CreateSubMenuControlFromCommand. m_ListLock serialises that rebuild
 * with closeAllActions and selection handling, and m_ActualMenu records the shown tab so
 * toggleFavorite can refresh it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Photooptimizer.ToolMenuPanels;
using Photooptimizer.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;
using Photooptimizer.Interop.classes;
using Ash_Lang2.Interop;
using Photooptimizer.Interop;


namespace Photooptimizer.Controls
{
	/// <summary>
	/// Interaction logic for toolMenu.xaml
	/// </summary>
	public partial class toolMenu : UserControl
	{
		/// <summary>
		/// Pairs a command with its role inside a menu list; Type decides whether
		/// fillActualToolMenu turns the entry into a visible item.
		/// </summary>
		private struct MenuEntry
		{
			public MainCommands command;
			public MenuEntryType Type;

			public MenuEntry(MainCommands _command, MenuEntryType _Type)
			{
				command = _command;
				Type = _Type;
			}
		}


		/// <summary>
		/// TabGroupName marks the key entry that starts each tab list. MixedMenu is a group button,
		/// and the MixedChild entries after it belong to that group. Only Regular and MixedMenu
		/// entries become visible items.
		/// </summary>
		private enum MenuEntryType
		{
			TabGroupName,
			Regular,
			MixedMenu,
			MixedChild
		}

		private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

		/// <summary>
		/// Guards clearing and refilling toolMenuList against closeAllActions and the selection
		/// handler, which walk the same items collection.
		/// </summary>
		private object m_ListLock = new object();
		/// <summary>
		/// One list per tab. Every slot must hold a list before the lookup loops run, because they
		/// read each slot without a null check. InitMenuStructures replaces this initial array.
		/// </summary>
		private List<MenuEntry>[] m_aToolMenus = new List<MenuEntry>[7];
		/// <summary>
		/// Three mixed groups: rotate/mirror, noise and colour. Each list starts with its MixedMenu
		/// entry, which getSubPanelFromCommand returns as the key.
		/// </summary>
		private List<MenuEntry>[] m_aMixActions = new List<MenuEntry>[3];
		/// <summary>
		/// The tab last passed to fillActualToolMenu; toggleFavorite compares it with mn_favorites
		/// to decide whether to rebuild.
		/// </summary>
		private MainCommands m_ActualMenu;

		public toolMenu()
		{
			InitializeComponent();
		}



		public void InitMenuStructures()
		{
			// init all Menus
			PoApp.AppFeatures features = PoApp.Instance.Features;
			// Seven slots when the filter tab is included, six otherwise. The same two flags
			// decide in fillToolMenuArray whether that seventh tab is added, so the count of lists
			// matches the array length.
			if (features.bAllowOnlyPO11CommandsInToolbar || features.bAllowOnlyPOPro26CommandsInToolbar)
			{
				m_aToolMenus = new List<MenuEntry>[7];
			}
			else
			{
				m_aToolMenus = new List<MenuEntry>[6];
			}

			m_aMixActions = new List<MenuEntry>[3];

			// The arrays must exist before the fill methods run, since each fill method returns
			// early on a null array.
			fillToolMenuArray();
			fillMixActionArray();
		}

		/// <summary>
		/// get the Main TabMenu for this command
		/// </summary>
		/// <param name="command"></param>
		/// <returns>Main TabMenu in which this command is located. MainCommand.none if there is no</returns>
		public MainCommands getMainTabMenuFromCommand(MainCommands command)
		{
			// Returns the key of the first tab that contains the command. A command listed in
			// several tabs resolves to the earlier one: cut is in both the basic and
			// colour-correction tabs and yields mn_bas. A tab key also matches itself.
			for (int i = 0; i < m_aToolMenus.Length; i++)
			{
				List<MenuEntry> ME = m_aToolMenus[i];
				foreach (MenuEntry entry in ME)
				{
					// Mixed children match too, so rotate_l maps to mn_bas in multi-tab mode.
					if (entry.command == command)
						return ME[0].command;
				}
			}
			return MainCommands.none;
		}

		/// <summary>
		/// get the sub Panel in which this command is located
		/// </summary>
		/// <param name="command">command to check</param>
		/// <returns>the sub panel in which it is located / this command if it is located in no sub panel</returns>
		public MainCommands getSubPanelFromCommand(MainCommands command)
		{
			// Maps a mixed child to its group button: sepia gives mix_color, and mix_color gives
			// itself. A command in no group, such as rotate, is returned unchanged.
			for (int i = 0; i < m_aMixActions.Length; i++)
			{
				List<MenuEntry> ME = m_aMixActions[i];
				foreach (MenuEntry entry in ME)
				{
					if (entry.command == command)
						return ME[0].command;
				}
			}
			return command;
		}

		/// <summary>
		/// Creates a new panel instance for each call. Several commands share one panel type, such
		/// as the many slider-based effects. Commands not listed, like rotate_l, delete or email,
		/// get null and become items without a sub panel.
		/// </summary>
		private UserControl CreateSubMenuControlFromCommand(MainCommands command)
		{
			switch (command)
			{
				case MainCommands.mix_rotate_mirror:
				case MainCommands.mix_noise:
				case MainCommands.mix_color:
					return new ActionButtonPanel();
				case MainCommands.rotate:
					return new RotatePanel();
				case MainCommands.cut:
					return new CutPanel();
				case MainCommands.resize:
					return new ResizePanel();
				case MainCommands.watermark:
					return new WatermarkPanel();
				case MainCommands.text:
					return new TextPanel();
				case MainCommands.sketch:
				case MainCommands.posterize:
				case MainCommands.sharpen:
				case MainCommands.sharpenadaptive:
				case MainCommands.blur:
				case MainCommands.bluradaptive:
				case MainCommands.blurmotion:
				case MainCommands.spread:
				case MainCommands.median:
				case MainCommands.emboss:
				case MainCommands.shade:
				case MainCommands.blueshift:
				case MainCommands.threshold:
				case MainCommands.thresholdadaptive:
				case MainCommands.oilpaint:
				case MainCommands.charcoal:
				case MainCommands.solarize:
				case MainCommands.color_correction:
					return new ValueSliderPanel();
				case MainCommands.bleaching_tooth:
				case MainCommands.removespot:
				case MainCommands.clonearea:
					return new CircleActionPanel();
				case MainCommands.red_eye:
					return new RedEyePanel();
				case MainCommands.light_curves:
					return new LightCurvesPanel();
				case MainCommands.alignhorizont:
					return new HorizontalAlignPanel();
				case MainCommands.perspective:
					return new PerspectivePanel();
				case MainCommands.image_age:
					return new ImageAgePanel();
				case MainCommands.filter_pelmerel:
				case MainCommands.filter_user:
					return new ImageEffectsMainFolderPanel();
				case MainCommands.image_overlay:
				case MainCommands.image_frame:
					return new Frame_OverlayPanel();
				case MainCommands.implode:
				case MainCommands.swirl:
					return new Swirl_ImplodePanel();
				case MainCommands.shear:
				case MainCommands.wave:
					return new Shear_WavePanel();
				default: 
					return null;
			}
		}

		private void fillToolMenuArray()
		{
			if (m_aToolMenus == null)
				return;

			PoApp.AppFeatures features = PoApp.Instance.Features;

			int i = 0;
			List<MenuEntry> a;

			// Multi-tab mode. Otherwise a single basic tab is built and the array is cut to one
			// slot.
			if (features.bMultipleTabMenus)
			{
				i = 0;
				a = new List<MenuEntry>();
				a.Add(new MenuEntry(MainCommands.mn_bas, MenuEntryType.TabGroupName));
				a.Add(new MenuEntry(MainCommands.mix_rotate_mirror, MenuEntryType.MixedMenu));
				a.Add(new MenuEntry(MainCommands.rotate_l, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.rotate_r, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.mirror_v, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.mirror_h, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.rotate, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.cut, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.resize, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.watermark, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.text, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.delete, MenuEntryType.Regular));
				// i advances after each tab. When the optional filter tab is included, the
				// manipulate and export tabs land at slots 5 and 6; without it they land at 4 and
				// 5.
				m_aToolMenus[i] = a;
				i++;

				a = new List<MenuEntry>();
				a.Add(new MenuEntry(MainCommands.mn_bas_colorcorr, MenuEntryType.TabGroupName));
				a.Add(new MenuEntry(MainCommands.color_correction, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.light_curves, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.mix_color, MenuEntryType.MixedMenu));
				a.Add(new MenuEntry(MainCommands.sepia, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.greyscale, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.invert, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.alignhorizont, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.perspective, MenuEntryType.Regular));
				// cut appears again here, but getMainTabMenuFromCommand still resolves it to
				// mn_bas because that tab is searched first.
				a.Add(new MenuEntry(MainCommands.cut, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.sharpen, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.sharpenadaptive, MenuEntryType.Regular));
				m_aToolMenus[i] = a;
				i++;

				a = new List<MenuEntry>();
				a.Add(new MenuEntry(MainCommands.mn_face, MenuEntryType.TabGroupName));
				a.Add(new MenuEntry(MainCommands.red_eye, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.bleaching_tooth, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.removespot, MenuEntryType.Regular));
				m_aToolMenus[i] = a;
				i++;

				a = new List<MenuEntry>();
				a.Add(new MenuEntry(MainCommands.mn_eff, MenuEntryType.TabGroupName));
				a.Add(new MenuEntry(MainCommands.image_age, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.image_overlay, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.image_frame, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.emboss, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.shade, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.blueshift, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.oilpaint, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.charcoal, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.sketch, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.posterize, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.solarize, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.threshold, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.thresholdadaptive, MenuEntryType.Regular));
				m_aToolMenus[i] = a;
				i++;

				// Must stay in step with the size chosen in InitMenuStructures: adding this tab
				// without the seventh slot would index past the array.
				if (features.bAllowOnlyPOPro26CommandsInToolbar || features.bAllowOnlyPO11CommandsInToolbar)
				{
					a = new List<MenuEntry>();
					a.Add(new MenuEntry(MainCommands.mn_filter_lutfiles, MenuEntryType.TabGroupName));
					a.Add(new MenuEntry(MainCommands.filter_pelmerel, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.filter_user, MenuEntryType.Regular));
					m_aToolMenus[i] = a;
					i++;
				}

				a = new List<MenuEntry>();
				a.Add(new MenuEntry(MainCommands.mn_eff_manipulate, MenuEntryType.TabGroupName));
				a.Add(new MenuEntry(MainCommands.clonearea, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.blur, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.blurmotion, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.bluradaptive, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.mix_noise, MenuEntryType.MixedMenu));
				a.Add(new MenuEntry(MainCommands.addnoise, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.autoreducenoise, MenuEntryType.MixedChild));
				a.Add(new MenuEntry(MainCommands.median, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.spread, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.shear, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.wave, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.swirl, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.implode, MenuEntryType.Regular));
				m_aToolMenus[i] = a;
				i++;

				a = new List<MenuEntry>();
				a.Add(new MenuEntry(MainCommands.mn_export, MenuEntryType.TabGroupName));
				a.Add(new MenuEntry(MainCommands.email, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.ashwebupload, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.wallpaper, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.savecompress, MenuEntryType.Regular));
				a.Add(new MenuEntry(MainCommands.print, MenuEntryType.Regular));
				m_aToolMenus[i] = a;
				i++;
			}
			else
			{
				// Replaces the array with a single slot so every loop over m_aToolMenus sees only
				// the one basic tab.
				if (m_aToolMenus.Length > 1)
				{
					m_aToolMenus = new List<MenuEntry>[1];
				}

				// This variant adds light_curves, rotate, alignhorizont and text to the basic set,
				// and lists the mirror entries before the rotate entries.
				if (features.bAllowOnly20XXCommandsToolbar)
				{
					a = new List<MenuEntry>();
					a.Add(new MenuEntry(MainCommands.mn_bas, MenuEntryType.TabGroupName));
					a.Add(new MenuEntry(MainCommands.color_correction, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.light_curves, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.mix_rotate_mirror, MenuEntryType.MixedMenu));
					a.Add(new MenuEntry(MainCommands.mirror_h, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.mirror_v, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.rotate_l, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.rotate_r, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.rotate, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.cut, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.resize, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.alignhorizont, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.sharpen, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.bluradaptive, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.text, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.print, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.delete, MenuEntryType.Regular));
					m_aToolMenus[0] = a;
				}
				else
				{
					a = new List<MenuEntry>();
					a.Add(new MenuEntry(MainCommands.mn_bas, MenuEntryType.TabGroupName));
					a.Add(new MenuEntry(MainCommands.color_correction, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.mix_rotate_mirror, MenuEntryType.MixedMenu));
					a.Add(new MenuEntry(MainCommands.mirror_h, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.mirror_v, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.rotate_l, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.rotate_r, MenuEntryType.MixedChild));
					a.Add(new MenuEntry(MainCommands.cut, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.resize, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.sharpen, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.bluradaptive, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.print, MenuEntryType.Regular));
					a.Add(new MenuEntry(MainCommands.delete, MenuEntryType.Regular));
					m_aToolMenus[0] = a;
				}
			}
		}

		/// <summary>
		/// Built the same way regardless of feature flags; the groups mirror the MixedMenu runs
		/// used in the tab lists.
		/// </summary>
		private void fillMixActionArray()
		{
			if (m_aMixActions == null)
				return;

			List<MenuEntry> a = new List<MenuEntry>();
			a.Add(new MenuEntry(MainCommands.mix_rotate_mirror, MenuEntryType.MixedMenu));
			a.Add(new MenuEntry(MainCommands.rotate_l, MenuEntryType.MixedChild));
			a.Add(new MenuEntry(MainCommands.rotate_r, MenuEntryType.MixedChild));
			a.Add(new MenuEntry(MainCommands.mirror_v, MenuEntryType.MixedChild));
			a.Add(new MenuEntry(MainCommands.mirror_h, MenuEntryType.MixedChild));
			m_aMixActions[0] = a;

			a = new List<MenuEntry>();
			a.Add(new MenuEntry(MainCommands.mix_noise, MenuEntryType.MixedMenu));
			a.Add(new MenuEntry(MainCommands.addnoise, MenuEntryType.MixedChild));
			a.Add(new MenuEntry(MainCommands.autoreducenoise, MenuEntryType.MixedChild));
			m_aMixActions[1] = a;

			a = new List<MenuEntry>();
			a.Add(new MenuEntry(MainCommands.mix_color, MenuEntryType.MixedMenu));
			a.Add(new MenuEntry(MainCommands.sepia, MenuEntryType.MixedChild));
			a.Add(new MenuEntry(MainCommands.greyscale, MenuEntryType.MixedChild));
			a.Add(new MenuEntry(MainCommands.invert, MenuEntryType.MixedChild));
			m_aMixActions[2] = a;
		}

		/// <summary>
		/// Clears and refills toolMenuList for a tab key or mn_favorites. The whole rebuild runs
		/// under m_ListLock, including the early return when no list matches.
		/// </summary>
		public void fillActualToolMenu(MainCommands mainCommands)
		{
			log.Info("display ToolMenu: " + mainCommands.ToString());
			m_ActualMenu = mainCommands;
			PoApp.AppFeatures features = PoApp.Instance.Features;

			lock (m_ListLock)
			{
				// Each existing item gets OnBeforeDelete before Clear removes it from the list.
				for (int i = 0; i < toolMenuList.Items.Count; i++)
				{
					menuItemMain item = toolMenuList.Items[i] as menuItemMain;
					if(item != null)
					{
						item.OnBeforeDelete();
					}
				}
				toolMenuList.Items.Clear();
				// A collapsed label stays collapsed. Otherwise it is hidden, which keeps its
				// layout space, until an empty favorites list shows it again below.
				if(FavoriteDiscriptionLabel.Visibility != Visibility.Collapsed)
					FavoriteDiscriptionLabel.Visibility = Visibility.Hidden;

				List<MenuEntry> actualMenu = null;
				bool bFavotriteEmpty = false;
				// Favorites are reloaded from FavoriteList on every call, and each stored command
				// becomes a Regular entry, so a favourite mixed child shows as a plain item.
				if (mainCommands == MainCommands.mn_favorites)
				{
					actualMenu = new List<MenuEntry>();
					FavoriteList.Load();
					foreach (MainCommands command in FavoriteList.m_FavoriteList)
					{
						actualMenu.Add(new MenuEntry(command, MenuEntryType.Regular));
					}
					bFavotriteEmpty = actualMenu.Count == 0;
				}
				else
				{
					// Picks the tab whose first entry equals the requested key. The loop does not
					// break, so if two keys were equal the later list would win.
					for (int i = 0; i < m_aToolMenus.Length; i++)
					{
						List<MenuEntry> aTmpMenu = m_aToolMenus[i];
						if (aTmpMenu[0].command == mainCommands)
						{
							actualMenu = aTmpMenu;
						}
					}
				}

				// For an unknown key the list stays empty after the clear above.
				if (actualMenu == null)
					return;

				for (int i = 0; i < actualMenu.Count; i++)
				{
					// Tab names and mixed children get no item of their own; a MixedMenu item
					// reaches its children through the ActionButtonPanel built for it.
					if (actualMenu[i].Type == MenuEntryType.Regular || actualMenu[i].Type == MenuEntryType.MixedMenu)
					{
						menuItemMain a_Item = new menuItemMain();
						TranslationObject to = Globals.GetToolMenuTranslationObject(actualMenu[i].command, a_Item, menuItemMain.TextProperty);
						UserControl ActionPanel = this.CreateSubMenuControlFromCommand(actualMenu[i].command);

						bool isLocked = false;
						// In locked mode a disallowed command loses its panel, so it shows with no
						// sub menu and is flagged as locked.
						if(features.bLockNon2022Commands)
						{
							if(!Globals.isCommandAllowedFreeVersion(actualMenu[i].command, features))
							{
								ActionPanel = null;
								isLocked = true;
							}
						}



						// The third argument tells the item whether it has a sub panel; it is
						// false both for commands without a panel and for locked ones.
						a_Item.setValues(to, actualMenu[i].command, ActionPanel != null, isLocked);

						if (ActionPanel != null)
						{
							a_Item.setSubMenu(ActionPanel);
						}
						


						toolMenuList.Items.Add(a_Item);
					}
				}

				// Shows the hint only for the favorites tab with no stored commands.
				if (bFavotriteEmpty)
				{
					FavoriteDiscriptionLabel.Text = Lang._("Photooptimizer.ToolMenu.Favorites.Hint", "No favorites yet. Right-click a tool in another tab and choose \"Add to favorites\".");
					FavoriteDiscriptionLabel.Visibility = Visibility.Visible;
				}
			}
		}

		/// <summary>
		/// Adds the command to the favorites or removes it, and shows the change when the Favorites
		/// tab is showing.
		/// </summary>
		public void toggleFavorite(MainCommands command)
		{
			// The list is rebuilt only while favorites are showing. Open actions are closed first
			// so their items end cleanly before the rebuild discards them.
			FavoriteList.Toggle(command);
			if (m_ActualMenu == MainCommands.mn_favorites)
			{
				closeAllActions(true);
				fillActualToolMenu(m_ActualMenu);
			}
		}

		public menuItemMain getItem(MainCommands command)
		{
			menuItemMain retval = null;
			// Each item is cast to menuItemMain by the foreach. When nothing matches, an error is
			// logged and null is returned, so callers must check the result. This loop does not
			// take m_ListLock.
			foreach (menuItemMain item in toolMenuList.Items)
			{
				if (item.MainCommand == command)
				{
					retval = item;
					break;
				}
			}
			if (retval == null)
			{
				log.Error("Did not find command in actual active toolbar: " + command.ToString());
			}
			return retval;
		}

		/// <summary>
		/// Closes only items that are open (getState true) and have a sub panel; bUpdateImages is
		/// passed through to each closeAction.
		/// </summary>
		public void closeAllActions(bool bUpdateImages = true)
		{
			lock (m_ListLock)
			{
				for (int i = 0; i < toolMenuList.Items.Count; i++)
				{
					menuItemMain curItem = toolMenuList.Items[i] as menuItemMain;
					if (curItem != null)
					{
						if (curItem.getState() && curItem.HasSub)
						{
							curItem.closeAction(bUpdateImages);
						}
					}
				}
			}
		}

		private void toolMenuList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the item that was deselected is handled, and only if it was open with a sub
			// panel. It is marked closed, its sub panel is hidden and its action is ended, in that
			// order.
			if (e.RemovedItems.Count > 0)
			{
				lock (m_ListLock)
				{
					menuItemMain formerSelectedItem = e.RemovedItems[0] as menuItemMain;
					// unselect last selected
					if (formerSelectedItem != null && formerSelectedItem != null)
					{
						if (formerSelectedItem.getState() && formerSelectedItem.HasSub)
						{
							formerSelectedItem.setState(false);
							formerSelectedItem.setSubItemVisibleState(false);
							formerSelectedItem.handleEndAction(true, true);
						}
					}
				}
			}
		}
	}
}
