/*
 * Links a building in the opened BIM model to a JSON project file on disk and keeps per-element
 * estimate properties in that file. The link from building IFC guid to file path lives in the
 * FileProjects section of configABC_Project.ini next to the assembly. Open, OpenWithParameters and
 * Create write that link, and getPath reads it into the path field, which the parameterless reader
 * and every save use. A project file is read into a ModelJson, edited entry by entry, serialized
 * with Newtonsoft.Json and written back to the same path. Estimate properties come from the
 * external forms in AbcKbConnector, and the estimate structure is Base64-encoded XML kept inside
 * the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelStorage;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;

namespace DormeVio
{
    /// <summary>
    /// Holds the state of one building-to-project-file link: the building guid, the file path, and
    /// the viewer and storage it came from. The methods fill these fields as they run, so getPath
    /// and the file readers depend on buildingGuid having been set first by an open, create or
    /// PluginVersion call.
    /// </summary>
    public class ProjectABC
    {
        /// <summary>
        /// Full path of the JSON project file. It stays empty until getPath finds a link or a
        /// dialog supplies a new file. The parameterless GetModelJsonFromFileProject reads from it,
        /// and every save in this class writes to it.
        /// </summary>
        public string path;         // путь к файлу проекта
        /// <summary>
        /// IFC guid of the building, taken from PluginIni. Trimmed, it is the key under
        /// FileProjects, so it must not be null when getPath or PluginVersion runs, since both call
        /// Trim on it.
        /// </summary>
        private string buildingGuid;  // guid выбранного билдинга в формате ifc
        /// <summary>
        /// String form of the viewer's ModelId, refreshed on each open or create.
        /// </summary>
        private string modelIdS;  // guid выбранного билдинга в формате ifc
        public PluginIni pluginIni;  
        private IModelStorage modelStorage; 
        private IModelViewer modelViewer;
        private Guid modelId;
        /// <summary>
        /// Model version timestamp copied from PluginIni. AddPropertyToFileProject writes its
        /// ToString as the project model's Name and stamps it on each element object.
        /// </summary>
        public DateTime mv;
        /// <summary>
        /// Model version as DateTime.ToBinary, a long that keeps both ticks and DateTimeKind.
        /// </summary>
        public long versionModel;
        /// <summary>
        /// Last needNew flag passed to Create.
        /// </summary>
        private bool needNew;

        /// <summary>
        /// Native save dialog from the connector library. It takes a file extension and returns,
        /// through OutputP, a pointer to the chosen path string. Create turns that pointer into a
        /// managed string and treats a null or empty result as a cancel.
        /// </summary>
        [DllImport("abc_library_connector.dll", CharSet = CharSet.Unicode)]
        public static extern bool ABC_SHOW_SAVE_DIALOG_N([MarshalAs(UnmanagedType.LPWStr)] string fileExtension, [MarshalAs(UnmanagedType.SysUInt)] out IntPtr OutputP);

        public string temp = string.Empty;

        public ProjectABC()
        {
        }
        /// <summary>
        /// Only seeds buildingGuid; every other field stays at its default until one of the open or
        /// create methods runs.
        /// </summary>
        public ProjectABC(PluginIni iniPlugin)
        {
            this.buildingGuid = iniPlugin.ifcGuidBuilding;
        }

        public void  Save()
        {
        }

        public void SaveAs()
        {
        }
        /// <summary>
        /// Attaches an existing project file to the current building through a standard open-file
        /// dialog. With needNew false, an existing link ends the call with path loaded by getPath
        /// and nothing else changed. With needNew true, the user must confirm the replacement. The
        /// chosen path is written under the building guid in the FileProjects section of the ini
        /// beside the assembly.
        /// </summary>
        public void Open(IModelViewer modelViewer,bool needNew,PluginIni iniPlugin)
        {
            this.modelViewer = modelViewer;
            // ToBinary keeps ticks and kind together in one long value.
            versionModel = modelViewer.ModelVersion.ToBinary();  // записать версию модели

            // 
            // получить idModel
            //
            string ifcGuid = iniPlugin.ifcGuidBuilding;
            modelIdS = modelViewer.ModelId.ToString();



            this.buildingGuid = iniPlugin.ifcGuidBuilding;

            // Without a building guid there is no key for the ini link, so the method only reports
            // the problem and stops.
            if (String.IsNullOrEmpty(this.buildingGuid))
            {
                MessageBox.Show("Невозможно создать IfcGuid модели так как отсутсвуют уровни IfcBuilding и IfcSite ");
            }
            else
            {
                // Проверить есть ли для строительного объекта файл
                if (getPath(out this.path))
                {
                    // getPath has already stored the existing file in path; with needNew false
                    // that link is kept and the method ends here.
                    if (!needNew)
                        return;
                    DialogResult res0 = MessageBox.Show("Файл проекта АВС уже существует для этой модели.\nПрикрепить новый?", "АВС", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
                    if (res0 == DialogResult.No)
                        return;
                }

                // путь к файлу конфигурации ini, куда будет сохраняться путь к файлу проекта
                string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
                string path = System.IO.Path.GetDirectoryName(codeBase.Substring(8));
                // путь к файлу конфигурации рядом со сборкой
                string pathSave = path + "\\configABC_Project.ini";


                // вызов диалога выбора файла
                OpenFileDialog fDialog = new OpenFileDialog();
                fDialog.Title = "Сохранить информацию..";
                // The dialog result is ignored. A cancelled dialog leaves FileName empty, which
                // the check below turns into an early return.
                fDialog.ShowDialog();
                // path is overwritten before the empty check, so a cancel here also leaves the
                // field empty.
                this.path = fDialog.FileName;

                // проверка выбран ли путь и файл
                if (string.IsNullOrEmpty(this.path))
                    return;

                IniFile file = new IniFile(pathSave);
                // The trimmed guid is the lookup key in the FileProjects section.
                string key = ifcGuid.Trim();
                if (file.KeyExists(key, "FileProjects"))
                {
                    if (!needNew)
                        return;
                    DialogResult res0 = MessageBox.Show("Файл проекта АВС уже существует для этой модели.\nЗаменить на выбранный?", "АВС",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
                    if (res0 == DialogResult.No)
                        return;
                    // The old entry is removed before the new path is written under the same
                    // building guid.
                    file.DeleteKey(this.buildingGuid.Trim(), "FileProjects"); // удаление старой записи
                }

                file.Write("FileProjects", iniPlugin.ifcGuidBuilding, this.path);

                MessageBox.Show("Выбранный файл проекта присоединен к модели");

            }
        }
        /// <summary>
        /// Показывает версию плагина
        /// </summary>
        public void PluginVersion(PluginIni iniPlugin)
        {
            // Besides showing the information box, this stores pluginIni, buildingGuid and
            // modelStorage, so later calls work on the same building.
            this.pluginIni = iniPlugin;
            this.buildingGuid = iniPlugin.ifcGuidBuilding;
            this.modelStorage = iniPlugin.modelStorage;

            PathToDllConnector pDll = new PathToDllConnector();
            string pathToAbc = pDll.GetAbcDirectoryFromIni();
            string userParams = pDll.GetUserParamsFromIni();

            // path is reset so the box shows only what the ini currently links to this building,
            // or nothing.
            this.path = String.Empty;

            // Missing settings are shown with a placeholder text instead of a blank.
            if (string.IsNullOrEmpty(pathToAbc))
            {
                pathToAbc = "не задано";
            }

            if (string.IsNullOrEmpty(userParams))
            {
                userParams = "не задано";
            }

            // путь к файлу конфигурации ini, где указан путь к файлу проекта
            string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
            string path = System.IO.Path.GetDirectoryName(codeBase.Substring(8));
            // путь к файлу конфигурации рядом со сборкой
            string pathSave = path + "\\configABC_Project.ini";

            // чтение пути из файла конфигурации
            IniFile file = new IniFile(pathSave, string.Empty);

            string buildGuid = buildingGuid.Trim();
            string jsS = string.Empty;
            // Only an existing key fills path; otherwise the box shows an empty project path.
            if (file.KeyExists(buildGuid, "FileProjects"))
            {
                this.path = file.ReadINI("FileProjects", buildGuid);
            }
            // The version comes from the executing assembly's name, so it is this plugin's build
            // number, not the host's.
            MessageBox.Show("Версия плагина: " + Assembly.GetExecutingAssembly().GetName().Version.ToString() + "\n\nПуть к сметной системе АВС: " + pathToAbc+
                "\n\nПуть к файлу пользовательских параметров:\n"+userParams +"\n\nПуть к файлу проекта: " + this.path);
        }

        /// <summary>
        /// Opens a fixed web address through the shell, which hands it to the default browser.
        /// </summary>
        public void Canal()
        {
            Process.Start("https://rutube.ru/video/7763495b1030181c494de3bd6ee702cf/");
        }

        /// <summary>
        /// Works like Canal, for a different fixed web address.
        /// </summary>
        public void Producte()
        {
            Process.Start("http://www.vendor.example/");
        }

        /// <summary>
        /// Replaces the project file linked to the building while carrying estimate data over. With
        /// no existing link it delegates to Create with needNew true and returns. Otherwise, after
        /// confirmation and a file pick, it copies estimate properties from the old file onto the
        /// current elements by IFC guid. It then relinks the building to the new file and writes a
        /// fresh project there from pluginIni.abcElements, keeping the old estimate structure.
        /// </summary>
        public void OpenWithParameters(IModelViewer modelViewer, PluginIni iniPlugin)
        {
            this.modelViewer = modelViewer;
            this.pluginIni = iniPlugin;
            // Загрузка без параметров, чтобы была возможность заменить файл проекта
            IntPtr outputP = IntPtr.Zero;
            string estimateStructure = string.Empty;

            string jsS = string.Empty;
            // 
            // получить idModel
            //
            this.modelIdS = modelViewer.ModelId.ToString();

      

            this.buildingGuid = iniPlugin.ifcGuidBuilding;

            // проверить версию модели
            this.modelStorage = iniPlugin.modelStorage;
            // Storage, version timestamp and binary version come from PluginIni here, not from the
            // viewer, so the file written later carries the PluginIni values.
            this.mv = iniPlugin.mv;
            this.versionModel = iniPlugin.version;
            this.modelViewer = modelViewer;
            string guidABC = iniPlugin.ifcGuidBuilding;
            this.buildingGuid = iniPlugin.ifcGuidBuilding;

            if (String.IsNullOrEmpty(this.buildingGuid))
            {
                MessageBox.Show("Невозможно создать IfcGuid модели так как отсутсвуют уровни IfcBuilding и IfcSite ");
            }
            else
            {
                // Проверить есть ли для строительного объекта файл
                if (getPath(out this.path))
                {
                    // An existing link needs confirmation; answering No leaves both the ini and
                    // the old file untouched.
                    DialogResult res0 = MessageBox.Show("Файл проекта АВС уже существует для этой модели.\nПрикрепить новый?", "АВС", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation);
                    if (res0 == DialogResult.No)
                        return;
                }
                else
                {
                    // Создать файл проекта
                    Create(modelViewer,true,iniPlugin);
                    // With no link yet, Create has already done the whole job (save dialog, ini
                    // entry and file), so nothing below applies.
                    return;
                }

                    // путь к файлу конфигурации ini, куда будет сохраняться путь к файлу проекта
                    string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
                string pathDllDirectory = System.IO.Path.GetDirectoryName(codeBase.Substring(8));
                // путь к файлу конфигурации рядом со сборкой
                string pathSave = pathDllDirectory + "\\configABC_Project.ini";


                // вызов диалога выбора файла
                OpenFileDialog fDialog = new OpenFileDialog();
                fDialog.Title = "Сохранить информацию..";
                fDialog.ShowDialog();
                // The new path goes into a local first, so this.path still points at the old file
                // while its data is read below.
                string pathNew = fDialog.FileName;

                // проверка выбран ли путь и файл
                if (string.IsNullOrEmpty(pathNew))
                    return;


                // jsS is a running log string. It is passed on to AddPropertyToFileProject, which
                // only extends a local copy of it, so it is never saved or shown.
                IniFile iniFile = new IniFile(pathSave, jsS);
                string guidDel = this.buildingGuid.Trim();
                string oldjson = string.Empty;
                string error = String.Empty;
                jsS += "2: this.path=" + guidDel + "\n";
                try
                {
                    if (!string.IsNullOrEmpty(this.path))
                    {
                        using (StreamReader sr = new StreamReader(this.path))
                        {
                            if (sr != null)
                                oldjson = sr.ReadToEnd(); ;
                        }
                    }
                }
                catch (FileNotFoundException)
                {
                }

                // запись свойств из старого файла
                ModelJson oldModel = GetModelJsonFromFileProject(this.path);
                // A missing old file or an empty path yields null, in which case no properties
                // carry over and estimateStructure stays empty.
                if (oldModel != null)
                {
                    estimateStructure = oldModel.EstimateStructure;

                    var elementsJ = oldModel.elements;
                    // Indexes the current elements by IFC guid with ordinal comparison so each old
                    // entry is matched in one lookup; if two current elements share a guid, the
                    // later one wins.
                    var dictionary = new Dictionary<string, AbcObject>(StringComparer.Ordinal);

                    foreach (var element in pluginIni.abcElements)
                    {
                        var ifcId = element.elemIfcGuidS;
                        // Elements without an IFC guid cannot be matched and are left out of the
                        // index.
                        if (ifcId != null)
                            dictionary[ifcId] = element;
                    }

                    var count = 0;

                    foreach (var elementJ in elementsJ)
                    {
                        // Old entries whose guid is not in the current model are dropped. Matched
                        // ones overwrite parametersEstimate, which AddPropertyToFileProject later
                        // writes as estimProperty.
                        if (elementJ.IdIFC != null && dictionary.TryGetValue(elementJ.IdIFC, out var matched))
                        {
                            matched.parametersEstimate = elementJ.estimProperty;
                            count++;
                        }
                    }
                }

                // Проверка чтобы имя файла проекта не было пустое
                if (String.IsNullOrEmpty(pathNew))
                    return;

                // Запись/перезапись пути до файла проекта в ini файл конфигурации
                iniFile.DeleteKey(guidDel, "FileProjects"); // удаление старой записи
                // path must point at the new file before AddPropertyToFileProject runs, because
                // that method saves to this.path.
                this.path = pathNew;
                iniFile.Write("FileProjects", iniPlugin.ifcGuidBuilding, pathNew);
                
                // перезаписать свойства в новом файле
                string jsSS = ProjectABC.GetJson(modelViewer.ModelVersion.ToString(), iniPlugin.ifcGuidBuilding, string.Empty, string.Empty, string.Empty);
                // The GetJson output only feeds the log string; the actual file content comes from
                // AddPropertyToFileProject.
                jsS += "4:jsS=" + jsSS + "\n";

                // The element count and the collected errors go into the log string only.
                var countElsAbc = pluginIni.abcElements.Count();
                jsS += "5:элементов=" + countElsAbc.ToString() + "\n";
                jsS += "6:excp=" + error + "\n";

                // Writes a complete new project file: every current element with its
                // parametersEstimate, plus the carried-over estimate structure.
                this.AddPropertyToFileProject(pluginIni.abcElements, jsS, estimateStructure); // добавить сметную структуру

                MessageBox.Show("Выбранный файл проекта присоединен к модели");
            }
        }

        /// <summary>
        /// Creates a new project file for the building through the native save dialog. An existing
        /// link with needNew false returns at once. If an old file exists and needNew is true, the
        /// user confirms, then chooses whether to carry the old estimate properties and structure
        /// into the new file or to clear them on the matching elements. Finally the building is
        /// relinked to the new path and a full project file is written there.
        /// </summary>
        public void Create(IModelViewer modelViewer,bool needNew,PluginIni iniPlugin)
        {
            this.modelViewer = modelViewer;
            this.pluginIni = iniPlugin;
            string pathNew;
            IntPtr outputP = IntPtr.Zero;
            string estimateStructure = string.Empty;
            string jsS = string.Empty;
            this.needNew = needNew;
            // 
            // получить idModel
            //
            this.modelIdS = modelViewer.ModelId.ToString();

            this.buildingGuid = iniPlugin.ifcGuidBuilding;

            // проверить версию модели
            this.modelStorage = iniPlugin.modelStorage;
            this.mv = iniPlugin.mv;
            this.versionModel = iniPlugin.version;
            // запись информации для записи в файл проекта - сведения о модели
            Guid model = modelViewer.ModelId;
            DateTime mv = modelViewer.ModelVersion;



            // Создать файл проекта (сохраняя пред старые параметры.. если такие были
            if (String.IsNullOrEmpty(this.buildingGuid))
            {
                MessageBox.Show("Невозможно создать IfcGuid модели так как отсутсвуют уровни IfcBuilding и IfcSite ");
            }
            else
            {

                // путь к файлу конфигурации ini, куда будет сохраняться путь к файлу проекта
                string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
                string path = System.IO.Path.GetDirectoryName(codeBase.Substring(8));
                // путь к файлу конфигурации рядом со сборкой
                string pathSave = path + "\\configABC_Project.ini";

                // прочитать имя файла проекта, если такого не существует - запись будет пустой строкой
                IniFile file = new IniFile(pathSave, jsS);
                string buildGuid = buildingGuid.Trim();
                string oldjsonText = string.Empty;
                // Here the ini, not getPath, decides whether a file is linked, so a path already
                // held in the field does not count unless the key exists.
                if (file.KeyExists(buildGuid, "FileProjects"))
                {
                    this.path = file.ReadINI("FileProjects", buildGuid);

                    // Если не нужно спрашивать одновременное создание файла проекта
                    if (!needNew)
                    {
                        // With needNew false, an existing link ends the call with path loaded and
                        // nothing written.
                        return;
                    }
                    // получить старый файл
                    try
                    {
                        if (!string.IsNullOrEmpty(this.path))
                        {
                            // A linked path that no longer exists on disk leaves oldjsonText empty
                            // through the catches below, so the method continues as if no file
                            // were linked.
                            using (StreamReader sr = new StreamReader(this.path))
                            {
                                if (sr != null)
                                    oldjsonText = sr.ReadToEnd(); ;
                            }
                        }
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                }

                string error = string.Empty;


                // Если есть пред-информация
                if (!string.IsNullOrEmpty(oldjsonText))
                {
                    jsS += "2: this.path=" + buildGuid + "\n";
                    // получить старый файл
                    try
                    {
                        if (!string.IsNullOrEmpty(this.path))
                        {
                            using (StreamReader sr = new StreamReader(this.path))
                            {
                                if (sr != null)
                                    oldjsonText = sr.ReadToEnd(); ;
                            }
                        }
                    }
                    catch (FileNotFoundException)
                    {
                    }
                    // Конвертировать его в модель 
                    ModelJson oldmodel = GetModelJsonFromFileProject();
                    // No stops here, before the save dialog, leaving the link and the old file
                    // untouched.
                    if (MessageBox.Show("Файл проекта АВС уже существует для этой модели.\nСоздать новый?", "АВС", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation) == DialogResult.No)
                        return;

                    // Yes copies each old estimProperty onto the current element with the same IFC
                    // guid and keeps the old estimate structure. No clears parametersEstimate on
                    // those elements and leaves the structure empty.
                    if (MessageBox.Show("Перенести назначенные сметные свойста и сметную структуру в новый файл проекта?", "АВС", MessageBoxButtons.YesNo,
                        MessageBoxIcon.Exclamation) == DialogResult.Yes)
                    {
                        if (oldmodel != null)
                        {
                            estimateStructure = oldmodel.EstimateStructure;

                            // Записать в abcObject-ы оставшиеся свойства
                            var elementJsons = oldmodel.elements;
                            var parametersStr = string.Empty;
                            int countEl = 0;
                            foreach (var elJ in elementJsons)
                            {
                                try
                                {
                                    // Find returns null for an old entry that has no current
                                    // element. The resulting exception is caught, so that entry is
                                    // simply skipped.
                                    pluginIni.abcElements.ToList().Find(x => x.elemIfcGuidS == elJ.IdIFC).parametersEstimate = elJ.estimProperty;
                                    countEl++;
                                }
                                catch (Exception e)
                                {
                                }
                            }
                        }

                    }
                    else // Очистить сметные свойства АВС Scan Revit и СС
                    {
                        if (oldmodel != null)
                        {
                            var elementJsons = oldmodel.elements;
                            foreach (var elJ in elementJsons)
                            {
                                try
                                {
                                    // Same lookup as above, but the property is blanked. Failures
                                    // are collected in error, which only reaches the log string.
                                    pluginIni.abcElements.ToList().Find(x => x.elemIfcGuidS == elJ.IdIFC).parametersEstimate = string.Empty;
                                }
                                catch (Exception ex)
                                {
                                    error = error + "\n" + ex.Message;
                                }

                            }
                        }
                    }
                }


                // Создание файла проекта с присоединением новых ифк гуид элементов
                bool status = ABC_SHOW_SAVE_DIALOG_N("json", out outputP);
                // The native dialog hands back a pointer to the chosen path, which PtrToStringAuto
                // reads as a null-terminated string. A zero pointer gives null, which the empty
                // check below catches.
                pathNew = Marshal.PtrToStringAuto(outputP);
                jsS += "3: pathJson=" + pathNew + "\n";

                // Проверка чтобы имя файла проекта не было пустое
                if (String.IsNullOrEmpty(pathNew))
                    return;

                // Запись/перезапись пути до файла проекта в ini файл конфигурации
                file.DeleteKey(buildingGuid.Trim(), "FileProjects"); // удаление старой записи
                // As in OpenWithParameters, path must hold the new file before
                // AddPropertyToFileProject saves to it.
                this.path = pathNew;
                file.Write("FileProjects", iniPlugin.ifcGuidBuilding, pathNew);


                // перезаписать свойства в новом файле
                string jsSS = ProjectABC.GetJson(modelViewer.ModelVersion.ToString(), iniPlugin.ifcGuidBuilding, string.Empty, string.Empty, string.Empty);
                jsS += "4:jsS=" + jsSS + "\n";

                var countElsAbc = pluginIni.abcElements.Count();
                jsS += "5:элементов=" + countElsAbc.ToString() + "\n";
                jsS += "6:excp=" + error + "\n";

                // Writes the new project: all current elements with whatever parametersEstimate
                // they now hold, plus estimateStructure, which is empty unless carried over.
                this.AddPropertyToFileProject(pluginIni.abcElements,jsS,estimateStructure); // добавить сметную структуру

                
            }
        }

        /// <summary>
        /// Получчить путь из конфигурационного файла ini
        /// </summary>
        public bool getPath(out string path)
        {
            // A non-empty path already in the field is returned as found, without reading the ini.
            path = this.path;
            if (string.IsNullOrEmpty(path))
            {
                // путь к файлу конфигурации ini, куда будет сохраняться путь к файлу проекта
                string codeBase = Assembly.GetExecutingAssembly().GetName().CodeBase;
                string pathDll = System.IO.Path.GetDirectoryName(codeBase.Substring(8));
                // путь к файлу конфигурации рядом со сборкой
                string pathSave = pathDll + "\\configABC_Project.ini";
                // чтение пути из файла конфигурации
                IniFile file = new IniFile(pathSave);
               // buildingGuid must be set before this call, because it is trimmed to form the key.
               string key = buildingGuid.Trim();
                if (file.KeyExists(key, "FileProjects"))
                {
                    path = file.ReadINI("FileProjects", key);
                    // Caching the found path lets later calls and the file readers use it without
                    // another ini read.
                    this.path = path;
                    return true;
                }
                // false leaves path empty, which callers read as no linked project file.
                return false;
            }
            else return true;
        }

        /// <summary>
        /// Looks up one element in the project file by IFC guid and returns its estimate property,
        /// its decoded parameter text and its IFC type name. All three stay empty when the file
        /// cannot be read or the guid is absent. The file is read and parsed on each call.
        /// </summary>
        public void GetPropertyFromFileProject(AbcObject abcElem, out string propertyABC, out string parametersString, out string typeName)
        {
            propertyABC = string.Empty;
            parametersString = string.Empty;
            typeName=string.Empty;
            List<ElementJson> elements = new List<ElementJson>();   // список с элементами проекта 

            ModelJson model = GetModelJsonFromFileProject();

            if (model == null)
                return;
           
            ElementJson elJS = new ElementJson();
            elements = model.elements;
            foreach (var elJ in elements)
            {
                if (elJ.IdIFC == abcElem.elemIfcGuidS)
                {
                    typeName = elJ.nameType;
                    propertyABC = elJ.estimProperty;
                    // Parameters are stored Base64-encoded; if decoding throws, the raw stored
                    // text is returned instead.
                    if (!string.IsNullOrEmpty(elJ.parameters))
                    {
                        parametersString = elJ.parameters;

                        try
                        {
                            parametersString = Utils.FromBase64(parametersString);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Only the first element with this guid is used.
                    return;

                }
            }

        }

        /// <summary>
        /// Opens the estimate form for one element and stores the returned property in the project
        /// file. The selection is first redirected: a reinforcing bar to its parent, or an element
        /// inside an IfcElementAssembly that is present in the file to that assembly. The IdPilot
        /// values of the target and its children come back in idsSelect. Child bars get their own
        /// property when the form returns rebar entries.
        /// </summary>
        public void ReWritePropertyEstimateFileProject(AbcObject abcElem, out List<string> idsSelect)
        {
            List<string> idSelected = new List<string>();
            string property = string.Empty;

            string parametersString = string.Empty;

            string typeName = string.Empty;


            List<ElementJson> elements = new List<ElementJson>();   // список с элементами проекта 


            string exception = string.Empty;


            ModelJson model = GetModelJsonFromFileProject();

            if (model == null)
            {
                idsSelect = idSelected;
                return;
            }

            ElementJson elJS = new ElementJson();
            elements = model.elements;




            string estimateStructure = string.Empty;
            // The estimate structure is stored Base64-encoded and is decoded so the form receives
            // the plain XML text.
            string jsonEsts = model.EstimateStructure;
            if (!string.IsNullOrEmpty(jsonEsts))
                estimateStructure = Utils.FromBase64(jsonEsts);


            // Проверка имя элемента проекта
            var ifcGuidS = abcElem.elemIfcGuidS;
            foreach (var elJ in elements)
            {
                if (elJ.IdIFC == abcElem.elemIfcGuidS)
                {
                    // nameType is compared in lower case, so IFC type names match regardless of
                    // case.
                    if (elJ.nameType.ToLower() == "ifcreinforcingbar")
                    {
                        // A bar with a parent is replaced by a new AbcObject holding only the
                        // parent guid, so the caller's object receives none of the fields filled
                        // below.
                        if (elJ.parentIfcGuid!=null)
                        {
                            abcElem = new AbcObject();
                            abcElem.elemIfcGuidS = elJ.parentIfcGuid;

                            ifcGuidS = abcElem.elemIfcGuidS;
                        }
                    }
                    else
                    {
                        // Assembly redirection applies only when the parent guid and type are
                        // present, the type is ifcelementassembly, and that parent exists in the
                        // file.
                        if (elJ.parentIfcGuidAPI != null && elJ.parentNameType != null && elJ.parentNameType.ToLower() == "ifcelementassembly")
                        {
                            elJS = elements.Find(x => x.IdIFC == elJ.parentIfcGuidAPI);
                            if (elJS != null)
                            {
                                abcElem = new AbcObject();
                                abcElem.elemIfcGuidS = elJ.parentIfcGuidAPI;
                                ifcGuidS = abcElem.elemIfcGuidS;
                            }
                        }
                    }

                    // Only the first entry with the selected guid decides the redirection.
                    break;
                }
            }

            // Получить свойство (если сборка, то свойства элементов временно - сборки)
            bool findElements = false;
            bool needRebarReceipt = false;
            Dictionary <string, string> dictRebarABC =null;
            foreach (var elJ in elements)
                {
                    // Finds the resolved target: the element itself, the parent of a bar, or its
                    // assembly.
                    if (elJ.IdIFC == ifcGuidS)
                    {
                        findElements = true;
                        if (!string.IsNullOrEmpty(elJ.parameters))
                            parametersString = elJ.parameters;

                        try
                        {
                            parametersString = Utils.FromBase64(parametersString);
                        }
                        catch (Exception)
                        {

                        }

                        property = elJ.estimProperty;
                        typeName = elJ.nameType;

                        string name = string.Empty;
                        if (!string.IsNullOrEmpty(elJ.Name))
                            name = Utils.FromBase64(elJ.Name);
                        // The AbcObject is filled from the stored entry, not from the live model,
                        // so the form sees what the project file holds.
                        abcElem.name = name;
                        abcElem.nameType = elJ.nameType;
                        abcElem.parametersAbc = elJ.parametersList;
                        abcElem.layersRebar = elJ.layersRebar;
                        abcElem.nameMaterial = elJ.nameMaterial;
                        abcElem.parametersEstimate = elJ.estimProperty;
                        abcElem.massaTotalRebar = elJ.totalMass;
                        abcElem.elemIfcGuidS = elJ.IdIFC;
                        abcElem.parentIfcGuidSAPI = elJ.parentIfcGuidAPI ;

                        string result = string.Empty;
                        JSON json = new JSON();


                        // Получить все параметры 
                        abcElem.GetAllParameterFromJson(abcElem.nameType, elements, elJ.parametersList);


                        // The parameter lines in attributesString become a name-to-value map (see
                        // GetDictionaryParameters) for the JSON sent to the form.
                        Dictionary<string, string> dictABC = this.GetDictionaryParameters(abcElem.attributesString.Trim());

                        var jsDV = json.GetJsonWithRebar(abcElem, dictABC,false);
                        // The form returns the chosen property text in result, together with a
                        // return code; -1 leaves the stored property unchanged below.
                        int resABC = AbcKbConnector.ABCForm(jsDV, estimateStructure, out result, out exception);

                        
                        // A result that holds rebar entries is split by bar specification for the
                        // child bars handled below. The target entry still stores the full result,
                        // rebar entries included, because result itself is not reassigned.
                        if (result.Contains("Арматурный стержень:"))
                        {
                            needRebarReceipt = true;
                            string val = GetStringElementWithRebar(result, out dictRebarABC);

                        }


                        // A non-empty exception string is Base64-encoded into the model's
                        // EstimateStructure, replacing the old value, and is saved with the file
                        // below.
                        if (!string.IsNullOrEmpty(exception))
                        {
                           jsonEsts = Utils.ToBase64(exception);
                            model.EstimateStructure = jsonEsts;
                        }


                        // Double quotes are turned into spaces before the text is stored.
                        result = result.Replace("\"", " ");

                        if (resABC != -1)
                            elJ.estimProperty = result;

                        break;
                    }
                }

                // When the target is missing, nothing is written and idsSelect is empty.
                if (!findElements)
                {
                    MessageBox.Show("В файле проекта элемент не найден. Создайте новый файл проекта для модели");
                    idsSelect = idSelected;
                }
                else
                {
                    // Записать свойства их же гуидов
                    foreach (var elJ in elements)
                    {
                        // The target and every element whose parentIfcGuid is the target are
                        // selected; only those children receive rebar properties.
                        if (elJ.IdIFC == ifcGuidS)
                        {
                            idSelected.Add(elJ.IdPilot);
                        }
                        else if (elJ.parentIfcGuid == ifcGuidS)
                        {
                            idSelected.Add(elJ.IdPilot);
                            if (needRebarReceipt)
                            {

                                string property1 = string.Empty;
                                // Children are matched by nameSpec, which must equal a key built
                                // by GetStringElementWithRebar (marker up to the last '#'). A spec
                                // with no entry keeps its old property.
                                dictRebarABC.TryGetValue(elJ.nameSpec,out property1);
                                if (!string.IsNullOrEmpty(property1))
                                {
                                    property1 = property1.Replace("\"", " ");
                                    elJ.estimProperty = property1;
                                }
                            }
                        }
                    }

                    idsSelect = idSelected;
                    model.elements = elements;
                    // The whole model, including any changed EstimateStructure, is written back
                    // over the project file.
                    var resultJs = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                    Utils.SaveTextToJson(this.path, resultJs);
                }
        }
        /// <summary>
        /// Pulls rebar entries out of a '?'-separated property string. Each segment containing the
        /// rebar marker is removed from the returned string and grouped under a key that runs from
        /// the marker to the segment's last '#'. Example, with M standing for the marker text:
        /// valIn ?a?M12#p1?M12#p2 returns ?a, and the dictionary maps M12 to ?M12#p1?M12#p2. Blank
        /// segments are ignored.
        /// </summary>
        static public string GetStringElementWithRebar(string valIn,out  Dictionary<string, string> dictRebarABC)
        {
           
            List<string> idSelected = new List<string>();
            string guidElement=string.Empty;
            string[] parameters = valIn.Split('?');
            string nameTypeParentOld=string.Empty;
            Dictionary<string,string> dictRebar = new Dictionary<string,string>();

            foreach (var parameter in parameters)
            {
                if (string.IsNullOrEmpty(parameter) || string.IsNullOrWhiteSpace(parameter))
                {
                    continue;

                }
                if (parameter.Contains("Арматурный стержень:"))
                {
                    // Removing '?' together with the segment keeps the remaining text in the same
                    // '?'-separated form.
                    var ind = valIn.IndexOf("?" + parameter);
                    valIn = valIn.Remove(ind, parameter.Length + 1);

                    var indFirstStr = parameter.IndexOf("Арматурный стержень:");
                    // The key stops before the last '#', so what follows it (for example p1 above)
                    // is not part of the key.
                    var indGuidStr = parameter.LastIndexOf('#');

                    var keyS = parameter.Substring(indFirstStr, indGuidStr - indFirstStr);
                    // Remove and then Add rebuilds the entry with the new segment appended,
                    // keeping the segments in their original order.
                    if (dictRebar.ContainsKey(keyS))
                    {
                        var val = string.Empty;
                        var b = dictRebar.TryGetValue(keyS, out val);
                        dictRebar.Remove(keyS);
                        dictRebar.Add(keyS, val + "?" + parameter);
                    }
                    else
                        dictRebar.Add(keyS, "?" + parameter);
                   var v = string.Empty;

                    dictRebar.TryGetValue(keyS, out v);

                }



            }

            dictRebarABC = dictRebar;
            return valIn;

        }



        /// <summary>
        /// Перезаписать полностью свойства в файле проекта
        /// </summary>
        /// <param name="listAbcElem"></param>
        public void ReWritePropertyEstimateFileProject(List<AbcObject> listAbcElem, bool markAssigned)
        {
            // Marks the given elements as assigned in the project file by setting their
            // estimProperty to the @@@ marker, then saves and reports how many were matched. Each
            // AbcObject also receives name and nameType from its entry; the name here is the
            // stored Base64 text, not decoded.
            string property = string.Empty;

            string parametersString = string.Empty;

            string typeName = string.Empty;


            List<ElementJson> elements = new List<ElementJson>();   // список с элементами проекта 


            ModelJson model = GetModelJsonFromFileProject();

            if (model == null)
                return;

            ElementJson elJS = new ElementJson();
            elements = model.elements;
            int countAssign = 0;

            // Проверка имя элемента проекта
            foreach (var abcElem in listAbcElem)
            {


                // Получить свойство 
                foreach (var elJ in elements)
                    {
                        // First entry with the same IFC guid. Elements absent from the file are
                        // skipped and not counted.
                        if (elJ.IdIFC == abcElem.elemIfcGuidS)
                        {
                            typeName = elJ.nameType; // отправить в апи для си/си

                            property = elJ.estimProperty;

                            abcElem.name = elJ.Name;
                            abcElem.nameType = elJ.nameType;

                            if (!string.IsNullOrEmpty(elJ.parameters))
                            {
                                parametersString = elJ.parameters;

                                try
                                {
                                    parametersString = Utils.FromBase64(parametersString);
                                }
                                catch (Exception)
                                {

                                }
                            }


                            // Перезаписать все свойства //
                            string result = string.Empty;
                            JSON json = new JSON();

                            var des = json.GetJson(abcElem, GetDictionaryParameters(parametersString),false, elJ); // parametersString - все параметры

                            // The @@@ marker replaces whatever property the entry had.
                            elJ.estimProperty = "@@@"; // Важная метка назначенных ранее ифк гуид при текущем назначении новых


                            countAssign++;
                            break;
                        }
                    }
                
            }

        

            // Записать свойства в файл
            model.elements = elements;
            var resultJs = Newtonsoft.Json.JsonConvert.SerializeObject(model);

            // Saves to this.path even when nothing matched, rewriting the file with the same
            // content.
            Utils.SaveTextToJson(this.path, resultJs);
            MessageBox.Show("Отмечены как назначенные " + countAssign.ToString() + " элементов");
        }

        /// <summary>
        /// Copies the estimate property of one element to every element of the same IFC type that
        /// passes a user-chosen attribute filter, without saving. The source is redirected as in
        /// ReWritePropertyEstimateFileProject and must already have a property. The filter comes
        /// from DuplicateFilterForm, using settings kept in the user ini. Returns the updated model
        /// as JSON in jsS, IdPilot values in hideElements, IFC guids in listIfcForStruct and the
        /// form's choices; false means no file, no property, or a cancel.
        /// </summary>
        public bool ReWritePropertyCopyFileProject(AbcObject abcElem, out List<string> hideElements, out List<string> listIfcForStruct, out string jsS,out string wStruct, out string wSel)
        {
            string property = string.Empty;

            string typeName = string.Empty;

            string ifcGuidS = abcElem.elemIfcGuidS;

            hideElements = new List<string>(); // список guidов пилот для скрытия

            wStruct = string.Empty;

            List<ElementJson> elements = new List<ElementJson>();   // список с элементами проекта 

            List<ElementJson> elementsForAssign = new List<ElementJson>(); // список с элементами проекта для назначения

            List<ElementJson> elementsOld = new List<ElementJson>(); // список с элементами проекта для назначения
            List<string> idSelectEl = new List<string>(); //список пилот id отмеченных элементов
            List<string> idSelectStruct = new List<string>(); //список пилот id c позицией сметной структуры

            listIfcForStruct = new List<string>(); // список ifc c позицией сметной структуры

            jsS = string.Empty;

            wSel = string.Empty;

            ElementJson elJS = new ElementJson();

            ModelJson model = GetModelJsonFromFileProject();

            if (model == null)
                return false;

            // Проверка имя элемента проекта
            foreach (var elJ in model.elements)
            {
                // elementsOld collects every entry for GetAllParameterFromJson below.
                elementsOld.Add(elJ);

                var parentIfcGuidS = String.Empty;
                if (elJ.IdIFC == abcElem.elemIfcGuidS)
                {
                    if (elJ.nameType.ToLower() == "ifcreinforcingbar")
                    {
                        if (elJ.parentIfcGuid != null)
                        {
                            abcElem = new AbcObject();
                            abcElem.elemIfcGuidS = elJ.parentIfcGuid;

                            ifcGuidS = abcElem.elemIfcGuidS;
                        }
                    }
                    else
                    {
                        // The assembly check sits inside the Find predicate, with the same effect
                        // as in the single-element rewrite: redirect only to an IfcElementAssembly
                        // parent that is present in the file.
                        if (elJ.parentIfcGuidAPI != null && model.elements.Find(x => x.IdIFC == elJ.parentIfcGuidAPI
                                                                                     && elJ.parentNameType != null && elJ.parentNameType.ToLower() == "ifcelementassembly") != null)
                        {
                            abcElem = new AbcObject();
                            abcElem.elemIfcGuidS = elJ.parentIfcGuidAPI;

                            ifcGuidS = abcElem.elemIfcGuidS;
                        }
                    }
                }
            }

            foreach (var elJ in model.elements)
            {
                // Получить свойство 
                if (elJ.IdIFC.Trim() == abcElem.elemIfcGuidS.Trim())
                {
                    // A source without a property has nothing to copy, so the user is told and
                    // false is returned.
                    if (string.IsNullOrEmpty(elJ.estimProperty))
                    {
                        MessageBox.Show("У выбранного элемента нет назначенного сметного свойства");
                        return false;
                    }

                    elJS = elJ;

                    break;
                }
            }

            typeName = elJS.nameType;
            property = elJS.estimProperty;

            var parameters = elJS.parametersList;


            string name = String.Empty;
            if (!String.IsNullOrEmpty(elJS.Name))
                name = Utils.FromBase64(elJS.Name);
            abcElem.name = name;
            abcElem.nameType = elJS.nameType;
            abcElem.layersRebar = elJS.layersRebar;
            abcElem.nameMaterial = elJS.nameMaterial;
            abcElem.parametersEstimate = elJS.estimProperty;
            abcElem.massaTotalRebar = elJS.totalMass;
            abcElem.elemIfcGuidS = elJS.IdIFC;
            abcElem.parentIfcGuidSAPI = elJS.parentIfcGuidAPI;

            var paramets = abcElem.parametersAbc;

            abcElem.GetAllParameterFromJson(elJS.nameType, elementsOld, elJS.parametersList);

            if (String.IsNullOrEmpty(wStruct))
                wStruct = String.Empty;

            var wHide = string.Empty;
            var hideStr = String.Empty;
            var typeAssign = string.Empty;
            // The first out parameter receives the WithSel value, used here as typeAssign; wStruct
            // and wHide receive the WithStructure and WithHide values, each "0" when absent.
            this.GetSettingCopyFromIni(out typeAssign, out wStruct, out wHide);

            // The form shows the source attributes and returns the kept ones as newline-separated
            // lines, or "-1" when cancelled. It also returns updated structure, hide and selection
            // choices.
            var attrs = AbcKbConnector.DuplicateFilterForm(abcElem.attributesString, wStruct, wHide, typeAssign, out wStruct, out hideStr, out wSel);
            if (attrs == "-1")
                return false;

            // передать в реестр полученные параметры настроек
            this.SetSettingCopyToIni(wSel, wStruct, hideStr);

            // разбить полученную строку на атрибуты
            char[] ListParams = { '\n' };
            // The choices have just been written back to the ini, so the next call starts with
            // them. Each kept attribute line becomes a filter that a candidate's parameter text
            // must contain.
            var parameters1 = attrs.Split(ListParams);

            // назначение арматурным стержням
            string propertyAbc = string.Empty;
            bool needRebarRec = false;
            Dictionary<string, string> dictRebarABC=null;
            // A property with rebar entries is split by bar specification so that the child bars
            // of each copy get their own part below.
            if (property.Contains("Арматурный стержень:"))
            {
                needRebarRec = true;
                propertyAbc = GetStringElementWithRebar(property,out dictRebarABC);

            }

            var countEl = 0;
            var strName = string.Empty;

     
            // Перезаписать свойства назначенные элементам выбранного типа, если не найдены параметры - параметрам присвоятся null
            foreach (var elJ in model.elements)
            {
                try
                {
                    bool addOnElement = false;

                    if (string.IsNullOrEmpty(elJ.nameType))
                        continue;
                    // Only entries of the source's IFC type, compared case-insensitively, are
                    // candidates; the source entry itself is among them.
                    if (elJ.nameType.ToLower() != typeName.ToLower())
                        continue;

                    strName = strName + "\n" + elJ.nameType.ToLower();
                    string nameEl = Utils.FromBase64(elJ.Name);
                    string parametersEl = elJ.parameters;
                    try
                    {
                        parametersEl = Utils.FromBase64(parametersEl);
                    }
                    catch (Exception)
                    {

                    }

                    // A name line holding the decoded element name is appended, so a filter line
                    // on the name can match too.
                    var parametersElAdd = parametersEl + String.Format("Имя={0}\n", nameEl);

                    // filter correspondance of the target type
                    foreach (var parameterABC in parameters1)
                    {
                        if (string.IsNullOrEmpty(parameterABC))
                            continue;
                        // This is a plain substring test: every non-empty filter line must occur
                        // somewhere in the candidate's text, otherwise the candidate is skipped.
                        if (!parametersElAdd.Contains(parameterABC))
                        {
                            addOnElement = true;
                            break;
                        }
                    }

                    if (addOnElement) continue;
                    var elementCopy = new ElementJson();
                    elementCopy.parameters = elJ.parameters;
                    elementCopy.parametersList = elJ.parametersList;
                    elementCopy.Name = elJ.Name;
                    elementCopy.nameType = elJ.nameType;
                    elementCopy.IdIFC = elJ.IdIFC;
                    elementCopy.IdPilot = elJ.IdPilot;
                    // Guids in the property are framed by '#', so only the source guid is
                    // rewritten. With ifcGuidS g1 and a copy with guid g7, ...#g1#... becomes
                    // ...#g7#....
                    elementCopy.estimProperty = property.Replace("#"+ifcGuidS+"#", "#" + elementCopy.IdIFC + "#");
                    elementCopy.layersRebar = elJ.layersRebar;
                    elementCopy.parentIfcGuid = elJ.parentIfcGuid;
                    elementCopy.parentIfcGuidAPI = elJ.parentIfcGuidAPI;
                    elementCopy.totalLength = elJ.totalLength;
                    elementCopy.totalMass = elJ.totalMass;
                    elementCopy.nameSpec = elJ.nameSpec;
                    elementCopy.nameMaterial = elJ.nameMaterial;
                    elementCopy.parentNameType = elJ.parentNameType;

                    // Each copy's IFC guid and IdPilot are collected for the structure assignment
                    // and hiding done by the caller.
                    listIfcForStruct.Add(elementCopy.IdIFC); // список ifc для назначения позиции в сметной структуре

                    elementsForAssign.Add(elementCopy);

                    // получить список пилот ид
                    hideElements.Add(elementCopy.IdPilot);
                    countEl++;
                }
                catch (Exception e)
                {
                    // A candidate that throws anywhere in these steps is skipped.
                    continue;
                }
            }

            // оставить в элементах только старые 
            idSelectEl.Clear();
            // Rebuilds elements in the original order. Child bars of copied elements take their
            // spec's rebar entry, copied elements are replaced by their copies, and all others
            // stay as they were.
            foreach (var elJ in model.elements)
            {

                if (needRebarRec)
                {
                    if (elJ.nameType?.ToLower() == "ifcreinforcingbar")
                    {
                        if (listIfcForStruct.Contains(elJ.parentIfcGuid))
                        {
                            var property1=string.Empty;
                            // A bar whose spec has no entry falls through and is kept or replaced
                            // like any other element.
                            dictRebarABC.TryGetValue(elJ.nameSpec, out property1);
                            if (!string.IsNullOrEmpty(property1))
                            {

                                property1 = property1.Replace("\"", " ");


                                elJ.estimProperty = property1;
                                hideElements.Add(elJ.IdPilot);
                                elements.Add(elJ);
                                listIfcForStruct.Add(elJ.IdIFC); // список ifc для назначения позиции в сметной структуре
                                continue;
                            }
                        }
                    }
                }
                
                var findEl = elementsForAssign.Find(x => x.IdIFC == elJ.IdIFC);
                if (findEl != null)
                {
                    elements.Add(findEl);
                }
                else
                    elements.Add(elJ);


            }


            // получен список 
            model.elements = elements;
            // Nothing is saved here; the caller receives the whole updated model as JSON in jsS.
            jsS = Newtonsoft.Json.JsonConvert.SerializeObject(model);

            return true;
        }

        /// <summary>
        /// Метод прочитать модель из файла проекта
        /// </summary>
        public ModelJson GetModelJsonFromFileProject()
        {
            // Прочитать файл проекта
            string json = string.Empty;

            // Reads this.path. A missing file or directory shows a message and returns null. An
            // empty path leaves the text empty, which Newtonsoft.Json deserializes to null, so
            // callers only need to check for null. Other read or parse errors are not caught here.
            try
            {
                if (!string.IsNullOrEmpty(this.path))
                {
                    using (StreamReader sr = new StreamReader(this.path))
                    {
                        json = sr.ReadToEnd();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Не найден файл проекта. Создайте новый или присоедините существующий.");
                return null;
            }
            catch (DirectoryNotFoundException )
            {
                MessageBox.Show("Не найден файл проекта. Создайте новый или присоедините существующий.");
                return null;
            }



            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ModelJson>(json.Trim());

            return result;
        }

        /// <summary>
        /// Метод прочитать все объекты моделей из файла проекта
        /// </summary>
        public ModelJson GetModelJsonFromFileProject(string pathIn)
        {
            // Прочитать файл проекта
            string json = string.Empty;

            // Works like the parameterless overload, but reads the path the caller supplies;
            // OpenWithParameters uses it to read the old file.
            try
            {
                if (!string.IsNullOrEmpty(pathIn))
                {
                    using (StreamReader sr = new StreamReader(pathIn))
                    {
                        json = sr.ReadToEnd();
                    }
                }
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("Не найден файл проекта. Создайте новый или присоедините существующий.");
                return null;
            }
            catch (DirectoryNotFoundException)
            {
                MessageBox.Show("Не найден файл проекта. Создайте новый или присоедините существующий.");
                return null;
            }



            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ModelJson>(json.Trim());

            return result;
        }


        /// <summary>
        /// Метод из строки конфигурации параметров построчно получить список
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDictionaryParameters(string parameters)
        {
            // Turns lines of the form Name=Value into a map. Each line is split at its first '=',
            // so a value may itself contain '='. Lines without '=' or with a blank value are
            // skipped, and the first occurrence of a name wins. Example: lines A=1, B= , A=2,
            // C=x=y give A→1 and C→x=y. Any exception, such as a null input, returns null instead
            // of a map.
            try
            {
                Dictionary<string, string> dicMain = new Dictionary<string, string>();
                string val = string.Empty;
                string nameS = string.Empty;
                string[] parametersArray = parameters.Split('\n');
                foreach (var parameter in parametersArray)
                {
                    if (string.IsNullOrEmpty(parameter))
                    {
                        continue;
                    }

                    var index = parameter.IndexOf('=');
                    if (index != -1)
                    {
                        val = parameter.Substring(index + 1);
                        nameS = parameter.Substring(0, index);

                        if (string.IsNullOrEmpty(val) || string.IsNullOrWhiteSpace(val))
                        {
                            continue;
                        }
                        var pare = new KeyValuePair<string, string>(nameS, val);

                        if (!dicMain.ContainsKey(nameS))
                            dicMain.Add(nameS, val);

                    }
                }

                return dicMain;
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// Метод записать в файл проекта в узел первый свойства элементов
        /// </summary>
        public void AddPropertyToFileProject(IEnumerable<AbcObject> elemsModel,string error,string oldEstimateStructure)
        {
          
            // запись информации для записи в файл проекта - сведения о модели
            var model = new ModelJson();
            // Builds a new ModelJson from scratch, so apart from the passed estimate structure,
            // everything in the file at this.path is replaced.
            model.Name = mv.ToString();
            model.GuidModel = pluginIni.ifcGuidBuilding;
            error = error + " model.GuidModel=" + model.GuidModel + "\n";
            List<ElementJson> listElementsJson = new List<ElementJson>();


            int count = 0;
            foreach (var elem in elemsModel)
            {
                try
                {
                    {
                        // Each element is stamped with this object's modelStorage and mv before
                        // its fields are copied into the JSON entry.
                        elem.modelStorage = modelStorage;
                        elem.mv = mv;


                    ElementJson el = new ElementJson();
                        el.IdIFC = elem.elemIfcGuidS;
                        el.estimProperty = elem.parametersEstimate;
                        el.nameMaterial = elem.nameMaterial;
                        el.layers = elem.layers;
                        el.layersRebar = elem.layersRebar;
                        el.totalLength = elem.lengthRebar.ToString();
                        el.diameter = elem.diameterRebar.ToString();
                        el.parentIfcGuid = elem.parentIfcGuidS;
                        el.parentIfcGuidAPI = elem.parentIfcGuidSAPI;
                        el.nameSpec = elem.nameSpec;
                        el.parametersList = elem.parametersAbc;
                        el.nameType = elem.nameType;
                        el.parentNameType = elem.parentNameType;
                        // IdPilot is the element's ElementId as text; other methods return these
                        // values for selection and hiding.
                        el.IdPilot = elem.elemId.ElementId.ToString();
  
                    // A stored total rebar mass takes precedence; otherwise the numeric massRebar
                    // is written as text.
                    if (!string.IsNullOrEmpty(elem.massaTotalRebar))
                        el.totalMass = elem.massaTotalRebar;
                    else
                           el.totalMass = elem.massRebar.ToString();

                        // The element name and parameter text are stored Base64-encoded; the
                        // readers decode them with Utils.FromBase64.
                        var nameModelElemBase64 = Utils.ToBase64(elem.element.Name);
                        el.Name = nameModelElemBase64;
                        var parameters = String.Empty;
                        if (!string.IsNullOrEmpty(elem.attributesString))
                            parameters = elem.attributesString;
                        el.parameters = Utils.ToBase64(parameters);
                       
                        listElementsJson.Add(el);
                        count++;
                    }
                }
                catch (Exception e)
                {
                    // A failing element is left out of the file. The note goes only into the local
                    // error text, which the caller never sees because the string is passed by
                    // value.
                    error = error + " except=" + elem.name + "\n";
                }
                
            }
            error += "3\n";
            model.elements = listElementsJson;
            // The estimate structure is written exactly as passed, either already encoded or
            // empty.
            model.EstimateStructure = oldEstimateStructure;
            var result = Newtonsoft.Json.JsonConvert.SerializeObject(model);
            error += "4\n";
            // The JSON is trimmed before saving.
            Utils.SaveTextToJson(this.path, result.Trim());
        }

        /// <summary>
        /// Метод замены/добавления свойств файла проекта 
        /// </summary>
        /// <param name="model"> модель с сущетвующим свойствами</param>
        /// <param name="elemsIdModel"> только изменяемые объекты</param>
        public void AddPropertyToFileProject(ModelJson model, IEnumerable<IModelElementId> elemsIdModel,out List<string> elementsJsonDeleted)
        {

            // запись информации для записи в файл проекта - сведения о модели
            string nameModel = String.Empty;
            // Clears estimate properties in the given model and saves it. With null ids, every
            // entry that has a property is replaced by a copy with an empty property. Otherwise
            // only entries whose IFC guid, or parent guid, matches one of the ids are cleared. The
            // IdPilot of each cleared entry is returned in elementsJsonDeleted.
            elementsJsonDeleted = new List<string>();
            string parameters = String.Empty;
           List<ElementJson> listElementsBase = new List<ElementJson>();
           List<ElementJson> listElementsJson = new List<ElementJson>();


            try
            {
                      
                        // listElementsBase is a separate list over the same entries, so
                        // model.elements can change below while this list is walked. A null
                        // model.elements is caught and leaves the list empty.
                        listElementsBase.InsertRange(0,model.elements);
            }
            catch (Exception e)
            {
                
            }

            // если айди не переданы - то удаляем свойства во всех элементах

            if (elemsIdModel == null)
            {
                    foreach (var elJson in listElementsBase)
                    {
                        try
                        {
                            if (!String.IsNullOrEmpty(elJson.estimProperty))
                            {
                                var newElJs = new ElementJson();
                                newElJs.Name = elJson.Name;
                                newElJs.IdPilot = elJson.IdPilot;
                                newElJs.IdIFC = elJson.IdIFC;
                                newElJs.parentIfcGuid = elJson.parentIfcGuid;
                                newElJs.parentIfcGuidAPI = elJson.parentIfcGuidAPI;
                                newElJs.parentNameType = elJson.parentNameType;
                                newElJs.nameType = elJson.nameType;
                                // parameters is String.Empty, so the copy carries an empty
                                // property and every other field unchanged.
                                newElJs.estimProperty = parameters;
                                newElJs.nameMaterial = elJson.nameMaterial;
                                newElJs.parametersList = elJson.parametersList;
                                newElJs.parameters = elJson.parameters;
                                newElJs.layers = elJson.layers;
                                newElJs.layersRebar = elJson.layersRebar;
                                newElJs.nameSpec = elJson.nameSpec;
                                newElJs.totalMass = elJson.totalMass;
                                newElJs.totalLength = elJson.totalLength;
                                newElJs.diameter = elJson.diameter;

                                listElementsJson.Add(newElJs);
                                elementsJsonDeleted.Add(elJson.IdPilot);
                            }
                            else
                                listElementsJson.Add(elJson);
                        }
                        catch (Exception e)
                        {
                            continue;
                        }

                    }

                    // запись свойств со стрингом пустым
                    model.elements = listElementsJson;
                
            }
            else
            {
                // только измененные свойства
                foreach (var modelId in elemsIdModel)
                {
                    // Each id is converted to compressed IFC guid form with
                    // Utils.compressGUID_wstr so it can be compared with IdIFC and parentIfcGuid.
                    var idIfcGuid = Utils.compressGUID_wstr(modelId.ElementId.ToString());
                    ElementJson elJson = new ElementJson();
                    foreach (var elJs in listElementsBase)
                    {
                        // поиск основного элемента -детали
                        if (elJs.IdIFC == idIfcGuid || elJs.parentIfcGuid == idIfcGuid)
                        {
                            // Удалить элемент, если его листов нет, но есть свойство
                            if (!string.IsNullOrEmpty(elJs.estimProperty))
                            {
                                elJson = new ElementJson();
                                elJson.Name = elJs.Name;
                                elJson.IdPilot = elJs.IdPilot;
                                elJson.IdIFC = elJs.IdIFC;
                                elJson.parentIfcGuid = elJs.parentIfcGuid;
                                elJson.parentIfcGuidAPI = elJs.parentIfcGuidAPI;
                                elJson.parentNameType = elJs.parentNameType;
                                elJson.nameType = elJs.nameType;
                                elJson.estimProperty = parameters;
                                elJson.nameMaterial = elJs.nameMaterial;
                                elJson.parametersList = elJs.parametersList;
                                elJson.parameters = elJs.parameters;
                                elJson.layers = elJs.layers;
                                elJson.layersRebar = elJs.layersRebar;
                                elJson.nameSpec = elJs.nameSpec;
                                elJson.totalMass = elJs.totalMass;
                                elJson.totalLength = elJs.totalLength;
                                elJson.diameter = elJs.diameter;
                                // Remove followed by Add moves each cleared entry to the end of
                                // model.elements; the order changes, the set of entries does not.
                                model.elements.Remove(elJs);
                                model.elements.Add(elJson);
                                elementsJsonDeleted.Add(elJs.IdPilot);
                            }
                        }

                    }
                }

            }
            // The model is saved to this.path even when nothing was cleared.
            var result = Newtonsoft.Json.JsonConvert.SerializeObject(model);

            // записать в файл
            Utils.SaveTextToJson(this.path, result);
        }


        /// <summary>
        /// Builds the JSON of a model with one element whose IFC guid, name and property are the
        /// given strings. Create and OpenWithParameters pass empty element values and use the text
        /// only in their log string.
        /// </summary>
        public static string GetJson(string modelName,string modelGuid, string elId, string elName, string estimProperty)
        {
            var model = new ModelJson();
            ElementJson elJ = new ElementJson();
            List<ElementJson> elJs = new List<ElementJson>();
            elJ.IdIFC = elId;
            elJ.Name = elName;
            elJ.estimProperty = estimProperty;
            elJs.Add(elJ);
            model.elements = elJs;
            model.Name = modelName;
            model.GuidModel = modelGuid;
            
            return Newtonsoft.Json.JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// Метод получить из реестра предпочтительные настройки - тип сметных свойств и варбар
        /// </summary>
        /// <param name="wSel"></param>
        /// <param name="wStructure"></param>
        /// <param name="wHide"></param>
        public void GetSettingCopyFromIni(out string wSel,out string wStructure,out string wHide)
        {
            // Reads the copy settings from the Config section of the plugin ini under the user's
            // ApplicationData folder. Each value defaults to "0" when its key or the whole file is
            // missing, and a missing file is reported in a message box. The first out parameter
            // carries WithSel, which the caller treats as the assignment type.
            string path = string.Empty;
            string code = string.Empty;
            // These key names are shared with SetSettingCopyToIni, and both methods must keep them
            // the same.
            string typeAssignStr = "WithSel"; //типа назанчения ПК
            string typeWithStructure = "WithStructure"; // назначение позиций к сметным нормам
            string typeWithHide = "WithHide"; // скрытие всех найденных в проекте
            wSel = "0" ;
            wStructure = "0";
            wHide = "0";

            string section = "Config";
            path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            if (!string.IsNullOrEmpty(path))
            {
                
                path += "\\ABC\\Plugin for Pilot";
                path = path + "\\ABC Plugin PilotBIM.ini";
                if (File.Exists(path))
                {
                    IniFile file =
                        new IniFile(path);
                    if (file.KeyExists(typeAssignStr, section))
                        wSel = file.ReadINI(section, typeAssignStr);
                    if (file.KeyExists(typeWithStructure, section))
                        wStructure = file.ReadINI(section, typeWithStructure);
                    if (file.KeyExists(typeWithHide, section))
                        wHide = file.ReadINI(section, typeWithHide);
                }
                else MessageBox.Show("Не найден файл " + path);
            } 


        }

        /// <summary>
        /// Метод записать в реестр предпочтительные настройки - тип сметных свойств и варбар
        /// </summary>
        /// <param name="inSel"></param>
        /// <param name="inStructure"></param>
        public void SetSettingCopyToIni(string inSel, string inStructure, string inHide)
        {
            // Writes the three copy settings back to the same ini; each key is deleted first if
            // present and then written. Nothing is created when the file is missing; the user gets
            // a message instead.
            string path = string.Empty;
            string code = string.Empty;
            string typeAssignStr = "WithSel"; //типа назанчения ПК
            string typeWithStructure = "WithStructure"; // назначение позиций к сметным нормам
            string typeWithHide = "WithHide"; // скрытие всех найденных в проекте

            string section = "Config";
            path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            if (!string.IsNullOrEmpty(path))
            {

                path += "\\ABC\\Plugin for Pilot";
                path = path + "\\ABC Plugin PilotBIM.ini";
                if (File.Exists(path))
                {
                    IniFile file = new IniFile(path);
                    if (file.KeyExists(typeAssignStr, section))
                        file.DeleteKey(typeAssignStr, section);
                    file.Write(section,typeAssignStr, inSel);
                    if (file.KeyExists(typeWithStructure, section))
                        file.DeleteKey(typeWithStructure, section);
                    file.Write(section, typeWithStructure, inStructure);

                    if (file.KeyExists(typeWithHide, section))
                        file.DeleteKey(typeWithHide, section);
                    file.Write(section, typeWithHide, inHide);

                }
                else MessageBox.Show("Не найден файл " + path);
            }


        }

        /// <summary>
        /// Проверить перенос назначенной позиции к КЭ
        /// </summary>
        /// <param name="listElements"></param>
        /// <param name="elSourceId"></param>
        public void SetElementWithSource(List<string> listElements, string elSourceId)
        {
            // Extends the estimate structure so that positions linked to elSourceId are also
            // linked to each element in listElements, then saves the model. The structure is
            // decoded from Base64 to XML, passed through EstimateStructure.RemoveElement, then
            // through SetElementsToSource, and then re-encoded. Any exception ends the method
            // silently.
            string pathToAbc = string.Empty;
            string estimateStruct = string.Empty;
            string text = string.Empty;
            try
            {
                StringBuilder sb=new StringBuilder();


                // Получить файл проекта
                var model = GetModelJsonFromFileProject();

                if (model == null)
                    return;
               
                estimateStruct = model.EstimateStructure;

                // Without a structure there is nothing to extend, so the user is told.
                if (String.IsNullOrEmpty(estimateStruct))
                {
                    MessageBox.Show("Сметная структура отсутствует");
                    return;
                }

                string xmlStr=string.Empty;
                if (!string.IsNullOrEmpty(estimateStruct))
                    xmlStr = Utils.FromBase64(estimateStruct);

                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver set, LoadXml does not fetch external DTDs or entities that the
                // text refers to.
                xmlDocument.XmlResolver = null;

                xmlDocument.LoadXml(xmlStr);

                XmlDocument xmlNewDocument;

                EstimateStructure.RemoveElement(xmlDocument, listElements,elSourceId,out xmlNewDocument);

                XmlDocument xmlNew;

                // Links are added to the document returned by RemoveElement, not to the original
                // one.
                SetElementsToSource(xmlNewDocument, elSourceId,listElements,out xmlNew);

                using (StringWriter sw = new StringWriter())
                {
                    // An XmlWriter over a StringWriter produces the XML as text; the declaration
                    // names UTF-16 because that is the encoding the StringWriter reports.
                    using (XmlWriter xw = XmlWriter.Create(sw))
                    {
                        xmlNew.WriteTo(xw);
                        xw.Flush();
                        if (sw.GetStringBuilder() != null)
                        {
                            text = sw.GetStringBuilder().ToString();
                        }
                    }
                }

                // The structure is stored back Base64-encoded, like the value it was read from.
                estimateStruct = Utils.ToBase64(text);

               model.EstimateStructure = estimateStruct;

                var result = Newtonsoft.Json.JsonConvert.SerializeObject(model);

                Utils.SaveTextToJson(this.path, result);
                MessageBox.Show("Структура сохранена");
            }
            catch (Exception e)
            {
                
            }





        }

        /// <summary>
        /// Walks the root's children, their Item positions, each position's Links, and each link
        /// Item's Value attribute. For every link value containing idSource, it appends to the same
        /// Links one new Item per other id, with idSource replaced. Example: Value #g1#A, idSource
        /// g1, inputIds g1, g2, g3 adds #g2#A and #g3#A, and g1 itself is skipped. The input
        /// document is edited in place and returned as docXOutput, and the return value is always
        /// true.
        /// </summary>
        static public bool SetElementsToSource(XmlDocument docXIn, string idSource, List<string> inputIds, out XmlDocument docXOutput)
        {
            XmlDocument xDoc = docXIn;
            XmlElement Root = xDoc.DocumentElement;
            XmlNodeList nodeL = Root.SelectNodes("*");

            foreach (XmlNode node in nodeL)
            {
                XmlNodeList itemList = node.SelectNodes("Item");

                foreach (XmlNode item in itemList) // позиции
                {
                    XmlNodeList linksList = item.SelectNodes("Links");

                    foreach (XmlNode linksI in linksList) // 
                    {
                        XmlNodeList linksItList = linksI.SelectNodes("Item");

                        foreach (XmlNode linksIt in linksItList) // 
                        {
                            var valueEl = linksIt.SelectSingleNode("@Value").Value;

                            // Contains is a substring test, so any value that holds idSource
                            // anywhere inside it matches.
                            if (valueEl.Contains(idSource))
                            {
                                
                                foreach (var idEl in inputIds)
                                {

                                    if (idEl == idSource)
                                        continue;
                                    var newIt = docXIn.CreateElement("Item");
                                    XmlAttribute attrItem = docXIn.CreateAttribute("Value");
                                    
                                    var newValue=valueEl.Replace(idSource, idEl);

                                    attrItem.Value =  newValue;

                                    newIt.Attributes.Append(attrItem);
                                    XmlNode links = linksI.AppendChild(newIt);
                                }

                            }

                        }
                    }



                }


            }

            docXOutput = xDoc;

            return true;
        }


    }
}
