using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// A request of the project navigator to assign the estimate property to its listed elements.
    /// </summary>
    public class ElementExternalEvent
    {
        public List<ElementId> listId;
        public ExternalEventMy handler;
        public ExternalEvent exEvent;
        public ExternalCommandData cmdData;
        public bool add;

        public ElementExternalEvent(List<ElementId> listId, ExternalEventMy handler, ExternalEvent exEvent, ExternalCommandData cmdData, bool add)
        {
            this.listId = new List<ElementId>(listId);
            this.handler = handler;
            this.exEvent = exEvent;
            this.cmdData = cmdData;
            this.add = add;
        }
    }

    /// <summary>
    /// Hands a request to its handler and raises its event; the program runs the handler when it
    /// next idles.
    /// </summary>
    public class ExternalMakeRequest
    {
        private readonly ElementExternalEvent request;
        public ExternalMakeRequest(ElementExternalEvent request) { this.request = request; }

        public void MakeRequest()
        {
            request.handler.request = request;
            request.exEvent.Raise();
        }
    }

    /// <summary>
    /// Runs the assign command on the requested elements, as if they were selected, and shows the
    /// stored property in the navigator's rows.
    /// </summary>
    public class ExternalEventMy : IExternalEventHandler
    {
        public ElementExternalEvent request;
        public NavigatorForm form;

        public void Execute(UIApplication app)
        {
            if (request == null) return;
            app.ActiveUIDocument.Selection.SetElementIds(request.listId);
            string message = string.Empty;
            if (new PropSOLMEREN().Execute(request.cmdData, ref message, new ElementSet()) != Result.Succeeded || form == null || form.IsDisposed) return;
            Document doc = app.ActiveUIDocument.Document;
            form.InsertFromCopy(request.listId, Class1.GetStringParameterABC(doc.GetElement(request.listId[0])), doc);
        }

        public string GetName() { return "Назначить сметное свойство"; }
    }

    /// <summary>
    /// A request of the project navigator about the estimate property of its listed elements:
    /// action 0 duplicates it, any other removes it.
    /// </summary>
    public class ElementExternalEventABC
    {
        public List<ElementId> listId;
        public EventABC handler;
        public ExternalEvent exEvent;
        public ExternalCommandData cmdData;
        public int action;

        public ElementExternalEventABC(List<ElementId> listId, EventABC handler, ExternalEvent exEvent, ExternalCommandData cmdData, int action)
        {
            this.listId = new List<ElementId>(listId);
            this.handler = handler;
            this.exEvent = exEvent;
            this.cmdData = cmdData;
            this.action = action;
        }
    }

    public class ExternalRequestABC
    {
        private readonly ElementExternalEventABC request;
        public ExternalRequestABC(ElementExternalEventABC request) { this.request = request; }

        public void MakeRequest()
        {
            request.handler.request = request;
            request.exEvent.Raise();
        }
    }

    /// <summary>
    /// Runs the duplicate or the remove command on the requested elements, as if they were
    /// selected.
    /// </summary>
    public class EventABC : IExternalEventHandler
    {
        public ElementExternalEventABC request;

        public void Execute(UIApplication app)
        {
            if (request == null) return;
            app.ActiveUIDocument.Selection.SetElementIds(request.listId);
            string message = string.Empty;
            IExternalCommand command = request.action == 0 ? (IExternalCommand)new CopyProperty() : new CleaningProperty();
            command.Execute(request.cmdData, ref message, new ElementSet());
        }

        public string GetName() { return "Сметное свойство"; }
    }

    /// <summary>
    /// A request of the project navigator for the parameters of one element.
    /// </summary>
    public class ElementExternalEventCollect
    {
        public Element elem;
        public ExternalEventCollect handler;
        public ExternalEvent exEvent;
        public ExternalCommandData cmdData;

        public ElementExternalEventCollect(Element elem, ExternalEventCollect handler, ExternalEvent exEvent, ExternalCommandData cmdData)
        {
            this.elem = elem;
            this.handler = handler;
            this.exEvent = exEvent;
            this.cmdData = cmdData;
        }
    }

    public class ExternalCollectParameter
    {
        private readonly ElementExternalEventCollect request;
        public ExternalCollectParameter(ElementExternalEventCollect request) { this.request = request; }

        public void MakeRequest()
        {
            request.handler.request = request;
            request.exEvent.Raise();
        }
    }

    /// <summary>
    /// Collects the requested element's parameters and lists them, one "Name=value" a line, in
    /// the navigator's parameter box.
    /// </summary>
    public class ExternalEventCollect : IExternalEventHandler
    {
        public ElementExternalEventCollect request;
        public NavigatorForm form;

        public void Execute(UIApplication app)
        {
            if (request == null || form == null || form.IsDisposed) return;
            string text = Class1.CollectParametersForABC(request.cmdData, request.elem, true, "1", Class1.Action.set);
            form.listBox1.Items.Clear();
            foreach (string line in text.Split('\n'))
                if (!string.IsNullOrWhiteSpace(line)) form.listBox1.Items.Add(line);
        }

        public string GetName() { return "Параметры элемента"; }
    }
}
