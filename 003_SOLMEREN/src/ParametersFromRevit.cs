using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Fills one '?'-part of an estimate property with the element's values: every "RVT_Name"
    /// token is replaced by the value of the parameter Name, read from the collected
    /// "Name=value" lines.
    /// </summary>
    public static class ParametersFromRevit
    {
        /// <summary>
        /// Returns the filled part, or an empty string with a message in Err when a token names a
        /// parameter the element does not have.
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Sborka_Elem(ExternalCommandData cData, Element elem, string sub_str, string[] infs, out string Err)
        {
            Err = string.Empty;
            // Longer names first, so that "RVT_Площадь" does not eat the start of "RVT_Площадь проема".
            foreach (string line in infs.Where(l => l.Contains('=')).OrderByDescending(l => l.IndexOf('=')))
            {
                string name = line.Substring(0, line.IndexOf('=')).Trim();
                string value = line.Substring(line.IndexOf('=') + 1).Trim();
                if (name.Length == 0 || string.IsNullOrEmpty(value)) continue;
                foreach (char end in new[] { '\'', '*', '.', '#', '$' })
                    sub_str = sub_str.Replace("RVT_" + name + end, value.Replace(',', '.') + end);
                if (sub_str.EndsWith("RVT_" + name))
                    sub_str = sub_str.Substring(0, sub_str.Length - name.Length - 4) + value.Replace(',', '.');
            }
            if (sub_str.Contains("RVT_"))
            {
                Err = "\r\nНет параметра " + sub_str.Substring(sub_str.IndexOf("RVT_") + 4) + " " + Class1.Show_Name_Family_Full(elem) + " ID=" + elem.Id;
                return string.Empty;
            }
            return sub_str;
        }

        /// <summary>
        /// For a member of a stacked wall: its own parameters fill the part.
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_StackedWall(ExternalCommandData cData, Element elem, string sub_str, string st_param, out string Err, out ElementId id)
        {
            id = elem.Id;
            string inf = Class1.CollectParametersForABC(cData, elem, true, st_param, Class1.Action.export);
            return Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elem, sub_str, inf.Split('\n'), out Err);
        }

        /// <summary>
        /// For stairs: the part names its run or landing by id after "*#"; that element's
        /// parameters fill it, and its material's name is handed out.
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Stairs(ExternalCommandData cData, Element elem, string sub_str, string par_per, out string Err, out string mat_name)
        {
            mat_name = string.Empty;
            Document doc = cData.Application.ActiveUIDocument.Document;
            string digits = Class1.Only_Digital(par_per);
            Element part = digits.Length > 0 ? doc.GetElement(new ElementId(Convert.ToInt64(digits))) ?? elem : elem;
            Parameter material = part.get_Parameter(BuiltInParameter.STAIRS_RUN_MATERIAL) ?? part.get_Parameter(BuiltInParameter.STAIRS_LANDING_MATERIAL);
            if (material != null && material.AsElementId() != ElementId.InvalidElementId)
                mat_name = doc.GetElement(material.AsElementId())?.Name ?? string.Empty;
            string inf = Class1.CollectParametersForABC(cData, part, true, "1", Class1.Action.export);
            return Get_Value_Parameter_From_Revit_Sborka_Elem(cData, part, sub_str, inf.Split('\n'), out Err);
        }

        /// <summary>
        /// For a painted element: "RVT_Площадь" takes the area painted with the material whose
        /// id follows '!' in par_per.
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Paint(Element elem, string sub_str, string par_per, out string err)
        {
            err = string.Empty;
            string digits = Class1.Only_Digital(par_per);
            if (digits.Length == 0) return sub_str;
            double area = elem.GetMaterialArea(new ElementId(Convert.ToInt64(digits)), true) * 0.09290304;
            return Get_Value_Parameter_From_Revit_Sborka_Elem(null, elem, sub_str, new[] { "Площадь=" + Math.Round(area, 6) }, out err);
        }

        /// <summary>
        /// For one layer of a layered element: the part names the layer's number after "*#"; the
        /// layer's parameters fill it, and the layer's material id is handed out.
        /// </summary>
        public static string Get_Value_Parameter_From_Revit_Sborka_Multi(ExternalCommandData cData, Element elem, string sub_str, out string err, out ElementId id, string inf)
        {
            id = new ElementId(Const.idInvalid);
            Document doc = cData.Application.ActiveUIDocument.Document;
            int term = sub_str.IndexOf("*#") + 1;
            int term2 = sub_str.LastIndexOf('#');
            string number = term != 0 && term2 > term ? sub_str.Substring(term + 1, term2 - term - 1) : string.Empty;
            if (SetABCMain.IsMultiLayers(doc, elem, out IList<CompoundStructureLayer> layers))
            {
                CompoundStructureLayer layer = layers.FirstOrDefault(l => l.LayerId.ToString() == number) ?? layers.First();
                id = layer.MaterialId;
                inf = Class1.CollectParametersForSOLMEREN_multy(cData, elem, layer, (layer.Width * 304.8).ToString(), "1", Class1.Action.export);
            }
            return Get_Value_Parameter_From_Revit_Sborka_Elem(cData, elem, sub_str, inf.Split('\n'), out err);
        }

        /// <summary>
        /// The parameters of one run or landing of stairs (the one idPart names, else the first),
        /// as "Name=value" lines; elements lists the ids of all runs and landings.
        /// </summary>
        public static string GetParametersStairs(ExternalCommandData cData, Element elem, string idPart, out string Err, out string elements)
        {
            Err = string.Empty;
            elements = string.Empty;
            Document doc = cData.Application.ActiveUIDocument.Document;
            Stairs stairs = elem as Stairs;
            if (stairs == null)
            {
                Err = "\r\nЭлемент не является лестницей ID=" + elem.Id;
                return string.Empty;
            }
            List<ElementId> parts = stairs.GetStairsRuns().Concat(stairs.GetStairsLandings()).ToList();
            elements = string.Join(",", parts);
            string digits = Class1.Only_Digital(idPart ?? string.Empty);
            Element part = parts.Select(doc.GetElement).FirstOrDefault(p => p.Id.ToString() == digits) ?? parts.Select(doc.GetElement).FirstOrDefault();
            return part == null ? string.Empty : Class1.CollectParametersForABC(cData, part, true, "1", Class1.Action.export);
        }
    }
}
