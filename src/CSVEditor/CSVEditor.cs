/*
 * Models six-axis positions (linear X, Y, Z plus A, B, C) and generates interpolated point
 * sequences between them. Point6D values are read from DataRow columns parsed with the invariant
 * culture, and written back as command lines with three decimals. ContourCalculator builds
 * straight lines, Catmull-Rom curves and circular arcs. Each generator sets its step count as path
 * length divided by a resolution floored at 0.05. It returns points for t = 1/n through 1, so the
 * start point is excluded, and it interpolates A, B and C linearly.
 */
using System;
using System.Data;

namespace CSVEditor
{
	public class Point6D
	{
		public double X;
		public double Y;
		public double Z;
		public double A;
		public double B;
		public double C;

		public Point6D() { }

		public Point6D(double x, double y, double z, double a, double b, double c)
		{
			X = x; Y = y; Z = z;
			A = a; B = b; C = c;
		}

		public Point6D Clone() => new Point6D(X, Y, Z, A, B, C);

		/// <summary>
		/// Needs columns named X through C; each value is turned into text and parsed with the
		/// invariant culture, so "1.5" parses while "1,5" throws a FormatException.
		/// </summary>
		public static Point6D FromRow(DataRow row)
		{
			var culture = System.Globalization.CultureInfo.InvariantCulture;
			return new Point6D(
				double.Parse(row["X"].ToString(), culture),
				double.Parse(row["Y"].ToString(), culture),
				double.Parse(row["Z"].ToString(), culture),
				double.Parse(row["A"].ToString(), culture),
				double.Parse(row["B"].ToString(), culture),
				double.Parse(row["C"].ToString(), culture)
			);
		}

