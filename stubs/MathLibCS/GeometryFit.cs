// Stands in for the outside geometry library (MathLibCS) used by the laser radar parts:
// shared least-squares helpers for the plane, circle and cylinder-edge fits.
using System;

namespace ArcSecond.Gemini.MathLibCS
{
    internal static class GeometryFit
    {
        internal static AsiPoint3D Centroid(AsiPoint3DCollection pts)
        {
            double x = 0, y = 0, z = 0;
            foreach (AsiPoint3D p in pts)
            {
                x += p.X;
                y += p.Y;
                z += p.Z;
            }
            int n = pts.Count;
            return new AsiPoint3D(x / n, y / n, z / n);
        }

        /// <summary>
        /// Unit normal of the least-squares plane through the centroid: the eigenvector of the
        /// scatter matrix with the smallest eigenvalue.
        /// </summary>
        internal static AsiVector3D PlaneNormal(AsiPoint3DCollection pts, AsiPoint3D c)
        {
            double[,] a = new double[3, 3];
            foreach (AsiPoint3D p in pts)
            {
                double[] d = { p.X - c.X, p.Y - c.Y, p.Z - c.Z };
                for (int r = 0; r < 3; r++)
                    for (int k = 0; k < 3; k++)
                        a[r, k] += d[r] * d[k];
            }

            double[,] v;
            double[] w = Jacobi(a, out v);
            int min = 0;
            for (int i = 1; i < 3; i++)
                if (w[i] < w[min])
                    min = i;
            AsiVector3D n = new AsiVector3D(v[0, min], v[1, min], v[2, min]);
            n.UnitizeThis();
            return n;
        }

        /// <summary>Turns n in place so that it points toward the instrument (the origin) from p.</summary>
        internal static void FaceOrigin(AsiVector3D n, AsiPoint3D p)
        {
            if (n.I * p.X + n.J * p.Y + n.K * p.Z > 0)
                Negate(n);
        }

        internal static void Negate(AsiVector3D n)
        {
            n.I = -n.I;
            n.J = -n.J;
            n.K = -n.K;
        }

        /// <summary>
        /// Fits a circle to the points in the plane through c with unit normal n: an algebraic
        /// (Kasa) fit refined by Gauss-Newton on the geometric distances. Collinear points give
        /// NaN or infinite values.
        /// </summary>
        internal static void Circle(AsiPoint3DCollection pts, AsiPoint3D c, AsiVector3D n,
            out AsiPoint3D center, out double radius)
        {
            AsiVector3D ex = n.PerpendicularVector();
            ex.UnitizeThis();
            AsiVector3D ey = n.Cross(ex);
            ey.UnitizeThis();

            int cnt = pts.Count;
            double[] u = new double[cnt];
            double[] v = new double[cnt];
            for (int i = 0; i < cnt; i++)
            {
                double dx = pts[i].X - c.X, dy = pts[i].Y - c.Y, dz = pts[i].Z - c.Z;
                u[i] = dx * ex.I + dy * ex.J + dz * ex.K;
                v[i] = dx * ey.I + dy * ey.J + dz * ey.K;
            }

            // Algebraic fit: u^2 + v^2 + D u + E v + F = 0.
            double[,] m = new double[3, 3];
            double[] rhs = new double[3];
            for (int i = 0; i < cnt; i++)
            {
                double[] row = { u[i], v[i], 1.0 };
                double b = -(u[i] * u[i] + v[i] * v[i]);
                for (int r = 0; r < 3; r++)
                {
                    for (int k = 0; k < 3; k++)
                        m[r, k] += row[r] * row[k];
                    rhs[r] += row[r] * b;
                }
            }
            double[] s = Solve3(m, rhs);
            double a0 = -s[0] / 2, b0 = -s[1] / 2;
            double r0 = Math.Sqrt(a0 * a0 + b0 * b0 - s[2]);

            // Geometric refinement.
            for (int iter = 0; iter < 20 && cnt > 3; iter++)
            {
                double[,] jtj = new double[3, 3];
                double[] jtr = new double[3];
                for (int i = 0; i < cnt; i++)
                {
                    double du = u[i] - a0, dv = v[i] - b0;
                    double rho = Math.Sqrt(du * du + dv * dv);
                    if (rho == 0)
                        continue;
                    double[] j = { -du / rho, -dv / rho, -1.0 };
                    double res = rho - r0;
                    for (int r = 0; r < 3; r++)
                    {
                        for (int k = 0; k < 3; k++)
                            jtj[r, k] += j[r] * j[k];
                        jtr[r] -= j[r] * res;
                    }
                }
                double[] d = Solve3(jtj, jtr);
                if (double.IsNaN(d[0]) || double.IsInfinity(d[0]))
                    break;
                a0 += d[0];
                b0 += d[1];
                r0 += d[2];
                if (Math.Abs(d[0]) + Math.Abs(d[1]) + Math.Abs(d[2]) < 1e-12)
                    break;
            }

            center = new AsiPoint3D(
                c.X + a0 * ex.I + b0 * ey.I,
                c.Y + a0 * ex.J + b0 * ey.J,
                c.Z + a0 * ex.K + b0 * ey.K);
            radius = Math.Abs(r0);
        }

