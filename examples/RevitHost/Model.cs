using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;

namespace RevitHost
{
    /// <summary>
    /// Opens a model file into the stand-in's document. The file lists the categories (built-in
    /// name to shown name) and the elements: each with its Id, Class (an element class of the API),
    /// Category, Type (a type element's id), Name, Parameters, and any property of its class by
    /// name (ids, lists of ids, numbers, flags, text). A parameter is a value, or an object with
    /// Value, Spec (length, area, volume, yesNo...), Builtin (a built-in parameter's name), Guid,
    /// Gross (the value once the host has no inserts) and Text (the shown text). Geometry is a list
    /// of solids, each with its Volume and Faces: Area, Normal, Material, Paint (the painted
    /// material), Box (u, v min and max) and Loop (the corner points, which make its edges).
    /// </summary>
    public static class Model
    {
        public static Document Load(JObject json, Application app, string path)
        {
            // Without a Path key the model's own path is used with its extension changed, so
            // "a/model.json" becomes "a/model.rvt".
            var doc = new Document(app, (string)json["Path"] ?? Path.ChangeExtension(path, ".rvt"));
            // Each key must be a BuiltInCategory name, or Enum.Parse throws; an element's Category
            // must be one of these keys, or the lookup throws.
            var categories = ((JObject)json["Categories"] ?? new JObject()).Properties()
                .ToDictionary(p => p.Name, p => new Category((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), p.Name), (string)p.Value));
            // An element's Class is matched against these short type names; a name that matches
            // none throws KeyNotFoundException.
            var api = typeof(Element).Assembly.GetTypes().Where(t => typeof(Element).IsAssignableFrom(t)).ToDictionary(t => t.Name);
            var pending = new List<Action>();
            foreach (JObject e in json["Elements"])
            {
                var element = (Element)Activator.CreateInstance(api[(string)e["Class"]]);
                element.Name = (string)e["Name"] ?? "";
                if (e["Category"] != null) element.Category = categories[(string)e["Category"]];
                if (e["Type"] != null) element.TypeId = new ElementId((long)e["Type"]);
                foreach (var p in ((JObject)e["Parameters"] ?? new JObject()).Properties())
                    element.AddParameter(ParameterOf(p.Name, p.Value));
                // Layers are read only when the element is a HostObjAttributes and ignored
                // otherwise. Each LayerId is the layer's index (0, 1, 2...), a missing Material
                // gives id -1 and a missing Function gives Structure.
                if (e["Layers"] is JArray layers && element is HostObjAttributes type)
                {
                    type.CompoundStructure = new CompoundStructure();
                    foreach (JObject l in layers)
                        type.CompoundStructure.Layers.Add(new CompoundStructureLayer
                        {
                            LayerId = type.CompoundStructure.Layers.Count,
                            MaterialId = new ElementId((long?)l["Material"] ?? -1),
                            Width = (double)l["Width"],
                            Function = (MaterialFunctionAssignment)Enum.Parse(typeof(MaterialFunctionAssignment), (string)l["Function"] ?? "Structure"),
                        });
                }
                if (e["Geometry"] is JArray solids) element.Geometry = GeometryOf(solids);
                doc.Add(element, (long)e["Id"]);
                // Any key not handled above is taken as the name of a property of the element's
                // class.
                foreach (var p in e.Properties().Where(p => !new[] { "Id", "Class", "Name", "Category", "Type", "Parameters", "Layers", "Geometry" }.Contains(p.Name)))
                    pending.Add(() => SetProperty(doc, element, p.Name, p.Value));
            }
            // Runs only once every element has been added, so an id that names an element further
            // down the list still resolves through GetElement.
            pending.ForEach(a => a());
            // ActiveView is required and must be the id of an element that is a View, or the cast
            // fails.
            doc.ActiveView = (View)doc.GetElement(new ElementId((long)json["ActiveView"]));
            return doc;
        }

        private static XYZ Point(JToken p) => new XYZ((double)p[0], (double)p[1], (double)p[2]);

