/*
 * Static helpers on the partial Class1 that measure Revit elements, convert parameter values from
 * Revit's feet-based internal units to metric, and save text through a file dialog. DeltaX and
 * DeltaY tessellate the edges of an element's solids and report the spread of one coordinate in
 * millimetres. If the first pass finds no vertical spread, they retry with the solids inside the
 * element's geometry instances. The FootToMetres variants read a parameter's raw double and pick a
 * conversion factor from its data type. CollectParametersForABCTemp handles only window elements
 * and returns newline-separated "name=value" text. When a value is missing it falls back to host
 * walls, family width and height, stored areas and same-type instances. When it has to calculate
 * an opening area, it also writes that area into document storage inside a transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Returns the spread of all collected solid edge points along the model X axis, in
        /// millimetres. The X values go into xE, their range lands in maxDeltaY, and maxDeltaY is
        /// what the method returns. Example: X coordinates from 1.0 to 3.0 feet give (3.0 - 1.0) *
        /// 304.8 = 609.6. Returns 0 when neither pass finds any solid edge points.
        /// </summary>
        public static Double DeltaX(Element elem)
        {
            Document doc = elem.Document;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;
            Options GeomOptions = app.Create.NewGeometryOptions();
            if (GeomOptions != null)
            {
                GeomOptions.ComputeReferences = true;
            }

            Double maxDeltaX = 0;
            Double maxDeltaY = 0;
            Double maxDeltaZ = 0;

            Options options = new Options();
            // get_Geometry returns the element's top-level geometry. For family instances this can
            // hold GeometryInstance objects instead of solids, and the second pass below reads
            // those.
            var geomElem = elem.get_Geometry(options);
            var summCountEdges = new List<Double>();
            // The points of every solid are gathered, so the extent is the whole element's.
            var xE = new List<double>();
            var yE = new List<double>();
            var zE = new List<double>();



            foreach (var geomObj in geomElem)
            {
                Solid geomSolid = geomObj as Solid;

                if (null != geomSolid)
                {

                    foreach (Edge geomEdge in geomSolid.Edges)
                    {
                        // Tessellate returns points along the edge, including its ends, so a
                        // curved edge adds intermediate points and the range covers its bulge.
                        var edgePoints = geomEdge.Tessellate();

                        foreach (var p in edgePoints)
                        {
                            zE.Add(p.Z);
                            yE.Add(p.Y);
                            xE.Add(p.X);
                        }
                    }

                    // The ranges are recomputed after each solid from lists that keep growing, so
                    // after the loop they cover every solid together. Each result is multiplied by
                    // 304.8 to turn feet into millimetres. The axes are crossed: maxDeltaX holds
                    // the Z range, maxDeltaY the X range and maxDeltaZ the Y range.
                    if (zE.Count != 0)
                    {
                        maxDeltaX = Math.Abs(zE.Max() - zE.Min()) * 304.8;
                    }
                    if (xE.Count != 0)
                    {
                        maxDeltaY = Math.Abs(xE.Max() - xE.Min()) * 304.8;
                    }
                    if (yE.Count != 0)
                    {
                        maxDeltaZ = Math.Abs(yE.Max() - yE.Min()) * 304.8;
                    }
                    else if (zE.Count == 0) continue;

                }
                else if (null == geomSolid) continue;           
            }

            // The second pass runs when the first pass found no solid points at all, or only
            // points at one height, which gives a Z range of zero.
            if (maxDeltaX == 0)
            {
                foreach (var geomObjSimvol in geomElem)
                {
                    GeometryInstance gInstanse = geomObjSimvol as GeometryInstance;



                    if (null != gInstanse)
                    {
                        // SymbolGeometry yields the family symbol's own geometry. Its points are
                        // appended to the same lists, so any points from the first pass stay in
                        // the ranges.
                        foreach (GeometryObject obj in gInstanse.SymbolGeometry)
                        {
                            Solid geomSolid = obj as Solid;
                            if (geomSolid == null)
                            {
                                continue;
                            }
                            if (null != geomSolid)
                            {

                                foreach (Edge geomEdge in geomSolid.Edges)
                                {
                                    var edgePoints = geomEdge.Tessellate();

                                    foreach (var p in edgePoints)
                                    {
                                        zE.Add(p.Z);
                                        yE.Add(p.Y);
                                        xE.Add(p.X);
                                    }
                                }

                                if (zE.Count != 0)
                                {
                                    maxDeltaX = Math.Abs(zE.Max() - zE.Min()) * 304.8;
                                }
                                if (xE.Count != 0)
                                {
                                    maxDeltaY = Math.Abs(xE.Max() - xE.Min()) * 304.8;
                                }
                                if (yE.Count != 0)
                                {
                                    maxDeltaZ = Math.Abs(yE.Max() - yE.Min()) * 304.8;
                                }
                                else if (zE.Count == 0) continue;
                            }
                            else if (null == geomSolid) continue;
                        }
                    }
                }

            }
            // maxDeltaY carries the X range, in millimetres.
            return maxDeltaY;

        }
        /// <summary>
        /// Uses the same two-pass point collection as DeltaX, but returns maxDeltaZ, which holds
        /// the range of the Y coordinates in millimetres. Example: Y from -0.5 to 0.5 feet gives
        /// 1.0 * 304.8 = 304.8. Returns 0 when no solid edge points are found.
        /// </summary>
        public static Double DeltaY(Element elem)
        {
            Document doc = elem.Document;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;
            Options GeomOptions = app.Create.NewGeometryOptions();
            if (GeomOptions != null)
            {
                GeomOptions.ComputeReferences = true;
            }

            Double maxDeltaX = 0;
            Double maxDeltaY = 0;
            Double maxDeltaZ = 0;

            Options options = new Options();
            var geomElem = elem.get_Geometry(options);
            var summCountEdges = new List<Double>();
            // The points of every solid are gathered, so the extent is the whole element's.
            var xE = new List<double>();
            var yE = new List<double>();
            var zE = new List<double>();


            // First pass, over the solids that sit directly in the element's geometry.
            foreach (var geomObj in geomElem)
            {
                Solid geomSolid = geomObj as Solid;
               
                if (null != geomSolid)
                {

                    foreach (Edge geomEdge in geomSolid.Edges)
                    {
                        var edgePoints = geomEdge.Tessellate();

                        foreach (var p in edgePoints)
                        {
                            zE.Add(p.Z);
                            yE.Add(p.Y);
                            xE.Add(p.X);
                        }
                    }
                    if (zE.Count != 0)
                    {
                        maxDeltaX = Math.Abs(zE.Max() - zE.Min()) * 304.8;
                    }
                    if (xE.Count != 0)
                    {
                        maxDeltaY = Math.Abs(xE.Max() - xE.Min()) * 304.8;
                    }
                    if (yE.Count != 0)
                    {
                        maxDeltaZ = Math.Abs(yE.Max() - yE.Min()) * 304.8;
                    }
                    else if (zE.Count == 0) continue;

                }
                else if (null == geomSolid) continue;
            }

            // The retry depends on the Z range, not on the Y range that is returned. A flat
            // element with a Y spread therefore still triggers the symbol-geometry pass.
            if (maxDeltaX == 0)
            {
                foreach (var geomObjSimvol in geomElem)
                {
                    GeometryInstance gInstanse = geomObjSimvol as GeometryInstance;



                    if (null != gInstanse)
                    {
                        foreach (GeometryObject obj in gInstanse.SymbolGeometry)
                        {
                            Solid geomSolid = obj as Solid;
                            if (geomSolid == null)
                            {
                                continue;
                            }
                            if (null != geomSolid)
                            {

                                foreach (Edge geomEdge in geomSolid.Edges)
                                {
                                    var edgePoints = geomEdge.Tessellate();

                                    foreach (var p in edgePoints)
                                    {
                                        zE.Add(p.Z);
                                        yE.Add(p.Y);
                                        xE.Add(p.X);
                                    }
                                }

                                if (zE.Count != 0)
                                {
                                    maxDeltaX = Math.Abs(zE.Max() - zE.Min()) * 304.8;
                                }
                                if (xE.Count != 0)
                                {
                                    maxDeltaY = Math.Abs(xE.Max() - xE.Min()) * 304.8;
                                }
                                if (yE.Count != 0)
                                {
                                    maxDeltaZ = Math.Abs(yE.Max() - yE.Min()) * 304.8;
                                }
                                else if (zE.Count == 0) continue;
                            }
                            else if (null == geomSolid) continue;
                        }
                    }
                }

            }
            // maxDeltaZ carries the Y range, in millimetres.
            return maxDeltaZ;

        }
        /// <summary>
        /// Walks the element's top-level solids and tessellates every edge that has a curve into
        /// local lists. It returns maxDeltaX, which is never reassigned and so stays 0. Its visible
        /// effect is the message boxes it shows.
        /// </summary>
        public static Double GetAreaOpening(Element elem)
        {
            Document doc = elem.Document;
            Autodesk.Revit.ApplicationServices.Application app = doc.Application;
            Options GeomOptions = app.Create.NewGeometryOptions();
            if (GeomOptions != null)
            {
                GeomOptions.ComputeReferences = true;
            }

            Double maxDeltaX = 0;

            Options options = new Options();
            var geomElem = elem.get_Geometry(options);
            // A message box is shown before any geometry is read, so every call stops once for the
            // user.
            MessageBox.Show("geomEdge");
            var summCountEdges = new List<Double>();


            foreach (var geomObj in geomElem)
            {
                Solid geomSolid = geomObj as Solid;
                
                if (null != geomSolid)
                {
                    var xE = new List<double>();
                    var yE = new List<double>();
                    var zE = new List<double>();

                    foreach (Edge geomEdge in geomSolid.Edges)
                    {
                        if (geomEdge.AsCurve() != null)
                        {
                            // An edge whose curve is cyclic, that is closed like a circle, gets a
                            // message box with its approximate length in internal feet.
                            if (geomEdge.AsCurve().IsCyclic)
                            {
                                MessageBox.Show("geomEdge=" + geomEdge.ApproximateLength);
                            }
                            var edgePoints = geomEdge.Tessellate();

                            foreach (var p in edgePoints)
                            {
                                zE.Add(p.Z);
                                yE.Add(p.Y);
                                xE.Add(p.X);
                            }
                        }
                    }
                }
                else if (null == geomSolid) continue;
            }

            return maxDeltaX;

        }

        /// <summary>
        /// Asks the user for a .txt path and writes the text there as UTF-8.
        /// </summary>
        public static void SaveTextToFile(string text)
        {
            var sdFolder = new SaveFileDialog();
            sdFolder.Filter = "Текстовый файл|*.txt";
            sdFolder.Title = "Сохранить информацию..";
            // The dialog result is not checked. A cancelled dialog leaves FileName empty, and the
            // check below then turns that into a silent return.
            sdFolder.ShowDialog();
            string Path = sdFolder.FileName;

            if (string.IsNullOrEmpty(Path) | string.IsNullOrWhiteSpace(Path)) return;

            // FileMode.Create overwrites an existing file of that name, or creates a new one.
            using (FileStream fstream = new FileStream(Path, FileMode.Create))
            {

                // Encoding.UTF8 writes a byte-order mark before the text, and WriteLine adds a
                // line break after it.
                StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8);
                sw.WriteLine(text);
                sw.Close();
                fstream.Close();
                fstream.Dispose();
            }
        }
        /// <summary>
        /// Same as SaveTextToFile, but without a filter, so the user may pick any file name and
        /// extension.
        /// </summary>
        public static void SaveTextToAnyFile(string text)
        {
            var sdFolder = new SaveFileDialog();
            sdFolder.Title = "Сохранить информацию..";
            sdFolder.ShowDialog();
            string Path = sdFolder.FileName;

            if (string.IsNullOrEmpty(Path) | string.IsNullOrWhiteSpace(Path)) return;

            using (FileStream fstream = new FileStream(Path, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(fstream, Encoding.UTF8))
                {

                    sw.WriteLine(text);
                    sw.Close();
                    fstream.Close();
                    fstream.Dispose();
                }
            }
        }

        /// <summary>
        /// Converts a length, area or volume parameter from internal feet to metres, square metres
        /// or cubic metres, rounded to 6 decimals. Example: 10 feet gives 3.048, and 10 square feet
        /// give 0.929030. Any other data type is returned as the raw, unrounded value.
        /// </summary>
        public static Double FootToMetres(Parameter param)
        {
            Double v_value = 0;
            Double v_calc_value = 0;

            v_value = param.AsDouble();
            // A zero value returns 0 before the data type is looked up.
            if (v_value == 0)return 0;
              
            
            Double fusFactor = 0.3048;


            ForgeTypeId unittype = param.Definition.GetDataType();
            if (unittype == SpecTypeId.Length) v_calc_value = Math.Round((v_value * fusFactor), 6);
            else if (unittype == SpecTypeId.Area) v_calc_value = Math.Round((v_value * Math.Pow(fusFactor, 2)), 6);
            else if (unittype == SpecTypeId.Volume) v_calc_value = Math.Round((v_value * Math.Pow(fusFactor, 3)), 6);
            else return v_value;
            
            return v_calc_value;
        }
        /// <summary>
        /// Converts a parameter to the metric form used for output. Masses are kept as they are,
        /// mass per length and per area are turned from per-foot into per-metre units, and areas
        /// and volumes become square and cubic metres. Lengths become millimetres. Values of any
        /// other type give -1, or the raw value when isMM is true.
        /// </summary>
        public static Double FootToMetresMM(Parameter param, bool isMM)
        {
            Double fusFactor = 0.3048;
            Double v_value = param.AsDouble();
            // Zero comes back as 0 for every data type, before the isMM fallback is set.
            if (v_value == 0) return 0;

            Double result = -1;
            if(isMM) result = v_value;

            ForgeTypeId unittype = param.Definition.GetDataType();
            if (unittype == SpecTypeId.MassPerUnitLength)
            {
                // Dividing by 0.3048 turns a per-foot value into a per-metre one. Example: 10
                // gives 32.808399.
                return Math.Round((v_value / fusFactor), 6);
            }
            else if (unittype == SpecTypeId.Mass || unittype == SpecTypeId.PipingMass)
            {
                return Math.Round(v_value, 6);
            }
            else if (unittype == SpecTypeId.Length)
            {
                // Lengths become millimetres rounded to whole numbers, except a parameter whose
                // lower-cased name equals "толщина стенки", which keeps 2 decimals. Example: 0.5
                // feet gives 152.4; that becomes 152, or stays 152.4 for that name.
                if(param.Definition.Name.ToLower() == "толщина стенки")return Math.Round(v_value * 304.8, 2);
                return Math.Round(v_value * 304.8, 0);
            }
            else if (unittype == SpecTypeId.Area)
            {
                return Math.Round((v_value * Math.Pow(fusFactor, 2)), 6);
            }
            else if (unittype == SpecTypeId.MassPerUnitArea)
            {
                // Dividing by 0.3048 twice turns a per-square-foot value into a per-square-metre
                // one. Example: 1 gives 10.76391.
                return Math.Round((v_value/ fusFactor / fusFactor), 6);
            }
            else if (unittype == SpecTypeId.Volume || unittype == SpecTypeId.ReinforcementVolume)
            {
                return Math.Round((v_value * Math.Pow(fusFactor, 3)), 6);
            }
            else return result;
        }
        /// <summary>
        /// Same conversions as FootToMetresMM, except that every length becomes millimetres rounded
        /// to 2 decimals, whatever the parameter's name.
        /// </summary>
        public static Double FootToMetresForUserParams(Parameter param, bool isMM)
        {
            Double fusFactor = 0.3048;
            Double v_value = param.AsDouble();
            if (v_value == 0) return 0;

            Double result = -1;
            if (isMM) result = v_value;

            ForgeTypeId unittype = param.Definition.GetDataType();
            if (unittype == SpecTypeId.MassPerUnitLength)
            {
                return Math.Round((v_value / fusFactor), 6);
            }
            else if (unittype == SpecTypeId.Mass || unittype == SpecTypeId.PipingMass)
            {
                return Math.Round(v_value, 6);
            }
            else if (unittype == SpecTypeId.Length)
            {
                return Math.Round(v_value * 304.8, 2);
            }
            else if (unittype == SpecTypeId.Area)
            {
                return Math.Round((v_value * Math.Pow(fusFactor, 2)), 6);
            }
            else if (unittype == SpecTypeId.MassPerUnitArea)
            {
                return Math.Round((v_value / fusFactor / fusFactor), 6);
            }
            else if (unittype == SpecTypeId.Volume || unittype == SpecTypeId.ReinforcementVolume)
            {
                return Math.Round((v_value * Math.Pow(fusFactor, 3)), 6);
            }
            else return result;
        }
        /// <summary>
        /// Builds the text block for a window element. Each field is a "\nName=" line followed by a
        /// value in millimetres, square metres or display text, and a field with no value found
        /// keeps an empty value. Elements of any other category get an empty string. The act value
        /// decides the opening-area source and whether "&amp;*" follows some values.
        /// </summary>
        public static String CollectParametersForABCTemp(ExternalCommandData cData, Element elem, bool ForMulti, string st_param, Class1.Action act)
        {
            //***********************************************************************************************Коллекция параметров

            UIApplication uiapp = cData.Application;
            // The document comes from the active UI document, not from elem. The opening-area
            // transaction below writes to this document.
            Document doc = uiapp.ActiveUIDocument.Document;
            Double fusFactor = 0.3048;
            // This is 0.3048 squared, the square-foot to square-metre factor.
            Double fusFactorToPow2 = 0.09290304;

            string MessageError = string.Empty;
            string MessageResult = string.Empty;
            StringBuilder sb = new StringBuilder();
            StringBuilder stringBuilder = new StringBuilder();

            string paramvalue = string.Empty;
            
            var catId = elem.Category;
            var CatBIC = SetABCMain.GetBuiltInCategory(catId);
            if (CatBIC == BuiltInCategory.OST_Windows)
            {
                try
                {
                    //**************************************************************************************************Смотрим каждый параметр
                    string[] nameParameters = new string[] { "площадь", "длина наличника", "площадь проема", "подоконник.длина", "количество", "диаметр", "толщина стены", "примерная высота", "отлив.площадь", "периметр", "высота проема", "площадь остекления", "отлив.длина", "масса", "подоконник.площадь", "примерная ширина", "ширина", "высота" };
                    Parameter[] Parameters = GetParametersList(nameParameters, elem);
                    // The numbered trace points go to the debug output, not to the user.
                    System.Diagnostics.Debug.WriteLine("0**");
                    // fi is null when the element is not a FamilyInstance. A fallback that needs
                    // the host or the area then throws a NullReferenceException, which the catch
                    // below absorbs.
                    FamilyInstance fi = elem as FamilyInstance;
                    System.Diagnostics.Debug.WriteLine("1**");

                    //&и&Толщина стены=""
                    sb.Append("\nТолщина стены=");
                    Parameter pthickSt = Parameters[6];
                    if (pthickSt != null)
                    {
                        // Feet times 0.3048 times 1000 gives millimetres, without rounding.
                        // Example: 0.82 feet gives about 249.936.
                        sb.Append(pthickSt.AsDouble() * fusFactor  * 1000);
                    }
                    else
                    {

                        // Without the parameter, the thickness comes from the host wall. If the
                        // host is not a wall, the field stays empty.
                        var hostEl = fi.Host;
                        if (hostEl != null)
                        {
                            if (hostEl is Wall)
                            {
                                Wall hostEW = (Wall)hostEl;
                                if (hostEW.IsStackedWall)
                                {
                                    // For a stacked wall, the helper returns the width of the
                                    // member that contains the opening. A result of 0 leaves the
                                    // field empty.
                                    var w = GetWidthMemberStacedWallContainOpening(hostEW, fi);
                                    if (w != 0) sb.Append(w);
                                }
                                else if (hostEW.IsStackedWallMember)
                                {
                                    // A member of a stacked wall is replaced by its owner, so the
                                    // helper always receives the whole stacked wall.
                                    var mainHostEW_Id = hostEW.StackedWallOwnerId;
                                    Wall masterHostEW = doc.GetElement(mainHostEW_Id) as Wall;
                                    var w = GetWidthMemberStacedWallContainOpening(masterHostEW, fi);
                                    if (w != 0) sb.Append(w);
                                }
                                else sb.Append(Math.Round(hostEW.Width * 304.8, 2));
                            }
                        }
                    }
                    System.Diagnostics.Debug.WriteLine("2**");
                    //&и&Количество=""
                    Parameter pcount = Parameters[4];
                    sb.Append("\nКоличество=");
                    if (pcount != null)
                    {
                        // AsValueString formats the value in the project's display units. When the
                        // parameter is missing, the count defaults to 1.
                        sb.Append(pcount.AsValueString());
                    }
                    else sb.Append("1");

                    System.Diagnostics.Debug.WriteLine("3**");
                    //&и&Высота проема=""
                    Parameter pHeightProem = Parameters[10];
                    sb.Append("\nВысота проема=");
                    if (pHeightProem != null)
                    {
                        // Converts to millimetres without rounding, like the thickness.
                        sb.Append(pHeightProem.AsDouble() * fusFactor * 1000);
                    }


                    //&и&Площадь остекления=""
                    Parameter pareaGlass = Parameters[11];
                    sb.Append("\nПлощадь остекления=");
                    System.Diagnostics.Debug.WriteLine("4**");
                    if (pareaGlass != null)
                    {
                        // Square feet are turned into square metres without rounding.
                        sb.Append(pareaGlass.AsDouble() * fusFactorToPow2);
                    }

                    //&и&Отлив.длина=""
                    Parameter pOtlivLength = Parameters[12];
                    sb.Append("\nОтлив.длина=");
                    // The length is written only when uslovie accepts the parameter; otherwise the
                    // field stays empty.
                    if (pOtlivLength != null && uslovie(pOtlivLength))
                    {
                        sb.Append(pOtlivLength.AsDouble() * fusFactor * 1000);
                    }

                    System.Diagnostics.Debug.WriteLine("5**");
                    //&и&Диаметр=""
                    sb.Append("\nДиаметр=");
                    Parameter pDiamert = Parameters[5];
                    if (pDiamert != null)
                    {
                        sb.Append(pDiamert.AsDouble() * fusFactor * 1000);
                    }


                    //&и&Отлив.площадь=""
                    sb.Append("\nОтлив.площадь=");
                    Parameter potlivArea = Parameters[8];
                    if (potlivArea != null)
                    {
                        sb.Append(potlivArea.AsDouble() * fusFactorToPow2);
                    }

                    //&и&Длина наличника=""
                    System.Diagnostics.Debug.WriteLine("6**");
                    sb.Append("\nДлина наличника=");
                    Parameter platband = Parameters[1];
                    if (platband != null)
                    {
                        // When the parameter exists, its value is written in millimetres.
                        sb.Append(platband.AsDouble() * fusFactor * 1000);
                    }
                    else
                    {
                        // Without the parameter, the casing length is taken as two heights plus
                        // one width. It is written in millimetres to 2 decimals, and only when the
                        // sum is not zero. Example: height 4 feet and width 3 feet give 11 * 304.8
                        // = 3352.8.
                        Parameter pHeight = null;
                        Parameter pWidth = null;

                        pWidth = Parameters[16];    //*&Ширина
                        pHeight = Parameters[17];   //*&Высота

                        // When the named "высота" or "ширина" parameter is missing, the built-in
                        // family height or width parameter is used instead.
                        if (pHeight == null) pHeight = elem.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM); //*&Высота
                        if (pWidth == null) pWidth = elem.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM); //FAMILY_WIDTH_PARAM
                        if (pHeight != null && pWidth != null)
                        {
                            double sar = (pHeight.AsDouble() * 2 + pWidth.AsDouble());
                            if (sar != 0) sb.Append(Math.Round(sar * 304.8, 2));
                        }
                    }
                    System.Diagnostics.Debug.WriteLine("7**");

                    //&и&Масса=""
                    Parameter pMass = Parameters[13];
                    sb.Append("\nМасса=");
                    if (pMass != null)
                    {
                        sb.Append(GetValueMassa(pMass));
                    }
                    System.Diagnostics.Debug.WriteLine("8**");

                    //&и&Подоконник.Длина=""
                    sb.Append("\nПодоконник.Длина=");
                    Parameter PpodokLength = Parameters[3];
                    if (PpodokLength != null)
                    {
                        // Converts to millimetres without rounding.
                        sb.Append((PpodokLength.AsDouble() * 304.8).ToString());
                    }

                    //&и&Подоконник.площадь=""
                    Parameter PpodokArea = Parameters[14];
                    sb.Append("\nПодоконник.Площадь=");
                    if (PpodokArea != null)
                    {
                        sb.Append((PpodokArea.AsDouble() * fusFactorToPow2).ToString());
                    }

                    System.Diagnostics.Debug.WriteLine("9**");
                    System.Diagnostics.Debug.WriteLine("10**");

                    //&и&Площадь проема=""
                    sb.Append("\nПлощадь проема=");

                    //&и&Примерная высота=""
                    Parameter pWidth1 = Parameters[7];

                    //&и&Примерная ширина=""
                    Parameter pHeigth1 = Parameters[15];

                    //&и&Высота=""
                    var pWidth2 = Parameters[17];

                    //&и&Ширина=""
                    var pHeigth2 = Parameters[16];
                    // ar is filled later through the out parameter of GetAreaWindowDoorMinMax. pt
                    // holds the opening area in square feet while it is being searched for.
                    double ar = 0;
                    double pr = 0;
                    double pt = 0;

                    var pAreaW = Parameters[2];
                    // The sources are tried in order. For the copy action the field is the literal
                    // "1". Then come the opening-area parameter, the four size parameters, the
                    // value in data storage, and finally a calculated area.
                    if (act == Class1.Action.copy) sb.Append("1");
                    else if (pAreaW != null) sb.Append(pAreaW.AsDouble() * fusFactorToPow2);
                    else if (pWidth1 != null && uslovie(pWidth1) && pHeigth1 != null && uslovie(pHeigth1) && pWidth2 != null && uslovie(pWidth2) && pHeigth2 != null && uslovie(pHeigth2))
                    {
                        // The larger of the two height values is multiplied by the larger of the
                        // two width values. Example: 4.5 and 4.0 with 3.0 and 2.8 give 13.5 square
                        // feet, which becomes 1.254191 square metres.
                        double w1 = pWidth1.AsDouble();
                        double w2 = pHeigth1.AsDouble();
                        double w3 = pHeigth2.AsDouble();
                        double w4 = pWidth2.AsDouble();
                        pt = Math.Round(Math.Max(w1, w4) * Math.Max(w2, w3), 6);
                        pr = Math.Round(Math.Min(w1, w4) * Math.Min(w2, w3), 6);

                        var sar = Math.Round((pt) * fusFactorToPow2, 6);
                        // The export action writes the bare number; other actions add the "&*"
                        // suffix.
                        if(act == Class1.Action.export)sb.Append(sar);
                        else sb.Append(sar + "&*");
                    }
                    else
                    {
                        // A result of -1 or 0 counts as no stored area. Other values are taken as
                        // square feet and converted with the factor 0.0929.
                        var pArea = GetAreaOpeningFromDataStorage(elem);
                        if(pArea != -1 && pArea != 0)
                        {
                            pArea = Math.Round((pArea * 0.0929), 6);
                            if (act == Class1.Action.export) sb.Append(pArea);
                            else sb.Append(pArea + "&*");
                        }
                        else
                        {
                            // A hosted element is measured directly with the opening-area helpers.
                            if (isInHost(elem))
                            {
                                if (act == Class1.Action.copy)
                                {
                                    pt = OpeningAreaDoors(elem as FamilyInstance);
                                }
                                else
                                {
                                    pt = OpeningAreaDoorsCopy(elem as FamilyInstance);
                                }
                            }
                            else
                            {
                                // An unhosted element is measured through other elements of the
                                // same type, taken from the list returned by
                                // GET_ALL_ELEMENTs_ViewPlan.
                                var elemsPlan = GET_ALL_ELEMENTs_ViewPlan(doc);
                                var elemsFind = elemsPlan.Cast<Element>().Where(e => e.GetTypeId() == elem.GetTypeId());
                                foreach (var e00 in elemsFind)
                                {
                                    if (isInHost(e00))
                                    {
                                        if (act == Class1.Action.copy)
                                        {
                                            pt = OpeningAreaDoors(e00 as FamilyInstance);
                                        }
                                        else pt = OpeningAreaDoorsCopy(e00 as FamilyInstance);
                                        // The first hosted same-type element that yields an area
                                        // other than 0 or -1 ends the search.
                                        if (pt != 0 && pt != -1) break;
                                    }
                                }

                                if (pt == -1 || pt == 0)
                                {
                                    foreach (var e01 in elemsFind)
                                    {
                                        // If no hosted match gave an area, the first same-type
                                        // element with a usable min/max area is used instead.
                                        pt = GetAreaWindowDoorMinMax(e01 as FamilyInstance, out pr);
                                        if (pt != 0 && pt != -1) break;
                                    }

                                }
                            }
                            // A usable calculated area is written into SettingsDataStorage as
                            // "typeId&*area>", with the area still in square feet. It is converted
                            // to square metres only afterwards.
                            if (pt != -1 && pt != 0)
                            {
                                SettingsDataStorage sds = new SettingsDataStorage(doc);
                                if (act == Class1.Action.copy)
                                {
                                    SubTransaction subtrans = new SubTransaction(doc);
                                    subtrans.Start();
                                    sds.Write(elem.GetTypeId() + "&*" + pt + ">");
                                    pt = Math.Round(pt * fusFactorToPow2, 6);
                                    sb.Append(pt);
                                    subtrans.Commit();

                                }
                                else
                                {
                                    // Writing into the document needs an open transaction. The
                                    // record is written between Start and Commit. Example: 13.5
                                    // square feet are stored as 13.5 and written out as 13.5 *
                                    // 0.0929 = 1.25415.
                                    Transaction trans = new Transaction(doc, "Занести площадь проема");
                                    trans.Start();
                                    sds.Write(elem.GetTypeId() + "&*" + pt + ">");
                                    pt = Math.Round(pt * 0.0929, 6);
                                    if (act == Class1.Action.export) sb.Append(pt);
                                    else sb.Append(pt + "&*");
                                    trans.Commit();
                                }
                            }
                        }
                        
                    }

                    //&и&Площадь=""
                    sb.Append("\nПлощадь=");
                    // Only the out value ar is used, and the return value is ignored. Example: 12
                    // square feet give 1.114836.
                    GetAreaWindowDoorMinMax(fi, out ar);
                    if (ar != 0) sb.Append(Math.Round(ar * fusFactorToPow2, 6));

                    System.Diagnostics.Debug.WriteLine("12**");
                    //&и&Периметр=""
                    Parameter perimetr = Parameters[9];

                    sb.Append("\nПериметр=");
                    // The parameter's display string is used as it is. Without it, the perimeter
                    // is 2 * (height + width) from the built-in family parameters, in millimetres
                    // to 2 decimals. Example: 4 and 3 feet give 14 * 304.8 = 4267.2.
                    if (perimetr != null) sb.Append(perimetr.AsValueString());
                    else
                    {
                        Parameter pHeight = elem.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
                        Parameter pWidth = elem.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
                        if (pHeight != null && pWidth != null)
                        {
                            double per = (pHeight.AsDouble() + pWidth.AsDouble()) * 2;
                            if (per != 0)
                            {
                                if (act == Class1.Action.export) sb.Append(Math.Round((per * 304.8), 2));
                                else sb.Append(Math.Round((per * 304.8), 2) + "&*");
                            }
                        }
                    }

                    System.Diagnostics.Debug.WriteLine("13**");
                }
                catch (NullReferenceException e)
                {
                    // After an exception, the fields appended before the failing one are still
                    // returned, and the later fields are missing.
                    MessageError += string.Empty;
                }
                catch (InvalidOperationException e)
                {
                    MessageError += string.Empty;
                }

            }

            string ret = sb.ToString();
            return ret;
        }



    }
}
