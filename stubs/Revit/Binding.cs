// Stand-in of the CAD program's API (not the real program): shared parameters and their binding
// to categories. A shared-parameter file is kept in memory per file name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId type) { Name = name; Type = type; }
        public string Name { get; }
        public ForgeTypeId Type { get; }
        public Guid GUID { get; set; } = Guid.NewGuid();
        public bool Visible { get; set; } = true;
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions o) { Name = o.Name; DataType = o.Type; GUID = o.GUID; }
        public Guid GUID { get; }
    }

    public class Definitions
    {
        private readonly List<ExternalDefinition> _items = new List<ExternalDefinition>();
        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions o)
        {
            if (get_Item(o.Name) != null) throw new Exceptions.ArgumentException("A definition named " + o.Name + " exists.");
            var d = new ExternalDefinition(o);
            _items.Add(d);
            return d;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> _items = new List<DefinitionGroup>();
        public DefinitionGroup get_Item(string name) => _items.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name) { var g = new DefinitionGroup(name); _items.Add(g); return g; }
    }

    public class DefinitionFile
    {
        /// <summary>
        /// Files are kept only in this map by name and never on disk; the program uses the
        /// shared-parameter text file.
        /// </summary>
        internal static readonly Dictionary<string, DefinitionFile> Files = new Dictionary<string, DefinitionFile>();
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class CategorySet
    {
        internal readonly List<Category> Items = new List<Category>();
        public bool Insert(Category c) { if (c == null || Items.Any(x => x.Id == c.Id)) return false; Items.Add(c); return true; }
        public bool Contains(Category c) => Items.Any(x => x.Id == c.Id);
    }

    public abstract class ElementBinding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The parameters bound to the document: binding adds the parameter to every instance of the categories.</summary>
    public class BindingMap
    {
        private readonly Document _doc;
        private readonly Dictionary<Definition, ElementBinding> _map = new Dictionary<Definition, ElementBinding>();
        internal BindingMap(Document doc) { _doc = doc; }
        public bool Contains(Definition d) => _map.ContainsKey(d);

        private static StorageType StorageOf(ForgeTypeId spec) =>
            spec == SpecTypeId.String.Text ? StorageType.String : spec == SpecTypeId.Boolean.YesNo ? StorageType.Integer : StorageType.Double;

        public bool Insert(Definition d, ElementBinding b)
        {
            _doc.CheckModifiable();
            if (_map.ContainsKey(d)) return false;
            _map[d] = b;
            var guid = (d as ExternalDefinition)?.GUID ?? Guid.Empty;
            var paramElement = _doc.Add(new SharedParameterElement { Name = d.Name, GuidValue = guid });
            // Only elements already in the document get the parameter, not ones added later; the
            // program applies a binding to every instance of the categories.
            foreach (var e in _doc.Elements.Where(e => !(e is ElementType) && e.Category != null && b.Categories.Contains(e.Category)).ToList())
                if (guid == Guid.Empty || e.get_Parameter(guid) == null)
                    e.AddParameter(new Parameter(d.Name, StorageOf(d.GetDataType()), null) { GUID = guid, Id = paramElement.Id }).Definition.DataType = d.GetDataType();
            return true;
        }
    }

    public class SharedParameterElement : ParameterElement
    {
        public Guid GuidValue { get; set; }
    }

    public class Categories : IEnumerable
    {
        private readonly Document _doc;
        internal Categories(Document doc) { _doc = doc; }
        /// <summary>
        /// This gives null unless some element uses the category; the program returns the
        /// document's category either way.
        /// </summary>
        public Category get_Item(BuiltInCategory c) => _doc.Elements.Select(e => e.Category).FirstOrDefault(x => x != null && x.Id.Value == (long)c);
        /// <summary>
        /// This lists only the categories that elements use; the program lists the document's
        /// categories.
        /// </summary>
        public IEnumerator GetEnumerator() => _doc.Elements.Select(e => e.Category).Where(c => c != null).GroupBy(c => c.Id).Select(g => g.First()).GetEnumerator();
    }

    public class Settings
    {
        internal Settings(Document doc) { Categories = new Categories(doc); }
        public Categories Categories { get; }
    }
}
