// Stand-in of the CAD program's API (not the real program): ids, elements, parameters, categories
// and the in-memory document with its transactions. The host builds the document with Add().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInParameter p) { Value = (long)p; }
        public ElementId(BuiltInCategory c) { Value = (long)c; }
        public long Value { get; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId o) => !(o is null) && o.Value == Value;
        public override bool Equals(object o) => Equals(o as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId o) => Value.CompareTo(o.Value);
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
    }

    public class Reference
    {
        public Reference(ElementId id) { ElementId = id; }
        public ElementId ElementId { get; }
    }

    public class Category
    {
        public Category(BuiltInCategory bic, string name) { Id = new ElementId(bic); Name = name; }
        public ElementId Id { get; }
        public string Name { get; }
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public override bool Equals(object o) => o is ForgeTypeId f && f.TypeId == TypeId;
        public override int GetHashCode() => TypeId.GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("length");
        public static ForgeTypeId Area => new ForgeTypeId("area");
        public static ForgeTypeId Volume => new ForgeTypeId("volume");
        public static ForgeTypeId Mass => new ForgeTypeId("mass");
        public static ForgeTypeId MassPerUnitArea => new ForgeTypeId("massPerUnitArea");
        public static ForgeTypeId MassPerUnitLength => new ForgeTypeId("massPerUnitLength");
        public static ForgeTypeId PipingMass => new ForgeTypeId("pipingMass");
        public static ForgeTypeId ReinforcementVolume => new ForgeTypeId("reinforcementVolume");
        public static class String { public static ForgeTypeId Text => new ForgeTypeId("string"); }
        public static ForgeTypeId Number => new ForgeTypeId("number");
        public static class Boolean { public static ForgeTypeId YesNo => new ForgeTypeId("yesNo"); }
    }

    public static class LabelUtils
    {
        /// <summary>
        /// This gives the group's type id string, or a fixed text when the group is null; the
        /// program returns the group's localized display label.
        /// </summary>
        public static string GetLabelForGroup(ForgeTypeId group) => group?.TypeId ?? "Прочее";
    }

    public abstract class Definition
    {
        public string Name { get; protected set; }
        public ForgeTypeId DataType { get; set; } = SpecTypeId.String.Text;
        public ForgeTypeId GroupTypeId { get; set; } = new ForgeTypeId("Прочее");
        public ForgeTypeId GetDataType() => DataType;
        public ForgeTypeId GetGroupTypeId() => GroupTypeId;
    }

    public class InternalDefinition : Definition
    {
        public InternalDefinition(string name) { Name = name; }
        public bool VariesAcrossGroups { get; private set; }
        /// <summary>
        /// The document argument is ignored and no open transaction is needed here, unlike the
        /// program, which changes this setting in that document only inside a transaction.
        /// </summary>
        public void SetAllowVaryBetweenGroups(Document d, bool allow) { VariesAcrossGroups = allow; }
    }

    /// <summary>One value of an element. Double values are in the program's internal units (feet).</summary>
    public class Parameter
    {
        public Parameter(string name, StorageType storageType, object value)
        {
            Definition = new InternalDefinition(name);
            StorageType = storageType;
            Value = value;
        }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public ElementId Id { get; set; } = ElementId.InvalidElementId;
        public Guid GUID { get; set; }
        public bool IsReadOnly { get; set; }
        public object Value { get; set; }
        /// <summary>The value that the computed parameter takes once its host has no inserts (gross measure).</summary>
        public double? Gross { get; set; }
        /// <summary>The display text, where it is not the plain value.</summary>
        public string DisplayText { get; set; }
        public bool HasValue => Value != null;
        public double AsDouble() => Value == null || StorageType != StorageType.Double && StorageType != StorageType.Integer ? 0 : Convert.ToDouble(Value);
        public int AsInteger() => StorageType == StorageType.Integer && Value != null ? Convert.ToInt32(Value) : 0;
        public string AsString() => StorageType == StorageType.String ? Value as string : null;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && Value != null ? new ElementId(Convert.ToInt64(Value)) : ElementId.InvalidElementId;
        public string AsValueString()
        {
            if (DisplayText != null) return DisplayText;
            if (Value == null) return null;
            var spec = Definition.GetDataType();
            switch (StorageType)
            {
                case StorageType.Double:
                    double d = AsDouble();
                    // Length, area and volume turn into millimetres, square metres and cubic
                    // metres, rounded to three places with no unit symbol, whatever the project's
                    // units (2 ft gives 609.6); the program formats by the document's unit
                    // settings.
                    if (spec == SpecTypeId.Length) d *= 304.8;
                    else if (spec == SpecTypeId.Area) d *= 0.09290304;
                    else if (spec == SpecTypeId.Volume) d *= 0.028316846592;
                    return Math.Round(d, 3).ToString();
                case StorageType.Integer:
                    if (spec == SpecTypeId.Boolean.YesNo) return AsInteger() != 0 ? "Да" : "Нет";
                    return AsInteger().ToString();
                case StorageType.ElementId:
                    return Element?.Document?.GetElement(AsElementId())?.Name ?? AsElementId().ToString();
                default:
                    return AsString();
            }
        }
        internal Element Element { get; set; }
        /// <summary>
        /// No Set overload checks for an open transaction, so values change outside one without
        /// error, while the program throws ModificationOutsideTransactionException there.
        /// </summary>
        public bool Set(string v) { if (IsReadOnly || StorageType != StorageType.String) return false; Value = v; return true; }
        public bool Set(int v) { if (IsReadOnly || StorageType != StorageType.Integer && StorageType != StorageType.Double) return false; Value = StorageType == StorageType.Double ? (object)(double)v : v; return true; }
        public bool Set(double v) { if (IsReadOnly || StorageType != StorageType.Double) return false; Value = v; return true; }
        public bool Set(ElementId v) { if (IsReadOnly || StorageType != StorageType.ElementId) return false; Value = v.Value; return true; }
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> _items = new List<Parameter>();
        public bool Insert(Parameter p) { if (_items.Contains(p)) return false; _items.Add(p); return true; }
        public bool Contains(Parameter p) => _items.Contains(p);
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ElementSet : IEnumerable
    {
        /// <summary>
        /// The set is always empty in this stub; the program's ElementSet enumerates the elements
        /// inserted into it.
        /// </summary>
        public IEnumerator GetEnumerator() { yield break; }
    }

    public abstract class Location { }

    public class LocationCurve : Location
    {
        public Curve Curve { get; set; }
    }

    public class Element
    {
        internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public virtual string Name { get; set; } = "";
        /// <summary>
        /// This is built only from the id in this stub; the program's UniqueId is a longer stable
        /// string that is not the id alone.
        /// </summary>
        public string UniqueId => "e" + Id.Value.ToString("x8");
        /// <summary>
        /// This is fixed once at creation here, whereas the program gives an element a new
        /// VersionGuid whenever it changes.
        /// </summary>
        public Guid VersionGuid { get; } = Guid.NewGuid();
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; set; } = ElementId.InvalidElementId;
        public Location Location { get; set; }
        public ParameterSet Parameters { get; } = new ParameterSet();
        public GeometryElement Geometry { get; set; }
        public BoundingBoxXYZ BoundingBox { get; set; }
        public Dictionary<ElementId, double> MaterialVolumes { get; } = new Dictionary<ElementId, double>();
        public Dictionary<ElementId, double> MaterialAreas { get; } = new Dictionary<ElementId, double>();
        public Dictionary<ElementId, double> PaintAreas { get; } = new Dictionary<ElementId, double>();

        public Parameter AddParameter(Parameter p) { p.Element = this; Parameters.Insert(p); return p; }
        public ElementId GetTypeId() => TypeId;
        public Parameter get_Parameter(BuiltInParameter p) => Parameters.Cast<Parameter>().FirstOrDefault(x => x.Id.Value == (long)p);
        public Parameter get_Parameter(Guid g) => Parameters.Cast<Parameter>().FirstOrDefault(x => x.GUID == g);
        public Parameter LookupParameter(string name) => Parameters.Cast<Parameter>().FirstOrDefault(x => x.Definition.Name == name);
        public GeometryElement get_Geometry(Options o) => Geometry ?? (Category != null && !(this is ElementType) ? new GeometryElement() : null);
        public BoundingBoxXYZ get_BoundingBox(View v) => BoundingBox ?? Geometry?.GetBoundingBox();
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => (returnPaintMaterials ? PaintAreas : MaterialVolumes).Keys.ToList();
        public double GetMaterialVolume(ElementId materialId) => MaterialVolumes.TryGetValue(materialId, out var v) ? v : 0;
        public double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => (usePaintMaterial ? PaintAreas : MaterialAreas).TryGetValue(materialId, out var v) ? v : 0;
        public bool CanBeHidden(View v) => Category != null && !(this is ElementType) && !(this is View);
        public bool IsHidden(View v) => v.Hidden.Contains(Id);
        /// <summary>host: the storage entities of the element, by schema.</summary>
        public IEnumerable<Entity> StoredEntities => Entities.Values;
        public Entity GetEntity(Schema s) => Entities.TryGetValue(s.GUID, out var e) ? e.Copy() : new Entity();
        public void SetEntity(Entity e)
        {
            Document?.CheckModifiable();
            Entities[e.Schema.GUID] = e.Copy();
        }
    }

    public class ElementType : Element { }
    public class FamilySymbol : ElementType { }
    public class ProjectInfo : Element { }
    public class ParameterElement : Element { }
    public class PartMaker : Element { }

    public class FailureHandlingOptions
    {
        public bool ClearAfterRollback { get; private set; }
        public FailureHandlingOptions SetClearAfterRollback(bool b) { ClearAfterRollback = b; return this; }
    }

    /// <summary>The in-memory model: elements in the order they were added, views, and the open transaction.</summary>
    public class Document
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly Dictionary<long, Element> _byId = new Dictionary<long, Element>();
        private long _nextId = 1000;
        internal Transaction OpenTransaction;
        internal int OpenSubTransactions;

        public Document(ApplicationServices.Application app, string pathName) { Application = app; PathName = pathName; }
        public ApplicationServices.Application Application { get; }
        public string PathName { get; }
        public View ActiveView { get; set; }
        public ProjectInfo ProjectInformation { get; set; } = new ProjectInfo { Name = "Проект" };
        public bool IsModifiable => OpenTransaction != null;
        public BindingMap ParameterBindings => _bindings ?? (_bindings = new BindingMap(this));
        private BindingMap _bindings;
        public Settings Settings => new Settings(this);
        public IEnumerable<Element> Elements => _elements;

        /// <summary>Adds an element built by the host; an id of -1 takes the next free id.</summary>
        public Element Add(Element e, long id = -1)
        {
            if (id < 0) id = _nextId;
            _nextId = Math.Max(_nextId, id + 1);
            e.Id = new ElementId(id);
            e.Document = this;
            foreach (Parameter p in e.Parameters) p.Element = e;
            // The built-in parameters every type and every typed element has.
            if (e is ElementType && e.get_Parameter(BuiltInParameter.SYMBOL_NAME_PARAM) == null)
                e.AddParameter(new Parameter("Имя типа", StorageType.String, e.Name) { Id = new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM), IsReadOnly = true });
            if (e.TypeId != ElementId.InvalidElementId && e.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM) == null)
                e.AddParameter(new Parameter("Семейство и типоразмер", StorageType.ElementId, e.TypeId.Value) { Id = new ElementId(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM) });
            _elements.Add(e);
            _byId[id] = e;
            return e;
        }

        /// <summary>host: what the program does after a command: a transaction left open is rolled back.</summary>
        public bool RollBackOpenTransaction()
        {
            if (OpenTransaction == null) return false;
            OpenTransaction.RollBack();
            return true;
        }

        internal void CheckModifiable()
        {
            if (!IsModifiable) throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        public Element GetElement(ElementId id) => id != null && _byId.TryGetValue(id.Value, out var e) ? e : null;
        public Element GetElement(Reference r) => GetElement(r?.ElementId);
        public Element GetElement(string uniqueId) => _elements.FirstOrDefault(e => e.UniqueId == uniqueId);

        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            var e = GetElement(id) ?? throw new Exceptions.ArgumentException("The element does not exist in the document: " + id);
            var gone = new List<Element> { e };
            // Only family instances and openings hosted by the element are deleted with it here;
            // the program also deletes other dependent elements.
            gone.AddRange(_elements.Where(x => x is FamilyInstance fi && fi.Host == e || x is Opening o && o.Host == e));
            foreach (var g in gone) { _elements.Remove(g); _byId.Remove(g.Id.Value); }
            return gone.Select(g => g.Id).ToList();
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            var all = new List<ElementId>();
            foreach (var id in ids.Where(i => GetElement(i) != null).ToList()) all.AddRange(Delete(id));
            return all;
        }

        /// <summary>Computed parameters that carry a gross value take it once their host has no inserts left.</summary>
        public void Regenerate()
        {
            // Only this gross-value step runs here; the program's regeneration also recomputes
            // geometry and other dependent values.
            foreach (var host in _elements.OfType<HostObject>())
                if (host.FindInserts(true, true, true, true).Count == 0)
                    foreach (Parameter p in host.Parameters)
                        if (p.Gross.HasValue) p.Value = p.Gross.Value;
        }

        /// <summary>
        /// The element id is ignored in this stub and only the face's paint material decides, while
        /// the program checks the paint on that face of that element.
        /// </summary>
        public bool IsPainted(ElementId elementId, Face face) => face.PaintMaterial != null && face.PaintMaterial != ElementId.InvalidElementId;
        public ElementId GetPaintedMaterial(ElementId elementId, Face face) => face.PaintMaterial ?? ElementId.InvalidElementId;

        /// <summary>The state a roll-back returns to: which elements exist, their values and storage, and the views' hidden sets.</summary>
        internal Action Snapshot()
        {
            var elements = _elements.ToList();
            var values = elements.SelectMany(e => e.Parameters.Cast<Parameter>()).ToDictionary(p => p, p => p.Value);
            var entities = elements.ToDictionary(e => e, e => e.Entities.ToDictionary(k => k.Key, k => k.Value));
            var views = elements.OfType<View>().ToDictionary(v => v, v => (v.Hidden.ToList(), v.Isolated?.ToList()));
            return () =>
            {
                _elements.Clear();
                _elements.AddRange(elements);
                _byId.Clear();
                foreach (var e in elements) _byId[e.Id.Value] = e;
                foreach (var kv in values) kv.Key.Value = kv.Value;
                foreach (var kv in entities) { kv.Key.Entities.Clear(); foreach (var x in kv.Value) kv.Key.Entities[x.Key] = x.Value; }
                foreach (var kv in views)
                {
                    kv.Key.Hidden.Clear();
                    kv.Key.Hidden.UnionWith(kv.Value.Item1);
                    kv.Key.Isolated = kv.Value.Item2 == null ? null : new HashSet<ElementId>(kv.Value.Item2);
                }
            };
        }
    }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        private Action _restore;
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions _options = new FailureHandlingOptions();

        public Transaction(Document d) { _doc = d; }
        public Transaction(Document d, string name) { _doc = d; Name = name; }
        public string Name { get; private set; }
        public void SetName(string name) { Name = name; }
        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) { _options = o; }
        public TransactionStatus Start(string name) { Name = name; return Start(); }

        public TransactionStatus Start()
        {
            if (_doc.OpenTransaction != null)
                throw new System.InvalidOperationException("Starting a new transaction is not permitted: another transaction is open.");
            _restore = _doc.Snapshot();
            _doc.OpenTransaction = this;
            return _status = TransactionStatus.Started;
        }

        /// <summary>
        /// Committing here neither regenerates the document nor runs failure processing; the
        /// program does both before the transaction ends.
        /// </summary>
        public TransactionStatus Commit() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack()
        {
            if (_status == TransactionStatus.Started) _restore();
            return End(TransactionStatus.RolledBack);
        }

        private TransactionStatus End(TransactionStatus status)
        {
            if (_status != TransactionStatus.Started)
                throw new System.InvalidOperationException("The transaction has not been started.");
            _doc.OpenTransaction = null;
            return _status = status;
        }

        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }

    public class SubTransaction : IDisposable
    {
        private readonly Document _doc;
        private Action _restore;
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public SubTransaction(Document d) { _doc = d; }

        public TransactionStatus Start()
        {
            _doc.CheckModifiable();
            _restore = _doc.Snapshot();
            return _status = TransactionStatus.Started;
        }

        /// <summary>
        /// Commit and RollBack just set the status even when Start was never called, whereas the
        /// program throws InvalidOperationException for a sub-transaction that has not started.
        /// </summary>
        public TransactionStatus Commit() => _status = TransactionStatus.Committed;

        public TransactionStatus RollBack()
        {
            if (_status == TransactionStatus.Started) _restore();
            return _status = TransactionStatus.RolledBack;
        }

        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : System.InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message) : base(message) { }
    }
}