        /// <summary>Solves the 3x3 system m x = b by Cramer's rule.</summary>
        internal static double[] Solve3(double[,] m, double[] b)
        {
            double det = Det3(m);
            double[] x = new double[3];
            for (int c = 0; c < 3; c++)
            {
                double[,] t = (double[,])m.Clone();
                for (int r = 0; r < 3; r++)
                    t[r, c] = b[r];
                x[c] = Det3(t) / det;
            }
            return x;
        }

        private static double Det3(double[,] m)
        {
            return m[0, 0] * (m[1, 1] * m[2, 2] - m[1, 2] * m[2, 1])
                 - m[0, 1] * (m[1, 0] * m[2, 2] - m[1, 2] * m[2, 0])
                 + m[0, 2] * (m[1, 0] * m[2, 1] - m[1, 1] * m[2, 0]);
        }

        /// <summary>
        /// Eigenvalues of a symmetric 3x3 matrix by cyclic Jacobi rotations; the columns of
        /// vectors are the eigenvectors.
        /// </summary>
        private static double[] Jacobi(double[,] input, out double[,] vectors)
        {
            double[,] a = (double[,])input.Clone();
            double[,] v = { { 1, 0, 0 }, { 0, 1, 0 }, { 0, 0, 1 } };
            for (int sweep = 0; sweep < 50; sweep++)
            {
                double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
                if (off == 0)
                    break;
                for (int p = 0; p < 2; p++)
                {
                    for (int q = p + 1; q < 3; q++)
                    {
                        if (a[p, q] == 0)
                            continue;
                        double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
                        double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1));
                        if (theta == 0)
                            t = 1;
                        double cs = 1 / Math.Sqrt(t * t + 1);
                        double sn = t * cs;
                        for (int k = 0; k < 3; k++)
                        {
                            double akp = a[k, p], akq = a[k, q];
                            a[k, p] = cs * akp - sn * akq;
                            a[k, q] = sn * akp + cs * akq;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double apk = a[p, k], aqk = a[q, k];
                            a[p, k] = cs * apk - sn * aqk;
                            a[q, k] = sn * apk + cs * aqk;
                        }
                        for (int k = 0; k < 3; k++)
                        {
                            double vkp = v[k, p], vkq = v[k, q];
                            v[k, p] = cs * vkp - sn * vkq;
                            v[k, q] = sn * vkp + cs * vkq;
                        }
                    }
                }
            }
            vectors = v;
            return new double[] { a[0, 0], a[1, 1], a[2, 2] };
        }
    }
}
