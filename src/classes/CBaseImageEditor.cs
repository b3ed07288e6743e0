/*
 * Base input handler for picture editors: each mouse and scroll event is forwarded to the picture
 * view, and derived editors override the handlers to add their own tool behavior while still able
 * to call these base versions. It stores the view and the element used as the reference for mouse
 * positions.
 */
using Common.Logging.Interfaces;
using Peru;
using Photooptimizer.Interop.classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Photooptimizer.classes
{
    public class CBaseImageEditor : IInputEventListener
    {
        public CBaseImageEditor(IPictureView pictureView, IInputElement inputElement)
        {
            m_PictureView = pictureView;
            m_InputElement = inputElement;
        }

        public virtual void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A null picture view turns every forwarded event into a no-op.
            if (m_PictureView != null)
                m_PictureView.OnLeftMouseDown(sender, e);
        }

        public virtual void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (m_PictureView != null)
                m_PictureView.OnLeftMouseUp(sender, e);
        }

        public virtual void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (m_PictureView != null)
                m_PictureView.OnMouseMove(sender, e);
        }

        public virtual void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (m_PictureView != null)
                m_PictureView.OnMouseWheel(sender, e);
        }

        public virtual void OnScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            if (m_PictureView != null)
                m_PictureView.OnScrollChanged(sender, e);
        }

        protected bool isPointOnPicture(System.Windows.Point point)
        {
            // The point must be in image coordinates, since it is tested against the rectangle
            // from (0,0) to the image width and height; unlike the event handlers, this does not
            // check m_PictureView for null.
            return Geometric.IsPointInRect(point, 0d, 0d, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());
        }

        protected IPictureView m_PictureView;
        /// <summary>
        /// Derived editors pass this element to GetPosition so mouse positions are relative to it.
        /// </summary>
        protected IInputElement m_InputElement;
    }

}
