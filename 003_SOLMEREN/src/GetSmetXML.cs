using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;

namespace SOLMEREN
{
    /// <summary>
    /// Edits of the estimate structure kept in the document's settings storage.
    /// </summary>
    public static class GetSmetXML
    {
        /// <summary>
        /// Puts the elements, and the reinforcement they host, into every section of the estimate
        /// structure that holds the element with id idSource. Ids already in a section are not
        /// added twice. Uses the open transaction, or one of its own.
        /// </summary>
        public static void SetIdContainsWithArm(Document doc, string idSource, List<Element> elements, List<ElementGroup> rebars)
        {
            SettingsDataStorage storage = new SettingsDataStorage(doc);
            string data = storage.Read();
            if (string.IsNullOrEmpty(data)) return;
            XmlDocument xml = new XmlDocument();
            xml.LoadXml(data);
            List<string> ids = elements.Select(e => e.Id.ToString()).Concat(rebars.Select(r => r.id.ToString())).Distinct().ToList();
            bool changed = false;
            foreach (XmlElement links in xml.SelectNodes("//EstimateInformation//Item/Links"))
            {
                List<string> present = links.ChildNodes.Cast<XmlNode>()
                    .Select(n => n.Attributes?["Value"]?.Value?.Split('+')[0]).ToList();
                if (!present.Contains(idSource)) continue;
                foreach (string id in ids.Where(i => !present.Contains(i)))
                {
                    XmlElement item = xml.CreateElement("Item");
                    item.SetAttribute("Value", id);
                    links.AppendChild(item);
                    changed = true;
                }
            }
            if (!changed) return;
            if (doc.IsModifiable)
            {
                storage.Write(xml.OuterXml);
                return;
            }
            using (Transaction t = new Transaction(doc, "Отнесение элементов к сметной структуре"))
            {
                t.Start();
                storage.Write(xml.OuterXml);
                t.Commit();
            }
        }
    }
}
