/*
 * Shows one processor-made overlay over the image as a live preview. The overlay is chosen by
 * number, and -1 means none. EndInit commits the chosen number as one command.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Ash_Lang2.Interop;

namespace Photooptimizer.classes
{
	class CImageOverlayEditor : CBaseImageEditor, IOutputEventListener, Photooptimizer.Interop.classes.ILiveImageOverlayActionHandler
	{
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		private BitmapSource m_OverlayDrawing;
		private Int32 m_nOverlayNumber;

		public CImageOverlayEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
		{
			// -1 means no overlay bitmap. The same value is restored by Init.
			m_nOverlayNumber = -1;
		}
		
		public void Init()
		{
			m_nOverlayNumber = -1;
		}

		/// <summary>
		/// With bBreak true nothing is sent. Otherwise the overlay number is sent with a count of
		/// 1. Exceptions are logged and give 0.
		/// </summary>
		public Int32 EndInit(Boolean bBreak)
		{
			if (!bBreak)
			{
				try
				{
					return MainWindow.Instance.HandleDoCommand6iEndlessProgress((ulong)MainCommands.image_overlay, 1, m_nOverlayNumber, 0, 0, 0, 0, 0);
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
				case "F1"		: MainWindow.Instance.ShowHelp(Globals.HelpIDImageOverlay); break;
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

		/// <summary>
		/// Unlike the other editors, this one rebuilds the overlay and collects on every call. The
		/// bitmap id is the overlay offset plus the number, and its size is the image size rounded
		/// to the nearest integer.
		/// </summary>
		public Int32 UpdateImageOverlayAction(Boolean bInvalidateVisual, Int32 nOverlayNumber)
		{
			m_nOverlayNumber = nOverlayNumber;
			if (m_nOverlayNumber >= 0)
				m_OverlayDrawing = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdViewImageOverlayOffset + m_nOverlayNumber,
					(Int32)(m_PictureView.getImageWidth() + 0.5), (Int32)(m_PictureView.getImageHeight() + 0.5));
			else
				m_OverlayDrawing = null;
			// Lets the replaced bitmap's finalizer work finish before the view is redrawn.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			if (bInvalidateVisual)
				m_PictureView.doInvalidateVisual();
			return 0;
		}

		/// <summary>
		/// The overlay is drawn after the image in the same rectangle, so it lies on top at the
		/// same size.
		/// </summary>
		public void OnRender(DrawingContext dc, Size renderSize)
		{
			ImageSource ip = m_PictureView.Image();
			Rect rect1 = new System.Windows.Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());
			if (ip != null)
				dc.DrawImage(ip, rect1);
			if (m_OverlayDrawing != null)
				dc.DrawImage(m_OverlayDrawing, rect1);
		}
	}
}
