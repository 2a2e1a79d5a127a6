// Stand-in of the BIM model viewer's host side (not the real viewer): an in-memory model read
// from a JSON model file, its storage, viewer, tab and toolbar, the host services, and the MEF
// composition of a plug-in assembly's IDataPlugin exports.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelStorage;
using Ascon.Pilot.Bim.SDK.ModelTab;
using Ascon.Pilot.Bim.SDK.ModelTab.Toolbar;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Themes;
using Newtonsoft.Json.Linq;

namespace PilotStandIn
{
    public class ModelElementId : IModelElementId
    {
        public ModelElementId(Guid id) { ElementId = id; }
        public Guid ElementId { get; }
        public override bool Equals(object obj) => obj is IModelElementId other && other.ElementId == ElementId;
        public override int GetHashCode() => ElementId.GetHashCode();
        public override string ToString() => ElementId.ToString();
    }

    public class Property : IProperty
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class PropertySet : IPropertySet
    {
        public string Name { get; set; }
        public IEnumerable<IProperty> Properties { get; set; }
    }

    public class Element : IModelElement
    {
        public IModelElementId Id { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public IModelElementId ParentId { get; set; }
        public List<IPropertySet> PropertySets = new List<IPropertySet>();
    }

    /// <summary>
    /// The model file: {"ModelId", "Version", "Parts": [{"Id", "Elements": [{"Id", "Type", "Name",
    /// "Parent", "Properties": {"set": {"name": value}}}]}]}. Numbers are read as double.
    /// </summary>
    public class Model
    {
        public Guid ModelId;
        public DateTime Version;
        public Dictionary<Guid, List<Element>> Parts = new Dictionary<Guid, List<Element>>();

        public IEnumerable<Element> Elements => Parts.Values.SelectMany(p => p);

        public static Model Load(string path)
        {
            var json = JObject.Parse(File.ReadAllText(path));
            var model = new Model { ModelId = (Guid)json["ModelId"], Version = (DateTime)json["Version"] };
            foreach (var part in json["Parts"])
                model.Parts[(Guid)part["Id"]] = part["Elements"].Select(e => new Element
                {
                    Id = new ModelElementId((Guid)e["Id"]),
                    Type = (string)e["Type"],
                    Name = (string)e["Name"],
                    ParentId = e["Parent"]?.Type != JTokenType.String ? null : new ModelElementId((Guid)e["Parent"]),
                    PropertySets = ((JObject)e["Properties"] ?? new JObject()).Properties().Select(set => (IPropertySet)new PropertySet
                    {
                        Name = set.Name,
                        Properties = ((JObject)set.Value).Properties().Select(p => (IProperty)new Property
                        {
                            Name = p.Name,
                            Value = p.Value.Type == JTokenType.Integer || p.Value.Type == JTokenType.Float ? (double)p.Value : ((JValue)p.Value).Value
                        }).ToList()
                    }).ToList()
                }).ToList();
            return model;
        }
    }

    /// <summary>
    /// Serves the model's parts, elements and properties. A Loaded handler is raised once the data
    /// is there: at the host's next DoEvents after it subscribed, as the host raises it after a
    /// load that a command asked for.
    /// </summary>
    public class ModelStorage : IModelStorage
    {
        private readonly Model model;
        private readonly List<EventHandler> pending = new List<EventHandler>();

        public ModelStorage(Model model) { this.model = model; }

        public Guid ModelId => model.ModelId;

        public event EventHandler Loaded
        {
            add { pending.Add(value); }
            remove { pending.Remove(value); }
        }

        public void RaiseLoaded()
        {
            while (pending.Count > 0)
            {
                var handler = pending[0];
                pending.RemoveAt(0);
                handler(this, EventArgs.Empty);
            }
        }

        public IEnumerable<Guid> GetModelPartsIds() => model.Parts.Keys.ToList();

        public IEnumerable<IModelElement> LoadElements(Guid partId, DateTime version) => model.Parts[partId].ToList();

        public IEnumerable<IModelElement> LoadChildElements(IModelElementId id, DateTime version) =>
            model.Elements.Where(e => id.Equals(e.ParentId)).ToList();

        public IModelElement LoadElement(IModelElementId id, DateTime version) =>
            model.Elements.FirstOrDefault(e => e.Id.Equals(id));

        public IEnumerable<IPropertySet> LoadElementProperties(IModelElementId id, DateTime version) =>
            model.Elements.First(e => e.Id.Equals(id)).PropertySets;
    }

    /// <summary>Selection, hidden elements and isolation of one open model.</summary>
    public class ModelViewer : IModelViewer
    {
        public readonly Model Model;
        public List<IModelElementId> Selection = new List<IModelElementId>();
        public HashSet<IModelElementId> Hidden = new HashSet<IModelElementId>();
        /// <summary>The elements shown by the last IsolateSelection, or null when none is active.</summary>
        public List<IModelElementId> Isolated;

        public ModelViewer(Guid tabId, Model model) { TabId = tabId; Model = model; }

        public Guid TabId { get; }
        public Guid ModelId => Model.ModelId;
        public DateTime ModelVersion => Model.Version;

        public IEnumerable<IModelElementId> GetSelection() => Selection.ToList();
        public void ClearSelection() => Selection.Clear();
        public void Select(IEnumerable<IModelElementId> ids) => Selection = ids.Distinct().ToList();
        public void Hide(IEnumerable<IModelElementId> ids) => Hidden.UnionWith(ids.ToList());