        private static GeometryElement GeometryOf(JArray solids)
        {
            var geometry = new GeometryElement();
            foreach (JObject s in solids)
            {
                var solid = new Solid { Volume = (double?)s["Volume"] ?? 0 };
                foreach (JObject f in s["Faces"] ?? new JArray())
                {
                    // A face without Box gets the box 0, 0, 0, 0.
                    var box = (JArray)f["Box"] ?? new JArray(0, 0, 0, 0);
                    var face = new PlanarFace
                    {
                        Area = (double)f["Area"],
                        FaceNormal = f["Normal"] == null ? XYZ.BasisZ : Point(f["Normal"]),
                        MaterialElementId = new ElementId((long?)f["Material"] ?? -1),
                        PaintMaterial = f["Paint"] == null ? null : new ElementId((long)f["Paint"]),
                        Box = new BoundingBoxUV((double)box[0], (double)box[1], (double)box[2], (double)box[3]),
                    };
                    var corners = ((JArray)f["Loop"] ?? new JArray()).Select(Point).ToList();
                    var loop = new EdgeArray();
                    // The corners form a closed loop: edge i runs to corner (i + 1) % count, so 4
                    // corners give edges 0-1, 1-2, 2-3 and 3-0. A single corner gives one edge
                    // from itself to itself.
                    for (int i = 0; i < corners.Count; i++) loop.Items.Add(new Edge(corners[i], corners[(i + 1) % corners.Count]));
                    // A face without corners gets no edge loop, but it is still added to the
                    // solid.
                    if (loop.Size > 0) face.EdgeLoops.Items.Add(loop);
                    solid.Edges.Items.AddRange(loop.Items);
                    solid.Faces.Items.Add(face);
                }
                geometry.Objects.Add(solid);
            }
            return geometry;
        }

        private static Parameter ParameterOf(string name, JToken value)
        {
            // A bare value such as 2.5 is treated as {"Value": 2.5}, so both forms pass through
            // the same steps.
            var o = value as JObject ?? new JObject { ["Value"] = value };
            var v = o["Value"];
            // A null or missing value, or text, is stored as String. An integer with no Spec or
            // with Spec "yesNo" is stored as Integer. Any other number is stored as Double, so 3
            // with Spec "length" becomes 3.0.
            var storage = v == null || v.Type == JTokenType.Null ? StorageType.String
                : v.Type == JTokenType.String ? StorageType.String
                : v.Type == JTokenType.Integer && (o["Spec"] == null || (string)o["Spec"] == "yesNo") ? StorageType.Integer : StorageType.Double;
            // Storage "ElementId" overrides that choice, and the value is then read as a long.
            if ((string)o["Storage"] == "ElementId") storage = StorageType.ElementId;
            var p = new Parameter(name, storage, v == null || v.Type == JTokenType.Null ? null : storage == StorageType.String ? (object)(string)v
                : storage == StorageType.Double ? (double)v : storage == StorageType.Integer ? (object)(int)v : (long)v);
            if (o["Spec"] != null) p.Definition.DataType = new ForgeTypeId((string)o["Spec"]);
            if (o["Builtin"] != null) p.Id = new ElementId((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), (string)o["Builtin"]));
            if (o["Guid"] != null) p.GUID = Guid.Parse((string)o["Guid"]);
            if (o["Gross"] != null) p.Gross = (double)o["Gross"];
            if (o["Text"] != null) p.DisplayText = (string)o["Text"];
            if (o["ReadOnly"] != null) p.IsReadOnly = (bool)o["ReadOnly"];
            return p;
        }

        private static void SetProperty(Document doc, Element element, string name, JToken value)
        {
            // An unknown property name stops the load with InvalidDataException, which names the
            // class.
            var prop = element.GetType().GetProperty(name) ?? throw new InvalidDataException(element.GetType().Name + " has no " + name);
            var t = prop.PropertyType;
            // The property's type decides the conversion: an ElementId is built from the number,
            // and an Element-typed property gets the document's element of that id.
            if (t == typeof(ElementId)) prop.SetValue(element, new ElementId((long)value));
            else if (typeof(Element).IsAssignableFrom(t)) prop.SetValue(element, doc.GetElement(new ElementId((long)value)));
            else if (t == typeof(Dictionary<ElementId, double>))
            {
                var target = (Dictionary<ElementId, double>)prop.GetValue(element);
                // Entries are written into the dictionary the property already holds, with keys
                // given as id text, so {"12": 0.5} sets id 12 to 0.5.
                foreach (var p in ((JObject)value).Properties()) target[new ElementId(long.Parse(p.Name))] = (double)p.Value;
            }
            else if (t == typeof(List<ElementId>) || t == typeof(HashSet<ElementId>))
            {
                var target = prop.GetValue(element);
                // Ids are added one by one through the collection's own Add method, on top of
                // anything the collection already holds.
                foreach (var id in value) t.GetMethod("Add").Invoke(target, new object[] { new ElementId((long)id) });
            }
            else prop.SetValue(element, value.ToObject(t));
        }
    }
}
