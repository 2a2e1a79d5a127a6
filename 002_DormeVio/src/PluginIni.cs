/*
 * Collects rebar and building-element data from a BIM model once its storage finishes loading.
 * getIfcGuidBuilding must run first: it resolves the model's storage, records the viewer's model
 * version in mv and version, and subscribes MlStorage_Loaded_ifcBuilding to the storage's Loaded
 * event. The handler makes two passes over every model part. The first wraps each
 * IfcReinforcingBar as an AbcObject and groups Reinforcement layers by parent IFC GUID. The second
 * wraps each other element of an Abc category and attaches the layers grouped under its own
 * compressed GUID, together with their summed mass. Results land in abcElements, elems and
 * ifcGuidBuilding.
 */
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelStorage;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Windows.Forms;

namespace DormeVio
{
    public class PluginIni
    {
        /// <summary>
        /// Set by getIfcGuidBuilding, then read by the Loaded handler and handed to each AbcObject
        /// it creates.
        /// </summary>
        public IModelStorage modelStorage;
        /// <summary>
        /// Model version taken from the viewer; every LoadElements call and every AbcObject uses
        /// it, so all elements come from that one version.
        /// </summary>
        public DateTime mv;
        public string ifcGuidBuilding;
        public IEnumerable<IModelElement> elems;
        public IEnumerable<AbcObject> abcElements;
        public IModelViewer ModelViewer;
        public long version;

