using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// Справка: opens the estimating system's page in the browser.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Help : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("http://www.vendor.example/");
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Продукты: opens the estimating system's products page, as the other host's plug-in does.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LinkSOLMEREN : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("http://www.vendor.example/");
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Канал: opens the estimating system's video channel, as the other host's plug-in does.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ToYouTube : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start("https://rutube.ru/video/7763495b1030181c494de3bd6ee702cf/");
            return Result.Succeeded;
        }
    }
}
