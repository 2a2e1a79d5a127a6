/*
 * Finds the Rebar and RebarInSystem elements whose host id is this element's id, and groups them
 * twice. One grouping is by type and shape, where each group becomes a part record with a bar
 * count and the first bar's parameters. The other grouping is by type alone. The constructor does
 * this work once. GetListRebar recomputes the type-and-shape groups from the document, and
 * GetAllFabricScheet separately lists the fabric sheets on the same host.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using static DormeVio.JSON;

namespace SOLMEREN
{
    /// <summary>
    /// A group of rebars of one type and shape: its name, its bars and the first of them.
    /// </summary>
    public class RebarJSON
    {
        public string name;
        public List<ElementId> listId = new List<ElementId>();
        /// <summary>
        /// Groups built by Groups always hold at least one bar, so First has an element to return
        /// there.
        /// </summary>
        public ElementId firstId => listId.First();
    }

    /// <summary>
    /// The reinforcement an element hosts: its rebars grouped by type and shape, each group one
    /// part of the element ("Арматурный стержень:type"), and the estimate properties the groups
    /// already carry.
    /// </summary>
    public class RebarParts
    {
        private readonly Element host;
        public List<GroupRebar> listRebarTypeShape = new List<GroupRebar>();
        public List<GroupRebar> listRebar = new List<GroupRebar>();
        public List<ElementId> listRebarArea;
        public List<Parts_> JsonRebars = new List<Parts_>();
        public int countRebar;
        public string valSOLMERENString = string.Empty;

        public RebarParts(Element elem)
        {
            host = elem;
            Document doc = elem.Document;
            List<Element> bars = HostedBars().ToList();
            List<ElementId> inSystem = bars.OfType<RebarInSystem>().Select(r => r.Id).ToList();
            // Stays null, not empty, when none of the host's bars is a RebarInSystem.
            if (inSystem.Count > 0) listRebarArea = inSystem;
            foreach (RebarJSON group in Groups(bars))
            {
                GroupRebar groupRebar = new GroupRebar();
                groupRebar.listId.AddRange(group.listId);
                listRebarTypeShape.Add(groupRebar);
                Element first = doc.GetElement(group.firstId);
                // The attributes start with the group's bar count under "Количество" in "шт",
                // followed by each parameter of the first bar whose value text is not empty; the
                // other bars' parameters are not read.
                JsonRebars.Add(new Parts_
                {
                    Name = group.name,
                    ID = group.firstId.ToString(),
                    Type = first.Category?.Name,
                    Attributes = new[] { new Attribut { Name = "Количество", Value = group.listId.Count.ToString(), Unit = "шт" } }
                        .Concat(first.Parameters.Cast<Parameter>().Where(p => !string.IsNullOrEmpty(Class1.GetValParam(p)))
                        .Select(p => new Attribut { Name = p.Definition.Name, Value = Class1.GetValParam(p), Unit = Class1.GetUnit(p.Definition.Name) }))
                        .ToArray(),
                });
                string text = Class1.GetStringParameterABC(first);
                // The texts of the groups' first bars are appended with no separator between them;
                // an empty text or "@@@" adds nothing.
                if (!string.IsNullOrEmpty(text) && text != "@@@") valSOLMERENString += text;
            }
            // Groups by type only, so one type used in two shapes gives two entries in
            // listRebarTypeShape but one here.
            foreach (var byType in bars.GroupBy(b => b.GetTypeId()))
            {
                GroupRebar groupRebar = new GroupRebar();
                groupRebar.listId.AddRange(byType.Select(b => b.Id));
                listRebar.Add(groupRebar);
            }
            // Counts groups, not bars: five bars in two type-and-shape groups give 2.
            countRebar = JsonRebars.Count;
        }

        private IEnumerable<Element> HostedBars()
        {
            return host.Document.Elements.Where(e => e is Rebar r && r.GetHostId() == host.Id || e is RebarInSystem s && s.GetHostId() == host.Id);
        }

        private IEnumerable<RebarJSON> Groups(IEnumerable<Element> bars)
        {
            Document doc = host.Document;
            // The key joins the type id and the shape id with ':', so type 123 with shape 456
            // gives "123:456"; a RebarInSystem's shape comes from RebarShapeId.
            return bars.GroupBy(b => b.GetTypeId().Value + ":" + ((b as Rebar)?.GetShapeId() ?? (b as RebarInSystem).RebarShapeId).Value)
                .Select(g => new RebarJSON
                {
                    name = "Арматурный стержень:" + doc.GetElement(g.First().GetTypeId())?.Name,
                    listId = g.Select(b => b.Id).ToList(),
                });
        }

        /// <summary>
        /// The element's rebar groups; all hands out every bar of them.
        /// </summary>
        public List<RebarJSON> GetListRebar(out List<ElementId> all)
        {
            // Recomputed from the document on each call instead of reusing listRebarTypeShape; all
            // flattens the groups' ids in group order.
            List<RebarJSON> groups = Groups(HostedBars()).ToList();
            all = groups.SelectMany(g => g.listId).ToList();
            return groups;
        }

        public List<ElementId> GetAllFabricScheet()
        {
            return host.Document.Elements.OfType<FabricSheet>().Where(f => f.HostId == host.Id).Select(f => f.Id).ToList();
        }
    }
}
