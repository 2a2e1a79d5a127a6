/*
 * Builds, from the elements in the active view, a tree of category, family, type and element-id
 * nodes, then writes that tree to an XML file with one Item per element carrying its parameter
 * text. InitializeDataCategories fills the shared data list and CreateXML calls it first, so each
 * export reflects the view at call time. CreateXML writes an empty root with XmlTextWriter,
 * reloads the file as an XmlDocument, appends Category, Family, Type and Item elements by walking
 * data, and saves over the same path. The returned count is the number of Item elements written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow;
using Autodesk.Revit.DB.Architecture;
using System.Xml;

namespace SOLMEREN
{
    class ELOD
    {     
        public ElementId elementId { get; set; }
        /// <summary>
        /// Root nodes, one per category that has at least one element in the active view; replaced
        /// each time InitializeDataCategories runs.
        /// </summary>
        public List<Node> data;       

        /// <summary>
        /// Tree node. Column1 holds the number of elements below it and ChildrenLevel its depth
        /// code: 3 category, 2 family, 1 type, 0 element; at element level Name is the ElementId
        /// text that CreateXML parses back.
        /// </summary>
        public class Node
        {
            public int Index { get; set; }
            public int IndexSOLMEREN { get; set; }
            public string Name { get; private set; }
            public int Column1 { get; set; }
            public int ChildrenLevel { get; set; }
            public string SOLMEREN { get; set; }
            public List<Node> Children { get; private set; }

            public Node(string name, int col1)
            {
                Name = name;
                Column1 = col1;
                Children = new List<Node>();
            }
            public Node(string name, int col1, int index)
            {
                Index = index;
                Name = name;
                Column1 = col1;
                Children = new List<Node>();
            }
            /// <summary>
            /// Column1 defaults to 1, which stays for element leaves; category, family and type
            /// nodes have it overwritten with their totals.
            /// </summary>
            public Node(string name)
            {
                Name = name;
                Column1 = 1;
                Children = new List<Node>();
            }
        }


        public void InitializeDataCategories(Document doc)
        {
            data = new List<Node>();
            List<Category> CategoriesSOLMEREN = Class1.GetAllCategorySOLMERENFromDocument(doc);
            // String.CompareTo compares with the current culture, and this order becomes the order
            // of Category elements in the XML.
            CategoriesSOLMEREN.Sort((v1, v2) => v1.Name.CompareTo(v2.Name));
            StringBuilder sb = new StringBuilder();
            StringBuilder stb = new StringBuilder();

            Options op = new Options();
            // Materialized once because the filter below scans it again for every category.
            List<Element> f = Class1.GetAllElementsActiveView(doc).ToList();
            /// Элементы моделировании для активного вида

            foreach (var cat in CategoriesSOLMEREN)
            {
                BuiltInCategory buCat = SetABCMain.GetBuiltInCategory(cat);
                sb.Append(Environment.NewLine);
                sb.Append(cat.Name);
                // Elements with no category are skipped; matching is by category Id. The query is
                // deferred, so Count and the grouping each enumerate f again.
                IEnumerable<Element> whereTest = f.Where(e => (e.Category != null) && (e.Category.Id.Equals(cat.Id)));

                // Categories with no elements in the view get no node, so every root in data has
                // at least one family child.
                if (whereTest.Count() == 0)
                {
                    stb.Append(Environment.NewLine);
                    stb.Append(cat.Name);
                }
                else
                {
                    int tot = 0;
                    var node = new Node(cat.Name);

                    // Groups the category's elements by the full family name from Class1; GroupBy
                    // keeps keys in order of first appearance.
                    var groupsFamily = whereTest
                        .Select(wt => new { wt, familyName = Class1.Show_Name_Family_Full(wt) })
                        .GroupBy(a => a.familyName, a => a.wt)
                        .Select(g => new
                        {
                            familyName = g.Key,
                            types = g.ToList()
                        });

                    foreach (var itemGroupFamay in groupsFamily)
                    {
                        Node GroupFamaliesNode = new Node(itemGroupFamay.familyName);
                        node.Children.Add(GroupFamaliesNode);
                        tot += itemGroupFamay.types.Count();
                        node.ChildrenLevel = 3;

                        // Within a family, elements are grouped by Element.Name, giving the type
                        // level.
                        var groupsType = itemGroupFamay.types
                       .GroupBy(wt => wt.Name)
                       .Select(g => new
                       {
                           typeName = g.Key,
                           types = g.ToList()
                       });

                        int subtot2 = 0;

                        foreach (var itemGroupType in groupsType)
                        {
                            Node categoryNode = new Node(itemGroupType.typeName);
                            GroupFamaliesNode.Children.Add(categoryNode);
                            subtot2 += itemGroupType.types.Count();
                            GroupFamaliesNode.ChildrenLevel = 2;

                            int subtot = 0;

                            foreach (var item in itemGroupType.types)
                            {
                                subtot++;

                                Node subNode = new Node(item.Id.ToString());
                                categoryNode.Children.Add(subNode);
                                categoryNode.ChildrenLevel = 1;
                                subNode.ChildrenLevel = 0;
                            }
                            // Example: types with 3 and 2 elements get Column1 3 and 2, their
                            // family 5, and the category the sum over its families.
                            categoryNode.Column1 = subtot;
                        }
                        GroupFamaliesNode.Column1 = subtot2;
                    }
                    node.Column1 = tot;
                    data.Add(node);
                }

            }
        }
        /// <summary>
        /// isAll chooses how each element's parameter text is collected; the file at pathXml is
        /// overwritten.
        /// </summary>
        public int CreateXML(ExternalCommandData commandData, string pathXml, bool isAll)
        {
            Autodesk.Revit.DB.View view;

            Options op2 = new Options();
            UIApplication uiapp = commandData.Application;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = commandData.Application.Application;
            Document doc = uidoc.Document;

            InitializeDataCategories(doc);

            XmlTextWriter writer = new XmlTextWriter(pathXml, null);

            view = doc.ActiveView;
            writer.WriteStartDocument();
            writer.WriteStartElement("AllElementsWithParameters");
            writer.WriteEndElement();

            // The skeleton must be closed before Load, because XmlDocument reads it back from
            // disk.
            writer.Close();
            writer.Dispose();

            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(pathXml);

            StringBuilder sb1 = new StringBuilder();
            double y = data.Count;
            int countElement = 0;

            List<ElementId> Ids = new List<ElementId>();

            foreach ( var cat in data)
            {
                XmlAttribute attribute = xDoc.CreateAttribute("Name");
                XmlAttribute attributeCount = xDoc.CreateAttribute("Count");
                XmlNode element = xDoc.CreateElement("Category");
                attribute.Value = cat.Name;
                // Count first holds the number of categories; the family loop overwrites it with
                // this category's family count, which is its final value since every category has
                // a family.
                attributeCount.Value = data.Count.ToString();
                element.Attributes.Append(attribute);
                element.Attributes.Append(attributeCount);

                xDoc.DocumentElement.AppendChild(element);

                foreach (var GroupFamilies in cat.Children)
                {
                    XmlAttribute attributeGF = xDoc.CreateAttribute("Name");
                    XmlNode elementGF = xDoc.CreateElement("Family");
                    element.AppendChild(elementGF);
                    attributeGF.Value = GroupFamilies.Name;
                    elementGF.Attributes.Append(attributeGF);
                    attributeCount.Value = cat.Children.Count.ToString();

                    foreach (var Family in GroupFamilies.Children)
                    {
  
                        try
                        {
                            XmlAttribute attributeType = xDoc.CreateAttribute("Name");
                            XmlNode elementType = xDoc.CreateElement("Type");
                            attributeType.Value = Family.Name;                            
                            elementType.Attributes.Append(attributeType);
                            elementGF.AppendChild(elementType);

                            foreach (var item in Family.Children)
                            {
                                try
                                {
                                    string log2 = String.Empty;

                                    XmlAttribute attributeParam = xDoc.CreateAttribute("Parameters");
                                    XmlAttribute attributeID_Element = xDoc.CreateAttribute("Id");
                                    XmlAttribute attributeBIM_UID = xDoc.CreateAttribute("BIM_UID");
                                    // item.Name is the text of an ElementId; Convert.ToInt32
                                    // throws for non-numeric text or values beyond int range, and
                                    // the catch below then skips the element.
                                    ElementId elementid = new ElementId((long)Convert.ToInt32(item.Name));
                                    Element elementTable = doc.GetElement( elementid );

                                    XmlNode elementID = xDoc.CreateElement("Item");
                                    attributeID_Element.Value = item.Name;
                                    // VersionGuid is read before the null check, so when
                                    // GetElement returns null the NullReferenceException lands in
                                    // the catch and the element is skipped.
                                    attributeBIM_UID.Value = elementTable.VersionGuid.ToString();

                                    if (elementTable != null)
                                    {
                                        CollectorParameters cll = new CollectorParameters();
                                        // isAll selects the source of Parameters. With false, the
                                        // text comes from the collector's sb1 buffer. With true,
                                        // it comes from Class1's export string plus a SOLMEREN
                                        // line.
                                        if (!isAll)
                                        {
                                            log2 = cll.CollectParametersForABC(commandData, elementTable, false, "d", true);
                                            attributeParam.Value = cll.sb1.ToString();
                                        }
                                        else
                                        {
                                            log2 = Class1.CollectParametersForABC(commandData, elementTable, false, "1", Class1.Action.export);
                                            log2 = log2 + "\nSOLMEREN=" + Class1.GetStringParameterABC(elementTable);
                                            attributeParam.Value = log2;
                                        }
                                        // A result of -1 skips the element: no Item is appended,
                                        // its id is not recorded and it is not counted.
                                        if (log2 == "-1")
                                            continue;
                                        elementID.Attributes.Append(attributeID_Element);
                                        elementID.Attributes.Append(attributeBIM_UID);
                                        elementID.Attributes.Append(attributeParam);
                                        elementType.AppendChild(elementID);
                                    }                                    

                                    // Reached only for elements whose Item was appended, so
                                    // countElement equals the number of Item elements written.
                                    Ids.Add(elementid);
                                    countElement++;
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one element skips only that element; the Type
                                    // element stays even if all its items fail.
                                    continue;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while creating the Type element skips that whole type and
                            // its elements.
                            continue;
                        }
                        
                    }
        
                }

            }
                // Saves over the same file, replacing the empty skeleton.
                xDoc.Save(pathXml);

            int bbb = Ids.Count;
            return countElement;

        }
    }
}
