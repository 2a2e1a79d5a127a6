using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace SOLMEREN
{
    /// <summary>
    /// A rebar with the element that hosts it.
    /// </summary>
    public class RebarHost
    {
        public Element element;
        public ElementId hostId;

        public RebarHost(Element element)
        {
            this.element = element;
            hostId = (element as Rebar)?.GetHostId() ?? ElementId.InvalidElementId;
        }
    }

    /// <summary>
    /// A rebar of an area or path reinforcement system with the element that hosts it.
    /// </summary>
    public class RebarSystemHost
    {
        public Element element;
        public ElementId hostId;

        public RebarSystemHost(Element element)
        {
            this.element = element;
            hostId = (element as RebarInSystem)?.GetHostId() ?? ElementId.InvalidElementId;
        }
    }

    /// <summary>
    /// A fabric sheet with the element that hosts it.
    /// </summary>
    public class FabricSheetHost
    {
        public Element element;
        public ElementId hostId;

        public FabricSheetHost(Element element)
        {
            this.element = element;
            hostId = (element as FabricSheet)?.HostId ?? ElementId.InvalidElementId;
        }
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
