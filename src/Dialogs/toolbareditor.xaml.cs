/*
 * Lets the user choose which commands appear on a user toolbar of limited size, and saves the
 * choice per slot through MainWindow.Instance. UserToolsList holds the chosen tools in slot order,
 * and ToolsList holds every allowed command not yet chosen. After a change, SetPreviewEditor
 * redraws the preview strip, FillToolList rebuilds the available list from UserToolsList, and
 * UpdateNavigateControls enables buttons from the two stored selection indices. Tools arrive by
 * the add action, by dragging onto the preview or the user list, or by swapping. Nothing is stored
 * until OK is pressed.
 */
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.classes.utils;
using Photooptimizer.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Photooptimizer.Dialogs
{
	/// <summary>
	/// Interaction logic for toolbarEditor.xaml
	/// </summary>
	public partial class toolbarEditor : PoBaseWindow
	{

		/// <summary>
		/// Holds the available tools: every allowed command minus those in UserToolsList, sorted by
		/// translated name. FillToolList rebuilds it rather than editing it in place.
		/// </summary>
		private readonly ObservableCollection<ToolbarItem> ToolsList = new ObservableCollection<ToolbarItem>();

		/// <summary>
		/// Holds the chosen tools in toolbar slot order; the tool at index i is saved under
		/// REG_BUTTONCOMMAND_PREF plus i.
		/// </summary>
		private readonly ObservableCollection<ToolbarItem> UserToolsList = new ObservableCollection<ToolbarItem>();

		/// <summary>
		/// Records where the left button went down in the available list; an X below zero means no
		/// press is pending, which blocks a drag.
		/// </summary>
		private Point m_MouseDownPoint;

		/// <summary>
		/// Holds the command armed for dragging; MainCommands.none means nothing is armed.
		/// </summary>
		private MainCommands m_MouseDownMainCommand;

		/// <summary>
		/// Slot bounds are read once from the main window: the preview pads up to the minimum, and
		/// adding stops at the maximum.
		/// </summary>
		private int m_nUserToolMin = MainWindow.Instance.GetUserToolRangeMin();

		private int m_nUserToolMax = MainWindow.Instance.GetUserToolRangeMax();

		/// <summary>
		/// Selected indices in the user and available lists, -1 for none; the switch and move
		/// buttons depend on them.
		/// </summary>
		private int m_nUserSelectIndex = -1;

		private int m_nAllToolSelectIndex = -1;

		/// <summary>
		/// Counts the tools in UserToolsList and is kept in step with each insert and remove; the
		/// add limit and the blank-slot saving in OnOkButtonClick use it.
		/// </summary>
		private int m_nUserToolConut;

		public toolbarEditor()
		{
			InitializeComponent();
			Init();

			Owner = MainWindow.Instance;

			Itemlist.ItemsSource = ToolsList;

			userItemList.ItemsSource = UserToolsList;

			userToolTitle.Content = Lang._("Photooptimizer.Toolbareditor.UserSelection", "Own selection (%MAXCOUNT% maximum)").Replace("%MAXCOUNT%", m_nUserToolMax.ToString());
		}

		/// <summary>
		/// The user list is filled first because FillToolList leaves out tools already chosen, and
		/// the preview is drawn from that list. Clearing the drag state keeps a stale press from
		/// starting a drag.
		/// </summary>
		public void HandleShowModal()
		{
			m_MouseDownPoint.X = -1;
			m_MouseDownMainCommand = MainCommands.none;
			FillUserToolList();
			FillToolList();
			SetPreviewEditor();
			UpdateNavigateControls();
			ShowDialog();
		}

		/// <summary>
		/// Gives a filled preview slot a one-entry Remove menu whose Tag points back at that slot;
		/// blank slots get no menu.
		/// </summary>
		private void UpdateItemContextMenu(menuItemSmall item)
		{
			if (item.MainCommand == MainCommands.usertoolsnone)
			{
				item.ContextMenu = null;
			}
			else
			{
				ContextMenu contextMenu = new ContextMenu();
				MenuItem menuItem = new MenuItem();
				menuItem.Header = Lang._("Photooptimizer.ToolbarEditor.RemoveItem", "Remove");
				menuItem.Click += subitem_Click;
				menuItem.Tag = item;
				contextMenu.Items.Add(menuItem);
				item.ContextMenu = contextMenu;
			}
		}

		private void subitem_Click(object sender, RoutedEventArgs e)
		{
			// Sets the slot's command to usertoolsnone, and UpdateItemContextMenu then drops its
			// menu.
			menuItemSmall mis = (menuItemSmall)(sender as MenuItem).Tag;
			mis.MainCommand = MainCommands.usertoolsnone;
			UpdateItemContextMenu(mis);
		}

		private void FillUserToolList()
		{
			if (DesignerProperties.GetIsInDesignMode(this))
			{
				return;
			}
			Photooptimizer.Interop.classes.PoApp.AppFeatures features = Photooptimizer.Interop.classes.PoApp.Instance.Features;

			UserToolsList.Clear();
			for (int i = 0; i < m_nUserToolMax; i++)
			{
				// Each stored slot value, or the slot's default when none is stored, goes through
				// GetValidMainCommand. Blank or disallowed entries are skipped so later tools
				// close up: slots holding A, usertoolsnone, B give [A, B] and a count of 2.
				MainCommands validMainCommand = Globals.GetValidMainCommand(MainWindow.Instance.LoadInt64(Globals.REG_BUTTONCOMMAND_PREF + i.ToString(), (long)Globals.GetDefaultUserTool(i, features)));
				if (validMainCommand != MainCommands.usertoolsnone && Globals.isCommandAllowedToolbarEditor(validMainCommand, features))
				{
					ToolbarItem item = new ToolbarItem(validMainCommand);
					UserToolsList.Insert(m_nUserToolConut, item);
					m_nUserToolConut++;
				}
			}
			if (UserToolsList.Count > 0)
			{
				userItemList.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Compares translated names with the culture-aware string.CompareTo, so the available list
		/// follows the displayed names.
		/// </summary>
		private static int _sortAlphanumeric(MainCommands a, MainCommands b)
		{
			return Globals.GetCommandTranslation(a).CompareTo(Globals.GetCommandTranslation(b));
		}
        private void FillToolList()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            Photooptimizer.Interop.classes.PoApp.AppFeatures appFeatures = Photooptimizer.Interop.classes.PoApp.Instance.Features;

            ToolsList.Clear();
            var array = Enum.GetValues(typeof(MainCommands));

            List<MainCommands> listCommands = new List<MainCommands>();

            foreach (MainCommands mainCommands in array)
            {
                // A command is offered only if all of its toolbarAllowedPrefix bits are set and
                // the current features allow it; a name that shares the value of another is listed once.
                if (((ulong)mainCommands & Globals.toolbarAllowedPrefix) == Globals.toolbarAllowedPrefix && Globals.isCommandAllowedToolbarEditor(mainCommands, appFeatures) && !listCommands.Contains(mainCommands))
                {
                    listCommands.Add(mainCommands);
                }
            }
            listCommands.Sort(new Comparison<MainCommands>(_sortAlphanumeric));

            int idx = 0;
            foreach (var mainCommands in listCommands)
            {
                ToolbarItem item = new ToolbarItem(mainCommands);
                // Only tools that are not yet on the user toolbar get added.
                if (IsNotInUserToolList(item))
                {
                    ToolsList.Insert(idx, item);
                    idx++;
                }
            }
            // Selecting the first entry goes through Itemlist_SelectionChanged when the selection
            // changes, which updates m_nAllToolSelectIndex.
            Itemlist.SelectedIndex = 0;
        }


        /// <summary>
        /// Matches by command, not by instance, since both lists create their own ToolbarItem
        /// objects.
        /// </summary>
        private bool IsNotInUserToolList(ToolbarItem item)
		{
			foreach (ToolbarItem userTools in UserToolsList)
			{
				if (userTools.MainCommand == item.MainCommand)
				{
					return false;
				}
			}
			return true;
		}

		private void Item_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Arms the drag with the pressed item's command; Itemlist_PreviewMouseMove decides
			// whether the press becomes a drag.
			m_MouseDownMainCommand = (sender as ToolbarItem).MainCommand;
		}

		private void Item_PreviewMouseUp(object sender, MouseButtonEventArgs e)
		{
			m_MouseDownMainCommand = MainCommands.none;
		}

		private void Itemlist_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			m_MouseDownPoint = e.GetPosition(null);
		}

		private void Itemlist_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Releasing the button before moving far enough disarms the drag.
			m_MouseDownMainCommand = MainCommands.none;
			m_MouseDownPoint.X = -1;
		}

		private void StartDrag(MouseEventArgs e)
		{
			// The payload is a new listBoxItem carrying only the command, under the format name
			// the drop handlers test. DoDragDrop returns only when the drag ends, and
			// menuItemSmall_Drop sets the arrow cursor back.
			Cursor = Cursors.Hand;
			listBoxItem dragItem = new listBoxItem();
			dragItem.MainCommand = m_MouseDownMainCommand;
			DataObject data = new DataObject("pos_listBoxItem_drag", dragItem);
			DragDrop.DoDragDrop(dragItem, data, DragDropEffects.Move);
		}

		private void Itemlist_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			// A drag needs both a press point and an armed command, plus a move beyond the system
			// drag distance; a 5-pixel move with a setting of 4 starts one. Both are then cleared,
			// so one press starts at most one drag.
			if (!(m_MouseDownPoint.X < 0.0) && m_MouseDownMainCommand != MainCommands.none)
			{
				Point position = e.GetPosition(null);
				if ((position - m_MouseDownPoint).Length > SystemParameters.MinimumHorizontalDragDistance)
				{
					StartDrag(e);
					m_MouseDownPoint.X = -1.0;
					m_MouseDownMainCommand = MainCommands.none;
				}
			}
		}

		private void menuItemSmall_DragEnter(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("pos_listBoxItem_drag"))
			{
				// Only the cursor on entering: DragOver sets the effects again, and Drop takes the tool.
				e.Effects = DragDropEffects.None;
			}
		}

		private void menuItemSmall_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent("pos_listBoxItem_drag") && (e.Data.GetData("pos_listBoxItem_drag") is listBoxItem listBoxItem) && listBoxItem.MainCommand != MainCommands.none)
			{
				// The tool goes into UserToolsList at the slot it was dropped on (OK saves that list);
				// dropped on an empty slot it is added as the add button does.
				int nSlot = UserToolCtrl.ItemsPanel.Children.IndexOf(sender as menuItemSmall);
				// Replacing keeps the tool count, so the maximum is not checked. The replaced tool
				// returns to the available list through FillToolList.
				if (nSlot < UserToolsList.Count)
				{
					UserToolsList[nSlot] = new ToolbarItem(listBoxItem.MainCommand);
					SetPreviewEditor();
					FillToolList();
					UpdateNavigateControls();
				}
				else
					addUserToolCommand(listBoxItem.MainCommand);
			}
			Cursor = Cursors.Arrow;
		}

		private void OnOkButtonClick(object sender, EventArgs e)
		{
			// Writes slot i for each chosen tool, then writes usertoolsnone to each remaining slot
			// up to the maximum, overwriting older values: with a maximum of 8 and 3 tools, slots
			// 3 to 7 are cleared. Cancel stores nothing.
			for (int i = 0; i < UserToolsList.Count(); i++)
			{
				MainWindow.Instance.StoreInt64(Globals.REG_BUTTONCOMMAND_PREF + i.ToString(), (long)UserToolsList[i].MainCommand);
			}
			if (m_nUserToolConut < m_nUserToolMax)
			{
				for (int j = m_nUserToolConut; j < m_nUserToolMax; j++)
				{
					MainWindow.Instance.StoreInt64(Globals.REG_BUTTONCOMMAND_PREF + j.ToString(), (long)MainCommands.usertoolsnone);
				}
			}
			Close();
		}

		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			Close();
		}

		private void HelpButton_Click(object sender, MouseButtonEventArgs e)
		{
			MainWindow.Instance.ShowHelp(Globals.HelpIDToolbar);
		}

		private void TollbarListView_OnItemDelete(ToolbarListViewItem item)
		{
			if (!(item.Content is ToolbarItem toolbarItem))
			{
				return;
			}
			// The removed tool reappears in the available list through FillToolList, and the user
			// selection index is read again after removal.
			UserToolsList.Remove(toolbarItem);
			m_nUserToolConut--;
			m_nUserSelectIndex = userItemList.SelectedIndex;
			SetPreviewEditor();
			FillToolList();
			UpdateNavigateControls();
			UpdateLayout();
		}

		private void TollbarListView_OnItemAdd(ToolbarListViewItem item)
		{
			if (!(item.Content is ToolbarItem toolbarItem))
			{
				return;
			}
			addUserToolCommand(toolbarItem.MainCommand);
		}

		private void SetPreviewEditor()
		{
			int num = 0;
			// Draws one slot per chosen tool, then blank usertoolsnone slots until m_nUserToolMin
			// is reached, with a 2-pixel left gap on every slot after the first. With a minimum of
			// 6 and 4 tools, 2 blanks are added; with 7 tools none are.
			UserToolCtrl.ItemsPanel.Children.Clear();
			foreach (ToolbarItem userTools in UserToolsList)
			{
				menuItemSmall menuItemSmall = new menuItemSmall(false);
				menuItemSmall.MainCommand = userTools.MainCommand;
				if (num > 0)
				{
					menuItemSmall.Margin = new Thickness(2.0, 0.0, 0.0, 0.0);
				}
				UserToolCtrl.ItemsPanel.Children.Add(menuItemSmall);
				num++;
			}
			for (; m_nUserToolMin - num > 0; num++)
			{
				menuItemSmall emptySlotItem = new menuItemSmall(false);
				emptySlotItem.MainCommand = MainCommands.usertoolsnone;
				if (num > 0)
				{
					emptySlotItem.Margin = new Thickness(2.0, 0.0, 0.0, 0.0);
				}
				UserToolCtrl.ItemsPanel.Children.Add(emptySlotItem);
			}
			UpdateLayout();
		}

		private void addUserToolCommand(MainCommands command)
		{
			// New tools always go to the end. Both selection indices are reset because the lists
			// are rebuilt. At the maximum, a message box is shown and nothing changes.
			if (m_nUserToolConut < m_nUserToolMax)
			{
				ToolbarItem item = new ToolbarItem(command);
				UserToolsList.Insert(m_nUserToolConut, item);
				m_nUserToolConut++;
				m_nUserSelectIndex = -1;
				m_nAllToolSelectIndex = -1;
				SetPreviewEditor();
				FillToolList();
				UpdateNavigateControls();
            }
            else
            {
                //Maximum reached
                //The toolbar is full. Please delete an entry to add a new tool.

                string title    = Lang._("Photooptimizer.ToolbarEditor.ReachMaxCount.Title", "Maximum reached");
                string message  = Lang._("Photooptimizer.ToolbarEditor.ReachMaxCount.Message", "The toolbar is full. Please delete an entry to add a new tool.");
                new POMessagebox(title, message, POMessagebox.MessageImage.Information, POMessagebox.MessageButton.OK, "").HandleShowModal();
            }
		}

		private void userItemList_OnCommandDrop(object sender, ToolbarListView.CommandDropRoutedEventArgs e)
		{
			addUserToolCommand(e.MainCommand);
		}

		private void userItemList_OnReorderDrop(object sender, ToolbarListView.ReorderDropRoutedEventArgs e)
		{
			m_nUserSelectIndex = userItemList.SelectedIndex;
			SetPreviewEditor();
			UpdateNavigateControls();
		}

		private void switchButton_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Exchanges the selected user tool with the selected available tool, keeping the user
			// slot's position. The button is enabled only when both indices are set, per
			// UpdateNavigateControls.
			ToolbarItem userToolItem = UserToolsList[m_nUserSelectIndex];
			ToolbarItem availableToolItem = ToolsList[m_nAllToolSelectIndex];
			int nUserSelectIndex = m_nUserSelectIndex;
			_ = m_nAllToolSelectIndex;
			if (!(userToolItem == null) && !(availableToolItem == null))
			{
				UserToolsList.Remove(userToolItem);
				UserToolsList.Insert(nUserSelectIndex, availableToolItem);
				SetPreviewEditor();
				FillToolList();
				userItemList.SelectedIndex = nUserSelectIndex;
				// Finds the swapped-out tool's place in the rebuilt, sorted available list, so the
				// selection shows where it went.
				int num = 0;
				foreach (var item in Itemlist.ItemsSource)
				{
					if (((ToolbarItem)item).MainCommand == userToolItem.MainCommand)
					{
						break;
					}
					num++;
				}
				Itemlist.SelectedIndex = num;
				Itemlist.ScrollIntoView(Itemlist.SelectedItem);
				UpdateNavigateControls();
			}
		}

		private void UpdateNavigateControls()
		{
			Itemlist.AllowAddTools = m_nUserToolConut < m_nUserToolMax;
			// Switching needs a selection in each list.
			switchButton.IsEnabled = ((m_nUserSelectIndex < 0 || m_nAllToolSelectIndex < 0) ? false : true);
			if (m_nUserSelectIndex < 0)
			{
				moveUp.IsEnabled = false;
				moveDown.IsEnabled = false;
			}
			else
			{
				moveUp.IsEnabled = m_nUserSelectIndex > 0;
				// Moving down stops at the last chosen tool and below the last slot; with 5 tools,
				// index 4 cannot move down.
				moveDown.IsEnabled = m_nUserSelectIndex < m_nUserToolMax - 1 && m_nUserSelectIndex < UserToolsList.Count - 1;
			}
		}

		private void moveUp_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// The index stays in bounds only because UpdateNavigateControls enables this button
			// when a move is possible; the selection index follows the moved tool.
			UserToolsList.Move(m_nUserSelectIndex, m_nUserSelectIndex - 1);
			m_nUserSelectIndex--;
			SetPreviewEditor();
			UpdateNavigateControls();
		}

		private void moveDown_MouseDown(object sender, MouseButtonEventArgs e)
		{
			UserToolsList.Move(m_nUserSelectIndex, m_nUserSelectIndex + 1);
			m_nUserSelectIndex++;
			SetPreviewEditor();
			UpdateNavigateControls();
		}

		private void Itemlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// If no item press has armed a command, the newly selected tool is armed, so a
			// following mouse move can drag it.
			if (e.AddedItems.Count > 0 && m_MouseDownMainCommand == MainCommands.none && e.AddedItems[0] is ToolbarItem toolbarItem)
			{
				m_MouseDownMainCommand = toolbarItem.MainCommand;
			}
			m_nAllToolSelectIndex = Itemlist.SelectedIndex;
			UpdateNavigateControls();
		}

		private void userItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Keeps m_nUserSelectIndex in step with the list, including after a reorder drop
			// inside it.
			m_nUserSelectIndex = userItemList.SelectedIndex;
			UpdateNavigateControls();
		}
	}
}
