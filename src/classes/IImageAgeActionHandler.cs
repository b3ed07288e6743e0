/*
 * Callback that ends an image-age action and passes one bBreak flag.
 */
using System.Windows;
using System.Windows.Controls;

namespace Photooptimizer.classes
{
	public interface IImageAgeActionHandler
	{
		void OnEndImageAgeAction(bool bBreak);
	}
}
