/*
 * Callback that ends a horizontal-align action, with break and image-update flags.
 */
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.classes
{
	public interface IHorizontalAlignActionHandler
	{
		void onEndHorizontalAlignAction(bool bBreak, bool bUpdateImages);
	}
}