		/// <summary>
		/// Example: ToGCode("G1") with X = 1 and all else 0 gives "G1 X1.000 Y0.000 Z0.000 A0.000
		/// B0.000 C0.000".
		/// </summary>
		public string ToGCode(string cmd)
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0} X{1:F3} Y{2:F3} Z{3:F3} A{4:F3} B{5:F3} C{6:F3}", cmd, X, Y, Z, A, B, C);
		}
	}

	public static class ContourCalculator
	{
		public static double GetDistance3D(Point6D p1, Point6D p2)
		{
			return Math.Sqrt(Math.Pow(p2.X - p1.X, 2) + Math.Pow(p2.Y - p1.Y, 2) + Math.Pow(p2.Z - p1.Z, 2));
		}

		public static Point6D[] GenerateLinear(Point6D p0, Point6D p1, double stepResolution)
		{
			double dist = GetDistance3D(p0, p1);
			// Distance 1.0 at resolution 0.1 gives 10 steps; any resolution below 0.05, including
			// zero or negative, acts as 0.05, giving 20. Zero distance gives 0 steps, forced to 1
			// so the result still holds p1.
			int numSteps = (int)Math.Ceiling(dist / Math.Max(0.05, stepResolution));
			if (numSteps <= 0) numSteps = 1;

			var pts = new Point6D[numSteps];
			// Starting s at 1 leaves out p0 and makes the last element exactly p1 at t = 1.
			for (int s = 1; s <= numSteps; s++)
			{
				double t = (double)s / numSteps;
				pts[s - 1] = new Point6D(
					p0.X + (p1.X - p0.X) * t,
					p0.Y + (p1.Y - p0.Y) * t,
					p0.Z + (p1.Z - p0.Z) * t,
					p0.A + (p1.A - p0.A) * t,
					p0.B + (p1.B - p0.B) * t,
					p0.C + (p1.C - p0.C) * t
				);
			}
			return pts;
		}

		/// <summary>
		/// Uniform Catmull-Rom: returns v1 at t = 0 and v2 at t = 1, with v0 and v3 only shaping
		/// the tangents.
		/// </summary>
		private static double CalcCatmullRom(double v0, double v1, double v2, double v3, double t, double t2, double t3)
		{
			return 0.5 * (
				(2.0 * v1) +
				(-v0 + v2) * t +
				(2.0 * v0 - 5.0 * v1 + 4.0 * v2 - v3) * t2 +
				(-v0 + 3.0 * v1 - 3.0 * v2 + v3) * t3
			);
		}

		public static Point6D[] GenerateCurve(Point6D p0, Point6D p1, Point6D p2, Point6D p3, double stepResolution)
		{
			// Only the chord from p1 to p2 sets the step count, not the true curve length.
			double dist = GetDistance3D(p1, p2);
			int numSteps = (int)Math.Ceiling(dist / Math.Max(0.05, stepResolution));
			if (numSteps <= 0) numSteps = 1;

			var pts = new Point6D[numSteps];
			for (int s = 1; s <= numSteps; s++)
			{
				double t = (double)s / numSteps;
				double t2 = t * t;
				double t3 = t2 * t;

				pts[s - 1] = new Point6D(
					CalcCatmullRom(p0.X, p1.X, p2.X, p3.X, t, t2, t3),
					CalcCatmullRom(p0.Y, p1.Y, p2.Y, p3.Y, t, t2, t3),
					CalcCatmullRom(p0.Z, p1.Z, p2.Z, p3.Z, t, t2, t3),
					p1.A + (p2.A - p1.A) * t,
					p1.B + (p2.B - p1.B) * t,
					p1.C + (p2.C - p1.C) * t
				);
			}
			return pts;
		}

		public static Point6D[] GenerateCircle(Point6D p1, Point6D p2, Point6D p3, double stepResolution, bool fullCircle360 = false)
		{
			double ax = p2.X - p1.X;
			double ay = p2.Y - p1.Y;
			double az = p2.Z - p1.Z;
			double bx = p3.X - p1.X;
			double by = p3.Y - p1.Y;
			double bz = p3.Z - p1.Z;

			// n is the cross product of the two edge vectors from p1, the plane normal; denom is
			// its squared length.
			double n1 = ay * bz - az * by;
			double n2 = az * bx - ax * bz;
			double n3 = ax * by - ay * bx;
			double denom = n1 * n1 + n2 * n2 + n3 * n3;
			double nlen = Math.Sqrt(denom);

			// Collinear or coincident points have no unique circle, so a line from p1 to p3 is
			// returned and p2 is ignored.
			if (nlen < 1e-6)
			{
				return GenerateLinear(p1, p3, stepResolution);
			}

			double d1 = ax * ax + ay * ay + az * az;
			double d2 = bx * bx + by * by + bz * bz;

			double rx = (n2 * az - n3 * ay);
			double ry = (n3 * ax - n1 * az);
			double rz = (n1 * ay - n2 * ax);

			double sx = (by * n3 - bz * n2);
			double sy = (bz * n1 - bx * n3);
			double sz = (bx * n2 - by * n1);

			// Circumcenter: p1 plus (|b|²(n×a) + |a|²(b×n)) divided by 2|n|².
			double cx = p1.X + (d2 * rx + d1 * sx) / (2 * denom);
			double cy = p1.Y + (d2 * ry + d1 * sy) / (2 * denom);
			double cz = p1.Z + (d2 * rz + d1 * sz) / (2 * denom);

			double r = Math.Sqrt(Math.Pow(p1.X - cx, 2) + Math.Pow(p1.Y - cy, 2) + Math.Pow(p1.Z - cz, 2));
			if (r < 1e-6)
			{
				return GenerateLinear(p1, p3, stepResolution);
			}

			// Builds an orthonormal frame: e1 points from the center to p1, e3 is the unit normal,
			// e2 = e3 × e1. Positive angles therefore turn about the normal.
			double nx1 = (p1.X - cx) / r;
			double ny1 = (p1.Y - cy) / r;
			double nz1 = (p1.Z - cz) / r;

			double nx3 = n1 / nlen;
			double ny3 = n2 / nlen;
			double nz3 = n3 / nlen;

			double nx2 = (ny3 * nz1 - nz3 * ny1);
			double ny2 = (nz3 * nx1 - nx3 * nz1);
			double nz2 = (nx3 * ny1 - ny3 * nx1);

			double vx3 = p3.X - cx;
			double vy3 = p3.Y - cy;
			double vz3 = p3.Z - cz;

			double cosTheta = (vx3 * nx1 + vy3 * ny1 + vz3 * nz1) / r;
			double sinTheta = (vx3 * nx2 + vy3 * ny2 + vz3 * nz2) / r;

			double theta = Math.Atan2(sinTheta, cosTheta);
			// Keeps theta in (0, 2π]; for example, −π/2 becomes 3π/2.
			if (theta <= 0) theta += 2 * Math.PI;

			// A full circle sweeps 2π back to p1. Because targetP is then p1, A, B and C stay
			// constant.
			double targetTheta = fullCircle360 ? 2 * Math.PI : theta;

			double arcLen = r * targetTheta;
			// Example: r = 10 and theta = π/2 give an arc of about 15.708, so resolution 1 gives
			// 16 steps.
			int numSteps = (int)Math.Ceiling(arcLen / Math.Max(0.05, stepResolution));
			if (numSteps <= 0) numSteps = 1;

			Point6D targetP = fullCircle360 ? p1 : p3;

			var pts = new Point6D[numSteps];
			for (int s = 1; s <= numSteps; s++)
			{
				double t = (double)s / numSteps;
				double currentTheta = targetTheta * t;

				double cos = Math.Cos(currentTheta);
				double sin = Math.Sin(currentTheta);

				double nx = cx + r * (cos * nx1 + sin * nx2);
				double ny = cy + r * (cos * ny1 + sin * ny2);
				double nz = cz + r * (cos * nz1 + sin * nz2);

				pts[s - 1] = new Point6D(
					nx, ny, nz,
					p1.A + (targetP.A - p1.A) * t,
					p1.B + (targetP.B - p1.B) * t,
					p1.C + (targetP.C - p1.C) * t
				);
			}
			return pts;
		}
	}
}
