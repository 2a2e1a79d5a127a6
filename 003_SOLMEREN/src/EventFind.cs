using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// A search asked for from a search window: what to compare (1 element id, 2 type id, 3 rebar
    /// shape id, 4 host id, 5 IFC GUID) and the window whose text box holds the value.
    /// </summary>
    public class ExternalFind
    {
        public EventFind handler;
        public ExternalEvent exEvent;
        public ExternalCommandData cD;
        public int kind;
        public Form form;

        public ExternalFind(EventFind handler, ExternalEvent exEvent, ExternalCommandData cD, int kind, Form form)
        {
            this.handler = handler;
            this.exEvent = exEvent;
            this.cD = cD;
            this.kind = kind;
            this.form = form;
        }
    }

    public class ExternalRequestFind
    {
        private readonly ExternalFind find;
        public ExternalRequestFind(ExternalFind find) { this.find = find; }

        public void MakeRequest()
        {
            find.handler.request = find;
            find.exEvent.Raise();
        }
    }

    /// <summary>
    /// Runs a search when the program idles: selects the elements of the active view whose
    /// value of the asked kind is the one in the window's text box.
    /// </summary>
    public class EventFind : IExternalEventHandler
    {
        public FindTypeForm formType;
        public ExternalFind request;

        public void Execute(UIApplication app)
        {
            if (request == null) return;
            UIDocument uiDoc = app.ActiveUIDocument;
            Document doc = uiDoc.Document;
            string text = request.form.Controls.OfType<TextBox>().First().Text.Trim();
            List<ElementId> found = new FilteredElementCollector(doc, doc.ActiveView.Id).ToElements()
                .Where(e => !string.IsNullOrEmpty(text) && ValueOf(e, request.kind) == text).Select(e => e.Id).ToList();
            if (found.Count == 0)
            {
                MessageBox.Show("Элементы не найдены: " + text);
                return;
            }
            uiDoc.Selection.SetElementIds(found);
        }

        /// <summary>
        /// The element's value of a kind of search, as the search windows show it.
        /// </summary>
        public static string ValueOf(Element e, int kind)
        {
            switch (kind)
            {
                case 1: return e.Id.ToString();
                case 2: return e.GetTypeId().ToString();
                case 3: return ((e as Rebar)?.GetShapeId() ?? (e as RebarInSystem)?.RebarShapeId)?.ToString();
                case 4:
                    return ((e as FamilyInstance)?.Host?.Id ?? (e as Opening)?.Host?.Id ?? (e as Rebar)?.GetHostId()
                        ?? (e as RebarInSystem)?.GetHostId() ?? (e as FabricSheet)?.HostId)?.ToString();
                default:
                    return (e.get_Parameter(BuiltInParameter.IFC_GUID) ?? e.LookupParameter("IfcGuid"))?.AsString();
            }
        }

        public string GetName() { return "Поиск"; }
    }
}
