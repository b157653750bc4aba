// A plain stand-in for the host program's geometry types, written from what the plug-in calls.
namespace CamBam.Geom
{
    public struct Point3F
    {
        public double X, Y, Z;

        public Point3F(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static readonly Point3F Undefined = new Point3F(double.NaN, double.NaN, double.NaN);
    }

    public enum RotationDirection { CW, CCW }

    /// <summary>An affine 4x4 matrix, row by row; a new one is the identity.</summary>
    public class Matrix4x4F
    {
        public double[] M = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Matrix4x4F Identity
        {
            get { return new Matrix4x4F(); }
        }

        /// <summary>Moves by (x, y, z) after what the matrix already does.</summary>
        public void Translate(double x, double y, double z)
        {
            M[3] += x;
            M[7] += y;
            M[11] += z;
        }

        public Matrix4x4F Copy()
        {
            return new Matrix4x4F { M = (double[]) M.Clone() };
        }

        public Point3F Apply(Point3F p)
        {
            return new Point3F(M[0] * p.X + M[1] * p.Y + M[2] * p.Z + M[3],
                M[4] * p.X + M[5] * p.Y + M[6] * p.Z + M[7],
                M[8] * p.X + M[9] * p.Y + M[10] * p.Z + M[11]);
        }
    }
}
