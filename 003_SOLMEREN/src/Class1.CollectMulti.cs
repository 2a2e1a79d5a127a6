/*
 * Builds a newline-separated list of "name=value" quantity lines for one Revit element and one
 * layer thickness. The element's built-in category picks the set of lines: roofs, walls, floors,
 * ceilings and structural foundations, with a part cut from a single source element handled under
 * its host's category. Lengths are written in millimetres and areas and volumes in square and
 * cubic metres, converted from Revit's internal feet. Values the code derives itself, rather than
 * reads from a parameter, often carry an "&*" suffix unless the action is export. After the
 * category block come a density-based mass for the given layer, the element's IfcGuid and the text
 * returned by GetUserParameterFromFile, and the result is trimmed. An empty thickness hands the
 * work to CollectParametersForABC, and any other category shows a dialog and returns "-1".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VCRevitRibbonUtil;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Net.Mail;
using Autodesk.Revit.DB.Structure;
using System.Diagnostics;
using Autodesk.Revit.ApplicationServices;
using System.Windows;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// csl is the layer whose material supplies the extra mass line and may be null. LayerWidth
        /// is the layer thickness as text, treated as millimetres since it is divided by 1000 to
        /// turn square metres into cubic metres. st_param equal to "1" together with Action.copy
        /// enables the same opening and gross-area work as Action.set. act decides whether derived
        /// values get the "&amp;*" suffix.
        /// </summary>
        public static string CollectParametersForSOLMEREN_multy(ExternalCommandData cData, Element elem, CompoundStructureLayer csl,
            string LayerWidth, string st_param, Action act)
        {

            Stopwatch stopWatch = new Stopwatch();
            stopWatch = Stopwatch.StartNew();


            UIApplication uiapp = cData.Application;
            // The document is used for every id lookup below: the part's source element, wall
            // levels and the layer material with its structural asset.
            Document doc = uiapp.ActiveUIDocument.Document;
            // bi drives the branch choice and is replaced for parts below, while the later checks
            // on elem.Category still see the element's own category, so a part keeps its identity
            // inside the wall and ceiling branches.
            BuiltInCategory bi = SetABCMain.GetBuiltInCategory(elem.Category);
            string m_bic = bi.ToString();
            string value = string.Empty;
            int m_mss_index = -1;
            string m_LayerWidth = string.Empty;
            string m_mss = string.Empty;
            string m_name_par = string.Empty;
            // LEN_FEET converts feet to metres, SQUAREM is its square (square feet to square
            // metres) and CAPCITY_M its cube (cubic feet to cubic metres); feet to millimetres is
            // written inline as 304.8 or as LEN_FEET * 1000.
            const double LEN_FEET = 0.3048;
            const double SQUAREM = 0.09290304;
            const double CAPCITY_M = 0.028316846592000004;
            LayerWidth = Only_Digital(LayerWidth); //почему-то доставало временами передавать в этот метод с разделителем

            // Set only in the foundation branch when the perimeter is computed from two sides
            // instead of read, so that value can be marked with "&*".
            bool flagDlinaWidthProem = false;


            // LayerWidth has already passed through Only_Digital here, so a value that
            // Only_Digital reduces to empty also takes this path.
            if (string.IsNullOrEmpty(LayerWidth))
            {

                // The third argument is true and the result is returned as it is, so none of the
                // mass, IfcGuid or user-parameter lines added further down appear on this path.
                var st_ret = CollectParametersForABC(cData, elem, true, st_param, act); //сбор из стандартных свойств
                return st_ret;
            }
            else
            {
                // Every label below begins with "\n", so the text starts with a line break that
                // the final Trim removes; labels are usually appended even when their value stays
                // empty.
                StringBuilder param_new = new StringBuilder();
                // The full parameter set is searched by exact lower-cased definition name in the
                // roof, ceiling and foundation branches, so "площадь" never matches "площадь
                // брутто".
                ParameterSet ps = Get_All_Param_Elem(doc, elem, out m_name_par);
                // Only a part with exactly one source element is remapped to its host's category;
                // for example a part cut from a wall then runs through the wall branch. Parts with
                // several sources keep OST_Parts, reach the final else, show the dialog and return
                // "-1".
                if (bi == BuiltInCategory.OST_Parts)//умный заполнитель
                {
                    var part = elem as Part;
                    PartMaker partmaker = part.PartMaker;
                    var sourceids = part.GetSourceElementIds();
                    if (sourceids.Count == 1)
                    {
                        LinkElementId new_id = sourceids.First();
                        // HostElementId is resolved in the active document, and parent.Category
                        // decides the branch from here on.
                        ElementId id = new_id.HostElementId;
                        Element parent = doc.GetElement(id);
                        bi = SetABCMain.GetBuiltInCategory(parent.Category);
                    }
                }

                if (bi == BuiltInCategory.OST_Roofs)//крыши
                {

                    try
                    {
                        // Slope is read through Select_Parameter and written only when uslovie
                        // accepts it; otherwise the "Уклон=" label stays with an empty value. The
                        // same read, test, write-or-leave-blank pattern repeats throughout the
                        // method.
                        Parameter yklon = Select_Parameter(elem, "уклон");
                        param_new.Append("\nУклон=");
                        if (uslovie(yklon))
                        {
                            param_new.Append(Only_Digital(yklon.AsValueString()));
                        }

                        double d_area = 0;
                        // Both queries are lazy LINQ sequences, so each Count() and First() call
                        // below enumerates the parameter set again.
                        IEnumerable<Parameter> listing_Area = ps.Cast<Parameter>().
                            Where(p => p.Definition.Name.ToLower() == "площадь");
                        IEnumerable<Parameter> listing_AreaS = ps.Cast<Parameter>().
                            Where(p => p.Definition.Name.ToLower() == "площадь горизонтальной проекции");

                        param_new.Append("\nПлощадь горизонтальной проекции=");
                        // A stored horizontal projection area is used only when it exists and is
                        // nonzero; a zero value falls through to the bounding-box estimate.
                        if (listing_AreaS.Count() != 0 && !string.IsNullOrWhiteSpace(listing_AreaS.First().AsDouble().ToString()) && listing_AreaS.First().AsDouble() != 0)
                        {
                            // Square feet to square metres, rounded to six decimals; for example
                            // 107.64 ft² × 0.09290304 ≈ 10.000 m².
                            double AreaS = listing_AreaS.First().AsDouble() * SQUAREM;
                            AreaS = Math.Round(AreaS, 6);
                            param_new.Append(AreaS);
                        }
                        else//если расчетной ариф. формулой площадь задать нельзя, то расчет по координатам
                        {
                            // When no nonzero projection area is stored, the area is taken from
                            // the plan box in the active view, or the model's box where the view
                            // does not show the roof.
                            View view = doc.ActiveView;
                            BoundingBoxXYZ bb = elem.get_BoundingBox(view) ?? elem.get_BoundingBox(null);
                            XYZ max = bb.Max;
                            XYZ min = bb.Min;
                            // Plan width times depth of the box, in square feet, which for a
                            // sloped or irregular roof is the enclosing rectangle rather than the
                            // outline; for example 10 ft × 20 ft = 200 ft², and 200 × 0.3048² =
                            // 18.580608 m².
                            double ddd = Math.Abs((max.X - min.X) * (max.Y - min.Y));
                            double result = Math.Round(ddd * LEN_FEET * LEN_FEET, 6); ;
                            param_new.Append(result);
                        }

                        param_new.Append("\nПлощадь=");
                        // d_area must be set in this block because the volume line below
                        // multiplies it by the thickness.
                        if ((listing_Area.Count() != 0) && !string.IsNullOrWhiteSpace(listing_Area.First().AsDouble().ToString()) && listing_Area.First().AsDouble() != 0)
                        {
                            d_area = listing_Area.First().AsDouble() * SQUAREM;
                            d_area = Math.Round(d_area, 6);
                            param_new.Append(d_area);
                        }
                        else
                        {
                            // Falls back to Revit's computed host area; if that parameter is
                            // absent d_area stays 0, so "Площадь=0" is written and the volume
                            // comes out as 0.
                            if (elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) != null)
                                d_area = elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * Math.Pow(LEN_FEET, 2);
                            param_new.Append(Math.Round(d_area, 6));

                        }
                        double d_thickn = 0;


                        // d_thickn stays 0 unless Has_Only_Digital accepts LayerWidth, which makes
                        // the volume 0 as well.
                        if (Has_Only_Digital(LayerWidth)) d_thickn = Convert.ToDouble(LayerWidth);

                        param_new.Append("\nТолщина=" + Math.Round(d_thickn, 6));

                        // Volume is thickness in millimetres divided by 1000, times area in square
                        // metres; for example 200 mm and 10 m² give 0.2 × 10 = 2 m³.
                        param_new.Append("\nОбъем=" + Math.Round((d_thickn / 1000) * d_area, 6));

                        Parameter insert_quantity = Select_Parameter(elem, "количество");
                        param_new.Append("\nКоличество=");
                        if (uslovie(insert_quantity))
                        {
                            // AsValueString can return null for a text parameter, so AsString is
                            // tried next; with no usable quantity parameter the count defaults to
                            // "1".
                            param_new.Append(Only_Digital(insert_quantity.AsValueString() ?? insert_quantity.AsString()));
                        }
                        else param_new.Append("1");
                    }
                    catch (NullReferenceException)
                    {
                        // The exception is swallowed, so the lines appended before the failure
                        // stay in the result and the method continues to the mass, IfcGuid and
                        // user-parameter steps.
                        value += string.Empty;
                    }
                    catch (InvalidOperationException)
                    {
                        value += string.Empty;
                    }
                }

                else if (bi == BuiltInCategory.OST_Walls)//стены
                {
                    // This block catches every exception type, so a failure anywhere below cuts
                    // the wall lines short at that point without ending the method.
                    try
                    {

                        double area_bruto_all = 0;
                        double d_Length = 0;
                        double d_height = 0;
                        double d_lenOSnF = 0;
                        // The order of these names fixes the indexes read from Params just below;
                        // adding or moving a name requires moving the matching Params[i]
                        // assignment with it.
                        string[] FilterString = { "площадь", "площадь брутто", "объем брутто", "количество проемов",
    "площадь конструкций опалубки", "площадь конструкций опалубки нетто", "количество", "глубина котлована", "высота", "количество арматуры",
    "высота этажа", "зависимость снизу", "зависимость сверху", "длина", "масса арматуры", "масса",
    "площадь основания" ,"базовая зависимость" };
                        // Params[i] holds the parameter found for FilterString[i], and each entry
                        // is checked against null before use.
                        var Params = GetParametersList(FilterString, elem);
                        Parameter param_area = Params[0];
                        Parameter param_area_bruto = Params[1];
                        Parameter param_vol_bruto = Params[2];
                        Parameter param_count_proem = Params[3];
                        Parameter param_oposal_s = Params[4];
                        Parameter param_oposal_s_netto = Params[5];
                        Parameter param_quantity = Params[6];
                        Parameter param_glub_cotl = Params[7];
                        Parameter param_height = Params[8];
                        Parameter param_rebarquantity = Params[9];
                        Parameter param_heitfloor = Params[10];
                        Parameter param_low_zav = Params[11];
                        Parameter param_uper_zav = Params[12];
                        Parameter param_length = Params[13];
                        Parameter param_mass_rebar = Params[14];
                        Parameter param_mass = Params[15];
                        Parameter param_area_foundation = Params[16];
                        Parameter param_zavisemost = Params[17];

                        int cols_rebar = 0;

                        // The number of rebars hosted by the wall is used only to write the "1"
                        // placeholder for rebar mass on a copy.
                        var hostdata = RebarHostData.GetRebarHostData(elem);
                        if (hostdata != null) cols_rebar = hostdata.GetRebarsInHost().Count();

                        if (param_height != null)
                        {
                            // Height in feet to millimetres, two decimals; for example 10 ft ×
                            // 0.3048 × 1000 = 3048 mm.
                            d_height = Math.Round(param_height.AsDouble() * LEN_FEET * 1000, 2);
                        }
                        else
                        {
                            // Without a height parameter the Z extent of the aligned bounding box
                            // is used, converted at 304.8 mm per foot; without a box, DeltaZ is
                            // rounded to whole units.
                            Autodesk.Revit.DB.BoundingBoxXYZ wallbb = getAlignedBoundingBoxFromElement(elem);
                            if (wallbb != null)
                            {
                                d_height = Math.Round((wallbb.Max.Z - wallbb.Min.Z) * 304.8, 2);
                            }
                            else d_height = Math.Round(DeltaZ(elem), 0);
                        }
                        IList<CompoundStructureLayer> layers;
                        // Only multi-layer elements get this label. The width of each layer whose
                        // function is Structure is appended in millimetres one after another, with
                        // no separator between them.
                        if (SetABCMain.IsMultiLayers(doc, elem, out layers))//доработано для мультислоя со вскрытием материала
                        {
                            param_new.Append("\nТолщина базового слоя=");
                            foreach (CompoundStructureLayer Lay in layers)
                            {
                                if (Lay.Function == MaterialFunctionAssignment.Structure)
                                    param_new.Append(Math.Round(Lay.Width * 304.8, 6));
                            }

                        }

                        param_new.Append("\nКоличество арматуры=");
                        if (param_rebarquantity != null)
                        {
                            // Written as the raw double, with no unit conversion or rounding.
                            param_new.Append(param_rebarquantity.AsDouble());
                        }

                        param_new.Append("\nВысота этажа=");
                        if (param_heitfloor != null)
                        {
                            param_new.Append(Math.Round(param_heitfloor.AsDouble() * LEN_FEET * 1000, 2));
                        }
                        else
                        {
                            // d1 and d2 hold base and top level elevations in feet, and 0 stands
                            // for "not found".
                            double d1 = 0, d2 = 0;
                            // The "базовая зависимость" level takes precedence;
                            // WALL_BASE_CONSTRAINT is read only when that parameter does not exist
                            // at all.
                            if (param_zavisemost != null)
                            {
                                Level lev = doc.GetElement(param_zavisemost.AsElementId()) as Level;
                                if (lev != null)
                                {
                                    d1 = lev.Elevation;
                                }
                            }
                            else
                            {
                                Parameter level_ref = elem.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT);
                                if (level_ref != null)
                                {
                                    if (level_ref.AsElementId() != null)
                                        d1 = ((Level)doc.GetElement(level_ref.AsElementId())).Elevation;
                                }
                            }
                            // A base level at elevation 0 looks the same as no level found, so the
                            // "зависимость снизу" parameter is also tried in that case.
                            if (d1 == 0)
                            {
                                if (param_low_zav != null)
                                {
                                    Level lev = doc.GetElement(param_low_zav.AsElementId()) as Level;
                                    if (lev != null)
                                    {
                                        d1 = lev.Elevation;
                                    }
                                }
                            }

                            if (param_uper_zav != null)
                            {
                                Level leve = doc.GetElement(param_uper_zav.AsElementId()) as Level;
                                if (leve != null)
                                {
                                    d2 = leve.Elevation;
                                }
                            }
                            // Equal elevations, including both left at 0 when no levels are found,
                            // fall back to the wall height computed above.
                            if (d1 == d2)
                            {
                                param_new.Append(Math.Round(d_height, 6));
                            }
                            else
                            {
                                // Top minus base in feet; for example a base at 0 ft and a top at
                                // 10 ft give 10 × 304.8 = 3048 mm. If the top is not above the
                                // base, the wall height is written instead, or nothing when that
                                // height is 0.
                                d_lenOSnF = d2 - d1;
                                if (d_lenOSnF > 0)
                                {
                                    param_new.Append(Math.Round(d_lenOSnF * 304.8, 2));
                                }
                                else
                                    if (d_height != 0)
                                {
                                    param_new.Append(Math.Round(d_height, 0));
                                }
                            }
                        }

                        param_new.Append("\nВысота=");
                        // Height is written only when nonzero, rounded to whole millimetres.
                        if (d_height != 0)
                        {
                            param_new.Append(Math.Round(d_height, 0));
                        }

                        param_new.Append("\nДлина=");
                        if (param_length != null)
                        {
                            // d_lenOSnF is overwritten here with the wall length in millimetres,
                            // and the base-area calculation below reads it.
                            d_lenOSnF = Math.Round(param_length.AsDouble() * LEN_FEET * 1000, 6);
                            param_new.Append(d_lenOSnF);
                        }
                        else
                        {
                            if (elem.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH) != null)
                            {
                                d_lenOSnF = Math.Round(elem.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH).AsDouble() * LEN_FEET * 1000, 6);
                                param_new.Append(d_lenOSnF);
                            }
                        }
                        param_new.Append("\nМасса арматуры=");
                        if (param_mass_rebar != null)
                        {
                            // The stored rebar mass is scaled by 304.8 and rounded to six
                            // decimals.
                            param_new.Append(Math.Round(param_mass_rebar.AsDouble() * 304.8, 6));
                        }
                        else
                        {
                            // On a copy without a rebar-mass parameter, "1" is written when the
                            // wall hosts at least one rebar; otherwise the value stays empty.
                            if (act == Action.copy)//костыль для стен с арм
                                if (cols_rebar > 0) param_new.Append("1");
                        }
                        param_new.Append("\nМасса=");
                        if (param_mass != null)
                        {
                            // The stored mass is scaled by 1000; on a copy without a mass
                            // parameter GetMassFromDensity supplies the value instead.
                            param_new.Append(Math.Round(param_mass.AsDouble() * 1000, 6));
                        }
                        else
                        {
                            if (act == Action.copy)//костыль для стен с арм
                            {
                                double mass_rc = GetMassFromDensity(elem);
                                param_new.Append(Math.Round(mass_rc, 6));
                            }
                        }
                        param_new.Append("\nГлубина котлована=");
                        if (param_glub_cotl != null)
                        {
                            param_new.Append(Only_Digital(param_glub_cotl.AsValueString()));
                        }
                        // The thickness text is written exactly as received after Only_Digital.
                        param_new.Append("\nТолщина=" + LayerWidth);

                        param_new.Append("\nПлощадь основания=");
                        // d_layer, the numeric thickness in millimetres, also feeds the base area,
                        // the net volume and the gross volume below.
                        double d_layer = Convert.ToDouble(LayerWidth);
                        if (param_area_foundation != null)
                        {
                            param_new.Append(Math.Round(param_area_foundation.AsDouble() * SQUAREM, 6));
                        }
                        else if (d_lenOSnF != 0)
                        {
                            if (Has_Only_Digital(LayerWidth))
                            {
                                if (d_layer != 0)
                                {
                                    // Base area is thickness times length in millimetres divided
                                    // by 1,000,000 to give square metres; for example 250 mm ×
                                    // 6000 mm / 1e6 = 1.5 m², written as "1.5&*" unless exporting.
                                    if (act == Action.export) param_new.Append(Math.Round(d_layer * d_lenOSnF / (1000000), 6)); else param_new.Append(Math.Round(d_layer * d_lenOSnF / (1000000), 6) + "&*");
                                }
                            }
                        }
                        // esd is the computed host area in square metres; if the element has no
                        // such parameter the exception jumps to the catch below and the remaining
                        // wall lines are not written.
                        double esd = (elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * Math.Pow(LEN_FEET, 2));
                        double q = 0;
                        if (d_layer != 0)
                            q = esd * d_layer / 1000;

                        // bi may already say walls for a part remapped from its host, so the
                        // element's own category is checked again to separate a real part from a
                        // wall.
                        if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Parts)//для частей
                        {
                            param_new.Append("\nПлощадь брутто=");
                            if (param_area_bruto != null)
                            {
                                // area_bruto_all is kept because the opening-area line further
                                // down subtracts the net area from it.
                                area_bruto_all = Math.Round(param_area_bruto.AsDouble() * SQUAREM, 6);
                                param_new.Append(area_bruto_all);
                            }
                            param_new.Append("\nОбъем брутто=");
                            if (param_vol_bruto != null)
                            {
                                param_new.Append(Math.Round(param_vol_bruto.AsDouble() * CAPCITY_M, 6));
                            }
                            param_new.Append("\nКоличество проемов=");
                            if (param_count_proem != null)
                            {
                                param_new.Append(Only_Digital(param_count_proem.AsValueString()));
                            }
                            else if (elem is Wall)
                                if (act == Action.export) param_new.Append(((Wall)elem).FindInserts(true, true, true, true).Count());else param_new.Append(((Wall)elem).FindInserts(true, true, true, true).Count() + "&*");
                            // For a part, d_Length takes the stored area parameter; without a net
                            // formwork parameter, formwork is twice that area, one value per face.
                            if (param_area != null) d_Length = Math.Round(param_area.AsDouble() * SQUAREM, 6);
                            param_new.Append("\nПлощадь конструкций опалубки нетто=");
                            if (param_oposal_s_netto != null)
                            {
                                param_new.Append(Math.Round(param_oposal_s_netto.AsDouble() * SQUAREM, 6));
                            }
                            else if (param_area != null)
                            {
                                param_new.Append(2 * d_Length);
                            }
                            param_new.Append("\nПлощадь конструкций опалубки=");
                            if (param_oposal_s != null)
                            {
                                param_new.Append(Math.Round(param_oposal_s.AsDouble() * SQUAREM, 6));
                            }
                        }
                        else//для стен
                        {
                            Wall wall = elem as Wall;
                            double area_bruto = 0, area_oposal = 0;
                            int kol_opening = 0;
                            //стену копировать с проемами
                            param_new.Append("\nПлощадь брутто=");
                            if (wall != null)
                            {
                                // Gross area, formwork area and the opening count come from
                                // OpeningAreaFor_Multy_WallCopy only on set, or on copy with
                                // st_param "1". Otherwise area_bruto is set to 1 so the lines
                                // below that test for nonzero still get a value, while kol_opening
                                // stays 0.
                                if (act == Action.set || (act == Action.copy && st_param == "1"))
                                {
                                    OpeningAreaFor_Multy_WallCopy(wall, out area_bruto, out area_oposal, out kol_opening);
                                }
                                else area_bruto = 1;
                                if (area_bruto != 0)
                                {
                                    // area_bruto is converted with sqFootToSquareM and kept in
                                    // area_bruto_all for the opening-area comparison below.
                                    area_bruto_all = Math.Round(sqFootToSquareM(area_bruto), 6);
                                    param_new.Append(area_bruto_all);
                                }
                            }

                            param_new.Append("\nОбъем брутто=");
                            if (area_bruto != 0)
                                if (d_layer != 0)
                                {
                                    // Gross volume is gross area times thickness in metres; it is
                                    // written only when both factors are nonzero.
                                    double ee = sqFootToSquareM(area_bruto) * d_layer / 1000;
                                    param_new.Append(Math.Round(ee, 6));
                                }

                            param_new.Append("\nКоличество проемов=");
                            if (param_count_proem != null)
                            {
                                param_new.Append(Only_Digital(param_count_proem.AsValueString()));
                            }
                            else
                            {
                                // Without an openings parameter, the count from the opening
                                // calculation is used; it is 0 when that calculation was skipped.
                                if (act == Action.export) param_new.Append(kol_opening);else param_new.Append(kol_opening + "&*");
                            }
                            param_new.Append("\nПлощадь конструкций опалубки нетто=");
                            if (param_oposal_s_netto != null)
                            {
                                param_new.Append(Math.Round(param_oposal_s_netto.AsDouble() * SQUAREM, 6));
                            }
                            else if (param_area != null)
                            {
                                // Both faces of the net area, which for walls is the computed
                                // host area (d_Length takes it only further down).
                                param_new.Append(2 * Math.Round(esd, 6));
                            }
                            param_new.Append("\nПлощадь конструкций опалубки=");
                            if (param_oposal_s != null)
                            {
                                if (param_oposal_s.AsDouble() != 0)
                                    param_new.Append(Math.Round(param_oposal_s.AsDouble() * SQUAREM, 6));
                            }
                            else if (area_bruto != 0)
                            {
                                // With no formwork parameter, formwork equals twice the gross
                                // area, both faces of the wall including the openings.
                                param_new.Append(Math.Round(sqFootToSquareM(area_bruto) * 2, 6));
                            }


                            if (esd != 0)
                            {
                                // For walls the net area comes from the computed host area, and it
                                // stays 0 when that area is 0.
                                d_Length = Math.Round(esd, 6);
                            }
                        }
                        bool proemy = false;

                        param_new.Append("\nПлощадь проемов=");
                        if (d_Length != 0)
                            if (d_Length != 0 && area_bruto_all != 0)
                            {
                                // The difference must exceed 0.000001 so that rounding noise
                                // between two equal areas does not count as openings; for example
                                // 18 − 15 = 3 m² writes 3 and sets the flag. When either area is 0
                                // the value stays empty and "Нет" is written.
                                if (area_bruto_all - d_Length > 0.000001)
                                {
                                    proemy = true;
                                    param_new.Append(Math.Round(area_bruto_all - d_Length, 6));
                                }
                                else param_new.Append(0);
                            }
                        if (proemy) param_new.Append("\nНаличие проемов=Да"); else param_new.Append("\nНаличие проемов=Нет");

                        param_new.Append("\nПлощадь=");
                        if (param_area != null)
                        {
                            // The area parameter is only tested for existence; the value written
                            // is d_Length as set in the part or wall branch.
                            param_new.Append(d_Length);
                        }

                        param_new.Append("\nОбъем=");
                        // Volume is written only when nonzero, so a zero thickness or zero
                        // computed area leaves the label empty.
                        if (q != 0)
                        {
                            param_new.Append(Math.Round(q, 6));
                        }

                        param_new.Append("\nКоличество=");
                        if (param_quantity != null)
                        {
                            // The quantity parameter's display text passes through Only_Digital,
                            // with "1" as the default when the parameter is missing.
                            param_new.Append(Only_Digital(param_quantity.AsValueString()));
                        }
                        else param_new.Append("1");
                    }
                    catch (Exception)
                    {
                        // Any exception stops the wall lines at the point of failure and leaves
                        // the ones already appended.
                        value += string.Empty;
                    }
                }

                else if (bi == BuiltInCategory.OST_Floors)//перекрытия
                {
                    try
                    {
                        // Each floor quantity is looked up by name with Select_Parameter, accepted
                        // through uslovie and converted from feet to millimetres where it is a
                        // length.
                        Parameter insert_lenght = Select_Parameter(elem, "пролет");
                        param_new.Append("\nПролет=");
                        if (uslovie(insert_lenght))
                        {
                            param_new.Append(Only_Digital(insert_lenght.AsValueString()));
                        }

                        Parameter insert_longth = Select_Parameter(elem, "длина");
                        param_new.Append("\nДлина=");
                        if (uslovie(insert_longth))
                        {
                            param_new.Append(Math.Round(insert_longth.AsDouble() * LEN_FEET * 1000, 6));
                        }

                        Parameter insert_width = Select_Parameter(elem, "ширина");
                        param_new.Append("\nШирина=");
                        if (uslovie(insert_width))
                        {
                            param_new.Append(Math.Round(insert_width.AsDouble() * LEN_FEET * 1000, 6));
                        }

                        Parameter insert_perimeter = Select_Parameter(elem, "периметр");
                        param_new.Append("\nПериметр=");
                        if (uslovie(insert_perimeter))
                        {
                            param_new.Append(Math.Round(insert_perimeter.AsDouble() * LEN_FEET * 1000, 6));
                        }
                        else
                        {
                            // Without a perimeter parameter, the computed host perimeter is
                            // written in millimetres to three decimals, marked "&*" unless
                            // exporting, and skipped when 0.
                            Parameter calc_p = elem.get_Parameter(BuiltInParameter.HOST_PERIMETER_COMPUTED);
                            if (calc_p != null)
                                if (calc_p.AsDouble() != 0)
                                    if (act == Action.export) param_new.Append(Math.Round(calc_p.AsDouble() * 304.8, 3));
                                    else param_new.Append(Math.Round(calc_p.AsDouble() * 304.8, 3) + "&*");
                        }


                        Parameter insert_height = Select_Parameter(elem, "высота от опорной площадки");
                        param_new.Append("\nВысота от опорной площадки=");
                        if (uslovie(insert_height))
                        {
                            param_new.Append(Math.Round(insert_height.AsDouble() * LEN_FEET * 1000, 6));
                        }

                        // f is null when the element is not a Floor, for example a part remapped
                        // to floors, and then the formwork fallbacks below are skipped.
                        Floor f = elem as Floor;

                        Parameter insert_quantity = Select_Parameter(elem, "количество");
                        double d_length = 0;
                        // Despite its name, d_length holds the net area in square metres. It feeds
                        // the formwork fallback, the area line, the volume and the reduced
                        // thickness.
                        Parameter insert_length = Select_Parameter(elem, "площадь");
                        if (uslovie(insert_length))
                        {
                            d_length = insert_length.AsDouble() * SQUAREM;
                        }
                        param_new.Append("\nПлощадь конструкций опалубки=");
                        Parameter insert_length_opal = Select_Parameter(elem, "площадь конструкций опалубки");
                        double ooo = 0;
                        if (uslovie(insert_length_opal))
                        {
                            ooo = Math.Round(insert_length_opal.AsDouble() * SQUAREM, 6);
                        }
                        else if (f != null)
                            if (act == Action.set || (act == Action.copy && st_param == "1"))
                            {
                                // AreaBruttoForFloorCopy returns -1 when it has no result. The
                                // opening area from GetNumberOpeningCeilingFloor plus the net area
                                // is then used instead, and the opening count itself is ignored;
                                // for example 2.5 m² of openings and 20 m² net give 22.5 m².
                                ooo = AreaBruttoForFloorCopy(elem);
                                if (ooo == -1)
                                {
                                    double sq = 0;
                                    int ko = GetNumberOpeningCeilingFloor(elem, out sq);
                                    ooo = Math.Round(sq + d_length, 6);
                                }
                            }
                            else
                            {
                                // Outside set and copy with "1", the computed host area in square
                                // metres, rounded to three decimals, is used.
                                ooo = Math.Round(f.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * SQUAREM, 3);
                            }
                        if (ooo != 0) param_new.Append(ooo);


                        param_new.Append("\nПлощадь брутто=");
                        // The same value written for formwork is repeated as the gross area.
                        if (ooo != 0) param_new.Append(ooo);


                        param_new.Append("\nПлощадь=");
                        if (d_length != 0) param_new.Append(Math.Round(d_length, 6));


                        Parameter insert_arm = Select_Parameter(elem, "количество арматуры");
                        param_new.Append("\nКоличество арматуры=");
                        if (uslovie(insert_arm))
                        {
                            param_new.Append(insert_arm.AsDouble());
                        }



                        param_new.Append("\nКоличество=");
                        if (uslovie(insert_quantity))
                        {
                            param_new.Append(Only_Digital(insert_quantity.AsValueString()));
                        }
                        else
                        {
                            param_new.Append("1");
                        }

                        Parameter insert_masa_arm = Select_Parameter(elem, "масса арматуры");
                        param_new.Append("\nМасса арматуры=");
                        if (uslovie(insert_masa_arm))
                        {
                            param_new.Append(Math.Round(insert_masa_arm.AsDouble() * 304.8, 6));
                        }
                        else
                        {
                            if (act == Action.copy)
                            {

                                // On a copy without a rebar-mass parameter, a "1" placeholder is
                                // written.
                                param_new.Append("1");
                            }
                        }
                        param_new.Append("\nОбъем=");
                        double qqq = 0;
                        // Volume is net area times thickness in metres; for example 20 m² × 200 /
                        // 1000 = 4 m³.
                        qqq = d_length * Convert.ToDouble(LayerWidth) / 1000;
                        if (qqq != 0) param_new.Append(Math.Round(qqq, 6));

                        Parameter insert_thic = Select_Parameter(elem, "приведенная толщина");
                        param_new.Append("\nПриведенная толщина=");
                        if (uslovie(insert_thic))
                        {
                            param_new.Append(Math.Round(insert_thic.AsDouble() * 304.8, 2));
                        }
                        else
                        {
                            if (d_length != 0)
                                if (qqq != 0)
                                {
                                    // Reduced thickness is volume over area in millimetres; when
                                    // both come from the same area it returns the layer thickness,
                                    // for example 4 / 20 × 1000 = 200 mm.
                                    double sss = qqq / d_length;
                                    if (sss != 0)
                                    {
                                        param_new.Append(Math.Round(sss * 1000, 2));
                                    }
                                }
                        }
                        param_new.Append("\nТолщина=" + LayerWidth);
                    }
                    catch (NullReferenceException)
                    {
                        value += string.Empty;
                    }
                    catch (InvalidOperationException)
                    {
                        value += string.Empty;
                    }
                    catch (Autodesk.Revit.Exceptions.ArgumentException)
                    {
                        // Revit's own ArgumentException is caught here in addition to the two
                        // caught in the roof branch.
                        value += string.Empty;
                    }
                }

                else if (bi == BuiltInCategory.OST_Ceilings)//потолки
                {
                    try
                    {
                        Ceiling ceil = elem as Ceiling;
                        Parameter ot = Select_Parameter(elem, "количество отверстий");
                        param_new.Append("\nКоличество отверстий=");
                        if (uslovie(ot))
                        {
                            param_new.Append(Only_Digital(ot.AsValueString()));
                        }
                        else
                        {
                            double sq = 0;

                            // GetNumberOpeningCeilingFloor returns -1 when it cannot count; the
                            // label then stays empty, and the opening area it reports through sq
                            // is discarded.
                            int num_o = GetNumberOpeningCeilingFloor(elem, out sq);
                            if (num_o != -1)
                            {
                                param_new.Append(num_o);
                            }
                        }

                        Parameter insert_quantity = Select_Parameter(elem, "количество");
                        param_new.Append("\nКоличество=");
                        if (uslovie(insert_quantity))
                        {
                            param_new.Append((Only_Digital(insert_quantity.AsValueString())));
                        }
                        else
                        {
                            param_new.Append("1");
                        }

                        double d_Area = 0, dia = 0;

                        Parameter diameter = Select_Parameter(elem, "диаметр");
                        if (uslovie(diameter))
                        {
                            // Diameter in millimetres; when it is 0 the perimeter line is written
                            // instead.
                            dia = diameter.AsDouble() * LEN_FEET * 1000;
                        }

                        param_new.Append("\nДиаметр=");
                        if (dia != 0)
                        {
                            param_new.Append((dia).ToString());
                        }
                        else
                        {

                            // The perimeter label appears only when there is no diameter, so
                            // output for a round ceiling has no perimeter line at all.
                            Parameter insert_perimeter = Select_Parameter(elem, "периметр");
                            param_new.Append("\nПериметр=");
                            if (uslovie(insert_perimeter))
                            {
                                param_new.Append(Math.Round(insert_perimeter.AsDouble() * LEN_FEET * 1000, 0));
                            }

                        }

                        param_new.Append("\nТолщина=" + LayerWidth);

                        var psd = ps.Cast<Parameter>().
                                Where(p => p.Definition.Name.ToLower() == "масса");
                        param_new.Append("\nМасса=");
                        // The mass is written through GetValueMassa only when a parameter named
                        // exactly "масса" exists and is nonzero.
                        if (psd.Count() != 0 && !string.IsNullOrWhiteSpace(psd.First().AsDouble().ToString()) && psd.First().AsDouble() != 0)
                        {
                            param_new.Append(GetValueMassa(psd.First()));
                        }

                        Parameter ww = Select_Parameter(elem, "ширина");
                        param_new.Append("\nШирина=");
                        if (uslovie(ww))
                        {
                            param_new.Append(Math.Round(ww.AsDouble() * LEN_FEET * 1000, 3));
                        }

                        Parameter ll = Select_Parameter(elem, "длина");
                        param_new.Append("\nДлина=");
                        if (uslovie(ll))
                        {
                            // Length is converted to millimetres but not rounded, unlike the width
                            // above.
                            param_new.Append(ll.AsDouble() * LEN_FEET * 1000);
                        }



                        param_new.Append("\nПлощадь=");
                        // The element's own category is checked because bi may already have been
                        // remapped from a part to ceilings.
                        if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Parts)
                        {
                            Part parts = elem as Part;
                            Parameter partarea = Select_Parameter(parts, "площадь");
                            if (uslovie(partarea))
                                d_Area = partarea.AsDouble() * SQUAREM;
                            else
                            {
                                // Without an area parameter, the part's material area for its
                                // first material is converted from square feet to square metres; a
                                // part with no materials makes First throw
                                // InvalidOperationException, which the catch below absorbs.
                                d_Area = parts.GetMaterialArea(parts.GetMaterialIds(false).First(), false) * Math.Pow(LEN_FEET, 2);
                            }
                            param_new.Append(d_Area);
                        }
                        else
                        {
                            Parameter pa = Select_Parameter(elem, "площадь");
                            if (uslovie(pa))
                            {
                                d_Area = Math.Round(pa.AsDouble() * SQUAREM, 6);
                                param_new.Append(d_Area);
                            }
                        }

                        // Unlike most lines, the volume label is appended together with its value
                        // and only when the value is nonzero.
                        double x = (d_Area * Convert.ToDouble(LayerWidth)) / 1000;
                        if (x != 0) param_new.Append("\nОбъем=" + Math.Round(x, 6));
                    }
                    catch (NullReferenceException)
                    {
                        value += string.Empty;
                    }
                    catch (InvalidOperationException)
                    {
                        value += string.Empty;
                    }
                }

                else if (bi == BuiltInCategory.OST_StructuralFoundation)//фундамент
                {
                    try
                    {
                        Parameter insert_quantity = Select_Parameter(elem, "количество арматуры");
                        Parameter par_square = Select_Parameter(elem, "площадь");
                        Parameter param_glub_cotl = Select_Parameter(elem, "глубина котлована");
                        Parameter param_width = Select_Parameter(elem, "ширина");
                        Parameter param_height = Select_Parameter(elem, "высота подколонника");
                        Parameter param_height_floor = Select_Parameter(elem, "высота");
                        Parameter param_perimetr = Select_Parameter(elem, "периметр");
                        Parameter param_weight = Select_Parameter(elem, "масса арматуры");
                        Parameter param_weight1 = Select_Parameter(elem, "масса");
                        Parameter param_length = Select_Parameter(elem, "длина");
                        // Quantity is searched by exact name in the full parameter set, not
                        // through Select_Parameter.
                        var psd = ps.Cast<Parameter>().
                                Where(p => p.Definition.Name.ToLower() == "количество");
                        Parameter param_area_op = Select_Parameter(elem, "площадь конструкций опалубки");

                        param_new.Append("\nКоличество арматуры=");
                        if (uslovie(insert_quantity))
                        {
                            param_new.Append(insert_quantity.AsDouble());
                        }
                        double d_area = 0;

                        // Area comes from the parameter, or else from the computed host area
                        // converted from square feet to square metres.
                        if (uslovie(par_square))
                        {
                            d_area = par_square.AsDouble() * SQUAREM;
                        }
                        else if (elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED) != null)
                        {
                            d_area = elem.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble() * LEN_FEET * LEN_FEET;
                        }
                        Floor _floor = null;
                        // The type comparison is exact, so only a plain Floor counts as a slab
                        // foundation; for it the structural material index is also read from the
                        // type's compound structure.
                        if (elem.GetType() == typeof(Floor))//плита
                        {
                            _floor = elem as Floor;
                            m_mss_index = _floor.FloorType.GetCompoundStructure().StructuralMaterialIndex;
                        }

                        param_new.Append("\nГлубина котлована=");
                        if (uslovie(param_glub_cotl))
                        {
                            param_new.Append(Only_Digital(param_glub_cotl.AsValueString()));
                        }
                        param_new.Append("\nШирина=");
                        if (uslovie(param_width))
                        {
                            param_new.Append(Math.Round(param_width.AsDouble() * LEN_FEET * 1000, 6));
                        }
                        else if (_floor != null)
                            param_new.Append(Math.Round(_floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM).
                                                AsDouble() * LEN_FEET * 1000, 6));

                        param_new.Append("\nВысота подколонника=");
                        if (uslovie(param_height))
                        {
                            param_new.Append(param_height.AsDouble() * LEN_FEET * 1000);
                        }

                        param_new.Append("\nВысота=");
                        if (uslovie(param_height_floor))
                        {
                            param_new.Append(param_height_floor.AsDouble() * LEN_FEET * 1000);
                        }
                        else
                            param_new.Append(DeltaZ(elem));

                        param_new.Append("\nМасса арматуры=");
                        if (uslovie(param_weight))
                        {
                            param_new.Append(GetValueMassa(param_weight));
                        }
                        param_new.Append("\nМасса=");
                        if (uslovie(param_weight1))
                        {
                            param_new.Append(GetValueMassa(param_weight1));
                        }

                        param_new.Append("\nДлина=");
                        if (uslovie(param_length))
                        {
                            param_new.Append(param_length.AsDouble() * LEN_FEET * 1000);
                        }
                        else
                            if ((_floor != null) && (_floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) != null))
                            param_new.Append(_floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble() * LEN_FEET * 1000);


                        double d_perimetr = 0;

                        // The perimeter comes from the parameter, else from the slab's two
                        // thickness parameters taken as sides, else from the length and width
                        // parameters. For example sides of 2 ft and 3 ft give (2 + 3) × 0.3048 ×
                        // 2000 = 3048 mm.
                        if (uslovie(param_perimetr))
                        {
                            d_perimetr = param_perimetr.AsDouble() * LEN_FEET * 1000;
                        }
                        else if ((_floor != null) && (_floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM) != null) &&
                          (_floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) != null))
                        {
                            flagDlinaWidthProem = true;
                            d_perimetr = _floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM).AsDouble() * LEN_FEET * 2000
                                      + _floor.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM).AsDouble() * LEN_FEET * 2000;
                        }
                        else if (uslovie(param_length) && uslovie(param_width))
                        {
                            flagDlinaWidthProem = true;
                            d_perimetr = (param_length.AsDouble() + param_width.AsDouble()) * LEN_FEET * 2000;
                        }
                        param_new.Append("\nПериметр=");
                        // A perimeter read from the parameter is written plain; a derived one gets
                        // "&*" unless exporting, and a zero perimeter leaves the label empty.
                        if (d_perimetr != 0)
                            if (!flagDlinaWidthProem)
                                param_new.Append(Math.Round(d_perimetr, 6));
                            else
                                if (act == Action.export) param_new.Append(Math.Round(d_perimetr, 6));
                            else param_new.Append(Math.Round(d_perimetr, 6).ToString() + "&*");
                        // The flag is cleared right after use so it affects only this perimeter
                        // line.
                        flagDlinaWidthProem = false;
                        param_new.Append("\nОбъем=");
                        if (d_area != 0)
                        {
                            // Volume is area times thickness in metres, written only when the area
                            // is nonzero.
                            param_new.Append(Math.Round(d_area * Convert.ToDouble(LayerWidth) / 1000, 6).ToString());
                        }
                        param_new.Append("\nКоличество=");
                        if (psd.Count() != 0 && !string.IsNullOrWhiteSpace(psd.First().AsDouble().ToString()) && psd.First().AsDouble() != 0)
                        {
                            param_new.Append(Only_Digital(psd.First().AsValueString()));
                        }
                        else
                        {
                            param_new.Append("1");
                        }
                        param_new.Append("\nПлощадь конструкций опалубки=");
                        if (uslovie(param_area_op))
                        {
                            param_new.Append(param_area_op.AsDouble() * SQUAREM);
                        }
                        else param_new.Append((Convert.ToDouble(LayerWidth) * d_perimetr) / 1000000);

                        param_new.Append("\nПлощадь=");
                        if (d_area != 0)
                        {
                            // The area is written unrounded in square metres.
                            param_new.Append(d_area);
                        }

                    }
                    catch (NullReferenceException)
                    {
                        value += string.Empty;
                    }
                    catch (InvalidOperationException)
                    {
                        value += string.Empty;
                    }
                }
                else
                {

                    // Any other category, including a part with several source elements, ends
                    // here; the dialog title and message name the element's category.
                    TaskDialog mainDialog = new TaskDialog("Диалог");
                    mainDialog.TitleAutoPrefix = false;
                    mainDialog.Title = "Сметная система АВС";
                    mainDialog.AllowCancellation = true;

                    // Only set and export get a message; for any other action the dialog is shown
                    // without main content.
                    if (act == Action.set)
                    {
                        mainDialog.MainContent = "Невозможно назначить свойство категории<" + elem.Category.Name + ">";
                    }
                    else if (act == Action.export)
                    {
                        mainDialog.MainContent = "Невозможно обработать категорию<" + elem.Category.Name + ">";
                    }
                    TaskDialogResult tResult = mainDialog.Show();
                    // "-1" is returned once the dialog is closed, so the caller gets no quantity
                    // lines, IfcGuid or user parameters for this element.
                    return "-1";

                }

                #region подсчет массы

                // When a layer is given, its mass is computed from the density of the layer
                // material's structural asset, and any exception in the lookup chain simply leaves
                // the line out.
                if (csl != null)
                    try
                    {
                        Element elemMater = null; ElementId matId = csl.MaterialId;
                        elemMater = doc.GetElement(matId);
                        if (elemMater != null)
                        {
                            Material mat = elemMater as Material;
                            if (mat != null)
                            {
                                ElementId pId = mat.StructuralAssetId;
                                if (pId != null)
                                {
                                    elemMater = doc.GetElement(pId);
                                    if (elemMater != null)
                                    {
                                        PropertySetElement pse = elemMater as PropertySetElement;
                                        if (pse != null)
                                        {
                                            // Density is converted from per cubic foot to per
                                            // cubic metre; for example 70.79 / 0.0283168 ≈ 2500
                                            // kg/m³.
                                            double density = pse.GetStructuralAsset().Density / Math.Pow(LEN_FEET, 3);
                                            // The element's volume of this material is converted
                                            // from cubic feet to cubic metres. A zero volume
                                            // writes no mass line, while 1 m³ at 2500 kg/m³ gives
                                            // 2500.
                                            double ValueM3 = elem.GetMaterialVolume(matId) * Math.Pow(LEN_FEET, 3);
                                            if (ValueM3 != 0)
                                            {
                                                double val = Math.Round((density * ValueM3), 6);
                                                ValueM3 = Math.Round(ValueM3, 6);
                                                // This "Масса=" line is added after the category
                                                // block, so it can follow a mass line the branch has
                                                // already written.
                                                param_new.Append("\nМасса=");
                                                if (act == Action.export) param_new.Append(val); else param_new.Append(val + "&*");
                                                //така же формула для бетона масса=плотность*объем
                                            }
                                        }
                                    }
                                }


                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                #endregion
                string m_Unique = string.Empty;
                // The built-in IFC GUID parameter is preferred, with a parameter named "IfcGuid"
                // as the fallback; the line is added only for a nonempty value.
                Parameter iFcguid = elem.get_Parameter(BuiltInParameter.IFC_GUID);
                if (iFcguid == null) iFcguid = elem.LookupParameter("IfcGuid");
                if (iFcguid != null) m_Unique = iFcguid.AsString();
                if (!string.IsNullOrEmpty(m_Unique)) param_new.Append("\nIfcGuid=" + m_Unique);

                // GetUserParameterFromFile receives all the text built so far together with the
                // action, and its result is appended after everything else.
                var factor_par = GetUserParameterFromFile(elem, param_new.ToString(), act);


                param_new.Append(factor_par);

                value = param_new.ToString();
                // Trim removes the leading line break left by the first label; the value variable
                // itself is not part of what is returned.
                return param_new.ToString().Trim();
            }
        }
    }
}
