/*
 * Helpers that read wall geometry and dimensions from a Revit model. Most of them report their
 * results through TaskDialog. GetWallLength takes height from level elevations, width from the
 * width parameter and length from the location curve. DimensionsWall collects the wall's solids
 * and uses getFaceData to group planar face origins by parallel normals. It then measures, for
 * each group, the largest positive separation of the origins along that normal. FindElementPoint
 * builds a tiny cube around a point and lists the elements that intersect it.
 */
#region Namespaces

using System.Collections.Generic;

using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
#endregion

namespace SOLMEREN
{
	class GetLenghtAreaWall
	{
		void DetermineAdjacentElementLengthsAndWallAreas(Room room)
		{
			Document doc = room.Document;

			// first, obtain boundary segment data from room
			IList<IList<BoundarySegment>> segments = room.GetBoundarySegments(new SpatialElementBoundaryOptions());

			// quit if no boundary segments are found
			int segmentListCount = 0;
			if (segments != null)
			{
				segmentListCount = segments.Count;
			}
			// A null result is treated like an empty list, so the loops run only when at least one
			// boundary loop exists.
			if (0 < segmentListCount)
			{
				int nSegments = 0;
				int listSize;
				foreach (IList<BoundarySegment> segmentList in segments)
				{
					++nSegments;
					listSize = 0;

					foreach (BoundarySegment boundSeg in segmentList)
					{
						++listSize;
						ElementId elementId = boundSeg.ElementId;
						if (elementId != null)
						{
							Element element = doc.GetElement(elementId);
							Curve curve = boundSeg.GetCurve();
							double length = curve.Length;

							if (element is Wall)
							{
								Wall wall = element as Wall;
								Parameter widthParam = wall.get_Parameter(
								  BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
								double width = widthParam.AsDouble();
								LocationCurve wallLocCrv = wall.Location as LocationCurve;
								double wallLength = wallLocCrv.Curve.Length;

								// Height is the difference of level elevations and does not
								// include base or top offsets. Without a top-constraint parameter
								// it stays 0.
								Level level = doc.GetElement(wall.LevelId) as Level;
								double baseHeight = level.Elevation;
								double topHeight = baseHeight;

								Parameter par = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);
								if (par != null)
								{
									ElementId topLevelId = par.AsElementId();
									Level topLevel = doc.GetElement(topLevelId) as Level;
									topHeight = topLevel.Elevation;
								}

								double height = topHeight - baseHeight;

								string s = "\n" + wallLength.ToString()
											+ "\n" + height.ToString()
											+ "\n" + width.ToString();
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Shows height, width and location-curve length in Revit's internal feet. It needs a wall
		/// with a LocationCurve and a valid base level.
		/// </summary>
		public static void GetWallLength(Wall wall)
		{
			Document doc = wall.Document;

			Parameter widthParam = wall.get_Parameter(
				BuiltInParameter.WALL_ATTR_WIDTH_PARAM);

			double width = widthParam.AsDouble();

			LocationCurve wallLocCrv = wall.Location as LocationCurve;

			if (wall != null)
			{
				LocationCurve lp = wall.Location as LocationCurve;

				XYZ sp = lp.Curve.GetEndPoint(0);
				XYZ ep = lp.Curve.GetEndPoint(1);


			}

			Level level = doc.GetElement(wall.LevelId) as Level;

			double baseHeight = level.Elevation;
			double topHeight = baseHeight;

			Parameter par = wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE);

			if (par != null)
			{
				ElementId topLevelId = par.AsElementId();
				Level topLevel = doc.GetElement(topLevelId) as Level;
				// An unconnected wall has no top level but its own height.
				if (topLevel != null) topHeight = topLevel.Elevation;
				else topHeight = baseHeight + wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble();
			}

			// For an unconnected wall on a level at 3 ft with user height 9 ft, the top is 12 and
			// the height is 9.
			double height = topHeight - baseHeight;

			string s = "\n" + height.ToString()
						+ "\n" + width.ToString()
						+ "\n" + wallLocCrv.Curve.ApproximateLength.ToString();

			TaskDialog.Show("SOLMEREN", s);
		}

		/// <summary>
		/// One tolerance serves both absolute differences of doubles and angles in radians.
		/// </summary>
		private const double _eps = 1.0e-9;

		static bool DoubleEqual(double a, double b)
		{
			return System.Math.Abs(a - b) < _eps;
		}
		/// <summary>
		/// Parallel in either sense, with the angle near 0 or near pi, so opposite faces of a wall
		/// fall into one group.
		/// </summary>
		static bool XyzParallel(XYZ a, XYZ b)
		{
			double angle = a.AngleTo(b);
			return _eps > angle || DoubleEqual(angle, System.Math.PI);
		}
		/// <summary>
		/// Non-planar faces are skipped. A planar face whose normal matches an existing key adds
		/// its origin to that key's list, otherwise its normal becomes a new key. One dialog is
		/// shown for every planar face.
		/// </summary>
		public static void getFaceData(Dictionary<XYZ, List<XYZ>> m, Solid solid)
		{
			int i;
			string s;

			FaceArray faceArray = solid.Faces;

			foreach (Face face in solid.Faces)
			{
				PlanarFace planarFace = face as PlanarFace;

				if (null != planarFace)
				{
					XYZ normal = planarFace.FaceNormal;
					XYZ origin = planarFace.Origin;

					List<XYZ> normalList = new List<XYZ>(m.Keys);

					// Matching uses the tolerance test instead of a key lookup, so a face joins
					// the group of the first stored normal in its direction.
					i = normalList.FindIndex(v => XyzParallel(v, normal));

					if (-1 == i)
					{
						s = string.Format(
						  "Face at {0} has new normal {1}",
						  PointString(origin),
						  PointString(normal));

						m.Add(normal, new List<XYZ>());
						m[normal].Add(origin);
					}
					else
					{
						s = string.Format(
						  "Face at {0} normal {1} matches {2}",
						  PointString(origin),
						  PointString(normal),
						  PointString(normalList[i]));

						m[normalList[i]].Add(origin);
					}

					TaskDialog.Show("getfacedata", s);
				}
			}
		}

		#region Debug Output

		public static string PointString(XYZ p)
		{
			return string.Format("({0},{1},{2})",
			  RealString(p.X),
			  RealString(p.Y),
			  RealString(p.Z));
		}
		public static string RealString(double a)
		{
			return a.ToString("0.##");
		}
		#endregion // Debug Output

		/// <summary>
		/// Results go to one dialog per normal group. m is local, so groups from separate calls
		/// never mix.
		/// </summary>
		public static void DimensionsWall(Autodesk.Revit.ApplicationServices.Application app, Wall wall)
		{
			Autodesk.Revit.DB.Options geomOptions = app.Create.NewGeometryOptions();
			Dictionary<XYZ, List<XYZ>> m
			  = new Dictionary<XYZ, List<XYZ>>();

			string s;
			string wallInfo = string.Empty;

			if (wall != null)
			{
				s = string.Format("Wall <{0} {1}>:", wall.Name, wall.Id.ToString());

				if (0 < wallInfo.Length) wallInfo += "\n\n";

				wallInfo += s;

				GeometryElement e = wall.get_Geometry(geomOptions);

				foreach (GeometryObject obj in e)
				{
					Solid solid = obj as Solid;

					if (null != solid)
					{
						getFaceData(m, solid);
					}
				}

				foreach (KeyValuePair<XYZ, List<XYZ>> kvp in m)
				{
					int i, n;
					double d, dmax;

					dmax = 0;

					XYZ normal = kvp.Key.Normalize();  // obsolete: normal already normalised 
					List<XYZ> o = kvp.Value;
					n = o.Count;

					if (1 == n)
					{
						s = string.Format(
						  "Only one wall face in direction {0} found.",
						  PointString(normal));
					}
					else
					{
						// For every pair taken in list order, the difference of origins is
						// projected on the normal. dmax keeps the largest positive value, starting
						// at 0. Origins (0,0,0) then (0,-0.5,0) with normal (0,1,0) give d = 0.5.
						for (i = 0; i < n - 1; ++i)
						{
							for (int j = i + 1; j < n; ++j)
							{
								XYZ p = o[i] - o[j];

								d = p.DotProduct(normal);

								if (d > dmax)
								{
									dmax = d;
								}
							}
						}

						s = string.Format(
						  "Max wall dimension in direction {0} is {1} feet.",
						  PointString(normal),
						  RealString(dmax));
					}
					TaskDialog.Show("Dimensionswall2", s);
					wallInfo += "\n" + s;
				}
				m.Clear();
			}
		}

		/// <summary>
		/// Builds a cube of edge 0.01 ft centred on the point. p0 is its lower corner and p1 the
		/// opposite corner of the bottom square, and the four lines form a closed loop extruded
		/// 0.01 along Z. For point (1,1,1), p0 is (0.995,0.995,0.995), p1 is (1.005,1.005,0.995)
		/// and the top is at 1.005.
		/// </summary>
		public static void FindElementPoint(Document doc, XYZ point)
		{
			double epsilon = 0.01;

			XYZ p0 = point - XYZ.BasisX.Multiply(epsilon / 2) - XYZ.BasisY.Multiply(epsilon / 2) - XYZ.BasisZ.Multiply(epsilon / 2);
			XYZ p1 = p0 + XYZ.BasisX.Multiply(epsilon) + XYZ.BasisY.Multiply(epsilon);

			List<Curve> profile = new List<Curve>();
			profile.Add(Line.CreateBound(p0, p0 + XYZ.BasisY.Multiply(epsilon)));
			profile.Add(Line.CreateBound(p1 - XYZ.BasisX.Multiply(epsilon), p1));
			profile.Add(Line.CreateBound(p1, p1 - XYZ.BasisY.Multiply(epsilon)));
			profile.Add(Line.CreateBound(p0 + XYZ.BasisX.Multiply(epsilon), p0));
			CurveLoop currentLoop = CurveLoop.Create(profile);
			List<CurveLoop> loopList = new List<CurveLoop>();
			loopList.Add(currentLoop);
			Solid geomSolid = GeometryCreationUtilities.CreateExtrusionGeometry(loopList, XYZ.BasisZ, epsilon);

			// The false argument keeps elements that intersect the cube rather than those outside
			// it. The collector has no other filter, so every element in the document is tested.
			ElementIntersectsSolidFilter filter = new ElementIntersectsSolidFilter(geomSolid, false);
			IEnumerable<Element> elem_fils = new FilteredElementCollector(doc).WherePasses(filter);

			foreach (Element el in elem_fils)
				TaskDialog.Show("debug", el.Id.ToString());

		}
	}
}
