/*
 * Hosts the add-in on an in-memory Revit model described as JSON, so that tests can drive its
 * commands as a user would. Each `Cad` creates a `Session` over a model, by default the shared
 * `Building`, after emptying the two static answer queues so that answers left by an earlier test
 * are not consumed. `Run` queues the window answers, runs a command through the session and
 * returns only the windows shown during that run. `Assign` writes estimate properties inside its
 * own transaction, and `Property`/`LastHidden` read back what the add-in stored. Static state and
 * the working directory are shared process-wide, which is why the assembly turns test
 * parallelization off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using PilotHost;
using RevitHost;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SOLMEREN.Tests
{
    /// <summary>
    /// The add-in as the example host runs it, on a model built in the test: walls (one stacked,
    /// one with a window and a door), a floor, a column in an assembly, a beam with rebar.
    /// </summary>
    public class Cad
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// `dlopen` from the standard Linux loader library.
        /// </summary>
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string path, int flags);

        static Cad()
        {
            // The add-in's folder drops the leading '/' (CodeBase with Substring(6)), so the host
            // runs from the root.
            Directory.SetCurrentDirectory("/");
            // Flag 2 is RTLD_NOW, so the connector library from the test output folder is loaded
            // and its symbols resolved once, before any test runs.
            dlopen(Path.Combine(Bin, "abc_kb_connector.dll"), 2);
        }

        /// <summary>One answerer for the whole run, as the host has one.</summary>
        public static readonly Dialogs Dialogs = new Dialogs();
        /// <summary>
        /// Each `Cad` owns its own session and document, so models do not leak between tests.
        /// </summary>
        public readonly Session Session;
        public Document Doc => Session.Doc;

        /// <summary>
        /// Without a name, the record is named by class and id, e.g. Element(10, "ViewPlan") gets
        /// "ViewPlan 10". The members of `extra` (an anonymous object) are merged into the record,
        /// which is how hosts, types and parameters are attached.
        /// </summary>
        public static JObject Element(long id, string cls, string category = null, string name = null, object extra = null)
        {
            var e = new JObject { ["Id"] = id, ["Class"] = cls, ["Name"] = name ?? cls + " " + id };
            if (category != null) e["Category"] = category;
            if (extra != null) e.Merge(JObject.FromObject(extra));
            return e;
        }

        /// <summary>
        /// A new object is built on every read, so a test may change its copy without touching
        /// other tests. Relations: wall 101 of type 30 hosts window 102 and door 103; stacked wall
        /// 104 has member 105; column 108 belongs to assembly 113; rebar 110 of type 37 is hosted
        /// by beam 109.
        /// </summary>
        public static JObject Building => new JObject
        {
            ["ActiveView"] = 10,
            ["Categories"] = new JObject
            {
                ["OST_Walls"] = "Стены", ["OST_StackedWalls"] = "Составные стены", ["OST_Windows"] = "Окна", ["OST_Doors"] = "Двери",
                ["OST_Floors"] = "Перекрытия", ["OST_StructuralColumns"] = "Несущие колонны", ["OST_StructuralFraming"] = "Каркас несущий",
                ["OST_Rebar"] = "Несущая арматура", ["OST_Assemblies"] = "Сборки",
            },
            ["Elements"] = new JArray
            {
                Element(10, "ViewPlan"),
                Element(30, "WallType", "OST_Walls", "Стена 250"),
                Element(37, "ElementType", "OST_Rebar", "12 A500"),
                Element(101, "Wall", "OST_Walls", "Стена 250", new { Type = 30 }),
                Element(102, "FamilyInstance", "OST_Windows", "Окно", new { Host = 101 }),
                Element(103, "FamilyInstance", "OST_Doors", "Дверь", new { Host = 101 }),
                Element(104, "Wall", "OST_StackedWalls", "Составная стена", new { StackedMemberIds = new[] { 105 } }),
                Element(105, "Wall", "OST_Walls", "Стена 250", new { Type = 30, StackedWallOwnerId = 104 }),
                Element(107, "Floor", "OST_Floors", "Плита"),
                Element(108, "FamilyInstance", "OST_StructuralColumns", "Колонна"),
                Element(109, "FamilyInstance", "OST_StructuralFraming", "Балка"),
                Element(110, "Rebar", "OST_Rebar", "12 A500", new { Type = 37, HostId = 109, ShapeId = 40 }),
                Element(113, "AssemblyInstance", "OST_Assemblies", "Сборка", new { MemberIds = new[] { 108 } }),
            },
        };

        public Cad(JObject model = null, string path = "model.json")
        {
            // Both answer queues are static, so they are emptied before the session is built.
            Dialogs.Answers.Clear();
            TaskDialog.Answers.Clear();
            Session = new Session(model ?? Building, path: path);
        }

        /// <summary>
        /// Replaces the whole selection, so calling it with no ids clears it.
        /// </summary>
        public void Select(params long[] ids) => Session.UiApp.ActiveUIDocument.Selection.SetElementIds(ids.Select(i => new ElementId(i)).ToList());
        public List<long> Selected => Session.UiApp.ActiveUIDocument.Selection.GetElementIds().Select(i => i.Value).ToList();
        /// <summary>
        /// Sorted so assertions do not depend on the order in which the view stores ids; `Isolated`
        /// stays null when the view isolates nothing.
        /// </summary>
        public List<long> Hidden => Doc.ActiveView.Hidden.Select(i => i.Value).OrderBy(i => i).ToList();
        public List<long> Isolated => Doc.ActiveView.Isolated?.Select(i => i.Value).OrderBy(i => i).ToList();
        public Element this[long id] => Doc.GetElement(new ElementId(id));

        /// <summary>Runs a command with the window answers given; returns the windows shown.</summary>
        public List<string> Run(string command, out Result? result, params string[] answers)
        {
            // Answers are queued before the command starts, and the count of windows shown so far
            // is noted so that only this run's windows are returned.
            foreach (var a in answers) Dialogs.Answers.Enqueue(a);
            int shown = Dialogs.Shown.Count;
            result = Session.Run(command);
            return Dialogs.Shown.Skip(shown).ToList();
        }

        /// <summary>
        /// Keeps only the command result.
        /// </summary>
        public Result? Run(string command, params string[] answers) { Run(command, out var r, answers); return r; }

        /// <summary>
        /// Returns the result and hands back the windows shown through `windows`.
        /// </summary>
        public Result? Run(out List<string> windows, string command, params string[] answers) { windows = Run(command, out var r, answers); return r; }

        /// <summary>The estimate property stored on the element.</summary>
        public string Property(long id) => new ABCForDataStorage().GetTextABC(this[id]);

        /// <summary>Gives elements an estimate property, as the assign job writes it.</summary>
        public void Assign(string property, params long[] ids)
        {
            // All ids are written inside one transaction, because the document refuses changes
            // outside one. Each element gets both the string converted by `GetStringForSetElement`
            // and the raw property text.
            var set = new SetABCMain();
            using (var t = new Transaction(Doc, "test"))
            {
                t.Start();
                foreach (var id in ids)
                    set.setABCWithBinding(new ExternalCommandData(Session.UiApp), this[id], SetABCMain.GetStringForSetElement(property), property);
                t.Commit();
            }
        }

        /// <summary>
        /// Reads the hidden-element list that the add-in keeps in the document.
        /// </summary>
        public string LastHidden => new DataLastElementsHide(Doc).ReadListHide();
    }
}
