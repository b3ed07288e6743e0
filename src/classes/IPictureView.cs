/*
 * Picture-view contract that extends IInputEventListener, so every view also takes the five mouse
 * and scroll events. It adds redraw, zoom rectangle, size, scale and tile updates, access to the
 * image and its PO_ImageProcessorObject, and mouse capture and release.
 */
using System.Windows;
using System.Windows.Controls;
using Photooptimizer.Interop.classes;
using System.Windows.Media;

namespace Photooptimizer.classes
{
    public interface IPictureView : IInputEventListener
    {
        void doInvalidateVisual();
        void doUpdateImagesAndSize(int nPictureIdOriginal, int nPictureIdModified);
        void HandleZoomRectangle(Point point1, Point point2, double fFactor);
        double getImageWidth();
        double getImageHeight();
        double getScaleFactor();
        void SetTileFactor(double fValue);
        void ForceUpdateSize();
        PO_ImageProcessorObject ImageProcessorObject();

        ImageSource Image();

        void HandleCaptureMouse();

        void HandleReleaseMouse();
    }
}
