/*
 * Checks paths against folder depth and reports per-folder and root counts.
 */
namespace Photooptimizer.ToolMenuPanels
{
	public interface IFolderLimitsProvider
	{

		bool CheckFileFolderDepth(string sFullpath);
		bool CheckFolderDepth(string sFullpath);
		int EffectsPerFolder { get; }
		int FoldersInRoot { get; }
	}
}
