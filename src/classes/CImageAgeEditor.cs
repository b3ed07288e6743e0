/*
 * Drives the live preview for the image-age action. UpdateImageAgeAction receives updates through
 * the live-action handler interface and stores brightness, contrast, color mode and effect mode.
 * Slider values go straight to the image processor for preview. A chosen effect becomes an overlay
 * bitmap read from the processor. OnRender draws the view's image with that overlay on top.
 * EndInit then commits the stored values as one command, or drops them when the action was broken
 * off.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Ash_Lang2.Interop;

namespace Photooptimizer.classes
{
	class CImageAgeEditor : CBaseImageEditor, IOutputEventListener, Photooptimizer.Interop.classes.ILiveImageAgeActionHandler
	{
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		private BitmapSource m_EffectDrawing;
		private Int32 m_nBrightness;
		private Int32 m_nContrast;
		private Int32 m_nColorMode;
		private Int32 m_nEffectMode;

		public CImageAgeEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
		{
			m_nBrightness = 0;
			m_nContrast = 0;
			m_nColorMode = 0;
			// -1 means no effect overlay: UpdateImageAgeAction builds an overlay bitmap only for a
			// mode of 0 or more.
			m_nEffectMode = -1;
		}
		
		/// <summary>
		/// Resets to the same neutral values as the constructor, so a reused editor does not carry
		/// settings over from an earlier run.
		/// </summary>
		public void Init()
		{
			m_nBrightness = 0;
			m_nContrast = 0;
			m_nColorMode = 0;
			m_nEffectMode = -1;
		}

		/// <summary>
		/// With bBreak true nothing is sent and 0 is returned. Otherwise the four stored values are
		/// sent with a count of 4. An exception is logged and also gives 0.
		/// </summary>
		public Int32 EndInit(Boolean bBreak)
		{
			if (!bBreak)
			{
				try
				{
					return MainWindow.Instance.HandleDoCommand6iEndlessProgress((ulong)MainCommands.image_age, 4, m_nBrightness, m_nContrast, m_nColorMode, m_nEffectMode, 0, 0);
				}
				catch (Exception ex)
				{
					log.Exception(ex);
				}
			}
			return 0;
		}

		public void ExecuteShortCut(String sCommand)
		{
			switch (sCommand)
			{
				case "F1"		: MainWindow.Instance.ShowHelp(Globals.HelpIDImageAge); break;
				case "F5"		: MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false); break;
				case "Plus"	: break;
				case "Up"		: break;
				case "Right": break;
				case "Minus": break;
				case "Left" : break;
				case "Down" : break;
				case "Delete": break;
				case "Paste"	: break;
				case "OpenFile"	: break;
			}
		}
		
		public Int32 UpdateImageAgeAction(Boolean bSliderUpdate, Boolean bOverlayUpdate, Boolean bInvalidateVisual, 
			Int32 nBrightness, Int32 nContrast, Int32 nColorMode, Int32 nEffectMode)
		{
			if (bSliderUpdate)
			{
				m_nBrightness = nBrightness;
				m_nContrast = nContrast;
				m_nColorMode = nColorMode;
				
				// Passes -1 in the position where EndInit passes the effect mode; the effect is
				// handled only by the overlay branch below.
				m_PictureView.ImageProcessorObject().UpdateLiveAction_6i(4, nBrightness, nContrast, nColorMode, -1, 0, 0);
			}

			if (bOverlayUpdate)
			{
				m_nEffectMode = nEffectMode;
				// The bitmap id is the background offset plus the effect mode. Its size is the
				// image size rounded to the nearest integer, so a width of 799.6 becomes 800.
				if (nEffectMode >= 0)
					m_EffectDrawing = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdViewImageBackgroundOffset + nEffectMode,
						(Int32)(m_PictureView.getImageWidth() + 0.5), (Int32)(m_PictureView.getImageHeight() + 0.5));
				else
					m_EffectDrawing = null;
				// Collecting and waiting for finalizers right after the old overlay is replaced
				// lets the replaced bitmap's finalizer work finish before the method continues.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
			if (bInvalidateVisual)
				m_PictureView.doInvalidateVisual();
			return 0;
		}

		/// <summary>
		/// The image is drawn first and the overlay second, both in the same rectangle, so the
		/// overlay lies exactly over the image. Either one may be missing.
		/// </summary>
		public void OnRender(DrawingContext dc, Size renderSize)
		{
			ImageSource ip = m_PictureView.Image();
			Rect rect1 = new System.Windows.Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());
			if (ip != null)
				dc.DrawImage(ip, rect1);
			if (m_EffectDrawing != null)
				dc.DrawImage(m_EffectDrawing, rect1);
		}
	}
}
