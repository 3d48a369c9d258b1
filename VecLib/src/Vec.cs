/*
 * Plain value types for 2D and 3D points in doubles.
 */
namespace VecLib
{
	public struct Vec2
	{
		public double x, y;
	}

	public struct Vec3
	{
		public double x, y, z;

		public Vec3(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
	}
}
