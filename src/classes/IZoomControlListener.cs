/*
 * Lets a zoom control push a zoom value to its listener.
 */
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.classes
{
	public interface IZoomControlListener
	{
		void SetZoomExternal(double fValue);
	}
}
