/*
 * Lets the user choose a free rotation angle for the current picture, either by dragging a handle
 * around the image center or through values pushed in from outside, and previews the result in one
 * of five drawing modes. The angle, mode and fill color live in fields shared by the mouse
 * handlers, the update methods and OnRender, and each change ends in a repaint of the picture
 * view. A drag reports every new angle to the rotation handler. EndInit sends the final mode,
 * angle and color to the main window as a rotate command. Init must run before rendering, because
 * it loads the marker drawings and sets the center, handle and brush.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.Interop.classes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Photooptimizer.classes
{
    public class CRotateEditor : CBaseImageEditor, IOutputEventListener, ILiveRotationActionHandler
    {
        /// <summary>
        /// Sets only a neutral state. The marker drawings, rotation center, hover radius and brush
        /// stay unset until Init runs, and the mode starts at 0.
        /// </summary>
        public CRotateEditor(IPictureView pictureView, IInputElement inputElement, IRotationActionHandler RotationActionHandler) : base(pictureView, inputElement)
        {
            this.m_RotationActionHandler = RotationActionHandler;
            this.m_StartRotationPoint = new Point(0.0, 0.0);
            this.m_RotatedMarkerPoint = new Point(0.0, 0.0);
            this.m_ZeroPointVector = new Vector(0.0, 0.0);
            this.m_fRotationDeg = 0.0;
            this.m_fRotationRad = 0.0;
            this.m_ActualState = editStates.stNone;
            this.m_RotatedImage45 = null;
        }

        /// <summary>
        /// The center and handle are taken from the view's image size at the time of the call. Six
        /// marker drawings are loaded; the render methods draw index 0 as the normal handle and
        /// index 1 while hovered. The handle starts a quarter of the width right of center: for a
        /// 400 by 300 image the center is 200,150 and the handle 300,150. That is the angle-0 point
        /// where the render methods draw it. Mode 2 and a white fill are the defaults.
        /// </summary>
        public void Init()
        {
            this.m_ConnectRadiusToPoint = 13.0;
            this.m_MouseMarkers.Clear();
            this.m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutAndScaleMouseMarker"));
            this.m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutAndScaleMouseMarkerHover"));
            this.m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarker"));
            this.m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarkerHover"));
            this.m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarkerMid"));
            this.m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("watermarkMouseMarkerMidHover"));
            this.m_bMouseOnMarker = false;
            this.m_PictureView.Image();
            this.m_UnRotatedMarkerPoint = new Point(this.m_PictureView.getImageWidth() / 4.0 * 3.0, this.m_PictureView.getImageHeight() / 2.0);
            this.m_RotatedMarkerPoint = new Point(this.m_PictureView.getImageWidth() / 4.0 * 3.0, this.m_PictureView.getImageHeight() / 2.0);
            this.m_ZeroPointVector = new Vector(this.m_PictureView.getImageWidth() / 2.0, this.m_PictureView.getImageHeight() / 2.0);
            this.m_ActualState = editStates.stNone;
            this.m_nMode = 2;
            this.m_Color = System.Drawing.Color.FromArgb(255, 255, 255);
            this.m_Brush = Brushes.White;
            this.m_RotatedImage45 = null;
        }

        /// <summary>
        /// When bBreak is false, sends the rotate command with the mode, the angle in thousandths
        /// of a degree and the fill color's RGB, and returns the main window's result. The angle is
        /// truncated toward zero, so 12.3456 degrees goes out as 12345. Returns 0 when bBreak is
        /// true, or when the call throws, after logging the exception.
        /// </summary>
        public int EndInit(bool bBreak)
        {
            if (!bBreak)
            {
                try
                {
                    return MainWindow.Instance.HandleDoCommand6iEndlessProgress((ulong)MainCommands.rotate, 5, this.m_nMode, (int)(this.m_fRotationDeg * 1000.0), this.m_Color.R, this.m_Color.G, this.m_Color.B, 0);
                }
                catch (Exception e)
                {
                    log.Exception(e);
                }
            }
            return 0;
        }

        /// <summary>
        /// Clears the angle, drag state and helper image but keeps the mode, color, brush and
        /// angle-0 handle point. The rotation center drops to 0,0 until Init sets it again, so
        /// angle updates made before then turn the handle around the origin.
        /// </summary>
        public void Reset()
        {
            this.m_StartRotationPoint = new Point(0.0, 0.0);
            this.m_RotatedMarkerPoint = new Point(0.0, 0.0);
            this.m_ZeroPointVector = new Vector(0.0, 0.0);
            this.m_fRotationDeg = 0.0;
            this.m_fRotationRad = 0.0;
            this.m_ActualState = editStates.stNone;
            this.m_RotatedImage45 = null;
        }

        public void ExecuteShortCut(string sCommand)
        {
            if (sCommand == null)
            {
                return;
            }
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDRotate);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
            }
        }

        /// <summary>
        /// Copies the RGB channels into a WPF color with alpha forced to 255, so any transparency
        /// in the input is not shown in the preview. m_Color keeps the input for EndInit, and the
        /// new brush fills the preview in modes 0 and 2.
        /// </summary>
        public void UpdateFreeRotation_ColorAction(System.Drawing.Color color)
        {
            Color brushColor = default(Color);
            brushColor.B = color.B;
            brushColor.R = color.R;
            brushColor.G = color.G;
            brushColor.A = byte.MaxValue;
            this.m_Color = color;
            this.m_Brush = new SolidColorBrush(brushColor);
            this.m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Builds the helper image that modes 1 and 3 draw behind the picture. It is built only
        /// while an image exists, and only once until Init or Reset clears it. Its square side is W
        /// cos45 + H sin45, rounded: a 400 by 300 image gives 700 × 0.7071 ≈ 494.97, so 495 by 495.
        /// After creating it, the method forces a full garbage collection and waits for finalizers
        /// before returning.
        /// </summary>
        private void UpdateImage(int nNewMode)
        {
            ImageSource imageSource = this.m_PictureView.Image();
            if (imageSource == null)
            {
                return;
            }
            if ((nNewMode == 1 || nNewMode == 3) && this.m_RotatedImage45 == null)
            {
                double angle45Rad = Math.PI / 4.0;
                double squareSide = Math.Cos(angle45Rad) * imageSource.Width + Math.Sin(angle45Rad) * imageSource.Height;
                this.m_RotatedImage45 = new ImageProcessorBitmapSource(this.m_PictureView.ImageProcessorObject(), Globals.PictureIdRotetedPreview45, (int)(squareSide + 0.5), (int)(squareSide + 0.5));
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// The helper is built before the mode changes, so the repaint that follows can draw modes
        /// 1 and 3 at once. OnRender also calls UpdateImage with the current mode.
        /// </summary>
        public void UpdateFreeRotation_ModeAction(int nMode)
        {
            this.UpdateImage(nMode);
            this.m_nMode = nMode;
            this.m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Sets the angle from outside. Unlike a drag in OnMouseMove, this path does not report the
        /// angle back to the rotation handler.
        /// </summary>
        public void UpdateFreeRotation_RotateAction(double fAngleDegrees)
        {
            this.updateRotationAngle(fAngleDegrees);
        }

        /// <summary>
        /// A drag starts only when the last mouse move found the pointer on the handle; otherwise
        /// the click is ignored.
        /// </summary>
        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.m_PictureView.Image() == null)
            {
                return;
            }
            if (this.m_bMouseOnMarker)
            {
                this.m_StartRotationPoint = e.GetPosition(this.m_InputElement);
                this.m_ActualState = editStates.stRotating;
            }
        }

        /// <summary>
        /// Ends any drag, whether or not one was running.
        /// </summary>
        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.m_PictureView.Image() == null)
            {
                return;
            }
            this.m_ActualState = editStates.stNone;
        }

        /// <summary>
        /// Keeps the hit-test point in step with the drawn handle. It shifts the angle-0 handle so
        /// the center becomes the origin, applies the rotation matrix [cos −sin; sin cos], then
        /// shifts it back. With y pointing down, this turns clockwise on screen, as RotateTransform
        /// does for positive angles. Example: handle 300,150 around center 200,150 at 90 degrees
        /// gives offset 100,0, which becomes 0,100 and then 200,250, straight below the center.
        /// </summary>
        private void updateRotationAngle(double fAngleDegrees)
        {
            this.m_fRotationDeg = fAngleDegrees;
            this.m_fRotationRad = this.m_fRotationDeg / 180.0 * Math.PI;
            this.m_RotatedMarkerPoint = new Point(this.m_UnRotatedMarkerPoint.X - this.m_ZeroPointVector.X, this.m_UnRotatedMarkerPoint.Y - this.m_ZeroPointVector.Y);
            this.m_RotatedMarkerPoint = new Point(this.m_RotatedMarkerPoint.X * Math.Cos(this.m_fRotationRad) + this.m_RotatedMarkerPoint.Y * -Math.Sin(this.m_fRotationRad), this.m_RotatedMarkerPoint.X * Math.Sin(this.m_fRotationRad) + this.m_RotatedMarkerPoint.Y * Math.Cos(this.m_fRotationRad));
            this.m_RotatedMarkerPoint = new Point(this.m_RotatedMarkerPoint.X + this.m_ZeroPointVector.X, this.m_RotatedMarkerPoint.Y + this.m_ZeroPointVector.Y);
            this.m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// While dragging, Atan2 turns the direction from center to pointer into an angle between
        /// −180 and 180 degrees; a pointer straight below the center gives 90. Each new angle goes
        /// to the rotation handler. The hover test is skipped, so the cursor keeps its state until
        /// the button is released.
        /// </summary>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (this.m_PictureView.Image() == null)
            {
                return;
            }
            Point position = e.GetPosition(this.m_InputElement);
            if (this.m_ActualState == editStates.stRotating)
            {
                double angleRad = Math.Atan2(position.Y - this.m_ZeroPointVector.Y, position.X - this.m_ZeroPointVector.X);
                this.updateRotationAngle(angleRad / Math.PI * 180.0);
                this.m_RotationActionHandler.HandleUpdateRotationAngle(this.m_fRotationDeg);
                return;
            }
            // Otherwise, the pointer counts as on the handle when it is within the hover radius
            // times the view's scale factor, the same factor that sizes the drawn marker.
            this.m_bMouseOnMarker = Geometric.PointIsNear(position, this.m_RotatedMarkerPoint, this.m_ConnectRadiusToPoint * this.m_PictureView.getScaleFactor());
            ((FrameworkElement)this.m_PictureView).Cursor = (this.m_bMouseOnMarker ? Cursors.SizeAll : Cursors.Arrow);
            this.m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Fits the whole turned image inside the view on black. The rotated bounding box is |cos|W
        /// + |sin|H wide and |sin|W + |cos|H high, and scale is the smaller of W/boxW and H/boxH so
        /// the box fits. Example, 400 by 300 at 90 degrees: the box is 300 by 400, scale is 0.75
        /// and the ratio 4/3, so the landscape branch fills a 225-wide strip starting at fillLeft
        /// 87.5.
        /// </summary>
        private void OnRenderMode0(DrawingContext dc, Size renderSize, ImageSource NormalImage)
        {
            dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1.0), new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            double imageWidth = this.m_PictureView.getImageWidth();
            double imageHeight = this.m_PictureView.getImageHeight();
            double boxWidth = Math.Abs(Math.Cos(this.m_fRotationRad) * imageWidth) + Math.Abs(Math.Sin(this.m_fRotationRad) * imageHeight);
            double boxHeight = Math.Abs(Math.Sin(this.m_fRotationRad) * imageWidth) + Math.Abs(Math.Cos(this.m_fRotationRad) * imageHeight);
            double offsetX = (boxWidth - imageWidth) / 2.0;
            double offsetY = (boxHeight - imageHeight) / 2.0;
            double scaleX = imageWidth / boxWidth;
            double scaleY = imageHeight / boxHeight;
            double scale = Math.Min(scaleX, scaleY);
            double boxHeightPerWidth = boxHeight / boxWidth;
            if (imageHeight > imageWidth)
            {
                double fillTop = Math.Max(0.0, (imageHeight - imageWidth * boxHeightPerWidth) / 2.0);
                dc.DrawRectangle(this.m_Brush, new Pen(this.m_Brush, 1.0), new Rect(0.0, fillTop, imageWidth, imageWidth * boxHeightPerWidth));
                offsetY += fillTop / scale;
            }
            else
            {
                double fillLeft = Math.Max(0.0, (imageWidth - imageHeight / boxHeightPerWidth) / 2.0);
                dc.DrawRectangle(this.m_Brush, new Pen(this.m_Brush, 1.0), new Rect(fillLeft, 0.0, imageHeight / boxHeightPerWidth, imageHeight));
                // The translate sits inside the scale, so the screen offset is divided by scale.
                // In the example, offsetX = −50 + 87.5/0.75 ≈ 66.67, which places the turned box
                // from 87.5 to 312.5, exactly over the strip.
                offsetX += fillLeft / scale;
            }
            // Transforms pushed later act first, so the image is turned about its center, then
            // shifted so the box lands on the strip, then scaled.
            ScaleTransform scaleTransform = new ScaleTransform(scale, scale);
            dc.PushTransform(scaleTransform);
            TranslateTransform translateTransform = new TranslateTransform(offsetX, offsetY);
            dc.PushTransform(translateTransform);
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.CenterX = this.m_PictureView.getImageWidth() / 2.0;
            rotateTransform.CenterY = this.m_PictureView.getImageHeight() / 2.0;
            rotateTransform.Angle = this.m_fRotationDeg;
            dc.PushTransform(rotateTransform);
            dc.DrawImage(NormalImage, new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            dc.Pop();
            dc.Pop();
            dc.Pop();
            // The handle is drawn under the rotation alone, without the fit scale, so it appears
            // at m_RotatedMarkerPoint, where OnMouseMove tests for it. Its pen width and marker
            // size follow the view's scale factor, and index 1 shows the hover image.
            dc.PushTransform(rotateTransform);
            Point center = new Point(rotateTransform.CenterX, rotateTransform.CenterY);
            Point markerPoint = new Point(rotateTransform.CenterX * 3.0 / 2.0, rotateTransform.CenterY);
            double scaleFactor = this.m_PictureView.getScaleFactor();
            Pen pen = new Pen(Brushes.White, 1.0 * scaleFactor);
            int index = (this.m_bMouseOnMarker ? 1 : 0);
            dc.DrawLine(pen, center, markerPoint);
            dc.DrawImage(this.m_MouseMarkers[index].ImageSource, new Rect(markerPoint.X + this.m_MouseMarkers[index].Rect.X * scaleFactor, markerPoint.Y + this.m_MouseMarkers[index].Rect.Y * scaleFactor, this.m_MouseMarkers[index].Rect.Width * scaleFactor, this.m_MouseMarkers[index].Rect.Height * scaleFactor));
            dc.Pop();
        }

        /// <summary>
        /// Uses the same fit as mode 0, but draws the helper image behind the picture instead of a
        /// brush strip, and paints black bars over the sides afterwards.
        /// </summary>
        private void OnRenderMode1(DrawingContext dc, Size renderSize, ImageSource NormalImage)
        {
            dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1.0), new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            double imageWidth = this.m_PictureView.getImageWidth();
            double imageHeight = this.m_PictureView.getImageHeight();
            double helperWidth = this.m_RotatedImage45.Width;
            double helperHeight = this.m_RotatedImage45.Height;
            double helperOffsetX = (imageWidth - helperWidth) / 2.0;
            double helperOffsetY = (imageHeight - helperHeight) / 2.0;
            double boxWidth = Math.Abs(Math.Cos(this.m_fRotationRad) * imageWidth) + Math.Abs(Math.Sin(this.m_fRotationRad) * imageHeight);
            double boxHeight = Math.Abs(Math.Sin(this.m_fRotationRad) * imageWidth) + Math.Abs(Math.Cos(this.m_fRotationRad) * imageHeight);
            double offsetX = (boxWidth - imageWidth) / 2.0;
            double offsetY = (boxHeight - imageHeight) / 2.0;
            double scaleX = imageWidth / boxWidth;
            double scaleY = imageHeight / boxHeight;
            double scale = Math.Min(scaleX, scaleY);
            double boxHeightPerWidth = boxHeight / boxWidth;
            double barWidth = 0.0;
            double barHeight = 0.0;
            if (imageHeight > imageWidth)
            {
                barHeight = Math.Max(0.0, (imageHeight - imageWidth * boxHeightPerWidth) / 2.0);
                offsetY += barHeight / scale;
            }
            else
            {
                barWidth = Math.Max(0.0, (imageWidth - imageHeight / boxHeightPerWidth) / 2.0);
                offsetX += barWidth / scale;
            }
            ScaleTransform scaleTransform = new ScaleTransform(scale, scale);
            dc.PushTransform(scaleTransform);
            TranslateTransform translateTransform = new TranslateTransform(offsetX, offsetY);
            dc.PushTransform(translateTransform);
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.CenterX = this.m_PictureView.getImageWidth() / 2.0;
            rotateTransform.CenterY = this.m_PictureView.getImageHeight() / 2.0;
            // The helper is turned 45 degrees less than the picture. Both turns share the center,
            // so the nested 45-degree turn below brings the picture to the full angle.
            rotateTransform.Angle = this.m_fRotationDeg - 45.0;
            dc.PushTransform(rotateTransform);
            double halfHelperWidth = helperWidth / 2.0;
            double halfHelperHeight = helperHeight / 2.0;
            // Drawn at twice the helper's size but still centered: its left edge is helperOffsetX
            // − hw/2, so its middle is helperOffsetX + hw/2 = W/2.
            dc.DrawImage(this.m_RotatedImage45, new Rect(helperOffsetX - halfHelperWidth, helperOffsetY - halfHelperHeight, helperWidth * 2.0, helperHeight * 2.0));
            RotateTransform rotateTransform2 = new RotateTransform();
            rotateTransform2.CenterX = imageWidth / 2.0;
            rotateTransform2.CenterY = imageHeight / 2.0;
            rotateTransform2.Angle = 45.0;
            dc.PushTransform(rotateTransform2);
            dc.DrawImage(NormalImage, new Rect(0.0, 0.0, imageWidth, imageHeight));
            dc.Pop();
            dc.Pop();
            dc.Pop();
            dc.Pop();
            // Painting the bars after all transforms are popped hides whatever part of the
            // enlarged helper reaches past the fitted box.
            if (imageHeight > imageWidth)
            {
                dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1.0), new Rect(0.0, 0.0, imageWidth, barHeight));
                dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1.0), new Rect(0.0, imageHeight - barHeight, imageWidth, barHeight));
            }
            else
            {
                dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1.0), new Rect(0.0, 0.0, barWidth, imageHeight));
                dc.DrawRectangle(Brushes.Black, new Pen(Brushes.Black, 1.0), new Rect(imageWidth - barWidth, 0.0, barWidth, imageHeight));
            }
            RotateTransform rotateTransform3 = new RotateTransform();
            rotateTransform3.CenterX = this.m_PictureView.getImageWidth() / 2.0;
            rotateTransform3.CenterY = this.m_PictureView.getImageHeight() / 2.0;
            rotateTransform3.Angle = this.m_fRotationDeg;
            dc.PushTransform(rotateTransform3);
            Point center = new Point(rotateTransform3.CenterX, rotateTransform3.CenterY);
            Point markerPoint = new Point(rotateTransform3.CenterX * 3.0 / 2.0, rotateTransform3.CenterY);
            double scaleFactor = this.m_PictureView.getScaleFactor();
            Pen pen = new Pen(Brushes.White, 1.0 * scaleFactor);
            int index = (this.m_bMouseOnMarker ? 1 : 0);
            dc.DrawLine(pen, center, markerPoint);
            dc.DrawImage(this.m_MouseMarkers[index].ImageSource, new Rect(markerPoint.X + this.m_MouseMarkers[index].Rect.X * scaleFactor, markerPoint.Y + this.m_MouseMarkers[index].Rect.Y * scaleFactor, this.m_MouseMarkers[index].Rect.Width * scaleFactor, this.m_MouseMarkers[index].Rect.Height * scaleFactor));
            dc.Pop();
        }

        /// <summary>
        /// Fills the whole view with the chosen brush and turns the picture about its center at
        /// full size, so its corners can reach past the view. The handle shares the same transform,
        /// so one Pop closes it.
        /// </summary>
        private void OnRenderMode2(DrawingContext dc, Size renderSize, ImageSource NormalImage)
        {
            dc.DrawRectangle(this.m_Brush, new Pen(this.m_Brush, 1.0), new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.CenterX = this.m_PictureView.getImageWidth() / 2.0;
            rotateTransform.CenterY = this.m_PictureView.getImageHeight() / 2.0;
            rotateTransform.Angle = this.m_fRotationDeg;
            dc.PushTransform(rotateTransform);
            dc.DrawImage(NormalImage, new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            Point center = new Point(rotateTransform.CenterX, rotateTransform.CenterY);
            Point markerPoint = new Point(rotateTransform.CenterX * 3.0 / 2.0, rotateTransform.CenterY);
            double scaleFactor = this.m_PictureView.getScaleFactor();
            Pen pen = new Pen(Brushes.White, 1.0 * scaleFactor);
            int index = (this.m_bMouseOnMarker ? 1 : 0);
            dc.DrawLine(pen, center, markerPoint);
            dc.DrawImage(this.m_MouseMarkers[index].ImageSource, new Rect(markerPoint.X + this.m_MouseMarkers[index].Rect.X * scaleFactor, markerPoint.Y + this.m_MouseMarkers[index].Rect.Y * scaleFactor, this.m_MouseMarkers[index].Rect.Width * scaleFactor, this.m_MouseMarkers[index].Rect.Height * scaleFactor));
            dc.Pop();
        }

        /// <summary>
        /// Draws the helper at its own size, centered on the picture and turned by angle − 45, then
        /// the picture inside a further 45-degree turn, with no fill and no scaling. Sizes come
        /// from the image itself rather than from the view. The handle is drawn inside both turns,
        /// whose net angle is m_fRotationDeg, so two Pops close them.
        /// </summary>
        private void OnRenderMode3(DrawingContext dc, Size renderSize, ImageSource NormalImage)
        {
            double width = NormalImage.Width;
            double height = NormalImage.Height;
            double helperWidth = this.m_RotatedImage45.Width;
            double helperHeight = this.m_RotatedImage45.Height;
            double helperLeft = (width - helperWidth) / 2.0;
            double helperTop = (height - helperHeight) / 2.0;
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.CenterX = width / 2.0;
            rotateTransform.CenterY = height / 2.0;
            rotateTransform.Angle = this.m_fRotationDeg - 45.0;
            dc.PushTransform(rotateTransform);
            dc.DrawImage(this.m_RotatedImage45, new Rect(helperLeft, helperTop, helperWidth, helperHeight));
            RotateTransform rotateTransform2 = new RotateTransform();
            rotateTransform2.CenterX = width / 2.0;
            rotateTransform2.CenterY = height / 2.0;
            rotateTransform2.Angle = 45.0;
            dc.PushTransform(rotateTransform2);
            dc.DrawImage(NormalImage, new Rect(0.0, 0.0, width, height));
            Point center = new Point(rotateTransform.CenterX, rotateTransform.CenterY);
            Point markerPoint = new Point(rotateTransform.CenterX * 3.0 / 2.0, rotateTransform.CenterY);
            double scaleFactor = this.m_PictureView.getScaleFactor();
            Pen pen = new Pen(Brushes.White, 1.0 * scaleFactor);
            int index = (this.m_bMouseOnMarker ? 1 : 0);
            dc.DrawLine(pen, center, markerPoint);
            dc.DrawImage(this.m_MouseMarkers[index].ImageSource, new Rect(markerPoint.X + this.m_MouseMarkers[index].Rect.X * scaleFactor, markerPoint.Y + this.m_MouseMarkers[index].Rect.Y * scaleFactor, this.m_MouseMarkers[index].Rect.Width * scaleFactor, this.m_MouseMarkers[index].Rect.Height * scaleFactor));
            dc.Pop();
            dc.Pop();
        }

        /// <summary>
        /// Enlarges the turned picture about the view center over a green fill. For a landscape
        /// image, zoom = (W|sin| + H|cos|)/H: 400 by 300 at 30 degrees gives (200 + 259.8)/300 ≈
        /// 1.53, and at 0 degrees zoom is 1.
        /// </summary>
        private void OnRenderMode4(DrawingContext dc, Size renderSize, ImageSource NormalImage)
        {
            dc.DrawRectangle(Brushes.Green, new Pen(Brushes.Green, 1.0), new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            double width = NormalImage.Width;
            double height = NormalImage.Height;
            double zoom = 1.0;
            if (width > height)
            {
                zoom = (width * Math.Abs(Math.Sin(this.m_fRotationRad)) + height * Math.Abs(Math.Cos(this.m_fRotationRad))) / height;
            }
            else
            {
                zoom = (height * Math.Abs(Math.Sin(this.m_fRotationRad)) + width * Math.Abs(Math.Cos(this.m_fRotationRad))) / width;
            }
            double visibleWidth = width / zoom;
            double visibleHeight = height / zoom;
            // Translating by the negative half margin inside the scale keeps the center fixed: W/2
            // maps to (W/2 − offsetX) × zoom = W/2.
            double offsetX = (width - visibleWidth) / 2.0;
            double offsetY = (height - visibleHeight) / 2.0;
            ScaleTransform scaleTransform = new ScaleTransform(zoom, zoom);
            dc.PushTransform(scaleTransform);
            TranslateTransform translateTransform = new TranslateTransform(-offsetX, -offsetY);
            dc.PushTransform(translateTransform);
            RotateTransform rotateTransform = new RotateTransform();
            rotateTransform.CenterX = this.m_PictureView.getImageWidth() / 2.0;
            rotateTransform.CenterY = this.m_PictureView.getImageHeight() / 2.0;
            rotateTransform.Angle = this.m_fRotationDeg;
            dc.PushTransform(rotateTransform);
            dc.DrawImage(NormalImage, new Rect(0.0, 0.0, this.m_PictureView.getImageWidth(), this.m_PictureView.getImageHeight()));
            dc.Pop();
            dc.Pop();
            dc.Pop();
            dc.PushTransform(rotateTransform);
            Point center = new Point(rotateTransform.CenterX, rotateTransform.CenterY);
            Point markerPoint = new Point(rotateTransform.CenterX * 3.0 / 2.0, rotateTransform.CenterY);
            double scaleFactor = this.m_PictureView.getScaleFactor();
            Pen pen = new Pen(Brushes.White, 1.0 * scaleFactor);
            int index = (this.m_bMouseOnMarker ? 1 : 0);
            dc.DrawLine(pen, center, markerPoint);
            dc.DrawImage(this.m_MouseMarkers[index].ImageSource, new Rect(markerPoint.X + this.m_MouseMarkers[index].Rect.X * scaleFactor, markerPoint.Y + this.m_MouseMarkers[index].Rect.Y * scaleFactor, this.m_MouseMarkers[index].Rect.Width * scaleFactor, this.m_MouseMarkers[index].Rect.Height * scaleFactor));
            dc.Pop();
        }

        /// <summary>
        /// UpdateImage runs first so that m_RotatedImage45 exists before modes 1 and 3 read it.
        /// Nothing is drawn without an image or for a mode outside 0 to 4.
        /// </summary>
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            ImageSource imageSource = this.m_PictureView.Image();
            this.UpdateImage(this.m_nMode);
            if (imageSource != null)
            {
                switch (this.m_nMode)
                {
                    case 0:
                        this.OnRenderMode0(dc, renderSize, imageSource);
                        return;
                    case 1:
                        this.OnRenderMode1(dc, renderSize, imageSource);
                        return;
                    case 2:
                        this.OnRenderMode2(dc, renderSize, imageSource);
                        return;
                    case 3:
                        this.OnRenderMode3(dc, renderSize, imageSource);
                        return;
                    case 4:
                        this.OnRenderMode4(dc, renderSize, imageSource);
                        return;
                    default:
                        return;
                }
            }
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Handle drawings loaded by Init; index 0 is the normal handle and index 1 the hovered
        /// one.
        /// </summary>
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();

        /// <summary>
        /// Angle in degrees, positive clockwise on screen; EndInit sends it in thousandths.
        /// </summary>
        private double m_fRotationDeg;

        /// <summary>
        /// Radian copy of m_fRotationDeg, updated together with it and read by the box and zoom
        /// math in modes 0, 1 and 4.
        /// </summary>
        private double m_fRotationRad;

        /// <summary>
        /// Current handle position in view coordinates, read only by the hover test.
        /// </summary>
        private Point m_RotatedMarkerPoint;

        /// <summary>
        /// Handle position at angle 0: three quarters across and half down the image.
        /// </summary>
        private Point m_UnRotatedMarkerPoint;

        /// <summary>
        /// Rotation center, which Init sets to half the image size.
        /// </summary>
        private Vector m_ZeroPointVector;

        /// <summary>
        /// Set by OnMouseMove; it gates the start of a drag and picks the hover marker.
        /// </summary>
        private bool m_bMouseOnMarker;

        private Point m_StartRotationPoint;

        /// <summary>
        /// Hover radius before scaling; Init sets it to 13.
        /// </summary>
        private double m_ConnectRadiusToPoint;

        /// <summary>
        /// Receives each angle produced by dragging.
        /// </summary>
        private IRotationActionHandler m_RotationActionHandler;

        private CRotateEditor.editStates m_ActualState;

        /// <summary>
        /// Selects the render method, 0 to 4, and is sent with the rotate command.
        /// </summary>
        private int m_nMode;

        /// <summary>
        /// Fill color whose RGB goes out with the rotate command.
        /// </summary>
        private System.Drawing.Color m_Color;

        private System.Windows.Media.Brush m_Brush;

        /// <summary>
        /// Helper image for modes 1 and 3, built on demand by UpdateImage.
        /// </summary>
        private System.Windows.Media.ImageSource m_RotatedImage45;

        private enum editStates
        {
            stNone,
            stRotating
        }
    }
}
