/*
 * Keeps one toolbar controller per open model tab. It creates one for each existing tab, adds one
 * when a tab opens, and disposes and drops it when the tab closes. The importing constructor also
 * stores the service provider and a new hidden-element list in the static AbcEnv, which
 * EstimateProperty.GetModelStorage later reads. Model load and close events are forwarded to every
 * controller present at that moment.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Ascon.Pilot.Bim.SDK;
using Ascon.Pilot.Bim.SDK.ModelTab;
using Ascon.Pilot.SDK;
using DormeVio;

namespace AbcPluginPilot
{
    /// <summary>
    /// Плагин: панель инструментов на каждой вкладке модели, загрузка и закрытие моделей.
    /// </summary>
    [Export(typeof(IDataPlugin))]
    public class DormeVio : IDataPlugin
    {
        private readonly Dictionary<IModelTab, ToolbarItemsControllerSOLMEREN> controllers = new Dictionary<IModelTab, ToolbarItemsControllerSOLMEREN>();

        public DormeVio()
        {
        }

        [ImportingConstructor]
        public DormeVio(IPilotServiceProvider pilotServiceProvider, ITabsManager tabsManager, IModelManager modelManager)
        {
            AbcEnv.pilotServiceProvider = pilotServiceProvider;
            AbcEnv.elementsHiddenAbc = new List<IModelElementId>();
            foreach (var tab in tabsManager.GetTabs())
                AddController(tab, pilotServiceProvider);
            tabsManager.TabOpened += tab => AddController(tab, pilotServiceProvider);
            tabsManager.TabClosed += tab =>
            {
                // Assumes the tab was registered by AddController; an unknown tab makes the
                // indexer throw KeyNotFoundException.
                controllers[tab].Dispose();
                controllers.Remove(tab);
            };
            // The values are copied into a new list first, so the dictionary can change during the
            // callbacks without breaking the enumeration.
            modelManager.ModelLoaded += viewer => new List<ToolbarItemsControllerSOLMEREN>(controllers.Values).ForEach(c => c.OnModelLoaded(viewer));
            modelManager.ModelClosed += viewer => new List<ToolbarItemsControllerSOLMEREN>(controllers.Values).ForEach(c => c.OnModelClosed(viewer));
        }

        private void AddController(IModelTab tab, IPilotServiceProvider pilotServiceProvider)
        {
            var controller = new ToolbarItemsControllerSOLMEREN(tab, pilotServiceProvider);
            controller.AddToolbarItems();
            controllers[tab] = controller;
        }
    }
}
