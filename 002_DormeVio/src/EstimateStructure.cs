/*
 * Edits an estimate structure that is kept as Base64-encoded XML in the EstimateStructure property
 * of a project's ModelJson. Each public method stores its iniPlugin argument in the field, builds
 * a ProjectABC and calls Create, loads the ModelJson, and stops if it is null. It then decodes the
 * stored text and changes it, either in an XmlDocument or through the native
 * ABC_GET_ESTIMATE_STRUCTURE_N call. The result is encoded back to Base64, and the serialized
 * ModelJson is saved to projABC.path. Selected model elements become ids through
 * Utils.compressGUID_wstr before they reach the XML or the native call.
 */
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.SDK;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Xml;

namespace DormeVio
{
    
    public partial class EstimateStructure
    {
        /// <summary>
        /// Replaced by the argument at the start of every public method and then passed to
        /// ProjectABC.Create, so it always holds the value from the latest call.
        /// </summary>
        PluginIni iniPlugin;

        /// <summary>
        /// Native entry point using StdCall and UTF-16 strings. InputIDs is a semicolon-separated
        /// id list and xml is an existing structure or an empty string. On a true result, OutputXML
        /// points to the string that callers read with Marshal.PtrToStringAuto.
        /// </summary>
        [DllImport("abc_library_connector.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        public static extern bool ABC_GET_ESTIMATE_STRUCTURE_N([MarshalAs(UnmanagedType.LPWStr)] string InputIDs/*;разделенные*/, [MarshalAs(UnmanagedType.LPWStr)] string xml,  [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputXML);

        /// <summary>
        /// Добавить в строитенльную структуру
        /// </summary>
        /// <param name="modelViewer"></param>
        public void SetElement(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            // Declared outside the try so it holds the last value read if a step fails; the catch
            // shows the error.
            string xmlOld = string.Empty;
            // Any exception from loading, parsing, the native call or saving ends up in the catch,
            // which shows its message under the caption used throughout this class.
            try
            {
                string ret_xmlEstimateStnew = string.Empty;
                bool isRet;
                StringBuilder ids = new StringBuilder();
                this.iniPlugin = iniPlugin;
             
                //получение выбранных элементов из 3D
                IntPtr structurePtr;
                ProjectABC projABC = new ProjectABC(iniPlugin);
                projABC.Create(modelViewer, false, this.iniPlugin);
                IEnumerable<IModelElementId> list_ids = modelViewer.GetSelection();
                // An empty selection ends the method before the stored structure is read, so
                // nothing is saved.
                if (list_ids.Count() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Необходимо выбрать элементы");
                    return;
                }
        
                ModelJson modelJson = projABC.GetModelJsonFromFileProject();
                // A null ModelJson ends the method silently, without a message.
                if (modelJson == null)
                    return;

                xmlOld = modelJson.EstimateStructure;
                // With no stored structure, every selected id gets a trailing semicolon, so two
                // elements give "a;b;". The native call then gets an empty xml to build from.
                if (string.IsNullOrEmpty(xmlOld))
                {
                    //создание xml сметной структуры
                    
                    foreach (var id in list_ids)
                        ids.Append( Utils.compressGUID_wstr(id.ElementId.ToString()) + ";");
                    
                    isRet = ABC_GET_ESTIMATE_STRUCTURE_N(ids.ToString(), string.Empty, out structurePtr);
                }
                else
                {   //если есть то запись дополнительных элементов в имеющуюся сметную структуру  
                    string appendXml = string.Empty;
                    if (!string.IsNullOrEmpty(xmlOld))
                        xmlOld = Utils.FromBase64(xmlOld);
                    XmlDocument xmlDoc = new XmlDocument();
                    XmlDocument xmlOutput = new XmlDocument();
                    // The decoded text must be well-formed XML; otherwise LoadXml throws and the
                    // catch reports it without saving.
                    xmlDoc.LoadXml(xmlOld);
                    int count = 0;
                    foreach (var id in list_ids)
                    {
                        string id_str = Utils.compressGUID_wstr(id.ElementId.ToString());
                     
                        // Each selected element is first removed from the current document, and
                        // the returned document replaces xmlDoc, so each removal starts from the
                        // previous result. The native call then receives the ids of all selected
                        // elements together with this reduced XML.
                        EstimateStructure.RemoveElement(xmlDoc, id_str, out xmlOutput);/*из сметной структуры сначала удалить элемент*/                                                
                        
                        xmlDoc = xmlOutput;
                        ids.Append( id_str + ";");
                        count++;
                    }
                    using (StringWriter stringWriter = new StringWriter())
                    using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
                    {
                        // Записываем XML в строку
                        xmlDoc.WriteTo(xmlTextWriter);
                        // Flush runs before the builder is read so that all buffered output from
                        // the XmlWriter is in the string.
                        xmlTextWriter.Flush();

                        if (stringWriter.GetStringBuilder() != null)
                        {
                            appendXml = stringWriter.GetStringBuilder().ToString();
                        }
                    }
                    isRet = ABC_GET_ESTIMATE_STRUCTURE_N(ids.ToString(), appendXml, out structurePtr);
                }
                
                // On a false result nothing is stored and no message appears, so the saved
                // ModelJson stays as it was.
                if (isRet)
                {
                    //полученная сметная структура
                    ret_xmlEstimateStnew = Marshal.PtrToStringAuto(structurePtr);
                    ret_xmlEstimateStnew = Utils.ToBase64(ret_xmlEstimateStnew); //кодировка для сохранения в Json

                    modelJson.EstimateStructure = ret_xmlEstimateStnew;
                    string json = JsonConvert.SerializeObject(modelJson);
                    // The whole ModelJson is serialized again, so the file at projABC.path is
                    // rewritten with every property and not only the structure.
                    Utils.SaveTextToJson(projABC.path, json);
                    
                    System.Windows.Forms.MessageBox.Show("Структура сохранена");
                }

            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "АВС");
            }
        }

        /// <summary>
        /// Удалить элемент из стметной структуры
        /// </summary>
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void RemoveElement(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            try
            {
                string xmlOldRead = string.Empty;
                string modelJsonSt = string.Empty;
                StringBuilder ids = new StringBuilder();
                int count = 0;               

                this.iniPlugin = iniPlugin;
                ProjectABC projABC = new ProjectABC(iniPlugin);
                projABC.Create(modelViewer, false, this.iniPlugin);

                ModelJson modelJson = projABC.GetModelJsonFromFileProject();
                if (modelJson == null)
                    return;

                modelJsonSt = modelJson.EstimateStructure;
                string xmlOld = string.Empty;
                if (!string.IsNullOrEmpty(modelJsonSt))
                    xmlOldRead = Utils.FromBase64(modelJsonSt);

                // The decode above runs only for non-empty text, and this check then ends the
                // method before any XML is parsed when no structure is stored.
                if (string.IsNullOrEmpty(modelJsonSt))/*если сметная структура отстутствует*/
                {
                    System.Windows.Forms.MessageBox.Show("Сметная структура отсутствует");
                    return;
                }
            

                //получение выбранных элементов из 3D
                string xmlnew = string.Empty;
                IEnumerable<IModelElementId> list_ids = modelViewer.GetSelection();
                // Unlike in SetElement, the selection is checked after the stored structure, so a
                // missing structure is reported first.
                if (list_ids.Count() == 0)
                {
                    System.Windows.Forms.MessageBox.Show("Необходимо выбрать элементы");
                    return;
                }
                
                XmlDocument xmlDoc = new XmlDocument();
                XmlDocument xmlOutput = new XmlDocument();
                xmlDoc.LoadXml(xmlOldRead);
               
                foreach (var id in list_ids)
                {
                    string id_str = Utils.compressGUID_wstr(id.ElementId.ToString());
                    /*из сметной структуры удалить элемент*/
                    string xmlBefore = xmlDoc.OuterXml;
                    // count grows only when the removal returns true and the XML text actually
                    // changed, so selected elements that are not in the structure are not counted.
                    // For example, three selected elements with one of them present give a message
                    // of 1.
                    if(RemoveElement(xmlDoc, id_str, out xmlOutput) && xmlOutput.OuterXml != xmlBefore)
                    {
                        count++;
                    }
                    
                    // xmlOutput replaces xmlDoc even when nothing was removed, so the loop always
                    // carries the latest document forward.
                    xmlDoc = xmlOutput;                    
                    
                }
                using (StringWriter stringWriter = new StringWriter())
                using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
                {
                    // Записываем XML в строку
                    xmlDoc.WriteTo(xmlTextWriter);
                    xmlTextWriter.Flush();

                    if (stringWriter.GetStringBuilder() != null)
                    {                      
                        xmlnew = stringWriter.GetStringBuilder().ToString();
                    }
                }
                //сохраняем в модель json текст сметной структуры
                modelJsonSt = Utils.ToBase64(xmlnew);
                modelJson.EstimateStructure = modelJsonSt;
                string json = JsonConvert.SerializeObject(modelJson);
                // The structure is saved even when count is 0.
                Utils.SaveTextToJson(projABC.path, json);
                System.Windows.Forms.MessageBox.Show("Из сметной структуры удалено " + count.ToString() + " элементов");

            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "АВС");
            }
        }

