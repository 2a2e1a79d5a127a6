using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace SOLMEREN
{
    /// <summary>
    /// A reinforcement element with the element that hosts it.
    /// </summary>
    public abstract class HostedReinforcement
    {
        public Element element;
        public ElementId hostId;

        protected HostedReinforcement(Element element, ElementId hostId)
        {
            this.element = element;
            this.hostId = hostId ?? ElementId.InvalidElementId;
        }
    }

    public class RebarHost : HostedReinforcement
    {
        public RebarHost(Element element) : base(element, (element as Rebar)?.GetHostId()) { }
    }

    /// <summary>
    /// A rebar of an area or path reinforcement system.
    /// </summary>
    public class RebarSystemHost : HostedReinforcement
    {
        public RebarSystemHost(Element element) : base(element, (element as RebarInSystem)?.GetHostId()) { }
    }

    public class FabricSheetHost : HostedReinforcement
    {
        public FabricSheetHost(Element element) : base(element, (element as FabricSheet)?.HostId) { }
    }

    /// <summary>
    /// One hosted reinforcement element as the duplicate job matches it: its id, type, shape
    /// and the model group it stands in.
    /// </summary>
    public class ElementGroup
    {
        public ElementId id;
        public ElementId typeId;
        public ElementId shapeId;
        public ElementId isGrope;

        public ElementGroup(RebarHost rebar) : this(rebar.element, (rebar.element as Rebar)?.GetShapeId()) { }
        public ElementGroup(RebarSystemHost rebar) : this(rebar.element, (rebar.element as RebarInSystem)?.RebarShapeId) { }
        public ElementGroup(FabricSheetHost sheet) : this(sheet.element, ElementId.InvalidElementId) { }

        private ElementGroup(Element element, ElementId shape)
        {
            id = element.Id;
            typeId = element.GetTypeId();
            shapeId = shape ?? ElementId.InvalidElementId;
            isGrope = element.GroupId;
        }
    }

    /// <summary>
    /// Rebars of one type, shape and host, handled as one item.
    /// </summary>
    public class GroupRebar
    {
        public List<ElementId> listId = new List<ElementId>();
        public ElementId firstId => listId.First();
    }
}
