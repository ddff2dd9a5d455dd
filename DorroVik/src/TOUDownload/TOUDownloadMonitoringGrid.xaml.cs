/*
 * Grid that takes its row limit and its quantity and rate name lists from the constructor, and its
 * group collection from the real-time handler's Grupos. All four are assigned before
 * InitializeComponent, so they already hold values while the markup loads.
 */
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.StatusServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.TOUDownload
{
	public partial class TOUDownloadMonitoringGrid : Grid
	{
		public ObservableCollection<Grupo> Groups
		{
			get;
			set;
		}

		public int MaxRows
		{
			get;
			set;
		}

		public IEnumerable<string> QuantityNames
		{
			get;
			set;
		}

		public IEnumerable<string> RateNames
		{
			get;
			set;
		}

		public TOUDownloadMonitoringGrid(RealTimeHandler rth, int numberOfRows, IEnumerable<string> names, IEnumerable<string> rateNames)
		{
			Groups = rth.Grupos;
			MaxRows = numberOfRows;
			QuantityNames = names;
			RateNames = rateNames;
			InitializeComponent();
		}
	}
}
