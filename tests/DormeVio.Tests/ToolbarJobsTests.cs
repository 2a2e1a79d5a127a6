using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Themes;
using DormeVio;
using Newtonsoft.Json.Linq;
using PilotHost;
using PilotStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DormeVio.Tests
{
    /// <summary>
    /// The plug-in as the example host runs it: composed with MEF, a model opened in a tab, the
    /// toolbar's buttons clicked, the dialogs answered.
    /// </summary>
    public class Viewer
    {
        /// <summary>
        /// This is the folder of the test binaries: the plug-in, the connector, the sample models
        /// and the settings template are all read from here.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// dlopen is the Linux dynamic loader, so this class runs only on a host that has
        /// libdl.so.2.
        /// </summary>
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string path, int flags);

        static Viewer()
        {
            // The plug-in's settings path drops the leading '/' (CodeBase.Substring(8)), so the
            // host runs from the root; the connector is loaded from beside the plug-in.
            Directory.SetCurrentDirectory("/");
            // Flag 2 is RTLD_NOW. The returned handle is not checked, so a failed load does not
            // stop the class from starting.
            dlopen(Path.Combine(Bin, "abc_library_connector.dll"), 2);
        }

        public readonly Host Host;
        /// <summary>
        /// This is the tab of the model opened by the constructor; Click and the element helpers
        /// all act on it.
        /// </summary>
        public readonly ModelTab Tab;
        /// <summary>One answerer for the whole run, as the host has one.</summary>
        public static readonly Dialogs Dialogs = new Dialogs();
        /// <summary>
        /// Each Viewer gets a fresh folder for its project and settings copy, so tests never read
        /// each other's files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public Viewer(string model = "sample-model.json", ThemeNames theme = ThemeNames.Light, bool project = true)
        {
            Directory.CreateDirectory(Dir);
            // Dialogs is static, so answers left from an earlier Viewer would otherwise be taken
            // by this one's dialogs.
            Dialogs.Answers.Clear();
            // Pointed at Dir so that anything written through this variable lands in the test's
            // own folder.
            Environment.SetEnvironmentVariable("CONNECTOR_SAVE_DIR", Dir);
            // The copy settings the plug-in reads from %APPDATA%\ABC\Plugin for Pilot.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Dir);
            Directory.CreateDirectory(Path.Combine(Dir, "ABC", "Plugin for Pilot"));
            // The template is copied, so jobs that write flags back, such as WithSel and
            // WithStructure in the duplicate test, change only this copy.
            File.Copy(Path.Combine(Bin, "ABC Plugin PilotBIM.ini"), Path.Combine(Dir, "ABC", "Plugin for Pilot", "ABC Plugin PilotBIM.ini"));
            // configABC_Project.ini beside the binaries lists project files under [FileProjects]
            // and is shared by every Viewer. Deleting it gives each new Viewer an empty list.
            File.Delete(Path.Combine(Bin, "configABC_Project.ini"));
            Host = new Host(theme);
            Host.LoadPlugins(Path.Combine(Bin, "DormeVio.dll"));
            Tab = Host.OpenModel(Path.Combine(Bin, model));
            // Answering the path dialog with Dir and then pressing Создать gives the project at
            // ProjectPath. Passing project: false leaves the model unprepared for the tests that
            // need that state.
            if (project)
            {
                Click("Настройки/Изменить путь к сметной системе АВС", Dir);
                Click("Настройки/Создать");
            }
        }

        /// <summary>
        /// This takes the first element with that name and throws when there is none, so a test
        /// that names a missing element fails here.
        /// </summary>
        public IModelElementId Id(string name) => Tab.Viewer.Model.Elements.First(e => e.Name == name).Id;

        public void Select(params string[] names) => Tab.Viewer.Select(names.Select(Id));

        /// <summary>
        /// The names are sorted so that assertions do not depend on the viewer's order. An id that
        /// is not in the model throws.
        /// </summary>
        public List<string> Names(IEnumerable<IModelElementId> ids) =>
            ids.Select(id => Tab.Viewer.Model.Elements.First(e => e.Id.Equals(id)).Name).OrderBy(n => n).ToList();

        public List<string> Selected => Names(Tab.Viewer.GetSelection());
        public List<string> Hidden => Names(Tab.Viewer.Hidden);

        /// <summary>Clicks "Menu/Button" with the dialog answers given; returns the dialogs shown.</summary>
        public List<string> Click(string command, params string[] answers)
        {
            // Answers are queued before the click and taken in order by the dialogs the job opens.
            // Answers that are not used stay queued for the next Click.
            foreach (var a in answers) Dialogs.Answers.Enqueue(a);
            // The count before the click marks where this click's dialogs begin in the shared
            // Shown list.
            int shown = Dialogs.Shown.Count;
            // Only the first two parts are used: "Настройки/Создать" gives the menu Настройки and
            // the button Создать. A command without "/" throws IndexOutOfRangeException.
            var parts = command.Split('/');
            Host.Click(Tab, parts[0], parts[1]);
            return Dialogs.Shown.Skip(shown).ToList();
        }

        public string ProjectPath => Path.Combine(Dir, "estimate.json");
        /// <summary>
        /// The file is parsed afresh on each access, so it reflects the last job's writes. An empty
        /// or missing file throws.
        /// </summary>
        public JObject Project => JObject.Parse(File.ReadAllText(ProjectPath));

        /// <summary>
        /// This gives null when the element has no estimProperty key, as the Плита 1 check relies
        /// on, and "" after a delete.
        /// </summary>
        public string Property(string name) => (string)Element(Project, name)["estimProperty"];

        /// <summary>
        /// EstimateStructure is kept as base64, and a missing key is decoded as empty text.
        /// </summary>
        public string Structure => Utils.FromBase64((string)Project["EstimateStructure"] ?? "");

        /// <summary>Changes the project file as a user's earlier work or an older file left it.</summary>
        public void EditProject(Action<JObject> change)
        {
            var project = Project;
            change(project);
            File.WriteAllText(ProjectPath, project.ToString());
        }

        /// <summary>
        /// Names are base64 in the project file, so each one is decoded before it is compared. The
        /// call throws when no element matches.
        /// </summary>
        public static JToken Element(JObject project, string name) =>
            project["elements"].First(e => Utils.FromBase64((string)e["Name"]) == name);

        /// <summary>A copy of a model file with a change made to it.</summary>
        public static string ModelWith(string model, Action<JObject> change)
        {
            var json = JObject.Parse(File.ReadAllText(Path.Combine(Bin, model)));
            change(json);
            // The copy goes to a new temp file, so the shared sample model stays unchanged for
            // other tests.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, json.ToString());
            return path;
        }

        /// <summary>
        /// Model files group elements under Parts, and the first element with the name across all
        /// parts is returned.
        /// </summary>
        public static JToken ModelElement(JObject model, string name) =>
            model["Parts"].SelectMany(p => p["Elements"]).First(e => (string)e["Name"] == name);
    }

    /// <summary>
    /// Each test builds its own Viewer, or two, so its project, settings and dialog answers start
    /// fresh.
    /// </summary>
    public class ToolbarJobsTests
    {
        [Fact]
        public void ToolbarShowsSixMenusAndTheDarkIconsWithADarkTheme()
        {
            var light = new Viewer(project: false);
            var menus = light.Tab.Toolbar.Items.OfType<ToolbarMenuItem>().ToList();
            Assert.Equal(new[] { "Настройки", "Сметное свойство", "Сметная структура", "Скрыть", "Показать элементы", "Поиск" }, menus.Select(m => m.Title));
            // Only direct ToolbarButtonItem children of the six menus are counted.
            Assert.Equal(25, menus.Sum(m => m.Items.OfType<ToolbarButtonItem>().Count()));
            var dark = new Viewer(theme: ThemeNames.Dark, project: false);
            // The icon bytes are read as UTF-8 text and must contain "fill", and they must differ
            // from the light theme's icon for the same menu.
            var darkIcon = dark.Tab.Toolbar.Items.OfType<ToolbarMenuItem>().First(m => m.Title == "Поиск").Icon;
            Assert.NotEqual(menus.First(m => m.Title == "Поиск").Icon, darkIcon);
            Assert.Contains("fill", System.Text.Encoding.UTF8.GetString(darkIcon));
        }

        [Fact]
        public void ClosingTheModelDisablesTheStoredMenuAndLoadingEnablesIt()
        {
            var v = new Viewer(project: false);
            var menu = v.Tab.Toolbar.Items.OfType<ToolbarMenuItem>().First(m => m.Title == "Сметное свойство");
            // A menu fetched before closing is disabled by the close. After the tab is closed, a
            // newly opened model gets a toolbar whose menus are all enabled.
            v.Host.CloseModel(v.Tab);
            Assert.False(menu.IsEnabled);
            v.Host.CloseTab(v.Tab);
            var again = v.Host.OpenModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "second-model.json"));
            Assert.True(again.Toolbar.Items.OfType<ToolbarMenuItem>().All(m => m.IsEnabled));
        }

        [Fact]
        public void CreateWritesTheProjectAndTheIniAndVersionShowsThem()
        {
            var v = new Viewer();
            // All 11 elements of sample-model.json are written to the project.
            Assert.Equal(11, v.Project["elements"].Count());
            var ini = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configABC_Project.ini"));
            Assert.Contains("[FileProjects]", ini);
            Assert.Contains(v.ProjectPath, ini);
            var shown = v.Click("Настройки/Версия плагина");
            Assert.Contains("Путь к сметной системе АВС: " + v.Dir, shown[0]);
            Assert.Contains("Путь к файлу проекта: " + v.ProjectPath, shown[0]);
            // A boolean property is kept, as a number.
            Assert.Contains(Viewer.Element(v.Project, "Стена 1")["parametersList"], p => (string)p["name"] == "IsExternal" && Utils.FromBase64((string)p["value"]) == "1");
        }

        [Fact]
        public void CreateKeepsAnElementWithoutParentAndForgetsAProjectInAFolderThatIsGone()
        {
            // Колонна 1 loses its parent yet is still among the 11 elements written.
            var v = new Viewer(Viewer.ModelWith("sample-model.json", m => Viewer.ModelElement(m, "Колонна 1")["Parent"] = null));
            Assert.Equal(11, v.Project["elements"].Count());
            var ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configABC_Project.ini");
            // The ini now names a project in a missing folder, and the project file is deleted
            // too. Создать must then write a new file at ProjectPath and put that path back into
            // the ini.
            File.WriteAllText(ini, File.ReadAllText(ini).Replace(v.ProjectPath, Path.Combine(v.Dir, "gone", "estimate.json")));
            File.Delete(v.ProjectPath);
            v.Click("Настройки/Создать");
            Assert.True(File.Exists(v.ProjectPath));
            Assert.Contains(v.ProjectPath, File.ReadAllText(ini));
        }

        [Fact]
        public void CreateWithoutBuildingOrSiteIsRefused()
        {
            var model = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
            // Replacing every IfcSite by IfcSpace leaves the model without a site, so the first
            // dialog must name the missing levels.
            File.WriteAllText(model, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "second-model.json")).Replace("IfcSite", "IfcSpace"));
            var v = new Viewer(model, project: false);
            Assert.Contains("отсутсвуют уровни IfcBuilding и IfcSite", v.Click("Настройки/Создать")[0]);
        }

        [Fact]
        public void OpenWithParametersRelinksTheModelToTheChosenFile()
        {
            var v = new Viewer();
            var other = Path.Combine(v.Dir, "other.json");
            // An empty file stands for the chosen project. "Yes" answers the first dialog and the
            // file's path answers the next.
            File.WriteAllText(other, "");
            v.Click("Настройки/Присоединить к модели", "Yes", other);
            Assert.True(File.Exists(other));
            Assert.Contains(other, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "configABC_Project.ini")));
        }

        [Fact]
        public void UserParamsPathIsKeptAndCanalFollowsThroughToTheBrowser()
        {
            var v = new Viewer();
            var file = Path.Combine(v.Dir, "UserParams.txt");
            // The file holds "Марка", and the name comes back in lower case, read through the path
            // chosen in the dialog.
            File.WriteAllText(file, "Марка\n");
            v.Click("Настройки/Изменить путь к файлу пользовательских параметров", file);
            Assert.Equal(new[] { "марка" }, new PathToDllConnector().GetUserParameterFromFile());
            // The Канал АВС job is expected to throw in this host. The exception must reach Click
            // rather than be caught by the plug-in.
            Assert.ThrowsAny<Exception>(() => v.Click("Настройки/Канал АВС"));
        }

        [Fact]
        public void AssignStoresTheKnowledgeBaseEntryAndSplitsRebarSegmentsToTheBars()
        {
            var v = new Viewer();
            // With nothing selected, the job refuses with a dialog and assigns nothing.
            Assert.Contains("Необходимо выбрать один элемент", v.Click("Сметное свойство/Назначить сметное свойство")[0]);
            v.Select("Балка 1");
            v.Click("Сметное свойство/Назначить сметное свойство");
            // The beam keeps its volume entry. The rebar piece goes to the bar element, ending
            // with the bar's spec, and both elements end up selected.
            Assert.StartsWith("?ФЕР06-01-001-22*RVT_Объем'", v.Property("Балка 1"));
            Assert.StartsWith("?ФЕР06-01-015-01", v.Property("Арматурный стержень:Ø12"));
            Assert.EndsWith("Арматурный стержень:Ø12 A400#", v.Property("Арматурный стержень:Ø12"));
            Assert.Equal(new[] { "Арматурный стержень:Ø12", "Балка 1" }, v.Selected);
        }

        [Fact]
        public void DuplicateCopiesThePropertyToTheSameTypeAndWritesTheFlagsBack()
        {
            var v = new Viewer();
            v.Select("Стена 1");
            v.Click("Сметное свойство/Назначить сметное свойство");
            var project = File.ReadAllText(v.ProjectPath);
            // With "No", the last dialog still reports two copies, yet the project file stays byte
            // for byte the same.
            Assert.Contains("продублировано на 2", v.Click("Сметное свойство/Дублировать сметное свойство", "No").Last());
            Assert.Equal(project, File.ReadAllText(v.ProjectPath));
            // Run again with no queued answer, the property reaches Стена 3 but not Плита 1, and
            // the settings copy gets both flags set to 0.
            v.Click("Сметное свойство/Дублировать сметное свойство");
            Assert.Equal(v.Property("Стена 1"), v.Property("Стена 3"));
            Assert.Null(v.Property("Плита 1"));
            var ini = File.ReadAllText(Path.Combine(v.Dir, "ABC", "Plugin for Pilot", "ABC Plugin PilotBIM.ini"));
            Assert.Contains("WithSel=0", ini);
            Assert.Contains("WithStructure=0", ini);
        }

        [Fact]
        public void DuplicateFromABarCopiesItsHostsPropertyWithTheTargetsGuid()
        {
            // Made an IfcBeam, Колонна 1 shares the type of Балка 1 and becomes a duplicate
            // target.
            var v = new Viewer(Viewer.ModelWith("sample-model.json", m => Viewer.ModelElement(m, "Колонна 1")["Type"] = "IfcBeam"));
            string beam = Utils.compressGUID_wstr(v.Id("Балка 1").ElementId.ToString());
            string column = Utils.compressGUID_wstr(v.Id("Колонна 1").ElementId.ToString());
            v.EditProject(p =>
            {
                // The beam's property embeds the beam's own compressed guid between '#' signs,
                // followed by the rebar piece.
                Viewer.Element(p, "Балка 1")["estimProperty"] = "?ФЕР06-01-001-22*RVT_Объем'#" + beam + "#?ФЕР06-01-015-01*Арматурный стержень:Ø12 A400#";
                // An element of an older file without a type.
                Viewer.Element(p, "Плита 1")["nameType"] = null;
            });
            v.Select("Арматурный стержень:Ø12");
            v.Click("Сметное свойство/Дублировать сметное свойство");
            // Starting from the bar, the host's property reaches the column with the column's guid
            // in it, while the beam keeps its own guid.
            Assert.Contains("#" + column + "#", v.Property("Колонна 1"));
            Assert.Contains("#" + beam + "#", v.Property("Балка 1"));
        }

        [Fact]
        public void DeleteViewAndMarkAssigned()
        {
            var v = new Viewer();
            v.Select("Колонна 1");
            v.Click("Сметное свойство/Назначить сметное свойство");
            Assert.Contains("RVT_Объем", v.Click("Сметное свойство/Посмотреть сметное свойство")[0]);
            // Answering "Yes" deletes the property, which leaves an empty string rather than
            // removing the key.
            v.Click("Сметное свойство/Удалить сметное свойство", "Yes");
            Assert.Equal("", v.Property("Колонна 1"));
            v.Select("Плита 1", "Плита 2");
            Assert.Contains("Отмечены как назначенные 2", v.Click("Сметное свойство/Отметить как назначенные")[0]);
            // Marking stores the "@@@" marker as the element's property.
            Assert.Equal("@@@", v.Property("Плита 2"));
        }

        [Fact]
        public void ExportWritesTheRecomposerFileAndHidesTheExported()
        {
            var v = new Viewer();
            v.Select("Стена 1");
            v.Click("Сметное свойство/Назначить сметное свойство");
            // With nothing selected, the export still writes Стена 1, the only element with a
            // property, and then hides it.
            v.Tab.Viewer.ClearSelection();
            v.Click("Сметное свойство/Экспорт в АВС-Рекомпозитор");
            var xml = new XmlDocument();
            xml.Load(Path.Combine(v.Dir, "estimate.rcfp"));
            var item = (XmlElement)xml.SelectSingleNode("//Item");
            // Aliases keeps the parameter name, while Code has RVT_Объем replaced by the element's
            // value 4.5.
            Assert.Equal("?ФЕР08-02-001-01*RVT_Объем'", item.GetAttribute("Aliases"));
            Assert.Equal("?ФЕР08-02-001-01*4.5'", item.GetAttribute("Code"));
            Assert.Equal(new[] { "Стена 1" }, v.Hidden);
            v.Click("Показать элементы/Отобразить скрытые АВС");
            Assert.Empty(v.Hidden);

            // A piece naming a parameter the element lacks is reported and left out.
            v.EditProject(p => Viewer.Element(p, "Стена 1")["estimProperty"] += "?ФЕР08-02-002-01*RVT_Нет'");
            // The extra piece names RVT_Нет, which the wall lacks, so a dialog reports it and the
            // file still holds a single Item.
            Assert.Contains(v.Click("Сметное свойство/Экспорт в АВС-Рекомпозитор"), d => d.Contains("Отсутствует параметр: Нет"));
            xml.Load(Path.Combine(v.Dir, "estimate.rcfp"));
            Assert.Equal(1, xml.SelectNodes("//Item").Count);
        }

        [Fact]
        public void StructureJobsLinkShowUnlinkAndClear()
        {
            var v = new Viewer();
            Assert.Contains("Необходимо выбрать элементы", v.Click("Сметная структура/Назначить раздел")[0]);
            v.Select("Стена 1", "Плита 1");
            v.Click("Сметная структура/Назначить раздел");
            string wall = Utils.compressGUID_wstr(v.Id("Стена 1").ElementId.ToString());
            // The structure refers to elements by compressed guid in Value attributes.
            Assert.Contains("Value=\"" + wall + "\"", v.Structure);
            v.Select("Стена 1");
            v.Click("Сметная структура/Удалить элемент из структуры");
            Assert.DoesNotContain(wall, v.Structure);
            v.Click("Сметная структура/Показать структуру");
            Assert.Contains("Раздел 1", v.Structure);
            // After "Yes", no Value link is left in the structure.
            v.Click("Сметная структура/Очистить сметную структуру", "Yes");
            Assert.DoesNotContain("Value=", v.Structure);
        }

        [Fact]
        public void AMalformedStoredStructureIsReportedByTheStructureJobsAndTheExport()
        {
            var v = new Viewer();
            v.Select("Стена 1");
            v.Click("Сметное свойство/Назначить сметное свойство");
            // The stored structure is an unclosed XML fragment. Each job must show a dialog
            // mentioning EstimateInformation.
            v.EditProject(p => p["EstimateStructure"] = Utils.ToBase64("<Root><EstimateInformation>"));
            foreach (var job in new[] { "Сметная структура/Назначить раздел", "Сметная структура/Удалить элемент из структуры", "Сметная структура/Очистить сметную структуру", "Сметное свойство/Экспорт в АВС-Рекомпозитор" })
                Assert.Contains(v.Click(job), d => d.Contains("EstimateInformation"));
        }

        [Fact]
        public void HideCommandsAndShowAbcRestoreExactlyWhatTheyHid()
        {
            var v = new Viewer();
            v.Select("Стена 1", "Плита 1");
            v.Click("Сметная структура/Назначить раздел");
            v.Select("Колонна 1");
            v.Click("Сметное свойство/Назначить сметное свойство");
            // Only Колонна 1 has a property, so only it is hidden. The section members Стена 1 and
            // Плита 1 are hidden by Скрыть отнесенные.
            v.Click("Скрыть/Скрыть со сметным свойством");
            Assert.Equal(new[] { "Колонна 1" }, v.Hidden);
            v.Click("Показать элементы/Отобразить скрытые АВС");
            v.Click("Скрыть/Скрыть отнесенные");
            Assert.Equal(new[] { "Плита 1", "Стена 1" }, v.Hidden);
            v.Click("Показать элементы/Отобразить скрытые");
            v.Select("Балка 1");
            v.Click("Скрыть/Скрыть выделенные");
            Assert.Equal(new[] { "Балка 1" }, v.Hidden);
            // Отобразить скрытые АВС also brings back an element hidden by Скрыть выделенные.
            v.Click("Показать элементы/Отобразить скрытые АВС");
            Assert.Empty(v.Hidden);
        }

        [Fact]
        public void IsolateSelectedAndIsolateEstimated()
        {
            var v = new Viewer();
            v.Select("Колонна 1");
            v.Click("Показать элементы/Изолировать выделенные");
            // Isolating the selection leaves only Колонна 1 visible.
            Assert.Equal(new[] { "Колонна 1" }, v.Names(v.Tab.Viewer.GetVisibleElements()));
            v.Click("Показать элементы/Отобразить скрытые");
            v.Click("Сметное свойство/Назначить сметное свойство");
            v.Click("Показать элементы/Изолировать назначенные");
            Assert.Equal(new[] { "Колонна 1" }, v.Names(v.Tab.Viewer.Isolated));
            // An unreadable project file isolates nothing.
            File.WriteAllText(v.ProjectPath, "");
            v.Click("Показать элементы/Отобразить скрытые");
            v.Click("Показать элементы/Изолировать назначенные");
            Assert.Null(v.Tab.Viewer.Isolated);
        }

        [Fact]
        public void FindIfcGuidSelectsTheEnteredElementsAndReportsNoMatch()
        {
            var v = new Viewer();
            string slab = Utils.compressGUID_wstr(v.Id("Плита 2").ElementId.ToString());
            // The entry is padded with a space and ends with ';', so the search must trim and
            // split what is typed.
            v.Click("Поиск/Поиск по IFCGuid", " " + slab + " ;");
            Assert.Equal(new[] { "Плита 2" }, v.Selected);
            // An entry that matches no element gives a dialog saying that nothing was found.
            Assert.Contains(v.Click("Поиск/Поиск по IFCGuid", "нет"), d => d.Contains("Элементы не найдены"));
        }
    }
}
