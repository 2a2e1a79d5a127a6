/*
 * Runs the estimate-property commands on the current model selection: set, duplicate, clear, view
 * and mark. Each command builds a ProjectABC from the plugin ini, resolves the project file path
 * into the path field and has ProjectABC rewrite that file. Set and clear then subscribe to the
 * model storage Loaded event. When that event fires, a handler walks every model part at the
 * version saved in mv and selects the affected elements. The command fills the shared fields
 * (modelViewer, modelStorage, mv, selectEl or deletedEl) that its handler reads, so the handler
 * depends on the command having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using System.IO;
using System.Reflection;
using Ascon.Pilot.Bim.SDK.ModelStorage;
using System.Data;
namespace DormeVio
{
    /// <summary>
    /// Класс работы с сметными свойствами
    /// </summary>
    public class EstimateProperty
    {
        public delegate void Loaded(List<string> list);


        /// <summary>
        /// Cached project file path. While it is empty, the set, copy and mark commands call
        /// ProjectABC.Create before asking for the path, and every command overwrites it with the
        /// path ProjectABC reports.
        /// </summary>
        public string path = string.Empty;
        /// <summary>
        /// Element ids as strings, written by ReWritePropertyEstimateFileProject in the set command
        /// and matched against ElementId.ToString() in MlStorage_Loaded_Set.
        /// </summary>
        public List<string> selectEl = new List<string>();

        public Ascon.Pilot.Bim.SDK.ModelStorage.IModelStorage modelStorage;
        private PluginIni iniPlugin;
        /// <summary>
        /// Ids written by AddPropertyToFileProject in the clear command and matched in
        /// MlStorage_Loaded_Delete.
        /// </summary>
        public List<string> deletedEl;
        /// <summary>
        /// Model version captured by a command; the Loaded handlers load elements at this version,
        /// not at whatever version is current when they run.
        /// </summary>
        public DateTime mv;
        public IModelViewer modelViewer;
        public string structureString;

        /// <summary>
        /// Установка сметного свойства
        /// </summary>
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void SetEditEstimstePropery(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            string pluginPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase.Substring(8));
            string iniPath = pluginPath + "\\configABC_Project.ini";
            IniFile ini = new IniFile(iniPath);
            this.iniPlugin = iniPlugin;
            ProjectABC point = new ProjectABC(iniPlugin);
            this.modelViewer = modelViewer;
            IEnumerable<IModelElementId> selectElement = modelViewer.GetSelection();
            // Count() != 1 rejects both an empty selection and a multiple one.
            if (selectElement.Count() != 1)
            {
                MessageBox.Show("Необходимо выбрать один элемент");
                return;
            }
            string path0 = string.Empty;
            IModelElementId id = selectElement.First<IModelElementId>();
            AbcObject abcObject = new AbcObject(id);
            // Create runs only while no path is cached, so later calls reuse the same project.
            if (string.IsNullOrEmpty(path)) point.Create(modelViewer, false, iniPlugin);
            point.getPath(out path0);
            path = path0;
            // Fills selectEl with the ids that MlStorage_Loaded_Set selects once the storage
            // raises Loaded.
            point.ReWritePropertyEstimateFileProject(abcObject, out selectEl);
            // If no storage provider or storage is found, GetModelStorage returns null and the
            // subscription throws. The catch swallows that, so the file change stands but nothing
            // is reselected.
            try
            {
                string st = modelViewer.ModelId.ToString();
                modelStorage = GetModelStorage(modelViewer.ModelId);
                mv = modelViewer.ModelVersion;

                modelStorage.Loaded += MlStorage_Loaded_Set;
            }
            catch (Exception n)
            {

            }



        }
        public void CopyEstimstePropery(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            string pluginPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase.Substring(8));
            string iniPath = pluginPath + "\\configABC_Project.ini";
            IniFile ini = new IniFile(iniPath);
            List<string> elIdList = new List<string>();
            this.iniPlugin = iniPlugin;
            ProjectABC point = new ProjectABC(iniPlugin);
            this.modelViewer = modelViewer;
            IEnumerable<IModelElementId> selectElement = modelViewer.GetSelection();
            modelViewer.ClearSelection();
            modelViewer.Select(selectElement);
            if (selectElement.Count() != 1)
            {
                MessageBox.Show("Необходимо выбрать один элемент");
                return;
            }
            string path0 = string.Empty;
            IModelElementId id = selectElement.First<IModelElementId>();
            AbcObject abcObject = new AbcObject(id);
            if (string.IsNullOrEmpty(path)) point.Create(modelViewer, false, iniPlugin);
            point.getPath(out path0);
            path = path0;
            List<string> stGuids = new List<string>();
            string val = string.Empty;

            string carArm = string.Empty;
            string withSelect = string.Empty;
            // A false result skips everything below. On success it yields the target ids, the
            // guids for SetElementWithSource, the text saved to the project file, and two flags
            // that switch the optional steps when they equal "1".
            bool c = point.ReWritePropertyCopyFileProject(abcObject, out elIdList, out stGuids, out val, out carArm, out withSelect);
            if (c == true)
            {
                modelStorage = GetModelStorage(modelViewer.ModelId);
                mv = modelViewer.ModelVersion;
                // With one id or none there is no prompt; the notice is shown and the save below
                // still runs.
                if (elIdList.Count() > 1)
                {
                    // The list counts the source element too, so 5 ids produce a prompt about 4
                    // elements.
                    DialogResult dialogResult = MessageBox.Show("Сметное свойство будет продублировано на " + (elIdList.Count() - 1) + " элементов", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dialogResult == DialogResult.No)
                        return;
                }
                else
                    MessageBox.Show("Элементов, подходящих для дублирования не найдено");
                // The project file is written only once the user has confirmed.
                Utils.SaveTextToJson(path, val);
                if (carArm == "1")
                {
                    // Passes the guids from the project file together with the source element's
                    // IFC GUID.
                    point.SetElementWithSource(stGuids, abcObject.elemIfcGuidS);
                }

                if (withSelect == "1")
                {
                    // MlStorage_Loaded_Select clears the selection whenever the storage raises
                    // Loaded later; the selection built below is applied right away.
                    modelStorage.Loaded += MlStorage_Loaded_Select;
                    List<IModelElementId> a = new List<IModelElementId>();
                    
                     var modelPartIds = modelStorage.GetModelPartsIds();
                    foreach (var i in modelPartIds)
                    {
                        // Every part is loaded at version mv, so the cost grows with the whole
                        // model, not with the number of ids.
                        var partElements = modelStorage.LoadElements(i, mv);
                        foreach (var partElement in partElements)
                        {
                            if (elIdList.Contains(partElement.Id.ElementId.ToString()))
                            {
                                // Assemblies are replaced by their child elements, with the type
                                // compared case-insensitively through ToLower. The continue keeps
                                // the assembly itself out of the list.
                                if (partElement.Type.ToLower() == "ifcelementassembly")
                                {
                                    var s_el = modelStorage.LoadChildElements(partElement.Id, mv);
                                    foreach (var se in s_el)
                                    {
                                        a.Add(se.Id);
                                    }
                                    continue;
                                }
                                else
                                    a.Add(partElement.Id);
                            }
                        }
                    }
                    
                    // The list is selected, the selection cleared, then the list selected again,
                    // so the list built above is what stays selected.
                    this.modelViewer.Select(a);
                    this.modelViewer.ClearSelection();
                    this.modelViewer.Select(a);
                    var inmv = this.modelViewer.GetSelection();

                }



            }


        }
        /// <summary>
        /// Takes the first IModelStorageProvider from the service provider that the plugin's
        /// importing constructor put in AbcEnv; the ?. yields null when none is registered. A found
        /// storage is also kept in the modelStorage field, while a null result leaves the field as
        /// it was.
        /// </summary>
        public IModelStorage GetModelStorage(Guid modelId)
        {
            IPilotServiceProvider pilotServiceProvider = AbcEnv.pilotServiceProvider;
            IModelStorageProvider modelStorageProvider = AbcEnv.pilotServiceProvider.GetServices<IModelStorageProvider>().FirstOrDefault();
            IModelStorage storage = modelStorageProvider?.GetStorage(modelId);
            if (storage != null)
            {
                modelStorage = storage;
                return storage;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Reads modelViewer, modelStorage and mv, so a command must have set them before it runs.
        /// </summary>
        public void MlStorage_Loaded_Copy(object sender, EventArgs e)
        {
            List<string> elIdList = new List<string>();
            string pluginPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase.Substring(8));
            string iniPath = pluginPath + "\\configABC_Project.ini";
            IniFile ini = new IniFile(iniPath);
            ProjectABC point = new ProjectABC(iniPlugin);

            IEnumerable<IModelElementId> selectElement = modelViewer.GetSelection();
            modelViewer.ClearSelection();
            // The selection is cleared before the check, so even a rejected call leaves nothing
            // selected.
            if (selectElement.Count() != 1)
            {
                MessageBox.Show("Необходимо выбрать один элемент");
                return;
            }
            string path0 = string.Empty;
            IModelElementId id = selectElement.First<IModelElementId>();
            AbcObject abcObject = new AbcObject(id);
            if (string.IsNullOrEmpty(path)) point.Create(modelViewer, false, iniPlugin);
            point.getPath(out path0);
            path = path0;
            List<IModelElementId> lst = new List<IModelElementId>();
            var modelPartIds = modelStorage.GetModelPartsIds();
            foreach (var i in modelPartIds)
            {
                var partElements = modelStorage.LoadElements(i, mv);
                foreach (var partElement in partElements)
                {
                    if (elIdList.Contains(partElement.Id.ElementId.ToString()))
                    {
                        lst.Add(partElement.Id);
                    }
                }
            }
            modelViewer.Select(lst);
        }
        /// <summary>
        /// Clears the viewer selection each time the storage raises Loaded after a duplicate with
        /// selection turned on.
        /// </summary>
        public void MlStorage_Loaded_Select(object sender, EventArgs e)
        {
            modelViewer.ClearSelection();
                    IEnumerable<IModelElementId> selec = modelViewer.GetSelection();
        }
        /// <summary>
        /// Rebuilds the selection from selectEl. Ids are matched through ElementId.ToString(),
        /// assemblies expand to their children, and ids found in no part at version mv are dropped.
        /// </summary>
        public void MlStorage_Loaded_Set(object sender, EventArgs e)
        {

            List<IModelElementId> lst = new List<IModelElementId>();
            var modelPartIds = modelStorage.GetModelPartsIds();
            foreach (var i in modelPartIds)
            {
                var partElements = modelStorage.LoadElements(i, mv);
                foreach (var partElement in partElements)
                {
                    if (selectEl.Contains(partElement.Id.ElementId.ToString()))
                    {
                        if (partElement.Type.ToLower() == "ifcelementassembly")
                        {
                            var s_el = modelStorage.LoadChildElements(partElement.Id, mv);
                            foreach (var se in s_el)
                            {
                                lst.Add(se.Id);
                            }
                            continue;
                        }
                        else
                            lst.Add(partElement.Id);
                    }
                }
            }
            modelViewer.Select(lst);
        }
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void DeleteEstimstePropery(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            string pluginPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase.Substring(8));
            string iniPath = pluginPath + "\\configABC_Project.ini";
            IniFile ini = new IniFile(iniPath);
            this.iniPlugin = iniPlugin;
            ProjectABC point = new ProjectABC(iniPlugin);
            this.modelViewer = modelViewer;
            // Unlike the set and copy commands, Create always runs here and the path is taken
            // straight from point.path.
            point.Create(modelViewer, false, iniPlugin);
            path = point.path;
            ModelJson mod = point.GetModelJsonFromFileProject();
            // With no model JSON in the project file, the command ends without any message.
            if (mod != null)
            {
                IEnumerable<IModelElementId> selectElement = modelViewer.GetSelection();

                // With a selection, the user confirms a count (3 selected elements give a prompt
                // for 3). With none, a null selection is passed once the user agrees to clear the
                // whole project. Either way, AddPropertyToFileProject fills deletedEl.
                if (selectElement.Count() > 0)
                {
                    DialogResult dialogResult = MessageBox.Show("Будет очищенно значение параметра АВС у " + selectElement.Count().ToString() + " элементов без учеты арматур", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dialogResult == DialogResult.Yes)
                        point.AddPropertyToFileProject(mod, selectElement, out deletedEl);
                    else
                        return;
                }
                else
                {
                    DialogResult dialogResult = MessageBox.Show("Не выбраны элементы\nОчистить свойсто АВС у всех элементов проекта?", "АВС", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (dialogResult == DialogResult.Yes)
                        point.AddPropertyToFileProject(mod, null, out deletedEl);
                    else
                        return;
                }



                // Same pattern as the set command: a missing storage throws on subscription and is
                // swallowed, so the file change stands but no count or reselection follows.
                try
                {
                    string st = modelViewer.ModelId.ToString();
                    modelStorage = GetModelStorage(modelViewer.ModelId);
                    mv = modelViewer.ModelVersion;

                    modelStorage.Loaded += MlStorage_Loaded_Delete;

                }
                catch (Exception n)
                {

                }

            }
        }
        public void MlStorage_Loaded_Delete(object sender, EventArgs e)
        {
            // Assemblies are not expanded here. The reported count is the number of deletedEl ids
            // found as elements at version mv, and ids found in no part are not counted.
            List<IModelElementId> lst = new List<IModelElementId>();
            var modelPartIds = modelStorage.GetModelPartsIds();
            foreach (var i in modelPartIds)
            {
                var partElements = modelStorage.LoadElements(i,mv);
                foreach(var partElement in partElements)
                {
                    if (deletedEl.Contains(partElement.Id.ElementId.ToString()))
                    {
                        lst.Add(partElement.Id);
                    }
                }
            }
            MessageBox.Show("Сметное свойство удалено у " + lst.Count.ToString() + " элементов");
            modelViewer.Select(lst);
        }
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void View(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            string propertyABC = string.Empty;
            string parametersString = string.Empty;
            string typeName = string.Empty;
            // Uses the parameterless ProjectABC, and Create always runs, overwriting the cached
            // path.
            ProjectABC project_abc = new ProjectABC();
            project_abc.Create(modelViewer, false, iniPlugin);
            path = project_abc.path;
            IEnumerable<IModelElementId> selectElement = modelViewer.GetSelection();
            if (selectElement.Count() == 1)
            {
                // Only the property text is shown; the parameter string and type name are read and
                // then discarded.
                project_abc.GetPropertyFromFileProject(new AbcObject(selectElement.First<IModelElementId>()), out propertyABC, out parametersString, out typeName);
                MessageBox.Show(propertyABC);
            }
            else
            {
                MessageBox.Show("Необходимо выбрать один элемент");
            }
        }
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void MarkAssigned(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            ProjectABC point = new ProjectABC(iniPlugin);
            IEnumerable<IModelElementId> selectElement = modelViewer.GetSelection();
            // Any non-empty selection is accepted, unlike the single-element commands.
            if (selectElement.Count() < 1)
            {
                MessageBox.Show("Необходимо выбрать элементы");
                return;
            }
            string path0 = string.Empty;
            List<AbcObject> abcObject = new List<AbcObject>();
            foreach (IModelElementId id in selectElement)
                abcObject.Add(new AbcObject(id));

            if (string.IsNullOrEmpty(path)) point.Create(modelViewer, false, iniPlugin);
            point.getPath(out path0);
            path = path0;
            // The list overload rewrites the project file for all selected elements in one call.
            // No Loaded handler is attached, so the selection is not rebuilt afterwards.
            point.ReWritePropertyEstimateFileProject(abcObject, true);
        }
        /// <param name="parameters"></param>
        public Dictionary<string, string> GetDictionaryParameters(string parameters)
        {
            try
            {
                Dictionary<string, string> res = new Dictionary<string, string>();
                // Splitting on '\n' alone keeps a trailing '\r' in values taken from CRLF text.
                string[] param = parameters.Split('\n');
                string key = string.Empty;
                string val = string.Empty;
                foreach (var s in param)
                {
                    if (string.IsNullOrEmpty(s)) continue;
                    // Only the first '=' separates, so "a=b=c" gives key "a" and value "b=c".
                    // Lines without '=' are skipped.
                    int eqindex = s.IndexOf('=');
                    if (eqindex != -1)
                    {
                        val = s.Substring(eqindex + 1);
                        key = s.Substring(0, eqindex);
                        // Keys with an empty or whitespace-only value are left out entirely.
                        if (string.IsNullOrEmpty(val) || string.IsNullOrWhiteSpace(val))
                            continue;
                        KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(key, val);
                        // Contains compares the whole pair, so a repeated identical line is
                        // skipped. The same key with a different value reaches Add, which throws,
                        // and the catch then returns null for the whole input: "A=1\nA=1" gives
                        // {A:1}, but "A=1\nA=2" gives null.
                        if (!res.Contains(kvp))
                            res.Add(key, val);
                    }
                }
                return res;
            }
            catch (Exception)
            {
                // Also reached when parameters is null, since Split then throws.
                return null;
            }
        }
    }
}
