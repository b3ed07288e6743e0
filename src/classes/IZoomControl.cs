using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.classes
{
	/// <summary>
	///  definiert die Schnittstelle des Zoomcontrols
	/// </summary>
	public interface IZoomControl
	{
        /// <summary>
        /// Initialisiert die Anfangs- und Endwerte
        /// </summary>
        void InitRange(double fFitValue, ref double minZoomFactor, ref double maxZoomFactor);
		/// <summary>
		/// fValue should lie between the bounds returned by InitRange.
		/// </summary>
		void SetValue(double fValue);
		void ZoomToFit();
	}
}
