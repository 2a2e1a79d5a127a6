/*
 * Builds JSON text that describes one Revit element for an estimate, using Newtonsoft.Json to
 * serialise an ElementJson tree. Each tree holds a name, id, category type, main material, an
 * attribute list built from a name-to-value dictionary, an estimate-properties string, and nested
 * Parts_ entries. The nested entries can be rebar, paint, compound-structure layers, stacked-wall
 * members, or stair landings and runs. GetJson handles plain elements, GetJsonMulty layered ones,
 * GetJsonStairs stairs, and GetJsonStackedWall, which calls the out-parameter overloads of GetJson
 * and GetJsonMulty once per member wall. The rebar path also writes the public fields as side
 * outputs, so a caller reads them after a call on the same instance. Four of the six public
 * builders catch any exception and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using VCRevitRibbonUtil;
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json;
using static DormeVio.JSON;

namespace SOLMEREN
{
    public class Json
    {
        public List<RebarJSON> rebarList;
        /// <summary>
        /// Set from RebarParts.listRebarTypeShape only when a call finds rebar with withRebar on.
        /// Otherwise it keeps whatever an earlier call on this instance left.
        /// </summary>
        public List<GroupRebar> groupRebars;
        /// <summary>
        /// Set from RebarParts.listRebar under the same condition as groupRebars, so the two fields
        /// always come from the same RebarParts.
        /// </summary>
        public List<GroupRebar> groupRebarsParameter;
        /// <summary>
        /// Written only by the first GetJson overload, whenever RebarParts reports a non-null list.
        /// This happens even when withRebar is false.
        /// </summary>
        public List<ElementId> listRebarArea;
        /// <summary>
        ///  Формирование элемента строки для формирования сметы. Без НДС
        /// </summary>
        /// <param name="elem"> Элемент, который имеет валидный сгенерированный параметр SOLMEREN_относительный путь</param>
        public string GetJson(Element elem, Dictionary<string, string> parameters, bool withRebar, string lastSolmeren)
        {
            // Any exception in the steps below makes the method return null, so a caller sees only
            // success or null and never a partly built JSON.
            try
            {
                 ElementId id = elem.Id;
                 Document doc = elem.Document;
                 ElementJson ej = new ElementJson();
                 // The name joins GetName (which adds name and number for rooms), the element name
                 // and the id. For id 12345 the name ends in "  ID=12345".
                 ej.Name = GetName(elem)+" "+ elem.Name+ "  ID="+ id.ToString();

                 //Покраска
                List<ElementId> typesPaint = new List<ElementId>();
                // IsPainted returns a count and fills typesPaint. The count sizes the parts array,
                // while the paint loop writes one slot per id in typesPaint, so the two have to
                // agree.
                int countPaint = Paint.IsPainted(elem, out typesPaint);
                int countRebar = 0;

                // ищем арматуру
                RebarParts rb = new RebarParts(elem);
                // The rebar area list is kept whenever it exists, independent of withRebar.
                if (rb.listRebarArea != null)
                    listRebarArea = rb.listRebarArea;

                // Without withRebar, countRebar stays 0. No rebar parts are added and no rebar
                // text is appended to the estimate string.
                if (withRebar)
                    countRebar = rb.countRebar;

                // Rebar parts fill the first slots and paint parts follow. For example, 3 rebar
                // and 2 paints give 5 slots: rebar in 0–2 and paint in 3–4.
                Parts_[] parts = new Parts_[countRebar + countPaint];
                string idMR = string.Empty;
                string nameMR = string.Empty;
                //Поиск единственного материала основы
                var materialEL = elem.GetMaterialIds(false);
                var q = materialEL.Count;
                if (q == 1)
                {
                    ElementId idM = materialEL.First();
                    // Invalid ids are skipped so idMR and nameMR stay empty and the later
                    // fallbacks get their turn.
                    if (idM != null && idM.Value != Const.idInvalid)
                    {
                        idMR = idM.ToString();
                        nameMR = elem.Document.GetElement(idM).Name;
                    }

                }
                else if (materialEL.Count > 1)
                {
                    // For windows, every valid material name is joined with ';', for example
                    // "Стекло;Дерево". idMR stays empty in this case.
                    if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_Windows)
                    {

                        foreach (ElementId idM in materialEL)
                        {
                            if (idM.Value == Const.idInvalid) continue;

                            string name = elem.Document.GetElement(idM).Name;
                            if(!string.IsNullOrEmpty(name)) { if (nameMR == string.Empty) nameMR = name; else nameMR = nameMR + ";" + name; }
                        }
                    }
                    // Pipe fittings take only the name of the last material id and leave idMR
                    // empty.
                    if (SetABCMain.GetBuiltInCategory(elem.Category) == BuiltInCategory.OST_PipeFitting)
                    {
                        ElementId idM = materialEL.Last();
                        nameMR = elem.Document.GetElement(idM).Name;
                    }
                }
                
                if (string.IsNullOrEmpty(nameMR))
                {
                    // Reached only when no name was found yet, for example with zero material ids
                    // or a category not handled above.
                    if (elem.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM) != null)
                    {
                        ElementId idM = elem.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).AsElementId();
                        if (idM != null && idM.Value != Const.idInvalid)
                        {
                            idMR = idM.ToString();
                            nameMR = elem.Document.GetElement(idM).Name;
                        }

                    }

                }
                // When the "adsk_материал" parameter is missing, the text "Материал не выбран" is
                // used. When the parameter exists but gives an empty value string, nameMR stays
                // empty.
                if (string.IsNullOrEmpty(nameMR))
                {
                    // вдруг это ADSK
                    string nameMATadsk = "Материал не выбран";
                    var pr = Class1.Select_Parameter1(elem, "adsk_материал");
                    if (pr != null)
                    {
                        nameMATadsk = pr.AsValueString();
                    }
                    if (!string.IsNullOrEmpty(nameMATadsk))
                    {
                        nameMR = nameMATadsk;
                    }
                }
               
                // основной материал
                ej.Material = new MaterialEl() { Name = nameMR, ID = idMR };
                // The estimate string is split on '?' and rebuilt item by item into
                // notIndexSOLMEREN, so each item in the result is preceded by '?'.
                string notIndexSOLMEREN = string.Empty;
                // Normalises null to empty so Split below works and yields only an empty item,
                // which is skipped.
                if (string.IsNullOrEmpty(lastSolmeren))
                {
                    lastSolmeren = String.Empty;
                }
                string[] solmerenSplit = lastSolmeren.Split('?');
                foreach (string item in solmerenSplit)
                {
                    if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                    {
                        continue;
                    }
                    // Items containing '!' pass through unchanged. Paint parts use the same '!'
                    // prefix on their IDs.
                    if (item.Contains("!"))
                    {
                        notIndexSOLMEREN += "?" + item;
                        continue;
                    }

                    string i = item;
                    // The test is on the whole string, not the item. One '#' anywhere sends every
                    // item into the tag-rewrite branch. With no '#', each item gets "*#<id>#@"
                    // appended: "?A?B" with id 77 becomes "?A*#77#@?B*#77#@".
                    if (!lastSolmeren.Contains('#'))
                    {
                        
                        if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                        {
                            continue;
                        }
                        notIndexSOLMEREN += "?" + i + "*#"+ id.ToString() + "#@";
                    }
                    else
                    {
                        // The index is the text between "*#" and the next '#'. When there is no
                        // "*#", ind2 is searched from position 1, but the ind test below still
                        // rejects the item.
                        int ind = i.IndexOf("*#");
                        int ind2 = i.IndexOf("#", ind + 2);
                        if (ind != -1 && ind2 != -1)
                        {          
                            string ids = id.ToString();
                            // индекс текущего значения
                            string iReplace = i.Substring(ind+2, ind2 - ind-2);
                            string value = string.Empty;
                            // Only indices longer than two characters and without a '.' are
                            // swapped for the current id. With id 777, "?X*#12345#@" becomes
                            // "?X*#777#@", while "*#0#" or "*#2.1#" stay as they are. Replace
                            // changes every occurrence of the index text in the item.
                            if(iReplace.Length > 2 && !iReplace.Contains('.'))
                            {
                                if (i.Contains("arm_"))
                                {
                                    i = i.Replace(iReplace, "arm_"+id.ToString());
                                }
                                else
                                {
                                    i = i.Replace(iReplace, id.ToString());
                                }
                                
                            }
                         
                        }
                        else
                        {
                            // Items with no "*#…#" pair get the tag inserted where "*@" appears:
                            // "?X*@" with id 777 becomes "?X*#777#@".
                            i = i.Replace("*@", "*#" + id.ToString() + "#@");
                        }
                       
                        notIndexSOLMEREN += "?" + i;
                    }
                }
                lastSolmeren = notIndexSOLMEREN;
                
                ej.ID = id.ToString();
                
                ej.Type = elem.Category.Name;

                //Установка параметров
                int n = parameters.Count();

                // With an empty dictionary, Attributes stays null.
                if (n != 0)
                {
                    ej.Attributes = new Attribut[n];

                    // ElementAt walks the dictionary each time, so the attribute order is the
                    // dictionary's enumeration order.
                    for (int i = 0; i < n; i++)                  
                    {   
                        string unit = string.Empty;
                        string name = parameters.ElementAt(i).Key;
                        string value = parameters.ElementAt(i).Value;
                        // Unless the lower-cased name is a parameter exception, dots become
                        // commas, so "2.5" becomes "2,5". Then "***" is turned back into "=".
                        if(!Class1.isParameterException(name.ToLower())) 
                            value = value.Replace(".", ",");
                        
                        value = value.Replace("***", "=");
                        // A unit is attached only when Has_Only_Digital accepts the trimmed value.
                        // Other values get an empty unit.
                        if (Class1.Has_Only_Digital(value.Trim()))
                            unit = Class1.GetUnit(name);

                        ej.Attributes[i] = new Attribut() { Name = name, Value = value.Trim(), Unit = unit };
                    }
                }
                int indexEl = 0;


                ej.Type = elem.Category.Name;

                //арматура если это ж/б конструкции
                if (countRebar != 0)
                {
                    // Rebar parts are copied into the first slots. JsonRebars must not hold more
                    // entries than countRebar, or the write overruns and the method returns null.
                    foreach (Parts_ p in rb.JsonRebars)
                    {
                        parts[indexEl] = p;
                        indexEl++;
                    }
                    // The rebar estimate text is appended after the rewrite loop, so its items are
                    // not re-tagged with this element's id.
                    lastSolmeren += rb.valSOLMERENString;
                    groupRebars = rb.listRebarTypeShape;
                    groupRebarsParameter = rb.listRebar;
                    
                }
                
                // Each paint becomes a part with ID "!"+paint id, material ID "1", and two
                // attributes: net and gross area in м2. The areas are written with
                // double.ToString, so the separator follows the current culture.
                if (countPaint != 0)
                {
                    foreach(ElementId idM in typesPaint)
                    {
                        double area = Paint.GetAreaPaint(elem, idM);
                        double areaBr = Paint.GetAreaPaintBrutto(elem, idM);
                        Parts_ p = new Parts_();
                        p.Name = "Краска: " + doc.GetElement(idM).Name;
                        p.ID = "!"+idM.ToString();
                        p.Type = elem.Category.Name;
                        p.Material = new MaterialEl() { Name = doc.GetElement(idM).Name, ID = "1" };
                        p.Attributes = new Attribut[2];
                        p.Attributes[0] = new Attribut() { Name = "Площадь", Value = area.ToString(), Unit = "м2" };
                        p.Attributes[1] = new Attribut() { Name = "Площадь брутто", Value = areaBr.ToString(), Unit = "м2" };

                        parts[indexEl] = p;
                        indexEl++;
                    }
                }
                // TrimStart removes only whitespace. The leading '?' of the first item stays.
                ej.EstimateProperties = lastSolmeren.TrimStart();
                ej.Parts = parts;
                // Slots that were counted but not filled serialise as null entries in Parts.
                string json = JsonConvert.SerializeObject(ej);
                return json;
            }
            catch (System.Exception) {
                return null;
            }
        }
        /// <summary>
        ///  Формирование элемента строки для формирования сметы. Без НДС
        /// </summary>
        /// <param name="elem"> Элемент, который имеет валидный сгенерированный параметр SOLMEREN_относительный путь</param>
        public string GetJson(Element elem, Dictionary<string, string> parameters, out ElementJson el, string lastSolmeren)
        {
            // On success the method returns "1" and hands the built element out through el. On any
            // exception el is null and the return is null. No JSON text is produced here.
            try
            {
                el = new ElementJson();
                // The material name is the element's own name, not a material's name. Its ID is
                // the first material id, or empty when there is none.
                el.Name = Class1.Show_Name_Family_Full(elem)+"  ID="+elem.Id.ToString();
                string idMR = string.Empty;
                var materialEL = elem.GetMaterialIds(false);
                if (materialEL.Count > 0)
                {
                    idMR = elem.GetMaterialIds(false).First().ToString();
                }
                el.Material = new MaterialEl() { Name = elem.Name, ID = idMR };
                string solmerenFull = string.Empty;
                if (string.IsNullOrEmpty(lastSolmeren))
                {
                    lastSolmeren = String.Empty;
                }

                // Only strings without any '#' are rewritten: "?A?B" with id 5 becomes
                // "?A*#5#@?B*#5#@". Items with '!' get tagged too. Strings that already hold '#'
                // are kept unchanged.
                if (!lastSolmeren.Contains('#'))
                {
                    string[] solmerenSplit = lastSolmeren.Split('?');
                    foreach (string item in solmerenSplit)
                    {
                        if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                        {
                            continue;
                        }
                        solmerenFull = solmerenFull + "?" + item + "*#" + elem.Id.ToString() + "#@";
                    }
                    lastSolmeren = solmerenFull;
                }
                el.EstimateProperties = lastSolmeren;
                el.ID = elem.Id.ToString();

                el.Type = elem.Category.Name;
                //Установка параметров
                int n = parameters.Count();

                if (n != 0)
                {
                    el.Attributes = new Attribut[n];

                    for (int i = 0; i < n; i++)
                    {

                        // Unlike the first overload, there is no dot-to-comma conversion and no
                        // trimming. Only "***" is turned back into "=".
                        string value = parameters.ElementAt(i).Value;
                        value = value.Replace("***", "=");
                        string name = parameters.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(value))
                        {
                            unit = Class1.GetUnit(name);
                        }
                        el.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = unit };
                    }
                }

                // "1" is only a success marker. Callers such as GetJsonStackedWall read the
                // element from el.
                return "1";
            }
            catch (System.Exception)
            {
                el = null;
                return null;
            }
        }
        /// <summary>
        ///  Формирование элемента строки для формирования сметы. Без НДС  для многослойного элемента
        /// </summary>
        /// <param name="elem"> Элемент, который имеет валидный сгенерированный параметр SOLMEREN_относительный путь</param>
        public string GetJsonMulty(Element elem, IList<CompoundStructureLayer> CSL, ExternalCommandData cData, bool withRebar, string solmerenParam)
        {
            // The element-level attributes come from CollectParametersForABC called with "высота".
            // Each compound layer adds one nested part, followed by rebar and paint parts.
            try
            {
                Document doc = elem.Document;
                string solmerenObj = string.Empty;
                string p = string.Empty;
                p = Class1.CollectParametersForABC(cData, elem, true, "высота", Class1.Action.set);

                Dictionary<string, string> pr = Class1.GetDictionaryParameters(p);
                int countRebar = 0;
                //Арматура проверка
                RebarParts rb = new RebarParts(elem);
                // rb is never null after new, so only withRebar decides whether rebar is counted.
                if (rb != null &  withRebar)
                {
                    countRebar = rb.countRebar;

                }
                //Покраска
                List<ElementId> typesPaint = new List<ElementId>();
                int countPaint = Paint.IsPainted(elem, out typesPaint);
                
                int n = pr.Count();
                ElementJson itemElement = new ElementJson();

                // The layout is layers, then rebar, then paint. For example, 3 layers, 2 rebar and
                // 1 paint give 6 slots: layers in 0–2, rebar in 3–4, paint in 5.
                Parts_[] parts = new Parts_[CSL.Count() + countRebar + countPaint];

                if (n != 0)
                {
                    itemElement.Attributes = new Attribut[n];

                    for (int i = 0; i < n; i++)
                    {

                        string value = pr.ElementAt(i).Value;
                        value = value.Replace("***", "=");
                        string name = pr.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(value))
                        {
                            unit = Class1.GetUnit(name);
                        }
                        // Every element-level attribute gets GetUnit(name) as its unit, whatever
                        // the value looks like.
                        itemElement.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = Class1.GetUnit(name) };
                    }
                }
                
                // Покрытие
                var materialEL = elem.GetMaterialIds(false);
                var q = materialEL.Count();
                ElementId id = elem.Id;
                itemElement.ID = id.ToString();
                // The element material name is always empty here. Its ID is the first material id,
                // or "-1" when there is none.
                if (q != 0)
                {
                    itemElement.Material = new MaterialEl() { Name = string.Empty, ID = elem.GetMaterialIds(false).First().ToString() };

                }
                else
                {
                    itemElement.Material = new MaterialEl() { Name = string.Empty, ID = "-1" };
                }
                itemElement.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + id.ToString();
                string solmerenFull = string.Empty;
                if (!string.IsNullOrEmpty(solmerenParam))
                {
                    solmerenFull = solmerenParam;
                }
                string notIndexSOLMEREN = string.Empty;
                // The same estimate-string rewrite as in GetJson: '!' items pass through, items
                // are tagged with the id when there is no '#', and long indices are swapped when
                // there is one.
                string[] solmerenSplit = solmerenFull.Split('?');
                foreach (string item in solmerenSplit)
                {
                    if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                    {
                        continue;
                    }
                    if (item.Contains("!"))
                    {
                        notIndexSOLMEREN += "?" + item;
                        continue;
                    }

                    string i = item;
                    if (!solmerenFull.Contains('#'))
                    {

                        if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                        {
                            continue;
                        }
                        notIndexSOLMEREN += "?" + i + "*#" + id.ToString() + "#@";
                    }
                    else
                    {
                        int ind = i.IndexOf("*#");
                        int ind2 = i.IndexOf("#", ind + 2);
                        if (ind != -1 && ind2 != -1)
                        {
                            // индекс текущего значения
                            string iReplace = i.Substring(ind + 2, ind2 - ind - 2);
                            string value = string.Empty;
                            if (iReplace.Length > 2 && !iReplace.Contains('.'))
                            {
                                if (i.Contains("arm_"))
                                {
                                    i = i.Replace(iReplace, "arm_" + id.ToString());
                                }
                                else i = i.Replace(iReplace, id.ToString());

                            }

                        }
                        else
                        {
                            i = i.Replace("*@", "*#" + id.ToString() + "#@");
                        }

                        notIndexSOLMEREN += "?" + i;
                    }
                }
                solmerenFull = notIndexSOLMEREN;

                //Формирование вложенный объектов слой
                int j = 0;
                // j is both the layer's position and its part ID ("0", "1", …). It is also used in
                // the "#j#" tag normalisation below.
                foreach (CompoundStructureLayer comp in CSL)
                {
                    ElementId id1 = comp.MaterialId;
                    int id2 = comp.LayerId;
                    ElementId idFunc = new ElementId(id2);


                    string nameLayer = string.Empty;
                  
                    // A material id whose text is "-1" means no material, and the layer is named
                    // "Не назначено".
                    if (id1.ToString() == "-1")
                    {
                        nameLayer = "Не назначено";
                    }
                    else
                        nameLayer = doc.GetElement(id1).Name;
                        

                    // A bare "#j#" tag is turned into "*#j#" unless one already exists. Example:
                    // for layer 0, "?W#0#@" becomes "?W*#0#@".
                    if (!solmerenFull.Contains("*#" + j.ToString() + "#"))
                        solmerenFull = solmerenFull.Replace("#" + j.ToString() + "#", "*#" + j.ToString() + "#");
                    string materialName = string.Empty;
                    string materialIndex = string.Empty;

                    // Layer width is in feet. Multiplying by 304.8 gives millimetres, rounded to
                    // one decimal: 0.5 ft gives 152.4, written with the current culture's
                    // separator plus " мм".
                    string thicknesLayer = Math.Round((comp.Width * 304.8),1).ToString() + " мм";
                    string newp = Class1.CollectParametersForSOLMEREN_multy(cData, elem, comp, thicknesLayer, string.Empty, Class1.Action.set);
                    Dictionary<string, string> newpr = Class1.GetDictionaryParameters(newp);
                    int newn = newpr.Count();

                    Parts_ secondItem = new Parts_();

                    secondItem.Name = "Слой " + j.ToString();
                    secondItem.ID = j.ToString();
                    secondItem.Type = elem.Category.Name;
                    // Both branches use the same name. Only the ID differs: "-1" for the invalid
                    // id, otherwise the material id text.
                    if (id1 == new ElementId(Const.idInvalid))
                    {
                        materialName = nameLayer;
                        materialIndex = "-1";
                    }
                    else
                    {
                        materialName = nameLayer;
                        materialIndex = id1.ToString();
                    }
                    secondItem.Material = new MaterialEl() { Name = materialName, ID = materialIndex };
                    secondItem.Attributes = new Attribut[newn];

                    for (int i = 0; i < newn; i++)
                    {
                        string name = newpr.ElementAt(i).Key;
                        string value = newpr.ElementAt(i).Value;
                        if (!Class1.isParameterException(name.ToLower()))
                        {
                            value = value.Replace(".", ",");
                        }
                        value = value.Replace("***", "=");
                        string unit = string.Empty;
                        string lastString = value;
                        // Only the text before "&*" is tested for digits, while the whole value is
                        // stored. For "12&*abc", the test runs on "12".
                        int indexSecondStar = value.IndexOf("&*");
                        if (indexSecondStar != -1)
                            lastString = value.Substring(0, indexSecondStar);
                        if (Class1.Has_Only_Digital(lastString))
                            unit = Class1.GetUnit(name);
                        secondItem.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = unit };
                    }
                    parts[j] = secondItem;
                    j++;
                }
                int z = j;

                itemElement.Type = elem.Category.Name;
                //арматура если это ж/б конструкции
                if (countRebar != 0)
                {
                    // Rebar parts continue right after the last layer slot.
                    foreach (Parts_ p2 in rb.JsonRebars)
                    {
                        parts[j] = p2;
                        j++;
                    }
                    solmerenFull += rb.valSOLMERENString;
                    groupRebars = rb.listRebarTypeShape;
                    groupRebarsParameter = rb.listRebar;

                }
                //покраска
                if (countPaint != 0)
                {
                    foreach (ElementId idP in typesPaint)
                    {
                        double area = Paint.GetAreaPaint(elem, idP);
                        double areaBr = Paint.GetAreaPaintBrutto(elem, idP);
                        Parts_ p2 = new Parts_();
                        p2.Name = "Краска: " + doc.GetElement(idP).Name;
                        // Paint parts keep the '!' ID prefix, which matches the '!' items that the
                        // rewrite passes through.
                        p2.ID = "!"+idP.ToString();
                        p2.Type = elem.Category.Name;
                        p2.Material = new MaterialEl() { Name = doc.GetElement(idP).Name, ID = "1" };
                        p2.Attributes = new Attribut[2];
                        p2.Attributes[0] = new Attribut() { Name = "Площадь", Value = area.ToString(), Unit = "м2" };
                        p2.Attributes[1] = new Attribut() { Name = "Площадь брутто", Value = areaBr.ToString(), Unit = "м2" };
                        parts[j] = p2;
                        j++;
                    }
                }
                // Trim removes whitespace at both ends, unlike the TrimStart used in GetJson.
                itemElement.EstimateProperties = solmerenFull.Trim();
                itemElement.Parts = parts;

                string ex = string.Empty;
                string jsone = JsonConvert.SerializeObject(itemElement);
                return jsone;

            }
            catch(System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        ///  Формирование элемента строки для формирования сметы. Без НДС  для многослойного элемента
        /// </summary>
        /// <param name="elem"> Элемент, который имеет валидный сгенерированный параметр SOLMEREN_относительный путь</param>
        public string GetJsonMulty(Element elem, IList<CompoundStructureLayer> CSL, ExternalCommandData cData, out ElementJson el,
            int n, string solmerenParam)
        {
            // There is no try here, so any exception reaches the caller. n is a prefix for layer
            // IDs, which lets parts from several member walls stay distinct.
            Document doc = elem.Document;
            string solmerenObj = string.Empty;
            string p = string.Empty;
            p = Class1.CollectParametersForABC(cData, elem, true, "высота", Class1.Action.set);

            Dictionary<string, string> pr = Class1.GetDictionaryParameters(p);
            el = new ElementJson(); ;
            int count = pr.Count();

            if (count != 0){
                el.Attributes = new Attribut[count];   

                for (int i = 0; i < count; i++){

                    string value = pr.ElementAt(i).Value;
                    value = value.Replace("***", "=");
                    string name = pr.ElementAt(i).Key;
                    string unit = string.Empty;
                    if (Class1.Has_Only_Digital(value)){
                        unit = Class1.GetUnit(name);
                    }
                    el.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = unit };
                }
            }

            // Покрытие
            el.ID = elem.Id.ToString();
            // First throws when the element has no material ids. With no try here, that exception
            // goes to the caller.
            el.Material = new MaterialEl() { Name = elem.Name, ID = elem.GetMaterialIds(false).First().ToString() };
            el.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem.Id.ToString();

            string solmerenFull = string.Empty;
            if (!string.IsNullOrEmpty(solmerenParam))
            {
                solmerenFull = solmerenParam;
            }

            //Формирование вложенных объектов в слой
            Parts_[] parts = new Parts_[CSL.Count()];
            int j = 0;
            foreach (CompoundStructureLayer comp in CSL)
            {
                
                // The check looks for "*#"+j with no closing '#'. An existing "*#12#" therefore
                // also counts for j = 1 and leaves "#1#" unconverted.
                if (!solmerenFull.Contains("*#" + j.ToString()))
                    solmerenFull = solmerenFull.Replace("#" + j.ToString() + "#", "*#" + j.ToString() + "#");
                ElementId id1 = comp.MaterialId;
                ElementId id2 = new ElementId(comp.LayerId);

                string nameLayer = string.Empty;
                string materialIndex = string.Empty;

                // A material id of "-1" gives the name "-" and ID "-1". Any other id is looked up
                // in the document.
                switch (id1.ToString())
                {
                    case "-1":
                        nameLayer = "-";
                        materialIndex = "-1";
                        break;
                    default:
                        nameLayer = doc.GetElement(id1).Name;
                        materialIndex = id1.ToString();
                        break;
                }

                // Unlike the other layered builder, the width is not rounded.
                string thicknesLayer = (comp.Width * 304.8).ToString() + " мм";
                string newp = Class1.CollectParametersForSOLMEREN_multy(cData, elem, comp, thicknesLayer, string.Empty, Class1.Action.set);
                Dictionary<string, string> newpr = Class1.GetDictionaryParameters(newp);
                int newn = newpr.Count();

                Parts_ secondItem = new Parts_();
                // j is padded to two digits, so n = 2 and j = 3 give "Слой 203" and ID "203".
                secondItem.Name = "Слой " + n.ToString() + j.ToString("00");
                secondItem.ID = n.ToString()+j.ToString("00");
                secondItem.Type = elem.Category.Name;
                secondItem.Material = new MaterialEl() { Name = nameLayer, ID = materialIndex };

                secondItem.Attributes = new Attribut[newn];

                // A failure while filling attributes is swallowed. The layer part is still added,
                // with the slots filled before the failure and nulls after.
                try
                {
                    for (int i = 0; i < newn; i++)
                    {
                        // Layer values are stored as returned, with no "***" or dot conversion.
                        string value = newpr.ElementAt(i).Value;
                        string name = newpr.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(value))
                        {
                            unit = Class1.GetUnit(name);
                        }
                        secondItem.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = unit };

                    }

                }
                catch (System.Exception)
                {
                }
                parts[j] = secondItem;
                j++;
            }
            el.EstimateProperties = solmerenFull;
            el.Parts = parts;
            // The Type here carries the element id suffix, unlike the plain category name used
            // elsewhere.
            el.Type = elem.Category.Name + "  ID=" + elem.Id.ToString();
            string jsone = JsonConvert.SerializeObject(el);

            return jsone;
        }
        /// <summary>
        ///  Формирование элемента строки для формирования сметы. Без НДС  для лестницы
        /// </summary>
        /// <param name="elem"> Элемент, который имеет валидный сгенерированный параметр SOLMEREN_относительный путь</param>
        public string GetJsonStairs(Element elem, ExternalCommandData cData, string solmerenParam)
        {
            // Builds up to two nested parts, one for the first landing and one for the first run,
            // and tags their estimate items as "*#1#" and "*#2#".
            try
            {
                Document doc = elem.Document;
                string solmerenObj = string.Empty;
                string p = string.Empty;
                p = Class1.CollectParametersForABC(cData, elem, true, "высота", Class1.Action.set);

                Dictionary<string, string> pr = Class1.GetDictionaryParameters(p);
                // For an element that is not Stairs, stair is null. The first stair call then
                // throws and the method returns null.
                Stairs stair = elem as Stairs;
                ElementJson itemElement = new ElementJson();
                int n = pr.Count();

                if (n != 0)
                {
                    itemElement.Attributes = new Attribut[n];

                    for (int i = 0; i < n; i++)
                    {

                        string value = pr.ElementAt(i).Value;
                        value = value.Replace("***", "=");
                        string name = pr.ElementAt(i).Key;
                        string unit = string.Empty;
                        if (Class1.Has_Only_Digital(value))
                        {
                            unit = Class1.GetUnit(name);
                        }
                        itemElement.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = unit };
                    }
                }
                ElementId id = elem.Id;
                itemElement.ID = id.ToString();
                // Покрытие
                string materialIndex = string.Empty;
                var materialEL = elem.GetMaterialIds(false);

                if (materialEL.Count > 0)
                {
                    materialIndex = elem.GetMaterialIds(false).First().ToString();
                }
                else
                {
                    materialIndex = "-1";
                }
                itemElement.Material = new MaterialEl() { Name = elem.Name, ID = materialIndex };
                itemElement.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem.Id.ToString();

                string solmerenFull = string.Empty;
                if (!string.IsNullOrEmpty(solmerenParam))
                {
                    solmerenFull = solmerenParam;
                }

                // The same rewrite as in GetJson, except that items containing '!' are not passed
                // through untouched.
                string notIndexSOLMEREN = string.Empty;
                string[] solmerenSplit = solmerenFull.Split('?');
                foreach (string item in solmerenSplit)
                {
                    if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                    {
                        continue;
                    }

                    string i = item;
                    if (!solmerenFull.Contains('#'))
                    {

                        if (string.IsNullOrEmpty(item) || string.IsNullOrWhiteSpace(item))
                        {
                            continue;
                        }
                        notIndexSOLMEREN += "?" + i + "*#" + id.ToString() + "#@";
                    }
                    else
                    {
                        int ind = i.IndexOf("*#");
                        int ind2 = i.IndexOf("#", ind + 2);
                        if (ind != -1 && ind2 != -1)
                        {
                            // индекс текущего значения
                            string iReplace = i.Substring(ind + 2, ind2 - ind - 2);
                            string value = string.Empty;
                            if (iReplace.Length > 2 && !iReplace.Contains('.'))
                            {
                                if(i.Contains("arm_"))
                                {
                                    i = i.Replace(iReplace, "arm_" + id.ToString());
                                }
                                else i = i.Replace(iReplace, id.ToString());
                               
                            }

                        }
                        else
                        {
                            i = i.Replace("*@", "*#" + id.ToString() + "#@");
                        }

                        notIndexSOLMEREN += "?" + i;
                    }
                }
                solmerenFull = notIndexSOLMEREN;
                //Формирование вложенных объектов в слой
                Parts_[] parts = null;
                //Общее кол-во Лестничные площадки 
                IList<ElementId> ids1 = stair.GetStairsLandings();

                // Landings use tag index "1". A bare "#1#" becomes "*#1#" unless some "*#1" is
                // already present.
                string indexLanding = "1";
                StairsLanding landingElement = null;
                bool existLanding = false;
                if (ids1.Count() > 0)
                {
                    // Only the first landing is described. The landing count is passed along so
                    // the volume can be scaled.
                    landingElement = (StairsLanding)doc.GetElement(ids1.First());
                    existLanding = true;
                    if (!solmerenFull.Contains("*#" + indexLanding))
                        solmerenFull = solmerenFull.Replace("#" + indexLanding + "#", "*#" + indexLanding + "#");

                }
                //Общее кол-во маршей
                IList<ElementId> ids = stair.GetStairsRuns();
                // Runs use tag index "2", normalised the same way as landings.
                string indexRun = "2";
                StairsRun runElement = null;
                bool existRun = false;
                if (ids.Count() > 0)
                {
                    runElement = (StairsRun)doc.GetElement(ids.First());
                    //проверка на ступени
                    ElementType ww = doc.GetElement(runElement.GetTypeId()) as ElementType;
                    //Тип следовать типу или особое
                    Parameter pa = ww.get_Parameter(BuiltInParameter.STAIRS_RUN_MATERIAL);
                    ElementId idRunType = pa.AsElementId();
                    var forNotApdate = false;
                    // PropSOLMEREN.is21 picks which parameter reader is used. Both compare against
                    // "0" for "no".
                    if (PropSOLMEREN.is21) forNotApdate = (Class1.GetValueFromBuiltinParameter(ww, BuiltInParameter.STAIRS_RUN_IS_MONOLITHIC) == "0" && Class1.GetValueFromBuiltinParameter(ww, BuiltInParameter.STAIRS_RUN_HAS_RISERS) == "0");
                    else forNotApdate = Class1.GetValueFromBuiltinParameter18(ww, BuiltInParameter.STAIRS_RUN_IS_MONOLITHIC) == "0" && Class1.GetValueFromBuiltinParameter18(ww, BuiltInParameter.STAIRS_RUN_HAS_RISERS) == "0";

                    // The run is left out only when its type has no run material and is neither
                    // monolithic nor has risers. In every other case it gets a part and its tag is
                    // normalised.
                    if (idRunType == new ElementId(Const.idInvalid) && forNotApdate)
                    {
                        existRun = false;
                    }
                    else
                    {
                        existRun = true;
                        if (!solmerenFull.Contains("*#" + indexRun))
                            solmerenFull = solmerenFull.Replace("#" + indexRun + "#", "*#" + indexRun + "#");
                    }


                }


                //если есть площадки и марши
                if (existLanding & existRun)
                {
                    parts = new Parts_[2];
                    parts[0] = GetPartsLandingForStairs(cData, landingElement, runElement, ids1.Count());
                    parts[1] = GetPartsRunForStairs(cData, runElement, elem, stair.GetStairsRuns().Count());
                }
                //если есть только площадки
                else if (existLanding)
                {
                    parts = new Parts_[1];
                    parts[0] = GetPartsLandingForStairs(cData, landingElement, runElement, ids1.Count());

                }
                // если есть только марши
                else if (existRun)
                {
                    parts = new Parts_[1];
                    parts[0] = GetPartsRunForStairs(cData, runElement, elem, stair.GetStairsRuns().Count());
                }

                itemElement.EstimateProperties = solmerenFull.TrimStart();
                itemElement.Parts = parts;
                itemElement.Type = elem.Category.Name;
                string ex = string.Empty;
                string jsone = JsonConvert.SerializeObject(itemElement);

                return jsone;

            }
            catch(System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        ///  Формирование элемента строки для формирования сметы. Без НДС  для составной стены
        /// </summary>
        /// <param name="elem"> Элемент, который имеет валидный сгенерированный параметр SOLMEREN_относительный путь</param>
        public string GetJsonStackedWall(Element elem, ExternalCommandData cData, string solmerenParam)
        {
            // There is no try here. A non-wall element, a collector failure or a null from a
            // member builder throws to the caller.
            Wall WallSt = elem as Wall;
            IList<ElementId> _idses = WallSt.GetStackedWallMemberIds();
            Document doc = elem.Document;
            string solmerenObj = string.Empty;
            string p = string.Empty;
            p = Class1.CollectParametersForABC(cData, elem, true, "высота", Class1.Action.set);
           
            Dictionary<string, string> pr = Class1.GetDictionaryParameters(p);
            ElementJson itemElement = new ElementJson();
            int n = pr.Count();
            if (n != 0)
            {
                itemElement.Attributes = new Attribut[n];

                for (int i = 0; i < n; i++)
                {

                    string value = pr.ElementAt(i).Value;
                    value = value.Replace("***", "=");
                    string name = pr.ElementAt(i).Key;
                    string unit = string.Empty;
                    if (Class1.Has_Only_Digital(value))
                    {
                        unit = Class1.GetUnit(name);
                    }
                    itemElement.Attributes[i] = new Attribut() { Name = name, Value = value, Unit = unit };
                }
            }

            itemElement.ID = elem.Id.ToString();
            // The Material ID here is the wall's element id, not a material id.
            itemElement.Material = new MaterialEl() { Name = elem.Name, ID = elem.Id.ToString() };

            itemElement.Name = Class1.Show_Name_Family_Full(elem) + "  ID=" + elem.Id.ToString();


            string solmerenFull = string.Empty;
            if (!string.IsNullOrEmpty(solmerenParam))
            {
                solmerenFull = solmerenParam;
            }

            //Формирование вложенных объектов в слой
            Parts_[] parts = new Parts_[_idses.Count()];
            ElementJson el = null;
            ElementJson eldd = null;
            int j = 0;
            foreach (ElementId el2 in _idses)
            {
                Element wall = doc.GetElement(el2);
                // Each member's own id is used as its tag index. A bare "#<member id>#" becomes
                // "*#<member id>#" unless some "*#<member id>" is already present.
                if (!solmerenFull.Contains("*#" + el2.ToString()))
                    solmerenFull = solmerenFull.Replace("#" + el2.ToString() + "#", "*#" + el2.ToString() + "#");
               
                // Layered members pass j+1 as the prefix, so the first member's layers get IDs
                // "100", "101", and so on.
                if (SetABCMain.IsMultiLayers(doc, wall, out IList<CompoundStructureLayer> CSL))
                {
                    Parts_ item = new Parts_();

                    // The estimate string returned through the layered call is not read back here.
                    // solmerenFull is only changed by the normalisation above.
                    string json2 = GetJsonMulty(wall, CSL, cData, out el, j+1, solmerenFull);

                    item.Attributes = el.Attributes;
                    item.ID = el.ID;
                    item.Material = el.Material;
                    item.Name = el.Name;
                    item.Type = el.Type;
                    item.Parts = el.Parts;
                    parts[j] = item;
                    j++;
                }
                else
                {
                    string egr = Class1.CollectParametersForABC(cData, wall, false, string.Empty, Class1.Action.set);
                    // "-1" from the collector stops the whole wall and returns null.
                    if (egr == "-1")
                    {
                        return null;
                    }

                    Json json = new Json();
                    // The estimate string passed is the stacked wall's, not the member's. The
                    // "1"/null result is not checked, so a failure surfaces when eldd is read.
                    string jsonWall = json.GetJson(wall, Class1.GetDictionaryParameters(egr), out eldd, Class1.GetStringParameterABC(elem));

                    Parts_ item = new Parts_();
                    // Members without layers get no nested Parts. Only their top-level fields are
                    // copied.
                    item.Attributes = eldd.Attributes;
                    item.ID = eldd.ID;
                    item.Material = eldd.Material;
                    item.Name = eldd.Name;
                    item.Type = eldd.Type;
                    parts[j] = item;
                    j++;

                }

            }
            itemElement.EstimateProperties = solmerenFull;

            StringBuilder s = new StringBuilder();
            foreach(Attribut att in parts[1].Attributes ?? new Attribut[0])
            {
                s.Append("\n");
                s.Append("    " + att.Name + " " + att.Value);
            }

            itemElement.Parts = parts;
            // The category name is followed by "  ID=<id>", as in the layered out-overload.
            itemElement.Type = elem.Category.Name + "  ID=" + elem.Id.ToString();

            string jsone = JsonConvert.SerializeObject(itemElement);

            return jsone;
        }

        /// <summary>
        /// Builds part "1" for a stair landing. Its nested parts are "1.1" for the monolithic
        /// material and, when the type flags allow, "1.2" for the tread. All of them reuse the
        /// landing's first material ID.
        /// </summary>
        private Parts_ GetPartsLandingForStairs(ExternalCommandData cData, StairsLanding landingElement, StairsRun runElement, int countLanding)
        {
            
            ElementId typeId = null;
            Parts_ element = new Parts_();
            Document doc = landingElement.Document;

            ElementType tp = doc.GetElement(landingElement.GetTypeId()) as ElementType;
            string value = string.Empty;
            // The landing's own attributes come from CollectParametersForABC without the "высота"
            // option.
            string string_for_param_prov =  Class1.CollectParametersForABC(cData, landingElement, false, string.Empty, Class1.Action.set);

            element.Name = "Площадка " + landingElement.Name;
            element.ID = "1";
            element.Type = landingElement.Category.Name;

            string idMR = string.Empty;
            var materialEL = landingElement.GetMaterialIds(false);
            if (materialEL.Count > 0)
            {
                idMR = landingElement.GetMaterialIds(false).First().ToString();
            }
            else
            {
                idMR = "-1";
            }

            // value is never assigned, so the landing part's material name is empty.
            element.Material = new MaterialEl() { Name = value, ID = idMR };

            Dictionary<string, string> parameters = Class1.GetDictionaryParameters(string_for_param_prov);
            int n = parameters.Count();

            element.Attributes = new Attribut[n];

            for (int i = 0; i < n; i++)
            {
                string name = parameters.ElementAt(i).Key;
                string val = string.Empty;
                string value2 = parameters.ElementAt(i).Value;
                if(name == "Объем")
                {
                    val = (Convert.ToDouble(Class1.Only_Digital(value2)) * countLanding).ToString();
                }
                else
                {
                    val = value2;
                }

                // Dots become commas unless the lower-cased name is a parameter exception, the
                // same rule as in GetJson.
                if (!Class1.isParameterException(name.ToLower()))
                    val = val.Replace(".", ",");
                    
                element.Attributes[i] = new Attribut() { Name = name, Value = val, Unit = Class1.GetUnit(name) };
            }
            //Построение вложенного эелмента Монолитный материал
            List<Parts_> parts = new List<Parts_>();
            string name2 = string.Empty;
            Parameter parameter = null;
            parameter = tp.get_Parameter(BuiltInParameter.STAIRS_LANDING_MATERIAL);
            // The monolithic material name is filled only when the landing type has a valid
            // material id. Otherwise it stays empty.
            if (parameter.AsElementId() != new ElementId(Const.idInvalid))
                name2 = tp.get_Parameter(BuiltInParameter.STAIRS_LANDING_MATERIAL).AsValueString(); 

         
            Parts_ element2 = new Parts_();
            element2.Name = "Монолитный материал";
            element2.Material = new MaterialEl() { Name = name2, ID = idMR };
            element2.ID = "1.1";
            element2.Type = "Монолитный материал";

            // The landing parameters are collected for the "1.1" sub-part. typeId is only an out
            // target here.
            string_for_param_prov = Class1.GetParametersStairsLanding(landingElement, "1.1", out typeId);

            Dictionary<string, string> parameters2 = Class1.GetDictionaryParameters(string_for_param_prov);
            int n2 = parameters2.Count();
            element2.Attributes = new Attribut[n2];
            for (int i = 0; i < n2; i++)
            {

                string value2 = parameters2.ElementAt(i).Value;
                string name4 = parameters2.ElementAt(i).Key;
                element2.Attributes[i] = new Attribut() { Name = name4, Value = value2, Unit = Class1.GetUnit(name4) };
            }
            parts.Add(element2);

            // The cast throws if the landing type is not a StairsLandingType, so the is object
            // test guards only against null.
            StairsLandingType stairsLanding = (StairsLandingType)doc.GetElement(landingElement.GetTypeId());

            if (stairsLanding is object)
            {
                // paraWithRisers reads STAIRS_RUN_IS_MONOLITHIC from the landing type, and it is
                // used only when the supports branch is not taken.
                Parameter paraIsMon = stairsLanding.get_Parameter(BuiltInParameter.STAIRS_LANDING_HAS_SUPPORTS);
                Parameter paraWithRisers = stairsLanding.get_Parameter(BuiltInParameter.STAIRS_RUN_IS_MONOLITHIC);

                // A stair of landings only has no run, and so no run type to ask.
                StairsRunType tp2 = runElement != null ? (StairsRunType)doc.GetElement(runElement.GetTypeId()) : null;
                Parameter paraTypeWithRisersRun = tp2?.get_Parameter(BuiltInParameter.STAIRS_RUN_IS_MONOLITHIC);

                // When the landing type has supports set to 1, a tread part is added only if the
                // run type is monolithic. Its attributes come from the run's "2.3" parameters,
                // while its ID is "1.2".
                if (paraIsMon is object && paraIsMon.AsInteger() == 1)
                {
                    if(paraTypeWithRisersRun is object)
                    {
                        if(paraTypeWithRisersRun.AsInteger() == 1)
                        {
                            Parts_ element2_1 = new Parts_();
                            Parameter param = tp2.get_Parameter(BuiltInParameter.STAIRS_RUN_TREAD_MATERIAL);
                            string name2_1 = string.Empty;

                            if (param.AsElementId() != new ElementId(Const.idInvalid))
                                name2_1 = param.AsValueString();

                            string_for_param_prov = Class1.GetParametersStairsRun(runElement, "2.3", out typeId);

                            Dictionary<string, string> parameters2_1 = Class1.GetDictionaryParameters(string_for_param_prov);
                            int n2_1 = parameters2_1.Count();
                            element2_1.Attributes = new Attribut[n2_1];

                            for (int i = 0; i < n2_1; i++)
                            {
                                string value2 = parameters2_1.ElementAt(i).Value;
                                string name4 = parameters2_1.ElementAt(i).Key;
                                element2_1.Attributes[i] = new Attribut() { Name = name4, Value = value2, Unit = Class1.GetUnit(name4) };
                            }
                            element2_1.Name = "Проступь";
                            element2_1.Material = new MaterialEl() { Name = name2_1, ID = idMR };
                            element2_1.ID = "1.2";
                            element2_1.Type = "Проступь";
                            parts.Add(element2_1);
                        }
                        
                    }
                    
                }
                // Если это сборные
                else if (paraWithRisers is object)
                {
                    // Without supports, a value of 1 adds a tread part built from the landing
                    // type's tread material and the landing's "1.2" parameters.
                    if(paraWithRisers.AsInteger() == 1)
                    {
                        string name2_1 = string.Empty;
                        Parameter param = tp.get_Parameter(BuiltInParameter.STAIRS_RUN_TREAD_MATERIAL);

                        if (param.AsElementId() != new ElementId(Const.idInvalid))
                            name2_1 = param.AsValueString();

                        string thicknessSt = tp.get_Parameter(BuiltInParameter.STAIRS_LANDING_RISER_THICKNESS).AsValueString();
                        Parts_ element2_1 = new Parts_();
                        element2_1.Name = "Проступь";
                        element2_1.Material = new MaterialEl() { Name = name2_1, ID = idMR };
                        element2_1.ID = "1.2";
                        element2_1.Type = "Проступь";
                        string_for_param_prov = Class1.GetParametersStairsLanding(landingElement, "1.2", out typeId) ;

                        Dictionary<string, string> parameters2_1 = Class1.GetDictionaryParameters(string_for_param_prov);
                        int n2_1 = parameters2_1.Count();
                        element2_1.Attributes = new Attribut[n2_1];
                        for (int i = 0; i < n2_1; i++)
                        {
                            string value2 = parameters2_1.ElementAt(i).Value;
                            string name4 = parameters2_1.ElementAt(i).Key;
                            element2_1.Attributes[i] = new Attribut() { Name = name4, Value = value2, Unit = Class1.GetUnit(name4) };
                        }

                        parts.Add(element2_1);
                    }


                }
            }
               
            element.Parts = parts.ToArray();
            return element;

        }
        /// <summary>
        /// Builds part "2" for a stair run. Nested "2.1" monolithic material is added only when the
        /// run type has a material, "2.2" riser when it has risers, and "2.3" tread when it is
        /// flagged monolithic. All of them reuse the run's first material ID.
        /// </summary>
        private Parts_ GetPartsRunForStairs(ExternalCommandData cData, StairsRun runElement, Element elem, int countRun)
        {
            ElementId typeId = null;
            Parts_ element = new Parts_();
            Document doc = elem.Document;

            ElementType tp = doc.GetElement(runElement.GetTypeId()) as ElementType;

            string value = string.Empty;

            string string_for_param_prov = Class1.CollectParametersForABC(cData, runElement, false, string.Empty, Class1.Action.set);

            element.Name = "Марш " + runElement.Name;
            element.ID = "2";
            element.Type = runElement.Category.Name;

            string idMR = string.Empty;
            var materialEL = runElement.GetMaterialIds(false);
            if (materialEL.Count > 0)
            {
                idMR = runElement.GetMaterialIds(false).First().ToString();
            }
            else
            {
                idMR = "-1";
            }

            // The run part's material name is always empty. Its ID is the first material id, or
            // "-1".
            element.Material = new MaterialEl() { Name = string.Empty, ID = idMR };
            Dictionary<string, string> parameters = Class1.GetDictionaryParameters(string_for_param_prov);
            int n = parameters.Count();

            element.Attributes = new Attribut[n];

            for (int i = 0; i < n; i++)
            {
                string name = parameters.ElementAt(i).Key;
                string value2 = parameters.ElementAt(i).Value;
                // Run attributes are stored unconverted, and unlike the landing, the volume is not
                // scaled.
                element.Attributes[i] = new Attribut() { Name = name, Value = value2, Unit = Class1.GetUnit(name) };
            }


            //Построение вложенного эелмента Монолитный материал
            List<Parts_> parts = new List<Parts_>();
            Parameter parameter = null;
            //Монолитный материал
            parameter = tp.get_Parameter(BuiltInParameter.STAIRS_RUN_MATERIAL);

            string name2 = string.Empty;
            // The monolithic sub-part is created only when the run type has a valid material id,
            // so a run without one has no "2.1" entry.
            if (parameter.AsElementId() != new ElementId(Const.idInvalid))
            {
                name2 = parameter.AsValueString();

                string thicknessSt = string.Empty;
                if (tp.get_Parameter(BuiltInParameter.STAIRS_RUN_THICKNESS) != null)
                    thicknessSt = tp.get_Parameter(BuiltInParameter.STAIRS_RUN_THICKNESS).AsValueString();

                string thicknessStep = string.Empty;

                Parts_ element2 = new Parts_();
                element2.Name = "Монолитный материал"; //Монолитный материал
                element2.Material = new MaterialEl() { Name = name2, ID = idMR };
                element2.ID = "2.1";
                element2.Type ="Монолитный материал" ;

                string_for_param_prov = Class1.GetParametersStairsRun(runElement, "2.1", out typeId);


                Dictionary<string, string> parameters2 = Class1.GetDictionaryParameters(string_for_param_prov);
                int n2 = parameters2.Count();
                element2.Attributes = new Attribut[n2];

                for (int i = 0; i < n2; i++)
                {
                   
                    string value2 = parameters2.ElementAt(i).Value;
                    string name4 = parameters2.ElementAt(i).Key;
                    element2.Attributes[i] = new Attribut() { Name = name4, Value = value2, Unit = Class1.GetUnit(name4) };

                }
                parts.Add(element2);
            }

            // Проступи есть ли
            bool isRisers;

            // PropSOLMEREN.is21 picks the reader. Any value other than "0" counts as having
            // risers.
            if (PropSOLMEREN.is21) isRisers = Class1.GetValueFromBuiltinParameter(tp, BuiltInParameter.STAIRS_RUN_HAS_RISERS) != "0";
            else
            {
                isRisers = Class1.GetValueFromBuiltinParameter18(tp, BuiltInParameter.STAIRS_RUN_HAS_RISERS) != "0";
            }
           
            // Проступи
            if (isRisers)
            {
                // The riser material name stays empty when its id is invalid. The part is still
                // added.
                Parameter param = tp.get_Parameter(BuiltInParameter.STAIRS_RUN_RISER_MATERIAL);
                string name2_1 = string.Empty;

                if (param.AsElementId() != new ElementId(Const.idInvalid))
                    name2_1 = param.AsValueString();

                Parts_ element2_1 = new Parts_();
                string_for_param_prov = Class1.GetParametersStairsRun(runElement, "2.2", out typeId);


                Dictionary<string, string> parameters2 = Class1.GetDictionaryParameters(string_for_param_prov);
                int n2 = parameters2.Count();
                element2_1.Attributes = new Attribut[n2];

                for (int i = 0; i < n2; i++)
                {
                    
                    string value2 = parameters2.ElementAt(i).Value;
                    string name4 = parameters2.ElementAt(i).Key;
                    element2_1.Attributes[i] = new Attribut() { Name = name4, Value = value2, Unit = Class1.GetUnit(name4) };

                }
                element2_1.Name = "Подступенок";
                element2_1.Material = new MaterialEl() { Name = name2_1, ID = idMR };
                element2_1.ID = "2.2";
                element2_1.Type ="Подступенок" ;
                parts.Add(element2_1);
            }
            //Тип конструкции
            if (Class1.GetValueFromBuiltinParameter(tp, BuiltInParameter.STAIRS_RUN_IS_MONOLITHIC) != "0")
            {
                Parameter param = tp.get_Parameter(BuiltInParameter.STAIRS_RUN_TREAD_MATERIAL);
                string name2_1 = string.Empty;

                if (param.AsElementId() != new ElementId(Const.idInvalid))
                    name2_1 = param.AsValueString();

                Parts_ element2_1 = new Parts_();

                string_for_param_prov = Class1.GetParametersStairsRun(runElement, "2.3", out typeId);

       
                Dictionary<string, string> parameters2 = Class1.GetDictionaryParameters(string_for_param_prov);
                int n2 = parameters2.Count();
                element2_1.Attributes = new Attribut[n2];

                for (int i = 0; i < n2; i++)
                {
                   
                    string value2 = parameters2.ElementAt(i).Value;
                    string name4 = parameters2.ElementAt(i).Key;
                    element2_1.Attributes[i] = new Attribut() { Name = name4, Value = value2, Unit = Class1.GetUnit(name4) };

                }
                element2_1.Name = "Проступь";
                element2_1.Material = new MaterialEl() { Name = name2_1, ID = idMR };
                element2_1.ID = "2.3";
                element2_1.Type = "Проступь";
                parts.Add(element2_1);
            }

            // The sub-parts keep their order of addition: 2.1, 2.2, 2.3, each only when its
            // condition held.
            element.Parts = parts.ToArray();
            return element;

        }
        private string GetName(Element elem)
        {
            // Only the exact Room type gets the room name and number appended. Every other element
            // uses the family name alone.
            if (elem.GetType() == typeof(Room))
            {
                Room r = elem as Room;
                return Class1.Show_Name_Family_Full(elem) + " " + r.Name + " " + r.Number;
            }
            else return Class1.Show_Name_Family_Full(elem);
        }
    }
}
