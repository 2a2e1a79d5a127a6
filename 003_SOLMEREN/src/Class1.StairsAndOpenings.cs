/*
 * Builds text reports of thickness, area, volume and related values for Revit stair landings and
 * stair runs, and measures wall and opening areas. Revit's internal feet are converted to metric
 * throughout: 304.8 for millimetres, 0.3048 for metres, and about 0.028316 for cubic metres.
 * Opening areas are found by temporarily deleting inserts inside a transaction, regenerating,
 * re-reading HOST_AREA_COMPUTED and rolling back, so the model is left unchanged. Methods that
 * start a full Transaction need a point where no other transaction is open. OpeningAreaDoors uses
 * a SubTransaction instead, so it needs an enclosing open transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System.Linq;
using System.Windows.Interop;

namespace SOLMEREN
{
    public partial class Class1
    {
        #region ParametersElements
        /// <summary>
        /// Returns a newline-separated "key=value" report for a landing. An id of "1.1" selects the
        /// landing slab and "1.2" selects its riser part. Any other id gives an empty string with
        /// matId null. Any exception returns the text built so far, so a report can stop partway
        /// through its keys.
        /// </summary>
        public static string GetParametersStairsLanding(StairsLanding landingElement, string id, out ElementId matId)
        {
            // matId stays null, not InvalidElementId, unless a valid material id is found, so
            // callers must test it for null.
            matId = null;
            Document doc = landingElement.Document;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // sq is set only in the "1.1" branch; in "1.2" it is still 0 when subtracted, so that
            // subtraction leaves the volume unchanged.
            double sq = 0;
            Element type = doc.GetElement(landingElement.GetTypeId());
            try
            {
                // Площадка
                if (id == "1.1")
                {
                    sb.Append("Толщина=");
                    Double range = 0;
                    // Thickness is read from the landing type, not the instance; a zero or missing
                    // value leaves nothing after "Толщина=".
                    Parameter rangePar = type.get_Parameter(BuiltInParameter.STAIRS_LANDING_PARAM_THICKNESS);
                    // Толщина
                    if (rangePar != null)
                    {
                        // Converts feet to millimetres and rounds to 2 places, e.g. 0.5 ft gives
                        // 152.4.
                        range = rangePar.AsDouble();
                        if (range != 0)
                            sb.Append(Math.Round(range * 304.8, 2));
                    }
                    sb.Append("\nПлощадь=");

                    double square = 0;

                    // Площадь
                    square = GetSquareHorizont(landingElement);
                    

                    // Unlike thickness and volume, the area is appended even when it is 0.
                    sb.Append(square.ToString());
                    // Объем
                    sb.Append("\nОбъем=");

                    sq = GetVolumeSymbolGeometry(landingElement);
                    // The volume is written only when nonzero.
                    if (sq != 0)
                        sb.Append(sq);

                    // The material comes from the type; if this parameter is missing, AsElementId
                    // throws and the catch returns the partial report.
                    Parameter pm1 = type.get_Parameter(BuiltInParameter.LANDING_PARAM_MATERIAL);
                    ElementId matid = pm1.AsElementId();
                    if (matid != ElementId.InvalidElementId)
                    {
                        matId = matid;
                    }
                }
                // Подступенок
                else if (id == "1.2")
                {
                    // The riser material of the landing type decides whether any volume is
                    // computed for this part.
                    Parameter pm1 = type.get_Parameter(BuiltInParameter.STAIRS_LANDING_PARAM_STEP_MAT);
                    ElementId matid = pm1.AsElementId();
                    double volume = 0;
                    double width = 0;
                    if (matid != ElementId.InvalidElementId)
                    {
                        matId = matid;
                        // Объем

                        ICollection<ElementId> ic = landingElement.GetMaterialIds(false);
                        // Если в типе два или больше материалов
                        if (ic.Count > 1)
                        {

                            // With several materials, only the volume assigned to the riser
                            // material is taken, in cubic metres rounded to 6 places; e.g. 10 ft³
                            // gives 0.28316.
                            foreach (ElementId id2 in ic)
                            {
                                if (matid == id2)
                                {
                                    volume = Math.Round(landingElement.GetMaterialVolume(id2) * 0.028316, 6);
                                }
                            }
                        }
                        // Если в типе всего один тип материала
                        else if (ic.Count == 1)
                        {
                            // With a single material, the whole volume of that material is taken,
                            // converted but not rounded.
                            volume = landingElement.GetMaterialVolume(ic.First()) * 0.028316-sq;

                        }
                    }
                    sb.Append("Толщина=");
                    // Thickness for this part is taken from the type's riser height parameter.
                    Parameter pm2 = type.get_Parameter(BuiltInParameter.STAIRS_LANDING_PARAM_RISER_HEIGHT);
                    double range = 0;
                    // Толщина
                    if (pm2 != null)
                    {
                        range = pm2.AsDouble();
                        if (range != 0)
                            sb.Append(Math.Round(range * 304.8, 2));
                    }
                      
        
                    sb.Append("\nПлощадь=");
                    if (width != 0)
                    {
                        sb.Append(width);
                    }
                    sb.Append("\nОбъем=");
                    if (volume != 0)
                        sb.Append(volume);



                    sb.Append("\nШирина=");

                    sb.Append("\nДлина=");
                }


                // The normal return path; the catch below returns the same partial text.
                return sb.ToString();
            }
            catch (Exception)
            {
                return sb.ToString();
            }
        }


        /// <summary>
        /// Returns a "key=value" report for a stair run. "2.1" is the slab, "2.3" the tread and
        /// "2.2" the riser; any other id gives an empty string. Width, riser and tread materials
        /// are read before the try, so a missing type parameter there throws out to the caller
        /// instead of returning partial text.
        /// </summary>
        public static string GetParametersStairsRun(StairsRun RunElement, string id, out ElementId matId)
        {
            matId = null;
            

            Element stairs = RunElement.GetStairs();
            Document doc = RunElement.Document;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            double sq = 0;

            // The two-material branches below take a volume only when the material id equals
            // consID and consID is itself valid.
            ElementId consID = new ElementId(Const.idInvalid);
            Element type = doc.GetElement(RunElement.GetTypeId());
            // The actual run width, converted to millimetres and rounded to 2 places, is shared by
            // the tread and riser reports.
            double width = Math.Round(RunElement.ActualRunWidth * 304.8, 2);
            // Riser and tread material ids are needed by both branches to tell how many of the
            // run's materials belong to which part.
            Parameter pmID = type.get_Parameter(BuiltInParameter.STAIRS_MATERIAL_ID_RISER);
            ElementId riserid = pmID.AsElementId();

            Parameter pm1 = type.get_Parameter(BuiltInParameter.STAIRS_MATERIAL_ID_TREAD);
            ElementId treadID = pm1.AsElementId();
            
            
            try
            {
                // Плита
                if (id == "2.1")
                {
                    // For the slab only the thickness gets a value; "Площадь=" is written with
                    // nothing after it.
                    sb.Append("Площадь=");


                    sb.Append("\nТолщина=");
                    double range = 0;
                    // Slab thickness is read from the stairs element, not the run type, and is
                    // rounded before the zero test, so a value under 0.005 mm counts as 0.
                    Parameter pm2 = stairs.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);
                    // Толщина
                    if (pm2 != null)
                        range = Math.Round(pm2.AsDouble() * 304.8, 2);
                    if (range != 0)
                        sb.Append(range);
                }
                // Ступень
                else if (id == "2.3")
                {
                    double volume = 0;
                    double square = 0;

                    // Объем

                    
                    if (treadID != ElementId.InvalidElementId)
                    {
                        // matId is reported as soon as a tread material exists, even if no volume
                        // is found below.
                        matId = treadID;
                        // Объем

                        ICollection<ElementId> ic = RunElement.GetMaterialIds(false);
                        // Если в типе два или больше материалов
                        if (ic.Count > 2 || (ic.Count == 2 && riserid == ElementId.InvalidElementId))
                        {

                            // Reached with more than two materials, or with exactly two and no
                            // riser material. The loop yields the tread material's volume in cubic
                            // metres, or 0 if that material is not among the run's materials.
                            foreach (ElementId id2 in ic)
                            {
                                if (treadID == id2)
                                {
                                    volume = Math.Round(RunElement.GetMaterialVolume(id2) * 0.028316, 6);
                                }
                            }
                        }
                        // Если в типе два типа, либо проступь, либо подступеньки без материала
                        else if (ic.Count == 2)
                        {
                            // Exactly two materials with a riser material set: volume is taken
                            // only when the tread material matches consID.
                            if (treadID == consID && consID != ElementId.InvalidElementId)
                            {

                                volume = Math.Round(RunElement.GetMaterialVolume(treadID) * 0.028316, 6) - sq;
                            }
                        }



                    }



                    sb.Append("Толщина=");
                    double range = 0;
                    // Tread thickness comes from the run type and is written in millimetres when
                    // nonzero.
                    Parameter pm2 = type.get_Parameter(BuiltInParameter.STAIRS_TREAD_PARAM_THICKNESS);
                    // Толщина
                    if (pm2 != null)
                    {
                        range = pm2.AsDouble();
                        if (range != 0)
                            sb.Append(Math.Round(range * 304.8, 2));
                    }

                    sb.Append("\nОбъем=");
                    if (volume != 0)
                        sb.Append(volume);

                    sb.Append("\nДлина=");



                    string utipe = string.Empty;
                    // Tread depth is read from the stairs element as a display string in project
                    // units. Only_Digital is applied twice and the result is appended as is,
                    // possibly empty.
                    Parameter pm3 = stairs.get_Parameter(BuiltInParameter.STAIRS_RUN_TREAD_DEPTH);
                    if (pm3 != null)
                        utipe = pm3.AsValueString();


                    sb.Append(Only_Digital(Only_Digital(utipe)));






                    sb.Append("\nШирина=");
                    if (width != 0)
                    {
                        sb.Append(width);
                    }
                    sb.Append("\nПлощадь=");
                    // GetSquareHorizont measures only the first upward-facing planar face it
                    // finds, not a sum over all treads.
                    square = GetSquareHorizont(RunElement);
                    if (square != 0)
                    {
                        sb.Append(square);
                    }

                }
                // Подступеньки
                else if (id == "2.2")
                {

                    double volume = 0;
                    double square = 0;



                    // Объем
                    if (riserid != ElementId.InvalidElementId)
                    {
                        // The riser branch mirrors the tread branch with the roles of riserid and
                        // treadID swapped.
                        matId = riserid;

                        ICollection<ElementId> ic = RunElement.GetMaterialIds(false);
                        // Если в типе два или больше материалов
                        if (ic.Count > 2 || (ic.Count == 2 && treadID == ElementId.InvalidElementId))
                        {

                            foreach (ElementId id2 in ic)
                            {
                                if (riserid == id2)
                                {
                                    volume = Math.Round(RunElement.GetMaterialVolume(id2) * 0.028316, 6);
                                }
                            }
                        }
                        // Если в типе два типа, либо проступь, либо подступеньки без материала
                        else if (ic.Count == 2)
                        {
                            if (riserid == consID && consID != ElementId.InvalidElementId)
                            {

                                volume = Math.Round(RunElement.GetMaterialVolume(riserid) * 0.028316, 6) - sq;
                            }
                        }



                    }



                    sb.Append("Толщина=");
                    string utipeTh = string.Empty;
                    // Riser thickness is taken as the type's display string, so its unit follows
                    // the project settings rather than a fixed conversion.
                    Parameter pm5 = type.get_Parameter(BuiltInParameter.STAIRS_TYPE_PARAM_RISER_THICKNESS);
                    if (pm5 != null)
                        utipeTh = pm5.AsValueString();
                    if (!string.IsNullOrEmpty(utipeTh))
                        sb.Append(Only_Digital(utipeTh));


                    sb.Append("\nОбъем=");
                    if (volume != 0)
                        sb.Append(volume);


                    double heghtStep = 0;

                    sb.Append("\nВысота=");
                    string utipe = string.Empty;
                    // The actual riser height is read from the stairs element as a display string
                    // and then filtered by Only_Digital.
                    Parameter pm4 = stairs.get_Parameter(BuiltInParameter.STAIRS_ACTUAL_RISER_HEIGHT);
                    if (pm4 != null)
                        utipe = pm4.AsValueString();
                    if (!string.IsNullOrEmpty(utipe))
                    {
                        string uu = Only_Digital(utipe);
                        heghtStep = Convert.ToDouble(Only_Digital(utipe));
                        sb.Append(uu);
                    }
                    

                    

                    sb.Append("\nШирина=");
                    if (width != 0)
                    {
                        sb.Append(width);
                    }
                    if (heghtStep != 0 && width != 0)
                    {
                        // Product of the riser height as displayed and the width, both in
                        // millimetres, in square metres; 150 and 1200 give 0.18.
                        square = heghtStep*width / 1000000;
                    }




                    

                    sb.Append("\nПлощадь=");
                    if (square != 0)
                    {
                        sb.Append(square);
                    }

                }

            }
            catch (Exception)
            {
                // Returns whatever was appended before the failure.
                return sb.ToString();
            }

            return sb.ToString();
        }

        //поиск площади горизонтальной грани
        private static double GetSquareHorizont(Element elem)
        {

            // Returns the area, in square metres rounded to 6 places, of the first planar face
            // whose normal is exactly (0,0,1), or 0 if there is none. Solids directly in the
            // element geometry are searched first, then solids inside geometry instances. For
            // example, 10.7639 ft² gives 1.0 m².
            Options op = new Options();
            GeometryElement gm = elem.get_Geometry(op);
            foreach (GeometryObject go in gm)
            {

                Solid so = go as Solid;
                if (null != so)
                {
                    FaceArray fa = so.Faces;
                    foreach (PlanarFace face in fa.OfType<PlanarFace>())
                    {

                        // The comparison is exact, so a top face whose normal differs from 1 by
                        // rounding noise is not matched.
                        if (face.FaceNormal.X == 0 && face.FaceNormal.Y == 0 && face.FaceNormal.Z == 1)
                        {
                            return Math.Round(face.Area * 0.3048 * 0.3048, 6);
                        }
                    }
                }
                else
                { continue; }
            }

            // Second pass for elements whose solids sit inside a GeometryInstance.
            // GetInstanceGeometry returns them transformed into model coordinates, so the normal
            // test still means "facing up" in the project.
            foreach (GeometryObject go in gm)
            {
                GeometryInstance gmi = go as GeometryInstance;
                if (null != gmi)
                {
                    GeometryElement gmd = gmi.GetInstanceGeometry();

                    foreach (GeometryObject go2 in gmd)
                    {

                        Solid so = go2 as Solid;
                        if (null != so)
                        {
                            FaceArray fa = so.Faces;
                            foreach (PlanarFace face in fa.OfType<PlanarFace>())
                            {

                                if (face.FaceNormal.X == 0 && face.FaceNormal.Y == 0 && face.FaceNormal.Z == 1)
                                {
                                    return Math.Round(face.Area * 0.3048 * 0.3048, 6);
                                }
                            }
                        }
                        else { continue; }
                    }
                }
            }
            return 0;
        }


        #endregion

        /// <summary>
        /// Square feet to square metres, rounded to 6 places: 100 gives 9.290304.
        /// </summary>
        public static double sqFootToSquareM(double sqFoot)
        {
            return Math.Round(sqFoot * 0.3048 * 0.3048, 6);
        }

        /// <summary>
        /// Multiplies by 0.3048 cubed, so the argument is treated as cubic feet: 100 gives
        /// 2.831685.
        /// </summary>
        public static double sqFootToVolumeM(double sqFoot)
        {
            return Math.Round(sqFoot * 0.3048 * 0.3048 * 0.3048, 6);
        }

        //площадь стен в квартире
        public static double WallInRoom(Document doc, Room room, out double sq_All)
        {

            // Returns the room's wall finish area in square metres minus the opening area of those
            // walls, and puts the area before subtraction in sq_All. A null room gives 0. Any
            // exception is swallowed, and the sums reached so far are returned.
            string s = string.Empty;
            sq_All = 0;
            double sq_gr = 0;
            SpatialElementBoundaryOptions bOps = new SpatialElementBoundaryOptions();
            // Boundaries are measured at the finish face, not at the wall centre or core.
            bOps.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            if (room != null)
            {
                try
                {
                    SpatialElementGeometryCalculator elementCalculator = new SpatialElementGeometryCalculator(doc, bOps);
                    SpatialElementGeometryResults areaResults = elementCalculator.CalculateSpatialElementGeometry(room);

                    Dictionary<string, double> areas = new Dictionary<string, double>();

                    // Iterate through each face of the closed shell
                    foreach (Face face in areaResults.GetGeometry().Faces)
                    {
                        foreach (SpatialElementBoundarySubface subfaceInfo in areaResults.GetBoundaryFaceInfo(face))
                        {

                            // Floor and ceiling subfaces are skipped, so only side faces, i.e.
                            // walls, are summed.
                            if (subfaceInfo.SubfaceType != SubfaceType.Side)
                            {
                                continue;
                            }
                            // Boundary elements that are not HostObjects are ignored.
                            if (!(doc.GetElement(subfaceInfo.SpatialBoundaryElement.HostElementId) is HostObject host))
                            {
                                continue;
                            }
                            double area = subfaceInfo.GetSubface().Area;

                            // Areas are keyed by UniqueId, so a wall that bounds the room with
                            // several faces adds all its pieces under one entry.
                            if (!areas.ContainsKey(host.UniqueId))
                            {
                                areas.Add(host.UniqueId, area);
                            }
                            else
                            {
                                areas[host.UniqueId] += area;
                            }

                        }

                    }
                    foreach (String key in areas.Keys)
                    {
                        // GetElement with a string looks the host up by UniqueId.
                        // CalculateWallOpeningArea starts its own Transaction, so this loop fails
                        // into the empty catch if a transaction is already open.
                        HostObject host = doc.GetElement(key) as HostObject;
                        //Вычисление площади проема
                        double sq_fromWall = CalculateWallOpeningArea(host, room);
                        //Площадь отделки
                        double sq_Fossile = areas[key];
                        // Both sums are converted from square feet to square metres per wall
                        // before adding.
                        sq_All = sq_All + sqFootToSquareM(sq_Fossile);
                        sq_gr = sq_gr + sqFootToSquareM(sq_fromWall);

                    }

                }
                catch (Exception)
                {
                }


            }
            // The net area equals sq_All minus all opening areas found, e.g. 40 m² of finish minus
            // 3.5 m² of openings gives 36.5.
            return sq_All - sq_gr;
        }

        //Вычисление площади проема для Часть
        private static double OpeningAreaForPart(ExternalCommandData cd, Part part, out int i,int p)
        {
            // The parent of the part is treated as a Wall. Inside a transaction, every insert of
            // that wall is deleted and the model regenerated. The part's "площадь" (p = 0) or
            // "объем" (p = 1) is then read in metric, and the transaction is rolled back. Any
            // other p gives 0. A failure anywhere rolls back and returns the value reached so far.
            Document doc = part.Document;
            ElementId id = part.Id;
            Element el = GetParentElement(part);
            i = 0;
            double value = 0;

            Transaction tr = new Transaction(doc, "Вычисление площади");


            

            try
            {
                // If the parent is not a Wall, this cast throws and control goes to the catch.
                IList<ElementId> inserts = ((Wall)el).FindInserts(true, true, true, true);
                string s = string.Empty;
                tr.Start("Получение площади проемов");
                foreach (ElementId id2 in inserts)
                {
                    try
                    {
                        // Each delete has its own try, so one insert that cannot be deleted, or
                        // was already removed along with an earlier one, does not stop the rest.
                        ICollection <ElementId> el2= doc.Delete(id2);
                    }
                    catch (Exception)
                    {
                    }
                    
                }

                // Regenerate makes the part's parameters reflect the deleted inserts before they
                // are read.
                doc.Regenerate();

                // Square feet to square metres.
                double ko1 = 0.09290304;
                // i is set to 0 above and never changed, so this block always runs.
                if (i==0)
                {
                    
                    Element part1 = part;

                    if (p==0)
                    {
                        Parameter par2 = Select_Parameter(part1, "площадь");
                        if (uslovie(par2))
                        {
                            value = Math.Round(par2.AsDouble() * ko1,6);

                        }
                        else value = 0;
                    }
                    if (p == 1)
                    {
                        Parameter par2 = Select_Parameter(part1, "объем");
                        if (uslovie(par2))
                        {
                            // Cubic feet to cubic metres.
                            value =Math.Round(par2.AsDouble()*0.028316846592,6);

                        }
                        else value = 0;
                    }

                }

                // ClearAfterRollback discards failure messages posted by the deletions, and the
                // rollback restores every deleted insert.
                FailureHandlingOptions ops = tr.GetFailureHandlingOptions();
                tr.SetFailureHandlingOptions(ops.SetClearAfterRollback(true));
                TransactionStatus rstatus = tr.RollBack();
                return value;
            }
            catch (Exception)
            {

                FailureHandlingOptions ops = tr.GetFailureHandlingOptions();
                tr.SetFailureHandlingOptions(ops.SetClearAfterRollback(true));
                TransactionStatus rstatus = tr.RollBack();
                return value;
            }

        }


        //Вычисление площади проема 2 
        //Определяет площадь всех проемов в стене, находящихся в помещении
        private static double CalculateWallOpeningArea(HostObject wall, Room room)
        {
            // Returns, in square feet, how much the wall's computed area grows when the
            // FamilyInstance inserts that IsInRoom accepts are deleted, e.g. 100 before and 121
            // after gives 21. There is no catch here, so exceptions pass to the caller.
            Document doc = wall.Document;
            double area = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();


            Transaction tr = new Transaction(doc);

            tr.Start("Temp");
            //Удаление проемов
            foreach (ElementId insertId in wall.FindInserts(true, true, true, true))
            {
                Element insert = doc.GetElement(insertId);
                // Only family instances in the given room are removed, so openings serving other
                // rooms stay cut from the wall area.
                if (insert is FamilyInstance && IsInRoom(room, (insert as FamilyInstance)))
                {
                    doc.Delete(insertId);
                }
            }

            // Regenerate is needed, or HOST_AREA_COMPUTED would still report the area with the
            // inserts in place.
            doc.Regenerate();

            double area2 = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

            // The rollback puts the deleted inserts back and clears any failure messages they
            // raised.
            FailureHandlingOptions ops = tr.GetFailureHandlingOptions();
            tr.SetFailureHandlingOptions(ops.SetClearAfterRollback(true));
            tr.RollBack();

            return area2 - area;
        }

        // Определяет, находится ли элемент на уровне пола
        private static bool isToFloor(FamilyInstance el)
        {
            // When "высота нижнего бруса" passes uslovie, only that value decides, true when it is
            // ≤ 0. Otherwise INSTANCE_ELEVATION_PARAM is checked the same way. If neither applies,
            // the result is false.
            Parameter pm = Select_Parameter(el, "высота нижнего бруса");
            if (uslovie(pm))
            {
                if (pm.AsDouble() <= 0)
                {
                    return true;
                }
            }
            else
            {
                Parameter pm1 = el.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM);
                if (pm1 != null)
                {
                    if (pm1.AsDouble() <= 0)
                    {
                        return true;
                    }
                }

            }
            return false;
        }

        //Ищет максимальное число ширины Семейства
        private static double GetWidthDoorMinMax(FamilyInstance elem)
        {
            // Returns the larger of the two width parameters in internal units; a missing one
            // counts as 0, so with both missing the result is 0.
            Parameter pm = Select_Parameter(elem, "примерная ширина");
            Parameter pm1 = Select_Parameter(elem, "ширина");
            double widthFirst = 0;
            double widthSecond = 0;
            if (uslovie(pm))
            {
                widthFirst = pm.AsDouble();
            }
            if (uslovie(pm1))
            {
                widthSecond = pm1.AsDouble();
            }

            return Math.Max(widthFirst, widthSecond);
        }

        #region Вычисление проемов для стены
        //Обычная стена
        private static double OpeningAreaForWallCopy(Wall wall, out double wallAreaGross, out double wallVolumeGross,out int i)
        {
            // Returns gross minus net wall area in square feet and gives gross area and volume as
            // out values; i counts all inserts. With no inserts it returns 0 and starts no
            // transaction. Gross values are rounded to 2 places but net is not, e.g. net 95.123
            // and gross 100.00 give 4.877.
            Document doc = wall.Document;
            // Вычисление НЕТТО (площадь и объем)
            double wallAreaNet = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            double wallVolumeNet = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();


            // Находим и удаляем все вставки в стене
            IList<ElementId> inserts = wall.FindInserts(true, true, true, true);
            // i counts every insert, including ones that are not family instances and are not
            // deleted below.
            i = inserts.Count();

            if (i == 0)
            {
                wallAreaGross = wallAreaNet;
                wallVolumeGross = wallVolumeNet;
                return 0;
            }


            Transaction tr = new Transaction(doc, "Вычисление площади брутто");

            
            tr.Start();

            foreach (ElementId id in inserts)
            {
                try
                {
                    Element el = doc.GetElement(id);

                    // Only family instances are deleted, so any other insert stays and its area
                    // remains cut from the gross value.
                    if (el is FamilyInstance)
                    {
                        doc.Delete(id);
                        
                    }
                }
                catch (Exception)
                {
                }
                
            }

            doc.Regenerate();


            wallAreaGross = Math.Round(wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble(),2);
            wallVolumeGross = Math.Round(wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble(),2);

            // The rollback restores the deleted inserts and discards their failure messages.
            FailureHandlingOptions ops = tr.GetFailureHandlingOptions();
            tr.SetFailureHandlingOptions(ops.SetClearAfterRollback(true));
            tr.RollBack();
            return wallAreaGross - wallAreaNet;
        }

        //Подложка иной отделки стены
        private static double OpeningAreaForWallCopy(FaceWall wall, out double wallAreaGross, out double wallVolumeGross, out int i)
        {
            // Same measurement as the Wall overload, but the gross values are not rounded. There
            // is no per-insert try, so one failed delete throws out of the method.
            Document doc = wall.Document;
            // Вычисление НЕТТО (площадь и объем)
            double wallAreaNet = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            double wallVolumeNet = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();


            Transaction tr = new Transaction(doc, "Вычисление площади проемов");

            // FindInserts is called again for the delete loop below; i holds the total count, not
            // just the family instances.
            i = wall.FindInserts(true, true, true, true).Count();
           
            if (i == 0)
            {
                wallAreaGross = wallAreaNet;
                wallVolumeGross = wallVolumeNet;
                return 0;
            }

            tr.Start();
            // Находим и удаляем все вставки в стене
            foreach (ElementId id in wall.FindInserts(true, true, true, true))
            {
                Element el = doc.GetElement(id);

                if (el is FamilyInstance)
                {
                    doc.Delete(id);
                }
            }

            doc.Regenerate();


            wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
            wallVolumeGross = wall.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble();

            FailureHandlingOptions ops = tr.GetFailureHandlingOptions();
            tr.SetFailureHandlingOptions(ops.SetClearAfterRollback(true));
            tr.RollBack();
            return wallAreaGross - wallAreaNet;
        }
        #endregion

        //Определяет ширину первой составной стены, поглощающую дверь
        private static double GetWidthMemberStacedWallContainOpening(Wall wall, Element opening)
        {
            // Walks the members of the stacked wall and returns, in whole millimetres, the width
            // of the first member that isContainHostBottom accepts for the opening. If none
            // matches, it uses the width of the wall passed in, e.g. 0.656 ft gives 200.
            Document doc = wall.Document;
            // Составной стены (Staced wall)
            IList<ElementId> ids = wall.GetStackedWallMemberIds();

            foreach (ElementId id in ids)
            {
                Wall wall2 = doc.GetElement(id) as Wall;
                if (isContainHostBottom(opening, wall2))
                {
                    return Math.Round(wall2.Width * 304.8);
                }
            }

            return Math.Round(wall.Width * 304.8);
        }

        //Вычисление проемов для Составная стена (Staced wall 1)
        private static double OpeningAreaForMemberStacedWallCopy(Wall wall, out double wallAreaGross, out int i)
        {
            // Measures a stacked-wall member: inserts come from the owning stacked wall, all are
            // deleted, and the member's own area is re-read before rollback. The return value is
            // gross minus net in square feet. i ends as the number of inserts judged to lie on
            // this member. If there is no owner, gross equals net and both the return value and i
            // are 0.
            Document doc = wall.Document;
            View view = doc.ActiveView;
            Wall wallHost = doc.GetElement(wall.StackedWallOwnerId) as Wall;
            
            // Вычисление НЕТТО (площадь)
            double wallAreaNet = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                       

            if (wallHost != null)
            {

                IList<ElementId> inserts = wallHost.FindInserts(true, true, true, true);
                i = inserts.Count();
                // With no inserts on the owner, no transaction is started.
                if(i == 0)
                {
                    wallAreaGross = wallAreaNet;
                    return 0;
                }


                Transaction tr = new Transaction(doc, "Площадь брутто");

                Options opt = new Options();
                GeometryElement gm = wall.get_Geometry(opt);
                Face maxFace = null;

                //Определение максимальной по площади грани составной стены
                foreach (GeometryObject go in gm)
                {

                    Solid so = go as Solid;
                    if (null != so)
                    {
                        // maxFace is reset for each solid, so with several solids only the largest
                        // face of the last one is kept.
                        maxFace = null;
                        double maxArea = 0;
                        foreach (Face f in so.Faces)
                        {
                            double area = f.Area;
                            if (area > maxArea)
                            {
                                maxArea = area;
                                maxFace = f;
                            }
                        }
                    }
                }

                //Удаление проема из хоста и вычисление площади брутто


                tr.Start();
                int k= 0;
                foreach (ElementId id in inserts)
                {
                    Element el = doc.GetElement(id);
                    if (el is Opening)
                    {
                        Opening op = el as Opening;
                        // Only rectangular openings are tested; an opening counts once at least
                        // one boundary corner projects onto the member's largest face.
                        if (op.IsRectBoundary)
                        {
                            IList<XYZ> br = op.BoundaryRect;
                            foreach (XYZ x in br)
                            {
                                // Face.Project returns null when the point cannot be projected
                                // onto the face, so a non-null result means the corner lies over
                                // this member.
                                IntersectionResult r1 = maxFace.Project(x);
                                if (r1 != null)
                                {
                                    k++;
                                    break;
                                }
                            }

                        }
                    }
                    if (el is FamilyInstance)
                    {
                        // Family instances are counted when isContainHost places them in this
                        // member.
                        bool contain = isContainHost(el, wall);
                        if (contain == true)
                        {
                            k++;
                        }
                                
                    }
                    // Every insert of the owner is deleted, matched or not; matching only decides
                    // the count in i. One deleted with an earlier insert is gone already.
                    if (el != null) doc.Delete(id);
                }

                // Regenerate is needed before reading the member's area after the owner's inserts
                // are gone.
                doc.Regenerate();


                wallAreaGross = wall.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                // The rollback undoes all deletions; unlike the other methods here, it does not
                // set ClearAfterRollback first.
                tr.RollBack();

                i = k;
                return wallAreaGross - wallAreaNet;
            }
            else
            {
                wallAreaGross = wallAreaNet;
                i = 0;

                return 0;
            }



        }
        #region Вычисление проемов для дверей

        //Вычисление проемов для дверей 1
        private static double OpeningAreaDoors(FamilyInstance doors)
        {
            // Returns, in square feet, how much the host's computed area grows when this door is
            // deleted inside a SubTransaction that is then rolled back. A failure returns -1.
            // Because it uses a SubTransaction, it must run inside an already open Transaction.
            try
            {
                Document doc = doors.Document;
                Element host = doors.Host;
                // Вычисление НЕТТО (площадь)
                double wallAreaNet = host.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                double gr = 0;

                SubTransaction tr = new SubTransaction(doc);
                TransactionStatus status = tr.Start();
                try
                {
                    doc.Delete(doors.Id);
                }
                catch (Exception)
                {
                    tr.RollBack();


                    // -1 tells the caller the door could not be deleted, as distinct from a real
                    // area difference.
                    return -1;
                }

                doc.Regenerate();


                gr = host.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();


                // Rolling back the SubTransaction restores the door; the enclosing transaction is
                // left open for the caller.
                tr.RollBack();



                return gr - wallAreaNet;
            }
            catch (Exception)
            {
                return -1;
            }

        }

        //Вычисление проемов для дверей 2
        private static double OpeningAreaDoorsCopy(FamilyInstance doors)
        {
            // Same measurement as OpeningAreaDoors, but it uses its own Transaction, so it must be
            // called when no transaction is open. Failures return -1.
            try
            {

                Document doc = doors.Document;
                Element host = doors.Host;
                
                // Вычисление НЕТТО (площадь)
                double wallAreaNet = host.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
                

                Transaction tr = new Transaction(doc, "Вычисление площади проема");

                
                TransactionStatus status = tr.Start();
                try
                {
                    doc.Delete(doors.Id);
                }
                catch (Exception)
                {
                    tr.RollBack();


                    return -1;
                }

                doc.Regenerate();


                double gr = host.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                // Failure messages from deleting the door are cleared along with the rollback.
                FailureHandlingOptions ops = tr.GetFailureHandlingOptions();
                tr.SetFailureHandlingOptions(ops.SetClearAfterRollback(true));
                tr.RollBack();



                return gr - wallAreaNet;
            }
            catch (Exception)
            {
                return -1;
            }

        }
        #endregion

        //Поиск проемов для перекрытий
        public static List<ElementId> OpeningFloorCount(Element floor)
        {
            // Collects the ids of all Opening instances hosted by this floor by scanning every
            // Opening in the document on each call. The list can be empty; null is returned on an
            // exception.
            Document doc = floor.Document;

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> ope = collector.WhereElementIsNotElementType().OfClass(typeof(Opening)).ToElements();
            List<ElementId> retVal = new List<ElementId>();
            try
            {
                if (ope.Count != 0)
                {
                    foreach (Element op in ope)
                    {
                        // Openings with no host are skipped; the rest are matched by comparing
                        // host id with the floor's id.
                        if (op is Opening opening && opening.Host != null && opening.Host.Id == floor.Id)
                        {
                            retVal.Add(opening.Id);
                        }
                    }
                }

                return retVal;
            }
            catch (Exception)
            {
                return null;
            }


        }


    }
}
