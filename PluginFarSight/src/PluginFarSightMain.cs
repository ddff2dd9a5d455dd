/*
 * Plugin entry point, exported through MEF with metadata such as the tab and group box it attaches
 * to. It builds one FarSightTab and forwards the host's delegates, equipment and closing state to
 * it. BuildTabItems must run before any Assign method or ClosePlugin, because they all use the tab
 * it creates. The ribbon button and the contextual tab group are static, so every instance shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Fluent;
using PluginFarSight.Properties;
using DorroVik.Core;
using DorroVik.Core.Plugins;

namespace PluginFarSight
{
	[System.ComponentModel.Composition.Export(typeof(IPlugin))]
	[System.ComponentModel.Composition.ExportMetadata("Name", "PluginFarSight")]
	[System.ComponentModel.Composition.ExportMetadata("HasExitButton", true)]
	[System.ComponentModel.Composition.ExportMetadata("LocksOtherTabs", true)]
	[System.ComponentModel.Composition.ExportMetadata("UsesMainGrid", false)]
	[System.ComponentModel.Composition.ExportMetadata("TabName", "mainTabEquipamento")]
	[System.ComponentModel.Composition.ExportMetadata("GroupBoxName", "gbxEquipmentActions")]
	[System.ComponentModel.Composition.ExportMetadata("PluginVersion", "1.0")]
	[System.ComponentModel.Composition.ExportMetadata("SoftwareMinVersion", "2.6")]
	public class PluginFarSightMain : IPlugin, IPluginUsesMainGrid, IPluginWithConnectedEquipment, 
		IPluginReturnsMeter, IPluginWithProject, IPluginSignalsClosure
	{
		private FarSightTab farSightTab;

		public void AssignDelegateToGridConstruction(Action<System.Windows.Controls.Grid> buildGrid)
		{
			farSightTab.GridBuilder = buildGrid;
		}

		public void AssignDelegateToGridDestruction(Action destroyGrid)
		{
			farSightTab.GridDestroyer = destroyGrid;
		}

		public void BuildGridContent()
		{
			throw new NotImplementedException();
		}
		public void BuildTabItems()
		{
			Tabs = new List<RibbonTabItem>();
			farSightTab = new FarSightTab();
			// The lambda reads IsClosing on each call, so the tab sees later changes rather than
			// the value at build time.
			farSightTab.RetrieveIsClosing = () => IsClosing;
			Tabs.Add(farSightTab);
		}

		public Button Button => PluginButton;
		
		public void ClosePlugin()
		{
			// IsClosing is set first, so anything the stop triggers already reads true through
			// RetrieveIsClosing.
			IsClosing = true;
			DestroyGrid();
		}

		private void DestroyGrid()
		{
			farSightTab.StopFarsightClient();
		}

		public string ErrorMessage => Resources.ERROR_IncompatibleDevice;

		public bool IsPluginAvailableWithinThisContext()
		{
			// Each availability check resets the closing flag, so a plugin closed earlier reports
			// false again. The plugin is offered in every context.
			IsClosing = false;
			return true;
		}

		private bool _isEnabled = true;

		public bool IsEnabled
		{
			get => _isEnabled;
			set => _isEnabled = value;
		}

		public int ID => 21;

		public System.Windows.Controls.Grid Panel
		{
			get => throw new NotImplementedException();
			set => throw new NotImplementedException();
		}

		public List<RibbonTabItem> Tabs { get; set; }

		private static readonly RibbonContextualTabGroup contextualTab = new RibbonContextualTabGroup()
		{
			Header = Resources.FARSIGHT_Name,
			Visibility = System.Windows.Visibility.Collapsed,
			Background = System.Windows.Media.Brushes.DeepSkyBlue,
			BorderBrush = System.Windows.Media.Brushes.DeepSkyBlue
		};

		public RibbonContextualTabGroup PluginContextualTabGroup => 
			contextualTab;

		/// <summary>
		/// Built once when the type loads. The icon is the remote resource bitmap, converted to a
		/// 32x32 WPF image.
		/// </summary>
		private static readonly Button PluginButton = new Fluent.Button()
		{
			Header = Resources.FARSIGHT_Name,
			LargeIcon =
				new System.Windows.Controls.Image()
				{
					Source = ImageResourceConverter.FromBitmapToImgSource(Resources.remote),
					Height = 32,
					Width = 32
				},
			ToolTip = new ScreenTip()
			{
				Title = Resources.FARSIGHT_Name,
				Text = Resources.FARSIGHT_Description,
				MaxWidth = 300
			}
		};

		public string PluginDescription => Resources.FARSIGHT_Description;

		private DorroVik.Core.Meter _currentEquipment = null;

		/// <summary>
		/// The meter is kept here and also handed to the tab, which must already exist.
		/// </summary>
		public void AssignEquipment(Meter Equipment)
		{
			_currentEquipment = Equipment;
			farSightTab.SetEquipment(_currentEquipment);
		}

		public void AssignDelegateToReturnEquipment(Action<Meter> retrievalFunction)
		{
			farSightTab.EquipmentReturn = retrievalFunction;
		}

		public void AssignDelegateToProjectRetrieval(Func<object> retrievalFunction)
		{
			farSightTab.ProjectRetriever = retrievalFunction;
		}

		public bool IsClosing { get; set; }
	}
}
