using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Fluent;
using DorroVik.Projects.Equipments;

namespace DorroVik.Core.Plugins
{
    /// <summary>
    /// A plug-in that PluginManager loads by MEF from the plugins folder (exported as IPlugin). The
    /// host reads these metadata keys of the export: Name, GroupBoxName, TabName, HasExitButton,
    /// LocksOtherTabs, UsesMainGrid (bool), PluginVersion, SoftwareMinVersion and SoftwareMaxVersion.
    /// </summary>
    public interface IPlugin
    {
        int ID { get; }
        string PluginDescription { get; }
        string ErrorMessage { get; }
        bool IsEnabled { get; set; }

        /// <summary>The button that the host puts in the group box named by GroupBoxName.</summary>
        Fluent.Button Button { get; }
        RibbonContextualTabGroup PluginContextualTabGroup { get; }
        /// <summary>Filled by BuildTabItems; the host adds them to the ribbon.</summary>
        List<RibbonTabItem> Tabs { get; }
        Grid Panel { get; set; }

        void BuildTabItems();
        bool IsPluginAvailableWithinThisContext();
        void ClosePlugin();
    }

    /// <summary>The plug-in shows its own grid in the main window's content area.</summary>
    public interface IPluginUsesMainGrid
    {
        void AssignDelegateToGridConstruction(Action<Grid> buildGrid);
        void AssignDelegateToGridDestruction(Action destroyGrid);
        void BuildGridContent();
    }

    /// <summary>The plug-in works on the connected equipment that the user chooses.</summary>
    public interface IPluginWithConnectedEquipment
    {
        void AssignEquipment(Meter Equipment);
    }

    public interface IPluginWithMultipleEquipment
    {
        void AssignMeters(List<Meter> meters);
    }

    /// <summary>The plug-in hands a meter back to the host, which makes it the current one.</summary>
    public interface IPluginReturnsMeter
    {
        void AssignDelegateToReturnEquipment(Action<Meter> retrievalFunction);
    }

    public interface IPluginWithProject
    {
        void AssignDelegateToProjectRetrieval(Func<object> retrievalFunction);
    }

    public interface IPluginWithEquipmentList
    {
        void AssignDelegateToListRetrieval(Func<EquipmentList> retrievalFunction);
    }

    public interface IPluginWithEquipmentDefs
    {
        void AssignDelegateEquipmentDefRetrieval(Func<object, object> retrievalFunction);
    }

    /// <summary>The host's windows that a plug-in can open.</summary>
    public enum ShortcutType
    {
        Parametrization
    }

    public interface IPluginWithShortcuts
    {
        void AssignDelegateToShortcut(Action<ShortcutType, DependencyObject> shortcut);
    }

    /// <summary>The plug-in gets the signed-in session, or null when the user does not sign in.</summary>
    public interface IPluginWithLogin
    {
        void AssignDelegateToGetSession(Func<object> getSession);
    }

    /// <summary>The host tells the plug-in that its exit button closes it.</summary>
    public interface IPluginSignalsClosure
    {
        bool IsClosing { get; set; }
    }

    /// <summary>The plug-in hands the host a chart to open ([chart] or [chart, ChartType]).</summary>
    public interface IPluginLoadingChart
    {
        void AssignDelegateToLoadChart(Action<object> buildChart);
    }

    /// <summary>The plug-in hands the host a report to open or export ([ReportAction, Stream, int (, name)]).</summary>
    public interface IPluginLoadingReport
    {
        void AssignDelegateToLoadReport(Action<object> loadReport);
    }

    /// <summary>The plug-in hands the host a SuperBlob to open as a table.</summary>
    public interface IPluginLoadingTable
    {
        void AssignDelegateToLoadTable(Action<object> loadTable);
    }

    /// <summary>The plug-in adds widgets to the welcome screen: name and widget type.</summary>
    public interface IPluginWithWidgets
    {
        Dictionary<string, Type> LoadNewWidgetsDict();
    }
}