        /// <summary>
        /// Loads nothing itself; each call adds another Loaded subscription, so the handler runs
        /// once per call when the storage loads.
        /// </summary>
        public void getIfcGuidBuilding(IModelViewer modelViewer)
        {
            Guid modelId = modelViewer.ModelId;
            var stringModelId = modelViewer.ModelId.ToString();
            var _modelStorage = GetModelStorage(modelId);
            modelStorage = _modelStorage;
            var stringModelIdd = _modelStorage.ModelId.ToString();
            var modelVersion = modelViewer.ModelVersion;
            mv = modelVersion;
            version = modelVersion.ToBinary();
            // The handler reads modelStorage and mv, which is why both are assigned before
            // subscribing.
            _modelStorage.Loaded += MlStorage_Loaded_ifcBuilding;
        }
        public void MlStorage_Loaded_ifcBuilding(object sender, EventArgs e)
        {
            IEnumerable<Guid> ids = modelStorage.GetModelPartsIds();
            string ifcGuid = string.Empty;
            IEnumerable<IModelElement> elements = null;

            List<AbcObject> AbcElms = new List<AbcObject>();
            List<ObjectAbcWithReinforcement> objectsWithReinforcement = new List<ObjectAbcWithReinforcement>();

            StringBuilder sb = new StringBuilder();
            string reinforcementGuids = String.Empty;
            PathToDllConnector pathToConverter = new PathToDllConnector();
            string[] outSettings = pathToConverter.GetUserParameterFromFile();

            // First pass handles rebars only; an element whose processing throws is skipped by the
            // outer catch, so one bad rebar does not stop the rest of the part.
            foreach (Guid partsId in ids)
            {
                elements = modelStorage.LoadElements(partsId, mv);
                int i = 0;
                foreach (IModelElement element in elements)
                {
                    try
                    {
                        if (element.Type == "IfcReinforcingBar")
                        {
                            AbcObject AbcElem = new AbcObject(element);
                            AbcElem.modelStorage = modelStorage;
                            AbcElem.mv = this.mv;


                            AbcElem.GetAllParameter();
                            // Names of the rebar properties requested from
                            // GetParameterElementRebar.
                            string[] dim = new string[] { "length", "netmass", "rebardiameter" };
                            AbcElem.GetParameterElementRebar(dim);

                            //Утсановка свойств
                            AbcElem.element = element;
                            if (string.IsNullOrEmpty(AbcElem.name)) AbcElem.name = element.Name;

                            var attributes = AbcElem.attributesString;
                            // attributesString is replaced by its Base64 form, and that encoded
                            // value is what the Reinforcement layer receives further down.
                            var attributesBase64 = Utils.ToBase64(attributes);
                            AbcElem.attributesString = attributesBase64;
                            string parentIfcGuid = String.Empty;

                            //Проверка что у элемента имеется родитель элемент
                            if (AbcElem.parentGuid != null)
                            {
                                // Searches only the current part's elements for the parent. When
                                // it is not found there, the parent GUID comes from
                                // element.ParentId compressed into IFC form; otherwise the value
                                // the AbcObject already holds is used. A rebar with a null
                                // parentGuid keeps an empty parentIfcGuid, so all such rebars
                                // group under the empty key.
                                var parentElement = elements.Where(x => x.Id.ElementId.ToString() == AbcElem.parentGuid);
                                if (parentElement.Count() < 1)
                                {
                                    parentIfcGuid = Utils.compressGUID_wstr(element.ParentId.ElementId.ToString());
                                    AbcElem.parentIfcGuidS = parentIfcGuid;
                                }
                                else
                                {
                                    parentIfcGuid = AbcElem.parentIfcGuidS;
                                }
                            }
                            string parentIfcGuidAPI = AbcElem.parentIfcGuidSAPI;
                            string ifcGuidRebar = AbcElem.elemIfcGuidS;
                            string materialRebar = AbcElem.nameMaterial;

                            var lenghtRebar = AbcElem.lengthRebar;
                            var massRebar = AbcElem.massRebar;
                            var diameterRebar = AbcElem.diameterRebar;

                            Reinforcement rebarLayer = new Reinforcement(AbcElem);

                            // Layers are keyed by name plus style: name "Bar12" and style "A500"
                            // give "Bar12 A500", and rebars sharing this key under one parent
                            // merge into one layer.
                            string nameSpec = rebarLayer.name + " " + rebarLayer.rebarStyle;
                            rebarLayer.ifcGuidParent = parentIfcGuid;
                            rebarLayer.ifcGuidParentAPI = parentIfcGuidAPI;
                            rebarLayer.materialReinforcement = materialRebar;
                            rebarLayer.attributes = AbcElem.attributesString;
                            rebarLayer.diameter = diameterRebar;
                            rebarLayer.totalLength = lenghtRebar;
                            rebarLayer.totalMass = massRebar;
                            rebarLayer.nameSpec = nameSpec;
                            AbcElem.nameSpec = nameSpec;
                            AbcElms.Add(AbcElem);

                            try
                            {
                                // A parent seen for the first time starts a new group seeded with
                                // this layer. For a known parent the rebar is appended to the
                                // layer with the same nameSpec. When no such layer exists, Find
                                // returns null, the call throws, and the catch adds rebarLayer as
                                // a new layer of that group.
                                if (objectsWithReinforcement.Find(x => x.ifcGuidParent == parentIfcGuid) == null)
                                {
                                    ObjectAbcWithReinforcement objReinforcement = new ObjectAbcWithReinforcement(rebarLayer);
                                    objectsWithReinforcement.Add(objReinforcement);
                                }
                                else
                                {
                                    objectsWithReinforcement.Find(x => x.ifcGuidParent == parentIfcGuid).listReinforcements.Find(y => y.nameSpec == nameSpec).AddToListReinforcement(AbcElem);
                                }
                            }
                            catch (Exception ex)
                            {
                                objectsWithReinforcement.Find(x => x.ifcGuidParent == parentIfcGuid).AddReinforcement(rebarLayer);
                            }
                        }
                        i++;
                    }
                    catch (Exception ex)
                    {
                        i++;
                    }
                }
            }
            string ifcSiteElem = string.Empty;
            List<string> ifcGuidNotBuilding = new List<string>();
            // Second pass reloads every part at the same version. The IfcBuilding and IfcSite
            // checks come before the category filter, so they are recorded even when their
            // category is not Abc.
            foreach (Guid partsId in ids)
            {
                elements = modelStorage.LoadElements(partsId, mv);
                foreach (IModelElement element in elements)
                {
                    string ifcGuidElem = Utils.compressGUID_wstr(element.Id.ElementId.ToString().Trim());
                    AbcObject AbcElem = new AbcObject(element);
                    try
                    {
                        if (element.Type == "IfcBuilding")
                        {
                            // Only the first IfcBuilding found is kept, and a value left from an
                            // earlier load is not replaced.
                            if (string.IsNullOrEmpty(ifcGuidBuilding))
                                ifcGuidBuilding = ifcGuidElem;
                        }

                        if (element.Type == "IfcSite")
                        {
                            // The last IfcSite seen is kept; it is the fallback when no building
                            // GUID is found.
                            ifcSiteElem = ifcGuidElem;
                        }

                        // Type is lowercased before the category check. Non-Abc elements and
                        // rebars, which the first pass already handled, get no AbcObject here.
                        if (!Utils.isCategoryAbc(element.Type.ToLower()))
                        {
                            continue;
                        }

                        if (element.Type == "IfcReinforcingBar")
                            continue;
                        // Looks up the first-pass group whose parent GUID equals this element's
                        // compressed GUID; a null result leaves the element with no layers and a
                        // total mass of 0.
                        ObjectAbcWithReinforcement objectWithReinforcement = objectsWithReinforcement.Find(x => x.ifcGuidParent == ifcGuidElem);

                        List<LayersRebarABC> listLayersRebar = new List<LayersRebarABC>();
                        double massaTotalElem = 0;
                        if (objectWithReinforcement != null)
                        {
                            foreach (var rebarExample in objectWithReinforcement.listReinforcements)
                            {
                                LayersRebarABC layerComponent = new LayersRebarABC();
                                layerComponent.name = rebarExample.name;
                                layerComponent.nameSpec = rebarExample.nameSpec;
                                layerComponent.count = rebarExample.listIfcGuidReinforcement.Count;
                                layerComponent.material = rebarExample.materialReinforcement;
                                layerComponent.lengthRebar = rebarExample.totalLength.ToString();
                                layerComponent.massRebar = rebarExample.totalMass.ToString();
                                layerComponent.diameter = rebarExample.diameter.ToString();
                                layerComponent.attributes = rebarExample.attributes;
                                listLayersRebar.Add(layerComponent);
                                // Element rebar mass is the sum of its layers' totalMass; for
                                // example, layers of 12.5 and 7.5 give "20".
                                massaTotalElem += rebarExample.totalMass;
                            }
                        }
                        AbcElem.layersRebar = listLayersRebar;
                        AbcElem.massaTotalRebar = massaTotalElem.ToString();

                        AbcElem.modelStorage = modelStorage;
                        AbcElem.mv = this.mv;
                        AbcElem.GetAllParameter();

                        AbcElem.element = element;
                        if (string.IsNullOrEmpty(AbcElem.name)) AbcElem.name = element.Name;

                        // Assigned again after GetAllParameter, so these are the values the object
                        // holds when it is added to the list.
                        AbcElem.layersRebar = listLayersRebar;
                        AbcElem.massaTotalRebar = massaTotalElem.ToString();

                        AbcElms.Add(AbcElem);
                    }
                    catch (Exception ex)
                    {
                        // An element that throws is skipped without being added.
                        continue;
                    }

                }
            }
            abcElements = AbcElms;
            // elements still holds the last part loaded, so elems reflects only that part.
            elems = elements;
            // Falls back to the site GUID, which stays empty when the model has no IfcSite.
            if (string.IsNullOrEmpty(ifcGuidBuilding))
            {
                ifcGuidBuilding = ifcSiteElem;
            }
        }

        /// <summary>
        /// Uses the first registered IModelStorageProvider and returns null when none is registered
        /// or it has no storage for modelId.
        /// </summary>
        public static IModelStorage GetModelStorage(Guid modelId)
        {
            var pilotServices = AbcEnv.pilotServiceProvider;
            IModelStorageProvider modelStorageProvider = pilotServices.GetServices<IModelStorageProvider>().FirstOrDefault();
            IModelStorage modelStorage = modelStorageProvider?.GetStorage(modelId);
            if (modelStorage != null)
            {
                return modelStorage;
            }

            return null; // storage not found
        }

    }
}
