/*
 * Gathers the parameters of one Pilot BIM model element and turns them into two parallel outputs:
 * a newline-separated "name=value" text kept in attributesString and a list of ParametersABC kept
 * in parametersAbc. The values come either from the model storage, loaded by element id and model
 * version mv, or from a ready-made ParametersABC list and ElementJson records passed in by the
 * caller. The two type-dispatching methods (GetAllParameter with a type name, and
 * GetAllParameterFromJson) choose wanted property names per IFC type. Each then calls one of the
 * builders GetParametersFileProject, GetParameterElement or GetParameterElementRebar, reads
 * numbers back with GetDigitalParameter and appends derived values with AddParameterToElement.
 * Because each builder replaces attributesString and parametersAbc, derived values must be added
 * after it, and modelStorage, mv, elemId, elem and nameType have to be set before any
 * storage-based method runs.
 */
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelStorage;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DormeVio
{
    /// <summary>
    /// Holds one model element together with the storage it was read from and everything collected
    /// about it. Most methods read and write the public fields rather than passing values around,
    /// so one instance carries state from call to call: identity fields and nameType come first, a
    /// builder then fills attributesString and parametersAbc, and later calls read and extend those
    /// two fields.
    /// </summary>
    public class AbcObject
    {
        /// <summary>
        /// Системный Guid модели
        /// </summary>
        public Guid modelId;
        public string modelIdS;
        /// <summary>
        /// IModelStorage
        /// </summary>
        public IModelStorage modelStorage;
        /// <summary>
        /// Версия модели
        /// </summary>
        public DateTime mv;
        /// <summary>
        /// Id элемента
        /// </summary>
        public IModelElementId elemId;
        /// <summary>
        /// Объект IModelElement
        /// </summary>
        public IModelElement elem;
        /// <summary>
        /// Ifc Guid элемента
        /// </summary>
        public Guid elemIfcGuid;
        /// <summary>
        /// Set from elemId through Utils.compressGUID_wstr by the id- and element-taking
        /// constructors and again by GetAllParameter(). GetAllParameterFromJson compares it with
        /// each record's parentIfcGuidAPI to count a wall's windows and doors, and the
        /// storage-based GetAllParameter writes it out as "IFC_guid".
        /// </summary>
        public string elemIfcGuidS;
        /// <summary>
        /// Системный Guid родительского элемента
        /// </summary>
        public string parentGuid;
        /// <summary>
        /// IFC Guid родительского элемента для ввода в базу
        /// </summary>
        public string parentIfcGuidS;
        /// <summary>
        /// IFC Guid родительского элемента для поиска через API
        /// </summary>
        public string parentIfcGuidSAPI;      
        /// <summary>
        /// Наименование типа родительского элемента
        /// </summary>
        public string parentNameType;
        /// <summary>
        /// Сметное свойство
        /// </summary>
        public string parametersEstimate;
        /// <summary>
        /// Наименование родительского типа материала.
        /// Используется, в первую очередь, как материал для элементов типа окон, дверей, ограждений,
        /// если у них нет типа материала в свойствах. В случае если и это свойство пустое, пытаемся
        /// получить материал из родительских элементов (перекрытия и стены)
        /// </summary>
        public string nameMaterial;
        /// <summary>
        /// Наименование слоев элемента. Формат для вывода в файл: имя слоя элемента; имя слоя элемента...
        /// </summary>
        public string name;
        /// <summary>
        /// Системный тип элемента
        /// </summary>
        public string elementType;
        /// <summary>
        /// Свойства элемента
        /// </summary>
        public IModelElement element;
        /// <summary>
        /// Строка с параметрами КП
        /// </summary>
        public string attributesString;
        /// <summary>
        /// Receives the list returned by GetParameterElement or GetParameterElementRebar. It holds
        /// only the properties taken by certain branches (parent guid, material style, tag,
        /// building height, the catch-all or listed-name branch), not one property per entry of
        /// parametersAbc, since fixed and derived entries come from no property at all.
        /// </summary>
        public List<IProperty> parameters;
        /// <summary>
        /// Working list of name/value pairs. It stays null until GetParametersFileProject,
        /// GetParametersReinforcementForRekompoz, GetParameterElement or GetParameterElementRebar
        /// assigns a new list, and GetDigitalParameter iterates it while AddParameterToElement adds
        /// to it, so one of those builders has to run first.
        /// </summary>
        public List<ParametersABC> parametersAbc;
        public string temp;

        public IModelViewer modelViewer;

        /// <summary>
        /// IFC type name of the element, e.g. "IfcWall". It opens each attribute text as "Имя
        /// типа=", selects the type-dependent translations in TranslateNameParameter and,
        /// lowercased, triggers the assembly volume sum in GetParameterElement, where a null value
        /// makes ToLower throw. GetAllParameter() sets it from elem.Type; other callers must assign
        /// it before building.
        /// </summary>
        public string nameType;

        public int countLayer;

        public List<LayersABC> layers;

        public List<LayersRebarABC> layersRebar;

        public bool isMulty;

        public string nameSpec;

        /// <summary>
        /// Filled by GetParameterElementRebar from the "length" property, rounded to six decimals,
        /// and used there together with massRebar to compute the mass of one metre;
        /// GetParametersReinforcementForRekompoz writes it out as "Длина".
        /// </summary>
        public double lengthRebar;

        /// <summary>
        /// Filled from the "netmass" property by GetParameterElementRebar without rounding; it is
        /// the numerator of the mass-per-metre value.
        /// </summary>
        public double massRebar;

        /// <summary>
        /// Filled from the "диаметр" property through Convert.ToInt32; when that conversion throws,
        /// the previous value stays, which is 0 on a new object.
        /// </summary>
        public int diameterRebar;

        /// <summary>
        /// Set from the "rebarstyleid" property only when GetValueProperty returns non-empty text.
        /// </summary>
        public string RebarStyle;

        /// <summary>
        /// Kept as text rather than a number. GetParametersFileProject adds it as "Масса арматуры"
        /// only when it is neither empty nor "0", GetParameterElement whenever it is non-empty, and
        /// GetParametersReinforcementForRekompoz every time.
        /// </summary>
        public string massaTotalRebar;

        /// <summary>
        /// Leaves every field at its default, so the caller has to assign elemId, elem,
        /// modelStorage, mv and nameType before using the storage-based methods.
        /// </summary>
        public AbcObject()
        {
            
        }

        /// <summary>
        /// Derives the compressed IFC guid from the element's system guid at once. elem stays null
        /// with this constructor, so any method that reads elem.Type, elem.Id or elem.ParentId
        /// needs elem assigned separately.
        /// </summary>
        public AbcObject(IModelElementId elemId)
        {
            this.elemId = elemId;
            elemIfcGuidS = Utils.compressGUID_wstr(elemId.ElementId.ToString());
        }

        /// <summary>
        /// Used for child elements in the assembly volume sum. The element, its id and the
        /// compressed guid all come from the one IModelElement, while modelStorage and mv still
        /// have to be copied in by the caller.
        /// </summary>
        public AbcObject(IModelElement elem)
        {
            this.elem = elem;
            elemId = elem.Id;
            elemIfcGuidS = Utils.compressGUID_wstr(elemId.ElementId.ToString());
        }

        /// <summary>
        /// Метод получения хранилища модели
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns></returns>
        public IModelStorage GetModelStorage(Guid modelId)
        {
            // Asks the Pilot service provider for its IModelStorageProvider services and uses only
            // the first; when none is registered p is null and the null-conditional call yields a
            // null storage.
            var p = AbcEnv.pilotServiceProvider.GetServices<IModelStorageProvider>().FirstOrDefault();
            IModelStorage modelStorage = p?.GetStorage(modelId);

            // The fields are updated only on success, so a failed lookup leaves any storage and
            // model id from an earlier call in place while the caller gets null.
            if (modelStorage != null)
            {
                this.modelStorage = modelStorage;
                this.modelId = modelId;
                return modelStorage;
            }
            return null;
        }

        /// <summary>
        /// Получение параметров элемента.
        /// Метод формирует строку для последующего вывода в файл КП и список параметров для добавления в БД Abc
        /// При формировании параметров сначала формируется строка с параметрами элемента, а потом параметры сохраняются
        /// в список
        /// </summary>
        /// <param name="nameNeedParameters">список пользовательских параметров на сохранение, загружаемых из файла</param>
        /// <returns></returns>
        public string GetParametersFileProject(string[] nameNeedParameters, List<ParametersABC> listABC)
        {
            // Output entries are gathered in a new list; the incoming listABC is only read, and
            // the re-sorting below assigns a sorted copy to the parameter, so the caller's list
            // keeps its order.
            List<ParametersABC> listABCAdd = new List<ParametersABC>();
            // Sorts names that contain any Cyrillic letter (U+0410 to U+044F, plus Ё and ё) ahead
            // of the rest, because OrderBy puts false before true and the key is "has no Cyrillic
            // letter"; each group is then ordered by current-culture comparison. E.g. "width",
            // "Марка", "area" come out as "Марка", "area", "width", which fixes the order of lines
            // in the text.
            listABC = listABC.OrderBy(s => !s.name.Any(c => ((c >= 0x0410) && (c <= 0x044F)) || (c == 0x0401) || (c == 0x0451))).ThenBy(s => s.name, StringComparer.CurrentCulture).ToList();
            // The text starts with the type name and a quantity of 1, while the same two values
            // are appended to the list only after the loop, so in the list they come after the
            // element's own entries.
            string attributesString = "Имя типа=" + nameType + "\nКоличество=1\n";
            foreach (ParametersABC prop in listABC)
            {
                string value = string.Empty;
                value = prop.value;
                // Stored values may be base64 text. FromBase64 is tried on each one and, if it
                // throws, value keeps the raw text, so plain values pass through unchanged.
                try
                {
                    value = prop.value.FromBase64();
                }
                catch (Exception ex)
                {
                }
                // Every branch compares the lowercased property name. Both "levelid" and
                // "наименование этажа" produce an entry named "Наименование этажа", so an input
                // holding both yields two such entries in the list and two lines in the text.
                if (prop.name.ToLower() == "levelid")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Наименование этажа";
                        param.value = value;
                        listABCAdd.Add(param);
                        attributesString += "Наименование этажа=" + value + "\n";
                    }
                }
                else if (prop.name.ToLower() == "наименование этажа")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Наименование этажа";
                        param.value = value;
                        listABCAdd.Add(param);
                        attributesString += "Наименование этажа=" + value + "\n";
                    }
                }
                else if (prop.name.ToLower() == "reference")
                {
                    // The "reference" property is published under the name "Наименование".
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Наименование";
                        param.value = value;
                        listABCAdd.Add(param);
                        attributesString += "Наименование=" + value + "\n";
                    }
                }
                else if (prop.name.ToLower() == "элемент")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Элемент";
                        param.value = value;
                        // The duplicate test compares stored names with prop.name as it arrives,
                        // while the entry is stored as "Элемент"; a value is skipped only when an
                        // earlier entry already carries exactly the incoming name.
                        if (listABCAdd.Find(x => x.name == prop.name) == null)
                        {
                            listABCAdd.Add(param);
                            attributesString += "Элемент=" + value + "\n";
                        }
                    }
                }
                else if (prop.name.ToLower() == "материал")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Материал";
                        param.value = value;
                        // Same rule as for "Элемент": the entry is named "Материал" and the
                        // duplicate test uses the incoming name, so a material found here also
                        // suppresses the nameMaterial fallback after the loop.
                        if (listABCAdd.Find(x => x.name == prop.name) == null)
                        {
                            listABCAdd.Add(param);
                            attributesString += "Материал=" + value + "\n";
                        }
                    }
                }
                else if (prop.name.ToLower() == "parentobjectuniqueid")
                {
                    // The list keeps the parent guid as decoded, while the text receives the form
                    // produced by Utils.compressGUID_wstr, so the two outputs differ for this
                    // entry.
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "IFC_guid родителя";
                        param.value = value;
                        listABCAdd.Add(param);
                        attributesString += "IFC_guid родителя=" + Utils.compressGUID_wstr(value) + "\n";
                    }
                }
                else if (prop.name.ToLower() == "layeredmaterialstyleid")
                {
                }
                else if (prop.name.ToLower() == "tag")
                {
                    // The "tag" property is published as "Марка" in both outputs.
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Марка";
                        param.value = value;
                        listABCAdd.Add(param);
                        attributesString += "Марка=" + value + "\n";
                    }
                }
                else if (prop.name.ToLower().Trim() == "высота здания")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        ParametersABC param = new ParametersABC();
                        param.name = "Высота здания";
                        param.value = prop.value;
                        listABCAdd.Add(param);
                        attributesString += "Высота здания=" + prop.value + "\n";
                    }
                }
                else
                {
                    // Any other name is translated with TranslateNameParameter for both outputs.
                    // The list gets every non-empty value, but the text only those whose
                    // lowercased, trimmed original name is in nameNeedParameters; e.g. with
                    // "netvolume" wanted, NetVolume 2.5 gives "Объем=2.5" in the text, while an
                    // unwanted "Roll" still lands in the list as "Угол поворота".
                    ParametersABC param = new ParametersABC();
                    string propname = TranslateNameParameter(prop.name);
                    param.name = propname;
                    param.value = value;
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The duplicate test compares stored, already translated names with the
                        // untranslated incoming name.
                        if (listABCAdd.Find(x => x.name == prop.name) == null)
                            listABCAdd.Add(param);

                        if (nameNeedParameters.Contains(prop.name.ToLower().Trim()))
                            attributesString += propname + "=" + value + "\n";
                    }
                }
            }
            // Quantity and type name are appended whatever the input, so even an empty listABC
            // gives at least these two entries plus, when no material entry exists, the
            // nameMaterial fallback, whose value may be null.
            ParametersABC paramQuantity = new ParametersABC();
            paramQuantity.name = "Количество";
            paramQuantity.value = "1";
            listABCAdd.Add(paramQuantity);
            ParametersABC nameTypeP = new ParametersABC();
            nameTypeP.name = "Имя типа";
            nameTypeP.value = nameType;
            listABCAdd.Add(nameTypeP);
            ParametersABC materialP = new ParametersABC();
            materialP.name = "Материал";
            materialP.value = nameMaterial;
            // The search ignores case, so an entry named "Материал" from the loop blocks the
            // fallback taken from nameMaterial.
            if (listABCAdd.Find(x => x.name.ToLower() == "материал") == null)
                listABCAdd.Add(materialP);

            // A rebar mass of "0" is treated like no mass and adds nothing here.
            if (!string.IsNullOrEmpty(massaTotalRebar) && massaTotalRebar != "0")
            {
                ParametersABC param = new ParametersABC();
                param.name = "Масса арматуры";
                param.value = massaTotalRebar;
                listABCAdd.Add(param);
                attributesString += "Масса арматуры=" + massaTotalRebar + "\n";
            }
            // Both results replace the fields rather than extend them, so values added earlier
            // with AddParameterToElement are discarded; derived values must be added after this
            // call.
            this.attributesString = attributesString;
            this.parametersAbc = listABCAdd;
            return attributesString;
        }

        /// <summary>
        /// Получение параметров арматуры, для оформления в график армирования
        /// </summary>
        /// <param name="nameNeedParameters">список пользовательских параметров на сохранение, загружаемых из файла</param>
        /// <returns></returns>
        public string GetParametersReinforcementForRekompoz(string[] nameNeedParameters)
        {
            // Unlike the other builders this one appends to the existing attributesString instead
            // of starting a new text, so any text already built stays in front of the three new
            // lines; a null attributesString is treated as empty by string concatenation.
            // parametersAbc, in contrast, is replaced by a fresh three-entry list.
            List<ParametersABC> listABC = new List<ParametersABC>();
            ParametersABC param1 = new ParametersABC();
            param1.name = "Масса арматуры";
            param1.value = this.massaTotalRebar;
            listABC.Add(param1);
            this.attributesString += "Масса арматуры=" + this.massaTotalRebar + "\n";
            ParametersABC param2 = new ParametersABC();
            param2.name = "Длина";
            // Numbers are written with the current culture, e.g. lengthRebar 1250.5 and
            // diameterRebar 12 give "Длина=1250.5" and "Диаметр=12", with a comma as decimal
            // separator under a comma culture.
            param2.value = lengthRebar.ToString();
            listABC.Add(param2);
            this.attributesString += "Длина=" + lengthRebar.ToString() + "\n";
            ParametersABC param3 = new ParametersABC();
            param3.name = "Диаметр";
            param3.value = diameterRebar.ToString();
            listABC.Add(param3);
            this.attributesString += "Диаметр=" + diameterRebar.ToString() + "\n";
            this.parametersAbc = listABC;
            return this.attributesString;
        }

        /// <summary>
        /// Получение параметров элемента.
        /// Метод формирует строку для последующего вывода в файл КП и список параметров для добавления в БД Abc
        /// При формировании параметров сначала формируется строка с параметрами элемента, а потом параметры сохраняются
        /// в список
        /// </summary>
        /// <param name="nameNeedParameters">список пользовательских параметров на сохранение, загружаемых из файла</param>
        /// <returns></returns>
        public List<IProperty> GetParameterElement(string[] nameNeedParameters)
        {
            // listPropChecked collects only the properties taken by the parent guid, material
            // style, tag, building height and catch-all branches; it is the method's return value,
            // which callers store in parameters.
            List<IProperty> listPropChecked = new List<IProperty>();
            List<ParametersABC> listParamsABC = new List<ParametersABC>();//список передаваемых полей

            // The text header uses this.nameType, so nameType must be set before the call.
            string attributesString = "Имя типа=" + this.nameType + "\nКоличество=1\n";
            IEnumerable<IPropertySet> propertySetList = null; 
            try
            {
                // A failed load is swallowed and leaves propertySetList null; then only the tail
                // entries after the loop (quantity, type name, material fallback, rebar mass and,
                // for assemblies, the child volume) are produced.
                propertySetList = modelStorage.LoadElementProperties(elemId, mv);
            }
            catch (Exception ex)
            {
            }

            if (propertySetList != null)
            {
                foreach (IPropertySet propertSet in propertySetList)
                {
                    foreach (IProperty prop in propertSet.Properties)
                    {
                        // GetValueProperty turns every value into text; properties whose text is
                        // empty are skipped before any branch is tried.
                        string value = GetValueProperty(prop);
                        if (string.IsNullOrEmpty(value))
                            continue;
                        // The parent's system guid is kept in parentGuid as read and in
                        // parentIfcGuidS in compressed form; only the compressed form goes to the
                        // list and the text.
                        if (prop.Name.ToLower() == "parentobjectuniqueid")
                        {
                            parentGuid = value;
                            if (!string.IsNullOrEmpty(value))
                            {
                                parentIfcGuidS = Utils.compressGUID_wstr(value);
                                ParametersABC param = new ParametersABC();
                                param.name = "IFC_guid родителя";
                                param.value = parentIfcGuidS;
                                listParamsABC.Add(param);
                                attributesString += "IFC_guid родителя=" + parentIfcGuidS + "\n";
                                listPropChecked.Add(prop);
                            }
                        }
                        else if (prop.Name.ToLower() == "materialstyleid")//наименования материала
                        {
                            // The material name is written base64-encoded to the list but plain to
                            // the text, and is also kept in nameMaterial, which feeds the fallback
                            // entry after the loop.
                            if (!string.IsNullOrEmpty(value))
                            {
                                nameMaterial = value;
                                ParametersABC param = new ParametersABC();
                                param.name = "Материал";
                                param.value = nameMaterial.ToBase64();
                                listParamsABC.Add(param);
                                listPropChecked.Add(prop);
                                if (!string.IsNullOrEmpty(nameMaterial))
                                {
                                    attributesString += "Материал=" + nameMaterial + "\n";
                                }
                                else
                                {
                                    attributesString += "Материал=" + param.value + "\n";
                                }
                            }
                        }
                        else if (prop.Name.ToLower() == "entityname")
                        {
                            // Only updates nameMaterial and adds no entry. Whichever of
                            // materialstyleid and entityname comes later in the property order
                            // decides nameMaterial, but an entry already made by materialstyleid
                            // keeps its own value.
                            if (!string.IsNullOrEmpty(value))
                                nameMaterial = value;
                        }
                        else if (prop.Name.ToLower() == "сметное свойство авс")
                        {
                            // The estimate property is only stored in parametersEstimate and does
                            // not appear in either output.
                            if (!string.IsNullOrEmpty(value))
                                parametersEstimate = value;
                        }
                        else if (prop.Name.ToLower() == "layeredmaterialstyleid")
                        {
                            // The layered material name goes only to the name field.
                            if (!string.IsNullOrEmpty(value))
                                name = value;
                        }
                        else if (prop.Name.ToLower() == "name")
                        {
                            // The element's "name" property is published as "Элемент" here, unlike
                            // GetParameterElementRebar, where it is used as the material name.
                            if (!string.IsNullOrEmpty(value))
                            {
                                ParametersABC param = new ParametersABC();
                                param.name = "Элемент";
                                param.value = value;
                                listParamsABC.Add(param);
                                attributesString += "Элемент=" + value + "\n";
                            }
                        }
                        else if (prop.Name.ToLower() == "levelid")
                        {
                            // "levelid" is published as "Наименование этажа"; the storage-based
                            // GetAllParameter may later add a second entry of that name taken from
                            // the storey element.
                            if (!string.IsNullOrEmpty(value))
                            {
                                ParametersABC param = new ParametersABC();
                                param.name = "Наименование этажа";
                                param.value = value;
                                listParamsABC.Add(param);
                                attributesString += "Наименование этажа=" + value + "\n";
                            }
                        }
                        else if (prop.Name.ToLower() == "reference")
                        {
                            if (!string.IsNullOrEmpty(value))
                            {
                                ParametersABC param = new ParametersABC();
                                param.name = "Наименование";
                                param.value = value;
                                listParamsABC.Add(param);
                                attributesString += "Наименование=" + value + "\n";
                            }
                        }
                        else if (prop.Name.ToLower() == "tag")
                        {
                            // The list receives the text from GetValueProperty while the text line
                            // uses prop.Value.ToString() directly, so a numeric tag can differ
                            // between the two; e.g. a double is rounded to six decimals only in
                            // the list.
                            if (!string.IsNullOrEmpty(value))
                            {
                                ParametersABC param = new ParametersABC();
                                param.name = "Марка";
                                param.value = value;
                                listParamsABC.Add(param);
                                attributesString += "Марка=" + prop.Value?.ToString() + "\n";
                                listPropChecked.Add(prop);
                            }
                        }
                        else if (prop.Name.ToLower().Trim() == "высота здания")
                        {
                            // As with the tag, the list gets the converted value and the text the
                            // raw prop.Value rendering.
                            if (!string.IsNullOrEmpty(value))
                            {
                                ParametersABC param = new ParametersABC();
                                param.name = "Высота здания";
                                param.value = value;
                                listParamsABC.Add(param);
                                attributesString += "Высота здания=" + prop.Value?.ToString() + "\n";
                                listPropChecked.Add(prop);
                            }
                        }
                        else//остальные, которые будут из Base64 в строковый тип
                        {
                            // Every remaining property goes into the list under its own system
                            // name with a base64-encoded value, and into the text under the
                            // translated name with the plain value. A second property with the
                            // same system name, e.g. from another property set, is dropped from
                            // both outputs.
                            string value1 = value.ToBase64();
                            if (!string.IsNullOrEmpty(value))
                            {
                                ParametersABC param = new ParametersABC();
                                param.name = prop.Name;
                                param.value = value1;
                                if (listParamsABC.Find(x => x.name == param.name) == null)
                                {
                                    listParamsABC.Add(param);
                                    listPropChecked.Add(prop);
                                    attributesString += TranslateNameParameter(prop.Name) + "=" + value + "\n";
                                }

                            }
                        }
                    }
                }
            }

            // The tail entries are appended after all property sets, so in the list they follow
            // the element's own values.
            ParametersABC paramQuantity = new ParametersABC();
            paramQuantity.name = "Количество";
            paramQuantity.value = "1";
            listParamsABC.Add(paramQuantity);
            ParametersABC nameTypeP = new ParametersABC();
            nameTypeP.name = "Имя типа";
            nameTypeP.value = nameType;
            listParamsABC.Add(nameTypeP);
            ParametersABC materialP = new ParametersABC();
            materialP.name = "Материал";
            materialP.value = nameMaterial;
            // The lookup ignores case; the fallback entry uses nameMaterial, which may come from
            // entityname or stay null.
            if (listParamsABC.Find(x => x.name.ToLower() == "материал") == null)
                listParamsABC.Add(materialP);

            // Here any non-empty rebar mass is written, including "0".
            if (!string.IsNullOrEmpty(massaTotalRebar))
            {
                ParametersABC param = new ParametersABC();
                param.name = "Масса арматуры";
                param.value = massaTotalRebar;
                listParamsABC.Add(param);
                attributesString += "Масса арматуры=" + massaTotalRebar + "\n";
            }


            //дополнительная подсчет объемов вложенных элементов
            if (nameType.ToLower() == "ifcelementassembly")
            {
                double sum = 0;

                //вложенные объекты
                IEnumerable<IModelElement> children = modelStorage.LoadChildElements(elem.Id, mv);
                if (children.Count() > 0)
                {
                    foreach (IModelElement modelElements in children)
                    {
                        if (modelElements.Type.ToLower() != "ifcreinforcingbar")
                        {
                            AbcObject obj = new AbcObject(modelElements);
                            obj.modelStorage = modelStorage;
                            obj.mv = mv;
                            try
                            {
                                double value = obj.GetParameterVolumeForAssembly();
                                sum += value;
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
                if (sum != 0)
                {
                    ParametersABC param = new ParametersABC();
                    param.name = "Объем";
                    param.value = sum.ToString();
                    listParamsABC.Add(param);
                    attributesString += "Объем=" + sum.ToString() + "\n";
                }
            }

            // As in the other builders, both fields are replaced, so derived values must be added
            // afterwards.
            this.attributesString = attributesString;
            this.parametersAbc = listParamsABC;
            return listPropChecked;
        }

        public double GetParameterVolumeForAssembly()
        {
            IEnumerable<IPropertySet> propertySetList = modelStorage.LoadElementProperties(elemId, mv);
            foreach (IPropertySet propertSet in propertySetList)
            {
                foreach (IProperty prop in propertSet.Properties)
                {
                    if (prop.Name.ToLower() == "объем" || prop.Name.ToLower() == "netvolume")
                    {
                        try
                        {
                            // A value that fails to convert is skipped and the search continues
                            // with the next property.
                            double volume = Convert.ToDouble(prop.Value);
                            return volume;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Получение параметров элемента.
        /// Метод формирует строку для последующего вывода в файл КП и список параметров для добавления в БД Abc
        /// При формировании параметров сначала формируется строка с параметрами элемента, а потом параметры сохраняются
        /// в список
        /// </summary>
        /// <param name="nameNeedParameters">список пользовательских параметров на сохранение, загружаемых из файла</param>
        /// <returns></returns>
        public List<IProperty> GetParameterElementRebar(string[] nameNeedParameters)
        {
            List<IProperty> listPropChecked = new List<IProperty>();
            List<ParametersABC> listParamsABC = new List<ParametersABC>();//список передаваемых полей
            string attributesString = "Имя типа=" + this.nameType + "\nКоличество=1\n";
            // This load is not wrapped in try, so a storage failure propagates to the caller.
            IEnumerable<IPropertySet> propertySetList = modelStorage.LoadElementProperties(elemId, mv);
            foreach (IPropertySet propertSet in propertySetList)
            {
                foreach (IProperty prop in propertSet.Properties)
                {
                    //lengthRebar
                    if ((prop.Name.ToLower() == "length"))
                    {
                        double value = 0;
                        try
                        {
                            value = Convert.ToDouble(prop.Value);
                            // Rounding to six decimals removes conversion noise, e.g.
                            // 1999.99999973 becomes 2000.
                            lengthRebar = Math.Round(value, 6);
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                    //massRebar
                    if ((prop.Name.ToLower() == "netmass"))
                    {
                        double value = 0;
                        try
                        {
                            value = Convert.ToDouble(prop.Value);
                            massRebar = value;
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                    //diameterRebar
                    if ((prop.Name.ToLower() == "диаметр"))
                    {
                        int value = 0;
                        try
                        {
                            // Convert.ToInt32 rounds a numeric value to the nearest integer (a
                            // double 12.4 gives 12), while text that is not a whole number throws
                            // and the property is skipped.
                            value = Convert.ToInt32(prop.Value);
                            diameterRebar = value;
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                    // Start of the else-if chain; each later property name is handled by at most
                    // one of its branches.
                    if ((prop.Name.ToLower() == "rebarstyleid"))
                    {
                        try
                        {
                            string value = GetValueProperty(prop);
                            if (!string.IsNullOrEmpty(value))
                                RebarStyle = value;
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                    else if (prop.Name.ToLower() == "parentobjectuniqueid")
                    {
                        // Same parent handling as in GetParameterElement: the raw guid goes to
                        // parentGuid, the compressed form to parentIfcGuidS, the list and the
                        // text.
                        string value = GetValueProperty(prop);
                        parentGuid = value;
                        if (!string.IsNullOrEmpty(value))
                        {
                            parentIfcGuidS = Utils.compressGUID_wstr(value);
                            ParametersABC param = new ParametersABC();
                            param.name = "IFC_guid родителя";
                            param.value = parentIfcGuidS;
                            listParamsABC.Add(param);
                            attributesString += "IFC_guid родителя=" + parentIfcGuidS + "\n";
                            listPropChecked.Add(prop);
                        }
                    }
                    else if (prop.Name.ToLower() == "materialstyleid")//наименования материала
                    {
                        // Unlike GetParameterElement, the material value is stored plain in the
                        // list here.
                        string value = GetValueProperty(prop);
                        if (!string.IsNullOrEmpty(value))
                        {
                            nameMaterial = value;
                            ParametersABC param = new ParametersABC();
                            param.name = "Материал";
                            param.value = nameMaterial;
                            listParamsABC.Add(param);
                            attributesString += "Материал=" + nameMaterial + "\n";
                            listPropChecked.Add(prop);
                        }
                    }
                    else if (prop.Name.ToLower() == "сметное свойство авс")
                    {
                        string value = GetValueProperty(prop);
                        if (!string.IsNullOrEmpty(value))
                            parametersEstimate = value;
                    }
                    else if (prop.Name.ToLower() == "name")
                    {
                        // For bars the "name" property is used as the material name and adds no
                        // entry of its own.
                        string value = GetValueProperty(prop);
                        if (!string.IsNullOrEmpty(value))
                            nameMaterial = value;
                    }
                    else if (prop.Name.ToLower() == "tag")
                    {
                        string value = GetValueProperty(prop);
                        if (!string.IsNullOrEmpty(value))
                        {
                            ParametersABC param = new ParametersABC();
                            param.name = "Марка";
                            param.value = value;
                            listParamsABC.Add(param);
                            attributesString += "Марка=" + prop.Value?.ToString() + "\n";
                            listPropChecked.Add(prop);
                        }
                    }
                    else if (nameNeedParameters.Contains(prop.Name.ToLower()))
                    {
                        // Only names in nameNeedParameters get here. The list skips a value whose
                        // translated name is already present, but the text line and
                        // listPropChecked are still added for it.
                        string value = GetValueProperty(prop);
                        if (!string.IsNullOrEmpty(value))
                        {
                            ParametersABC param = new ParametersABC();
                            param.name = TranslateNameParameter(prop.Name.ToLower());
                            param.value = value;
                            ParametersABC valueNull = listParamsABC.Find(x => x.name == param.name);
                            if (valueNull == null)
                                listParamsABC.Add(param);
                            attributesString += TranslateNameParameter(prop.Name) + "=" + prop.Value?.ToString() + "\n";
                            listPropChecked.Add(prop);
                        }

                    }
                }
            }

            // Quantity and type name are appended after the loop, as in the other builders.
            ParametersABC paramQuantity = new ParametersABC();
            paramQuantity.name = "Количество";
            paramQuantity.value = "1";
            listParamsABC.Add(paramQuantity);
            ParametersABC nameTypeP = new ParametersABC();
            nameTypeP.name = "Имя типа";
            nameTypeP.value = nameType;
            listParamsABC.Add(nameTypeP);
            ParametersABC param2 = new ParametersABC();
            // Mass of one metre: massRebar times 1000 divided by lengthRebar, rounded to six
            // decimals, and 0 when either is 0. E.g. mass 2.466 and length 2000 give 2.466 × 1000
            // / 2000 = 1.233.
            double massValue = 0;
            double lengthValue = 0;
            double value3 = 0;
            try
            {
                massValue = Convert.ToDouble(this.massRebar);
                lengthValue = Convert.ToDouble(this.lengthRebar);
            }
            catch (Exception ex) { }
            if (massValue != 0 && lengthValue != 0)
                value3 = Math.Round(massValue * 1000 / lengthValue, 6);
            param2.name = "Масса 1 м";
            param2.value = value3.ToString();
            listParamsABC.Add(param2);
            attributesString += "Macca 1 м=" + value3.ToString() + "\n";
            this.attributesString = attributesString;
            this.parametersAbc = listParamsABC;
            return listPropChecked;
        }

        /// <summary>
        /// Метод перевода наименования параметра объекта из системного в наименование для вывода на листы КП
        /// </summary>
        /// <param name="nameParameterPilot"></param>
        /// <returns></returns>
        public string TranslateNameParameter(string nameParameterPilot)
        {
            // Unknown names are returned unchanged in their original case, because propName starts
            // as the argument and only a matching case overwrites it.
            string propName = nameParameterPilot;
            string typeName = string.Empty;
            // A null nameType leaves typeName empty, so every type-dependent case below takes its
            // default.
            if (nameType != null)
            {
                typeName = nameType.ToLower();
            }

            // The parameter name is matched lowercased. Several names share one target, e.g. area
            // and netarea both give "Площадь", so after translation two different properties can
            // carry the same name and GetDigitalParameter will find only the first.
            switch (nameParameterPilot.ToLower())
            {
                case "area":
                    propName = "Площадь"; break;
                case "netarea":
                    propName = "Площадь"; break;
                case "netsurfacearea":
                    propName = "Площадь поверхности нетто"; break;
                case "height":
                    propName = "Высота"; break;
                case "width":
                    // Width means thickness for slabs, coverings and walls: "Width" on an IfcWall
                    // becomes "Толщина", on an IfcBeam "Ширина".
                    if (typeName == "ifcslab" || typeName == "ifccovering" || typeName == "ifcwall")
                        propName = "Толщина";
                    else
                        propName = "Ширина"; break;
                case "perimeter":
                    propName = "Периметр"; break;
                case "length":
                    // For a column the length is its height, so "Length" on an IfcColumn becomes
                    // "Высота".
                    if (typeName == "ifccolumn")
                        propName = "Высота";
                    else
                        propName = "Длина";
                    break;
                case "netfootprintarea":
                    propName = "Площадь основания"; break;
                case "netsidearea":
                    // Starts from the general name and overrides it for walls and for beams and
                    // columns.
                    propName = "Площадь боковой поверхности";
                    if (typeName == "ifcwall")
                        propName = "Площадь";
                    if (typeName == "ifcbeam" || typeName == "ifccolumn")
                        propName = "Площадь поверхности";
                    break;
                case "netvolume":
                    propName = "Объем"; break;
                case "weight":
                case "масса":
                    propName = "Масса"; break;
                case "roll":
                    propName = "Угол поворота"; break;
                case "netweight":
                case "netmass":
                    // Bars get "Масса арматуры" so their mass is kept apart from the mass of other
                    // elements.
                    if (typeName == "ifcreinforcingbar")
                        propName = "Масса арматуры";
                    else
                        propName = "Масса";
                    break;

                case "crosssectionarea":
                    propName = "Площадь секции"; break;
                case "grosscrosssectionarea":
                    propName = "Площадь секции брутто"; break;
                case "netcrosssectionarea":
                    propName = "Площадь секции нетто"; break;
                case "outersurfacearea":
                    propName = "Площадь поверхности"; break;
                case "innerdiameter":
                    propName = "Внутренний диаметр"; break;
                case "outerdiameter":
                    propName = "Внешний диаметр"; break;
                case "projectedarea":
                    propName = "Площадь горизонтальной проекции кровли"; break;
                case "massdensity":
                    propName = "Плотность"; break;
                case "rebardiameter":
                    propName = "Диаметр"; break;
                case "relativeobjectbaselinebottomelevation":
                    propName = "Нижний базовый уровень"; break;
                case "relativeobjectbottomelevation":
                    propName = "Нижний уровень элемента"; break;
                case "crosssectionoverallheight":
                    propName = "Высота"; break;
                case "crosssectionoverallwidth":
                    propName = "Ширина"; break;
                case "глубина котлована":
                    propName = "Глубина котлована"; break;
            }
            return propName;
        }

        /// <summary>
        /// Метод перевода значения параметра объекта
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        string GetValueProperty(IProperty prop)
        {
            // A non-empty string value is returned as it is; an empty string falls through to the
            // numeric attempts, which end in an empty result.
            string Value = prop.Value as string;
            if (Value != null && !string.IsNullOrEmpty(Value))
            {
                return Value;
            }
            else
            {
                try
                {
                    // The cast only unboxes a boxed double; any other type, or a null value,
                    // throws and is handled in the catch. E.g. 3.14159265 gives "3.141593",
                    // written with the current culture's decimal separator.
                    double value = (double)prop.Value;
                    return Math.Round(value, 6).ToString();
                }
                catch (Exception ex)
                {
                    double Value1 = 0;
                    // A null value, or one whose text is empty, yields an empty string.
                    string Value2 = prop.Value?.ToString();
                    if (string.IsNullOrEmpty(Value2))
                    {
                        return string.Empty;
                    }
                    //Трудный перевод из свойства строки в double
                    if (Utils.HasOnlyDigital_Point(Value2))
                    {
                        Value2 = Value2.Replace(".", ",");
                        try
                        {
                            Value1 = Convert.ToDouble(Value2);
                            return Math.Round(Value1, 6).ToString();
                        }
                        catch (Exception ex2)
                        {
                            try
                            {
                                Value1 = Convert.ToInt64(Value2);
                                return Value1.ToString();
                            }
                            catch (Exception ex4)
                            {
                                return string.Empty;
                            }
                        }
                    }
                }
                double value2 = Convert.ToDouble(prop.Value);
                Value = value2.ToString();
                if (Value != null)
                    return Value;
                bool value3 = Convert.ToBoolean(prop.Value);
                Value = value3.ToString();
                if (Value != null)
                    return Value;
                return string.Empty;
            }
        }

        public void GetAllParameter()
        {
            // The identity fields are filled from elem first, because GetParameterElement reads
            // nameType for the text header and the assembly check.
            Guid elGuid = elemId.ElementId;
            string ifcGuid = Utils.compressGUID_wstr(elGuid.ToString());
            nameType = elem.Type;
            elemIfcGuidS = ifcGuid;
            // Only "высота" is passed as a wanted name.
            string[] nameNeedParameters = new string[] { "высота" };
            parameters = GetParameterElement(nameNeedParameters);//вызов этого метода формирует нужные параметры
            // parentIfcGuidSAPI holds the compressed guid of the direct parent; it stays as it was
            // when elem has no parent.
            if (elem.ParentId != null)
                parentIfcGuidSAPI = Utils.compressGUID_wstr(elem.ParentId.ElementId.ToString());
            int i = 0;
            var el = elem;
            //код для поиска родителя этажа
            while (el.Type.ToLower() != "ifcbuildingstorey")
            {
                if (el.ParentId != null)
                {
                    var idel = el.ParentId;
                    el = modelStorage.LoadElement(idel, mv);
                    if (i == 0) parentNameType = el.Type;
                    i++;
                }
                else return;
            }
        }

        public void GetAllParameterFromJson(string typeElement, List<ElementJson> listJson, List<ParametersABC> listParamsABC)
        {
            // The user's extra parameter names are read from a file through PathToDllConnector on
            // every call and placed ahead of each type's own names.
            PathToDllConnector path = new PathToDllConnector();
            string[] listUserParameters = path.GetUserParameterFromFile();
            // The type is matched lowercased. Building, site and project, and any type without a
            // case, change nothing, so the fields keep whatever they held before.
            switch (typeElement.ToLower())
            {
                case "ifcbuilding":
                    break;

                case "ifcsite":
                    break;

                case "ifcproject":
                    break;

                // The lookups below use translated names such as "Площадь поверхности", which
                // exist only after GetParametersFileProject has run. Surface area doubles as
                // formwork area, and the height above the support is the element's bottom level
                // minus its base level, e.g. 3200 − 3000 = 200; a missing level enters that
                // subtraction as the -1 returned by GetDigitalParameter.
                case "ifcbeam":
                    string[] nameParameterBeam = new string[] { "length", "netvolume", "roll",
                        "outersurfacearea", "relativeobjectbaselinebottomelevation",
                        "relativeobjectbottomelevation", "crosssectionoverallheight", "perimeter",
                        "crosssectionoverallwidth", "netmass" };
                    string[] nameNeedParametersBeam = listUserParameters.Concat(nameParameterBeam).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersBeam, listParamsABC);//получаем строку с параметрами элемента
                    double valueArea = GetDigitalParameter("Площадь поверхности");
                    if (valueArea != -1)
                        AddParameterToElement("Площадь конструкций опалубки", valueArea.ToString());
                    double valueBottomLine = GetDigitalParameter("нижний базовый уровень");
                    double valueHeighLine = GetDigitalParameter("нижний уровень элемента");
                    AddParameterToElement("Высота от опорной площадки", (valueHeighLine - valueBottomLine).ToString());

                    break;

                case "ifccolumn":
                    string[] nameParameterColumn = new string[] { "roll", "perimeter", "crossectionarea",
                        "netvolume", "length", "outersurfacearea", "massdensity" };
                    string[] nameNeedParametersColumn = listUserParameters.Concat(nameParameterColumn).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersColumn, listParamsABC);//получаем строку с параметрами элемента
                    // Mass is density times volume, e.g. 2500 × 0.36 = 900. Only density and
                    // volume are checked, so the formwork area is written as read, which is -1
                    // when no surface area exists.
                    double valueDensityColumn = GetDigitalParameter("Плотность");
                    double valueVolumeColumn = GetDigitalParameter("Объем");
                    double valueAreaColumn = GetDigitalParameter("Площадь поверхности");
                    if (valueDensityColumn != -1 && valueVolumeColumn != -1)
                    {
                        AddParameterToElement("Площадь конструкций опалубки", valueAreaColumn.ToString());
                        AddParameterToElement("Масса", (valueDensityColumn * valueVolumeColumn).ToString());
                    }
                    break;

                case "ifcwindow":
                case "ifcopeningelement":
                // parentIfcGuidSAPI is not set in this method, so it must already hold the
                // compressed parent guid, as GetAllParameter assigns it, for the parent record to
                // be found.
                case "ifcdoor":
                    //WIDTH-ширина
                    //HEIGHT-высота
                    //PERIMETER-периметр
                    //AREA-площадь
                    string width = string.Empty;
                    string height = string.Empty;
                    string nameMaterialW = string.Empty;
                    string[] nameParameterWindow = new string[] { "area", "height", "perimeter", "width", "масса" };
                    string[] nameNeedParametersWindow = listUserParameters.Concat(nameParameterWindow).ToArray();//формируем список необходимых параметров
                    string additionalParams = GetParametersFileProject(nameNeedParametersWindow, listParamsABC);//получаем строку с параметрами элемента
                    //вывод информации из объекта-родителя, т.к. в КП выводится информация по стене
                    foreach(var e in listJson)
                    {
                        // Stops at the first record whose IdIFC matches the parent. Its values are
                        // base64-decoded where possible, and the last width, height and name found
                        // in its list are kept.
                        if(e.IdIFC == parentIfcGuidSAPI)
                        {
                            foreach(var p in e.parametersList)
                            {
                                string value = p.value;
                                try
                                {
                                    value = p.value.FromBase64();
                                }
                                catch (Exception ex) { }
                                if (p.name.ToLower() == "width")
                                    width = value;
                                if (p.name.ToLower() == "height")
                                    height = value;
                                if (p.name.ToLower() == "name")
                                    nameMaterialW = value;
                            }
                            break;
                        }
                    }
                    // The three wall entries are added even when no parent record matched, then
                    // with empty values.
                    AddParameterToElement("Толщина стены", width.ToString());
                    AddParameterToElement("Высота стены", height.ToString());
                    AddParameterToElement("Материал стены", nameMaterialW.ToString());
                    double valueHeight = GetDigitalParameter("высота");
                    double valueWidth = GetDigitalParameter("ширина");
                    double valueArea1 = GetDigitalParameter("площадь");
                    if (valueHeight != -1 && valueWidth != -1 && valueArea1 != -1)
                    {
                        // Trim length is two heights plus the width, e.g. height 1500 and width
                        // 1200 give 4200. The door check uses the nameType field, not typeElement,
                        // so nameType must be set.
                        double valueTrim = 2 * valueHeight + valueWidth;
                        if (nameType.ToLower() != "ifcdoor")
                        {
                            AddParameterToElement("Длина наличника", valueTrim.ToString());
                            AddParameterToElement("Подоконник.Длина", valueWidth.ToString());
                        }
                        AddParameterToElement("Площадь проема", valueArea1.ToString());
                        AddParameterToElement("Высота проема", valueHeight.ToString());
                    }
                    break;

                case "ifcwall":
                    string[] nameParameterWall = new string[] { "length", "height", "netweigth",
                        "netvolume", "width", "netsidearea" };
                    string[] nameNeedParametersWall = listUserParameters.Concat(nameParameterWall).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersWall, listParamsABC);//получаем строку с параметрами элемента
                    // Formwork area counts both faces and divides by 1,000,000, e.g. height 3000
                    // and length 5000 give 2 × 3000 × 5000 / 1000000 = 30, and a gross area of 15.
                    double valueHeightWall = GetDigitalParameter("высота");
                    double valueLengthWall = GetDigitalParameter("длина");
                    if (valueHeightWall != -1 && valueLengthWall != -1)
                    {
                        AddParameterToElement("Площадь конструкций опалубки", (2 * valueHeightWall * valueLengthWall / 1000000).ToString());
                        AddParameterToElement("Площадь брутто", (valueHeightWall * valueLengthWall / 1000000).ToString());
                    }
                    int countWindow = 0;
                    int countDoors = 0;

                    // Windows and doors are counted among the JSON records whose parent guid
                    // equals this wall's compressed guid, so the records must carry
                    // parentIfcGuidAPI in that same form.
                    foreach(var e in listJson)
                    {
                        if(e.parentIfcGuidAPI == elemIfcGuidS)
                        {
                            if (e.nameType.ToLower() == "ifcwindow")
                                countWindow++;
                            if (e.nameType.ToLower() == "ifcdoor")
                                countDoors++;
                        }
                    }
                    AddParameterToElement("Количество проемов", (countDoors + countWindow).ToString());
                    AddParameterToElement("Количество окон", countWindow.ToString());
                    AddParameterToElement("Количество дверей", countDoors.ToString());

                    break;

                case "ifcslab":
                case "ifccovering":
                    string[] nameParameterSlab = new string[] { "netarea", "netvolume",
                        "netweight", "perimeter", "width" };
                    string[] nameNeedParametersSlab = listUserParameters.Concat(nameParameterSlab).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersSlab, listParamsABC);//получаем строку с параметрами элемента
                    // For slabs and coverings the area found under "площадь" is used both as
                    // formwork area and as gross area.
                    double valueAreaSlab = GetDigitalParameter("площадь");
                    if (valueAreaSlab != -1)
                    {
                        AddParameterToElement("Площадь конструкций опалубки", valueAreaSlab.ToString());
                        AddParameterToElement("Площадь брутто", valueAreaSlab.ToString());
                    }
                    break;

                case "ifcfan":
                    // An empty own list means only the user's names reach the text, while every
                    // non-empty value still reaches the list.
                    string[] nameParameterFan = new string[] { };
                    string[] nameNeedParametersFan = listUserParameters.Concat(nameParameterFan).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFan, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcductsegment":
                    string[] nameParameterFuctSeg = new string[] { "nominaldiameterorwidth", "nominalheigth",
                        "netcrossectionarea", "length", "netweight", "grosscrossectionarea",
                        "outersurfacearea" };
                    string[] nameNeedParametersFuctSeg = listUserParameters.Concat(nameParameterFuctSeg).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFuctSeg, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcpipesegment":
                    string[] nameParameterpipeSeg = new string[] { "innerdiameter", "outerdiameter",
                        "netcrossectionarea", "length", "netweight", "grosscrossectionarea",
                        "outersurfacearea" };
                    string[] nameNeedParametersPipeSeg = listUserParameters.Concat(nameParameterpipeSeg).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersPipeSeg, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcpipefitting":
                    string[] nameParameterPipeFit = new string[] { "innerdiameter", "outerdiameter",
                        "netcrossectionarea", "length", "netweight", "grosscrossectionarea",
                        "outersurfacearea" };
                    string[] nameNeedParametersPipeFit = listUserParameters.Concat(nameParameterPipeFit).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersPipeFit, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcfurnishingelement":
                case "ifcfurnituretype":
                case "ifcsystemfurnitureelement":
                    string[] nameParameterFurnishElem = new string[] { };
                    string[] nameNeedParametersFurnishElem = listUserParameters.Concat(nameParameterFurnishElem).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFurnishElem, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcramp":
                    string[] nameParameterRamp = new string[] { };
                    string[] nameNeedParametersRamp = listUserParameters.Concat(nameParameterRamp).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersRamp, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcairterminal":
                    string[] nameParameterAir = new string[] { };
                    string[] nameNeedParametersAir = listUserParameters.Concat(nameParameterAir).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersAir, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcductfitting":
                    string[] nameParameterDuctFit = new string[] { };
                    string[] nameNeedParametersDuctFit = listUserParameters.Concat(nameParameterDuctFit).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersDuctFit, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcdamper":
                    string[] nameParameterDamper = new string[] { };
                    string[] nameNeedParametersDamper = listUserParameters.Concat(nameParameterDamper).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersDamper, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcductsilencer":
                    string[] nameParameterDuctSil = new string[] { };
                    string[] nameNeedParametersDuctSil = listUserParameters.Concat(nameParameterDuctSil).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersDuctSil, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcsanitaryterminal":
                    string[] nameParameterSanitTer = new string[] { };
                    string[] nameNeedParametersSanitTer = listUserParameters.Concat(nameParameterSanitTer).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersSanitTer, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcvalve":
                    string[] nameParameterValve = new string[] { };
                    string[] nameNeedParametersValv = listUserParameters.Concat(nameParameterValve).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersValv, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcfooting":
                    string[] nameParameterFooting = new string[] { "height", "netvolume", "netweight", "width" };
                    string[] nameNeedParametersFooting = listUserParameters.Concat(nameParameterFooting).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFooting, listParamsABC);//получаем строку с параметрами элемента
                    // Derived footing sizes come from volume, width and height. E.g. volume 1.2,
                    // width 600 and height 500 give length 1e9 × 1.2 / 300000 = 4000, area 1000 ×
                    // 1.2 / 500 = 2.4 and formwork area 2000 × 1.2 / 600 = 4. The > 0 checks keep
                    // the -1 returned for missing values out of the divisions.
                    double valueHeightFooting = GetDigitalParameter("высота");
                    double valueWidthFooting = GetDigitalParameter("ширина");
                    double valueVolumeFooting = GetDigitalParameter("объем");
                    if (valueVolumeFooting > 0 && valueWidthFooting > 0 && valueHeightFooting > 0)
                        AddParameterToElement("Длина", (1000000000 * valueVolumeFooting / (valueWidthFooting * valueHeightFooting)).ToString());
                    if (valueVolumeFooting > 0 && valueHeightFooting > 0)
                        AddParameterToElement("Площадь", (1000 * valueVolumeFooting / (valueHeightFooting)).ToString());
                    if (valueVolumeFooting > 0 && valueWidthFooting > 0)
                        AddParameterToElement("Площадь конструкций опалубки", (2000 * valueVolumeFooting / (valueWidthFooting)).ToString());
                    break;

                case "ifcfilter":
                    string[] nameParameterFilter = new string[] { };
                    string[] nameNeedParametersFilter = listUserParameters.Concat(nameParameterFilter).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFilter, listParamsABC);//получаем строку с параметрами элемента
                    // GetParameterElement then reads the filter from storage and replaces
                    // attributesString and parametersAbc built by the call above, so modelStorage,
                    // elemId and mv must be set here.
                    parameters = GetParameterElement(nameNeedParametersFilter);
                    break;

                case "ifcroof":
                    string[] nameParameterProjArea = new string[] { "projectedarea" };
                    string[] nameNeedParametersProjArea = listUserParameters.Concat(nameParameterProjArea).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersProjArea, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcbuildingrlementproxy":
                    string[] nameParameter = new string[] { "netsurfacearea" };
                    string[] nameNeedParametersArea = listUserParameters.Concat(nameParameter).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersArea, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcstairflight":
                    string[] nameParameterStair = new string[] { "nosinglength", "numberofriser",
                        "treadlength", "numberoftreads", "riserheight", "treadlengthatoffset",
                        "treadlengthatinnerside", "netvolume", "length" };
                    string[] nameNeedParametersStair = listUserParameters.Concat(nameParameterStair).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersStair, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcrailing":
                    string[] nameParameterRail = new string[] { "netvolume", "length" };
                    string[] nameNeedParametersRail = listUserParameters.Concat(nameParameterRail).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersRail, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcmember":
                    string[] nameParameterMember = new string[] { "crossectionarea", "grossurfacearea",
                        "netsurfacearea", "netvolume", "length", "grossvolume", "outersurfacearea" };
                    string[] nameNeedParametersMember = listUserParameters.Concat(nameParameterMember).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersMember, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcfurniture":
                    string[] nameParameterFurniture = new string[] { };
                    string[] nameNeedParametersFurniture = listUserParameters.Concat(nameParameterFurniture).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFurniture, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcflowterminal":
                    string[] nameParameterFlowTerminal = new string[] { };
                    string[] nameNeedParametersFlowTerminal = listUserParameters.Concat(nameParameterFlowTerminal).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersFlowTerminal, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcbuildingelementproxy":
                    string[] nameParameterBuildingElementProxy = new string[] { };
                    string[] nameNeedParametersBuildingElementProxy = listUserParameters.Concat(nameParameterBuildingElementProxy).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersBuildingElementProxy, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifclightfixture":
                    string[] nameParameterLightFixture = new string[] { "totalwattage" };
                    string[] nameNeedParametersLightFixture = listUserParameters.Concat(nameParameterLightFixture).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersLightFixture, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcelementassembly":
                    // Lowercased, trimmed input names such as "наименование" or "обозначение"
                    // match these entries directly and reach the text under their own names.
                    string[] nameParameterElementAssembly = new string[] { "netmass", "объем",
                        "наименование", "обозначение", "глубина котлована",
                        "площадь конструкций опалубки", "relativeobjecttopelevation" };
                    string[] nameNeedParametersElementAssembly = listUserParameters.Concat(nameParameterElementAssembly).ToArray();//формируем список необходимых параметров
                    GetParametersFileProject(nameNeedParametersElementAssembly, listParamsABC);//получаем строку с параметрами элемента
                    break;

                case "ifcreinforcingbar":
                    string[] nameParameterReinforcingBar = new string[] { "length", "netmass", "rebardiameter" };
                    // Ignores listParamsABC and reads the bar's properties from storage, so
                    // modelStorage, elemId and mv must be set even in this JSON-driven path; the
                    // three names serve as nameNeedParameters.
                    parameters = GetParameterElementRebar(nameParameterReinforcingBar);
                    break;
            }//switch (typeElement) {
        }
        /// <summary>
        /// Метод получения параметров объекта в зависимости от его типа
        /// </summary>
        /// <param name="typeElement"></param>
        /// <param name="listUserParameters"></param>
        /// <param name="listParamsABC"></param>
        /// <returns></returns>
        public string GetAllParameter(string typeElement, string[] listUserParameters, List<ParametersABC> listParamsABC)
        {
            // isPause marks the cases after which the storey name and IFC_guid are appended; the
            // rebar case and types without a case leave it false.
            bool isPause = false;
            string additionalParams = string.Empty;
            // typeElement is compared as given, unlike GetAllParameterFromJson, so callers must
            // pass lowercase names such as "ifcwall".
            switch (typeElement)
            {
                case "ifcbuilding":
                    break;

                case "ifcsite":
                    break;

                case "ifcproject":
                    break;

                // Same beam handling as in the JSON path, with the returned text kept as this
                // method's result.
                case "ifcbeam":
                    string[] nameParameterBeam = new string[] { "length", "netvolume", "roll",
                        "outersurfacearea", "relativeobjectbaselinebottomelevation",
                        "relativeobjectbottomelevation", "crosssectionoverallheight", "perimeter",
                        "crosssectionoverallwidth", "netmass" };
                    string[] nameNeedParametersBeam = listUserParameters.Concat(nameParameterBeam).ToArray();//формируем список необходимых параметров
                    additionalParams = GetParametersFileProject(nameNeedParametersBeam, listParamsABC);//получаем строку с параметрами элемента
                    double valueArea = GetDigitalParameter("Площадь поверхности");
                    if (valueArea != -1)
                        AddParameterToElement("Площадь конструкций опалубки", valueArea.ToString());
                    double valueBottomLine = GetDigitalParameter("нижний базовый уровень");
                    double valueHeighLine = GetDigitalParameter("нижний уровень элемента");
                    AddParameterToElement("Высота от опорной площадки", (valueHeighLine - valueBottomLine).ToString());
                    isPause = true;
                    break;

                case "ifcwall":
                    string[] nameParameterWall = new string[] { "length", "height", "netweigth",
                        "netvolume", "width", "netsidearea" };
                    string[] nameNeedParametersWall = listUserParameters.Concat(nameParameterWall).ToArray();//формируем список необходимых параметров
                    additionalParams = GetParametersFileProject(nameNeedParametersWall, listParamsABC);//получаем строку с параметрами элемента
                    double valueHeightWall = GetDigitalParameter("высота");
                    double valueLengthWall = GetDigitalParameter("длина");
                    if (valueHeightWall != -1 && valueLengthWall != -1)
                    {
                        AddParameterToElement("Площадь конструкций опалубки", (2 * valueHeightWall * valueLengthWall / 1000000).ToString());
                        AddParameterToElement("Площадь брутто", (valueHeightWall * valueLengthWall / 1000000).ToString());
                    }

                    // Here the wall's windows and doors are counted among its direct children
                    // loaded from storage, not among JSON records.
                    IEnumerable<IModelElement> childrenWall = modelStorage.LoadChildElements(elem.Id, mv);
                    int countWindow = 0;
                    int countDoors = 0;
                    foreach (IModelElement child in childrenWall)
                    {
                        if (child.Type.ToLower() == "ifcwindow")
                            countWindow++;
                        if (child.Type.ToLower() == "ifcdoor")
                            countDoors++;
                    }
                    AddParameterToElement("Количество проемов", (countDoors + countWindow).ToString());
                    AddParameterToElement("Количество окон", countWindow.ToString());
                    AddParameterToElement("Количество дверей", countDoors.ToString());
                    isPause = true;
                    break;

                case "ifcwindow":
                case "ifcopeningelement":
                    //WIDTH-ширина
                    //HEIGHT-высота
                    //PERIMETER-периметр
                    //AREA-площадь
                    string width = string.Empty;
                    string height = string.Empty;
                    string nameMaterialW = string.Empty;
                    string[] nameParameterWindow = new string[] { "area", "height", "perimeter", "width", "масса" };
                    string[] nameNeedParametersWindow = listUserParameters.Concat(nameParameterWindow).ToArray();//формируем список необходимых параметров
                    additionalParams = GetParametersFileProject(nameNeedParametersWindow, listParamsABC);//получаем строку с параметрами элемента
                    // The wall values come from the parent's properties in storage; for each of
                    // width, height and name the last matching property wins. Without a parent no
                    // wall entries are added.
                    var parentWindow = elem.ParentId;
                    if (parentWindow != null)
                    {
                        IProperty propP = null;
                        IEnumerable<IPropertySet> propertySetListWindow = modelStorage.LoadElementProperties(parentWindow, mv);
                        foreach (IPropertySet propertSet in propertySetListWindow)
                        {
                            foreach (IProperty prop in propertSet.Properties)
                            {
                                if (prop.Name.ToLower() == "width")
                                {
                                    propP = prop;
                                    width = GetValueProperty(prop);
                                }
                                if (prop.Name.ToLower() == "height")
                                {
                                    propP = prop;
                                    height = GetValueProperty(prop);
                                }
                                if (prop.Name.ToLower() == "name")
                                {
                                    propP = prop;
                                    nameMaterialW = GetValueProperty(prop);
                                }
                            }
                        }
                        AddParameterToElement("Толщина стены", width.ToString());
                        AddParameterToElement("Высота стены", height.ToString());
                        AddParameterToElement("Материал стены", nameMaterialW.ToString());
                    }
                    double valueHeight = GetDigitalParameter("высота");
                    double valueWidth = GetDigitalParameter("ширина");
                    double valueArea1 = GetDigitalParameter("площадь");
                    // All three of height, width and area must be found for the opening entries to
                    // be added.
                    if (valueHeight != -1 && valueWidth != -1 && valueArea1 != -1) 
                    {
                        double valueTrim = 2 * valueHeight + valueWidth;
                        AddParameterToElement("Длина наличника", valueTrim.ToString());
                        AddParameterToElement("Высота проема", valueHeight.ToString());
                        AddParameterToElement("Подоконник.Длина", valueWidth.ToString());
                        AddParameterToElement("Площадь проема", valueArea1.ToString());
                    }
                    isPause = true;
                    break;

                case "ifcdoor":
                    //WIDTH-ширина
                    //HEIGHT-высота
                    //PERIMETER-периметр
                    //AREA-площадь
                    string[] nameParameterDoor = new string[] { "area", "height", "perimeter", "width", "масса" };
                    string[] nameNeedParametersDoor = listUserParameters.Concat(nameParameterDoor).ToArray();//формируем список необходимых параметров
                    // Doors are built from storage with GetParameterElement; width, height and
                    // nameMaterialW are the locals declared in the window section, since all
                    // sections share the switch block's scope, and are reset here.
                    parameters = GetParameterElement(nameNeedParametersDoor);
                    width = string.Empty;
                    height = string.Empty;
                    nameMaterialW = string.Empty;
                    var parentDoor = elem.ParentId;
                    if (parentDoor != null)
                    {
                        IProperty propP = null;
                        IEnumerable<IPropertySet> propertySetListDoor = modelStorage.LoadElementProperties(parentDoor, mv);
                        foreach (IPropertySet propertSet in propertySetListDoor)
                        {
                            foreach (IProperty prop in propertSet.Properties)
                            {
                                if (prop.Name.ToLower() == "width")
                                {
                                    propP = prop;
                                    width = GetValueProperty(prop);
                                }
                                if (prop.Name.ToLower() == "height")
                                {
                                    propP = prop;
                                    height = GetValueProperty(prop);
                                }
                                if (prop.Name.ToLower() == "name")
                                {
                                    propP = prop;
                                    nameMaterialW = GetValueProperty(prop);
                                }
                            }
                        }
                        AddParameterToElement("Толщина стены", width.ToString());
                        AddParameterToElement("Высота стены", height.ToString());
                        AddParameterToElement("Материал стены", nameMaterialW.ToString());
                    }
                    double valueHeightD = GetDigitalParameter("высота");
                    double valueAreaD = GetDigitalParameter("площадь");
                    // Doors get no trim or sill entries, only the opening height and area.
                    if (valueHeightD != -1 && valueAreaD != -1)
                    {
                        AddParameterToElement("Высота проема", valueHeightD.ToString());
                        AddParameterToElement("Площадь проема", valueAreaD.ToString());
                    }


                    isPause = true;
                    break;

                case "ifcslab":
                case "ifccovering":
                    string[] nameParameterSlab = new string[] { "netarea", "netvolume",
                        "netweight", "perimeter", "width" };
                    string[] nameNeedParametersSlab = listUserParameters.Concat(nameParameterSlab).ToArray();//формируем список необходимых параметров
                    // Slabs and coverings are built from storage, and the derived areas are read
                    // back from that list.
                    parameters = GetParameterElement(nameNeedParametersSlab);
                    double valueAreaSlab = GetDigitalParameter("площадь");
                    if (valueAreaSlab != -1)
                    {
                        AddParameterToElement("Площадь конструкций опалубки", valueAreaSlab.ToString());
                        AddParameterToElement("Площадь брутто", valueAreaSlab.ToString());
                    }

                    isPause = true;
                    break;

                case "ifccolumn":
                    string[] nameParameterColumn = new string[] { "roll", "perimeter", "crossectionarea",
                        "netvolume", "length", "outersurfacearea", "massdensity" };
                    string[] nameNeedParametersColumn = listUserParameters.Concat(nameParameterColumn).ToArray();//формируем список необходимых параметров
                    // For columns only the text and list are built; no mass or formwork entries
                    // are derived in this method.
                    additionalParams = GetParametersFileProject(nameNeedParametersColumn, listParamsABC);//получаем строку с параметрами элемента
                    isPause = true;
                    break;

                case "ifcfan":
                    string[] nameParameterFan = new string[] { };
                    string[] nameNeedParametersFan = listUserParameters.Concat(nameParameterFan).ToArray();//формируем список необходимых параметров
                    // The types with an empty own list are built from storage with only the user's
                    // names added.
                    parameters = GetParameterElement(nameNeedParametersFan);
                    isPause = true;
                    break;

                case "ifcductsegment":
                    string[] nameParameterFuctSeg = new string[] { "nominaldiameterorwidth", "nominalheigth",
                        "netcrossectionarea", "length", "netweight", "grosscrossectionarea",
                        "outersurfacearea" };
                    string[] nameNeedParametersFuctSeg = listUserParameters.Concat(nameParameterFuctSeg).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersFuctSeg);
                    isPause = true;
                    break;

                case "ifcpipesegment":
                    string[] nameParameterpipeSeg = new string[] { "innerdiameter", "outerdiameter",
                        "netcrossectionarea", "length", "netweight", "grosscrossectionarea",
                        "outersurfacearea" };
                    string[] nameNeedParametersPipeSeg = listUserParameters.Concat(nameParameterpipeSeg).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersPipeSeg);
                    isPause = true;
                    break;

                case "ifcpipefitting":
                    string[] nameParameterPipeFit = new string[] { "innerdiameter", "outerdiameter",
                        "netcrossectionarea", "length", "netweight", "grosscrossectionarea",
                        "outersurfacearea" };
                    string[] nameNeedParametersPipeFit = listUserParameters.Concat(nameParameterPipeFit).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersPipeFit);
                    isPause = true;
                    break;

                case "ifcfurnishingelement":
                case "ifcfurnituretype":
                case "ifcsystemfurnitureelement":
                    string[] nameParameterFurnishElem = new string[] { };
                    string[] nameNeedParametersFurnishElem = listUserParameters.Concat(nameParameterFurnishElem).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersFurnishElem);
                    isPause = true;
                    break;

                case "ifcramp":
                    string[] nameParameterRamp = new string[] { };
                    string[] nameNeedParametersRamp = listUserParameters.Concat(nameParameterRamp).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersRamp);
                    isPause = true;
                    break;

                case "ifcairterminal":
                    string[] nameParameterAir = new string[] { };
                    string[] nameNeedParametersAir = listUserParameters.Concat(nameParameterAir).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersAir);
                    isPause = true;
                    break;

                case "ifcductfitting":
                    string[] nameParameterDuctFit = new string[] { };
                    string[] nameNeedParametersDuctFit = listUserParameters.Concat(nameParameterDuctFit).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersDuctFit);
                    isPause = true;
                    break;

                case "ifcdamper":
                    string[] nameParameterDamper = new string[] { };
                    string[] nameNeedParametersDamper = listUserParameters.Concat(nameParameterDamper).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersDamper);
                    isPause = true;
                    break;

                case "ifcductsilencer":
                    string[] nameParameterDuctSil = new string[] { };
                    string[] nameNeedParametersDuctSil = listUserParameters.Concat(nameParameterDuctSil).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersDuctSil);
                    isPause = true;
                    break;

                case "ifcsanitaryterminal":
                    string[] nameParameterSanitTer = new string[] { };
                    string[] nameNeedParametersSanitTer = listUserParameters.Concat(nameParameterSanitTer).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersSanitTer);
                    isPause = true;
                    break;

                case "ifcvalve":
                    string[] nameParameterValve = new string[] { };
                    string[] nameNeedParametersValv = listUserParameters.Concat(nameParameterValve).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersValv);
                    isPause = true;
                    break;

                case "ifcfooting":
                    string[] nameParameterFooting = new string[] { "height", "netvolume", "netweight", "width" };
                    string[] nameNeedParametersFooting = listUserParameters.Concat(nameParameterFooting).ToArray();//формируем список необходимых параметров
                    // Same footing formulas as in the JSON path, applied to the list built from
                    // storage.
                    parameters = GetParameterElement(nameNeedParametersFooting);
                    double valueHeightFooting = GetDigitalParameter("высота");
                    double valueWidthFooting = GetDigitalParameter("ширина");
                    double valueVolumeFooting = GetDigitalParameter("объем");
                    if (valueVolumeFooting > 0 && valueWidthFooting > 0 && valueHeightFooting > 0)
                        AddParameterToElement("Длина", (1000000000 * valueVolumeFooting / (valueWidthFooting * valueHeightFooting)).ToString());
                    if (valueVolumeFooting > 0 && valueHeightFooting > 0)
                        AddParameterToElement("Площадь", (1000 * valueVolumeFooting / (valueHeightFooting)).ToString());
                    if (valueVolumeFooting > 0 && valueWidthFooting > 0)
                        AddParameterToElement("Площадь конструкций опалубки", (2000 * valueVolumeFooting / (valueWidthFooting)).ToString());
                    isPause = true;
                    break;

                case "ifcfilter":
                    string[] nameParameterFilter = new string[] { };
                    string[] nameNeedParametersFilter = listUserParameters.Concat(nameParameterFilter).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersFilter);
                    isPause = true;
                    break;

                case "ifcroof":
                    string[] nameParameterProjArea = new string[] { "projectedarea" };
                    string[] nameNeedParametersProjArea = listUserParameters.Concat(nameParameterProjArea).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersProjArea);
                    isPause = true;
                    break;

                case "ifcbuildingelementproxy":
                    string[] nameParameter = new string[] { "netsurfacearea" };
                    string[] nameNeedParametersArea = listUserParameters.Concat(nameParameter).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersArea);
                    isPause = true;
                    break;

                case "ifcstairflight":
                    string[] nameParameterStair = new string[] { "nosinglength", "numberofriser",
                        "treadlength", "numberoftreads", "riserheight", "treadlengthatoffset",
                        "treadlengthatinnerside", "netvolume", "length" };
                    string[] nameNeedParametersStair = listUserParameters.Concat(nameParameterStair).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersStair);
                    isPause = true;
                    break;

                case "ifcrailing":
                    string[] nameParameterRail = new string[] { "netvolume", "length" };
                    string[] nameNeedParametersRail = listUserParameters.Concat(nameParameterRail).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersRail);
                    isPause = true;
                    break;

                case "ifcmember":
                    string[] nameParameterMember = new string[] { "crossectionarea", "grossurfacearea",
                        "netsurfacearea", "netvolume", "length", "grossvolume", "outersurfacearea" };
                    string[] nameNeedParametersMember = listUserParameters.Concat(nameParameterMember).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersMember);
                    isPause = true;
                    break;

                case "ifcfurniture":
                    string[] nameParameterFurniture = new string[] { };
                    string[] nameNeedParametersFurniture = listUserParameters.Concat(nameParameterFurniture).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersFurniture);
                    isPause = true;
                    break;

                case "ifcflowterminal":
                    string[] nameParameterFlowTerminal = new string[] { };
                    string[] nameNeedParametersFlowTerminal = listUserParameters.Concat(nameParameterFlowTerminal).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersFlowTerminal);
                    isPause = true;
                    break;

                case "ifclightfixture":
                    string[] nameParameterLightFixture = new string[] { "totalwattage" };
                    string[] nameNeedParametersLightFixture = listUserParameters.Concat(nameParameterLightFixture).ToArray();//формируем список необходимых параметров
                    parameters = GetParameterElement(nameNeedParametersLightFixture);
                    isPause = true;
                    break;

                case "ifcelementassembly":
                    string[] nameParameterElementAssembly = new string[] { "netmass", "наименование", "обозначение", "глубина котлована", "площадь конструкций опалубки", "relativeobjecttopelevation" };
                    string[] nameNeedParametersElementAssembly = listUserParameters.Concat(nameParameterElementAssembly).ToArray();//формируем список необходимых параметров
                    // The child volume sum repeats the one in GetParameterElement; the check below
                    // adds it only when no "Объем" entry exists yet.
                    parameters = GetParameterElement(nameNeedParametersElementAssembly);
                    //подсчет объемов зависящих от вложенных элементов
                    IEnumerable<IModelElement> children = modelStorage.LoadChildElements(elem.Id, mv);
                    double sum = 0;
                    if (children.Count() > 0)
                    {
                        foreach (IModelElement modelElements in children)
                        {
                            if (modelElements.Type.ToLower() != "ifcreinforcingbar")
                            {
                                AbcObject obj = new AbcObject(modelElements);
                                obj.modelStorage = modelStorage;
                                obj.mv = mv;
                                try
                                {
                                    double value = obj.GetParameterVolumeForAssembly();
                                    sum += value;
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                    // GetParameterElement has added the volume already when nameType is the assembly.
                    if (sum != 0 && GetDigitalParameter("Объем") == -1)
                    {
                        AddParameterToElement("Объем", sum.ToString());
                    }
                    isPause = true;
                    break;

                case "ifcreinforcingbar":
                    string[] nameParameterReinforcingBar = new string[] { "length", "netmass", "rebardiameter" };
                    // isPause stays false for bars, so neither the storey name nor IFC_guid is
                    // appended.
                    parameters = GetParameterElementRebar(nameParameterReinforcingBar);
                    break;
            }//switch (typeElement) {
            // Set after the switch, so the cases above cannot use it; elem must be non-null here
            // for every type.
            if (elem.ParentId != null)
                parentIfcGuidSAPI = Utils.compressGUID_wstr(elem.ParentId.ElementId.ToString());
            if (isPause)
            {
                //значения родительских объектов
                int i = 0;
                var el = elem;
                // Climbs the parents to the storey as in GetAllParameter(), recording the first
                // ancestor's type in parentNameType, but breaks instead of returning, so the
                // entries below are still added.
                while (el.Type.ToLower() != "ifcbuildingstorey")
                {
                    if (el.ParentId != null)
                    {
                        var idel = el.ParentId;
                        el = modelStorage.LoadElement(idel, mv);
                        if (i == 0) parentNameType = el.Type;
                        i++;
                    }
                    else
                    {
                        break;
                    }
                }
                // The storey name is added only when the climb actually reached a storey; an
                // element without a storey ancestor gets no floor entry here.
                if (el.Type.ToLower() == "ifcbuildingstorey")
                {
                    AddParameterToElement("Наименование этажа", el.Name);
                }
                AddParameterToElement("IFC_guid", elemIfcGuidS);
            }
            // additionalParams holds the text as it was when GetParametersFileProject returned,
            // for the beam, wall, window and column cases; entries added later by
            // AddParameterToElement are only in attributesString, and other cases return an empty
            // string.
            return additionalParams;
        }

        public double GetDigitalParameter(string name)
        {
            // -1 is the "not found" result, so a stored value of -1 cannot be told apart from a
            // missing one.
            double result = -1;
            foreach (ParametersABC param in parametersAbc)
            {
                // The requested name is trimmed and both sides lowercased, but stored names are
                // not trimmed; e.g. "Высота " finds an entry named "высота", but not one named
                // "высота ".
                if (param.name.ToLower() == name.Trim().ToLower())
                {
                    try
                    {
                        result = Convert.ToDouble(param.value);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // A matching entry that does not convert ends the search at once with -1;
                        // later entries of the same name are not tried.
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Метод добавления в список параметров вычисляемых свойств на основе базовых свойств Цитадели
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool AddParameterToElement(string name, string value)
        {
            // Nothing is checked for duplicates, so adding a name twice gives two entries, and
            // GetDigitalParameter finds only the first; parametersAbc must already exist.
            ParametersABC param = new ParametersABC();
            param.name = name;
            param.value = value;
            parametersAbc.Add(param);
            // The text receives the same line, so list and text stay in step; the result is always
            // true.
            attributesString += param.name + "=" + value + "\n";
            return true;
        }
    }
}
