/*
 * Builds the plugin's drop-down menus on a model tab's toolbar and switches them as models open
 * and close on that tab. AddToolbarItems creates six menus. Each button's click handler passes the
 * current ModelViewer and pluginIni to a helper object. OnModelLoaded reacts only to its own tab:
 * it stores the viewer, builds a PluginIni, places both and derived data in AbcEnv, and enables
 * the stored commands. OnModelClosed clears the viewer and disables those commands. Enabling and
 * disabling only reach commands that AddToolbarItems has already stored, and Dispose empties that
 * list and drops the tab.
 */
using Ascon.Pilot.Bim.SDK.ModelTab;
using Ascon.Pilot.Bim.SDK.ModelTab.Toolbar;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DormeVio
{
    /// <summary>
    /// добавление в меню Панелей Фильтров
    /// </summary>
    public class ToolbarItemsControllerSOLMEREN : IDisposable
    {
        /// <summary>
        /// Stays null until the first OnModelLoaded for this tab. Each load replaces it with a new
        /// object, and OnModelClosed does not clear it.
        /// </summary>
        private PluginIni pluginIni;
        /// <summary>
        /// The tab whose Id is compared with modelViewer.TabId in the load and close handlers.
        /// Dispose sets it to null, and after that the null-conditional Id no longer matches a
        /// non-null TabId, so later events are ignored.
        /// </summary>
        private IModelTab modelTab;

        /// <summary>
        /// Set by OnModelLoaded and cleared by OnModelClosed. The button lambdas read it at click
        /// time.
        /// </summary>
        public IModelViewer ModelViewer { get; set; }
        
        /// <summary>
        /// список добавленных команд
        /// </summary>
        private readonly List<IToolbarCommandItem> toolbarCommands = new List<IToolbarCommandItem>();
       
      
        /// <summary>
        /// Класс для добавления  и настройки  Панели Фильтров
        /// </summary>
        public ToolbarItemsControllerSOLMEREN(IModelTab modelTab, IPilotServiceProvider _pilotServiceProvider)
        {
            // Only the tab is kept from the constructor arguments.
            this.modelTab = modelTab;

            
        }



        /// <summary>
        /// добавление
        /// </summary>
        public void AddToolbarItems()
        {
            // Each call builds a new set of menus on the toolbar and appends to toolbarCommands,
            // so calling this twice adds the menus twice and stores two entries.
            var toolbarItems = new List<IToolbarCommandItem>();

            // The toolbar of this controller's own tab, so the menus appear only on that tab.
            var toolbar = modelTab.GetToolbarManager();
           

            // Only the menu returned by AddToolbarMenuItem is stored. So only that menu is
            // switched by the IsEnabled loops in OnModelLoaded and OnModelClosed.
            var menu = AddToolbarMenuItem(toolbar);
            toolbarItems.Add(menu);


            toolbarCommands.AddRange(toolbarItems);
        }






        /// <summary>
        /// Меню 
        /// </summary>
        /// <param name="toolBarManager"></param>
        /// <returns></returns>
        private IToolbarMenuItem AddToolbarMenuItem(IToolbarManager toolBarManager)
        {
            // These helpers are created once per build and captured by the click lambdas below.
            // Every click on this toolbar uses the same instances and any state they keep.
            var projectSolmeren = new ProjectABC();
            var pathSolmeren = new PathToDllConnector();
            var elem = new EstimateProperty();
            var hide = new HideElements();
            var estimStructure = new EstimateStructure();




            // Each variable is reused for several buttons. Each OnClick is assigned before the
            // variable is pointed at the next button, so every button keeps its own handler.
            IToolbarButtonItem spisok;
            IToolbarButtonItem add;
            IToolbarButtonItem hidden;
            IToolbarButtonItem show;
            IToolbarButtonItem smetStructure;

            
            // Inserting at the current item count appends after the existing items. The count is
            // read again for each menu, so the menus appear in creation order. For example, with 5
            // existing items this menu goes at index 5, menu1 at 6 and menuSmet at 7.
            var menu = toolBarManager.AddToolbarMenuItem(toolBarManager.GetItems().Count());
            menu.Title = $"Настройки";
            menu.IsEnabled = true;
            // AbcEnv.themDark is read once, while the menus are built. If it changes later, the
            // icon already assigned does not change.
            if (AbcEnv.themDark)
                menu.Icon = new IconsConst(true).iconSettings;
            else
                menu.Icon = new IconsConst().iconSettings;
            // The menu is shown by its icon alone, without its title text.
            menu.IsTitleVisible = false;
            
            // The menu item is cast to IToolbarManager to add sub-items into it. Buttons take even
            // indices and separators odd ones, so buttons and separators alternate.
            add = ((IToolbarManager)menu).AddToolbarButtonItem(0);
            add.Title = $"Версия плагина";
            add.IsEnabled = true;
            // The lambdas read pluginIni and ModelViewer when the button is clicked, not when it
            // is built. So they pass whatever OnModelLoaded or OnModelClosed last assigned.
            add.OnClick = () => projectSolmeren.PluginVersion(pluginIni);
            
            ((IToolbarManager)menu).AddSeparator(1);
            add = ((IToolbarManager)menu).AddToolbarButtonItem(2);
            add.Title = $"Создать";
            add.IsEnabled = true;
            add.OnClick = () => projectSolmeren.Create(ModelViewer, true, pluginIni);

            ((IToolbarManager)menu).AddSeparator(3);
            add = ((IToolbarManager)menu).AddToolbarButtonItem(4);
            add.Title = $"Присоединить к модели";
            add.IsEnabled = true;
            add.OnClick = () => projectSolmeren.OpenWithParameters(ModelViewer, pluginIni);
            
            ((IToolbarManager)menu).AddSeparator(5);
            add = ((IToolbarManager)menu).AddToolbarButtonItem(6);
            add.Title = $"Изменить путь к сметной системе АВС";
            add.IsEnabled = true;
            // The two path buttons pass neither the viewer nor pluginIni, so their handlers do not
            // depend on a loaded model.
            add.OnClick = () => pathSolmeren.SetPathSolmerenInI();

            ((IToolbarManager)menu).AddSeparator(7);
            add = ((IToolbarManager)menu).AddToolbarButtonItem(8);
            add.Title = $"Изменить путь к файлу пользовательских параметров";
            add.IsEnabled = true;
            add.OnClick = () => pathSolmeren.SetPathUserParams();

            ((IToolbarManager)menu).AddSeparator(9);
            add = ((IToolbarManager)menu).AddToolbarButtonItem(10);
            add.Title = $"Канал АВС";
            add.IsEnabled = true;
            add.OnClick = () => projectSolmeren.Canal();

            ((IToolbarManager)menu).AddSeparator(11);
            add = ((IToolbarManager)menu).AddToolbarButtonItem(12);
            add.Title = $"Продукты АВС";
            add.IsEnabled = true;
            add.OnClick = () => projectSolmeren.Producte();



            // This is the menu that AddToolbarMenuItem returns.
            var menu1 = toolBarManager.AddToolbarMenuItem(toolBarManager.GetItems().Count());
            menu1.Title = $"Сметное свойство";
            menu1.IsEnabled = true;
            if (AbcEnv.themDark)
            {
                menu1.Icon = new IconsConst(true).iconAddEdit;
            }
            else
                menu1.Icon = new IconsConst().iconAddEdit;
            menu1.IsTitleVisible = false;
            
            spisok = ((IToolbarManager)menu1).AddToolbarButtonItem(0);
            spisok.Title = $"Назначить сметное свойство";
            spisok.IsEnabled = true;
            spisok.OnClick = () => elem.SetEditEstimstePropery(ModelViewer, pluginIni);

            ((IToolbarManager)menu1).AddSeparator(1);
            spisok = ((IToolbarManager)menu1).AddToolbarButtonItem(2);
            spisok.Title = $"Дублировать сметное свойство";
            spisok.IsEnabled = true;
            spisok.OnClick = () => elem.CopyEstimstePropery(ModelViewer, pluginIni);

            ((IToolbarManager)menu1).AddSeparator(3);
            spisok = ((IToolbarManager)menu1).AddToolbarButtonItem(4);
            spisok.Title = $"Удалить сметное свойство";
            spisok.IsEnabled = true;
            spisok.OnClick = () => elem.DeleteEstimstePropery(ModelViewer, pluginIni);

            ((IToolbarManager)menu1).AddSeparator(5);
            spisok = ((IToolbarManager)menu1).AddToolbarButtonItem(6);
            spisok.Title = $"Посмотреть сметное свойство";
            spisok.IsEnabled = true;
            spisok.OnClick = () => elem.View(ModelViewer, pluginIni);

            ((IToolbarManager)menu1).AddSeparator(7);
            spisok = ((IToolbarManager)menu1).AddToolbarButtonItem(8);
            spisok.Title = $"Отметить как назначенные";
            spisok.IsEnabled = true;
            spisok.OnClick = () => elem.MarkAssigned(ModelViewer, pluginIni);

            ((IToolbarManager)menu1).AddSeparator(9);
            // The exporter is created once here and captured by the button's lambda, like the
            // helpers above.
            var export = new ExportRekompoz();
            spisok = ((IToolbarManager)menu1).AddToolbarButtonItem(10);
            spisok.Title = $"Экспорт в АВС-Рекомпозитор";
            spisok.IsEnabled = true;
            spisok.OnClick = () => export.Create(ModelViewer, pluginIni);


            // The menu whose buttons pass the viewer and settings to the EstimateStructure helper
            // created at the top of this method.
            var menuSmet = toolBarManager.AddToolbarMenuItem(toolBarManager.GetItems().Count());
            menuSmet.Title = $"Сметная структура";
            menuSmet.IsEnabled = true;
            if (AbcEnv.themDark)
                menuSmet.Icon = new IconsConst(true).smet;
            else
                menuSmet.Icon = new IconsConst().smet;
            menuSmet.IsTitleVisible = false;

            smetStructure = ((IToolbarManager)menuSmet).AddToolbarButtonItem(0);
            smetStructure.Title = $"Назначить раздел";
            smetStructure.IsEnabled = true;
            smetStructure.OnClick = () => estimStructure.SetElement(ModelViewer, pluginIni);

            ((IToolbarManager)menuSmet).AddSeparator(1);
            smetStructure = ((IToolbarManager)menuSmet).AddToolbarButtonItem(2);
            smetStructure.Title = $"Показать структуру";
            smetStructure.IsEnabled = true;
            smetStructure.OnClick = () => estimStructure.ShowEstimateStructure(ModelViewer, pluginIni);
            ((IToolbarManager)menuSmet).AddSeparator(3);
            smetStructure = ((IToolbarManager)menuSmet).AddToolbarButtonItem(4);
            smetStructure.Title = $"Удалить элемент из структуры";
            smetStructure.IsEnabled = true;
            smetStructure.OnClick = () => estimStructure.RemoveElement(ModelViewer, pluginIni);

            ((IToolbarManager)menuSmet).AddSeparator(5);
            smetStructure = ((IToolbarManager)menuSmet).AddToolbarButtonItem(6);
            smetStructure.Title = $"Очистить сметную структуру";
            smetStructure.IsEnabled = true;
            smetStructure.OnClick = () => estimStructure.ClearAll(ModelViewer, pluginIni);





            var menu2 = toolBarManager.AddToolbarMenuItem(toolBarManager.GetItems().Count());
            menu2.Title = $"Скрыть";
            menu2.IsEnabled = true;
            if (AbcEnv.themDark)
                menu2.Icon = new IconsConst(true).iconHide;
            else
                menu2.Icon = new IconsConst().iconHide;
            menu2.IsTitleVisible = false;

            // The hide menu and the show menu below both use the same HideElements instance, so
            // both menus see any state it keeps.
            hidden = ((IToolbarManager)menu2).AddToolbarButtonItem(0);
            hidden.Title = $"Скрыть со сметным свойством";
            hidden.IsEnabled = true;
            hidden.OnClick = () => hide.Hide(ModelViewer, pluginIni);

            ((IToolbarManager)menu2).AddSeparator(1);
            hidden = ((IToolbarManager)menu2).AddToolbarButtonItem(2);
            hidden.Title = $"Скрыть выделенные";
            hidden.IsEnabled = true;
            hidden.OnClick = () => hide.HideSelected(ModelViewer, pluginIni);

            ((IToolbarManager)menu2).AddSeparator(3);
            hidden = ((IToolbarManager)menu2).AddToolbarButtonItem(4);
            hidden.Title = $"Скрыть отнесенные";
            hidden.IsEnabled = true;
            hidden.OnClick = () => hide.HideStructure(ModelViewer, pluginIni);

            ((IToolbarManager)menu2).AddSeparator(5);





            var menu3 = toolBarManager.AddToolbarMenuItem(toolBarManager.GetItems().Count());
            menu3.Title = $"Показать элементы";
            menu3.IsEnabled = true;
            if (AbcEnv.themDark)
                menu3.Icon = new IconsConst(true).iconView;
            else
                menu3.Icon = new IconsConst().iconView;
            menu3.IsTitleVisible = false;

            show = ((IToolbarManager)menu3).AddToolbarButtonItem(0);
            show.Title = $"Отобразить скрытые АВС";
            show.IsEnabled = true;
            show.OnClick = () => hide.ShowAbc(ModelViewer, pluginIni);

            ((IToolbarManager)menu3).AddSeparator(1);
            show = ((IToolbarManager)menu3).AddToolbarButtonItem(2);
            show.Title = $"Отобразить скрытые";
            show.IsEnabled = true;
            show.OnClick = () => hide.ShowAll(ModelViewer, pluginIni);

            ((IToolbarManager)menu3).AddSeparator(3);
            show = ((IToolbarManager)menu3).AddToolbarButtonItem(4);
            show.Title = $"Изолировать выделенные";
            show.IsEnabled = true;
            show.OnClick = () => hide.IsolateSelected(ModelViewer, pluginIni);

            ((IToolbarManager)menu3).AddSeparator(5);
            show = ((IToolbarManager)menu3).AddToolbarButtonItem(6);
            show.Title = $"Изолировать назначенные";
            show.IsEnabled = true;
            show.OnClick = () => hide.IsolateEstimated(ModelViewer, pluginIni);






            var menu4 = toolBarManager.AddToolbarMenuItem(toolBarManager.GetItems().Count());
            menu4.Title = $"Поиск";
            menu4.IsEnabled = true;
            if (AbcEnv.themDark)
                menu4.Icon = new IconsConst(true).iconFind;
            else
                menu4.Icon = new IconsConst().iconFind;
            menu4.IsTitleVisible = false;

            // The smetStructure variable is reused for the search button, whose handler goes to
            // the shared HideElements instance rather than EstimateStructure.
            smetStructure = ((IToolbarManager)menu4).AddToolbarButtonItem(0);
            smetStructure.Title = $"Поиск по IFCGuid";
            smetStructure.IsEnabled = true;
            smetStructure.OnClick = () => hide.FindIfcGuid(ModelViewer, pluginIni);

            // The other five menus keep the IsEnabled value of true set while they were built.
            return menu1;

        }


        /// <summary>
        /// Модель открыта
        /// </summary>
        public void OnModelLoaded(IModelViewer modelViewer)
        {
            // Every loaded model is reported here, so events for other tabs return before any
            // state is touched.
            if (modelTab?.Id != modelViewer.TabId) 
                return;
            // The viewer is stored both on this instance and in AbcEnv, so code that has no
            // reference to this controller can reach it.
            ModelViewer = modelViewer;
            AbcEnv.modelViewer = modelViewer;

            //получение ini файла


            var iniPlugin = new PluginIni();

            // This must run before the fields are copied below, because AbcEnv.elements and
            // guidBuilding are read from the object it fills.
            iniPlugin.getIfcGuidBuilding(ModelViewer);

            // The same PluginIni object is shared through AbcEnv and the pluginIni field, so
            // a change made through either one is seen by both.
            AbcEnv.iniPlugin = iniPlugin;

            pluginIni = iniPlugin;


            AbcEnv.elements = pluginIni.elems;
            AbcEnv.guidBuilding = pluginIni.ifcGuidBuilding;

            // Each load starts with a new empty list of elements hidden by the plugin, so entries
            // from an earlier model are not carried into this one.
            AbcEnv.elementsHiddenAbc = new List<Ascon.Pilot.Bim.SDK.IModelElementId>();



            // After one call to AddToolbarItems, toolbarCommands holds a single menu, so only that
            // menu is enabled here.
            toolbarCommands.ForEach(x => x.IsEnabled = true);
        }

        
        /// <summary>
        /// Модель закрыта
        /// </summary>
        public void OnModelClosed(IModelViewer modelViewer)
        {
            // Closes on other tabs are ignored in the same way as loads, so this tab's viewer is
            // left as it is.
            if (modelTab?.Id != modelViewer.TabId) return;
            // After this, button handlers are called with a null viewer until the next load.
            // AbcEnv.modelViewer is not reset here.
            ModelViewer = null;
            // Mirrors the enabling in OnModelLoaded for the same stored entries.
            toolbarCommands.ForEach(x => x.IsEnabled = false);
        }

        /// <summary>
        /// Очистка модуля
        /// </summary>
        public void Dispose()
        {
            // With the list empty and the tab null, later load and close events change nothing.
            // This method does not remove the menus already placed on the toolbar.
            toolbarCommands.Clear();
            modelTab = null;
        }
    }
}