        public void Show(IEnumerable<IModelElementId> ids)
        {
            Hidden.ExceptWith(ids.ToList());
            if (Hidden.Count == 0) Isolated = null;
        }

        public IEnumerable<IModelElementId> GetHiddenElements() => Hidden.ToList();
        public IEnumerable<IModelElementId> GetVisibleElements() => Model.Elements.Select(e => e.Id).Where(IsVisible).ToList();

        /// <summary>Hides every element outside the selection.</summary>
        public void IsolateSelection()
        {
            Isolated = Selection.ToList();
            Hide(Model.Elements.Select(e => e.Id).Where(id => !Isolated.Contains(id)));
        }

        public bool IsVisible(IModelElementId id) => !Hidden.Contains(id);
    }

    /// <summary>A toolbar, or a drop-down menu of one, keeping its items in their positions.</summary>
    public class ToolbarManager : IToolbarManager
    {
        public readonly List<object> Items = new List<object>();

        public IEnumerable<object> GetItems() => Items;

        private T Insert<T>(int index, T item)
        {
            Items.Insert(Math.Min(index, Items.Count), item);
            return item;
        }

        public IToolbarMenuItem AddToolbarMenuItem(int index) => Insert(index, new ToolbarMenuItem());
        public IToolbarButtonItem AddToolbarButtonItem(int index) => Insert(index, new ToolbarButtonItem());
        public void AddSeparator(int index) => Insert(index, new ToolbarSeparator());
    }

    public class ToolbarMenuItem : ToolbarManager, IToolbarMenuItem
    {
        public string Title { get; set; }
        public bool IsEnabled { get; set; }
        public byte[] Icon { get; set; }
        public bool IsTitleVisible { get; set; }
    }

    public class ToolbarButtonItem : IToolbarButtonItem
    {
        public string Title { get; set; }
        public bool IsEnabled { get; set; }
        public Action OnClick { get; set; }
    }

    public class ToolbarSeparator { }

    public class ModelTab : IModelTab
    {
        public readonly ToolbarManager Toolbar = new ToolbarManager();
        public ModelViewer Viewer;
        public ModelStorage Storage;
        public Guid Id { get; } = Guid.NewGuid();
        public IToolbarManager GetToolbarManager() => Toolbar;
    }

    /// <summary>
    /// The viewer: its services, its tabs and models, and the plug-ins it composes with MEF.
    /// </summary>
    public class Host : IPilotServiceProvider, IModelStorageProvider, ITabsManager, IModelManager, IPilotDialogService, IObjectsRepository
    {
        public readonly List<ModelTab> Tabs = new List<ModelTab>();
        public List<IDataPlugin> Plugins = new List<IDataPlugin>();

        public Host(ThemeNames theme) { Theme = theme; }

        public ThemeNames Theme { get; }

        public event Action<IModelTab> TabOpened;
        public event Action<IModelTab> TabClosed;
        public event Action<IModelViewer> ModelLoaded;
        public event Action<IModelViewer> ModelClosed;

        public IEnumerable<T> GetServices<T>() => this is T service ? new[] { service } : new T[0];
        public IEnumerable<IModelTab> GetTabs() => Tabs.ToList();
        public IModelStorage GetStorage(Guid modelId) => Tabs.FirstOrDefault(t => t.Storage?.ModelId == modelId)?.Storage;

        /// <summary>Composes the IDataPlugin exports of a plug-in assembly, the host's services imported.</summary>
        public void LoadPlugins(string assemblyPath)
        {
            var container = new CompositionContainer(new AssemblyCatalog(assemblyPath));
            container.ComposeExportedValue<IPilotServiceProvider>(this);
            container.ComposeExportedValue<ITabsManager>(this);
            container.ComposeExportedValue<IModelManager>(this);
            container.ComposeExportedValue<IPilotDialogService>(this);
            container.ComposeExportedValue<IObjectsRepository>(this);
            Plugins = container.GetExportedValues<IDataPlugin>().ToList();
        }

        /// <summary>Opens a tab and loads the model file into it.</summary>
        public ModelTab OpenModel(string modelPath)
        {
            var tab = new ModelTab();
            Tabs.Add(tab);
            TabOpened?.Invoke(tab);
            var model = Model.Load(modelPath);
            tab.Storage = new ModelStorage(model);
            tab.Viewer = new ModelViewer(tab.Id, model);
            ModelLoaded?.Invoke(tab.Viewer);
            DoEvents();
            return tab;
        }

        public void CloseModel(ModelTab tab)
        {
            ModelClosed?.Invoke(tab.Viewer);
            tab.Storage = null;
        }

        public void CloseTab(ModelTab tab)
        {
            Tabs.Remove(tab);
            TabClosed?.Invoke(tab);
        }

        /// <summary>Presses a toolbar button by its menu's and its own title, then lets loads finish.</summary>
        public void Click(ModelTab tab, string menuTitle, string buttonTitle)
        {
            var menu = tab.Toolbar.Items.OfType<ToolbarMenuItem>().First(m => m.Title == menuTitle);
            menu.Items.OfType<ToolbarButtonItem>().First(b => b.Title == buttonTitle).OnClick();
            DoEvents();
        }

        /// <summary>Raises Loaded for the handlers waiting on each open model's storage.</summary>
        public void DoEvents()
        {
            foreach (var tab in Tabs.ToList())
                tab.Storage?.RaiseLoaded();
        }
    }
}
