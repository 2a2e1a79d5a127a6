using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    public partial class Class1
    {
        /// <summary>
        /// Collects the element's parameters, instance first and then type, as "\nName=value"
        /// lines, the text the knowledge base and the export read. Parameters named like
        /// the estimate property itself and those without a value are left out.
        /// </summary>
        public static string CollectParametersForABC(ExternalCommandData cData, Element elem, bool standard, string st_param, Action act)
        {
            Document doc = cData.Application.ActiveUIDocument.Document;
            StringBuilder sb = new StringBuilder();
            ParameterSet ps = Get_All_Param_Elem(doc, elem, out string info);
            foreach (Parameter p in ps)
            {
                string name = p.Definition.Name;
                if (name == "ABC" || name == "АВС") continue;
                string value = GetValParam(p);
                if (string.IsNullOrEmpty(value)) continue;
                sb.Append("\n" + name + "=" + value.Replace("\n", " "));
            }
            return sb.ToString().Trim();
        }
    }
}
