/*
 * Defines plain data shapes with only auto-properties and no logic: a ModelJson carries a list of
 * ElementJson, and each element nests ParametersABC name/value pairs, LayersABC entries and
 * LayersRebarABC entries. Item is not referenced by the other classes here. No list or array is
 * initialized, so each is null until assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DormeVio
{
    public class ElementJson
    {
        public string Name { get; set; }
        public string IdPilot { get; set; }
        public string IdIFC { get; set; }
        public string parentIfcGuid { get; set; }
        public string parentIfcGuidAPI { get; set; }
        public string parentNameType { get; set; }
        public string nameType { get; set; }
        public string estimProperty { get; set; }
        public string nameMaterial { get; set; }
        /// <summary>
        /// Parameters can sit on an element twice, as name/value pairs here and as one string in
        /// parameters, and nothing keeps the two in step.
        /// </summary>
        public List<ParametersABC> parametersList { get; set; }
        public string parameters { get; set; }
        public List<LayersABC> layers { get; set; }
        public List<LayersRebarABC> layersRebar { get; set; }
        public string nameSpec { get; set; }
        /// <summary>
        /// Lengths, masses and diameters are strings, so arithmetic needs parsing by the caller.
        /// </summary>
        public string totalLength { get; set; }
        public string totalMass { get; set; }
        public string diameter { get; set; }
    }

    public class ModelJson
    {
        public string GuidModel { get; set; }
        public string Name { get; set; }
        public List<ElementJson> elements { get; set; }
        public string EstimateStructure { get; set; }
    }

    public class ParametersABC
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    public class LayersABC
    {
        public string number { get; set; }
        public string name { get; set; }
        public string nameSpec { get; set; }
        public string material { get; set; }
        public string[] parametersLayer { get; set; }
        public string estimatePropertyLayer { get; set; }
        public string thickness { get; set; }
        public string density { get; set; }
        /// <summary>
        /// count is the only int in the layer types, so when it is absent it reads 0 rather than
        /// null like the string fields.
        /// </summary>
        public int count { get; set; }
        public string typeReinforcement { get; set; }
        public List<ParametersABC> listParameterAbc { get; set; }
        public string attributes { get; set; }
    }

    /// <summary>
    /// Repeats the LayersABC fields except thickness and density, and adds lengthRebar, massRebar
    /// and diameter; the two share no base type, so edits to one don't carry over.
    /// </summary>
    public class LayersRebarABC
    {
        public string number { get; set; }
        public string name { get; set; }
        public string nameSpec { get; set; }
        public string material { get; set; }
        public string[] parametersLayer { get; set; }
        public string estimatePropertyLayer { get; set; }
        public int count { get; set; }
        public string typeReinforcement { get; set; }
        public List<ParametersABC> listParameterAbc { get; set; }
        public string attributes { get; set; }
        public string lengthRebar { get; set; }
        public string massRebar { get; set; }
        public string diameter { get; set; }
    }

    public class Item
    {
        public string Aliases { get; set; }
        public string Code { get; set; }
        public string Id { get; set; }
        public string BIM_UID { get; set; }
        public string IFC_Guid { get; set; }
    }

}
