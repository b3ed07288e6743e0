/*
 * Receives an updated rotation angle, given in degrees.
 */
namespace Photooptimizer.classes
{
	public interface IRotationActionHandler
	{
		void HandleUpdateRotationAngle(double fAngleDegrees);
	}
}
