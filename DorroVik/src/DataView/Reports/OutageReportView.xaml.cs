/*
 * Lays out the outage table page by page for the multi-page report. The first page holds up to 30
 * rows plus the comments control in its header, and each later page holds up to 33 rows. Every
 * PageContent call builds a fresh view from the same blob and fills its stack with a table header,
 * the rows and a table bottom. The comment members act on the single comments control kept by the
 * logic object.
 */
using DorroVik.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace DorroVik.DataView.Reports
{
	/// <summary>
	/// Interaction logic for OutageReportView.xaml
	/// </summary>
	public partial class OutageReportView : Grid, IMultiPageReport, IReportWithComments
	{
		private const string OutageReportTitle = "RELATÓRIO DE FALTAS DE ENERGIA";
		private const int OutagesPerPage = 33;
		private const int OutagesFirstPage = 30;

		public OutageReportLogic _logic { get; set; }

		public OutageReportView(SuperBlob blob)
		{
			_logic = new OutageReportLogic(blob);
			InitializeComponent();
		}

		private string EquipName
		{
			get
			{
				if (_logic.DataSource.EquipmentDescription.Equipamento == null)
				{
					return "Dados não disponíveis";
				}
				else
				{
					return _logic.DataSource.EquipmentDescription.Equipamento.Name;
				}
			}
		}

		private string Model
		{
			get
			{
				if (_logic.DataSource.EquipmentDescription.Modelo == null)
				{
					return " ";
				}
				else
				{
					return _logic.DataSource.EquipmentDescription.Modelo.Name;
				}
			}
		}

		private string Serial
		{
			get
			{
				if (string.IsNullOrEmpty(_logic.DataSource.ExtendedSerialNumber))
				{
					return _logic.DataSource.SerialNumber.ToString() ?? "-";
				}
				else
				{
					return _logic.DataSource.ExtendedSerialNumber;
				}
			}
		}

		public string EquipmentID => EquipName + " " + Model + " " + Serial;


		public Grid PageContent(int pageIndex)
		{
			OutageReportView view = new OutageReportView(_logic.DataSource);

			if (pageIndex == 0)
			{
				(_logic.Comments.Parent as Panel)?.Children.Remove(_logic.Comments);
				Grid.SetColumn(_logic.Comments, 2);
				Grid.SetRowSpan(_logic.Comments, 4);
				view.grdHeader.Children.Add(_logic.Comments);

				if (_logic.OutagesCount > 0)
				{
					view.mainStack.Children.Add(new OutageTableHeader()); //inserido por último, os comentários serão exibidos antes

					int max = _logic.OutagesCount >= OutagesFirstPage ? OutagesFirstPage : _logic.OutagesCount;
					for (int i = 0; i < max; i++)
					{
						view.mainStack.Children.Add(new OutageElement(_logic.Outages.ElementAt(i), i + 1));
					}

					view.mainStack.Children.Add(new OutageTableBottom());
				}
			}
			else
			{
				view.mainStack.Children.Clear();
				view.mainStack.Children.Add(new OutageTableHeader()); //inserido por último, os comentários serão exibidos antes
				// For pageIndex 2 the start index is 30 + 33 = 63, which is displayed as row 64.
				// max takes the remaining outages, capped at 33.
				int startIndex = OutagesFirstPage + (pageIndex - 1) * OutagesPerPage;
				int max = _logic.OutagesCount - startIndex >= OutagesPerPage ? OutagesPerPage : _logic.OutagesCount - startIndex;
				for (int i = 0; i < max; i++)
				{
					int index = OutagesFirstPage + (pageIndex - 1) * OutagesPerPage + i;
					view.mainStack.Children.Add(new OutageElement(_logic.Outages.ElementAt(index), index + 1));
				}

				view.mainStack.Children.Add(new OutageTableBottom());
			}

			return view;
		}


		public int PageCount
		{
			get
			{
				// For example, 63 outages give 2 + 32 / 33 = 2 pages (30 + 33 rows), and 64
				// outages give 2 + 33 / 33 = 3 pages.
				if (_logic.Outages.Count <= OutagesFirstPage) return 1;
				else return 2 + (_logic.Outages.Count - OutagesFirstPage - 1) / OutagesPerPage;
			}
		}

		public string AreaName => _logic.AreaName;

		public bool HasPreferences => false;

		public string ReportTitle => OutageReportTitle;

		public void Dispose()
		{
		}

		public void ReloadWithComments(string comments)
		{
			_logic.Comments.stkComments.Visibility = Visibility.Visible;
			_logic.Comments.txtComments.Text = comments;
		}

		public void HideComments()
		{
			_logic.Comments.stkComments.Visibility = Visibility.Collapsed;
		}

		public string GetCurrentComments()
		{
			return _logic.Comments.txtComments.Text;
		}

		public bool IsCommentEnabled => _logic.Comments.stkComments.Visibility == Visibility.Visible;

	}
}
