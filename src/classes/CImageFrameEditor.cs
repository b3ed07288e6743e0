/*
 * Drives the live preview for the image-frame action. UpdateImageFrameAction asks the image
 * processor for the chosen frame's size and border insets and builds the frame bitmap. OnRender
 * fits the frame into the image area, works out the frame's open interior, and scales the image to
 * cover that interior. It paints a black background, clips to the frame, and draws the image and
 * then the frame over it. EndInit commits the stored frame mode as one command.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using Ash_Lang2.Interop;

namespace Photooptimizer.classes
{
	class CImageFrameEditor : CBaseImageEditor, IOutputEventListener, Photooptimizer.Interop.classes.ILiveImageFrameActionHandler
	{
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
		/// <summary>
		/// The frame bitmap and the six geometry fields below change together. The geometry is in
		/// the frame bitmap's own units, is filled by ImageAgeGetFrameRect, and is zeroed when no
		/// frame is chosen.
		/// </summary>
		private BitmapSource m_FrameDrawing;
		private Double m_fFrameWidth;
		private Double m_fFrameHeight;
		private Double m_fFrameTop;
		private Double m_fFrameBottom;
		private Double m_fFrameLeft;
		private Double m_fFrameRight;
		private Int32 m_nFrameMode;

		public CImageFrameEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
		{
			// Mode 0 is stored, but no frame bitmap exists until UpdateImageFrameAction runs, so
			// OnRender shows the plain image until then.
			m_nFrameMode = 0;
		}
		
		public void Init()
		{
			m_nFrameMode = 0;
		}

		/// <summary>
		/// With bBreak true nothing is sent. Otherwise the frame mode is sent with a count of 1.
		/// Exceptions are logged and give 0.
		/// </summary>
		public Int32 EndInit(Boolean bBreak)
		{
			if (!bBreak)
			{
				try
				{
					return MainWindow.Instance.HandleDoCommand6iEndlessProgress((ulong)MainCommands.image_frame, 1, m_nFrameMode, 0, 0, 0, 0, 0);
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
				case "F1"		: MainWindow.Instance.ShowHelp(Globals.HelpIDImageFrame); break;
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

		public Int32 UpdateImageFrameAction(Boolean bOverlayUpdate, Boolean bInvalidateVisual, Int32 nFrameMode)
		{
			if (bOverlayUpdate)
			{
				m_nFrameMode = nFrameMode;
				if (m_nFrameMode >= 0)
				{
					// All six fields must be filled before the bitmap is built, because the bitmap
					// size comes from the frame width and height returned here.
					m_PictureView.ImageProcessorObject().ImageAgeGetFrameRect(nFrameMode, ref m_fFrameTop, ref m_fFrameBottom, ref m_fFrameLeft, ref m_fFrameRight, ref m_fFrameWidth, ref m_fFrameHeight);
					m_FrameDrawing = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdViewImageFrameOffset + nFrameMode,
						(Int32)(m_fFrameWidth + 0.5), (Int32)(m_fFrameHeight + 0.5));
					// Forcing a collection right after replacing the bitmap lets the old frame
					// bitmap's finalizer work finish before the method continues.
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				else
				{
					// A negative mode clears the bitmap and all geometry, and OnRender then takes
					// its plain-image branch.
					m_FrameDrawing = null;
					m_fFrameWidth = 0;
					m_fFrameHeight = 0;
					m_fFrameTop = 0;
					m_fFrameBottom = 0;
					m_fFrameLeft = 0;
					m_fFrameRight = 0;
				}
			}
			if (bInvalidateVisual)
				m_PictureView.doInvalidateVisual();
			return 0;
		}

		/// <summary>
		/// Uses the larger of the two scales, so the image covers the whole interior and may
		/// overflow one side, centered. With an 400x300 interior and an 800x400 image, the scale is
		/// 0.75, giving 600x300 at X = inner.X - 100.
		/// </summary>
		Rect CalcImageInFrameRect(Rect fInnerFrameRect, Double fImageWidth, Double fImageHeight)
		{
			Rect drawrect;
			Double xScale, yScale, scale;

			xScale = fInnerFrameRect.Width / fImageWidth;
			yScale = fInnerFrameRect.Height / fImageHeight;
			scale = Math.Max(xScale, yScale);
			drawrect = new Rect(0, 0, fImageWidth*scale, fImageHeight*scale);
			drawrect.X = (fInnerFrameRect.Width - drawrect.Width) / 2 + fInnerFrameRect.X;
			drawrect.Y = (fInnerFrameRect.Height - drawrect.Height) / 2 + fInnerFrameRect.Y;
			return drawrect;
		}

		/// <summary>
		/// Scales the border insets by the frame scale and offsets them by the frame's origin. For
		/// a 1000-wide frame with 100 insets on each side, scale 0.5 and X 50, the result is X 100
		/// and width 400.
		/// </summary>
		Rect CalcTransparentRect(Rect frameRect, Double fFrameScale, Double fLeft, Double fRight, Double fTop, Double fBottom,
			Double fWidth, Double fHeight)
		{
			Rect trect;

			trect = new Rect(fLeft * fFrameScale + frameRect.X, fTop * fFrameScale + frameRect.Y, (fWidth - fLeft - fRight) * fFrameScale,
				(fHeight - fTop - fBottom) * fFrameScale);
			return trect;
		}

		/// <summary>
		/// Uses the smaller scale so the whole frame fits, centered, and returns that scale through
		/// fScale for CalcTransparentRect. With an 800x600 destination and a 1000x1000 frame, the
		/// scale is 0.6, giving 600x600 at X 100, Y 0.
		/// </summary>
		Rect CalcFrameRect(Double fDestWidth, Double fDestHeight, Double fFrameWidth, Double fFrameHeight, ref Double fScale)
		{
			Rect drawrect;
			Double xScale, yScale;

			xScale = fDestWidth / fFrameWidth;
			yScale = fDestHeight / fFrameHeight;
			fScale = Math.Min(xScale, yScale);
			drawrect = new Rect(0, 0, fFrameWidth*fScale, fFrameHeight*fScale);
			drawrect.X = (fDestWidth - drawrect.Width) / 2;
			drawrect.Y = (fDestHeight - drawrect.Height) / 2;
			return drawrect;
		}

		public void OnRender(DrawingContext dc, Size renderSize)
		{
			Rect imgrect, drawrect, innerFrameRect;
			ImageSource ip = m_PictureView.Image();
			Rect rect1 = new System.Windows.Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());

			if (m_FrameDrawing != null)
			{
				Double scale = 1;

				drawrect = CalcFrameRect(m_PictureView.getImageWidth(), m_PictureView.getImageHeight(), m_fFrameWidth, m_fFrameHeight, ref scale);
				innerFrameRect = CalcTransparentRect(drawrect, scale, m_fFrameLeft, m_fFrameRight, m_fFrameTop, m_fFrameBottom, m_fFrameWidth, m_fFrameHeight);
				imgrect = CalcImageInFrameRect(innerFrameRect, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());

				// The black fill shows around the frame wherever its aspect ratio differs from the
				// image area.
				dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1), rect1);
				// The clip hides the part of the image that overflows the interior beyond the
				// frame rectangle. Pop removes the clip after both draws.
				dc.PushClip(new RectangleGeometry(drawrect));
				dc.DrawImage(ip, imgrect);
				dc.DrawImage(m_FrameDrawing, drawrect);
				dc.Pop();
			}
			else
				dc.DrawImage(ip, rect1);
		}
	}
}
