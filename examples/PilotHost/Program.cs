using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Ascon.Pilot.Themes;
using PilotStandIn;

namespace PilotHost
{
    /// <summary>
    /// The viewer's part: composes the plug-in, opens a model in a tab, prints the toolbar, then
    /// clicks the buttons named on the command line and prints what each click changed.
    /// Usage: PilotHost.exe model.json [--dark] [--select id,id | --select -] [--answer text] ["Menu/Button"] ...
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            // The program's users run it under Russian regional settings (decimal comma, space
            // between thousands), whatever this machine's LANG.
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            // The plug-in finds its settings beside itself through CodeBase.Substring(8), which drops
            // the leading '/' of a Unix path: run from the root so that the path still resolves.
            // The connector's save dialog answers in the folder the host was started from.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CONNECTOR_SAVE_DIR")))
                Environment.SetEnvironmentVariable("CONNECTOR_SAVE_DIR", Directory.GetCurrentDirectory());
            var model = Path.GetFullPath(args[0]);
            Directory.SetCurrentDirectory("/");
            var host = new Host(args.Contains("--dark") ? ThemeNames.Dark : ThemeNames.Light);
            var dialogs = new Dialogs();
            host.LoadPlugins(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DormeVio.dll"));
            Console.WriteLine("plug-ins: " + string.Join(", ", host.Plugins.Select(p => p.GetType().Name)));
            var tab = host.OpenModel(model);
            PrintToolbar(tab);
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--dark") continue;
                if (args[i] == "--select")
                    tab.Viewer.Select(args[++i] == "-" ? new List<Ascon.Pilot.Bim.SDK.IModelElementId>()
                        : args[i].Split(',').Select(id => Find(tab, id)).ToList());
                else if (args[i] == "--answer")
                    dialogs.Answers.Enqueue(args[++i]);
                else if (args[i] == "--close")
                {
                    host.CloseModel(tab);
                    PrintToolbar(tab);
                }
                else
                    Click(host, tab, args[i]);
            }
            return 0;
        }

        /// <summary>An element by its Guid or by its name.</summary>
        private static Ascon.Pilot.Bim.SDK.IModelElementId Find(ModelTab tab, string id) =>
            Guid.TryParse(id, out var guid) ? new ModelElementId(guid) : tab.Viewer.Model.Elements.First(e => e.Name == id).Id;

        public static void PrintToolbar(ModelTab tab)
        {
            foreach (var menu in tab.Toolbar.Items.OfType<ToolbarMenuItem>())
            {
                Console.WriteLine($"[{menu.Title}]{(menu.IsEnabled ? "" : " (disabled)")} icon {menu.Icon?.Length ?? 0} bytes");
                foreach (var button in menu.Items.OfType<ToolbarButtonItem>())
                    Console.WriteLine("  " + button.Title);
            }
        }

        private static string Names(ModelTab tab, IEnumerable<Ascon.Pilot.Bim.SDK.IModelElementId> ids) =>
            string.Join(", ", ids.Select(id => tab.Viewer.Model.Elements.FirstOrDefault(e => e.Id.Equals(id))?.Name ?? id.ToString()).OrderBy(n => n));

        public static void Click(Host host, ModelTab tab, string command)
        {
            var parts = command.Split('/');
            var dirs = new[] { AppDomain.CurrentDomain.BaseDirectory, Environment.GetEnvironmentVariable("CONNECTOR_SAVE_DIR") };
            var before = dirs.Where(Directory.Exists).Distinct().SelectMany(Directory.GetFiles).ToDictionary(f => f, File.GetLastWriteTimeUtc);
            Console.WriteLine($"> {parts[0]} / {parts[1]}");
            try
            {
                host.Click(tab, parts[0], parts[1]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("  error: " + ex.GetType().Name + ": " + ex.Message);
            }
            var viewer = tab.Viewer;
            Console.WriteLine("  selected: " + Names(tab, viewer.GetSelection()));
            Console.WriteLine("  hidden: " + Names(tab, viewer.Hidden));
            if (viewer.Isolated != null) Console.WriteLine("  isolated: " + Names(tab, viewer.Isolated));
            foreach (var file in dirs.Where(Directory.Exists).Distinct().SelectMany(Directory.GetFiles)
                .Where(f => !before.TryGetValue(f, out var time) || File.GetLastWriteTimeUtc(f) != time))
                Console.WriteLine("  written: " + file);
        }
    }
}
