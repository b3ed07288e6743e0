/*
 * Progress display choice; none is zero and so is the default value.
 */
namespace Photooptimizer.classes
{
	public enum ProgressBarMode
	{
		none = 0,
		normal=1,
		circle=2,
	}
}
