/*
 * Tests the import/export commands of the add-in on JSON-built models: exports to the recomposer
 * file, the per-type property file, the cost import and clearing, and the texts the exports are
 * built from. A fresh temp folder is created per test and named in CONNECTOR_SAVE_DIR, and the
 * exports write estimate.rcfr there, which `SavedXml` loads. Expected values are Revit's internal
 * feet converted to metres. For example, 36.3 ft³ × 0.0283168 gives 1.028 m³, and 172.2 ft² ×
 * 0.09290304 gives 15.998 m².
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLMEREN.Tests
{
    /// <summary>«Импорт/Экспорт»: the export to the recomposer, the exchange of estimate properties and the cost import.</summary>
    public class ExportJobsTests
    {
        /// <summary>
        /// The cost parameter written by the cost commands, read back by its GUID.
        /// </summary>
        static readonly Guid CostGuid = Guid.Parse("be5a7083-0811-40b2-a346-8e3ddb9aa2aa");
        /// <summary>
        /// xUnit makes one instance per test, so each test gets its own folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ExportJobsTests()
        {
            Directory.CreateDirectory(dir);
            // The variable is process-wide; this works only because the assembly disables test
            // parallelization.
            Environment.SetEnvironmentVariable("CONNECTOR_SAVE_DIR", dir);
        }

        string Saved => Path.Combine(dir, "estimate.rcfr");

        /// <summary>A wall 101 with a window and a door: its volume, net and (without the inserts) gross.</summary>
        static JObject WallWithOpenings()
        {
            // Value is the net figure, and Gross is the one measured without the window 102 and
            // door 103.
            var model = Cad.Building;
            var wall = ((JArray)model["Elements"]).Single(e => (long)e["Id"] == 101);
            wall["Parameters"] = JObject.FromObject(new
            {
                Объем = new { Value = 36.3, Spec = "volume", Builtin = "HOST_VOLUME_COMPUTED", Gross = 43.05 },
                Площадь = new { Value = 145.3, Spec = "area", Builtin = "HOST_AREA_COMPUTED", Gross = 172.2 },
            });
            return model;
        }

        /// <summary>
        /// Gives null when no item with that ID has a Code.
        /// </summary>
        static string Code(XmlDocument xml, long id) => xml.SelectSingleNode($"//Item[@ID='{id}']/@Code")?.Value;

        XmlDocument SavedXml()
        {
            var xml = new XmlDocument();
            xml.Load(Saved);
            return xml;
        }

        [Fact]
        public void ExportWithProperty_FillsTheCodesFromTheParameters()
        {
            var cad = new Cad(WallWithOpenings());
            // The RVT_Объем token is filled with the wall's volume, 36.3 ft³ → 1.028 m³.
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем'", 101);
            cad.Select(101);
            TaskDialog.Answers.Enqueue("Yes");
            Assert.Equal(Result.Succeeded, cad.Run("ExportAlias"));
            Assert.Equal("?ФЕР08-02-001-01*1.028'", Code(SavedXml(), 101));

            // An element none of whose codes can be filled is reported, and not hidden as exported.
            cad.Assign("?ФЕР06-01-001-16*RVT_Нет'", 107);
            cad.Select(101, 107);
            TaskDialog.Answers.Enqueue("Yes+");
            cad.Run(out var windows, "ExportAlias", "No");
            Assert.Contains(windows, w => w.Contains("Не удалось выгрузить некоторые элементы"));
            // Only 101 ends up hidden as exported; the unfilled 107 stays visible.
            Assert.Equal(new long[] { 101 }, cad.Hidden);
        }

        [Fact]
        public void ExportWithProperty_GrossIsMeasuredWithoutTheInsertsAndRolledBack_NothingToExportIsSaid()
        {
            var model = WallWithOpenings();
            // An in-place wall: a family instance of the wall category.
            ((JArray)model["Elements"]).Add(Cad.Element(140, "FamilyInstance", "OST_Walls", "Стена на месте", new { Parameters = new
            {
                Объем = new { Value = 10.0, Spec = "volume", Builtin = "HOST_VOLUME_COMPUTED" },
                Площадь = new { Value = 40.0, Spec = "area", Builtin = "HOST_AREA_COMPUTED" },
            } }));
            var cad = new Cad(model);
            // Both the wall 101 and the in-place wall 140 get a gross-volume code and a
            // formwork-area code.
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем брутто'?ФЕР06-01-001-09*RVT_Площадь конструкций опалубки'", 101, 140);
            cad.Select(101, 140);
            TaskDialog.Answers.Enqueue("Yes");
            Assert.Equal(Result.Succeeded, cad.Run("ExportAlias"));
            // Codes keep the order of the property. Gross volume: 43.05 ft³ × 0.0283168 = 1.21904
            // m³. Formwork: 172.2 × 0.09290304 × 2 = 31.995807 m².
            var codes = SavedXml().SelectNodes("//Item[@ID='101']/@Code").Cast<XmlNode>().Select(n => n.Value).ToList();
            // Formwork: both faces of the gross area, 172.2 ft².
            Assert.Equal(new[] { "?ФЕР08-02-001-01*1.21904'", "?ФЕР06-01-001-09*31.995807'" }, codes);
            // A family instance of the wall category is exported as a wall.
            Assert.NotNull(Code(SavedXml(), 140));
            // After measuring gross, the window still exists and the wall's net volume is back at
            // 36.3, so the removal of the inserts was rolled back.
            Assert.NotNull(cad[102]);
            Assert.Equal(36.3, cad[101].get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED).AsDouble());

            // The unchanged building has no estimate properties, so the export reports that there
            // is nothing to export in its only window.
            var empty = new Cad();
            empty.Select(101);
            Assert.Equal(Result.Succeeded, empty.Run(out var windows, "ExportAlias"));
            Assert.Contains("Нет видимых элементов", windows.Single());
        }

        [Fact]
        public void ExportWithoutProperty_ListsEveryElementWithItsParameters()
        {
            var cad = new Cad(WallWithOpenings());
            Assert.Equal(Result.Succeeded, cad.Run("LoadAllElementsParametersXML_All"));
            // This export names the attribute Id, while the export with properties writes ID.
            var item = SavedXml().SelectSingleNode("//Item[@Id='101']/@Parameters").Value;
            Assert.Contains("Объем=1.028", item);
        }

        [Fact]
        public void PropertiesFile_CarriesThemByTypeToAnotherModel_AnotherFileIsRefused()
        {
            string file = Path.Combine(dir, "types.json");
            var cad = new Cad();
            // With no window answer given, the command is cancelled and writes nothing.
            Assert.Equal(Result.Cancelled, cad.Run("WriteTypesFile"));
            cad.Assign("?ФЕР08-02-001-01*RVT_Объем'", 101);
            Assert.Equal(Result.Succeeded, cad.Run("WriteTypesFile", file));

            var other = new Cad();
            // Properties are matched by type: 105 shares wall type 30 with 101 and receives the
            // same property, while floor 107 gets none.
            Assert.Equal(Result.Succeeded, other.Run("SetSOLMERENFromFile", file));
            Assert.Equal("?ФЕР08-02-001-01*RVT_Объем'", other.Property(101));
            Assert.Equal("?ФЕР08-02-001-01*RVT_Объем'", other.Property(105));
            Assert.Equal("", other.Property(107));
            // A tab-separated id and number is refused as a property file, and the reason is shown
            // in the last window.
            File.WriteAllText(file, "101\t5");
            Assert.Equal(Result.Failed, other.Run(out var windows, "SetSOLMERENFromFile", file));
            Assert.Contains("не содержит сметных свойств", windows.Last());
        }

        [Fact]
        public void Cost_SetFromTheFile_ClearedOnTheSelectionOrEverywhere()
        {
            string file = Path.Combine(dir, "cost.txt");
            // Both the tab and ';' separators are accepted, and a decimal comma is read as a
            // point, so "980,25" becomes 980.25.
            File.WriteAllText(file, "101\t1250.5\n107;980,25\n");
            var cad = new Cad();
            Assert.Equal(Result.Succeeded, cad.Run("CostExecute", file));
            Assert.Equal(1250.5, cad[101].get_Parameter(CostGuid).AsDouble());
            Assert.Equal(980.25, cad[107].get_Parameter(CostGuid).AsDouble());

            cad.Select(101);
            // With a selection, only the selected element's cost is reset.
            Assert.Equal(Result.Succeeded, cad.Run("CostClearExecute"));
            Assert.Equal(0, cad[101].get_Parameter(CostGuid).AsDouble());
            Assert.Equal(980.25, cad[107].get_Parameter(CostGuid).AsDouble());
            // With the selection cleared, the command clears every element once the confirmation
            // is answered "Yes".
            cad.Select();
            TaskDialog.Answers.Enqueue("Yes");
            cad.Run("CostClearExecute");
            Assert.Equal(0, cad[107].get_Parameter(CostGuid).AsDouble());

            // XML content is refused as a cost file.
            File.WriteAllText(file, "<Root/>");
            Assert.Equal(Result.Failed, cad.Run(out var windows, "CostExecute", file));
            Assert.Contains("не является файлом сметной стоимости", windows.Last());
        }

        [Fact]
        public void WorkCodes_ALayerOfAStackedWallsMemberIsMeasuredOnTheMember()
        {
            var model = Cad.Building;
            var elements = (JArray)model["Elements"];
            // 0.8202 ft ≈ 0.25 m, the only layer of wall type 30, so members 105 and 1106 have it
            // too.
            elements.Single(e => (long)e["Id"] == 30)["Layers"] = JArray.FromObject(new[] { new { Material = 20, Width = 0.8202 } });
            elements.Single(e => (long)e["Id"] == 105)["Parameters"] = JObject.FromObject(new { Площадь = new { Value = 145.3, Spec = "area", Builtin = "HOST_AREA_COMPUTED" } });
            elements.Add(Cad.Element(1106, "Wall", "OST_Walls", "Стена 250", new { Type = 30, Parameters = new { Площадь = new { Value = 100.0, Spec = "area" } } }));
            var cad = new Cad(model);
            using (var t = new Transaction(cad.Doc, "codes"))
            {
                // The codes are written to the document, so this needs a transaction.
                t.Start();
                // Member 1 of the stacked wall, its layer 0; then an element named by its id.
                new WBSForDataStorage().StoreWBSForList(cad.Doc, new[] { new ElementId(104) }, "?Кладка'RVT_Объем'*#110#?Облицовка'RVT_Площадь'*#1106#");
                t.Commit();
            }
            string file = Path.Combine(dir, "volumes.txt");
            Assert.Equal(Result.Succeeded, cad.Run("Export", file));
            // Commas replace points so the checks hold whichever decimal separator the export
            // writes.
            var lines = File.ReadAllLines(file).Select(l => l.Replace('.', ',')).ToList();
            // Member 105's area times the layer width: 145.3 ft² = 13.4988 m², × 0.25 m ≈ 3.37 m³.
            Assert.StartsWith("Кладка\t3,37", lines[0]);
            // Element 1106's area alone: 100 ft² × 0.09290304 = 9.29 m².
            Assert.Equal("Облицовка\t9,29", lines[1]);
        }

        [Fact]
        public void ElementTexts_NetFormworkIsBothFacesOfTheArea_AMissingValueDoesNotCutTheRecord_TheFullNameIsTheFamilyAndType()
        {
            var cad = new Cad(WallWithOpenings());
            // Net formwork is both faces of the net area: 145.3 × 0.09290304 × 2 = 26.997624 m².
            string text = Class1.CollectParametersForSOLMEREN_multy(new ExternalCommandData(cad.Session.UiApp), cad[101], null, "250", "1", Class1.Action.export);
            Assert.Contains("\nПлощадь конструкций опалубки нетто=26.997624\n", text);
            Assert.Equal("Стена 250", Class1.Show_Name_Family_Full(cad[101]));

            // An isolated footing, no slab, without a width: its record goes on past the width, and
            // its height is that of both its solids, one above the other.
            var model = Cad.Building;
            // The category must be named in the model for the element to get that category.
            model["Categories"]["OST_StructuralFoundation"] = "Фундамент несущей конструкции";
            ((JArray)model["Elements"]).Add(Cad.Element(141, "FamilyInstance", "OST_StructuralFoundation", "Фундамент", new
            {
                Geometry = new[] { 0, 2 }.Select(z => new { Volume = 1, Faces = new[] { new { Area = 1.0, Loop = new[] { new[] { 0, 0, z }, new[] { 1, 0, z }, new[] { 1, 0, z + 1 } } } } }),
            }));
            var footing = new Cad(model);
            string footingText = Class1.CollectParametersForSOLMEREN_multy(new ExternalCommandData(footing.Session.UiApp), footing[141], null, "500", "1", Class1.Action.export);
            Assert.Contains("\nВысота подколонника=", footingText);
            Assert.Contains("\nВысота=914.4", footingText);
        }

        [Fact]
        public void StairsTexts_TreadsGiveTheirAreaAndVolume_RisersTheirAreaInSquareMetres()
        {
            var model = Cad.Building;
            var elements = (JArray)model["Elements"];
            elements.Add(Cad.Element(50, "StairsRunType", null, "Марш", new { Parameters = new Dictionary<string, object>
            {
                ["Материал подступенка"] = new { Value = -1, Storage = "ElementId", Builtin = "STAIRS_MATERIAL_ID_RISER" },
                ["Материал проступи"] = new { Value = 20, Storage = "ElementId", Builtin = "STAIRS_MATERIAL_ID_TREAD" },
            } }));
            elements.Add(Cad.Element(60, "Stairs", null, "Лестница", new { RunIds = new[] { 61 }, Parameters = new Dictionary<string, object>
            {
                ["Фактическая высота подступенка"] = new { Value = 0.5, Spec = "length", Builtin = "STAIRS_ACTUAL_RISER_HEIGHT" },
            } }));
            elements.Add(Cad.Element(61, "StairsRun", null, "Марш", new
            {
                Type = 50, StairsId = 60, ActualRunWidth = 1200 / 304.8,
                MaterialVolumes = new Dictionary<string, double> { ["20"] = 2, ["21"] = 1 },
                Geometry = new[] { new { Volume = 3, Faces = new[] { new { Area = 10.0, Normal = new[] { 0, 0, 1 } } } } },
            }));
            var run = (Autodesk.Revit.DB.Architecture.StairsRun)new Cad(model)[61];
            // Code "2.3" gives the treads' area from the upward face, 10 ft² = 0.92903 m², and the
            // volume from material 20 only.
            string treads = Class1.GetParametersStairsRun(run, "2.3", out _);
            Assert.Contains("\nПлощадь=0.92903", treads);
            Assert.Contains("Объем=0.056632", treads);
            // Code "2.2" gives the risers: riser height 0.5 ft (0.1524 m) × run width 1.2 m =
            // 0.18288 m².
            Assert.Contains("\nПлощадь=0.18288", Class1.GetParametersStairsRun(run, "2.2", out _));
        }

        [Fact]
        public void ParameterTokens_LongestNameFirst_AMissingOneIsReported()
        {
            var cad = new Cad();
            // "Площадь проема" is replaced before its prefix "Площадь", so the shorter name cannot
            // consume part of the longer token. The comma in "12,5" is written as a point.
            string filled = ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(null, cad[101],
                "?ФЕР*RVT_Площадь проема'*RVT_Площадь'", new[] { "Площадь=12,5", "Площадь проема=3" }, out string err);
            Assert.Equal("?ФЕР*3'*12.5'", filled);
            Assert.Equal("", err);
            // When a token has no value, the whole result is empty and the error names the missing
            // parameter.
            Assert.Equal("", ParametersFromRevit.Get_Value_Parameter_From_Revit_Sborka_Elem(null, cad[101], "?ФЕР*RVT_Масса'", new[] { "Площадь=1" }, out err));
            Assert.Contains("Нет параметра Масса'", err);
        }
    }
}
