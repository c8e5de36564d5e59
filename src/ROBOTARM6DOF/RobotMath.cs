/*
 * Static helpers for Point3 vector arithmetic, angle-conversion constants and splitting a packed
 * color. Each method builds its result from its arguments without changing them.
 */
using System;

namespace ROBOTARM6DOF
{
    public static class RobotMath
    {
        public const double PI = Math.PI;
        public const double RADTODEG = 180.0 / PI;
        public const double DEGTORAD = PI / 180.0;
        /// <summary>
        /// Finite, not double.PositiveInfinity, so sums and products with it stay finite numbers.
        /// </summary>
        public const double INFINITY = 9e99;

        public static double Longueur(Point3 p)
        {
            return Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
        }

        public static double Distance(Point3 p1, Point3 p2)
        {
            return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2) + Math.Pow(p2.Z - p1.Z, 2));
        }

        /// <summary>
        /// p2 is scaled by f first: f = -1 subtracts, and f = 0.5 adds half of p2.
        /// </summary>
        public static Point3 VecAdd(Point3 p1, Point3 p2, double f = 1.0)
        {
            return new Point3(p1.X + f * p2.X, p1.Y + f * p2.Y, p1.Z + f * p2.Z);
        }

        public static Point3 VecSub(Point3 p1, Point3 p2)
        {
            return new Point3(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z);
        }

        public static double Dot(Point3 p, Point3 q)
        {
            return (p.X * q.X) + (p.Y * q.Y) + (p.Z * q.Z);
        }

        /// <summary>
        /// Cross product, order-sensitive: (1,0,0)×(0,1,0) gives (0,0,1), while the swapped order
        /// gives (0,0,-1).
        /// </summary>
        public static Point3 VecProd(Point3 p1, Point3 p2)
        {
            return new Point3(
                (p1.Y * p2.Z) - (p1.Z * p2.Y),
                (p1.Z * p2.X) - (p1.X * p2.Z),
                (p1.X * p2.Y) - (p1.Y * p2.X)
            );
        }

        /// <summary>
        /// Reads the value as Bleu·65536 + Vert·256 + Rouge. 65280 gives Vert 255 and the others 0,
        /// and values above 16777215 leave Bleu above 255.
        /// </summary>
        public static CouleurRVB GetRVB(long colorLong)
        {
            CouleurRVB result = new CouleurRVB();
            result.Bleu = (int)(colorLong / 65536L);
            result.Vert = (int)((colorLong - (65536L * result.Bleu)) / 256L);
            result.Rouge = (int)(colorLong - ((65536L * result.Bleu) + (256L * result.Vert)));
            return result;
        }
    }
}
