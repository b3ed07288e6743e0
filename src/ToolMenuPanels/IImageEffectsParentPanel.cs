/*
 * Lets a child panel ask its parent panel to redo layout.
 */
namespace Photooptimizer.ToolMenuPanels
{
	public interface IImageEffectsParentPanel
	{
		void RefreshLayout();
	}
}
