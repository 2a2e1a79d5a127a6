/*
 * Static fields hold state shared across the plugin: the Pilot service provider, the active model
 * viewer, element collections, settings and paths. The two manager fields are per instance.
 * HideElements reads pilotServiceProvider and fills and empties elementsHiddenAbc.
 */
using Ascon.Pilot.Bim.SDK.Model;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using System.Collections.Generic;

namespace DormeVio
{
    class AbcEnv
    {
        public ITabsManager _tabsManager;
        public IModelManager _modelManager;
        public static IPilotServiceProvider pilotServiceProvider;
        public static IModelViewer modelViewer;
        public static IEnumerable<IModelElement> modelElements;

        public static string temp;
        public static string pathAbc;
        public static PluginIni iniPlugin;
        public static string guidBuilding;
        public static IEnumerable<IModelElement> elements;
        /// <summary>
        /// Ids hidden or set aside by HideElements. ShowAbc shows these ids again and then clears
        /// the list. It must already hold a list before any HideElements entry point calls Clear or
        /// Add on it.
        /// </summary>
        public static List<IModelElementId> elementsHiddenAbc;
        public static bool themDark;
        public static string storPath;
        public static IObjectsRepository repository;
    }
}
