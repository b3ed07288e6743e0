/*
 * Maps a 0–60 slider to a logarithmic zoom factor: slider 20 equals the fit factor, and each 10
 * steps double or halve it. m_bBlocked stops programmatic slider changes from notifying the
 * listener, and m_bNotifyingListener drops SetValue calls made while the listener is being
 * notified, so updates don't echo back.
 */
using System;
using System.Windows.Controls;
using Photooptimizer.classes;
using System.Windows;
using Common;

namespace Photooptimizer.Controls
{
    public partial class ZoomControl : UserControl, IZoomControl
    {
        private IZoomControlListener m_ZoomControlListener;
        private double m_fOffset;
        private bool m_bBlocked;
        private bool m_bNotifyingListener;

        public ZoomControl()
        {
            InitializeComponent();
            m_fOffset = 0;
            m_bBlocked = false;
            m_bNotifyingListener = false;
        }

        public void Init(IZoomControlListener zoomControlListener)
        {
            m_bBlocked = true;
            m_ZoomControlListener = zoomControlListener;
            zoomSlider.Minimum = 0;
            zoomSlider.Maximum = 60;
            zoomSlider.LargeChange = 10;
            zoomSlider.SmallChange = 1;
            m_bBlocked = false;
        }

        public void InitRange(double fFitValue, ref double minZoomFactor, ref double maxZoomFactor)
        {
            m_bBlocked = true;

            m_fOffset = fFitValue;
            // Both limits depend on m_fOffset, so they are computed only after it is set.
            minZoomFactor = calcZoomFactor(zoomSlider.Minimum);
            maxZoomFactor = calcZoomFactor(zoomSlider.Maximum);

            // This runs while blocked, so resetting to fit does not notify the listener.
            ZoomToFit();
            m_bBlocked = false;
        }

        public void Zoom_Plus()
        {
            // One LargeChange of 10 doubles the zoom factor.
            zoomSlider.Value += zoomSlider.LargeChange;
        }

        public void Zoom_Minus()
        {
            zoomSlider.Value -= zoomSlider.LargeChange;
        }

        private void Plus_Click(object sender, EventArgs e)
        {
            Zoom_Plus();
        }

        private void Minus_Click(object sender, EventArgs e)
        {
            Zoom_Minus();
        }

        private double calcZoomFactor(double fSliderValue)
        {
            // Slider 30 gives f = 1, so the factor is 2 × offset, and slider 0 gives 0.25 ×
            // offset.
            double f = (fSliderValue - 20) / 10.0;
            return Math.Pow(2, f) * m_fOffset;
        }

        private double calcSliderValue(double fFactor)
        {
            // A near-zero factor or offset would break the logarithm, so the slider falls back to
            // 0.
            if (Math.Abs(fFactor) < 0.0001 || Math.Abs(m_fOffset) < 0.0001)
                return 0;

            // This inverts calcZoomFactor: a factor of 4 × offset gives log2(4) = 2, so the slider
            // value is 40.
            return Math.Log(fFactor / m_fOffset, 2.0) * 10 + 20;
        }

        private void Value_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bBlocked)
                return;
            m_bNotifyingListener = true;
            m_ZoomControlListener.SetZoomExternal(calcZoomFactor(zoomSlider.Value));
            m_bNotifyingListener = false;
        }

        public void ZoomToFit()
        {
            zoomSlider.Value = 20.0f;
        }

        public void SetValue(double fValue)
        {
            if (m_bNotifyingListener)
                return;
            double v = calcSliderValue(fValue);
            m_bBlocked = true;
            zoomSlider.Value = v;
            m_bBlocked = false;
        }
    }
}
