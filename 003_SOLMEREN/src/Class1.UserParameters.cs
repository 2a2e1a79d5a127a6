/*
 * Answers geometry and export questions for Revit elements. Three helpers compare geometry
 * bounding boxes in X and Z to decide whether an element sits in, overlaps or starts inside a
 * wall, and another counts the inner edge loops of a solid's largest face as openings and sums
 * their areas. The text helpers read the user parameter file: the path stored for the document
 * through UserParamsStorage, or UserParams.txt beside the assembly, which is created if missing.
 * For each listed name found on an element they emit "name=value" lines, skip names already
 * present in sb_exist and honour the {делить}, {сумма} and {примечание} markers. The mass helpers
 * multiply material density by material volume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Globalization;

namespace SOLMEREN
{
    public partial class Class1
    {
        #region методы вычисляющие raytest

        /// <summary>
        /// Casts the element to FamilyInstance and takes its Host, then compares the two geometry
        /// bounding boxes. The result is true only when the element's box lies inside the host's
        /// box in both X and Z, with equal edges allowed; Y is never checked. Example: host X 0..10
        /// and Z 0..3 with element X 2..4 and Z 1..2 gives true.
        /// </summary>
        public static bool isInHost(Element elem)
        {
            Autodesk.Revit.DB.FamilyInstance fh = elem as Autodesk.Revit.DB.FamilyInstance;
            Element host = fh.Host;
            
            // Default Options are used for both elements, so the boxes come from the geometry
            // Revit returns for those options, not from the element's BoundingBox property.
            Options geomOption = new Options();
            
            GeometryElement geomElemW = host.get_Geometry(geomOption);
            
            XYZ minW = geomElemW.GetBoundingBox().Min;
            XYZ maxW = geomElemW.GetBoundingBox().Max;
            Options geomOptionR = new Options();

            GeometryElement geomElemR = elem.get_Geometry(geomOptionR);
            
            XYZ minWin = geomElemR.GetBoundingBox().Min;
            XYZ maxWin = geomElemR.GetBoundingBox().Max;
            
            if (maxW.X >= maxWin.X && minW.X <= minWin.X && maxW.Z >= maxWin.Z && minW.Z <= minWin.Z)
            {
                return true;
            }
                
            else return false;
        }

        /// <summary>
        /// Overlap test between an element and a wall in X and Z. It returns false only when the
        /// boxes are fully separated on one of those axes; touching counts as overlap. Example:
        /// wall X 0..10 and element X 10..12 gives maxW.X = 10, which is not below 10, so the
        /// result is true.
        /// </summary>
        public static bool isContainHost(Element elem, Wall hostW)
        {
            Options geomOptionW = new Options();

            GeometryElement geomElemW = hostW.get_Geometry(geomOptionW);
            
            XYZ minW = geomElemW.GetBoundingBox().Min;
            XYZ maxW = geomElemW.GetBoundingBox().Max;
            
            Options geomOptionR = new Options();
           
            GeometryElement geomElemR = elem.get_Geometry(geomOptionR);
            
            XYZ minWin = geomElemR.GetBoundingBox().Min;
            XYZ maxWin = geomElemR.GetBoundingBox().Max;
            
            if (maxW.X < minWin.X || minW.X > maxWin.X || maxW.Z < minWin.Z || minW.Z > maxWin.Z)
            {
                return false;
            }
            else return true;
        }
        /// <summary>
        /// Returns true when the element's lowest Z lies strictly between the wall's bottom and
        /// top. X and the element's top are ignored. Example: wall Z 0..3 with element min Z 1
        /// gives true; element min Z 0 gives false because equality fails both strict comparisons.
        /// </summary>
        public static bool isContainHostBottom(Element elem, Wall hostW)
        {
            Options geomOptionW = new Options();

            GeometryElement geomElemW = hostW.get_Geometry(geomOptionW);
            
            XYZ minW = geomElemW.GetBoundingBox().Min;
            XYZ maxW = geomElemW.GetBoundingBox().Max;
            
            Options geomOptionR = new Options();
          
            GeometryElement geomElemR = elem.get_Geometry(geomOptionR);
            
            XYZ minWin = geomElemR.GetBoundingBox().Min;

            if (maxW.Z > minWin.Z && minW.Z < minWin.Z) 
            {
                return true;
            }
            
            else return false;
        }
        /// <summary>
        /// Returns how many edge loops of the main face have their probe point inside another loop,
        /// and adds the tessellated area of those loops to areaOpening. It returns -1 when the face
        /// search finds no face or when any step throws. It returns 0 with areaOpening 0 when the
        /// geometry holds no Solid.
        /// </summary>
        public static int GetNumberOpeningCeilingFloor(Element elem, out double areaOpening)
        {
            int num = 0;
            areaOpening = 0;
            try
            {
                Options geomOption = new Options();

                GeometryElement geomElemR = elem.get_Geometry(geomOption);
                // Only the first Solid in the geometry is examined, because the break after the
                // loop search ends the outer loop; non-solid objects before it are skipped.
                foreach (GeometryObject geomObject in geomElemR)
                {
                    Solid solid = geomObject as Solid;
                    if (null != solid)
                    {
                        Face faceTop = null;
                        double maxArea = 0;

                        // The face with the largest area is taken as the panel face whose loops
                        // describe the outline and its holes. Faces with equal area keep the first
                        // one found.
                        foreach (Face face in solid.Faces)
                        {
                            double area = face.Area;
                            if (area > maxArea)
                            {
                                maxArea = area;
                                faceTop = face;
                            }
                        }

                        if (faceTop == null)
                        {
                            return -1;
                        }

                        EdgeArrayArray edgeArrayArray = faceTop.EdgeLoops;
                        int countEdges = edgeArrayArray.Size;
                        List<Curve>[] listCurves = new List<Curve>[countEdges];
                        XYZ[] pointsFirst = new XYZ[countEdges];//массив хранящий первые точки контуров
                        for (int i = 0; i < countEdges; i++)
                        {
                            EdgeArray edgeArray = edgeArrayArray.get_Item(i);
                            List<Curve> l = new List<Curve>();
                            foreach (Edge edge in edgeArray)
                            {
                                Curve curve = edge.AsCurve();
                                l.Add(curve);
                            }
                            listCurves[i] = l;
                            // Each loop gets one probe point, the end point of its first edge,
                            // which is tested against the other loops below.
                            pointsFirst[i] = edgeArray.get_Item(0).AsCurve().GetEndPoint(1);
                        }
                        //поиск контуров не принадлежащих контурам грани панели(отверстие)
                        for (int j = 0; j < countEdges; j++)
                        {
                            for (int i = 0; i < countEdges; i++)
                            {
                                if (i == j) continue;
                                // The counter rises once for every pair in which loop j's probe
                                // point lies inside loop i. Example: an outer boundary with two
                                // holes gives 2, since each hole's point is inside the boundary
                                // and the boundary's point is inside neither hole.
                                if (CurveLoopSOLMEREN.IsPointInsidePanel(listCurves[i],pointsFirst[j],faceTop))
                                {
                                    List<Curve> curves1 = listCurves[j];
                                    List<XYZ> points = new List<XYZ>();
                                    foreach (Curve c in curves1)
                                    {
                                        // The loop's curves are tessellated into a point list so
                                        // that AreaXYZ can compute the area enclosed by the loop.
                                        points.AddRange(c.Tessellate());
                                    }
                                    AreaXYZ areaxyz = new AreaXYZ();
                                    areaxyz.GetAreaXYZ(points);
                                    num++;
                                    areaOpening += areaxyz.GetAreaXYZ(points);
                                }
                            }
                        }
                        break;
                    }
                }
                return num;
            }
            catch (Exception)
            {
                // On an exception areaOpening keeps whatever had been summed before the failure,
                // while the count is reported as -1.
                return -1;
            }
            
        }
        
        #endregion

        /// <summary>
        /// Returns the first line of the user parameter file that contains {делить}, with the
        /// {делить} and {сумма} markers removed. If no line has the marker, or the file is empty or
        /// had to be created, it returns an empty string.
        /// </summary>
        public static String GetParameterForSplitFromFile(Autodesk.Revit.DB.Document doc)
        {
            string paramExprotpath = string.Empty;
            string parameter = string.Empty;
            
            // CodeBase is a URI; after GetDirectoryName, Substring(6) drops its leading "file:"
            // part plus one separator, leaving a local folder path.
            string text2 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
            text2 = text2.Replace("\\", "/");
            paramExprotpath = text2 + "/UserParams.txt";
            var envExpParam = new UserParamsStorage(doc);
            var tmpenvExpParam = envExpParam.Read();

            // The stored path overrides the default only when it is non-empty and the file exists.
            // Otherwise the default UserParams.txt is read, or created when missing.
            if (!string.IsNullOrEmpty(tmpenvExpParam))
            {
                if (File.Exists(tmpenvExpParam))
                {
                    paramExprotpath = tmpenvExpParam;
                }
            }
            //текст с пользовательскими парамераметрами
            if (File.Exists(paramExprotpath))
            {
                using (StreamReader streamReader = new StreamReader(paramExprotpath, Encoding.UTF8))
                {
                    // ReadToEnd consumes the whole stream, so this loop body runs at most once.
                    while (!streamReader.EndOfStream)
                    {
                        parameter = streamReader.ReadToEnd();
                    }
                }
            }
            else
            {
                //если файла нет, то создаем текстовый документ
                using (FileStream fileStream = new FileStream(paramExprotpath, FileMode.Create))
                {
                    // The new file gets only blank lines. Nothing is read on this call, so
                    // parameter stays empty and the method returns an empty string.
                    StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.UTF8);
                    streamWriter.WriteLine("\n");
                    streamWriter.Close();
                    fileStream.Close();
                    fileStream.Dispose();
                }
            }
            //выгружаем все пользовательские параметры по строкам
            char[] separator = new char[] { '\n' };
            string result = string.Empty;
            if (!string.IsNullOrEmpty(parameter))
            {
                // Splitting on '\n' alone leaves '\r' on CRLF lines; the Trim below removes it
                // along with other surrounding whitespace.
                string[] strDoc = parameter.Split(separator);
                foreach (var str in strDoc)
                {
                    var tStr = str.Trim();
                    // The check is case-sensitive, so only the lowercase marker matches. Markers
                    // are removed after trimming, so "Длина {делить}" returns "Длина " with its
                    // trailing space.
                    if (tStr.Contains("{делить}"))
                    {
                        var splitParam = tStr.Replace("{делить}", "").Replace("{сумма}","");
                        return splitParam;
                    }
                }
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the lines of the user parameter file split on '\n', so lines ending in CRLF keep
        /// a trailing '\r'. Returns no lines when the file is empty or had to be created. The stored
        /// path is used only if that file exists; otherwise the method uses UserParams.txt beside
        /// the assembly.
        /// </summary>
        public static String[] GetListUresParams(Autodesk.Revit.DB.Document doc)
        {
            string parameter = string.Empty;
            var getparamExp = new UserParamsStorage(doc);
            var tmpparamExb = getparamExp.Read();
            char[] separator = new char[] { '\n' };
            // A null or empty stored path fails File.Exists too, so every case without an existing
            // stored file falls back to UserParams.txt beside the assembly.
            if (!File.Exists(tmpparamExb))
            {
                string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                text = text.Replace("\\", "/");
                tmpparamExb = text+@"/UserParams.txt";
            }
            if (File.Exists(tmpparamExb))
            {
                using (StreamReader streamReader = new StreamReader(tmpparamExb, Encoding.UTF8))
                {
                    while (!streamReader.EndOfStream)
                    {
                        parameter = streamReader.ReadToEnd();
                    }
                }
            }
            else
            {
                // Creating the file leaves parameter empty, so this call returns an empty array
                // even though the new file holds blank lines.
                using (FileStream sw = new FileStream(tmpparamExb, FileMode.Create))
                {
                    StreamWriter writer = new StreamWriter(sw, Encoding.UTF8);
                    writer.WriteLine("\n");
                    writer.Close();
                    sw.Close();
                    sw.Dispose();
                }
            }
            if (!string.IsNullOrEmpty(parameter)) return parameter.Split(separator);
            return new string[0];
        }
        /// <summary>
        /// Вывод параметра в смету через открытый текстовый файл
        /// </summary>
        public static String GetUserParameterForExport(Element elem, String p, String sb_exist)
        {
            // Builds one "name=value" fragment for a single line p of the parameter file. It
            // returns an empty string when p is blank, when the name already appears in sb_exist,
            // when lookup fails or when anything throws.
            string param = string.Empty;
            try
            {
                var temp = p.Trim();
                if (temp.Contains("{делить}")) //указывает на возможность деления, переменная p содержит наименование параметра
                {
                    temp = temp.Replace("{делить}", "").Trim(); 
                }
                if (temp.Contains("{сумма}")) //указывает на то, что нужно сумировать только целые значения
                {
                    temp = temp.Replace("{сумма}", "").Trim();
                }
                // The duplicate check looks for "name=" inside the accumulated text, so a name is
                // exported once per sb_exist. Note that it runs on the marker-free name but tests
                // blankness on the original p.
                if (sb_exist.Contains(temp + "=")||(string.IsNullOrEmpty(p)||string.IsNullOrWhiteSpace(p)))
                {
                    return string.Empty ;
                }
                // Names are lowercased before lookup, and both Select_Parameter1 and
                // Select_Parameter must return a parameter for a value to be produced.
                var param_exist = Select_Parameter1(elem, temp.ToLower());
                if (param_exist == null)
                {
                    return string.Empty;
                }
                // The fragment starts with a newline so that fragments can be concatenated one per
                // line, e.g. "\r\nДлина=" on Windows.
                param = System.Environment.NewLine + temp + "=";
                Parameter par = Select_Parameter(elem, temp.ToLower());
                if (par == null)
                {
                    return string.Empty;
                }
                string sb = string.Empty;
                if (par.StorageType == StorageType.Double)
                {
                    // A result of -1 makes the method fall back to the parameter's display string,
                    // or to its raw string, passed through GetFirstDigital.
                    double d = FootToMetresForUserParams(par, false);
                    if (d == -1)
                    {
                        sb = par.AsValueString() ?? par.AsString();
                        sb = GetFirstDigital(sb);
                    }
                    else sb = Math.Round(d, 6).ToString();
                }
                else
                {
                    sb = par.AsValueString() ?? par.AsString();
                    // Any '=' inside a text value becomes "***", so the only '=' in the fragment
                    // is the one after the name.
                    sb = sb.Replace("=", "***");
                }
                
                // An empty value or "0" leaves the fragment as just "name=". Otherwise only the
                // text before the first line break is kept.
                if (!string.IsNullOrEmpty(sb) && sb != "0")
                {
                    var ind = sb.IndexOf('\n');
                    if (ind != -1) sb = sb.Remove(ind);
                    param += sb;
                }
                return param;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Метод считывает параметры из файла в папке плагина
        /// </summary>
        public static System.Text.StringBuilder GetUserParameterFromFile(Element elem, String sb_exist, Action act)
        {
            System.Text.StringBuilder param = new System.Text.StringBuilder();
            try
            {
                string str1 = string.Empty;
                string parameter = string.Empty;
                var getparamExp = new UserParamsStorage(elem.Document);
                var tmpparamExb = getparamExp.Read();
                // The default file is used only when no path is stored. A stored path whose file
                // is missing goes to the else branch below, which creates the file at that stored
                // path.
                if (string.IsNullOrEmpty(tmpparamExb))
                {
                    string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                    text = text.Replace("\\", "/");
                    tmpparamExb = text+@"/UserParams.txt";
                }
                if (File.Exists(tmpparamExb))
                {
                    using (StreamReader streamReader = new StreamReader(tmpparamExb, Encoding.UTF8))
                    {
                        while (!streamReader.EndOfStream) 
                        {
                            parameter = streamReader.ReadToEnd(); 
                        }
                    }
                }
                else
                {
                    using (FileStream sw = new FileStream(tmpparamExb, FileMode.Create))
                    {
                        StreamWriter writer = new StreamWriter(sw, Encoding.UTF8);
                        writer.WriteLine("\n");
                        writer.Close();
                        sw.Close();
                        sw.Dispose();
                    }
                }
                char[] separator = new char[] { '\n' };
                if (!string.IsNullOrEmpty(parameter))
                {
                    string[] strParam = parameter.Split(separator);
                    foreach (var par in strParam)
                    {
                        var p = par.Trim();
                        // Markers are detected case-insensitively and removed in both lowercase
                        // and capitalised spelling. This method strips only {делить} and
                        // {примечание}, so other marker text stays part of the looked-up name.
                        if (p.ToLower().Contains("{делить}")) //указывает на возможность деления
                        {
                            p = p.Replace("{делить}", "").Trim();
                            p = p.Replace("{Делить}", "").Trim();
                        }
                        if (p.ToLower().Contains("{примечание}")) //указывает на примечание: ставится после названия пар-ра и вычленяется
                        {
                            p = p.Replace("{примечание}", "").Trim();
                            p = p.Replace("{Примечание}", "").Trim();
                        }
                        // Blank lines and names already present in sb_exist as "name=" are
                        // skipped. sb_exist is not updated here, so a name listed twice in the
                        // file is emitted twice.
                        if (sb_exist.Contains(p + "=")||(string.IsNullOrEmpty(p)||string.IsNullOrWhiteSpace(p)))
                        {
                            continue;
                        }
                        // A lookup that throws or returns null skips the line without writing
                        // anything for it.
                        try
                        {
                            var param_exist = Select_Parameter1(elem, p.ToLower());
                            if (param_exist == null)
                            {
                                continue;
                            }
                        }
                        catch (Exception)
                        {
                            continue; //защита от дура, чтобы он не указывал в txt несуществующие параметры                            
                        }
                        // The name and '=' are appended before Select_Parameter is checked, so if
                        // it returns null the output keeps a bare "name=" line.
                        param.Append(System.Environment.NewLine);
                        param.Append(p);
                        param.Append("=");
                        Parameter par1 = Select_Parameter(elem, p.ToLower());
                        if (par1 == null)
                        {
                            continue;
                        }
                        if (par1.StorageType == StorageType.Double)
                        {
                            // If the conversion throws, d stays 0, which is not -1, so "0" is
                            // formatted as the number and later produces no value text.
                            double d = 0;
                            try
                            {
                                d = FootToMetresForUserParams(par1, false);
                            }
                            catch (Exception)
                            {
                                
                            }
                            
                            if (d == -1)
                            {
                                str1 = par1.AsValueString() ?? par1.AsString();
                                // GetFirstDigital is applied to display strings only when the
                                // action is export; other actions keep the full display string
                                // before Only_Digital.
                                if (act == Action.export) str1 = GetFirstDigital(str1);
                            }
                            else str1 = Math.Round(d, 6).ToString();
                            str1 = Only_Digital(str1);
                        }
                        else
                        {
                            str1 = par1.AsValueString() ?? par1.AsString();
                        }
                        if (!string.IsNullOrEmpty(str1) && str1 != "0")
                        {
                            // For names that isParameterException does not match, values that
                            // Has_Only_Digital accepts get '.' replaced with ','. For example
                            // "12.5" becomes "12,5".
                            if (!isParameterException(p.ToLower()))
                            {
                                if (Has_Only_Digital(str1)) str1 = str1.Replace(".", ",");
                            }
                            // Replacing '=' keeps the name=value format parseable, and line breaks
                            // become spaces so each parameter stays on one line.
                            str1 = str1.Replace("=", "***").Replace("\n", " ");
                            param.Append(str1);
                        }
                    }
                }
                return param;
            }
            catch (Exception)
            {
                // On an exception the lines built so far are returned rather than an empty
                // builder.
                return param;
            }
        }
        /// <summary>
        /// Метод получения пользовательских параметров арматуры
        /// </summary>
        public static System.Text.StringBuilder GetUserParameterRebarsFromFile(Autodesk.Revit.DB.Document doc, GroupRebar groupRebar, String sb_exist, Action act)
        {
            string numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // The group's first rebar is the one used to check that each listed parameter exists
            // before values are collected from every rebar in the group.
            var elem = doc.GetElement(groupRebar.firstId);
            System.Text.StringBuilder param = new System.Text.StringBuilder();
            try
            {
                string parameter = string.Empty;
                var getparamExp = new UserParamsStorage(doc);
                var tmpparamExb = getparamExp.Read();
                if (string.IsNullOrEmpty(tmpparamExb))
                {
                    string text = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6);
                    text = text.Replace("\\", "/");
                    tmpparamExb = text+@"/UserParams.txt";
                }
                if (File.Exists(tmpparamExb))
                {
                    using (StreamReader streamReader = new StreamReader(tmpparamExb, Encoding.UTF8))
                    {
                        while (!streamReader.EndOfStream) 
                        {
                            parameter = streamReader.ReadToEnd(); 
                        }
                    }
                }
                else
                {
                    using (FileStream sw = new FileStream(tmpparamExb, FileMode.Create))
                    {
                        StreamWriter writer = new StreamWriter(sw, Encoding.UTF8);
                        writer.WriteLine("\n");
                        writer.Close();
                        sw.Close();
                        sw.Dispose();
                    }
                }
                char[] separator = new char[] { '\n' };
                if (!string.IsNullOrEmpty(parameter))
                {
                    string[] strParam = parameter.Split(separator);
                    foreach (var par in strParam)
                    {
                        var p = par.Trim();
                        if (p.Contains("{делить}")) //указывает на возможность деления
                        {
                            p = p.Replace("{делить}", "").Trim();
                        }
                        // When {сумма} is present (in either case), numeric values are added up
                        // across the group instead of being compared.
                        bool sum = false;
                        if (p.ToLower().Contains("{сумма}")) //указывает на то, что нужно сумировать только целые значения
                        {
                            p = p.Replace("{сумма}", "").Trim();
                            p = p.Replace("{Сумма}", "").Trim();
                            sum = true;
                        }
                        if (p.ToLower().Contains("{примечание}")) //указывает на примечание
                        {
                            p = p.Replace("{примечание}", "").Trim();
                        }
                        // The {делить} check here is case-sensitive, unlike the {сумма} and
                        // {примечание} checks.
                        if (!sb_exist.Contains(p + "=") && !String.IsNullOrEmpty(p) && (!String.IsNullOrWhiteSpace(p)))
                        {
                            {
                                var param_exist = Select_Parameter1(elem, p.ToLower());
                                if (param_exist == null)
                                {
                                    continue;
                                }
                            }
                            param.Append(System.Environment.NewLine);
                            param.Append(p);
                            param.Append("=");

                            // Appending to the local sb_exist makes a name that appears again
                            // later in the file get skipped during this call.
                            sb_exist += p + "=";
                            string temp_s = string.Empty;
                            string temp_first_s = String.Empty;
                            double d_sum = 0;
                            int count = groupRebar.listId.Count(); //количество арматурин в группе арматуры
                            int count_param = 0;
                            var id_first = groupRebar.listId.First();
                            elem = doc.GetElement(id_first);
                            for (int i = 0; i < groupRebar.listId.Count(); i++)
                            {
                                elem = doc.GetElement(groupRebar.listId.ElementAt(i));
                                Parameter par1 = Select_Parameter(elem, p.ToLower());
                                if (par1==null)
                                {
                                    // The first rebar that lacks the parameter ends the scan;
                                    // values gathered from earlier rebars are still written.
                                    break;
                                }
                                if (par1.StorageType == StorageType.Double)
                                {
                                    double d = 0;
                                    try
                                    {
                                        d = FootToMetresForUserParams(par1, false);
                                    }
                                    catch (Exception)
                                    {

                                    }
                                    // Both 0 and -1 from the conversion are treated as "no
                                    // converted value", so the display string is used. When
                                    // summing, that string is parsed and added.
                                    if (d == 0 || d == -1)
                                    {
                                        temp_s = par1.AsValueString() ?? par1.AsString();
                                        if (sum)
                                        {
                                            d_sum += Convert.ToDouble(Only_Digital(temp_s, numberDecimalSeparator));
                                            count_param++;
                                            // Summed values skip the sameness comparison below, so
                                            // summing never produces "варианты".
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (sum)
                                        {
                                            d_sum += d;
                                            continue;
                                        }
                                        // Without {сумма}, d_sum holds this rebar's converted
                                        // value, and temp_s keeps whatever text it held before.
                                        d_sum = d;
                                    }
                                }
                                else
                                {
                                    temp_s = par1.AsValueString() ?? par1.AsString();
                                }
                                if (!string.IsNullOrEmpty(temp_s) && temp_s != "0")
                                {
                                    var ind = temp_s.IndexOf('\n');
                                    // Decimal points are shown as commas in the exported text.
                                    temp_s = temp_s.Replace(".", ",");
                                }
                                // The first rebar's text is the reference. The first later rebar
                                // whose text differs sets the result to "варианты" and stops the
                                // scan.
                                if (i == 0)
                                {
                                    temp_first_s = temp_s;
                                }
                                else 
                                {
                                    if (temp_s != temp_first_s)
                                    {
                                        temp_s = "варианты";
                                        break;
                                    }
                                }     
                            }
                            // A non-zero numeric total replaces temp_s, even after "варианты".
                            // Example: three rebars of 1.5 summed give 4.5, written as "4,5".
                            if (d_sum!=0)
                            {
                                temp_s = Math.Round(d_sum, 6).ToString();
                                temp_s = temp_s.Replace(".", ",");
                            }
                            param.Append(temp_s);
                        }
                    }
                }
                return param;
            }
            catch (Exception)
            {
                return param;
            }
        }

        /// <summary>
        /// Cuts the string before the first '&amp;' or '|'. Example: "abc|d" gives index 3 and
        /// returns "abc". When neither symbol is found, the empty match has index 0, so the string
        /// comes back unchanged, as it also does when the symbol is the first character.
        /// </summary>
        public static string SubSimbolBool(String str)
        {
            string pattern = @"[&|]";
            Regex regex = new Regex(pattern);
            Match match = regex.Match(str);
            if (match == null) return ("-1");
            int i = 0;
            i = str.IndexOf(match.Value);
            if (i > 0) str = str.Trim().Substring(0, i);
            return str;
        }
        #region методы получения массы без округления!
        /// <summary>
        /// получения массы по плотности
        /// </summary>
        public static double GetMassFromDensity(Element elem)
        {
            // Computes mass from the first material of the element, using its structural asset
            // density and the element's volume of that material. If that yields 0 or fails, it
            // tries the material held in the "adsk_материал" parameter. It returns 0 when neither
            // path works.
            double mass = 0;
            try
            {
                Element doc = null;
                // First throws when the element has no materials. The catch below then leaves mass
                // at 0, which triggers the parameter-based fallback.
                ElementId id_m = elem.GetMaterialIds(false).First();
                Document curDoc = elem.Document;
                if (id_m != null) doc = curDoc.GetElement(id_m);
                if (doc != null)
                {
                    if (doc is Material)
                    {
                        ElementId id_p = (doc as Material).StructuralAssetId;
                        if (id_p != null)
                        {
                            doc = curDoc.GetElement(id_p);
                            if (doc != null)
                            {
                                if (doc is PropertySetElement)
                                {
                                    // Dividing density by 0.3048³ turns a per-cubic-foot value
                                    // into per-cubic-metre, and multiplying the volume by 0.3048³
                                    // turns cubic feet into cubic metres. Example: density 2500
                                    // per m³ with 0.2 m³ gives 500.
                                    double p = ((PropertySetElement) doc).GetStructuralAsset().Density/
                                               Math.Pow(0.3048, 3);
                                    double v = elem.GetMaterialVolume(id_m)*Math.Pow(0.3048, 3);
                                    if (v != 0)
                                    {
                                        mass = Math.Round(p*v, 6);
                                        v = Math.Round(v, 6);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            try
            {
                // The fallback runs only when the first path left mass at exactly 0, including
                // when it threw.
                if (mass == 0)
                {
                    Parameter pmaterial = null;
                    try { pmaterial = Select_Parameter1(elem, "adsk_материал"); }
                    catch (Exception) { }
                    if (pmaterial != null)
                    {
                        ElementId id_mt = pmaterial.AsElementId();
                        Element doc = elem.Document.GetElement(id_mt);
                        if (doc != null)
                        {
                            if (doc is Material)
                            {
                                ElementId id_p = (doc as Material).StructuralAssetId;
                                if (id_p != null)
                                {
                                    doc = elem.Document.GetElement(id_p);
                                    if (doc != null)
                                    {
                                        if (doc is PropertySetElement)
                                        {
                                            double p = ((PropertySetElement) doc).GetStructuralAsset().Density/
                                                       Math.Pow(0.3048, 3);
                                            double v = elem.GetMaterialVolume(id_mt)*Math.Pow(0.3048, 3);
                                            // No zero-volume check is needed here, because a zero
                                            // volume makes the product 0 and the returned mass 0.
                                            mass = Math.Round(p*v, 6);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return mass;
        }
        /// <summary>
        /// Перегрузка. получения массы слоя по данным из плотности материала
        /// </summary>
        public static double GetMassFromDensity(Element elem, CompoundStructureLayer csl)
        {
            // Uses the layer's material density, but the volume is the element's total volume of
            // that material, not the volume of this single layer. It returns 0 on any failure or
            // on a zero volume.
            double mass = 0;
            try
            {
                Element doc = null;
                ElementId id_m = csl.MaterialId;
                Document curDoc = elem.Document;
                if (id_m != null) doc = curDoc.GetElement(id_m);
                if (doc != null)
                {
                    if (doc is Material)
                    {
                        ElementId id_p = (doc as Material).StructuralAssetId;
                        if (id_p != null)
                        {
                            doc = curDoc.GetElement(id_p);
                            if (doc != null)
                            {
                                if (doc is PropertySetElement)
                                {
                                    double p = ((PropertySetElement)doc).GetStructuralAsset().Density /
                                               Math.Pow(0.3048, 3);
                                    double v = elem.GetMaterialVolume(id_m) * Math.Pow(0.3048, 3);
                                    if (v != 0)
                                    {
                                        mass = Math.Round(p * v, 6);
                                        v = Math.Round(v, 6);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            return mass;
        }
        #endregion
    }
}
