using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Collects an element's parameters as Class1.CollectParametersForABC does, and keeps the
    /// text in sb1 too.
    /// </summary>
    public class CollectorParameters
    {
        public StringBuilder sb1 = new StringBuilder();

        public string CollectParametersForABC(ExternalCommandData cData, Element elem, bool standard, string st_param, bool export)
        {
            string text = Class1.CollectParametersForABC(cData, elem, standard, st_param, export ? Class1.Action.export : Class1.Action.set);
            sb1.Clear().Append(text);
            return text;
        }
    }
}