        /// <summary>
        /// Очистить структуру, удалить все элементы
        /// </summary>
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void ClearAll(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            try
            {
                string xmlOldRead = string.Empty;
                string modelJsonSt = string.Empty;
                StringBuilder ids = new StringBuilder();

                this.iniPlugin = iniPlugin;
                ProjectABC projABC = new ProjectABC(iniPlugin);
                projABC.Create(modelViewer, false, this.iniPlugin);

                ModelJson modelJson = projABC.GetModelJsonFromFileProject();
                if (modelJson == null)
                    return;

                modelJsonSt = modelJson.EstimateStructure;
                string xmlOld = string.Empty;
                if (!string.IsNullOrEmpty(modelJsonSt))
                    xmlOldRead = Utils.FromBase64(modelJsonSt);

                if (string.IsNullOrEmpty(modelJsonSt))/*если сметная структура отсутствует*/
                {
                    System.Windows.Forms.MessageBox.Show("Сметная структура отсутствует");
                    return;
                }

                string xmlnew = string.Empty;
                
                //из сметной структуры удалить элемент
                XmlDocument xmlDoc = new XmlDocument();
                XmlDocument xmlOutput = new XmlDocument();   
                // LoadXml runs before the confirmation dialog, so malformed stored XML produces an
                // error before the user is asked.
                xmlDoc.LoadXml(xmlOldRead);
                                      
                System.Windows.Forms.DialogResult dialogResult = System.Windows.Forms.MessageBox.Show("Удалить все элементы из сметной структуры?", "АВС", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
                // Answering No returns before anything is written. Only Yes replaces the document
                // with the output of ClearStructure.
                if (dialogResult == System.Windows.Forms.DialogResult.Yes)
                {   
                    ClearStructure(xmlDoc, out xmlOutput);
                    xmlDoc = xmlOutput; 
                }
                else
                    return;
              
                //преобразовать в строку
                using (StringWriter stringWriter = new StringWriter())
                using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
                {
                    // Записываем XML в строку
                    xmlDoc.WriteTo(xmlTextWriter);
                    xmlTextWriter.Flush();

                    if (stringWriter.GetStringBuilder() != null)
                    {
                        xmlnew = stringWriter.GetStringBuilder().ToString();
                    }
                }
                //сохраняем в модель json текст сметной структуры
                modelJsonSt = Utils.ToBase64(xmlnew);
                modelJson.EstimateStructure = modelJsonSt;
                string json = JsonConvert.SerializeObject(modelJson);
                // No success message follows this save, unlike in SetElement and RemoveElement.
                Utils.SaveTextToJson(projABC.path, json);
               
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "АВС");
            }
        }

