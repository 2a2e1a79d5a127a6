/*
 * Static helpers on Class1 that read values from Revit elements: they find a parameter by name on
 * the instance and then on its type, turn parameters into text, and measure element geometry. Name
 * lookups compare lower-cased definition names. When several parameters share a name, they prefer
 * parameters backed by a ParameterElement, and they fall back to the element's type when the
 * instance gives nothing. GetValueParameterForCompare hands each candidate to GetValParam, which
 * chooses between display text, raw string and a numeric fallback. Geometry helpers walk the
 * element's top-level solids and, when those give zero, the solids inside its GeometryInstance
 * objects, converting feet to metres with 0.3048. Other helpers build a bounding box aligned with
 * a location curve, parse "key=value" lines, test categories and view membership, and collect
 * document categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;


namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Looks up parameters named "площадь" on the element, then on its type, and returns the
        /// first one judged to carry a value, or null. The instance pass runs to the end before the
        /// type is consulted, so an accepted instance parameter always wins over a type parameter.
        /// </summary>
        public static Parameter SelectParameterAreaFraming(Element elem)
        {
            Document _doc = elem.Document;
            ParameterSet Pars = elem.Parameters;


            // The query is lazy, so Count() and First() below each enumerate the parameter set
            // again; names are compared after ToLower, so "Площадь" also matches.
            IEnumerable<Parameter> parsArea = from Parameter p in Pars
                                              where p.Definition.Name.ToLower().Equals("площадь")
                                              select p;

            var length = parsArea.Count();

            // A single match is tested only on its text. For example, a display string of "0"
            // rejects it, while a null display string with AsString "12,5" accepts it, because
            // value ?? value2 falls back to the raw string. A rejected single match drops through
            // to the type lookup below.
            if (length == 1)
            {
                var e = parsArea.First();

                // Пропустить параметр BuiltInParameter.HOST_AREA_COMPUTED
                if (e.Id.Value != (long)BuiltInParameter.HOST_AREA_COMPUTED)
                {
                    var value = e.AsValueString();
                    var value2 = e.AsString();
                    if (!(string.IsNullOrEmpty(value ?? value2) || ((value ?? value2) == "0")))
                        return e;
                }
            }
            else if (length > 1)
            {

                // The first pass over duplicates keeps only parameters whose Id resolves to a
                // ParameterElement in the document, that is, project or shared parameters. Among
                // those, the first one with a nonzero double or an empty display string is
                // returned.
                foreach (Parameter e in parsArea) // фильтрация по НЕ Уникальным пар-рам
                {
                    if (_doc.GetElement(e.Id) is ParameterElement pElement)
                    {
                        if (e.HasValue && ((e.AsDouble() != 0) || (string.IsNullOrEmpty(e.AsValueString()))))
                            return e;
                    }
                }

                // The second pass accepts any duplicate that has a value, other than
                // HOST_AREA_COMPUTED, without checking whether that value is zero.
                IEnumerable<Parameter> new_parameters = parsArea.Cast<Parameter>().Where(p => p.HasValue);

                foreach (Parameter e in new_parameters)
                {
                    if (e != null)
                        if (e.Id.Value != (long)BuiltInParameter.HOST_AREA_COMPUTED)
                            return e;
                }
            }

            // ElementId(Const.idInvalid) means the element has no type, so the type lookup is skipped.
            ElementId TypeId = elem.GetTypeId(); //получить тип семейства

            if (TypeId != new ElementId(Const.idInvalid))
            {
                Element TypeElem = _doc.GetElement(TypeId);
                ParameterSet PTE = TypeElem.Parameters;

                IEnumerable<Parameter> parsArea2 = from Parameter p1 in PTE
                                                   where p1.Definition.Name.ToLower() == "площадь"
                                                   select p1;

                // Type parameters get the same single-match test as the instance. For several
                // matches there is no ParameterElement preference, only HasValue, the
                // nonzero-or-empty test and the HOST_AREA_COMPUTED exclusion, taken in enumeration
                // order.
                if (parsArea2.Count() == 1)
                {
                    Parameter e = parsArea2.First();

                    // Пропустить параметр BuiltInParameter.HOST_AREA_COMPUTED
                    if (e.Id.Value != (long)BuiltInParameter.HOST_AREA_COMPUTED)
                    {
                        var value = e.AsValueString();
                        var value2 = e.AsString();
                        if (!(string.IsNullOrEmpty(value ?? value2) || ((value ?? value2) == "0")))
                            return e;
                    }
                }
                else if (parsArea2.Count() > 1)
                {
                    foreach (Parameter e in parsArea2) // фильтрация по НЕ Уникальным пар-рам
                    {
                        if (e != null)
                        {
                            if (e.HasValue && ((e.AsDouble() != 0) || (string.IsNullOrEmpty(e.AsValueString()))))
                            {
                                if (e.Id.Value != (long)BuiltInParameter.HOST_AREA_COMPUTED)
                                    return e;
                            }
                        }
                    }
                }
            }

            // Reached when neither the instance nor the type yields an accepted parameter,
            // including when neither has a parameter with that name.
            return null;
        }



        /// <summary>
        /// Returns a built-in parameter's value as text, or "0" when the element lacks the
        /// parameter. Only ElementId, String and None storage can yield text other than "0"; an
        /// ElementId gives the id's string form.
        /// </summary>
        public static string GetValueFromBuiltinParameter18(Element elem, BuiltInParameter bParam) // для 18-го Ревита
        {
            Parameter param = elem.get_Parameter(bParam);
            if (param != null)
            {
                StorageType st = param.StorageType;

                if (st == StorageType.Double)
                {
                    double d = param.AsDouble();
                }

                if (st == StorageType.Integer)
                {
                    int i = param.AsInteger();
                }

                if (st == StorageType.ElementId)
                {
                    ElementId id = new ElementId(Const.idInvalid);
                    id = param.AsElementId();
                    return id.ToString();
                }

                if (st == StorageType.String)
                {
                    string s = param.AsValueString();
                    // An empty display string is returned as it is; only null or "0" moves on to
                    // AsString, and a null raw string ends in "0".
                    if (s != null && s != "0") return s;

                    s = param.AsString();
                    if (s != null) return s;
                    return "0";
                }

                if (st == StorageType.None)
                {
                    var value = param.AsValueString();
                    if (value != null && value != "0") return value;
                }
            }
            return "0";
        }

        /// <summary>
        /// Follows the same steps and gives the same results as GetValueFromBuiltinParameter18: the
        /// id's string form for ElementId storage, display text, then raw text, then "0" for
        /// strings, and "0" when the parameter is missing.
        /// </summary>
        public static string GetValueFromBuiltinParameter(Element elem, BuiltInParameter bParam)
        {
            Parameter param = elem.get_Parameter(bParam);
            if (param != null)
            {
                StorageType st = param.StorageType;

                if (st == StorageType.Double)
                {
                    double d = param.AsDouble();
                }

                if (st == StorageType.Integer)
                {
                    int i = param.AsInteger();
                }

                if (st == StorageType.ElementId)
                {
                    ElementId id = new ElementId(Const.idInvalid);
                    id = param.AsElementId();
                    return id.ToString();
                }

                if (st == StorageType.String)
                {
                    string s = param.AsValueString();
                    if (s != null && s != "0") return s;

                    s = param.AsString();
                    if (s != null) return s;
                    return "0";
                }

                if (st == StorageType.None)
                {
                    var value = param.AsValueString();
                    if (value != null && value != "0") return value;
                }
            }
            return "0";
        }

        /// <summary>
        /// Finds a parameter by name (case-insensitive) and returns its value as text through
        /// GetValParam, looking at the instance first and then at its type; it returns null when
        /// neither has a usable match. A null NameParameter fails in ToLower when the query is
        /// first enumerated by Count().
        /// </summary>
        public static string GetValueParameterForCompare(Element elem, string NameParameter)
        {
            Document _doc = elem.Document;
            ParameterSet Pars = elem.Parameters;
            IEnumerable<Parameter> result = from Parameter p in Pars
                                                where p.Definition.Name.ToLower().Equals(NameParameter.ToLower())
                                                select p;

            var length = result.Count();

            // A single instance match returns at once, even when GetValParam gives an empty
            // string, so the type is not consulted in that case.
            if (length == 1)
            {
                Parameter p = result.First();
                var val = GetValParam(p);
                return val;
            }
            else
            {
                if (length > 1)
                {
                    // GetValParam never returns null for a non-null parameter, so the first
                    // duplicate backed by a ParameterElement decides the result. The HasValue pass
                    // below runs only when no duplicate is backed that way.
                    foreach (Parameter p in result) // фильтрация по НЕ Уникальным параметрам
                    {
                        if (_doc.GetElement(p.Id) is ParameterElement pElement)
                        {
                            var val = GetValParam(p);
                            if (val != null)
                                return val;
                        }
                    }

                    IEnumerable<Parameter> new_parameters = result.Cast<Parameter>()
                        .Where(p => p.HasValue);

                    foreach (var p in new_parameters)
                    {
                        if (p != null)
                        {
                            var val = GetValParam(p);
                            if (val != null)
                                return val;
                        }
                    }
                }

                // Reached when the element has no parameter with that name, or has several of
                // which none is backed by a ParameterElement or has a value.
                ElementId TypeId = elem.GetTypeId(); //получить тип семейства
                if (TypeId != new ElementId(Const.idInvalid))
                {
                    Element TypeElem = _doc.GetElement(TypeId);
                    ParameterSet PTE = TypeElem.Parameters;
                    IEnumerable<Parameter> _result2 = from Parameter p in PTE
                                                        where p.Definition.Name.ToLower() == NameParameter?.ToLower()
                                                        select p;


                    // On the type, a single match or the first non-null one of several is
                    // returned; the null checks on val pass whenever a parameter was found.
                    if (_result2.Count() == 1)
                    {
                        Parameter p = _result2.First();
                        var val = GetValParam(p);
                        if (val != null)
                            return val;
                    }
                    else if (_result2.Count() > 1)
                    {
                        foreach (Parameter p in _result2) // фильтрация по НЕ Уникальным пар-рам
                        {
                            if (p != null)
                            {
                                var val = GetValParam(p);
                                if (val != null)
                                    return val;
                            }
                        }
                    }
                }

                return null;
            }
        }

        //Выберите значение параметра
        public static string GetValParam(Parameter p)
        {
            // Turns a parameter into text in order of preference: display string, raw string, then
            // for Double or Integer storage the text of FootToMetres(p), otherwise an empty
            // string. It returns null only for a null parameter. Whitespace-only strings count as
            // blank, so a string parameter with display "" and raw " " gives String.Empty.
            if (p != null)
            {
                var value = p.AsValueString();

                if (!String.IsNullOrEmpty(value) && !String.IsNullOrWhiteSpace(value))
                {
                    return value;
                }
                else
                {
                    var value2 = p.AsString();

                    if (!String.IsNullOrEmpty(value2) && !String.IsNullOrWhiteSpace(value2))
                    {
                        return value2;
                    }
                    else
                    {
                        if (p.StorageType == StorageType.Double || p.StorageType == StorageType.Integer)
                        {
                            var value3 = p.AsDouble();

                            // ToString() without a format uses the current culture, so the decimal
                            // separator depends on the machine's settings.
                            return FootToMetres(p).ToString();
                        }
                        else
                            return String.Empty;
                    }
                }
            }
            else
                return null;
        }
        



        /// <summary>
        /// Builds a bounding box aligned with a line-based element, using a local frame with its
        /// origin at the curve start, X along the curve's horizontal direction and Z up. It returns
        /// null for elements without a bound LocationCurve or without geometry, and when the frame
        /// fails the conformal or orientation check.
        /// </summary>
        public static BoundingBoxXYZ getAlignedBoundingBoxFromElement(Element elem)
        {
            LocationCurve lc = elem.Location as LocationCurve;
            if (lc != null && lc.Curve.IsBound)
            {
                Options opt = new Options();
                GeometryElement gElem = elem.get_Geometry(opt);
                if (gElem != null)
                {
                    XYZ p1 = lc.Curve.GetEndPoint(0);
                    XYZ p2 = lc.Curve.GetEndPoint(1);
                    // Dropping the end point to the start's height keeps X horizontal. For
                    // example, a curve from (0,0,0) to (10,10,5) gives BasisX (0.707,0.707,0),
                    // BasisY = Z × X = (-0.707,0.707,0) and BasisZ = X × Y = (0,0,1).
                    p2 = new XYZ(p2.X, p2.Y, p1.Z);

                    XYZ vector = p2 - p1;
                    XYZ hDirection = XYZ.BasisZ;
                    Transform trans = Transform.Identity;
                    trans.Origin = p1;
                    trans.BasisX = vector.Normalize();
                    trans.BasisY = hDirection.CrossProduct(trans.BasisX).Normalize();
                    trans.BasisZ = trans.BasisX.CrossProduct(trans.BasisY).Normalize();

                    // The frame must be orthonormal and right-handed so that its inverse carries
                    // geometry into element coordinates without distortion.
                    if (!trans.IsConformal || trans.Determinant < 0)
                    {
                        return null;
                    }
                    else
                    {
                        Transform elementToModelTransform = trans;
                        Transform modelToElementTransform = elementToModelTransform.Inverse;
                        // The geometry is moved into the element frame, so an axis-aligned box
                        // there follows the element's direction.
                        GeometryElement orientedGElem = gElem.GetTransformed(modelToElementTransform);
                        BoundingBoxXYZ bbox = orientedGElem.GetBoundingBox();
                        // Max.X below Min.X marks a box with no extent. The fallback collects the
                        // tessellated edge points of the top-level solids, maps them into the
                        // element frame and takes per-axis minima and maxima, returning null when
                        // there are no points.
                        if (bbox.Max.X < bbox.Min.X)
                        {
                            List<XYZ> vertices = new List<XYZ>();
                            foreach (Solid solid in gElem.OfType<Solid>())
                            {
                                foreach (Edge edge in solid.Edges)
                                    vertices.AddRange(edge.Tessellate());
                            }
                            bbox = new BoundingBoxXYZ();
                            vertices = vertices
                                      .Select(pnt => modelToElementTransform.OfPoint(pnt))
                                      .ToList();
                            if (vertices.Any())
                            {
                                bbox = new BoundingBoxXYZ();
                                bbox.Max = new XYZ(vertices.Max(pt => pt.X), vertices.Max(pt => pt.Y), vertices.Max(pt => pt.Z));
                                bbox.Min = new XYZ(vertices.Min(pt => pt.X), vertices.Min(pt => pt.Y), vertices.Min(pt => pt.Z));
                            }
                            else
                                return null;
                        }
                        // Prepending trans keeps the box coordinates in the element frame while
                        // its Transform places them back in the model.
                        bbox.Transform = trans.Multiply(bbox.Transform);
                        return bbox;
                    }
                }
            }
            return null;
        }
       


        //получения площади из BuiltinParameter
        private static double GetBuiltinfParameter(Element elem, BuiltInParameter bP)
        {
            // Reads the built-in parameter with AsDouble in Revit's internal units, with no
            // conversion, and gives 0 when the element lacks the parameter.
            Parameter param = elem.get_Parameter(bP);
            double r = 0;
            if (param != null)
            {
                r = param.AsDouble();
            }
            return r;
        }


        public static ElementId GetPartSource(Element e)
        {
            // For a Part with exactly one source element, returns that host's type id. Non-parts,
            // and parts with no sources or several, give ElementId(Const.idInvalid).
            Part p = e as Part;
            if (p != null)
            {
                var partMaker = p.PartMaker;
                var links = p.GetSourceElementIds();
                if (links.Count == 1)
                {
                    var hostId = links.First().HostElementId;
                    Element hostElem = p.Document.GetElement(hostId);
                    return hostElem.GetTypeId();
                }
            }
            return new ElementId(Const.idInvalid);
        }


        /// <summary>
        /// True when the category that SetABCMain.GetBuiltInCategory returns is walls, ceilings,
        /// floors, structural foundations or roofs. The negated chain of != reduces to "one of the
        /// first four", and the roof test is OR-ed on; any other category gives false.
        /// </summary>
        public static bool MayBeMulty(Element elem)
        {
            if (!((long)SetABCMain.GetBuiltInCategory(elem.Category) != (long)BuiltInCategory.OST_Walls && // стены
                (long)SetABCMain.GetBuiltInCategory(elem.Category) != (long)BuiltInCategory.OST_Ceilings && // потолки
                (long)SetABCMain.GetBuiltInCategory(elem.Category) != (long)BuiltInCategory.OST_Floors && // перекрытия
                (long)SetABCMain.GetBuiltInCategory(elem.Category) != (long)BuiltInCategory.OST_StructuralFoundation) || // фундаменты
                (long)SetABCMain.GetBuiltInCategory(elem.Category) == (long)BuiltInCategory.OST_Roofs) // крыши
                  
                return true;
            else
                return false;
        }


        
        /// <summary>
        /// True when the text starts with '?' or with a newline followed by '?'; IndexOf(...) == 0
        /// means "starts with". An empty string makes First() throw InvalidOperationException, and
        /// a null string also throws.
        /// </summary>
        public static bool FormatSOLMEREN(string val)
        {
            return val.First().Equals('?') || (val.IndexOf("\n?") == 0);            
        }

        

        
        // площадь // замена
        private static double GetAreaCross(Element column,
            out double areaTopografy, out double perimetr)
        {
            // Adds the areas of horizontal planar faces (normal Z exactly ±1) in square metres and
            // returns the sum. It adds all other faces' areas to areaTopografy and the lengths of
            // the horizontal faces' edge loops to perimetr. Only the first solid giving a nonzero
            // area is used; if the element's own solids give none, solids in its GeometryInstance
            // symbol geometry are tried. Example: a 1 ft × 1 ft × 10 ft box gives area 2 ×
            // 0.09290304 = 0.18580608, perimetr 8 and areaTopografy 40 × 0.09290304 = 3.7161216.
            try
            {
                Document _doc = column.Document;

                Autodesk.Revit.DB.Options opt = _doc.Application.Create.NewGeometryOptions();
                GeometryElement geomColumn = column.get_Geometry(opt);

                View view = _doc.ActiveView;

                double area = 0;
                areaTopografy = 0;
                perimetr = 0;
                foreach (GeometryObject geomObject in geomColumn)
                {
                    Solid geomSolid = geomObject as Solid;
                    if (null == geomSolid) // если нет геометрического тела, то мы это отследили
                    {
                        continue;
                    }
                    FaceArray planarFaces = geomSolid.Faces;

                    // Only a planar face can be horizontal; a curved face counts with the other faces.
                    foreach (Face geomFace in planarFaces)
                    {
                        // The exact comparison means that a face tilted even slightly counts
                        // toward areaTopografy rather than area.
                        if (geomFace is PlanarFace planar && (planar.FaceNormal.Z == 1 || planar.FaceNormal.Z == -1)) // горизонтальная грань
                        {

                            area += geomFace.Area * 0.3048 * 0.3048; // площадь в квадратных метрах
                            IList<CurveLoop> geomFaceEdges = geomFace.GetEdgesAsCurveLoops();// Top faces will have one curve profile
                                                                                             // Side faces ("ruled faces") created by openings might have more than one curve loop.
                            List<CurveLoop> EdgesCurveLoops = geomFaceEdges.ToList();
                            foreach (CurveLoop EdgesCurveLoop in EdgesCurveLoops)
                            {
                                perimetr = perimetr + EdgesCurveLoop.GetExactLength(); // не переведёно значение
                            }
                        }                        
                        else
                        {
                             areaTopografy = areaTopografy + geomFace.Area * 0.3048 * 0.3048;
                        }
                    }
                    // The break leaves the solid loop once a solid has horizontal faces, so
                    // areaTopografy covers that solid and any earlier solids without horizontal
                    // faces.
                    if (area != 0) break;
                }
                // The fallback keeps adding to the areaTopografy already gathered in the first
                // pass. Symbol geometry is in the family's own coordinates, so "horizontal" is
                // judged in that system.
                if (area == 0)
                {
                    foreach (GeometryObject geomObject in geomColumn)
                    {
                        GeometryInstance geomInstance = geomObject as GeometryInstance;
                        if (geomInstance == null) continue;

                        GeometryElement geomSymbol = geomInstance.GetSymbolGeometry();
                        foreach (GeometryObject symbObject in geomSymbol)
                        {
                            Solid geomSolid = symbObject as Solid;
                            if (null == geomSolid) // если нет геометрического тела, то мы это отследили
                            {
                                continue;
                            }
                            FaceArray planarFaces = geomSolid.Faces;

                            foreach (Face geomFace in planarFaces)
                            {
                                if (geomFace is PlanarFace planar && (planar.FaceNormal.Z == 1 || planar.FaceNormal.Z == -1)) // горизонтальная грань
                                {
                                    
                                    area += geomFace.Area * 0.3048 * 0.3048;


                                    IList<CurveLoop> geomFaceEdges = geomFace.GetEdgesAsCurveLoops();// Top faces will have one curve profile
                                                                                                                                                                                                 // Side faces ("ruled faces") created by openings might have more than one curve loop.
                                    List<CurveLoop> EdgesCurveLoops = geomFaceEdges.ToList();
                                    foreach (CurveLoop EdgesCurveLoop in EdgesCurveLoops)
                                    {
                                        perimetr = perimetr + EdgesCurveLoop.GetExactLength(); // не переведёно значение
                                    }

                                    
                                }
                                else
                                {
                                    areaTopografy = areaTopografy + geomFace.Area * 0.3048 * 0.3048;
                                }
                            }
                            // This break ends only the loop over one instance's symbol; later
                            // GeometryInstance objects in the element are still read and keep
                            // adding to area.
                            if (area != 0) break;
                        }
                    }
                }
                return area;
            }
            catch (Exception e)
            {
                // The out parameters must also be assigned on this path, because the exception can
                // come before they are set; any failure reports zero for all three values.
                perimetr = 0;
                areaTopografy = 0;
                return 0;
            }
        }


        //dictionary
        //Выделить из выбранного фильтра значимые для получения свойств Pairs
        public static Dictionary<string, string> GetDictionaryParameters(string parameters)
        {
            // Parses newline-separated "key=value" lines into a dictionary, taking the text before
            // the first '=' as the key and everything after it as the value. Empty lines, lines
            // without '=' and lines whose value is blank are skipped. Example: "A=1\nB=\nC=x=y"
            // gives {A: "1", C: "x=y"}.
            try
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                String[] pairs = parameters.Split('\n');
                String key = String.Empty;
                String value = String.Empty;
                foreach (var pair in pairs)
                {
                    if (string.IsNullOrEmpty(pair))
                        continue;
                    int index = pair.IndexOf('=');
                    if (index != -1)
                    {
                        value = pair.Substring(index + 1);
                        key = pair.Substring(0, index);
                        if (String.IsNullOrEmpty(value) || String.IsNullOrWhiteSpace(value))
                            continue;

                        KeyValuePair<string, string> KVP = new KeyValuePair<string, string>(key, value);
                        // Contains checks the whole pair, so a repeated line with the same value
                        // is ignored. A repeated key with a different value reaches Add, which
                        // throws, and the catch then returns null for the whole input, as it does
                        // for a null string.
                        if (!dictionary.Contains(KVP))
                            dictionary.Add(key, value);
                    }
                }
                return dictionary;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Reports whether the view's collector holds this element. It filters the view's non-type
        /// elements by the element's category and by ID_PARAM equal to the element's id, then
        /// checks whether anything remains. An element without a category throws at cat.Id.
        /// </summary>
        public static bool IsElementVisibleInView(View view, Element el)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (el == null)
            {
                throw new ArgumentNullException(nameof(el));
            }

            Document doc = el.Document;
            ElementId elId = el.Id;

            FilterRule paramFilter = ParameterFilterRuleFactory.CreateEqualsRule(new ElementId(
                BuiltInParameter.ID_PARAM), elId);

            ElementParameterFilter filter = new ElementParameterFilter(paramFilter);

            Category cat = el.Category;
            ElementCategoryFilter catFilter = new ElementCategoryFilter(cat.Id);
            var collector = new FilteredElementCollector(doc, view.Id)
                            .WhereElementIsNotElementType()
                            .WherePasses(catFilter)
                            .WherePasses(filter);

            return collector.Any();
        }


        public static List<Category> GetAllCategorySOLMERENFromDocument(Document doc)
        {
            try
            {
                // Collects the distinct categories of all non-type elements that
                // CategoriesABC.IsCategoryABC accepts, skipping elements without a
                // category. CategoryComparer merges duplicates, keeping first-seen order. Any
                // failure returns null.
                FilteredElementCollector coll = new FilteredElementCollector(doc);
                // ToElements materialises every non-type element in the document before the
                // categories are taken, so the cost grows with model size.
                IList<Element> elems =  coll.WhereElementIsNotElementType().ToElements();

                var listABCs =

                                (from x in elems.Select(x => x.Category)
                                 where
                                 x != null && CategoriesABC.IsCategoryABC(x)
                                 select x).Distinct(new CategoryComparer()).ToList();

                return listABCs;
            }
            catch (Exception e)
            {
                return null;

            }
        }

       
       

        /// <summary>
        /// Returns the surface area in square metres, rounded to six decimals, of the first
        /// top-level solid with nonzero area; when there is none, it reads solids from each
        /// GeometryInstance's instance geometry. Example: 10 ft² becomes 10 × 0.09290304 =
        /// 0.9290304, rounded to 0.92903. Surface area counts every face of the solid, not just a
        /// footprint.
        /// </summary>
        public static double GetSquareSymbolGeometry(Element elem)
        {
            Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();
            GeometryElement geom = elem.get_Geometry(opt);

            double area = 0;

            foreach (GeometryObject geomObject in geom)
            {
                Autodesk.Revit.DB.Solid geomSolid = geomObject as Autodesk.Revit.DB.Solid;

                if (null != geomSolid)
                {
                    area = Math.Round(geomSolid.SurfaceArea * 0.3048 * 0.3048, 6);

                    if (area != 0) break;
                }
            }

            if (area == 0)
            {
                foreach (GeometryObject geomObject in geom)
                {
                    Autodesk.Revit.DB.GeometryInstance geomInstance = geomObject as Autodesk.Revit.DB.GeometryInstance;

                    if (null != geomInstance)
                    {
                        GeometryElement geomSymbol = geomInstance.GetInstanceGeometry();
                        foreach (GeometryObject symbObject in geomSymbol)
                        {
                            Autodesk.Revit.DB.Solid geomSolid = symbObject as Autodesk.Revit.DB.Solid;

                            if (null != geomSolid)
                            {
                                area = Math.Round(geomSolid.SurfaceArea * 0.3048 * 0.3048, 6);

                                // The break ends only the inner loop, so every GeometryInstance is
                                // read and the result comes from the last instance holding a
                                // solid, possibly zero.
                                if (area != 0) break;
                            }
                        }
                    }
                }
            }

            return area;
        }

        //Volume
        public static double GetVolumeSymbolGeometry(Element elem)
        {
            // Runs the same search as GetSquareSymbolGeometry but for volume, converted with
            // 0.3048³ and rounded to six decimals; the fallback reads SymbolGeometry rather than
            // instance geometry. Example: 100 ft³ × 0.028316846592 = 2.8316846592, rounded to
            // 2.831685.
            Autodesk.Revit.DB.Options opt = new Autodesk.Revit.DB.Options();

            GeometryElement geom = elem.get_Geometry(opt);

            double volume = 0;

            foreach (GeometryObject geomObject in geom)
            {
                Solid geomSolid = geomObject as Solid;

                if (null != geomSolid)
                {
                    volume = Math.Round(geomSolid.Volume * 0.3048 * 0.3048 * 0.3048, 6);

                    if (volume != 0) break;
                }
            }

            if (volume == 0)
            {
                foreach (GeometryObject geomObject in geom)
                {
                    GeometryInstance geomInstance = geomObject as GeometryInstance;

                    if (null != geomInstance)
                    {
                        GeometryElement geomSymbol = geomInstance.SymbolGeometry;
                        foreach (GeometryObject symbObject in geomSymbol)
                        {
                            Solid geomSolid = symbObject as Solid;

                            if (null != geomSolid)
                            {
                                volume = Math.Round(geomSolid.Volume * 0.3048 * 0.3048 * 0.3048, 6);

                                // As in the area helper, this break leaves only the current
                                // instance, so a later instance with a solid replaces the value.
                                if (volume != 0) break;
                            }
                        }
                    }
                }
            }

            return volume;
        }
    }
}
