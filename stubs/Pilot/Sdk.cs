// Stand-in of the BIM model viewer's SDK (not the real SDK): the namespaces, interfaces and
// members the plug-in calls, nothing more.
using System;
using System.Collections.Generic;
using Ascon.Pilot.Bim.SDK.ModelTab;
using Ascon.Pilot.Bim.SDK.ModelViewer;
using Ascon.Pilot.Themes;

namespace Ascon.Pilot.Themes
{
    public enum ThemeNames { Light, Dark }
}

namespace Ascon.Pilot.SDK
{
    public interface IDataPlugin { }

    public interface IPilotServiceProvider
    {
        IEnumerable<T> GetServices<T>();
    }

    public interface IObjectsRepository { }

    public interface IOrganisationUnit { }

    public interface IDataObject
    {
        Guid Id { get; }
    }

    public interface IPilotDialogService
    {
        ThemeNames Theme { get; }
    }
}

namespace Ascon.Pilot.Bim.SDK
{
    public interface IModelElementId
    {
        Guid ElementId { get; }
    }

    public interface IModelElement
    {
        IModelElementId Id { get; }
        string Type { get; }
        string Name { get; }
        IModelElementId ParentId { get; }
    }

    public interface IPropertySet
    {
        IEnumerable<IProperty> Properties { get; }
    }

    public interface IProperty
    {
        string Name { get; }
        object Value { get; }
    }

    /// <summary>The open model tabs, and their opening and closing.</summary>
    public interface ITabsManager
    {
        IEnumerable<IModelTab> GetTabs();
        event Action<IModelTab> TabOpened;
        event Action<IModelTab> TabClosed;
    }

    /// <summary>Models loaded and closed, in any tab.</summary>
    public interface IModelManager
    {
        event Action<IModelViewer> ModelLoaded;
        event Action<IModelViewer> ModelClosed;
    }
}

namespace Ascon.Pilot.Bim.SDK.Model
{
    public interface IModel { }
}

namespace Ascon.Pilot.Bim.SDK.ModelView
{
    public interface IModelView { }
}

namespace Ascon.Pilot.Bim.SDK.ModelViewer
{
    using Ascon.Pilot.Bim.SDK;

    public interface IModelViewer
    {
        Guid TabId { get; }
        Guid ModelId { get; }
        DateTime ModelVersion { get; }
        IEnumerable<IModelElementId> GetSelection();
        void ClearSelection();
        void Select(IEnumerable<IModelElementId> ids);
        void Hide(IEnumerable<IModelElementId> ids);
        void Show(IEnumerable<IModelElementId> ids);
        IEnumerable<IModelElementId> GetHiddenElements();
        IEnumerable<IModelElementId> GetVisibleElements();
        void IsolateSelection();
        bool IsVisible(IModelElementId id);
    }
}

namespace Ascon.Pilot.Bim.SDK.ModelStorage
{
    using Ascon.Pilot.Bim.SDK;

    public interface IModelStorage
    {
        Guid ModelId { get; }
        event EventHandler Loaded;
        IEnumerable<Guid> GetModelPartsIds();
        IEnumerable<IModelElement> LoadElements(Guid partId, DateTime version);
        IEnumerable<IModelElement> LoadChildElements(IModelElementId id, DateTime version);
        IModelElement LoadElement(IModelElementId id, DateTime version);
        IEnumerable<IPropertySet> LoadElementProperties(IModelElementId id, DateTime version);
    }

    public interface IModelStorageProvider
    {
        IModelStorage GetStorage(Guid modelId);
    }
}

namespace Ascon.Pilot.Bim.SDK.ModelTab
{
    using Ascon.Pilot.Bim.SDK.ModelTab.Toolbar;

    public interface IModelTab
    {
        Guid Id { get; }
        IToolbarManager GetToolbarManager();
    }
}

namespace Ascon.Pilot.Bim.SDK.ModelTab.Toolbar
{
    public interface IToolbarManager
    {
        IEnumerable<object> GetItems();
        IToolbarMenuItem AddToolbarMenuItem(int index);
        IToolbarButtonItem AddToolbarButtonItem(int index);
        void AddSeparator(int index);
    }

    public interface IToolbarCommandItem
    {
        bool IsEnabled { set; }
    }

    public interface IToolbarMenuItem : IToolbarCommandItem
    {
        string Title { set; }
        byte[] Icon { set; }
        bool IsTitleVisible { set; }
    }

    public interface IToolbarButtonItem
    {
        string Title { set; }
        bool IsEnabled { set; }
        Action OnClick { set; }
    }
}
