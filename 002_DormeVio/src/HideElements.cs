/*
 * Hides, shows, isolates and finds model elements in a model viewer. Each public entry point saves
 * the viewer and settings in fields and gets the model storage through GetModelStorage. It also
 * records the viewer's model version, then subscribes a handler to the storage's Loaded event, and
 * the real work runs in that handler. Most handlers build a ProjectABC and read its model JSON.
 * They then walk every element of every model part at the recorded version, match elements by Guid
 * string, and call Hide, Show, Select or IsolateSelection on the viewer. AbcEnv.elementsHiddenAbc
 * is the shared record of what was set aside: the hide and isolate entry points clear it first,
 * and ShowAbc shows it back.
 */
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelStorage;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace DormeVio
{
    class HideElements
    {
        /// <summary>
        /// Set by each entry point and read later by the Loaded handler, so the handler acts on the
        /// viewer, storage and version captured when it subscribed.
        /// </summary>
        public IModelViewer modelViewer;
        public Guid modelId;
        public string modelIdS;
        public IModelStorage modelStorage;
        /// <summary>
        /// Model version taken from the viewer at the entry call. LoadElements is passed this value
        /// so the loaded elements match the version on screen.
        /// </summary>
        public DateTime mv;
        /// <summary>
        /// Filled from ProjectABC inside the handlers. A null result means there is no project
        /// data, and the handler stops without touching the viewer.
        /// </summary>
        private ModelJson model;
        public PluginIni iniPlugin;
        public HideElements()
        {

        }

        /// <summary>
        /// Clears the shared hidden list, captures viewer state and defers the hide to
        /// MlStorage_LoadedHide. If GetModelStorage returns null, the += line throws a
        /// NullReferenceException.
        /// </summary>
        public void Hide(IModelViewer modelViewer,PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            AbcEnv.elementsHiddenAbc.Clear();
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_LoadedHide;
        }
        /// <summary>
        /// The second argument false is passed to ProjectABC.Create before the model JSON is read.
        /// A null model ends the handler with the view unchanged.
        /// </summary>
        public void MlStorage_LoadedHide(object sender, EventArgs e)
        {
            ProjectABC project = new ProjectABC();
            project.Create(modelViewer,false,iniPlugin);
            model = project.GetModelJsonFromFileProject();
            if (model == null)
                return;
            HideWithABC();
        }
        /// <summary>
        /// Collects IdPilot from JSON elements that have a non-empty estimProperty. If none are
        /// found, it shows a message and leaves the view as it is. Otherwise it matches storage
        /// elements by Guid.ToString() against those strings, then hides the matches and records
        /// them.
        /// </summary>
        public void HideWithABC()
        {
            List<IModelElementId> listElementForHider = new List<IModelElementId>();
            List<IModelElementId> listHiddenElements = new List<IModelElementId> ();
            List<string> guids = new List<string>();


            foreach (var element in model.elements)
            {
                if (!string.IsNullOrEmpty(element.estimProperty))
                {
                    guids.Add(element.IdPilot);
                }
            }
            if (guids.Count==0)
            {
                MessageBox.Show("Элементы с назначенным свойством АВС не найдены");
                return;
            }
            IEnumerable<Guid> parts = modelStorage.GetModelPartsIds();
            foreach (var part in parts)
            {
                IEnumerable<IModelElement> elements = modelStorage.LoadElements(part, mv);
                foreach (var element in elements)
                {
                   
                    // Guid.ToString() gives the lowercase, hyphenated 36-character form. An
                    // IdPilot written in upper case or with braces will never match.
                    if (guids.Contains(element.Id.ElementId.ToString()))
                    {
                        listElementForHider.Add(element.Id);
                        AbcEnv.elementsHiddenAbc.Add(element.Id);
                    }
                }
            }
            // All matches are hidden in one call, after every part has been scanned.
            modelViewer.Hide(listElementForHider);
        }
        public void HideStructure(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            AbcEnv.elementsHiddenAbc.Clear();
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_HideStructureElement;
           
        }
        /// <summary>
        /// The model is only checked for null here. HideElementInStructure takes its ids from
        /// EstimateStructure, not from the model.
        /// </summary>
        public void MlStorage_HideStructureElement(object sender, EventArgs e)
        {
            ProjectABC project = new ProjectABC();
            project.Create(modelViewer, false,iniPlugin);
            model = project.GetModelJsonFromFileProject();
            if (model == null)
            {
                return;
            }
            HideElementInStructure();
        }
        /// <summary>
        /// For each IFC GUID string that EstimateStructure reports, it hides the first
        /// iniPlugin.abcElements entry whose elemIfcGuidS occurs in that string. An empty result
        /// shows a message and returns.
        /// </summary>
        public void HideElementInStructure()
        {
            List<IModelElementId> listElementForHider = new List<IModelElementId>();
            List<string> elementIFCGuids = new List<string>();
            EstimateStructure estimate = new EstimateStructure();
            elementIFCGuids=estimate.GetAllElementInStructure(modelViewer,iniPlugin);
            if (elementIFCGuids.Count == 0)
            {
                MessageBox.Show("Элементы, отнесенные к сметной структуре не найдены");
                return;
            }
            IEnumerable<Guid> parts = modelStorage.GetModelPartsIds();
           foreach(string ifcGuid in elementIFCGuids)
            {
                foreach (AbcObject el in iniPlugin.abcElements)
                {
                    // The match is a substring test, not equality. A string holding several ids
                    // matches on the first one found, an empty elemIfcGuidS matches any string,
                    // and break limits each string to one element.
                    if(ifcGuid.Contains(el.elemIfcGuidS))
                    {
                        listElementForHider.Add(el.elem.Id);
                        AbcEnv.elementsHiddenAbc.Add(el.elem.Id);
                        break;
                    }    
                }
            }
            modelViewer.Hide(listElementForHider);
        }
        /// <summary>
        /// Same setup as Hide, but the handler hides whatever the user has selected when the
        /// storage loads.
        /// </summary>
        public void HideSelected(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            AbcEnv.elementsHiddenAbc.Clear();
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_HideSelected;
        }
        /// <summary>
        /// Isolates the visible ABC-category elements that are not selected, so the selection drops
        /// out of view along with non-ABC elements. Selected ids are recorded in the shared list.
        /// An empty selection returns before any change is made.
        /// </summary>
        public void MlStorage_HideSelectedByIsol(object sender, EventArgs e)
        {
            IEnumerable<IModelElementId> selected= modelViewer.GetSelection();
            if (selected.Count() == 0)
                return;
            IEnumerable<IModelElementId> visibleElementsId = modelViewer.GetVisibleElements();
            List<IModelElementId> selectedIds= new List<IModelElementId>();
            IEnumerable<Guid> parts = modelStorage.GetModelPartsIds();
            foreach (var part in parts)
            {
                IEnumerable<IModelElement> elements = modelStorage.LoadElements(part, mv);
                foreach (var element in elements)
                {
                    bool yes = false;
                    foreach (var sel in selected)
                    {
                        // Only ElementId is compared, so a selected id matches an element by its
                        // Guid alone.
                        if (sel.ElementId == element.Id.ElementId)
                        {
                            AbcEnv.elementsHiddenAbc.Add(sel);
                            yes = true;
                            break;
                        }
                    }
                    if (yes)
                        continue;
                    // The type is lowercased before Utils.isCategoryAbc checks it.
                    string type = element.Type.ToLower();
                    if (Utils.isCategoryAbc(type))
                    {
                        foreach (var el in visibleElementsId)
                        {
                            if (el.ElementId == element.Id.ElementId)
                            {
                                selectedIds.Add(element.Id);
                                break;
                            }
                        }
                    }
                }
            }
            // IsolateSelection acts on the current selection, so the code clears it, selects the
            // targets, isolates them, and then clears again so the user is not left with a
            // selection.
            modelViewer.ClearSelection();
            modelViewer.Select(selectedIds);
            modelViewer.IsolateSelection();
            modelViewer.ClearSelection();
        }
        /// <summary>
        /// Hides the current selection and adds the same ids to the shared list, so ShowAbc can
        /// show them back. This entry point does not load the project.
        /// </summary>
        public void MlStorage_HideSelected(object sender, EventArgs e)
        {
            IEnumerable<IModelElementId> selected = modelViewer.GetSelection();
            modelViewer.Hide(selected);
            AbcEnv.elementsHiddenAbc.AddRange(selected);
        }
        /// <summary>
        /// Does not clear the shared hidden list, because it only changes the selection.
        /// </summary>
        public void FindIfcGuid(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_LoadedFind;
        }
        /// <summary>
        /// GetIfcUser opens the search dialog on each call, so a model with several parts shows the
        /// dialog once per part. Each time, it searches only that part's elements.
        /// </summary>
        public void MlStorage_LoadedFind(object sender, EventArgs e)
        {
            ProjectABC project = new ProjectABC();
            project.Create(modelViewer, false, iniPlugin);
            IEnumerable<Guid> parts = modelStorage.GetModelPartsIds();
            foreach (var part in parts)
            {
                IEnumerable<IModelElement> elements = modelStorage.LoadElements(part, mv);
                GetIfcUser(elements);
            }
        }
        /// <summary>
        /// Shows every hidden element, whoever hid it, and leaves the shared list as it is.
        /// </summary>
        public void ShowAll(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_LoadedShow;
        }
        public void MlStorage_LoadedShow(object sender, EventArgs e)
        {
            ProjectABC project = new ProjectABC();
            project.Create(modelViewer, false, iniPlugin);
            IEnumerable<IModelElementId> hidden=  modelViewer.GetHiddenElements();
            modelViewer.Show(hidden);

        }
        public void ShowAbc(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_LoadedShowAbc;
        }
        /// <summary>
        /// If the shared list has ids, only those are shown and the list is emptied. Example: after
        /// Hide hid 12 elements and 3 more were hidden by other means, this shows the 12 and leaves
        /// the 3 hidden. With an empty list, it falls back to showing all hidden elements.
        /// </summary>
        public void MlStorage_LoadedShowAbc(object sender, EventArgs e)
        {
            ProjectABC project = new ProjectABC();
            project.Create(modelViewer, false, iniPlugin);
            if (AbcEnv.elementsHiddenAbc.Count() != 0)
            {
                modelViewer.Show(AbcEnv.elementsHiddenAbc);
                AbcEnv.elementsHiddenAbc.Clear();
            }
            else
            {
                IEnumerable<IModelElementId> hidden = modelViewer.GetHiddenElements();
                modelViewer.Show(hidden);
            }
        }
        public void IsolateSelected(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            AbcEnv.elementsHiddenAbc.Clear();
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_LoadedIsolateSelected;
        }
        /// <summary>
        /// Runs the parameterless IsolateSelected overload once the storage has loaded.
        /// </summary>
        public void MlStorage_LoadedIsolateSelected(object sender, EventArgs e)
        {
             IsolateSelected();
        }
        public void IsolateEstimated(IModelViewer modelViewer,PluginIni iniPlugin)
        {
            this.iniPlugin = iniPlugin;
            AbcEnv.elementsHiddenAbc.Clear();
            this.modelViewer = modelViewer;
            modelId = modelViewer.ModelId;
            modelIdS = modelViewer.ModelId.ToString();
            modelStorage = GetModelStorage(modelId);
            mv = modelViewer.ModelVersion;
            modelStorage.Loaded += MlStorage_LoadedIsolateEstimated;
        }
        /// <summary>
        /// Reads the model JSON, stops on null, and otherwise isolates the estimated elements.
        /// </summary>
        public void MlStorage_LoadedIsolateEstimated(object sender, EventArgs e)
        {
            ProjectABC project = new ProjectABC();
            project.Create(modelViewer, false,iniPlugin);
            model = project.GetModelJsonFromFileProject();
            if (model == null)
                return;
            IsolateWithABC();   
        }
      
        /// <summary>
        /// Takes the first IModelStorageProvider from AbcEnv.pilotServiceProvider. It returns null,
        /// with the fields unchanged, when there is no provider or no storage for modelId. On
        /// success it also sets the modelStorage and modelId fields.
        /// </summary>
        public IModelStorage GetModelStorage(Guid modelId)
        {
                var storageProvider = AbcEnv.pilotServiceProvider.GetServices<IModelStorageProvider>().FirstOrDefault();
                IModelStorage ms = storageProvider?.GetStorage(modelId);
                if (ms != null)
                {
                    modelStorage = ms;
                    this.modelId = modelId;
                    return ms;
                }
         return null;
        }
        /// <summary>
        /// Uses the same IdPilot set as HideWithABC. Matching elements that are currently visible
        /// are selected and isolated. Every element that does not match, visible or not, is
        /// recorded so ShowAbc can bring it back. The selection stays on the isolated elements
        /// afterwards.
        /// </summary>
        private void IsolateWithABC()
        {
            List<IModelElementId> selectedIds = new List<IModelElementId>();
            List<string> guids = new List<string>();
            foreach (var element in model.elements)
            {
                if (!string.IsNullOrEmpty(element.estimProperty))
                    guids.Add(element.IdPilot);
            }
            IEnumerable<IModelElementId> visibleElementsId = modelViewer.GetVisibleElements();
           
            IEnumerable<Guid> parts = modelStorage.GetModelPartsIds();
            foreach (var part in parts)
            {
                IEnumerable<IModelElement> elements = modelStorage.LoadElements(part, mv);
                foreach (var element in elements)
                {
                    if (guids.Contains(element.Id.ElementId.ToString()))
                    {
                        foreach (var el in visibleElementsId)
                        {
                            if (el.ElementId == element.Id.ElementId)
                            {
                                selectedIds.Add(element.Id);
                                break;
                            }
                        }
                    }
                    else
                        AbcEnv.elementsHiddenAbc.Add(element.Id);
                }
            }
            modelViewer.ClearSelection();
            modelViewer.Select(selectedIds);
            modelViewer.IsolateSelection();
        }
        /// <summary>
        /// Records every ABC-category element outside the current selection, then isolates the
        /// user's own selection as it stands.
        /// </summary>
        public void IsolateSelected()
        {
            List<IModelElementId> selectedIds = new List<IModelElementId>();
            IEnumerable<IModelElementId> selected= modelViewer.GetSelection();
            IEnumerable<Guid> parts = modelStorage.GetModelPartsIds();
            foreach (var part in parts)
            {
                IEnumerable<IModelElement> elements = modelStorage.LoadElements(part, mv);
                foreach (var element in elements)
                {
                    bool yes = false;
                    foreach (var sel in selected)
                    {
                        if (sel.ElementId == element.Id.ElementId)
                        {
                            yes = true;
                            break;
                        }
                    }
                    if (yes)
                        continue;
                    string type = element.Type.ToLower();
                    if (Utils.isCategoryAbc(type))
                        AbcEnv.elementsHiddenAbc.Add(element.Id);
                }
            }
            modelViewer.IsolateSelection();
        }

        /// <summary>
        /// Fills the search dialog in advance with the compressed IFC form of the selected Guids.
        /// One selection gives a bare value, and several give each value followed by ';'. The
        /// dialog's result is split on ';', and each trimmed token is compared with the compressed
        /// Guid of every element passed in.
        /// </summary>
        public void GetIfcUser(IEnumerable<IModelElement> listGuidModel)
        {
            List<IModelElementId> selectedIds = new List<IModelElementId>();
            string textGuid = string.Empty;
          
            IEnumerable<IModelElementId> selected = modelViewer.GetSelection();
            string iGuids = string.Empty;
            if (selected.Count() == 1)
            {
               
                Guid guid = selected.First().ElementId;
                string idIfcFix1 = Utils.compressGUID_wstr(guid.ToString());
                iGuids = idIfcFix1;
            }
            else if (selected.Count() > 0)
            {
                
                foreach (var sel in selected)
                {
                    Guid guid = sel.ElementId;
                    string idIfcFix1 = Utils.compressGUID_wstr(guid.ToString());
                    // For two selected elements the text becomes "X;Y;", and the trailing ';'
                    // later splits into an empty last token.
                    iGuids = iGuids + idIfcFix1 + ";";                  
                }
            }
            FindIfcGuid find = new FindIfcGuid(iGuids);
            find.ShowDialog();
            textGuid = find.IfcGuid;
            string[] iD_elements = textGuid.Split(';');
            foreach (var iD in iD_elements)
            {
                foreach (var el in listGuidModel)
                {
                    string iDfix = Utils.compressGUID_wstr(el.Id.ElementId.ToString());
                    if (iDfix == iD.Trim())
                    {
                        selectedIds.Add(el.Id);
                        // Stops at the first element whose compressed Guid equals the token, so
                        // each token selects at most one element.
                        break;
                    }
                }
            }
            // With no matches a message is shown and the current selection is left as it is.
            if (selectedIds.Count() == 0)
            {
                MessageBox.Show("Элементы не найдены");
                return;
            }
            modelViewer.Select(selectedIds);
        }
    }
}
