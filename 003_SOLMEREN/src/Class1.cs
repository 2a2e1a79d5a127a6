/*
 * Collects static helpers for a Revit add-in that reads parameters and related data from model
 * elements. Parameter lookups search an element's own parameters first and fall back to its type.
 * The comparison helper and the ABC, WBS and cost readers build on such lookups and on
 * storage-reader classes, trying their sources in a fixed order and returning the first non-empty
 * result. Text helpers strip or extract digits and letters and parse numbers with a chosen decimal
 * separator. Collection helpers gather rebar groups by host, Part relations, levels and element
 * ids from the active view and printable plans. None of the methods touch the static field rv, so
 * the calls can be made in any order.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    public partial class Class1
    {
        public static bool rv;

        /// <summary>
        /// Chooses a word ending from the final digits of a numeric string. A last digit of 1,
        /// except in 11, 111 and the like, gives "". A last digit of 2–4 outside the teens gives
        /// "та". Anything else gives "ов". Examples: "21" → "", "11" → "ов", "3" → "та", "14" →
        /// "ов", "25" → "ов". An empty string makes Last() throw.
        /// </summary>
        public static string GetStringEnd(string value)
        {
            if (value.Last() == '1')
            {
                // A lone "1" has no second-to-last character, so it is handled before value.Length
                // - 2 is used as an index.
                if (value == "1")
                    return "";
                else if (value[value.Length - 2] != '1')
                {
                    return "";
                }
            }
            else
            {
                if (value.Last() == '2' || value.Last() == '3' || value.Last() == '4')
                {
                    // Same guard as above, for a single-digit "2", "3" or "4".
                    if (value.Length == 1)
                    {
                        return "та";
                    }
                    else if (value[value.Length - 2] != '1')
                    {
                        return "та";
                    }
                }
            }
            // Reached for endings 0 and 5–9, and for the teens, where the preceding digit is 1
            // (for example "12" falls through both inner ifs).
            return "ов";
        }

        /// <summary>
        /// Исключение для заполнения для параметров, содержащих следующие слова: наименование, обозначение, примечание, код изделия
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static bool isParameterException(string parameterName)
        {
                // The match is a case-insensitive substring test: the name is lowered and each
                // lowercase word is searched for inside it. So "Наименование изделия" or
                // "Примечание 2" counts as an exception.
                string[] exceptionList = new[] { "наименование", "обозначение", "примечание", "код изделия" };
                foreach(string exception in exceptionList)
                if (parameterName.ToLower().Contains(exception))
                    return true;
            return false;
        }

        /// <summary>
        /// Получить все элементы основы по размещенным в них группам элементов Rebar, RebarSystem,FabricSheet
        /// </summary>
        /// <param name="hostElement"></param>
        /// <param name="filterRebar"></param>
        /// <param name="filterRebarSystem"></param>
        /// <param name="filterFabricScheet"></param>
        /// <returns></returns>
        public static List<ElementGroup> GetAllRebarAndRebarSystemForCopy(ElementId hostElement, List<RebarHost> filterRebar, List<RebarSystemHost> filterRebarSystem, List<FabricSheetHost> filterFabricScheet)
        {
            // Results come in a fixed order: every rebar of the host, then every rebar system,
            // then every fabric sheet, each in the order of its input list. An item matches when
            // its hostId equals the given id, and nothing is deduplicated.
            List<ElementGroup> allRebarAndRebarSystem = new List<ElementGroup>();
            foreach (var elementRebar in filterRebar)
            {
                if (elementRebar.hostId == hostElement)
                    allRebarAndRebarSystem.Add(new ElementGroup(elementRebar));
            }
            foreach (var elementRebarSystem in filterRebarSystem)
            {
                if (elementRebarSystem.hostId == hostElement)
                    allRebarAndRebarSystem.Add(new ElementGroup(elementRebarSystem));
            }
            foreach (var elementFabricSheet in filterFabricScheet)
            {
                if (elementFabricSheet.hostId == hostElement)
                    allRebarAndRebarSystem.Add(new ElementGroup(elementFabricSheet));
            }
            return allRebarAndRebarSystem;
        }
        /// <summary>
        /// Получить массив параметров перечисленных имен для данного элемента
        /// </summary>
        /// <param name="s"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static Parameter[] GetParametersList(string[] s, Element elem)
        {
            // The result is index-aligned with s: slot i receives the parameter whose lowercased
            // name equals s[i], and stays null when none is found. Because names are lowered
            // before comparison, entries of s must be lowercase to ever match.
            Parameter[] p = new Parameter[s.Count()];

            // koll counts the names still missing. Each successful match decrements it, and the
            // type-level search runs only while it is above zero.
            int koll = s.Count();
            Document doc = elem.Document;

            #region все параметры экземпляра
            ParameterSet par = elem.Parameters;
            foreach (var prm in par)
            {
                try
                {
                    bool Name_one = false;
                    Parameter pr = prm as Parameter;

                    // A parameter whose Definition throws, or an item that is not a Parameter, is
                    // caught below and simply skipped.
                    string pName = pr.Definition.Name.ToLower();

                    if (s.Contains(pName))
                    {
                        // When the matched parameter's Id.Value equals Const.idInvalid, the set is
                        // searched again for the first same-named parameter with that Id. That
                        // parameter replaces pr only if it passes uslovie.
                        if (pr.Id.Value == Const.idInvalid)
                        {
                            IEnumerable<Parameter> TASDas = from pr1 in par.Cast<Parameter>() where pr1.Definition.Name.ToLower().Equals(pName) && pr1.Id == new ElementId(Const.idInvalid) select pr1;
                            if (TASDas.Count() > 0)
                            {
                                Parameter p1 = TASDas.First();
                                if (uslovie(p1))
                                {
                                    pr = p1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Names not listed in s are flagged, so they are still tested by uslovie
                        // but never stored.
                        Name_one = true;
                    }
                    if (uslovie(pr))
                    {
                        if (!Name_one)
                        {
                            {
                                // Array.IndexOf returns the first position of the name, so if s
                                // lists a name twice only that first slot is filled. A later
                                // instance parameter with the same name overwrites the earlier
                                // one.
                                int i = Array.IndexOf(s, pName);
                                koll--;
                                p[i] = pr;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }
            }
            // если не все параметры были найдены в экземпляре, то  перебираем параметры типоразмера
            if (koll > 0)
            {
                // The type is consulted only when the element's type id differs from
                // Const.idInvalid. Its parameters fill the remaining slots, and the loop stops as
                // soon as koll reaches zero.
                ElementId typeElementId = elem.GetTypeId();
                if (typeElementId != new ElementId(Const.idInvalid))
                {
                    Element typeElement = doc.GetElement(typeElementId);
                    ParameterSet par1 = typeElement.Parameters;
                    foreach (var prm in par1)
                    {
                        if (koll <= 0)
                            break;
                        try
                        {
                            Parameter pr = prm as Parameter;
                            string pName = pr.Definition.Name.ToLower();

                            if (s.Contains(pName))
                            {
                                if (uslovie(pr))
                                {
                                    // Example: s = {"a","b"} where the instance supplies only "a".
                                    // Then koll is still 1 here, and the type's "b" fills p[1].
                                    int i = Array.IndexOf(s, pName);
                                    koll--;
                                    p[i] = pr;
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            #endregion
            return p;
        }

        /// <summary>
        /// Проверка уже созданных параметров в файле с учетом ограничений импорта во времени (если такие заданы)
        /// </summary>
        /// <param name="ListCheckTree"></param>
        /// <param name="FPE_list"></param>
        /// <param name="el"></param>
        /// <returns></returns>
        public static bool CheckExistParametersForDuplicate(List<IndexText> ListCheckTree, List<FullParameterElement> FPE_list, Element el)
        {
            foreach (var itemIndexText in ListCheckTree)
            {
                try
                {
                    // Each tree entry points by index into FPE_list. Its parameter p is the
                    // reference value, and p2 is the parameter of the same lowercased name found
                    // on el through Select_Parameter1.
                    Parameter p = FPE_list[itemIndexText.index].p;
                    Parameter p2 = Select_Parameter1(el, p.Definition.Name.ToLower());
                    // A missing counterpart counts as a difference, so the method returns true
                    // immediately.
                    if (p2 == null)
                    {
                        return true;
                    }
                    if (p == null)
                    {
                        return true;
                    }
                    // The value checks run in order: formatted value string, element id, raw
                    // double, raw string. The first kind that is set on p decides the entry. A
                    // match continues to the next entry, and any mismatch returns true.
                    if (!string.IsNullOrEmpty(p.AsValueString()) && !string.IsNullOrWhiteSpace(p.AsValueString()))
                    {
                        if (!string.IsNullOrEmpty(p2.AsValueString()) && !string.IsNullOrWhiteSpace(p2.AsValueString()))
                        {
                            // Without a range the two values must be equal. With HasRange,
                            // equality is not required: p2 only has to satisfy
                            // CopyProperty.InRange between begin and end, using mode 0 here, 1 for
                            // ids and strings, and 2 for doubles. Example: p "200" and p2 "200"
                            // with no range go on to the next entry, while p2 "300" returns true.
                            if (object.Equals(p2.AsValueString(), p.AsValueString()) && !itemIndexText.HasRange ||
                                itemIndexText.HasRange && CopyProperty.InRange(p2, itemIndexText.begin, itemIndexText.end, 0))
                            {
                                continue;
                            }
                        }
                        return true;
                    }
                    // A blank reference paired with a non-blank value on el is also a difference.
                    if ((string.IsNullOrEmpty(p.AsValueString()) || string.IsNullOrWhiteSpace(p.AsValueString())) &&
                        (!string.IsNullOrEmpty(p2.AsValueString()) && !string.IsNullOrWhiteSpace(p2.AsValueString())))
                        return true;
                    if (p.AsElementId() != null && p.AsElementId() != new ElementId(Const.idInvalid))
                    {
                        if (p2.AsElementId() != null && p2.AsElementId() != new ElementId(Const.idInvalid))
                        {
                            if ((p2.AsElementId() == p.AsElementId())&&!itemIndexText.HasRange
                                ||itemIndexText.HasRange && CopyProperty.InRange(p2, itemIndexText.begin, itemIndexText.end, 1))
                            {
                                continue;
                            }
                            else
                            {
                                return true;
                            }
                        }
                        return true;
                    }
                    // A double of exactly 0 on p is treated as unset, so control falls through to
                    // the string check instead of comparing numbers.
                    if (p.AsDouble() != 0)
                    {
                        if (p2.AsDouble() != 0)
                        {
                            if (p2.AsDouble() == p.AsDouble()&&!itemIndexText.HasRange
                                ||itemIndexText.HasRange&&CopyProperty.InRange(p2,itemIndexText.begin,itemIndexText.end,2))
                            {
                                continue;
                            }
                            return true;
                        }
                        return true;
                    }
                    if (!string.IsNullOrEmpty(p.AsString()) && !string.IsNullOrWhiteSpace(p.AsString()))
                    {
                        if (!string.IsNullOrEmpty(p2.AsString()) && !string.IsNullOrWhiteSpace(p2.AsString()))
                        {
                            if (object.Equals(p2.AsString(), p.AsString())&&!itemIndexText.HasRange
                                ||itemIndexText.HasRange&&CopyProperty.InRange(p2,itemIndexText.begin,itemIndexText.end,1))
                            {
                                continue;
                            }
                            return true;
                        }
                        return true;
                    }
                    
                        // When p has nothing set in any form, the entry matches only if p2's
                        // string is blank too.
                        if (string.IsNullOrEmpty(p2.AsString()) || string.IsNullOrWhiteSpace(p2.AsString()))
                        {
                            continue;
                        }
                        return true;
                    
                }
                catch (Exception)
                {
                    // Any exception while reading either parameter is treated as a difference.
                    return true;
                }
            }
            // false means every listed parameter on el agrees with its reference, which also holds
            // for an empty ListCheckTree.
            return false;
        }

        /// <summary>
        /// Имя типоразмера в Древо проекта (полное) или имя типа
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static string Show_Name_Family_Full(Element elem)
        {
            Document doc = elem.Document;
            ElementId id = elem.GetTypeId();
            Category cat = elem.Category;
            string word = string.Empty;
            // The combined family-and-type value is preferred when it exists and is non-empty.
            // Otherwise only the type name from SYMBOL_NAME_PARAM is returned, trying the type
            // first as a FamilySymbol and then as any ElementType. An element matching neither
            // yields an empty string.
            if (null != elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM))
            {
                if (!string.IsNullOrEmpty(elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString()))
                    return elem.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString();
            }
            FamilySymbol fi = doc.GetElement(id) as FamilySymbol;
            if (fi != null)
                word = fi.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();
            else if (fi == null)
            {
                ElementType fo = doc.GetElement(id) as ElementType;
                if (fo != null)
                    word = fo.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM).AsString();
            }
            return word;
        }

        public static Level GetLevelInformation(Element element)
        {
            // Returns null for elements not tied to a level, and also when the level id resolves
            // to something that is not a Level.
            if (element.LevelId.Equals(ElementId.InvalidElementId))
            {
                return null;
            }
            else
            {
                Level level = element.Document.GetElement(element.LevelId) as Level;
                return level;
            }
        }


        public static int Getinfo_Level(Document document, out List<Level> levels)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int num = 0;
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(document);
            ICollection<Element> levelElements = filteredElementCollector.OfClass(typeof(Level)).ToElements();
            levels = new List<Level>();
            // Each collected element is cast to Level, and only successful casts are counted. So
            // the return value always equals levels.Count, and levels keeps collector order.
            foreach (Element current in levelElements)
            {
                Level level = current as Level;
                if (level != null)
                {
                    num++;
                    stringBuilder.Append("\nLevel Name: " + level.Name);
                    stringBuilder.Append("\n\tElevation: " + level.Elevation.ToString());
                    stringBuilder.Append("\n\tProject Elevation: " + level.ProjectElevation.ToString());
                    levels.Add(level);
                }
            }
            stringBuilder.Append("\n\n There are " + num.ToString() + " levels in the document!");
            return num;
        }

        /// <summary>
        /// Получить имена материалов, используемых в составном (слоистом) объекте или материал несоставного объекта
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static string Get_material_Elem(Document doc, Element elem)
        {
            Element material_name = null;
            string name_material = string.Empty;
            // GetMaterialIds(false) requests non-paint materials only.
            ICollection<ElementId> ids = elem.GetMaterialIds(false);
            if (ids.Count != 0)
            {
                foreach (ElementId id in ids)
                {
                    material_name = doc.GetElement(id);
                    if (material_name != null)
                    {
                        // Each name is followed by ";", giving for example "A;B;". Ids that do not
                        // resolve to an element are skipped.
                        name_material += material_name.Name + ";";
                    }
                }
            }
            else
            {
                // Only when the element reports no material ids is the parameter named "материал"
                // read. It is used only if it passes uslovie and its element id differs from
                // Const.idInvalid, and then its formatted value is returned, or its raw string
                // when that value is null.
                Parameter p = Select_Parameter(elem, "материал");
                if (uslovie(p))
                {
                    if (p.AsElementId() != new ElementId(Const.idInvalid))
                        name_material = p.AsValueString() ?? p.AsString();
                }
            }
            return name_material;
        }
        /// <summary>
        /// Только цифры из строки 
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Only_Digital(string str)
        {
            // Keeps digits (anything char.IsNumber accepts), dots and commas in their original
            // order and drops everything else; null gives "". Example: "Ø12,5 мм" → "12,5". The
            // number of separators is not limited, so "1.2.3" stays "1.2.3".
            StringBuilder stringBuilder = new StringBuilder();
            if (str != null)
            {
                string text = str;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    bool flag = char.IsNumber(c) || c.ToString() == ".";
                    if (flag)
                    {
                        stringBuilder.Append(c);
                    }
                    bool flag2 = c.ToString() == ",";
                    if (flag2)
                    {
                        stringBuilder.Append(c);
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Только цифры из строки, разделитель заменить на разделитель из параметров
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Only_Digital(string str, string sep)
        {
            // Filters the same way as the one-argument overload, but replaces each comma with sep
            // while dots stay as they are. Example: "d=1,5" with sep "." gives "1.5", and "1.5" is
            // unchanged whatever sep is.
            StringBuilder stringBuilder = new StringBuilder();
            if (str != null)
            {
                string text = str;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    bool flag = char.IsNumber(c) || c.ToString() == ".";
                    if (flag)
                    {
                        stringBuilder.Append(c);
                    }
                    bool f = c.ToString() == ",";
                    if (f)
                    {
                        stringBuilder.Append(sep);
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Первые цифры в строке, только цифры
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetFirstDigital(string str)
        {
            // Collects digits, dots and commas; once something has been collected, the first
            // letter or punctuation character ends the scan. Dots and commas are punctuation but
            // are caught by the first test, so they never stop it. Whitespace does not stop it
            // either: "A500 12мм" gives "50012", because the leading "A" is passed over while
            // nothing is collected yet, the space is ignored, and "м" breaks the loop.
            StringBuilder stringBuilder = new StringBuilder();
            if (str != null)
            {
                string text = str;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    bool flag = char.IsNumber(c) || c.ToString() == "." || c.ToString() == ",";
                    if (flag)
                    {
                        stringBuilder.Append(c);
                    }
                    else
                    {
                        bool flag3 = (char.IsLetter(c) || char.IsPunctuation(c)) && stringBuilder.Length != 0;
                        if (flag3)
                        {
                            break;
                        }
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Только буквы из строки
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Only_Text(string str)
        {
            // Keeps only characters for which char.IsLetter is true, so digits, spaces and
            // punctuation vanish: "АБ-12 c" → "АБc". Null gives "".
            StringBuilder stringBuilder = new StringBuilder();
            if (str != null)
            {
                string text = str;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];
                    bool flag = char.IsLetter(c);
                    if (flag)
                    {
                        stringBuilder.Append(c);
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// преобразует строку к числу с необходимым разделителем
        /// </summary>
        /// <param name="str"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static double ConvertToDoubleSeparator(string str, char separator, System.Globalization.NumberFormatInfo format)
        {
            // The caller's NumberFormatInfo is changed in place and keeps the new separator after
            // the call. A read-only instance, such as the invariant culture's, makes this
            // assignment throw.
            format.NumberDecimalSeparator = separator.ToString();
            double r = Convert.ToDouble(str.Replace('.', separator), format);
            return r;
        }
        /// <summary>
        /// Accepts only digits, dots, commas and asterisks, with at most one dot and at most one
        /// comma in the whole string. So "10*2.5" is true, "1.2*3.4" false and "5 кг" false. An
        /// empty string returns true.
        /// </summary>
        public static bool Has_Only_DigitalStar(string str)
        {
            foreach (char c in str)
            {
                // проверка на наличие только цифр и разделителей
                if (char.IsNumber(c) || c.ToString() == "." || c.ToString() == "," || c.ToString() == "*")
                {
                    continue;
                }
                else
                {
                    return false;
                }
            }
            var countpointer = str.Count(c => (c.ToString() == "."));
            var countzapyataia = str.Count(c => (c.ToString() == ","));
            if ((countpointer > 1) || (countzapyataia > 1))
                return false;
            return true;
        }
        public static bool IsFormatCategoryId(string str)
        {
            try
            {
                // Succeeds when a hyphen directly followed by a digit appears anywhere, as in
                // "-2000" or "abc-5". Any failure, such as null input, is rethrown as a plain
                // Exception with a fixed message.
                string pattern = Regex.Escape("-") + "[0-9]";
                Regex reg = new Regex(pattern);
                Match Word = reg.Match(str);
                return Word.Success;
            }
            catch (Exception)
            {
                throw new Exception("Ошибка определения формата строки");
            }
        }
        public static bool IsFormatIdElement(string str)
        {
            try
            {
                // Succeeds when the string contains at least one ASCII digit anywhere, so "a1" is
                // true and "abc" is false.
                string pattern = "[0-9]";
                Regex reg = new Regex(pattern);
                Match Word = reg.Match(str);
                return Word.Success;
            }
            catch (Exception)
            {
                throw new Exception("Ошибка определения формата строки");
            }
        }
        
        public static bool HasParts(Document doc, ElementId id)
        {
            Element elem_name = doc.GetElement(id);
            // Scans every Part instance in the document and compares the host element id of each
            // part's first source with id; a part's other sources are not examined. Every call
            // walks all parts, so repeated calls cost a full scan each time.
            ElementCategoryFilter categoryFilter1 = new ElementCategoryFilter(BuiltInCategory.OST_Parts);
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            FilteredElementCollector collector1 = collector.WherePasses(categoryFilter1).WhereElementIsNotElementType();
            foreach (Element e in collector1)
            {
                Part p = (e as Part);
                if (p != null)
                {
                    if (p.GetSourceElementIds().First().HostElementId == id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool HasParts(FilteredElementCollector coll, Element elem)
        {
            // Runs the same test against a collector supplied by the caller, so one prepared
            // collection can be reused across elements. Items that are not a Part are ignored.
            foreach (Element e in coll)
            {
                Part p = (e as Part);
                if (p != null)
                {
                    if (p.GetSourceElementIds().First().HostElementId == elem.Id)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static Parameter GetParameterABC(Element elem)
        {
            Document doc = elem.Document;
            // The parameter is looked up by a fixed shared-parameter GUID, so it is found whatever
            // its display name. Revit returns null when the element has no such parameter.
            Guid g = Guid.Parse("be5a7083-1510-40b2-a346-8e3ddb9dc1dc");
            return elem.get_Parameter(g);
        }
        public static Parameter GetParameterWBS(Element elem)
        {
            Document doc = elem.Document;
            Guid g = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
            return elem.get_Parameter(g);
        }
        /// <summary>
        /// Получить строку параметра ABC_Код
        /// </summary>
        /// <param name="element">Строковое значение параметра</param>
        /// <returns></returns>
        public static string GetStringParameterABC(Element element)
        {
            // Sources are tried in order and the first non-empty text wins: the stacked-wall
            // reader for elements of the category tested numerically here, then the same reader
            // for ordinary walls that belong to a stacked wall, then ABCForDataStorage. If all are
            // empty, "" is returned.
            if ((long)SetABCMain.GetBuiltInCategory(element.Category) == -2003500L)//обработка составных стен
            {
                ABCStackedWall ABCwall = new ABCStackedWall();
                Wall wall = element as Wall;
                string word = ABCwall.GetTextABC(wall);
                if (!string.IsNullOrEmpty(word))
                {
                    return word;
                }
            }
            // A wall that does not belong to a stacked wall skips this branch and goes straight to
            // the data-storage lookup.
            if (SetABCMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls)//обработка слоев составной стены
            {
                ABCStackedWall ABCwall = new ABCStackedWall();
                Wall wall = element as Wall;
                if (wall != null && wall.IsStackedWallMember)
                {
                    string word = ABCwall.GetTextABC(wall);
                    if (!string.IsNullOrEmpty(word))
                    {
                        return word;
                    }
                }
            }
            ABCForDataStorage ABCForData = new ABCForDataStorage();
            // первый приоритет получить данные для Хранилища данных
            string value = ABCForData.GetTextABC(element);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return string.Empty;
        }
        /// <summary>
        /// Получить значение параметра ABC_Стоимость работ
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static string GetStringCost(Element element)
        {
            // The wall branches are the same as in GetStringParameterABC; only when they yield
            // nothing is the parameter with this GUID read.
            Guid g= Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
            if ((long)SetABCMain.GetBuiltInCategory(element.Category) == -2003500L)//обработка составных стен
            {
                ABCStackedWall ABCwall = new ABCStackedWall();
                Wall wall = element as Wall;
                string word = ABCwall.GetTextABC(wall);
                if (!string.IsNullOrEmpty(word))
                {
                    return word;
                }
            }
            if (SetABCMain.GetBuiltInCategory(element.Category) == BuiltInCategory.OST_Walls)//обработка слоев составной стены
            {
                ABCStackedWall ABCwall = new ABCStackedWall();
                Wall wall = element as Wall;
                if (wall != null && wall.IsStackedWallMember)
                {
                    string word = ABCwall.GetTextABC(wall);
                    if (!string.IsNullOrEmpty(word))
                    {
                        return word;
                    }
                }
            }
            // The formatted value string is returned first. If it is empty, the raw double is
            // returned through ToString, in Revit internal units and current-culture formatting. A
            // value of 0 or a missing parameter gives "".
            Parameter p =element.get_Parameter(g);
            if (p != null)
                if (!string.IsNullOrEmpty(p.AsValueString()))
                    return p.AsValueString();
            if (p != null && p.AsDouble() != 0)
                return p.AsDouble().ToString();
            return string.Empty;
        }
        /// <summary>
        /// Получить строку параметра ABC_WBS
        /// </summary>
        /// <param name="element">Строковое значение параметра</param>
        /// <returns></returns>
        public static string GetStringParameterWBS(Element element)
        {
                // Data storage is the first source. The shared parameter with the GUID below is
                // read only when storage returns nothing, and its AsString result is returned as
                // is, which may be null.
                WBSForDataStorage WBSForData = new WBSForDataStorage();
                string value = WBSForData.GetTextWBS(element);
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
                else
                {
                    Guid g = Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
                    Parameter parameter = element.get_Parameter(g);
                    if(parameter!=null)
                        return parameter.AsString();
                }
            return string.Empty;
        }
        /// <summary>
        /// Получить строковое представление параметра ABC
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetStringStorageWithoutIDElement(string value)
        {
            try
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // The string is normalised first, then the element id is taken as the text
                    // between "*#" and the next '#'. Example: "X*#12345#Y" yields the id "12345",
                    // which is longer than 2 characters, so the result is "X*##Y". Ids of up to 2
                    // characters are left in place.
                    value = CheckStringABCCorrectFormat(value);
                    // длина id элемента
                    int lengthindex = value.IndexOf("*#");
                    int ind2 = value.IndexOf('#', lengthindex + 2);
                    string id = value.Substring(lengthindex + 2, ind2 - lengthindex - 2);
                    string val_id = string.Empty;
                    if (id.Length > 2)
                    {
                        // Replace removes every occurrence of the id text, not only the one
                        // between the markers.
                        value = value.Replace(id, string.Empty);
                    }
                    return value;
                }
                return string.Empty;
            }
            catch (Exception)
            {
                // On failure, for example when the markers are absent and Substring throws, the
                // current value is returned. Because value was reassigned above, this may already
                // be the normalised form.
                return value;
            }
        }
        /// <summary>
        /// Проверка элемента на наличие параметра ABC
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static bool HasParameter(Element elem)
        {
            // Instance and type parameters are merged into one set and searched by display name
            // for either of the two spellings listed. A parameter that throws while its definition
            // is read is skipped.
            bool has = false;
            Document doc = elem.Document;
            ParameterSet par = elem.Parameters;
            ParameterSet par1 = new ParameterSet();
            ParameterSet parType = new ParameterSet();
            ElementId typeElementId = elem.GetTypeId();
            // The type is included only when the string form of the type id is not "-1".
            if (typeElementId.ToString() != "-1")
            {
                Element typeElement = doc.GetElement(typeElementId);
                parType = typeElement.Parameters;
            }
            foreach (Parameter prm in par)
            {
                par1.Insert(prm);
            }
            foreach (Parameter prm in parType)
            {
                par1.Insert(prm);
            }
            foreach (Parameter prm in par1)
            {
                try
                {
                    if (prm.Definition.Name == "ABC" || prm.Definition.Name == "АВС")
                    {
                        has = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return has;
        }
        /// <summary>
        /// Проверка элемента на наличие параметра ABC_WBS
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static bool HasParameterWBS(Element elem)
        {
            Guid g_wbs = Guid.Parse("be5a2704-1510-40b2-a346-8e3ddb9dc2dc");
            bool has = false;
            Document doc = elem.Document;
            ParameterSet par = elem.Parameters;
            ParameterSet par1 = new ParameterSet();
            ParameterSet parType = new ParameterSet();
            ElementId typeElementId = elem.GetTypeId();
            if (typeElementId.ToString() != "-1")
            {
                Element typeElement = doc.GetElement(typeElementId);
                parType = typeElement.Parameters;
            }
            foreach (Parameter prm in par)
            {
                par1.Insert(prm);
            }
            foreach (Parameter prm in parType)
            {
                par1.Insert(prm);
            }
            return has;
        }
        public static IEnumerable<ElementId> GetElementsIDFromAllPlans(Document doc)
        {
            // Seeds the list with the ids from GetAllElementsIDActiveView. Then, for every plan
            // view that can be printed, it adds the non-type elements visible in that view whose
            // category passes CategoriesABC.IsCategoryABC and whose id is not already in the list.
            List<ElementId> elemensAll = new List<ElementId>(GetAllElementsIDActiveView(doc));
            List<Type> elementTypes = new List<Type>();
            elementTypes.Add(typeof(ViewPlan));
            ElementMulticlassFilter multiclassFilter = new ElementMulticlassFilter(elementTypes);
            IEnumerable<View> plans = new FilteredElementCollector(doc).WherePasses(multiclassFilter).Cast<View>().Where<View>(v => v.CanBePrinted);
            foreach (View plan in plans)
            {
                try
                {
                    // The filter is lazy and runs inside AddRange. An exception while collecting
                    // one plan is swallowed, so the remaining plans are still processed.
                    // List.Contains is a linear search, so the cost grows with the number of ids
                    // gathered.
                    IEnumerable<ElementId> elements =
                    new FilteredElementCollector(doc, plan.Id).WhereElementIsNotElementType().ToElementIds()
                    .Where<ElementId>(e => doc.GetElement(e).Category != null && CategoriesABC.IsCategoryABC(doc.GetElement(e).Category) && !elemensAll.Contains(e));
                    elemensAll.AddRange(elements);
                }
                catch (Exception ex)
                {

                }
            }
            return elemensAll;
        }

        public static IEnumerable<ElementId> GetAllElementsActiveViewWithABC(Document doc)
        {
            View activeView = doc.ActiveView;
            FilteredElementCollector collector = new FilteredElementCollector(doc, activeView.Id);
            // Keeps every element id in the active view that passes ExistABC and whose built-in
            // category passes IsCategoryABC. ExistABC runs before the category null check.
            List<ElementId> elements = collector.ToElementIds()
                                        .Where(e => ExistABC(doc.GetElement(e)) &&
                                        doc.GetElement(e).Category != null &&
                                        CategoriesABC.IsCategoryABC(SetABCMain.GetBuiltInCategory(doc.GetElement(e).Category))).ToList();
            // Assemblies are gathered from the whole document, not just the view. Each one is
            // added if the active view reports it visible under the temporary hide/isolate mode
            // and it passes ExistABC.
            ElementClassFilter filterGroup = new ElementClassFilter(typeof(AssemblyInstance));
            FilteredElementCollector GroupsInModel = new FilteredElementCollector(doc);
            ICollection<Element> g = GroupsInModel.WherePasses(filterGroup).ToElements();
            foreach (Element gi in g)
            {
                if (activeView.IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, gi.Id) && ExistABC(gi))
                    elements.Add(gi.Id);
            }
            return elements;
        }
    }
}
