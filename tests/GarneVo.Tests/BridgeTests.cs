/*
 * Runs the built GarneVo console program in a child `dotnet` process and checks the single JSON
 * object it writes to stdout. `Command` wraps a JSON request as a base64 UTF-8 line on stdin,
 * while `Run` can also pass raw arguments with no stdin. Text fields in answers come back as
 * base64 UTF-16 and are read through `Utf16`. The structure tests chain two calls: the XML
 * returned by one request is re-encoded as UTF-8 base64 and fed to the next.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using Xunit;

namespace GarneVo.Tests;

// Each test runs the built console bridge as a user does: a base64 JSON line on stdin (or the
// older argument form), one JSON line read from stdout.
public class BridgeTests
{
    static readonly string ProgramDir = FindProgramDir();

    static string FindProgramDir()
    {
        // For a base directory such as …/bin/Debug/net10.0/, the parent's name gives "Debug", so
        // the program is looked up under the same build configuration as the tests.
        var config = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;
        // Climbs from the test output folder until a folder holding 001_GarneVo is found; with no
        // such ancestor, `Parent!` eventually yields null and the loop throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "001_GarneVo"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "001_GarneVo", "bin", config, "net10.0");
    }

    /// <summary>
    /// Closing stdin right after the optional line lets the program see end of input; with a null
    /// line it reads nothing at all. Stdout is read to the end before `WaitForExit`, so a full pipe
    /// cannot block the child, and the whole output must parse as one JSON document.
    /// </summary>
    static JsonElement Run(string? stdinLine, string programDir, params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true };
        psi.ArgumentList.Add(Path.Combine(programDir, "GarneVo.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        if (stdinLine != null) p.StandardInput.WriteLine(stdinLine);
        p.StandardInput.Close();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return JsonDocument.Parse(output).RootElement;
    }

    static JsonElement Command(string json) =>
        Run(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)), ProgramDir);

    /// <summary>
    /// Answer fields are base64 of UTF-16LE bytes (`Encoding.Unicode`), unlike the UTF-8 base64
    /// that requests carry.
    /// </summary>
    static string Utf16(JsonElement e, string name) =>
        Encoding.Unicode.GetString(Convert.FromBase64String(e.GetProperty(name).GetString()!));

    static string Utf8Base64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// One section holding three links: "a1", "a1+2" (a plus-suffixed link of a1) and "b2".
    /// </summary>
    const string Structure =
        "<Root><EstimateInformation><Item Name=\"Раздел 1\"><Links><Item Value=\"a1\" /><Item Value=\"a1+2\" /><Item Value=\"b2\" /></Links></Item></EstimateInformation></Root>";

    [Fact]
    public void AssignStructureLinksIdsAndShowReturnsItUnchanged()
    {
        // Ids are separated by ';', and the trailing separator adds no empty link.
        var assigned = Command("{\"operation\":\"assign_structure\",\"ids\":\"x1;y2;\"}");
        Assert.True(assigned.GetProperty("Success").GetBoolean());
        var xml = Utf16(assigned, "Structure");
        Assert.Contains("<Item Value=\"x1\" />", xml);
        Assert.Contains("<Item Value=\"y2\" />", xml);

        // The XML produced by assign_structure is sent back as UTF-8 base64 and must come out
        // byte-for-byte the same.
        var shown = Command("{\"operation\":\"show_structure\",\"currentStructure\":\"" + Utf8Base64(xml) + "\"}");
        Assert.Equal(0, shown.GetProperty("Result").GetInt32());
        Assert.Equal(xml, Utf16(shown, "Structure"));
    }

    [Fact]
    public void DeleteItemRemovesTheIdAndItsPlusSuffixedLinks()
    {
        var r = Command("{\"operation\":\"delete_item\",\"ids\":\"a1\",\"removeFromLayer\":true,\"currentStructure\":\"" + Utf8Base64(Structure) + "\"}");
        var xml = Utf16(r, "Structure");
        // Searching for the text "a1 with its opening quote matches both Value="a1" and
        // Value="a1+2", so neither may survive.
        Assert.DoesNotContain("\"a1", xml);
        Assert.Contains("<Item Value=\"b2\" />", xml);
    }

    [Fact]
    public void ClearStructureKeepsTheSectionsOnly()
    {
        var xml = Utf16(Command("{\"operation\":\"clear_structure\",\"currentStructure\":\"" + Utf8Base64(Structure) + "\"}"), "Structure");
        Assert.Contains("Раздел 1", xml);
        Assert.DoesNotContain("Value=", xml);
    }

    [Fact]
    public void AssignEstimateAnswersTheKnowledgeBaseEntryOfTheElementType()
    {
        var element = Utf8Base64("{\"ID\":\"2O2Fr$t4X7Zf8NOew3FLOH\",\"Type\":\"IfcBeam\"}");
        // estimateCurrent, unlike the other request fields, is UTF-16 base64; it is echoed back
        // unchanged as EstimateNew.
        var current = Convert.ToBase64String(Encoding.Unicode.GetBytes("<Root/>"));
        var r = Command("{\"operation\":\"assign_estimate\",\"inputJson\":\"" + element + "\",\"estimateCurrent\":\"" + current + "\"}");
        Assert.Equal(0, r.GetProperty("Result").GetInt32());
        Assert.True(r.GetProperty("Changed").GetBoolean());
        Assert.StartsWith("?ФЕР", Utf16(r, "Param"));
        Assert.Equal("<Root/>", Utf16(r, "EstimateNew"));
    }

    [Fact]
    public void ArgumentModeTakesRawJsonAndAnUnknownTypeGivesTheErrorCode()
    {
        // In argument mode the first argument is the element JSON itself, and the second is the
        // current estimate as plain text, returned as EstimateNew.
        var found = Run(null, ProgramDir, "{\"Type\":\"IfcSlab\"}", "old");
        Assert.Contains("RVT_", Utf16(found, "Param"));
        Assert.Equal("old", Utf16(found, "EstimateNew"));

        // For a type with no entry, the answer is Result -1, Changed false and an empty Param.
        var missing = Run(null, ProgramDir, "{\"Type\":\"IfcUnknown\"}");
        Assert.Equal(-1, missing.GetProperty("Result").GetInt32());
        Assert.False(missing.GetProperty("Changed").GetBoolean());
        Assert.Equal("", Utf16(missing, "Param"));
    }

    [Fact]
    public void ErrorPaths()
    {
        // No stdin and no arguments gives "No input received"; an assign_estimate request without
        // inputJson gives "No JSON received".
        Assert.Equal("No input received", Run(null, ProgramDir).GetProperty("Error").GetString());
        Assert.Equal("No JSON received", Command("{\"operation\":\"assign_estimate\"}").GetProperty("Error").GetString());

        // Only the program and its two runtime files are copied to a new temp folder, so the
        // program runs without the rest of its build folder and answers with a "DLL not found: "
        // error.
        var bare = Directory.CreateTempSubdirectory().FullName;
        foreach (var f in new[] { "GarneVo.dll", "GarneVo.runtimeconfig.json", "GarneVo.deps.json" })
            File.Copy(Path.Combine(ProgramDir, f), Path.Combine(bare, f));
        Assert.StartsWith("DLL not found: ", Run(null, bare, "{}").GetProperty("Error").GetString());
    }
}
