/*
 * A tool-menu entry that ties a header click to opening, closing and ending its settings panel.
 * setValues fills the caption, command and whether a panel exists, and setSubMenu stores the
 * panel, shows it in the presenter and initialises it. The start and set handlers below act on
 * that stored panel. Each casts it to one panel type and does nothing when it is another type or
 * still null, so setSubMenu has to run first. m_bState records whether the entry is open, and the
 * main window and tool menu read and change it through getState, setState, openSubMenu and
 * closeAction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ash_Lang2.Interop;
using Photooptimizer.classes;
using Photooptimizer.Interop.classes;
using Photooptimizer.ToolMenuPanels;

namespace Photooptimizer.Controls
{
	/// <summary>
	/// One entry of the tool menu: a caption that runs its command and opens or closes the
	/// entry's settings panel. It is the only place that hands each panel its editor.
	/// </summary>
	public partial class menuItemMain : UserControl
	{
		/// <summary>
		/// Typed as object so setValues can store a TranslationObject rather than a plain string.
		/// </summary>
		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(object), typeof(menuItemMain),
			new PropertyMetadata(null));

		private MainCommands m_MainCommand;
		private bool m_bHasSub;
		private bool m_bState;
		private UserControl m_SubMenu;

		public menuItemMain()
		{
			InitializeComponent();
			// Bindings inside the label without their own source resolve against this control,
			// which lets them read Text.
			label.DataContext = this;
		}

		public object Text
		{
			get { return GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public MainCommands MainCommand
		{
			get { return m_MainCommand; }
		}

		public bool HasSub
		{
			get { return m_bHasSub; }
		}

		public void setValues(TranslationObject caption, MainCommands command, bool bHasSubMenu, bool bIsLocked)
		{
			Text = caption;
			m_MainCommand = command;
			m_bHasSub = bHasSubMenu;
			// IsEnabled is bound rather than set once, so it keeps following whatever the main
			// window's binding for this command reports.
			SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(command));
			// Locking only changes the look; enabling stays with the binding above, so a locked
			// entry can still be clicked.
			lockSymbol.Visibility = bIsLocked ? Visibility.Visible : Visibility.Collapsed;
			label.Opacity = bIsLocked ? 0.5 : 1.0;
		}

		public void setSubMenu(UserControl panel)
		{
			// A panel that does not implement IMenuItemMainSubPanel is still shown, but it gets no
			// initPanel call.
			m_SubMenu = panel;
			subMenuPresenter.Content = panel;
			(panel as IMenuItemMainSubPanel)?.initPanel();
		}

		public UserControl getSubMenuPanel()
		{
			return m_SubMenu;
		}

		public bool getState()
		{
			return m_bState;
		}

		public void setState(bool bOpen)
		{
			m_bState = bOpen;
		}

		public void setSubItemVisibleState(bool bVisible)
		{
			// An entry without a panel stays collapsed even when asked to be visible.
			subMenuPresenter.Visibility = (bVisible && m_bHasSub) ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>
		/// Opens (or closes) the entry as if it had been clicked, without running its command.
		/// </summary>
		public void openSubMenu(bool bOpen)
		{
			// Selecting the entry makes the tool menu end the entry that was open before.
			Selector list = Parent as Selector;
			if (bOpen && list != null)
				list.SelectedItem = this;
			// The state only becomes true for entries with a panel, so a second click on a
			// panel-less entry runs its command again instead of closing it.
			setState(bOpen && m_bHasSub);
			setSubItemVisibleState(bOpen);
		}

		public void closeAction(bool bUpdateImages)
		{
			// The state is cleared first, so an end handler that closes all tool menus again does
			// not come back to this entry.
			setState(false);
			setSubItemVisibleState(false);
			handleEndAction(true, bUpdateImages);
		}

		public void handleEndAction(bool bBreak, bool bUpdateImages)
		{
			// Panels that do not implement the interface have nothing to cancel or end.
			IMenuItemMainSubPanel panel = m_SubMenu as IMenuItemMainSubPanel;
			if (panel == null)
				return;
			// With bBreak the panel's pending action is cancelled first; endInit runs in both
			// cases.
			if (bBreak)
				panel.cancelAction(false, bUpdateImages);
			panel.endInit();
		}

		/// <summary>
		/// Content is cleared last, so the effects panel gets its own cleanup while it is still
		/// attached to the presenter.
		/// </summary>
		public void OnBeforeDelete()
		{
			(m_SubMenu as ImageEffectsMainFolderPanel)?.OnBeforeDelete();
			subMenuPresenter.Content = null;
		}

		private void header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The entry selects itself below, before its command runs, so the list's own handling
			// of the click is not needed.
			e.Handled = true;
			// A click on an open entry that has a panel closes it and cancels its action, with the
			// images updated.
			if (m_bHasSub && m_bState)
			{
				closeAction(true);
				return;
			}
			// Opened before the command runs, so a declined confirmation can close it again. An entry
			// with a panel only starts its tool, as the toolbar does; running it would batch it when
			// several pictures are selected.
			openSubMenu(true);
			if (m_bHasSub)
				MainWindow.Instance.HandleCheckMode(m_MainCommand);
			else
				MainWindow.Instance.HandleMainCommands(m_MainCommand);
		}

		private void header_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Handled, so the list does not select the entry and end the one that is open.
			e.Handled = true;
		}

		private void header_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Reloaded on each opening, so the caption matches the favorites as stored at that
			// moment.
			FavoriteList.Load();
			favoriteMenuItem.Header = FavoriteList.m_FavoriteList.Contains(m_MainCommand)
				? Lang._("Photooptimizer.ToolMenu.Favorites.Remove", "Remove from favorites")
				: Lang._("Photooptimizer.ToolMenu.Favorites.Add", "Add to favorites");
		}

		private void favoriteMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// The toggle goes through the main tool menu and not through FavoriteList directly.
			MainWindow.Instance.mainToolMenu.toggleFavorite(m_MainCommand);
		}

		#region panel handlers

		/// <summary>
		/// Repeats the initPanel call that setSubMenu made, on the same stored panel.
		/// </summary>
		public void startPanelHandler()
		{
			(m_SubMenu as IMenuItemMainSubPanel)?.initPanel();
		}

		public void startPanelHandler_Perspective()
		{
			(m_SubMenu as IMenuItemMainSubPanel)?.initPanel();
		}

		public void startPanelHandler_Text()
		{
			(m_SubMenu as IMenuItemMainSubPanel)?.initPanel();
		}

		/// <summary>
		/// Like the other setters here, nothing happens unless the stored panel is the matching
		/// type.
		/// </summary>
		public void setCuttingActionHandler(ILiveCuttingActionHandler liveCuttingActionHandler)
		{
			(m_SubMenu as CutPanel)?.setActionHandler(liveCuttingActionHandler);
		}

		public void setRotationActionHandler(ILiveRotationActionHandler liveRotationActionHandler)
		{
			(m_SubMenu as RotatePanel)?.setActionHandler(liveRotationActionHandler);
		}

		public void setWatermarkActionHandler(ILiveWatermarkActionHandler liveWatermarkActionHandler)
		{
			(m_SubMenu as WatermarkPanel)?.setActionHandler(liveWatermarkActionHandler);
		}

		public void setTextActionHandler(ILiveTextActionHandler liveTextActionHandler)
		{
			(m_SubMenu as TextPanel)?.setActionHandler(liveTextActionHandler);
		}

		public void startPanelHandler_CircleTool(MainCommands command, PO_CommandParamInfoObject paramInfo, ILiveCircleToolActionHandler liveCircleToolActionHandler)
		{
			CircleActionPanel panel = m_SubMenu as CircleActionPanel;
			// HandleShow runs only when InitParams accepts the command and its parameters; the
			// third argument is 0 here.
			if (panel != null && panel.InitParams(command, paramInfo, 0))
				panel.HandleShow(liveCircleToolActionHandler);
		}

		public void startPanelHandler_ImageEffects(MainCommands command, ILiveImageEffectsActionHandler liveImageEffectsActionHandler, Peru.Uri pictureUri, bool bMultiplePicturesSelected)
		{
			ImageEffectsMainFolderPanel panel = m_SubMenu as ImageEffectsMainFolderPanel;
			// No paramInfo is passed; the third argument is 1 when several pictures are selected
			// and 0 otherwise.
			if (panel != null && panel.InitParams(command, null, bMultiplePicturesSelected ? 1 : 0))
				panel.HandleShow(liveImageEffectsActionHandler, pictureUri, bMultiplePicturesSelected, null);
		}

		public void startPanelHandler_Overlay(MainCommands command, PO_CommandParamInfoObject paramInfo, ILiveImageOverlayActionHandler liveImageOverlayActionHandler, PO_ImageProcessorObject imageProcessor)
		{
			Frame_OverlayPanel panel = m_SubMenu as Frame_OverlayPanel;
			// The same panel type serves both overlays and image frames; this method picks the
			// overlay display.
			if (panel != null && panel.InitParams(command, paramInfo))
				panel.HandleShowForOverlay(liveImageOverlayActionHandler, imageProcessor);
		}

		public void startPanelHandler_ImageFrame(MainCommands command, PO_CommandParamInfoObject paramInfo, ILiveImageFrameActionHandler liveImageFrameActionHandler, PO_ImageProcessorObject imageProcessor)
		{
			Frame_OverlayPanel panel = m_SubMenu as Frame_OverlayPanel;
			// Same check as the overlay handler, but it shows the frame display.
			if (panel != null && panel.InitParams(command, paramInfo))
				panel.HandleShowForImageFrame(liveImageFrameActionHandler, imageProcessor);
		}

		public void startPanelHandler_ImageAge(PO_CommandParamInfoObject paramInfo, ILiveImageAgeActionHandler liveImageAgeActionHandler, Peru.Uri pictureUri)
		{
			ImageAgePanel panel = m_SubMenu as ImageAgePanel;
			if (panel != null && panel.InitParams(paramInfo))
				panel.HandleShow(liveImageAgeActionHandler, pictureUri);
		}

		public void startPanelHandler_LiveResizing(MainCommands command, PO_CommandParamInfoObject paramInfo, ILiveResizingActionHandler liveResizingActionHandler)
		{
			Shear_WavePanel shearWavePanel = m_SubMenu as Shear_WavePanel;
			// Both panel types are tried in turn; each one is shown only if the stored panel is
			// that type and accepts paramInfo.
			if (shearWavePanel != null && shearWavePanel.InitParams(paramInfo))
				shearWavePanel.HandleShow(command, liveResizingActionHandler);
			Swirl_ImplodePanel swirlImplodePanel = m_SubMenu as Swirl_ImplodePanel;
			if (swirlImplodePanel != null && swirlImplodePanel.InitParams(paramInfo))
				swirlImplodePanel.HandleShow(command, liveResizingActionHandler);
		}

		public void startPanelHandler_ValueSlider(MainCommands command, PO_CommandParamInfoObject paramInfo)
		{
			ValueSliderPanel panel = m_SubMenu as ValueSliderPanel;
			if (panel != null && panel.InitParams(paramInfo))
				panel.HandleShow(command);
		}

		public void startPanelHandler_LightCurves(MainCommands command, PO_CommandParamInfoObject paramInfo)
		{
			LightCurvesPanel panel = m_SubMenu as LightCurvesPanel;
			if (panel != null && panel.InitParams(command, paramInfo, 0))
				panel.HandleShow(command);
		}

		/// <summary>
		/// The commands passed in become the targets of the panel's action buttons, as
		/// HandleMixAction uses for the mix entries.
		/// </summary>
		public void setActionButtonValues(params MainCommands[] commands)
		{
			(m_SubMenu as ActionButtonPanel)?.setActionButtonValues(commands);
		}

		/// <summary>
		/// The resize panel is shown without any parameters or action handler.
		/// </summary>
		public void setResizeHandler()
		{
			(m_SubMenu as ResizePanel)?.HandleShow();
		}

		#endregion
	}
}
