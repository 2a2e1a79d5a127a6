using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Tests on the closed loops of a face.
    /// </summary>
    public static class CurveLoopSOLMEREN
    {
        /// <summary>
        /// True when the point lies inside the loop, both taken in the face's plane (the
        /// coordinate along the face's normal is dropped). Counts the loop's edges crossed by a
        /// ray from the point.
        /// </summary>
        public static bool IsPointInsidePanel(List<Curve> loop, XYZ point, Face face)
        {
            XYZ normal = (face as PlanarFace)?.FaceNormal ?? XYZ.BasisZ;
            Func<XYZ, double[]> flat = p =>
                Math.Abs(normal.Z) >= Math.Abs(normal.X) && Math.Abs(normal.Z) >= Math.Abs(normal.Y) ? new[] { p.X, p.Y }
                : Math.Abs(normal.Y) >= Math.Abs(normal.X) ? new[] { p.X, p.Z } : new[] { p.Y, p.Z };
            double[] q = flat(point);
            bool inside = false;
            foreach (Curve curve in loop)
            {
                IList<XYZ> points = curve.Tessellate();
                for (int i = 1; i < points.Count; i++)
                {
                    double[] a = flat(points[i - 1]), b = flat(points[i]);
                    if ((a[1] > q[1]) != (b[1] > q[1]) && q[0] < (b[0] - a[0]) * (q[1] - a[1]) / (b[1] - a[1]) + a[0])
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
