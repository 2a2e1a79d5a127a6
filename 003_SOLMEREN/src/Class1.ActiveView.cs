/*
 * Gathers elements or their ids from the active view or from the whole document. Each gather keeps
 * only elements whose category passes CategoriesABC and, in some variants, also passes checks such
 * as ExistWBS, ExistABC or CanBeHidden. Most variants then append AssemblyInstance elements
 * collected across the whole document. GetValueParameterFromRevitAlias returns a parameter value
 * as a '?'-prefixed string; it picks a ParametersFromRevit reader by category, by stairs type, by
 * layer structure and by the token between "*#" and the last '#' of the request.
 * Get_All_Param_Elem merges instance and type parameters into one set, and DeltaZ measures an
 * element's vertical span from tessellated solid edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Controls;
using Autodesk.Revit.DB.Architecture;
using System.Data;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Security.Cryptography;
using Autodesk.Revit.ApplicationServices;
using System.Reflection.PortableExecutable;
using Autodesk.Revit.Attributes;


namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Ids come from a collector scoped to the active view and must pass ExistWBS, have a
        /// category, and pass IsCategoryABC on that category's built-in value. Assemblies are then
        /// checked separately against the view. doc.ActiveView is read without a null check.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsActiveViewWithWBS(Document doc)
        {
            View currentView = doc.ActiveView;
            FilteredElementCollector fec = new FilteredElementCollector(doc, currentView.Id);
            // ExistWBS runs before the category null test, so it also sees elements that have no
            // category. IsCategoryABC is reached only with a non-null category because &&
            // short-circuits.
            List<ElementId> allelems = fec.ToElementIds().Where(e => ExistWBS(doc.GetElement(e)) && doc.GetElement(e).Category != null && CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category))).ToList();
            //Поиск семейств вложенных
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            // Assemblies are collected from the whole document, not from the view collector. Each
            // one is kept only if it is visible under the view's temporary hide/isolate mode and
            // passes ExistWBS.
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                if (currentView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id) && ExistWBS(e))
                    allelems.Add(e.Id);
            }
            return allelems;
        }
        /// <summary>
        /// Follows the same two-stage flow as the method above but returns Element objects. View
        /// elements need only a category that passes IsCategoryABC, and assemblies must pass
        /// ExistABC instead of ExistWBS.
        /// </summary>
        public static IEnumerable<Element> GetAllElementsActiveView(Document doc)
        {
            View currentView = doc.ActiveView;
            FilteredElementCollector fec = new FilteredElementCollector(doc, currentView.Id);
            List<Element> allelems = fec.ToElements().Where(e => e.Category != null && CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(e.Category))).ToList();
            //Поиск семейств вложенных
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                if (currentView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id) && ExistABC(e))
                    allelems.Add(e);
            }
            return allelems;
        }
        /// <summary>
        /// Unlike the sibling methods, this one passes the Category object itself to IsCategoryABC
        /// rather than its built-in value. Assemblies need only pass the temporary-view visibility
        /// test, with no ExistABC or ExistWBS check.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIDActiveView(Document doc)
        {
            View currentView = doc.ActiveView;
            FilteredElementCollector fec = new FilteredElementCollector(doc, currentView.Id);
            // doc.GetElement is called twice for each id, once for the null test and once for the
            // category check.
            List<ElementId> allelems = fec.ToElementIds().Where(e => doc.GetElement(e).Category != null && CategoriesABC.IsCategoryABC(doc.GetElement(e).Category)).ToList();
            //Поиск семейств вложенных
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                if (currentView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id))
                    allelems.Add(e.Id);
            }
            return allelems;
        }
        /// <summary>
        /// Adds CanBeHidden(currentView), so only elements that can be hidden in the active view
        /// are kept. Assemblies must also pass ExistABC.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIDActiveViewForPTM(Document doc)
        {
            View currentView = doc.ActiveView;
            FilteredElementCollector fec = new FilteredElementCollector(doc, currentView.Id);
            List<ElementId> allelems = fec.ToElementIds().Where(e => doc.GetElement(e).Category != null && CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category)) && doc.GetElement(e).CanBeHidden(currentView)).ToList();
            //Поиск семейств вложенных
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                if (currentView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id) && ExistABC(e))
                    allelems.Add(e.Id);
            }
            return allelems;
        }
        /// <summary>
        /// Although the active view is read, the collector here spans the whole document, skipping
        /// element types and view-specific elements. An id is kept when its category passes
        /// IsCategoryABC and ExistCOSTForCleaning returns true for the GUID below. No assemblies
        /// are appended.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIdViewWithCost(Document doc)
        {
            // The GUID is parsed on every call and passed on unchanged to ExistCOSTForCleaning.
            // Guid.Parse throws FormatException if the text is malformed.
            Guid sharedParameter_WBS = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
            View currentView = doc.ActiveView;
            Options op = new Options();
            List<ElementId> allelems = new List<ElementId>();
            //Все элементы в проекте
            var elems = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType().WhereElementIsViewIndependent()
                .ToElementIds().Where(e => doc.GetElement(e).Category != null &&
                CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category)) && ExistCOSTForCleaning(doc.GetElement(e), sharedParameter_WBS) == true);
            // ToList runs the deferred Where here, so the element lookups and checks all happen at
            // this point.
            allelems = elems.ToList();
            return allelems;
        }

        /// <summary>
        /// Collects from the whole document, like the cost variant, but filters with
        /// ExistWBSForCleaning. It then appends every AssemblyInstance in the document with no
        /// visibility or other check.
        /// </summary>
        public static IEnumerable<ElementId> GetAllElementsIdViewWithWBS(Document doc)
        {
            View currentView = doc.ActiveView;
            Options op = new Options();
            List<ElementId> allelems = new List<ElementId>();
            //Все элементы в проекте
            var elems = new FilteredElementCollector(doc)
                .WhereElementIsNotElementType().WhereElementIsViewIndependent()
                .ToElementIds().Where(e => doc.GetElement(e).Category != null &&
                CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category)) && ExistWBSForCleaning(doc.GetElement(e)) == true);
            allelems = elems.ToList();
            //Поиск семейств вложенных
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                allelems.Add(e.Id);
            }
            return allelems;
        }


        /// <summary>
        /// Despite the name, no view is consulted. The method keeps every non-type element in the
        /// document whose category passes IsCategoryABC, then appends every AssemblyInstance.
        /// </summary>
        public static IEnumerable<Element> GET_ALL_ELEMENTs_ViewPlan(Document doc)
        {
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            List<Element> allelems = fec.WhereElementIsNotElementType().ToElements().Where(e => e.Category != null &&
            CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(e.Category))).ToList();
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                allelems.Add(e);
            }
            return allelems;
        }

        /// <summary>
        /// The id counterpart of GET_ALL_ELEMENTs_ViewPlan, returned as a concrete List so callers
        /// can add to it.
        /// </summary>
        public static List<ElementId> GET_ALL_ELEMENTsID_ViewPlan(Document doc)
        {
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            List<ElementId> allelems = fec.WhereElementIsNotElementType().ToElementIds().Where(e => doc.GetElement(e).Category != null &&
            CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category))).ToList();
            ElementClassFilter fi = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            ICollection<Element> assemList = collector.WherePasses(fi).ToElements();
            foreach (Element e in assemList)
            {
                allelems.Add(e.Id);
            }
            return allelems;
        }

        /// <summary>
        /// Returns '?' followed by the value read for the request sub_str, or an empty string on
        /// failure, with Err carrying the message. inf is a '\n'-separated list that is split into
        /// infs before it reaches the readers. The category value -2003500 takes the stacked-member
        /// path. Other elements take a single-layer path (stairs or generic) or a multi-layer path,
        /// depending on IsMultiLayers.
        /// </summary>
        public static string GetValueParameterFromRevitAlias(ExternalCommandData cData, Element elm, string sub_str, out string Err, string inf)
        {

            UIApplication uiapp = cData.Application;
            Document doc = uiapp.ActiveUIDocument.Document;
            Err = string.Empty;
            string err_loc = string.Empty;
            BuiltInCategory material = SetABCMain.GetBuiltInCategory(elm.Category);
            // el_id starts as Const.idInvalid, and the multi-layer branch compares the reader's
            // output against this value to decide whether a material name exists.
            ElementId el_id = new ElementId(Const.idInvalid);
            bool isMulti = SetABCMain.IsMultiLayers(doc, elm, out IList<CompoundStructureLayer> CSL);
            string[] infs;
            // The category is compared by its integer value and the element is then cast to Wall.
            // If elm is not a Wall, w1 is null, GetStackedWallMemberIds throws, and the general
            // catch returns an empty string.
            if ((int)material == -2003500)
            {
                try
                {
                    char zap = '\n';
                    infs = inf.Split(zap);
                    string str = string.Empty, out_str = string.Empty, res = string.Empty;
                    Wall w1 = elm as Wall;
                    IList<ElementId> lid = w1.GetStackedWallMemberIds();
                    // Adding one turns the index of "*#" into the index of its '#', so 0 means not
                    // found. For "A*#213#": IndexOf gives 1, term is 2, term2 is 6, and str =
                    // Substring(3, 3) = "213".
                    int term = sub_str.IndexOf("*#") + 1;
                    int term2 = sub_str.LastIndexOf('#');
                    if (term != 0 && term2 != -1)
                    {
                        str = sub_str.Substring(term + 1, term2 - term - 1);
                    }
                    string val = Only_Digital(str);
                    // A val longer than three characters is taken as an element id.
                    // Convert.ToInt32 throws on overflow or non-numeric text, which lands in the
                    // general catch. The element is replaced by the one with that id.
                    if (val.Length > 3)
                    {
                        elm = doc.GetElement(new ElementId(Convert.ToInt32(val)));
                        out_str = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, infs, out Err);
                    }
                    else
                    {///в для случае если заходим внутрь сборки и её нет в ID
                        // A short val is read as a 1-based member index plus a remainder. For
                        // "213": i is 2, the second stacked member is chosen, def is "3", and
                        // "#213#" in the request becomes "#3#". An empty val, or one shorter than
                        // two characters, throws and lands in the general catch.
                        int i = Convert.ToInt32(val.First().ToString());
                            ///берём первую цифру в массиве элементов
                        ElementId curElId = lid.ElementAt(i-1);
                        string def = val.Remove(0,2);
                        string newval = sub_str.Replace("#"+val+ "#", "#" +def+ "#");

                        elm = doc.GetElement(curElId);
                        out_str = ParametersFromRevit.Get_Value_Parameter_From_Revit_StackedWall(cData, elm, newval, "1", out Err, out el_id);

                    }

                    // res starts empty, so this path returns a lone "?" even when the reader gave
                    // nothing, unlike the generic path below.
                    res += '?' + out_str;
                    // The member reader's error stays in Err.
                    Err += err_loc;
                    return res;


                }
                catch (IndexOutOfRangeException e)
                {
                    // elm may already have been replaced by the id-selected element or the stacked
                    // member. The message therefore names that element, not the one passed in.
                    Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
                catch (Exception e)
                {

                    Err = "\r\nОшибка выгрузки" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
            }
            else if (!isMulti)
            {
                char zap = '\n';
                infs = inf.Split(zap);
                // The exact type comparison means only Stairs itself matches, not a derived type.
                if (elm.GetType() == typeof(Stairs))
                {
                    try
                    {
                        string mat_name = string.Empty, par_per = string.Empty, str = string.Empty, ret = string.Empty;
                        // Here term is the raw index of "*#", so term + 2 reaches the same text
                        // that the other branches extract with their +1 offsets.
                        int term = sub_str.IndexOf("*#");
                        int term2 = sub_str.LastIndexOf('#');
                        if (term != -1 && term2 != -1)
                        {
                            par_per = sub_str.Substring(term + 2, term2 - term - 2);
                        }
                        else
                        {
                            // Without a token, par_per stays empty and the generic reader's value
                            // is prefixed. The stairs reader below still runs, so the result can
                            // hold two '?' segments.
                            ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, infs, out Err);
                            str += '?' + ret;
                        }
                        // A non-empty material name is appended after '$', giving the form
                        // "?value$material".
                        ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Stairs(cData, elm, sub_str, par_per, out Err, out mat_name);
                        if (!string.IsNullOrEmpty(mat_name))
                            str += '?' + ret + '$' + mat_name;
                        else
                            str += '?' + ret;
                        // err_loc is still empty on this path, so any text the readers wrote into
                        // Err is replaced by an empty string before returning.
                        Err = err_loc;
                        return str;
                    }
                    catch (IndexOutOfRangeException e)
                    {
                        Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                    catch (Exception e)
                    {
                        Err = "\r\nОшибка выгрузки" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                }
                else
                {
                    try
                    {
                        // Err keeps whatever the reader wrote. An empty value returns an empty
                        // string with no '?' prefix.
                        string ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, infs, out Err);

                        return (!string.IsNullOrEmpty(ret)
                            ? '?' + ret
                            : string.Empty);

                    }
                    catch (IndexOutOfRangeException e)
                    {
                        Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                    catch (Exception e)
                    {
                        Err = "\r\nОшибка выгрузки " + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                        return string.Empty;
                    }
                }
            }
            else
            {
                // The token is extracted as in the stacked path, and its content chooses the
                // reader. A token containing '.' selects the generic reader, one containing '!'
                // selects the paint reader, an empty token or one longer than two characters
                // selects the generic reader, and a one- or two-character token selects the
                // per-layer reader.
                try
                {
                    string ret = string.Empty, par_per = string.Empty, str = string.Empty;
                    int term = sub_str.IndexOf("*#") + 1;
                    int term2 = sub_str.LastIndexOf('#');
                    if (term != 0 && term2 != -1)
                        par_per = sub_str.Substring(term + 1, term2 - term - 1);

                    if (par_per.Contains('.'))
                    {
                        char zap = '\n';
                        infs = inf.Split(zap);
                        ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, infs, out Err);
                        if (!string.IsNullOrEmpty(ret))
                            str += '?' + ret;
                        else return string.Empty;
                    }
                    else if (par_per.Contains('!'))
                    {
                        // The paint reader writes its error into err_loc, which is copied into Err
                        // at the end of the try block.
                        ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Paint(elm, sub_str, par_per, out err_loc);
                        str += '?' + ret;
                    }
                    else if (par_per == string.Empty || par_per.Length > 2) //Нет второго параметра с номером 
                    {
                        // For roofs, the parameter list is rebuilt with CollectParametersForABC
                        // for export before splitting. Other categories use the caller's inf as
                        // given.
                        if (material == BuiltInCategory.OST_Roofs)
                            inf = CollectParametersForABC(cData, elm, true, "1", Action.export);
                        char zap = '\n';
                        infs = inf.Split(zap);
                        ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elm, sub_str, infs, out Err);
                        if (!string.IsNullOrEmpty(ret))
                            str += '?' + ret;
                        else return string.Empty;

                    }
                    else
                    {
                        // This reader receives inf unsplit and reports the chosen id through
                        // el_id. If that is still Const.idInvalid, the text "Не назначено" is
                        // appended instead of an element name, in the form "?value$name".
                        ret = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Multi(cData, elm, sub_str, out err_loc, out el_id, inf);
                        string Name_mat = string.Empty;
                        if (el_id == new ElementId(Const.idInvalid))
                            Name_mat = ("Не назначено");
                        else
                            Name_mat = doc.GetElement(el_id).Name;
                        str += '?' + ret + '$' + Name_mat;
                    }
                    // This overwrites Err, so on the '.' path and the long-token path, text the
                    // generic reader put in Err is replaced by err_loc, which those paths leave
                    // empty.
                    Err = err_loc;
                    return str;
                }
                catch (IndexOutOfRangeException e)
                {
                    Err = "\r\nВыход за границы массива" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
                catch (Exception e)
                {
                    Err = "\r\nОшибка выгрузки" + Show_Name_Family_Full(elm) + " ID=" + elm.Id + "      " + sub_str;
                    return string.Empty;
                }
            }
        }






        /// <summary>
        /// Copies the instance parameters, then the type parameters, into a new ParameterSet. An
        /// exception from Insert skips only that parameter. info is always returned empty.
        /// </summary>
        public static ParameterSet Get_All_Param_Elem(Document doc, Element elem, out string info)
        {
            ParameterSet result = new ParameterSet();
            ParameterSet pp2 = elem.Parameters;
            foreach (Parameter p2 in pp2)
            {
                try
                {
                    result.Insert(p2);
                }
                catch (Exception)
                {
                }
            }
            // "-1" is the text of an invalid ElementId, so elements without a type contribute only
            // instance parameters.
            if (elem.GetTypeId().ToString() != "-1")

            {
                Element type_elem = doc.GetElement(elem.GetTypeId());
                ParameterSet ptype = type_elem.Parameters;
                foreach (Parameter p3 in ptype)
                {
                    try
                    {
                        result.Insert(p3);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            info = string.Empty;
            return result;
        }
        /// <summary>
        /// Определение высоты элемента
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static double DeltaZ(Element elem)
        {
            Document fdoc = elem.Document;
            Autodesk.Revit.ApplicationServices.Application application = fdoc.Application;
            Options op = application.Create.NewGeometryOptions();
            if (op != null)
            {
                op.ComputeReferences = true;
            }
            double deltaZ = 0;
            double deltaY = 0;
            double deltaX = 0;

            // Geometry is read with a default Options instance, so the op configured above is not
            // the one used.
            Options opt = new Options();
            GeometryElement geoms = elem.get_Geometry(opt);

            // The points of every solid are gathered, so the height is the whole element's.
            List<double> zValues = new List<double>();
            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();
            // First pass: only Solids at the top level are measured. After each solid, the spans
            // are recomputed over every point collected so far. For example, edge points at Z = 0
            // ft and Z = 10 ft give deltaZ = 10 × 304.8 = 3048.
            foreach (GeometryObject geom in geoms)
            {
                Solid gSolid = geom as Solid;                       //Trying to get the geometry of a solid
                if (null != gSolid)                                 //If we successfully received
                {

                    foreach (Edge f in gSolid.Edges)                //Getting all types of edges on our shape
                    {
                        IList<XYZ> na = f.Tessellate();             //Getting to the edges of the coordinates of the nodes
                        foreach (XYZ b in na)
                        {
                            zValues.Add(b.Z);
                            yValues.Add(b.Y);
                            xValues.Add(b.X);

                        }
                    }
                    if (zValues.Count != 0)
                    {
                        // Revit's internal length unit is the foot, so multiplying by 304.8
                        // converts the span to millimetres.
                        deltaZ = Math.Abs(zValues.Max() - zValues.Min()) * 304.8;
                    }
                    if (xValues.Count != 0)
                    {
                        deltaX = Math.Abs(xValues.Max() - xValues.Min()) * 304.8;
                    }
                    if (yValues.Count != 0)
                    {
                        deltaY = Math.Abs(yValues.Max() - yValues.Min()) * 304.8; //304.8
                    }
                    else if (zValues.Count == 0)
                    {
                        continue;
                    }

                }
                else if (null == gSolid)
                {
                    continue;
                }
            }


            // A zero height means the top level held no solids, or only flat ones. The second pass
            // then descends into each GeometryInstance's SymbolGeometry. The point lists are not
            // cleared, so any first-pass points stay in the pool.
            if (deltaZ == 0)
            {
                foreach (GeometryObject geom in geoms)
                {
                    GeometryInstance gSolidd = geom as GeometryInstance;
                    if (null != gSolidd)
                    {
                        foreach (GeometryObject geomthis in gSolidd.SymbolGeometry)
                        {
                            Solid gSolidss = geomthis as Solid;
                            if (gSolidss == null)
                            {
                                continue;
                            }
                            else
                            if (null != gSolidss)                                 //If we successfully received
                            {

                                foreach (Edge f in gSolidss.Edges)                //Getting all types of edges on our shape
                                {
                                    IList<XYZ> na = f.Tessellate();             //Getting to the edges of the coordinates of the nodes
                                    foreach (XYZ b in na)
                                    {
                                        zValues.Add(b.Z);
                                        yValues.Add(b.Y);
                                        xValues.Add(b.X);

                                    }
                                }
                                if (zValues.Count != 0)
                                {
                                    deltaZ = Math.Abs(zValues.Max() - zValues.Min()) * 304.8;
                                }
                                if (xValues.Count != 0)
                                {
                                    deltaX = Math.Abs(xValues.Max() - xValues.Min()) * 304.8;
                                }
                                if (yValues.Count != 0)
                                {
                                    deltaY = Math.Abs(yValues.Max() - yValues.Min()) * 304.8; //304.8
                                }
                                else if (zValues.Count == 0)
                                {
                                    continue;
                                }

                            }
                            else if (null == gSolidss)
                            {
                                continue;
                            }
                        }
                    }
                }
            }


            // The result is in millimetres, and it is 0 when neither pass found any solid edges.
            return deltaZ;
        }
    }





}
