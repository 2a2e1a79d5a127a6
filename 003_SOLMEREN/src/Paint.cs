/*
 * Finds which paint materials have been applied to an element's faces and measures the painted
 * area per material. Both IsPainted overloads first filter by category. They then walk every Solid
 * in the element's fine-detail geometry and check each face, or each region of a split face, for
 * paint. The dictionary overload keys its results by the face's own material name plus an
 * identifier built from the face's bounding box, and GetAreaPaint with an identifier recomputes
 * that value to find the face again. The GetAreaPaintBrutto variants start a transaction, delete
 * the family instances hosted in a wall, ceiling or floor, regenerate, measure through
 * GetAreaPaint and roll back, so they must run where no other transaction is open.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.Attributes;
using System.Collections.Generic;
using Document = Autodesk.Revit.DB.Document;
using System.Linq;


using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using TextBox = System.Windows.Controls.TextBox;

namespace SOLMEREN
{
    public class Paint
    {
        /// <summary>
        /// Groups paint material ids per face and counts them. It returns 0 with a null dictionary
        /// when the category is not one of the five listed or when no face is painted. Each face
        /// keeps its own duplicate check, so the same paint on two faces counts twice: two faces
        /// both painted with material M give 2.
        /// </summary>
        public static int IsPainted(Element elem, 
            out Dictionary<string, List<ElementId>> listPaint)
        {
            //result >0 если окрашена

            BuiltInCategory paramBic = SetABCMain.GetBuiltInCategory(elem.Category);

            // Only these five built-in category values are inspected; any other element returns 0
            // without its geometry being read.
            if ((long)paramBic != -2000011 && (long)paramBic != -2000038
                && (long)paramBic != -2000032 && (long)paramBic != -2001330 && (long)paramBic != -2000100)
            {
                listPaint = null;
                return 0;
            }
            else
            {
                Dictionary<string, List<ElementId>> listPaintCorrect 
                    
                    = new Dictionary<string, List<ElementId>>();

                Document doc = elem.Document;

                Options opt = new Options();
                // Every method here uses the fine detail level, so IsPainted and GetAreaPaint see
                // the same faces and derive the same identifiers from them.
                opt.DetailLevel = ViewDetailLevel.Fine;
                GeometryElement gElem = elem.get_Geometry(opt);

                IEnumerator<GeometryObject> eGeoElem = gElem.GetEnumerator();
                
                int nOfPaintFaces = 0;

                while (eGeoElem.MoveNext())
                {
                    // Only top-level Solid objects are checked; any other geometry object,
                    // including a GeometryInstance, is skipped without descending into it.
                    Solid solid = eGeoElem.Current as Solid;
                    if (null != solid)
                    {
                        double u = 0.0;
                        foreach (Face fc in solid.Faces)
                        {
                            // A fresh list per face, so the Contains check below removes repeats
                            // only within one face and its regions.
                            List<ElementId> listPaintedMatIds = new List<ElementId>();
                            string namePaintedMat=string.Empty;

                            // The identifier is the sum of the face's UV bounding-box corners,
                            // rounded to three places; for Min (0, 0) and Max (2.5, 1.25) it is
                            // 3.75. GetAreaPaint recomputes it and compares the ToString text, so
                            // a match relies on both formatting the number the same way.
                            u = System.Math.Round(
                                fc.GetBoundingBox().Min.U
                                + fc.GetBoundingBox().Min.V
                                + fc.GetBoundingBox().Max.U
                                + fc.GetBoundingBox().Max.V, 3);

                            // A split face is checked region by region and the parent face itself
                            // is never queried; an unsplit face is checked as a whole.
                            if (fc.HasRegions)
                            {
                                IList<Face> regions = fc.GetRegions();

                                foreach (Face ff in regions)
                                {
                                    bool pr = doc.IsPainted(elem.Id, ff);

                                    if (pr == true)
                                    {
                                        ElementId obj = doc.GetPaintedMaterial(elem.Id, ff);

                                        if (!listPaintedMatIds.Contains(obj))
                                        {
                                            listPaintedMatIds.Add(obj);
                                            // nOfPaintFaces grows once per distinct paint material
                                            // on a face, not once per painted region.
                                            nOfPaintFaces++;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                bool pr = doc.IsPainted(elem.Id, fc);
                                if (pr == true)
                                {
                                    ElementId obj = doc.GetPaintedMaterial(elem.Id, fc);

                                    if (!listPaintedMatIds.Contains(obj))
                                    {
                                        listPaintedMatIds.Add(obj);
                                        nOfPaintFaces++;
                                    }
                                }

                            }

                            // Only painted faces get an entry. The key uses the face's own
                            // material, not the paint; two faces with the same name and identifier
                            // share one entry. A face without a material of its own has no name.
                            if (listPaintedMatIds.Count() != 0)
                            {
                                namePaintedMat = doc.GetElement(fc.MaterialElementId)?.Name;
                                string key = namePaintedMat + "#" + u.ToString();
                                // When the key already exists, only ids not yet in that entry are
                                // appended, so the entry holds no duplicates even though
                                // nOfPaintFaces counted each face's ids.
                                if (listPaintCorrect.ContainsKey(key))
                                    listPaintCorrect[key].AddRange(listPaintedMatIds.Except(listPaintCorrect[key]).ToList());
                                else listPaintCorrect.Add(key, listPaintedMatIds);
                            }
                        }
                    }
                }

                

                // An element in a listed category with no painted face still yields null rather
                // than an empty dictionary.
                if (listPaintCorrect.Count == 0)
                {
                    listPaint = null;
                    return 0;
                }
                else
                {
                    listPaint = listPaintCorrect;

                    return nOfPaintFaces;
                }

                
            }
        }

        /// <summary>
        /// Collects the distinct paint material ids of the whole element into one flat list. Unlike
        /// the dictionary overload, the list is shared across faces, so two faces painted with M
        /// give a count of 1. An element in a listed category with no paint returns 0 with an
        /// empty, non-null list; other categories get null.
        /// </summary>
        public static int IsPainted(Element elem, out List<ElementId> listPaint)
        {
            //result >0 если окрашена

            BuiltInCategory paramBic = SetABCMain.GetBuiltInCategory(elem.Category);

            if ((long)paramBic != -2000011 && (long)paramBic != -2000038 
                && (long)paramBic != -2000032 && (long)paramBic != -2001330 && (long)paramBic != -2000100)
            
            {
                listPaint = null;
                return 0;
            }
            else
            {
                Document doc = elem.Document;

                Options opt = new Options();
                opt.DetailLevel = ViewDetailLevel.Fine;
                GeometryElement gElem = elem.get_Geometry(opt);

                // Declared outside the loops so the Contains check deduplicates across every solid
                // and face; nOfPaintFaces therefore always equals the list's final Count.
                List<ElementId> listPaintedMatIds = new List<ElementId>();
                int nOfPaintFaces = 0;

                foreach (GeometryObject gmObj in gElem)
                {
                    Solid solid = gmObj as Solid;
                    if (null != solid)
                    {
                        FaceArray fcArr = solid.Faces;

                        int i = 0;

                        foreach (Face fc in fcArr)
                        {
                            i++;

                            if (fc.HasRegions)
                            {
                                IList<Face> regions = fc.GetRegions();

                                foreach (Face ff in regions)
                                {
                                    bool pr = doc.IsPainted(elem.Id, ff);
                                    if (pr == true)
                                    {
                                        ElementId obj = doc.GetPaintedMaterial(elem.Id, ff);

                                        if (!listPaintedMatIds.Contains(obj))
                                        {
                                            listPaintedMatIds.Add(obj);
                                            nOfPaintFaces++;
                                        }
                                    }
                                }

                            }
                            else
                            {
                                bool pr = doc.IsPainted(elem.Id, fc);
                                if (pr == true)
                                {
                                    ElementId obj = doc.GetPaintedMaterial(elem.Id, fc);

                                    if (!listPaintedMatIds.Contains(obj))
                                    {
                                        listPaintedMatIds.Add(obj);
                                        nOfPaintFaces++;
                                    }
                                }

                            }

                        }
                    }
                }

                listPaint = listPaintedMatIds;

                return nOfPaintFaces;
            }
        }

        /// <summary>
        /// Looks through the faces whose identifier text equals identifierIn, in the order
        /// Solid.Faces gives them. It returns the area of the first region, or unsplit face,
        /// painted with paintedMatIdIN, multiplied by 0.0929 and rounded to six places. If nothing
        /// matches it returns 0.
        /// </summary>
        public static double GetAreaPaint(Element elem, string identifierIn, ElementId paintedMatIdIN)
        {
            Document doc = elem.Document;

            Options opt = new Options();
            opt.DetailLevel = ViewDetailLevel.Fine;
            GeometryElement gElem = elem.get_Geometry(opt);

            IEnumerator<GeometryObject> eGeoElem = gElem.GetEnumerator();

            while (eGeoElem.MoveNext())
            {
                Solid solid = eGeoElem.Current as Solid;
                if (null != solid)
                {
                    int i = 0;

                    foreach (Face fc in solid.Faces)
                    {
                        // Same identifier formula as IsPainted, so identifierIn is expected to be
                        // the text after '#' in one of that method's keys.
                        double u = System.Math.Round(
                                fc.GetBoundingBox().Min.U
                                + fc.GetBoundingBox().Min.V
                                + fc.GetBoundingBox().Max.U
                                + fc.GetBoundingBox().Max.V, 3);

                        if (u.ToString() != identifierIn) { continue; }

                        List<ElementId> listPaintedMatIds = new List<ElementId>();
                        string namePaintedMat = string.Empty;

                        if (fc.HasRegions)
                        {
                            IList<Face> regions = fc.GetRegions();

                            foreach (Face ff in regions)
                            {
                                bool pr = doc.IsPainted(elem.Id, ff);

                                if (pr == true)
                                {
                                    ElementId obj = doc.GetPaintedMaterial(elem.Id, ff);

                                    if (paintedMatIdIN == obj)
                                    {
                                        // Returns at the first match, so only one region's area is
                                        // reported even when several regions of the face carry the
                                        // same paint.
                                        return System.Math.Round(ff.Area * (0.0929), 6);
                                    }
                                }
                            }

                        }
                        else
                        {
                            bool pr = doc.IsPainted(elem.Id, fc);
                            if (pr == true)
                            {
                                ElementId obj = doc.GetPaintedMaterial(elem.Id, fc);

                                if (paintedMatIdIN == obj)
                                {
                                    return System.Math.Round(fc.Area * (0.0929), 6);
                                }
                            }

                        }

                        i++;
                    }
                }
            }

            return 0;


        }

        /// <summary>
        /// Sums the areas painted with paintedMatIdIN over every face and region of every Solid,
        /// ignoring identifiers. Each area is multiplied by 0.0929 and rounded to six places before
        /// it is added, and the sum is 0 when nothing matches. For regions of 1.0 and 2.0 the
        /// result is 0.0929 + 0.1858 = 0.2787.
        /// </summary>
        public static double GetAreaPaint(Element elem, ElementId paintedMatIdIN)
        {
            Document doc = elem.Document;

            Options opt = new Options();
            opt.DetailLevel = ViewDetailLevel.Fine;
            GeometryElement gElem = elem.get_Geometry(opt);

            IEnumerator<GeometryObject> eGeoElem = gElem.GetEnumerator();

            double result = 0;


            while (eGeoElem.MoveNext())
            {
                Solid solid = eGeoElem.Current as Solid;
                if (null != solid)
                {
                    int i = 0;

                    foreach (Face fc in solid.Faces)
                    {
                        List<ElementId> listPaintedMatIds = new List<ElementId>();
                        string namePaintedMat = string.Empty;

                        if (fc.HasRegions)
                        {
                            IList<Face> regions = fc.GetRegions();

                            foreach (Face ff in regions)
                            {
                                bool pr = doc.IsPainted(elem.Id, ff);

                                if (pr == true)
                                {
                                    ElementId obj = doc.GetPaintedMaterial(elem.Id, ff);

                                    if (paintedMatIdIN == obj)
                                    {
                                        result += System.Math.Round(ff.Area * (0.0929), 6);
                                    }
                                }
                            }

                        }
                        else
                        {
                            bool pr = doc.IsPainted(elem.Id, fc);
                            if (pr == true)
                            {
                                ElementId obj = doc.GetPaintedMaterial(elem.Id, fc);

                                if (paintedMatIdIN == obj)
                                    result += System.Math.Round(fc.Area * (0.0929), 6);
                            }

                        }

                        i++;
                    }
                }
            }

            return result;


        }

        /// <summary>
        /// Measures the same area as GetAreaPaint with an identifier, but with the hosted family
        /// instances temporarily deleted, so the surface they occupied is counted too. Both return
        /// paths roll the transaction back, so the deletions are not kept.
        /// </summary>
        public static double GetAreaPaintBrutto(Element elem, string identifierIn, ElementId paintedMatIdIN)
        { //eсли площадь брутто, то можно получать площади окрашивания без общивки

            Document doc = elem.Document;

            Wall wall = elem as Wall;
            Floor floor = elem as Floor;
            Ceiling ceiling = elem as Ceiling;

            // Transaction.Start fails if another transaction is already open on the document, so
            // callers must invoke this outside their own transactions.
            Transaction t = new Transaction(doc, "Получение площади окрашивания");
            t.Start();

            if (wall != null)
            {
                int i = wall.FindInserts(true, true, true, true).Count();

                // With all flags true, FindInserts also lists openings, shadows and embedded
                // walls, but only FamilyInstance inserts are deleted; the rest stay in place.
                foreach (ElementId id in wall.FindInserts(true, true, true, true))
                {
                    Element element = doc.GetElement(id);

                    if (element is FamilyInstance)
                    {
                        doc.Delete(id);
                    }
                }
            }

            else if (ceiling != null)
            {
                foreach (ElementId id in ceiling.FindInserts(true, true, true, true))
                {
                    Element element = doc.GetElement(id);

                    if (element is FamilyInstance)
                    {
                        doc.Delete(id);
                    }
                }
            }

            else if (floor != null)
            {
                foreach (ElementId id in floor.FindInserts(true, true, true, true))
                {
                    Element element = doc.GetElement(id);

                    if (element is FamilyInstance)
                    {
                        doc.Delete(id);
                    }
                }
            }

            else
            {
                // An element that is not a wall, ceiling or floor gets the plain area; the
                // still-empty transaction is rolled back first so it is not left open.
                t.RollBack();
                return GetAreaPaint(elem, identifierIn, paintedMatIdIN);
            }


            // Regeneration makes the host's geometry reflect the deletions before GetAreaPaint
            // reads its faces; without it the faces could still show the cut-outs.
            doc.Regenerate();

            double result = GetAreaPaint(elem, identifierIn, paintedMatIdIN);

            // Rolling back restores the deleted inserts, while the computed area, a plain number,
            // is kept.
            t.RollBack();
            return result;


        }

        /// <summary>
        /// Summing counterpart of the method above. It deletes and restores the inserts the same
        /// way, but takes its area from the summing GetAreaPaint over every face, with no
        /// identifier.
        /// </summary>
        public static double GetAreaPaintBrutto(Element elem, ElementId paintedMatIdIN)
        { //eсли площадь брутто, то можно получать площади окрашивания без общивки

            Document doc = elem.Document;

            Wall wall = elem as Wall;
            Floor floor = elem as Floor;
            Ceiling ceiling = elem as Ceiling;

            Transaction t = new Transaction(doc, "Получение площади окрашивания");
            t.Start();

            if (wall != null)
            {
                int i = wall.FindInserts(true, true, true, true).Count();

                foreach (ElementId id in wall.FindInserts(true, true, true, true))
                {
                    Element element = doc.GetElement(id);

                    if (element is FamilyInstance)
                    {
                        doc.Delete(id);
                    }
                }
            }

            else if (ceiling != null)
            {
                foreach (ElementId id in ceiling.FindInserts(true, true, true, true))
                {
                    Element element = doc.GetElement(id);

                    if (element is FamilyInstance)
                    {
                        doc.Delete(id);
                    }
                }
            }

            else if (floor != null)
            {
                foreach (ElementId id in floor.FindInserts(true, true, true, true))
                {
                    Element element = doc.GetElement(id);

                    if (element is FamilyInstance)
                    {
                        doc.Delete(id);
                    }
                }
            }

            else
            {
                t.RollBack();
                return GetAreaPaint(elem, paintedMatIdIN);
            }


            doc.Regenerate();

            double result = GetAreaPaint(elem, paintedMatIdIN);

            t.RollBack();

            return result;


        }


    }
}
