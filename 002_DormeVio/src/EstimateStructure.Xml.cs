/*
 * Edits and reads the estimate structure XML. Its root holds object elements, each with Item
 * children that may hold Links elements, and each Links element lists linked Item entries by their
 * Value attribute. The two RemoveElement overloads drop link entries matching one id or any of
 * several ids, ClearStructure drops every Links element, and GetElements gathers every link Value.
 * All four walk the same four levels with XPath child steps. The three editing methods change the
 * XmlDocument passed in and hand that same instance back through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DormeVio
{
    /// <summary>
    /// The edits of the structure XML itself, shared with the CAD add-in.
    /// </summary>
    public partial class EstimateStructure
    {
        /// <summary>
        /// удалить id из сметной структуры
        /// </summary>
        /// <param name="docXIn"></param>
        /// <param name="id"></param>
        /// <param name="docXOutput"></param>
        /// <returns></returns>
        public static bool RemoveElement(XmlDocument docXIn, string id, out XmlDocument docXOutput)
        {
            // list_xml is the caller's document itself, not a copy, so removals below also show up
            // in docXIn.
            XmlDocument list_xml = docXIn;
            XmlElement xRoot = list_xml.DocumentElement;
            // The * step takes every element child of the root, whatever its name; text and
            // comment nodes are skipped.
            XmlNodeList xnList = xRoot.SelectNodes("*");
            foreach (XmlNode node in xnList) //Object
            {
                XmlNodeList xnListItem = node.SelectNodes("Item");
                foreach (XmlNode node_item in xnListItem) //Item
                {
                    XmlNodeList xnListLInks = node_item.SelectNodes("Links");
                    foreach (XmlNode node_lks in xnListLInks) //Links
                    {
                        XmlNodeList xnListItemLinks = node_lks.SelectNodes("Item");
                        // Matches are gathered first and removed afterwards, so children of
                        // node_lks are not removed while xnListItemLinks is still being
                        // enumerated.
                        List<XmlNode> listNodes = new List<XmlNode>();
                        foreach (XmlNode node_itemLinks in xnListItemLinks) //Item 
                        {
                            string sst_uuid = node_itemLinks.SelectSingleNode("@Value").Value;
                            // A link matches when its Value equals id or contains id followed by
                            // '+'. For id "A1", both "A1" and "A1+3" match, but "A12" does not.
                            if (sst_uuid.Contains(id + "+")/*id*/ || sst_uuid == id)/*если ссылка содержит Id*/                            
                                listNodes.Add(node_itemLinks); //запомнить ноду                            
                        }
                        if (listNodes.Count != 0)
                        {
                            try
                            {
                                foreach (var item in listNodes)
                                {
                                    //удаление ноды
                                    var node_del = node_lks.RemoveChild(item);  
                                }
                            }
                            catch (Exception e)
                            {
                                // On a removal error the walk stops, the output is docXIn and the
                                // result is false.
                                docXOutput = docXIn;
                                return false;
                            }
                        }
                    }
                }
            }
            // Returns true also when nothing matched; true says only that no removal threw.
            docXOutput = list_xml;
            return true;
        }

        /// <summary>
        /// удалить id из сметной структуры
        /// </summary>
        /// <param name="docXIn"></param>
        /// <param name="ids"></param>
        /// <param name="elSourceId"></param>
        /// <param name="docXOutput"></param>
        /// <returns></returns>
        public static bool RemoveElement(XmlDocument docXIn, List<string> ids, string elSourceId, out XmlDocument docXOutput)
        {
            XmlDocument list_xml = docXIn;
            XmlElement xRoot = list_xml.DocumentElement;
            XmlNodeList xnList = xRoot.SelectNodes("*");
            foreach (XmlNode node in xnList) //Object
            {
                XmlNodeList xnListItem = node.SelectNodes("Item");
                foreach (XmlNode node_item in xnListItem) //Item
                {
                    XmlNodeList xnListLInks = node_item.SelectNodes("Links");
                    foreach (XmlNode node_lks in xnListLInks) //Links
                    {
                        XmlNodeList xnListItemLinks = node_lks.SelectNodes("Item");
                        List<XmlNode> listNodes = new List<XmlNode>();
                        foreach (XmlNode node_itemLinks in xnListItemLinks) //Item 
                        {
                            string sst_uuid = node_itemLinks.SelectSingleNode("@Value").Value;
                            // Each link is checked against every id in turn. For ids {"A","B"} and
                            // Value "B+2", only the second id matches.
                            foreach (string id in ids) //Item 
                            {
                                // The source element id is skipped on every pass, so links to it
                                // stay even when it appears in ids.
                                if (id == elSourceId)/*если элемент источник не удалять из сметной структуры*/
                                    continue;                                
                                if (sst_uuid.Contains(id + "+")/*id*/ || sst_uuid == id)/*если ссылка содержит Id*/
                                    listNodes.Add(node_itemLinks); //запомнить ноду     
                            }
                        }
                        if (listNodes.Count != 0)
                        {
                            try
                            {
                                foreach (var item in listNodes)
                                {
                                    //удаление ноды
                                    var node_del = node_lks.RemoveChild(item);
                                }
                            }
                            catch (Exception e)
                            {
                                docXOutput = docXIn;
                                return false;
                            }
                        }
                    }
                }
            }
            docXOutput = list_xml;
            return true;
        }

        /// <summary>
        /// очистистить структуру, вернуть чистую структуру
        /// </summary>
        /// <param name="docX"></param>
        /// <param name="docXOutput"></param>
        public static void ClearStructure(XmlDocument docX, out XmlDocument docXOutput)
        {
            // Objects and their Items are kept and only their Links children go, so GetElements
            // run afterwards returns an empty list.
            XmlElement xRoot = docX.DocumentElement;
            XmlNodeList xnList = xRoot.SelectNodes("*");
            foreach (XmlNode node in xnList) //Object
            {
                XmlNodeList xnListItem = node.SelectNodes("Item");
                foreach (XmlNode node_item in xnListItem) //Item
                {
                    XmlNodeList xnListLInks = node_item.SelectNodes("Links");
                    foreach (XmlNode node_lks in xnListLInks) //Links
                    {
                        //удаление всех нод Links
                        var n = node_item.RemoveChild(node_lks);                       
                    }
                }
            }
            docXOutput = docX;
        }

        /// <summary>
        /// Выгрузка элементов из сметной структуры
        /// </summary>
        /// <param name="docXIn"></param>
        /// <param name="listElementGuid"></param>
        /// <returns></returns>
        public static bool GetElements(XmlDocument docXIn, out List<string> listElementGuid)
        {
            // The list is created before the walk, so a document without links yields an empty
            // list, never null.
            listElementGuid = new List<string>();
            XmlDocument list_xml = docXIn;
            XmlElement xRoot = list_xml.DocumentElement;
            XmlNodeList xnList = xRoot.SelectNodes("*");
            foreach (XmlNode node in xnList) //Object
            {
                XmlNodeList xnListItem = node.SelectNodes("Item");
                foreach (XmlNode node_item in xnListItem) //Item
                {
                    XmlNodeList xnListLInks = node_item.SelectNodes("Links");
                    foreach (XmlNode node_lks in xnListLInks) //Links
                    {
                        XmlNodeList xnListItemLinks = node_lks.SelectNodes("Item");
                        List<XmlNode> listNodes = new List<XmlNode>();
                        foreach (XmlNode node_itemLinks in xnListItemLinks) //Item 
                        {                            
                            // Values are added in document order with duplicates kept, and the
                            // whole Value, any '+' suffix included, is stored.
                            listElementGuid.Add(node_itemLinks.SelectSingleNode("@Value").Value); //запомнить                            
                        }
                    }
                }
            }
            // Always returns true; the result carries no failure information.
            return true;
        }
    }
}
