// Stand-in of the CAD program's API (not the real program): the element classes, views and the
// element collector with its filters. Relations (hosts, members, inserts) are ids set by the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public class HostObject : Element
    {
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts)
            => Document.Elements.Where(e => e is FamilyInstance fi && fi.Host == this || addRectOpenings && e is Opening o && o.Host == this).Select(e => e.Id).ToList();
    }

    public class Wall : HostObject
    {
        public List<ElementId> StackedMemberIds { get; } = new List<ElementId>();
        public ElementId StackedWallOwnerId { get; set; } = ElementId.InvalidElementId;
        public bool IsStackedWall => StackedMemberIds.Count > 0;
        public bool IsStackedWallMember => StackedWallOwnerId != ElementId.InvalidElementId;
        public double Width { get; set; }
        public IList<ElementId> GetStackedWallMemberIds() => StackedMemberIds.ToList();
    }

    public class FaceWall : HostObject { }
    public class Ceiling : HostObject { }

    public class Floor : HostObject
    {
        public FloorType FloorType => Document.GetElement(TypeId) as FloorType;
    }

    public class HostObjAttributes : ElementType
    {
        public CompoundStructure CompoundStructure { get; set; }
        public CompoundStructure GetCompoundStructure() => CompoundStructure;
    }

    public class FloorType : HostObjAttributes { }
    public class WallType : HostObjAttributes { }

    public class CompoundStructure
    {
        public List<CompoundStructureLayer> Layers { get; } = new List<CompoundStructureLayer>();
        public int StructuralMaterialIndex { get; set; } = -1;
        public IList<CompoundStructureLayer> GetLayers() => Layers.ToList();
    }

    public class CompoundStructureLayer
    {
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
        public MaterialFunctionAssignment Function { get; set; }
        public double Width { get; set; }
        public int LayerId { get; set; }
    }

    public class Opening : Element
    {
        public Element Host { get; set; }
        public bool IsRectBoundary { get; set; }
        public IList<XYZ> BoundaryRect { get; set; } = new List<XYZ>();
    }

    public class FamilyInstance : Element
    {
        public Element Host { get; set; }
        public Architecture.Room Room { get; set; }
        public Architecture.Room FromRoom { get; set; }
        public Architecture.Room ToRoom { get; set; }
    }

    public class Part : Element
    {
        public List<ElementId> SourceIds { get; } = new List<ElementId>();
        public PartMaker PartMaker { get; set; }
        public ICollection<LinkElementId> GetSourceElementIds() => SourceIds.Select(i => new LinkElementId(i)).ToList();
        public ICollection<ElementId> GetSourceElementOriginalCategoryIds()
            => SourceIds.Select(i => Document.GetElement(i)?.Category?.Id).Where(i => i != null).Distinct().ToList();
    }

    public class AssemblyInstance : Element
    {
        public List<ElementId> MemberIds { get; } = new List<ElementId>();
        public IList<ElementId> GetMemberIds() => MemberIds.ToList();
    }

    public class Group : Element
    {
        public List<ElementId> MemberIds { get; } = new List<ElementId>();
        public IList<ElementId> GetMemberIds() => MemberIds.ToList();
    }

    public class Level : Element
    {
        public double Elevation { get; set; }
        public double ProjectElevation { get; set; }
    }

    public class Material : Element
    {
        public ElementId StructuralAssetId { get; set; } = ElementId.InvalidElementId;
    }

    public class StructuralAsset
    {
        public double Density { get; set; }
    }

    public class PropertySetElement : Element
    {
        public StructuralAsset Asset { get; set; } = new StructuralAsset();
        public StructuralAsset GetStructuralAsset() => Asset;
    }


    public class TemporaryViewModes
    {
        private readonly View _view;
        internal TemporaryViewModes(View view) { _view = view; }
        public void DeactivateAllModes() { _view.Isolated = null; }
    }

    /// <summary>A view: the elements hidden in it, and the temporary isolation (null when none).</summary>
    public class View : Element
    {
        public View() { TemporaryViewModes = new TemporaryViewModes(this); }
        public HashSet<ElementId> Hidden { get; } = new HashSet<ElementId>();
        public HashSet<ElementId> Isolated { get; set; }
        public TemporaryViewModes TemporaryViewModes { get; }
        public bool CanBePrinted { get; set; } = true;
        public bool IsElementVisibleInTemporaryViewMode(TemporaryViewMode m, ElementId id) => Isolated == null || Isolated.Contains(id);
        public void HideElements(ICollection<ElementId> ids) { Document.CheckModifiable(); Hidden.UnionWith(ids); }
        public void UnhideElements(ICollection<ElementId> ids) { Document.CheckModifiable(); Hidden.ExceptWith(ids); }
        public void IsolateElementsTemporary(ICollection<ElementId> ids) { Isolated = new HashSet<ElementId>(ids); }
        internal bool Shows(Element e) => e.Category != null && !(e is ElementType) && !(e is View)
            && !Hidden.Contains(e.Id) && IsElementVisibleInTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate, e.Id);
    }

    public class ViewPlan : View { }

    public class ViewSheet : View
    {
        public HashSet<ElementId> PlacedViews { get; } = new HashSet<ElementId>();
        public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(PlacedViews);
    }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type t) { _type = t; }
        internal override bool Passes(Element e) => _type.IsInstanceOfType(e);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _category;
        public ElementCategoryFilter(BuiltInCategory c) { _category = new ElementId(c); }
        public ElementCategoryFilter(ElementId categoryId) { _category = categoryId; }
        internal override bool Passes(Element e) => e.Category != null && e.Category.Id == _category;
    }

    public class ElementMulticlassFilter : ElementFilter
    {
        private readonly IList<Type> _types;
        public ElementMulticlassFilter(IList<Type> types) { _types = types; }
        internal override bool Passes(Element e) => _types.Any(t => t.IsInstanceOfType(e));
    }

    public class FilterRule
    {
        internal ElementId ParameterId, Value;
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameterId, ElementId value) => new FilterRule { ParameterId = parameterId, Value = value };
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule _rule;
        public ElementParameterFilter(FilterRule r) { _rule = r; }
        internal override bool Passes(Element e) => _rule.ParameterId.Value == (long)BuiltInParameter.ID_PARAM
            ? e.Id == _rule.Value
            : e.get_Parameter((BuiltInParameter)_rule.ParameterId.Value)?.AsElementId() == _rule.Value;
    }

    public class ElementIntersectsSolidFilter : ElementFilter
    {
        public ElementIntersectsSolidFilter(Solid s, bool inverted) { }
        internal override bool Passes(Element e) => throw new NotSupportedException("The stand-in has no geometry kernel.");
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _items;
        public FilteredElementCollector(Document d) { _items = d.Elements.ToList(); }
        public FilteredElementCollector(Document d, ElementId viewId)
        {
            var view = (View)d.GetElement(viewId);
            _items = d.Elements.Where(view.Shows).ToList();
        }
        private FilteredElementCollector Where(Func<Element, bool> f) { _items = _items.Where(f).ToList(); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory c) => WherePasses(new ElementCategoryFilter(c));
        public FilteredElementCollector OfClass(Type t) => WherePasses(new ElementClassFilter(t));
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => !(e is View));
        public FilteredElementCollector WherePasses(ElementFilter f) => Where(f.Passes);
        public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
        public IList<Element> ToElements() => _items.ToList();
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class Rebar : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;
        public ElementId ShapeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetHostId() => HostId;
        public ElementId GetShapeId() => ShapeId;
    }

    public class RebarInSystem : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;
        public ElementId RebarShapeId { get; set; } = ElementId.InvalidElementId;
        public ElementId GetHostId() => HostId;
    }

    public class FabricSheet : Element
    {
        public ElementId HostId { get; set; } = ElementId.InvalidElementId;
    }

    public class RebarHostData
    {
        private readonly Element _host;
        private RebarHostData(Element host) { _host = host; }
        public static RebarHostData GetRebarHostData(Element e) => new RebarHostData(e);
        public IList<Rebar> GetRebarsInHost() => _host.Document.Elements.OfType<Rebar>().Where(r => r.HostId == _host.Id).ToList();
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        public string Number { get; set; } = "";
    }

    public class Stairs : Element
    {
        public List<ElementId> RunIds { get; } = new List<ElementId>();
        public List<ElementId> LandingIds { get; } = new List<ElementId>();
        public IList<ElementId> GetStairsRuns() => RunIds.ToList();
        public IList<ElementId> GetStairsLandings() => LandingIds.ToList();
    }

    public class StairsRun : Element
    {
        public ElementId StairsId { get; set; } = ElementId.InvalidElementId;
        public double ActualRunWidth { get; set; }
        public Stairs GetStairs() => Document.GetElement(StairsId) as Stairs;
    }

    public class StairsLanding : Element { }
    public class StairsRunType : ElementType { }
    public class StairsLandingType : ElementType { }
}

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>A project-level element that only carries storage entities.</summary>
    public class DataStorage : Element
    {
        public static DataStorage Create(Document d)
        {
            d.CheckModifiable();
            return (DataStorage)d.Add(new DataStorage());
        }
    }
}
