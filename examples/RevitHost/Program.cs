using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PilotHost;

namespace RevitHost
{
    /// <summary>
    /// The CAD program's part: opens a model, then runs the add-in's commands named on the command
    /// line as the program does when their buttons are pressed, and prints what each changed.
    /// Usage: RevitHost.exe model.json [--version 2025] [--select id,id | --select -] [--pick id]
    ///        [--task Yes|No|Cancel|Ok[+]] [--answer text] [--type text] [--press button] Command ...
    /// --pick queues an element the user picks (none left: Esc); --task queues a task dialog's
    /// answer ("+" ticks its check box); --answer queues the text or button for the next window;
    /// --type fills the text box of the window the add-in left open last, --press clicks a button
    /// of it by its text.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The program's users run it under Russian regional settings (decimal comma, space
            // between thousands), whatever this machine's LANG.
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CONNECTOR_SAVE_DIR")))
                Environment.SetEnvironmentVariable("CONNECTOR_SAVE_DIR", Directory.GetCurrentDirectory());
            // The add-in finds its folder from CodeBase with Substring(6), which drops the leading '/'
            // of a Unix path: run from the root so that the path still resolves.
            var model = Path.GetFullPath(args[0]);
            Directory.SetCurrentDirectory("/");
            var dialogs = new Dialogs();
            var session = new Session(model, args.SkipWhile(a => a != "--version").Skip(1).FirstOrDefault() ?? "2025");
            session.PrintStart();
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--version": i++; break;
                    case "--select": session.Select(args[++i]); break;
                    case "--pick": session.UiApp.ActiveUIDocument.Selection.Picks.Enqueue(new ElementId(long.Parse(args[++i]))); break;
                    case "--task": TaskDialog.Answers.Enqueue(args[++i]); break;
                    case "--answer": dialogs.Answers.Enqueue(args[++i]); break;
                    case "--type": session.Window().Controls.OfType<System.Windows.Forms.TextBox>().First().Text = args[++i]; break;
                    case "--press": session.Press(args[++i]); break;
                    default: session.Run(args[i]); break;
                }
            }
            // The windows the add-in left open close with the program.
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList()) form.Close();
            return 0;
        }
    }

    /// <summary>One open model with the add-in loaded, as the tests use it too.</summary>
    public class Session
    {
        public static readonly Assembly AddIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SOLMEREN.dll"));
        public readonly UIApplication UiApp;
        public Document Doc => UiApp.ActiveUIDocument.Document;

        public Session(string model, string version) : this(Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(model)), version, model) { }

        public readonly UIControlledApplication Controlled;
        public readonly Result StartResult;

        /// <summary>
        /// Starts the program as it starts: the add-in's OnStartup, then the document is opened
        /// and the program idles once.
        /// </summary>
        public Session(Newtonsoft.Json.Linq.JObject model, string version = "2025", string path = "model.json")
        {
            var app = new Autodesk.Revit.ApplicationServices.Application { VersionName = version };
            Controlled = new UIControlledApplication(app);
            var start = (IExternalApplication)Activator.CreateInstance(AddIn.GetTypes().First(t => typeof(IExternalApplication).IsAssignableFrom(t)));
            StartResult = start.OnStartup(Controlled);
            UiApp = new UIApplication(app);
            UiApp.ActiveUIDocument = new UIDocument(Model.Load(model, app, path));
            UiApp.DoIdle(Controlled);
        }

        /// <summary>Prints what OnStartup returned and the ribbon it built.</summary>
        public void PrintStart()
        {
            Console.WriteLine("OnStartup: " + StartResult);
            foreach (var tab in VCRevitRibbonUtil.Ribbon.GetApplicationRibbon(Controlled).Tabs)
                foreach (var panel in tab.Panels)
                {
                    Console.WriteLine("[" + tab.Name + " / " + panel.Name + "]");
                    foreach (var item in panel.Items)
                        Console.WriteLine("  " + item.Text.Replace("\n", " ") + (item is VCRevitRibbonUtil.Button b ? " -> " + b.Command.Name
                            : ": " + string.Join(", ", ((VCRevitRibbonUtil.PulldownButton)item).Buttons.Select(x => x.Text.Replace("\n", " ") + " -> " + x.Command.Name))));
                }
        }

        public void Select(string ids) => UiApp.ActiveUIDocument.Selection.SetElementIds(
            ids == "-" ? new List<ElementId>() : ids.Split(',').Select(id => new ElementId(long.Parse(id))).ToList());

        /// <summary>Runs a command of the add-in by its class name and prints what it changed.</summary>
        public Result? Run(string command)
        {
            var before = State();
            int tasks = TaskDialog.Shown.Count;
            var dirs = new[] { AppDomain.CurrentDomain.BaseDirectory, Environment.GetEnvironmentVariable("CONNECTOR_SAVE_DIR") }.Where(Directory.Exists).Select(d => Path.GetFullPath(d).TrimEnd(Path.DirectorySeparatorChar)).Distinct().ToList();
            var files = dirs.SelectMany(Directory.GetFiles).ToDictionary(f => f, File.GetLastWriteTimeUtc);
            Console.WriteLine("> " + command);
            Result? result = null;
            try
            {
                var type = AddIn.GetType("SOLMEREN." + command, true);
                string message = string.Empty;
                result = ((IExternalCommand)Activator.CreateInstance(type, true)).Execute(new ExternalCommandData(UiApp), ref message, new ElementSet());
                Console.WriteLine("  result: " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
                var selected = UiApp.ActiveUIDocument.Selection.GetElementIds();
                if (string.Join(",", selected) != before["selected"]) Controlled.RaiseSelectionChanged(UiApp, selected);
                Pump();
            }
            catch (Exception ex)
            {
                Console.WriteLine("  error: " + ex.GetType().Name + ": " + ex.Message);
            }
            if (Doc.RollBackOpenTransaction()) Console.WriteLine("  a transaction left open was rolled back");
            foreach (var t in TaskDialog.Shown.Skip(tasks)) Console.WriteLine("  task dialog: " + t.Replace("\n", " / "));
            Print(before);
            foreach (var f in dirs.SelectMany(Directory.GetFiles).Where(f => !files.TryGetValue(f, out var time) || File.GetLastWriteTimeUtc(f) != time))
                Console.WriteLine("  written: " + f);
            return result;
        }

        /// <summary>
        /// What the program does between commands: it idles (raised external events run) and the
        /// add-in's open windows get their messages. Prints the windows left open.
        /// </summary>
        public void Pump()
        {
            for (int i = 0; i < 10; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                UiApp.DoIdle(Controlled);
                System.Threading.Thread.Sleep(10);
            }
            foreach (var form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.Visible && !f.Modal))
                Console.WriteLine("  window open: " + form.Text);
        }

        private void Print(Dictionary<string, string> before)
        {
            var after = State();
            // A parameter bound to the elements shows once it has a value.
            foreach (var kv in after.Where(kv => before.TryGetValue(kv.Key, out var v) ? v != kv.Value : kv.Value != ""))
                Console.WriteLine("  " + kv.Key + " = " + kv.Value);
            foreach (var key in before.Keys.Where(k => !after.ContainsKey(k)))
                Console.WriteLine("  " + key + " removed");
        }

        /// <summary>The window the add-in left open last.</summary>
        public System.Windows.Forms.Form Window() => System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Last(f => f.Visible && !f.Modal);

        /// <summary>Clicks a button of that window, as the user does, and prints what it changed.</summary>
        public void Press(string button)
        {
            var before = State();
            Console.WriteLine("> " + Window().Text + " / " + button);
            Window().Controls.OfType<System.Windows.Forms.Button>().First(b => b.Text == button).PerformClick();
            Pump();
            Print(before);
        }

        /// <summary>Everything a command may change, as "what = value" lines.</summary>
        private Dictionary<string, string> State()
        {
            var state = new Dictionary<string, string>();
            foreach (var e in Doc.Elements)
            {
                string name = e.GetType().Name + " " + e.Id + (string.IsNullOrEmpty(e.Name) ? "" : " " + e.Name);
                foreach (Parameter p in e.Parameters) state[name + " [" + p.Definition.Name + "]"] = p.AsValueString() ?? "";
                foreach (var entity in e.StoredEntities)
                    foreach (var v in entity.Values) state[name + " {" + entity.Schema.SchemaName + "." + v.Key + "}"] = Convert.ToString(v.Value);
            }
            var view = Doc.ActiveView;
            state["hidden"] = string.Join(",", view.Hidden.OrderBy(i => i.Value));
            state["isolated"] = view.Isolated == null ? "-" : string.Join(",", view.Isolated.OrderBy(i => i.Value));
            state["selected"] = string.Join(",", UiApp.ActiveUIDocument.Selection.GetElementIds());
            return state;
        }
    }
}
