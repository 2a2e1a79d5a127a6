// Small replacement of the ribbon helper library (not the real library): it keeps the tabs,
// panels, pull-downs and buttons of an application, each button with its command class, so that
// a host can list the ribbon and press a button.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;

namespace VCRevitRibbonUtil
{
    public class Ribbon
    {
        private static readonly Dictionary<UIControlledApplication, Ribbon> Ribbons = new Dictionary<UIControlledApplication, Ribbon>();
        public List<Tab> Tabs { get; } = new List<Tab>();

        public static Ribbon GetApplicationRibbon(UIControlledApplication app)
        {
            if (!Ribbons.TryGetValue(app, out var r)) Ribbons[app] = r = new Ribbon();
            return r;
        }

        /// <summary>
        /// In this stub a tab is only an entry in Tabs, whereas the library creates the tab in the
        /// program's ribbon.
        /// </summary>
        public Tab Tab(string tabName)
        {
            var t = Tabs.FirstOrDefault(x => x.Name == tabName);
            if (t == null) Tabs.Add(t = new Tab(tabName));
            return t;
        }

        /// <summary>Every button of the ribbon, with its place.</summary>
        public IEnumerable<Button> Buttons => Tabs.SelectMany(t => t.Panels).SelectMany(p => p.Items)
            .SelectMany(i => i is PulldownButton pd ? pd.Buttons : new List<Button> { (Button)i });
    }

    public class Tab
    {
        internal Tab(string name) { Name = name; }
        public string Name { get; }
        public List<Panel> Panels { get; } = new List<Panel>();

        public Panel Panel(string panelName)
        {
            var p = Panels.FirstOrDefault(x => x.Name == panelName);
            if (p == null) Panels.Add(p = new Panel(panelName));
            return p;
        }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; }
        public object LargeImage { get; protected set; }
        public object SmallImage { get; protected set; }
    }

    public class Panel
    {
        internal Panel(string name) { Name = name; }
        public string Name { get; }
        public List<RibbonItem> Items { get; } = new List<RibbonItem>();

        public Panel CreateButton<TCommand>(string name, string text, Action<Button> action) where TCommand : IExternalCommand
        {
            var b = new Button(name, text, typeof(TCommand));
            action?.Invoke(b);
            Items.Add(b);
            return this;
        }

        public Panel CreatePullDownButton(string name, string text, Action<PulldownButton> action)
        {
            var p = new PulldownButton(name, text);
            action?.Invoke(p);
            Items.Add(p);
            return this;
        }
    }

    public class Button : RibbonItem
    {
        internal Button(string name, string text, Type command) : base(name, text) { Command = command; }
        public Type Command { get; }
        public Button SetLargeImage(System.Windows.Media.ImageSource image) { LargeImage = image; return this; }
        public Button SetLargeImage(System.Drawing.Bitmap image) { LargeImage = image; return this; }
    }

    public class PulldownButton : RibbonItem
    {
        internal PulldownButton(string name, string text) : base(name, text) { }
        public List<Button> Buttons { get; } = new List<Button>();

        public PulldownButton CreateButton<TCommand>(string name, string text) where TCommand : IExternalCommand => CreateButton<TCommand>(name, text, null);

        public PulldownButton CreateButton<TCommand>(string name, string text, Action<Button> action) where TCommand : IExternalCommand
        {
            var b = new Button(name, text, typeof(TCommand));
            action?.Invoke(b);
            Buttons.Add(b);
            return this;
        }

        public PulldownButton SetLargeImage(System.Windows.Media.ImageSource image) { LargeImage = image; return this; }
        public PulldownButton SetLargeImage(System.Drawing.Bitmap image) { LargeImage = image; return this; }
        public PulldownButton SetSmallImage(System.Drawing.Bitmap image) { SmallImage = image; return this; }
    }
}