        /// <summary>
        /// Показать сметную структуру
        /// </summary>
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        public void ShowEstimateStructure(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            // No try/catch surrounds this method, so a failed decode, LoadXml or native call
            // passes its exception to the caller.
            string modelJsonSt = string.Empty;
            bool isRet;
            string xmlOldRead = string.Empty;
            StringBuilder ids = new StringBuilder();
            this.iniPlugin = iniPlugin;

            IntPtr structurePtr;
            ProjectABC projABC = new ProjectABC(iniPlugin);
            projABC.Create(modelViewer, false, this.iniPlugin);
           
            ModelJson modelJson = projABC.GetModelJsonFromFileProject();
            if (modelJson == null)
                return;

            modelJsonSt = modelJson.EstimateStructure;
            // An empty id list is passed in both branches. With no stored structure, the xml
            // argument is empty too.
            if (string.IsNullOrEmpty(modelJsonSt))
            {
                //создание xml сметной структуры

                isRet = ABC_GET_ESTIMATE_STRUCTURE_N(string.Empty, string.Empty, out structurePtr);
            }
            else
            {
                string appendXml = string.Empty;
                if (!string.IsNullOrEmpty(modelJsonSt))
                    xmlOldRead = Utils.FromBase64(modelJsonSt);
                XmlDocument xmlDoc = new XmlDocument();
                XmlDocument xmlOutput = new XmlDocument();
                xmlDoc.LoadXml(xmlOldRead);
                // The stored XML is loaded and written back out before it is passed, so the native
                // call receives the re-serialized form rather than the decoded text as it was.
                using (StringWriter stringWriter = new StringWriter())
                using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
                {
                    // Записываем XML в строку
                    xmlDoc.WriteTo(xmlTextWriter);
                    xmlTextWriter.Flush();

                    if (stringWriter.GetStringBuilder() != null)
                    {
                        appendXml = stringWriter.GetStringBuilder().ToString();
                    }
                }
                isRet = ABC_GET_ESTIMATE_STRUCTURE_N(string.Empty, appendXml, out structurePtr);
            }

            // Whatever string the native call returns replaces the stored structure. A false
            // result leaves the file untouched, and no message is shown either way.
            if (isRet)
            {
                //полученная сметная структура
                string ret_xmlEstimateStnew = Marshal.PtrToStringAuto(structurePtr);
                ret_xmlEstimateStnew = Utils.ToBase64(ret_xmlEstimateStnew); //кодировка для сохранения в Json

                modelJson.EstimateStructure = ret_xmlEstimateStnew;
                string json = JsonConvert.SerializeObject(modelJson);
                Utils.SaveTextToJson(projABC.path, json);
            }
        }

