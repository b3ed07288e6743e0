/*
 * Draws a pile of thumbnails at random positions and small random angles, each on a light frame,
 * with a pin image on the last ten. The layout comes from a Random seeded with InitNewSeed's value
 * and recreated on every render, so redraws repeat the same layout until the seed changes. Each
 * image setter replaces the list and requests a redraw. Init must run before a nonempty list is
 * rendered, since OnRender draws the pin resource it loads.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Photooptimizer;
using System.Threading;

namespace Photooptimizer.classes
{
    public class MultiPictureViewerOld : PictureView
    {
        int m_nActualSeed;

        List<BitmapSource> m_Images = new List<BitmapSource>();
        System.Random m_Random = new System.Random();


        ImageDrawing m_ImagePin;

        /******************************************************************/
        public void Init()
        {
            m_ImagePin = (ImageDrawing)MainWindow.Instance.loadResource("imagepin");
        }

        public void InitNewSeed(int nSeed)
        {
            m_nActualSeed = nSeed;
        }

        public void Clear()
        {
            m_Images.Clear();
        }


        public void SetImageSources(List<BitmapSource> images)
        {
            Clear();
            foreach (BitmapSource bitmap in images)
            {
                    m_Images.Add(bitmap);
            }
            InvalidateVisual();
        }

        public void SetImageUris(List<Peru.Uri> uris)
        {
            Clear();
            foreach (Peru.Uri imageUri in uris)
            {
                // Each URI gets up to 4 attempts with a 500 ms pause after every failure, so a URI
                // that fails throughout blocks the caller for about 2 seconds and is then skipped.
                for (int i = 0; i < 4; i++)
                {
                    int error = 0;
                    //load a preview thumbnail, retry on failure
                    BitmapSource bs = MainWindow.Instance.LoadThumbnail(imageUri, Globals.PreviewThumbnailSize, ref error);
                    if (error == 0 )
                    {
                        m_Images.Add(bs);
                        break;
                    }
                    Thread.Sleep(500);
                }
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // A fresh Random with the same seed gives the same sequence, so the order of the
            // random calls below must stay fixed for the layout to stay stable.
            m_Random = new System.Random(m_nActualSeed);
            for (int i = 0; i < m_Images.Count; i++)
            {
                // Next(max) yields 0 to max-1, and subtracting half centres the range: a max of 20
                // gives -10 to 9 degrees.
                int angle = m_Random.Next(Globals.PreviewRotationMaxAngle) - Globals.PreviewRotationMaxAngle /2;
                double angleRad  =  angle*Math.PI/180;
                RotateTransform rt = new RotateTransform();
                rt.CenterX = m_Images[i].Width / 2;
                rt.CenterY = m_Images[i].Height / 2;
                rt.Angle = angle;
                TransformGroup group = new TransformGroup();
                group.Children.Add(rt);
                dc.PushTransform(rt);
                double randomXPos =( this.ActualWidth * m_Random.NextDouble() )*0.9;
                double randomYPos = (this.ActualHeight * m_Random.NextDouble() )*0.7;
                // The chosen point is rotated by the negative angle before drawing under the
                // pushed rotation.
                double xRot = randomXPos*Math.Cos(angleRad) + randomYPos * Math.Sin(angleRad);
                double yRot = randomXPos*-Math.Sin(angleRad) + randomYPos * Math.Cos(angleRad);

                dc.DrawRectangle(Brushes.GhostWhite, new Pen(Brushes.DarkGray,1),
                    new Rect(xRot-4, yRot-4, m_Images[i].Width+8, m_Images[i].Height+8));
                dc.DrawImage(m_Images[i],
                    new Rect(xRot, yRot,
                        m_Images[i].Width, m_Images[i].Height));
                // Pins only the last ten images: with 15 images, i runs from 5 to 14.
                if (i > m_Images.Count - 11)
                {
                    dc.DrawImage(m_ImagePin.ImageSource,
                        new Rect(xRot, yRot,
                            m_ImagePin.Rect.Width/2, m_ImagePin.Rect.Height/2));
                }
                // Pops the rotation pushed for this image so angles do not add up across images.
                dc.Pop();
            }
        }
    }
}
