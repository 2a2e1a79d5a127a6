using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace SOLMEREN
{
    /// <summary>
    /// A «Справка» button: opens its web page in the browser, as the other host's plug-in does.
    /// </summary>
    public abstract class WebPageCommand : IExternalCommand
    {
        protected abstract string Url { get; }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Process.Start(Url);
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Справка: the estimating system's page.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Help : WebPageCommand
    {
        protected override string Url => "http://www.vendor.example/";
    }

    /// <summary>
    /// Продукты: the estimating system's products page.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class LinkSOLMEREN : WebPageCommand
    {
        protected override string Url => "http://www.vendor.example/";
    }

    /// <summary>
    /// Канал: the estimating system's video channel.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ToYouTube : WebPageCommand
    {
        protected override string Url => "https://rutube.ru/video/7763495b1030181c494de3bd6ee702cf/";
    }
}
