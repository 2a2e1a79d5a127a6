/*
 * Turns one element into the JSON text used for export. Name, type, ID, estimate property,
 * material and attributes are copied into an ElementJsonSet, which is serialized with
 * Newtonsoft.Json. GetJson takes the estimate property from an ElementJson. GetJsonWithRebar takes
 * it from the AbcObject and adds rebar layers, grouped by reinforcement type, as nested Parts_.
 * Both return an empty string if anything throws.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DormeVio
{
    public partial class JSON
    {
       
        public string GetJson(AbcObject elem, Dictionary<string, string> parameters, bool withRebar,ElementJson elementJson)
        {
            try
            {
                string eP = elementJson.estimProperty;
                string iGuids = elem.elemIfcGuidS;
                string mGuids = string.Empty; ;
                int iPar = parameters.Count();
                string nameMaterial = elementJson.nameMaterial;
                ElementJsonSet elementSet = new ElementJsonSet();
                elementSet.Name = elem.name + "  ID=" + elem.elemIfcGuidS;
                elementSet.Type = elem.nameType;
                // The estimate property is elementJson.estimProperty if present, else
                // elem.parametersEstimate, trimmed. With neither, it stays null.
                if (!string.IsNullOrEmpty(eP))
                    elementSet.EstimateProperties = eP.Trim();
                else if (!string.IsNullOrEmpty(elem.parametersEstimate))
                    elementSet.EstimateProperties = elem.parametersEstimate.Trim();
                // An empty material name is replaced with a fixed placeholder text saying no
                // material is given.
                if (string.IsNullOrEmpty(nameMaterial))
                {
                    string gmMatName = "Не указан материал";
                    if (!string.IsNullOrEmpty(gmMatName))
                        nameMaterial = gmMatName;
                }
                elementSet.Material = new MaterialEl { Name = nameMaterial, ID = mGuids };
                elementSet.ID = iGuids;

                // One attribute is added per dictionary entry, in enumeration order, with its unit
                // from Utils.GetUnit(key). With no parameters, Attributes stays null.
                if (iPar != 0)
                {
                    elementSet.Attributes = new Attribut[iPar];
                    for (int i = 0; i < iPar; i++)
                    {
                        string key = parameters.ElementAt(i).Key;
                        string value = parameters.ElementAt(i).Value;
                        string unit = Utils.GetUnit(key);
                        elementSet.Attributes[i] = new JSON.Attribut { Name = key, Value = value, Unit = unit };
                    }
                }
                string jsonSm = JsonConvert.SerializeObject(elementSet);

                return jsonSm;
               
            }
            catch (Exception)
            {
                // Callers must treat an empty string as a failed export, because every exception
                // ends here.
                return string.Empty;
            }
           
        }
        public string GetJsonWithRebar(AbcObject elem, Dictionary<string, string> parameters, bool withRebar)
        {
            try
            {
              
                string mGuids = string.Empty; ;
                string iGuids = elem.parametersEstimate;
                // The value "@@@" in parametersEstimate is treated as no estimate property.
                if (iGuids == "@@@")
                    iGuids = string.Empty;
                string idElem = elem.elemIfcGuidS;
                int iPar = parameters.Count();
                string nameMaterial = elem.nameMaterial;
                ElementJsonSet elementSet = new ElementJsonSet();
                elementSet.Name = elem.name + "  ID=" + idElem;
                elementSet.Type = elem.nameType;
                if (!string.IsNullOrEmpty(iGuids))
                    elementSet.EstimateProperties = iGuids.Trim();
                else if (!string.IsNullOrEmpty(elem.parametersEstimate) && elem.parametersEstimate != "@@@")
                    elementSet.EstimateProperties = elem.parametersEstimate.Trim();
                if (string.IsNullOrEmpty(nameMaterial))
                {
                    string gmMatName = "Не указан материал";
                    if (!string.IsNullOrEmpty(gmMatName))
                        nameMaterial = gmMatName;
                }
                elementSet.Material = new MaterialEl { Name = nameMaterial, ID = mGuids };
                elementSet.ID = idElem;

                if (iPar != 0)
                {
                    elementSet.Attributes = new Attribut[iPar];
                    for (int i = 0; i < iPar; i++)
                    {
                        string key = parameters.ElementAt(i).Key;
                        string value = parameters.ElementAt(i).Value;
                        string unit = Utils.GetUnit(key);
                        elementSet.Attributes[i] = new JSON.Attribut { Name = key, Value = value, Unit = unit };
                    }
                }
                //заполняем массив арматуры
                List<LayersRebarABC> layersRebar = elem.layersRebar;
                if (layersRebar != null)
                {
                    int countRebar = layersRebar.Count();
                    List<Parts_> listPartRebar = new List<Parts_>();
                    int num = 0;
                    foreach (var rebar in layersRebar)
                    {
                        string parNameDiam = rebar.number;
                        string parNameText = string.Empty;
                        string idRebar = string.Empty;
                        Parts_ par1 = new Parts_();
                        par1.Name = rebar.nameSpec;
                        par1.ID = rebar.nameSpec;
                        par1.Type = rebar.nameSpec;
                        // Reusing nameMaterial does not affect the element itself, since its
                        // material object was already built above.
                        nameMaterial = rebar.material;
                        num++;
                        par1.Material = new MaterialEl { Name = nameMaterial, ID = "0" };

                        string attr = rebar.attributes;
                        string attrFrom64 = Utils.FromBase64(attr);
                        par1.Attributes = new Attribut[5];
                        double arma = 0;
                        double length = 0;
                        double massa1m = 0;

                        // Parsing uses the current culture. If the length fails to parse, the mass
                        // may already be set while the length stays 0.
                        try
                        {
                            arma = Math.Round(Convert.ToDouble(rebar.massRebar), 6);
                            length = Convert.ToDouble(rebar.lengthRebar);
                        }
                        catch { }
                        // The mass per metre is computed only when both values are non-zero.
                        // Example: 2.5 kg over 5000 mm gives 2.5*1000/5000 = 0.5 kg.
                        if (arma != 0 && length != 0)
                        {
                            massa1m = Math.Round(arma * 1000 / length, 6);
                        }
                        // The length is truncated to an integer, so 1234.7 mm is written as
                        // "1234".
                        par1.Attributes[0] = new JSON.Attribut { Name = "Длина", Value = ((int)length).ToString(), Unit = "мм" };
                        par1.Attributes[1] = new JSON.Attribut { Name = "Масса арматуры", Value = arma.ToString(), Unit = "кг" };
                        par1.Attributes[2] = new JSON.Attribut { Name = "Диаметр", Value = rebar.diameter, Unit = "мм" };
                        par1.Attributes[3] = new JSON.Attribut { Name = "Масса 1 м ", Value = massa1m.ToString(), Unit = "кг" };
                        par1.Attributes[4] = new JSON.Attribut { Name = "Количество", Value = rebar.count.ToString(), Unit = "шт" };
                     
                        // The first layer of each reinforcement type creates that type's group
                        // with the layer as its first child. Later layers of the same type are
                        // appended to that group.
                        if (listPartRebar.Find(x => x.Type == rebar.typeReinforcement) == null)
                        {
                            Parts_ par = new Parts_();
                            par.Name = "Арматурный стержень";
                            par.ID = "100";
                            par.Attributes = new Attribut[1];
                            par.Attributes[0] = new JSON.Attribut { Name = "Масса арматуры", Value = elem.massaTotalRebar, Unit = "кг" };
                            par.Material = new MaterialEl { Name = string.Empty, ID = "IdMat1" };
                            par.Parts = new List<Parts_> { par1 };
                            par.Type = rebar.typeReinforcement;
                            listPartRebar.Add(par);
                        }
                        else
                        {                                                      
                            listPartRebar.Find(x => x.Type == rebar.typeReinforcement).Parts.Add(par1);                            
                        }
                       
                    }
                    elementSet.Parts = listPartRebar;
                }

                string jsonfull = JsonConvert.SerializeObject(elementSet);
                return jsonfull;

            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Property names are written as JSON keys unchanged. Parts stays null unless rebar layers
        /// exist.
        /// </summary>
        public class ElementJsonSet
        {
            public Attribut[] Attributes { get; set; }
            public string EstimateProperties { get; set; }
            public string ID { get; set; }
            public MaterialEl Material { get; set; }
            public string Name { get; set; }
            public List<Parts_> Parts { get; set; }
            public string Type { get; set; }
        }
        /// <summary>
        /// Nested rebar part, which can hold its own Parts list. NoEstimate is not set by this
        /// code, so it serializes as false.
        /// </summary>
        public class Parts_
        {
            public Attribut[] Attributes { get; set; }
            public MaterialEl Material { get; set; }
            public string ID { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public List<Parts_> Parts { get; set; }
            public bool NoEstimate { get; set; }
        }

    }
}
