/*
 * Previews an image effect on the first picture of a multi-picture viewer. Init loads a
 * reduced-size processor for the viewer's first item and opens the effects panel with this object
 * as its handler. Each UpdateImageEffectsAction call applies the chosen effect, renders the result
 * into viewer slot 0, then undoes the effect so the processor is back to the unmodified preview
 * for the next choice. EndInit drops the held references, and ReInit reloads the preview from the
 * stored URI.
 */
using System;
using System.Windows.Media.Imaging;
using Photooptimizer.Controls;
using Photooptimizer.Interop.classes;
using Peru;

namespace Photooptimizer.classes
{
	class CMultiImageEffectsEditor : ILiveImageEffectsActionHandler
	{
		/// <summary>
		/// Command id passed to DoCommand after each preview to revert the effect just applied.
		/// </summary>
		private const ulong POID_UNDO = 1224996690830819620ul;

		Peru.Uri m_FirstUri;
		string m_sActualEffectUri = "";
		MultipictureViewer m_MultipictureViewer;
		PO_ImageProcessorObject m_FirstImage_ImageProcessor;
		toolMenu m_MainToolmenu;
		MainCommands m_Command;


		public CMultiImageEffectsEditor(MultipictureViewer multipictureViewer, toolMenu mainToolmenu)
		{
			m_sActualEffectUri = "";
			m_MultipictureViewer = multipictureViewer;
			m_MainToolmenu = mainToolmenu;
		}

		public void Init(MainCommands command)
		{
			m_sActualEffectUri = "";
			m_Command = command;
			m_FirstUri = m_MultipictureViewer.GetFirstItemUri();
			// With an empty viewer nothing is loaded and no panel is opened.
			if (m_FirstUri == null)
				return;
			m_FirstImage_ImageProcessor = MainWindow.Instance.LoadEditImagePreviewMaxSize(m_FirstUri, Globals.PreviewThumbnailSize);


			m_MainToolmenu.getItem(command).startPanelHandler_ImageEffects(command, this, m_FirstUri, true);


		}

		public void EndInit(bool bBreak)
		{
			try
			{
				m_FirstImage_ImageProcessor = null;
				m_FirstUri = null;
				m_sActualEffectUri = "";

			}
			catch (Exception ex) { log.Exception(ex); }

		}

		public void ReInit()
        {
			// Uses the URI stored by Init, which EndInit clears, so this only makes sense between
			// Init and EndInit.
			m_FirstImage_ImageProcessor = MainWindow.Instance.LoadEditImagePreviewMaxSize(m_FirstUri, Globals.PreviewThumbnailSize);
        }

		public void UpdateImageEffectsAction(string sEffectUri, bool bInvalidateControls)
		{
			// Null and empty both become "", which means "no effect" for the two checks below.
			if (sEffectUri == null || sEffectUri.Length == 0)
				m_sActualEffectUri = "";
			else
				m_sActualEffectUri = sEffectUri;


			if (m_sActualEffectUri.Length != 0)
				m_FirstImage_ImageProcessor.ImageEffect_Apply(m_sActualEffectUri);


			// The bitmap is built before the undo below, so it still shows the effect.
			BitmapSource transformedImage = utils.common.copyImage(new ImageProcessorBitmapSource(m_FirstImage_ImageProcessor, Globals.PictureIdModified,
				m_FirstImage_ImageProcessor.GetWidth(),
				m_FirstImage_ImageProcessor.GetHeight()));


			//to display the image with the current effect
				m_MultipictureViewer.refreshSingleBitmap(0, transformedImage, m_FirstUri);

			// Undo only when something was applied, so every call starts from the unmodified
			// preview instead of stacking effects.
			if (m_sActualEffectUri.Length != 0)
				m_FirstImage_ImageProcessor.DoCommand(POID_UNDO);
		}
		public void ExecuteShortCut(string sCommand)
		{
			if (sCommand != null)
			{
				switch (sCommand)
				{
					case "F1":
						MainWindow.Instance.ShowHelp(Globals.HelpIDFiltersPelmerel);
						break;
					case "F5":
						MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
						break;
				}
			}
		}

		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
	}
}
