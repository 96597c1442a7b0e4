using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

namespace TORVALIX.Media3D
{
    public static class VectorHelper
    {
        /// <summary>
        /// Rotates v1 towards v2 by the fraction t of the angle between them. The result keeps v1's
        /// length; the lengths are not blended.
        /// </summary>
        public static Vector3D Interpolate(Vector3D v1, Vector3D v2, double t)
        {
            if (t == 0.0)
            {
                return v1;
            }

            if (t == 1.0)
            {
                return v2;
            }

            // Equal or opposite vectors, like any parallel pair, have a zero cross product and so
            // no rotation axis. In each case v1 is returned unchanged.
            if (v1 == v2)
            {
                return v1;
            }

            if (v1 == -v2)
            {
                return v1;
            }

            // quaternion SLERP
            Vector3D cross = Vector3D.CrossProduct(v1, v2);
            if (cross.LengthSquared == 0.0)
            {
                return v1;
            }
            double angle = t * Vector3D.AngleBetween(v1, v2);

            Quaternion q = new Quaternion(cross, angle);

            Quaternion qp = q;
            qp.Conjugate();

            Quaternion result = q * new Quaternion(v1.X, v1.Y, v1.Z, 0.0) * qp;

            return new Vector3D(result.X, result.Y, result.Z);
        }
    }
}