        /// <summary>
        /// Выгрузка элементов из сметной структуры
        /// </summary>
        /// <param name="modelViewer"></param>
        /// <param name="iniPlugin"></param>
        /// <returns></returns>
        public List<string> GetAllElementInStructure(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            // Any exception is swallowed and returns null, the same as a missing ModelJson or
            // structure, so callers cannot tell these cases apart from the result.
            try
            {
                List<string> listGuid = new List<string>();
                string xmlOldRead = string.Empty;
                string modelJsonSt = string.Empty;
                StringBuilder ids = new StringBuilder();

                this.iniPlugin = iniPlugin;
                ProjectABC projABC = new ProjectABC(iniPlugin);
                projABC.Create(modelViewer, false, this.iniPlugin);

                ModelJson modelJson = projABC.GetModelJsonFromFileProject();
                if (modelJson == null)
                    return null;

                modelJsonSt = modelJson.EstimateStructure;
                string xmlOld = string.Empty;
                if (!string.IsNullOrEmpty(modelJsonSt))
                    xmlOldRead = Utils.FromBase64(modelJsonSt);

                if (string.IsNullOrEmpty(modelJsonSt))/*если сметная структура отсутствует*/
                {
                    System.Windows.Forms.MessageBox.Show("Сметная структура отсутствует");
                    return null;
                }

                string xmlnew = string.Empty;               

                XmlDocument xmlDoc = new XmlDocument();
                XmlDocument xmlOutput = new XmlDocument();
                xmlDoc.LoadXml(xmlOldRead);

                // GetElements fills listGuid from the loaded document, and that list is what the
                // method returns once saving is done.
                GetElements(xmlDoc, out listGuid);                

                

            
                // The document, after GetElements has run on it, is re-serialized and saved to the
                // project file before the list is returned.
                using (StringWriter stringWriter = new StringWriter())
                using (XmlWriter xmlTextWriter = XmlWriter.Create(stringWriter))
                {
                    // Записываем XML в строку
                    xmlDoc.WriteTo(xmlTextWriter);
                    xmlTextWriter.Flush();

                    if (stringWriter.GetStringBuilder() != null)
                    {
                        xmlnew = stringWriter.GetStringBuilder().ToString();
                   
                    }
                }
                //сохраняем в модель json текст сметной структуры
                modelJsonSt = Utils.ToBase64(xmlnew);
                modelJson.EstimateStructure = modelJsonSt;
                string json = JsonConvert.SerializeObject(modelJson);
                Utils.SaveTextToJson(projABC.path, json);

                return listGuid;
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
