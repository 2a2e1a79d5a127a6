/*
 * Builds an XML export for an estimate recomposer from the elements of an open BIM model, then
 * hides the exported elements in the viewer. Create loads the project's model JSON through
 * ProjectABC and picks its elements: the viewer's selection, or else every element that has an
 * estimate property. Each element's '?'-separated estimate formulas go through
 * ReplaceNameParameterToValue, which puts the element's parameter values in place of "RVT_"
 * references, and WriteXmlFile saves the resulting items together with stored EstimateInformation
 * nodes. Create then subscribes to the model storage's Loaded event, whose handler HideRekompoze
 * hides the elements handed over in listHide and records them in AbcEnv.elementsHiddenAbc.
 */
using Ascon.Pilot.Bim.SDK.ModelStorage;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.Bim.SDK.ModelView;
using Ascon.Pilot.SDK;
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Ascon.Pilot.Bim.SDK;
using System.Reflection;
using Newtonsoft.Json;
using System.Xml;

namespace DormeVio
{
    /// <summary>
    /// Holds the state of an export between Create and the later Loaded callback, so the same
    /// instance must stay alive until the storage raises Loaded.
    /// </summary>
    public class ExportRekompoz
    {
        /// <summary>
        /// Native save dialog; returns false when no file is chosen, otherwise OutputP points to a
        /// wide string holding the chosen path, which Create reads with Marshal.PtrToStringAuto.
        /// Create passes a fixed string as the first argument.
        /// </summary>
        [DllImport("abc_library_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool ABC_SHOW_SAVE_DIALOG_N([MarshalAs(UnmanagedType.LPWStr)] string a, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP);
        /// <summary>
        /// The viewer, model id, storage and version fields are filled in Create after the file is
        /// written and are read by HideRekompoze and HideWithABC.
        /// </summary>
        public IModelViewer modelViewer;
        public Guid modelId;
        public string modelIdS;
        public IModelStorage modelStorage;
        /// <summary>
        /// Model version passed to LoadElements, so hiding works on the same version the export was
        /// made from.
        /// </summary>
        public DateTime mv;
        /// <summary>
        /// Every element chosen for export, including the "@@@" ones. It is only added to and never
        /// cleared, so repeated calls to Create on one instance accumulate here; HideWithABC reads
        /// it.
        /// </summary>
        private List<ElementJson> listJsonExport = new List<ElementJson>();
        /// <summary>
        /// Elements whose formulas were processed without an exception; handed from Create to
        /// HideRekompoze, which clears it.
        /// </summary>
        private List<ElementJson> listHide = new List<ElementJson>();
        /// <summary>
        /// Project JSON loaded in Create; GetJsonElementWithABC and WriteXmlFile both require it to
        /// be set.
        /// </summary>
        private ModelJson modelJson;
        private PluginIni iniPlugin;
        /// <summary>
        /// Project path reported by ProjectABC, kept for callers.
        /// </summary>
        public string path;
        /// <summary>
        /// Метод создания данных для выгрузки в рекомпоз
        /// </summary>
        public void Create(IModelViewer modelViewer, PluginIni iniPlugin)
        {            
            string _directory = (Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase.Substring(8)));
            string _logPath = _directory + "\\configABC_Project.ini";
            var ini = new IniFile(_logPath);          
            this.iniPlugin = iniPlugin;
            ProjectABC projectAbc = new ProjectABC();
            // The project is resolved from the viewer; its path and model version are reused
            // below.
            projectAbc.Create(modelViewer, false, this.iniPlugin);
            path = projectAbc.path;
            modelJson = projectAbc.GetModelJsonFromFileProject();
            // Without project JSON nothing can be matched, so the method ends with no message.
            if (modelJson == null) return;
            //Получаем список выделенных элементов
            var list = modelViewer.GetSelection();
            // Clears the shared list of hidden elements before a new export; HideRekompoze refills
            // it.
            AbcEnv.elementsHiddenAbc.Clear();
            List<ElementJson> listJSonElementsCommon = new List<ElementJson>();
            List<ElementJson> listJSonElementsDestroy = new List<ElementJson>();
            // With a selection, only selected elements whose IFC id matches a JSON element with a
            // non-empty estimate property are taken; with none, every JSON element with a
            // non-empty estimate property is. The selected path compares "@@@" without trimming,
            // the whole-model path trims first.
            if (list.Count() > 0)
            {
                foreach (var item in list)
                {
                    ElementJson el = GetJsonElementWithABC(new AbcObject(item));
                    if (el != null)
                    {
                        if (el.estimProperty == "@@@") listJSonElementsDestroy.Add(el);
                        else listJSonElementsCommon.Add(el);
                    }
                }
            }
            else
            {
                foreach (var el in modelJson.elements)
                {
                    if (!(string.IsNullOrEmpty(el.estimProperty)))
                    {
                        if (el.estimProperty.Trim() == "@@@") listJSonElementsDestroy.Add(el);
                        else listJSonElementsCommon.Add(el);
                    }
                }
            }
            // Only ordinary elements count here, so a pick made up solely of "@@@" elements
            // exports nothing.
            if (listJSonElementsCommon.Count < 1)
            {
                MessageBox.Show("Не выбрано элементов, подходящих для выгрузки");
                return;
            }
            listJsonExport.AddRange(listJSonElementsCommon);
            listJsonExport.AddRange(listJSonElementsDestroy);
            var itemsList = new List<Item>();
            var itemsListRebar = new List<Item>();
            // Each estimate property is split on '?', and every non-empty piece becomes one Item:
            // Code is "?" plus the substituted formula, Aliases is "?" plus the raw formula, and
            // both Id and IFC_Guid hold the IFC id. For example "?a?b" splits into "", "a" and
            // "b", and the empty first piece is skipped.
            foreach (ElementJson item in listJSonElementsCommon)
            {
                // An exception drops the element from listHide, but items already added for its
                // earlier formulas stay in the lists.
                try
                {
                    var catchValue = string.Empty;
                    string propertyEstim = item.estimProperty;
                    string[] propertyEstimArray = propertyEstim.Split('?');
                    // Rebar items go to a separate list that is appended after all others, so in
                    // the XML they follow every other item.
                    if (item.nameType == "IfcReinforcingBar")
                    {
                        foreach (string propItem in propertyEstimArray)
                        {
                            Item element = new Item();
                            if (string.IsNullOrEmpty(propItem)) continue;
                            catchValue = ReplaceNameParameterToValue(propItem, item, listJSonElementsCommon);
                            // An empty result means ReplaceNameParameterToValue found an
                            // unresolved parameter and already told the user, so that formula
                            // yields no item.
                            if (string.IsNullOrEmpty(catchValue)) continue;
                            element.Code = "?" + catchValue;
                            element.Id = item.IdIFC;
                            element.IFC_Guid = item.IdIFC;
                            element.Aliases = "?" + propItem;
                            element.NumberLayer = "-1";
                            element.LevelType = "5";
                            itemsListRebar.Add(element);
                        }
                    }
                    else
                    {
                        foreach (string propItem in propertyEstimArray)
                        {
                            Item element = new Item();
                            if (string.IsNullOrEmpty(propItem)) continue;
                            // Outside rebar elements, formulas that mention "Арматурный стержень"
                            // are skipped.
                            if (propItem.Contains("Арматурный стержень")) continue;
                            catchValue = ReplaceNameParameterToValue(propItem, item, listJSonElementsCommon);
                            if (string.IsNullOrEmpty(catchValue)) continue;
                            element.Code = "?" + catchValue;
                            element.Id = item.IdIFC;
                            element.IFC_Guid = item.IdIFC;
                            element.Aliases = "?" + propItem;
                            element.NumberLayer = "-1";
                            element.LevelType = "5";
                            itemsList.Add(element);
                        }
                    }

                    // The element is queued for hiding even if every one of its formulas was
                    // skipped, as long as nothing threw.
                    listHide.Add(item);
                }
                catch (Exception)
                { }
            }
            itemsList.AddRange(itemsListRebar);
            var data1 = new Data();
            data1.Items = itemsList;
            data1.Name = "Здание";
            // DataListCount counts source elements, not generated items; one element can produce
            // several items.
            data1.DataListCount = listJSonElementsCommon.Count.ToString();
            data1.InputType = "14";
            data1.SyncName = string.Empty;
            
            var sourceInformation1 = new SourceInformation();
            sourceInformation1.data = data1;

            var abcRecomposer = new ABC_Recomposer();
            abcRecomposer.ProjectName = "магазин";
            // The version attribute comes from the model version ProjectABC reported.
            abcRecomposer.version = projectAbc.mv.ToString();

            var abcRecomposerDocument = new ABC_Recomposer_Document();
            abcRecomposerDocument.abc_Recomposer = abcRecomposer;
            abcRecomposerDocument.sourceInformation = sourceInformation1;
            var fileName = string.Empty;
            MessageBox.Show("Будет выгружено: " + listJSonElementsCommon.Count.ToString() + " элемент", "Сметная система АВС");
            IntPtr OutputP;
            var flagDialog = ABC_SHOW_SAVE_DIALOG_N("rcfp", out OutputP);
            // A cancelled dialog ends the export before anything is written or subscribed.
            if (!flagDialog) { return; }
            fileName = Marshal.PtrToStringAuto(OutputP);
            if (string.IsNullOrEmpty(fileName) | string.IsNullOrWhiteSpace(fileName)) { return; }
            try
            {

                // The file is written before the storage is touched; if writing throws, the catch
                // shows the message and no hiding is scheduled.
                WriteXmlFile(fileName, abcRecomposerDocument, modelJson);

                // These fields must be set before the subscription below, because MlStorage_Loaded
                // reads them when Loaded fires.
                this.modelViewer = modelViewer;
                modelId = modelViewer.ModelId;
                modelIdS = modelViewer.ModelId.ToString();
                modelStorage = GetModelStorage(modelId);
                mv = modelViewer.ModelVersion;
                // If GetModelStorage returns null this line throws, and the catch below shows it.
                modelStorage.Loaded += new EventHandler(MlStorage_Loaded);
            }
            catch (Exception e)
            {
                // Any failure while writing or subscribing is shown to the user instead of
                // propagating to the caller.
                MessageBox.Show(e.Message, "Сметная система АВС");
            }
        }

        public void Create()
        {
        }

        /// <summary>
        /// Linear scan of modelJson.elements. An IFC match with an empty estimate property does not
        /// stop the search, so a later entry with the same id and a property can still be returned;
        /// null when none matches.
        /// </summary>
        public ElementJson GetJsonElementWithABC(AbcObject elAbc)
        {
            foreach (ElementJson item in modelJson.elements)
            {
                if (item.IdIFC == elAbc.elemIfcGuidS)
                {
                    if (!string.IsNullOrEmpty(item.estimProperty)) return item;
                }
            }
            return null;
        }
       
        /// <summary>
        /// Builds an AbcObject from the JSON element and fills its parameters: length, netmass and
        /// rebardiameter for rebar, otherwise all parameters found through the JSON list. It then
        /// walks the parameters in order, replacing "RVT_"+name references in the formula, and
        /// stops as soon as no "RVT_" remains. It returns the substituted formula, or an empty
        /// string when references are still left after the last parameter.
        /// </summary>
        public string ReplaceNameParameterToValue(string propEstim, ElementJson el, List<ElementJson> listJson)
        {
            var ab = new AbcObject();
            var listParamFromJson = el.parametersList;
            var name = string.Empty;
            // Element names are stored in Base64 and decoded only for the message shown when a
            // parameter is missing.
            if (!string.IsNullOrEmpty(el.Name)) name = Utils.FromBase64(el.Name);
            ab.name = name;
            ab.nameType = el.nameType;
            ab.layersRebar = el.layersRebar;
            ab.nameMaterial = el.nameMaterial;
            ab.parametersEstimate = el.estimProperty;
            ab.massaTotalRebar = el.totalMass;
            ab.elemIfcGuidS = el.IdIFC;
            ab.parentIfcGuidSAPI = el.parentIfcGuidAPI;
            // This first read is replaced below, after the parameters have been filled.
            var archParamList = ab.parametersAbc;
            if (el.nameType.ToLower() == "ifcreinforcingbar")
            {
                string[] parNameArray = new string[] { "length", "netmass", "rebardiameter" };
                ab.GetParametersReinforcementForRekompoz(parNameArray);
            }
            else ab.GetAllParameterFromJson(el.nameType.ToLower(), listJson, listParamFromJson);
            archParamList = ab.parametersAbc;
            string result = string.Empty;
            string listMessage = string.Empty;
            // Collects "name=value" for every parameter seen so far, current one included; this is
            // the set the coefficient resolver sees, so a bracketed expression can only use
            // parameters that come no later in the list.
            List<string> archParamListString = new List<string>();
            int count = 0;
            foreach (ParametersABC item in archParamList)
            {
                string parameterName = item.name;
                string parameterValue = item.value;
                archParamListString.Add(parameterName + "=" + parameterValue);
                if (!string.IsNullOrEmpty(parameterValue))
                {
                    string value = string.Empty;
                    int codeIndex = 0;
                    string onlyValue = string.Empty;
                    if (propEstim.Contains("RVT_" + parameterName))
                    {
                        // Resolves bracketed references of the form RVT_name.[expr]'. valueIndex
                        // lands on the '.', so value becomes the text from '[' up to the next
                        // quote. For "RVT_L.[2]'" that gives index 5, quote at 9, and value "[2]".
                        while (propEstim.Contains("RVT_" + parameterName + ".["))
                        {
                            //Выполняем только с парметрами из найденных списков параметров
                            if ((codeIndex = propEstim.IndexOf("RVT_" + parameterName + ".[", codeIndex)) >= 0)
                            {
                                int valueIndex = codeIndex + ("RVT_" + parameterName + ".").Length - 1;
                                int valueIndex2 = propEstim.IndexOf("'", valueIndex);
                                value = propEstim.Substring(valueIndex + 1, (valueIndex2) - (valueIndex) - 1);
                            }
                            // Only values that Utils.Has_Only_Digital rejects are evaluated; the
                            // first '[' and ']' anywhere in the formula are the ones cut out and
                            // replaced.
                            if (!Utils.Has_Only_Digital(value))
                            {
                                string replacementStr = propEstim;
                                int replacementIndex = replacementStr.IndexOf("[");
                                int replacementIndex2 = replacementStr.IndexOf("]");
                                if (replacementIndex > -1)
                                { 
                                    // Strips the brackets, so "[k]" becomes "k" before the
                                    // coefficient is resolved into onlyValue.
                                    value = value.Substring(1, value.Length - 2);
                                    Utils.ReplaceCoeffInEstimatePropertyDouble(archParamListString.ToArray(), value, out onlyValue);
                                    string replacement = string.Empty;
                                    // With an empty or non-digit onlyValue the character before
                                    // '[' (the '.') is cut too, so "RVT_L.[k]'" with an empty
                                    // result becomes "RVT_L'", which the plain replacement then
                                    // turns into the value. With a digit-only onlyValue the '.' is
                                    // kept.
                                    if (onlyValue == string.Empty) replacement = replacementStr.Substring(0, replacementIndex - 1);
                                    else if (Utils.Has_Only_Digital(onlyValue)) replacement = replacementStr.Substring(0, replacementIndex);
                                    else replacement = replacementStr.Substring(0, replacementIndex - 1);
                                    string replacement1 = replacementStr.Substring(replacementIndex2 + 1, (propEstim.Length - replacementIndex2 - 1));
                                    replacementStr = replacement + onlyValue + replacement1;
                                    propEstim = replacementStr;
                                }
                            }
                            // Moves the search start past the current match so the next pass looks
                            // for a later bracketed reference.
                            codeIndex = codeIndex + 3;
                        }
                        // Plain references are recognised only before a quote, '*' or '.'; e.g.
                        // "RVT_Area*2'" with Area "12.5" becomes "12.5*2'".
                        propEstim = propEstim.Replace("RVT_" + parameterName + "'", parameterValue.Trim() + "'");
                        propEstim = propEstim.Replace("RVT_" + parameterName + "*", parameterValue.Trim() + "*");
                        propEstim = propEstim.Replace("RVT_" + parameterName + ".", parameterValue.Trim() + ".");
                    }
                }
                // On the last parameter any "RVT_" still left means the formula names a parameter
                // the element lacks; the user is told, and the item is dropped by returning an
                // empty string.
                if (count == (archParamList.Count - 1))
                {
                    if (propEstim.Contains("RVT_"))
                    {
                        // Reports the text between the first "RVT_" and the next quote as the
                        // missing parameter name; with no quote, only the element name is shown.
                        string listElem = propEstim.Substring(propEstim.IndexOf("RVT_") + 4);
                        int cod = listElem.IndexOf("'");
                        if (cod >= 0)
                        {
                            listElem = listElem.Substring(0, cod);
                            listMessage = listMessage + "\nОтсутствует параметр: " + listElem;
                        }
                        MessageBox.Show(name + listMessage, "Сметная система АВС");
                        return string.Empty;
                    }
                }
                count++;
                // Stops early once every reference is resolved, so the missing-parameter check
                // runs only if references survive to the last parameter. With no parameters at
                // all, the formula is returned unchanged.
                if (propEstim.Contains("RVT_"))
                {

                }
                else
                {
                    break;
                }
            }
            result = propEstim;
            return result;
        }
        /// <summary>
        /// Builds the root ABC_Recomposer_Document with ABC_Recomposer, then SourceInformation/Data
        /// holding one Item element per item, and finally any EstimateInformation nodes copied from
        /// the model's stored estimate structure. The file is saved only after all of this
        /// succeeds.
        /// </summary>
        private static void WriteXmlFile(string filename, ABC_Recomposer_Document abc_Recomposer_document, ModelJson modelJson)
        {
            var data = string.Empty;
            var xDoc = new XmlDocument();
            XmlDeclaration dec = xDoc.CreateXmlDeclaration("1.0", null, null);
            xDoc.AppendChild(dec);
            XmlElement element0 = xDoc.CreateElement("ABC_Recomposer_Document");
            XmlElement element1 = xDoc.CreateElement("ABC_Recomposer");
            XmlAttribute attr = xDoc.CreateAttribute("ProjectName");
            attr.InnerText = abc_Recomposer_document.abc_Recomposer.ProjectName;
            element1.Attributes.Append(attr);
            XmlAttribute attr1 = xDoc.CreateAttribute("version");
            attr1.InnerText = abc_Recomposer_document.abc_Recomposer.version;
            element1.Attributes.Append(attr1);
            element0.AppendChild(element1);
            // Data and its Item children are built first and are only wrapped in SourceInformation
            // and attached to the root after the loop.
            XmlElement element2 = xDoc.CreateElement("Data");
            XmlAttribute attr2 = xDoc.CreateAttribute("Source");
            attr2.InnerText = abc_Recomposer_document.sourceInformation.data.Source;
            element2.Attributes.Append(attr2);
            XmlAttribute attr3 = xDoc.CreateAttribute("DataListCount");
            attr3.InnerText = abc_Recomposer_document.sourceInformation.data.DataListCount;
            element2.Attributes.Append(attr3);
            XmlAttribute attr4 = xDoc.CreateAttribute("Name");
            attr4.InnerText = abc_Recomposer_document.sourceInformation.data.Name;
            element2.Attributes.Append(attr4);
            XmlAttribute attr5 = xDoc.CreateAttribute("InputType");
            attr5.InnerText = abc_Recomposer_document.sourceInformation.data.InputType;
            element2.Attributes.Append(attr5);
            XmlAttribute attr6 = xDoc.CreateAttribute("SyncName");
            attr6.InnerText = abc_Recomposer_document.sourceInformation.data.SyncName;
            element2.Attributes.Append(attr6);
            // Each Item property becomes a same-named attribute, except Id, written as ID, and
            // IFC_Guid, written as IFC_GUID; the attribute order is fixed here.
            foreach (var item in abc_Recomposer_document.sourceInformation.data.Items)
            {
                XmlElement element4 = xDoc.CreateElement("Item");
                XmlAttribute attr7 = xDoc.CreateAttribute("Aliases");
                attr7.InnerText = item.Aliases;
                element4.Attributes.Append(attr7);
                XmlAttribute attr8 = xDoc.CreateAttribute("Code");
                attr8.InnerText = item.Code;
                element4.Attributes.Append(attr8);
                XmlAttribute attr9 = xDoc.CreateAttribute("FullName");
                attr9.InnerText = item.FullName;
                element4.Attributes.Append(attr9);
                XmlAttribute attr10 = xDoc.CreateAttribute("ShortName");
                attr10.InnerText = item.ShortName;
                element4.Attributes.Append(attr10);
                XmlAttribute attr11 = xDoc.CreateAttribute("LevelType");
                attr11.InnerText = item.LevelType;
                element4.Attributes.Append(attr11);
                XmlAttribute attr12 = xDoc.CreateAttribute("LayerName");
                attr12.InnerText = item.LayerName;
                element4.Attributes.Append(attr12);
                XmlAttribute attr13 = xDoc.CreateAttribute("Address");
                attr13.InnerText = item.Address;
                element4.Attributes.Append(attr13);
                XmlAttribute attr14 = xDoc.CreateAttribute("Matherial");
                attr14.InnerText = item.Matherial;
                element4.Attributes.Append(attr14);
                XmlAttribute attr15 = xDoc.CreateAttribute("ID");
                attr15.InnerText = item.Id;
                element4.Attributes.Append(attr15);
                XmlAttribute attr16 = xDoc.CreateAttribute("BIM_UID");
                attr16.InnerText = item.BIM_UID;
                element4.Attributes.Append(attr16);
                XmlAttribute attr17 = xDoc.CreateAttribute("NumberLayer");
                attr17.InnerText = item.NumberLayer;
                element4.Attributes.Append(attr17);
                XmlAttribute attr18 = xDoc.CreateAttribute("IFC_GUID");
                attr18.InnerText = item.IFC_Guid;
                element4.Attributes.Append(attr18);
                XmlAttribute attr19 = xDoc.CreateAttribute("UserParams");
                attr19.InnerText = item.UserParams;
                element4.Attributes.Append(attr19);
                element2.AppendChild(element4);
            }
            XmlElement element5 = xDoc.CreateElement("SourceInformation");
            element5.AppendChild(element2);
            element0.AppendChild(element5);
            xDoc.AppendChild(element0);
            // EstimateStructure holds Base64-encoded XML; when it is absent or decodes to an empty
            // string, no EstimateInformation is added.
            if (!(string.IsNullOrEmpty(modelJson.EstimateStructure)))
                data = Utils.FromBase64(modelJson.EstimateStructure);
            string estimateStructure = string.Empty;

            if (!(string.IsNullOrEmpty(data))) estimateStructure = data;

            if (!string.IsNullOrEmpty(estimateStructure))
            {
                var temporyDoc = new XmlDocument();
                // LoadXml throws on malformed XML, and because Save comes last, no file is written
                // in that case.
                temporyDoc.LoadXml(estimateStructure);
                var nodesEfss = temporyDoc.DocumentElement.ChildNodes;
                // Only direct children of the stored document's root named EstimateInformation are
                // copied.
                foreach (XmlNode item in nodesEfss)
                {
                    if (item.Name.Equals("EstimateInformation"))
                    {
                        // ImportNode makes a deep copy owned by xDoc; a node from another
                        // XmlDocument cannot be appended directly.
                        var element = xDoc.ImportNode(item, true);
                        xDoc.DocumentElement.AppendChild(element);
                    }
                }                
            }
            // Save overwrites any existing file at the chosen path.
            xDoc.Save(filename);
        }

        /// <summary>
        /// Flat record for one exported formula; WriteXmlFile writes every property as an attribute
        /// of an Item element.
        /// </summary>
        public class Item
        {
            public string Aliases { get; set; }
            public string Code { get; set; }
            public string FullName { get; set; }
            public string ShortName { get; set; }
            public string LevelType { get; set; }
            public string LayerName { get; set; }
            public string Address { get; set; }
            public string Matherial { get; set; }
            public string NumberLayer { get; set; }
            public string Id { get; set; }
            public string BIM_UID { get; set; }
            public string IFC_Guid { get; set; }
            public string UserParams { get; set; }
        }
        /// <summary>
        /// Attributes and items of the Data element; the counts are kept as strings because they
        /// are written straight into attributes.
        /// </summary>
        public class Data
        {
            public List<Item> Items { get; set; } = new List<Item>();
            public string Source { get; set; }
            public string DataListCount { get; set; }
            public string Name { get; set; }
            public string InputType { get; set; }
            public string SyncName { get; set; }
        }
        public class SourceInformation
        {
            public Data data { get; set; }
        }
        public class EstimateInformation
        {
            public List<Item> Items { get; set; } = new List<Item>();
        }
        public class ABC_Recomposer
        {
            public string ProjectName { get; set; }
            public string version { get; set; }
        }
        /// <summary>
        /// Document model passed to WriteXmlFile, which reads abc_Recomposer and sourceInformation.
        /// </summary>
        public class ABC_Recomposer_Document
        {
            public ABC_Recomposer abc_Recomposer { get; set; }
            public EstimateInformation estimateInformation { get; set; }
            public SourceInformation sourceInformation { get; set; }
        }

        /// <summary>
        /// Takes the first storage provider from the service provider. It returns null when there
        /// is no provider or no storage for the id, and stores the storage and id in the fields
        /// only on success.
        /// </summary>
        public IModelStorage GetModelStorage(Guid modelId)
        {
            IModelStorageProvider modelStorageProvider = AbcEnv.pilotServiceProvider.GetServices<IModelStorageProvider>().FirstOrDefault();
            IModelStorage modelStorage = modelStorageProvider?.GetStorage(modelId);
            if (modelStorage != null)
            {
                this.modelStorage = modelStorage;
                this.modelId = modelId;
                return modelStorage;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Runs on the storage's Loaded event and relies on the viewer, storage, version and
        /// listHide that Create prepared.
        /// </summary>
        public void MlStorage_Loaded(object sender, EventArgs e)
        {
            HideRekompoze();
        }
        /// <summary>
        /// Loads every element of every model part at version mv, skipping parts that fail to load,
        /// and hides the visible ones whose element id matches IdPilot of any entry in
        /// listJsonExport. It does not touch AbcEnv.elementsHiddenAbc.
        /// </summary>
        public void HideWithABC()
        {
            var listIdModelElementMain = new List<IModelElementId>();
            var list = new List<IModelElementId>();
            var parts = modelStorage.GetModelPartsIds();
            foreach (Guid el in parts)
            {
                try
                {
                    var elements = modelStorage.LoadElements(el, mv);
                    foreach (var m in elements) list.Add(m.Id);
                }
                catch (Exception)
                { }
            }
            foreach (IModelElementId item in list)
            {
                foreach (var itemJson in listJsonExport)
                {
                    try
                    {
                        if (itemJson.IdPilot == item.ElementId.ToString())
                        {
                            if (modelViewer.IsVisible(item)) listIdModelElementMain.Add(item);
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            modelViewer.Hide(listIdModelElementMain);
        }

        /// <summary>
        /// Matches loaded elements of every part at version mv against listHide by IdPilot, hides
        /// each match once, records it in AbcEnv.elementsHiddenAbc, reports the count and empties
        /// listHide. Load errors are not caught here and reach the event raiser.
        /// </summary>
        public void HideRekompoze()
        {
            var listIdModelElementMain = new List<IModelElementId>();
            var parts = modelStorage.GetModelPartsIds();
            foreach (Guid el in parts)
            {
                var elements = modelStorage.LoadElements(el, mv);
                foreach (var m in elements)
                {
                    foreach (var itemJson in listHide)
                    {
                        if (m.Id.ElementId.ToString() == itemJson.IdPilot)
                        {
                            // The same element id can be found more than once, for example in
                            // several parts, so it is added and recorded only the first time.
                            if (listIdModelElementMain.Find(x => x.ElementId.ToString() == m.Id.ElementId.ToString()) == null)
                            {
                                listIdModelElementMain.Add(m.Id);
                                AbcEnv.elementsHiddenAbc.Add(m.Id);
                            }
                            // One matching JSON entry is enough; the remaining entries are not
                            // checked for this element.
                            break;
                        }
                    }
                }
            }
            // No match means the JSON ids did not correspond to the loaded model, so nothing is
            // hidden and the user is told.
            if (listIdModelElementMain.Count == 0)
            {
                MessageBox.Show("Было выгружено 0 элементов. Возможно файл проекта не соответствует модели", "Сметная система АВС");
            }
            else
            {
                modelViewer.Hide(listIdModelElementMain);
                MessageBox.Show("Было выгружено: "+listIdModelElementMain.Count.ToString()+" элементов", "Сметная система АВС");
            }                
            // Emptied so that a later Loaded event or export does not hide the same elements
            // again.
            listHide.Clear();
        }
    }
}
