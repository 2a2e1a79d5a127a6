/*
 * Computes a polygon's area from XYZ points by the shoelace sum, ignoring Z, and converts square
 * feet to square metres.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;

namespace SOLMEREN
{
    public class Point
    {
        public Double X { get; set; }
        public Double Y { get; set; }

        public Point(Double x, Double y)
        {
            X = x;
            Y = y;
        }
    }

    public class AreaXYZ
    {
        public Double GetAreaXYZ(List<XYZ> xyzIn)
        {
            #region 1
            LinkedList<Point> p = new LinkedList<Point>();

            foreach (XYZ v in xyzIn)
                p.AddLast(new Point(v.X, v.Y));

            Double doubleTo = 0;
            LinkedListNode<Point> node1 = p.First;

            // Sums consecutive pairs only, so the closing edge counts only if the input repeats
            // its first point; under two points gives 0.
            for (int i = 0; i < p.Count - 1; i++)
            {
                doubleTo = doubleTo + node1.Value.X * node1.Next.Value.Y - node1.Value.Y * node1.Next.Value.X;
                node1 = node1.Next;
            }
            doubleTo = Math.Abs(doubleTo) / 2;
            // 0.3048 m per foot, squared: 1 ft² becomes about 0.0929 m².
            Double res = doubleTo * 0.3048 * 0.3048;
            #endregion
            return res;
        }
    }
}
