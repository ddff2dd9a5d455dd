using DorroVik.Data;
using DorroVik.Properties;
using static DorroVik.Relatorios.ReportExport;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DorroVik.DataView.Reports;

public class WeekInformation
{
	public string Period { get; set; }

	public string PqPeriod { get; set; }

	public int ValidRecords { get; set; }

	public int PqValidRecords { get; set; }
}
public class PhaseIndicator
{
	public float Limit { get; set; }

	public float Va { get; set; }

	public float Vb { get; set; }

	public float Vc { get; set; }

	public PhaseIndicator()
	{
		Va = (Vb = (Vc = float.NaN));
	}

	public float GetValueByIndex(int index)
	{
		if (index > 2)
		{
			return float.NaN;
		}
		return index switch
		{
			1 => Vb, 
			0 => Va, 
			_ => Vc, 
		};
	}
}
public class MonthDigestReportView : Grid, IComponentConnector
{
	public readonly MonthDigestReportLogic _logic;

	internal TextBlock txtDadosAnalise;

	internal Grid HeaderGrid;

	internal TextBlock TxtAreaName;

	internal TextBlock TxtNumSerie;

	internal TextBlock TxtPeriodDate;

	internal TextBlock TxtIntRegistros;

	internal TextBlock TxtTotalRecords;

	internal TextBlock ClientInfo;

	internal TextBlock NominalVoltage;

	internal TextBlock VoltageRange;

	internal Grid IndicatorsTable;

	internal TextBlock DrpLimit;

	internal TextBlock DrcLimit;

	internal TextBlock DrpFirstWeek;

	internal TextBlock DrcFirstWeek;

	internal TextBlock DrpSecondWeek;

	internal TextBlock DrcSecondWeek;

	internal TextBlock DrpThirdWeek;

	internal TextBlock DrcThirdWeek;

	internal TextBlock DrpFourthWeek;

	internal TextBlock DrcFourthWeek;

	internal TextBox VoltageConformityComments;

	internal TextBlock FdLimit;

	internal TextBlock FdFirstWeek;

	internal TextBlock FdSecondWeek;

	internal TextBlock FdThirdWeek;

	internal TextBlock FdFourthWeek;

	internal TextBox UnbalanceComments;

	internal TextBlock PstLimit;

	internal TextBlock PstAFirstWeek;

	internal TextBlock PstBFirstWeek;

	internal TextBlock PstCFirstWeek;

	internal TextBlock PstASecondWeek;

	internal TextBlock PstBSecondWeek;

	internal TextBlock PstCSecondWeek;

	internal TextBlock PstAThirdWeek;

	internal TextBlock PstBThirdWeek;

	internal TextBlock PstCThirdWeek;

	internal TextBlock PstAFourthWeek;

	internal TextBlock PstBFourthWeek;

	internal TextBlock PstCFourthWeek;

	internal TextBox FlickerComments;

	internal TextBlock DttLimit;

	internal TextBlock DttpLimit;

	internal TextBlock DttiLimit;

	internal TextBlock Dtt3Limit;

	internal Grid DttFirstWeek;

	internal Grid DttpFirstWeek;

	internal Grid DttiFirstWeek;

	internal Grid Dtt3FirstWeek;

	internal Grid DttSecondWeek;

	internal Grid DttpSecondWeek;

	internal Grid DttiSecondWeek;

	internal Grid Dtt3SecondWeek;

	internal Grid DttThirdWeek;

	internal Grid DttpThirdWeek;

	internal Grid DttiThirdWeek;

	internal Grid Dtt3ThirdWeek;

	internal Grid DttFourthWeek;

	internal Grid DttpFourthWeek;

	internal Grid DttiFourthWeek;

	internal Grid Dtt3FourthWeek;

	internal TextBox HarmonicsComments;

	internal TextBlock FiLimit;

	internal TextBlock FiValue;

	internal TextBox DisturbanceComments;

	internal Grid PeriodGrid;

	internal TextBlock FirstWeekPeriod;

	internal TextBlock SecondWeekPeriod;

	internal TextBlock ThirdWeekPeriod;

	internal TextBlock FourthWeekPeriod;

	internal TextBlock FirstWeekRecords;

	internal TextBlock SecondWeekRecords;

	internal TextBlock ThirdWeekRecords;

	internal TextBlock FourthWeekRecords;

	internal TextBlock FirstWeekRecordsPQ;

	internal TextBlock SecondWeekRecordsPQ;

	internal TextBlock ThirdWeekRecordsPQ;

	internal TextBlock FourthWeekRecordsPQ;

	internal StackPanel FooterPanel;

	private bool _contentLoaded;

	public string ClientNameText => TryReadTextByName("TxtNomeValue") 
		?? TryReadTextByName("TxtNome") 
		?? ReadClientHeaderCell(0, 1);

	public string ClientInfoText => TryReadTextByName("TxtClientInfoValue")
		?? TryReadTextByName("TxtClientInfo")
		?? ReadClientHeaderCell(1, 1);

	private string ReadClientHeaderCell(int rowIndex, int columnIndex)
	{
		if (FindName("ClientInfo") is not FrameworkElement clientInfoElement)
		{
			return null;
		}

		if (clientInfoElement.Parent is not Grid clientInfoGrid)
		{
			return null;
		}

		if (GetChildByPosition(clientInfoGrid, 1, 1) is not Grid clientDetailsGrid)
		{
			return null;
		}

		return ReadElementText(GetChildByPosition(clientDetailsGrid, rowIndex, columnIndex));
	}

	private string TryReadTextByName(string elementName)
	{
		return ReadElementText(FindName(elementName));
	}

	private static string ReadElementText(object element)
	{
		if (element is TextBox textBox)
		{
			return textBox.Text?.Trim();
		}

		if (element is TextBlock textBlock)
		{
			return textBlock.Text?.Trim();
		}

		if (element is Label label)
		{
			return label.Content?.ToString().Trim();
		}

		return null;
	}

	public MonthDigestComments CollectComments()
	{
		var commentsColumnIndex = -1;

		// Locate "Comentários" column dynamically, because columns may move if table layout changes.
		for (var colIdx = 0; colIdx < IndicatorsTable.ColumnDefinitions.Count; colIdx++)
		{
			if (GetChildByPosition(IndicatorsTable, 0, colIdx) is not TextBlock headerCell)
			{
				continue;
			}

			var header = headerCell.Text?.Trim();
			if (!string.IsNullOrEmpty(header) &&
				string.Equals(header, "Comentários", StringComparison.CurrentCultureIgnoreCase))
			{
				commentsColumnIndex = colIdx;
				break;
			}
		}

		string ReadCommentFromRow(int rowIndex)
		{
			if (commentsColumnIndex < 0)
			{
				return string.Empty;
			}

			var comments = GetChildByPosition(IndicatorsTable, rowIndex, commentsColumnIndex);

			if (comments is TextBox textBox)
			{
				return textBox.Text?.Trim() ?? string.Empty;
			}

			return comments is TextBlock textBlock ? textBlock.Text?.Trim() ?? string.Empty : string.Empty;
		}

		return new MonthDigestComments
		{
			VoltageSteady = ReadCommentFromRow(1),
			Unbalance = ReadCommentFromRow(2),
			Flicker = ReadCommentFromRow(4),
			Harmonics = ReadCommentFromRow(5),
			Vtcds = ReadCommentFromRow(6)
		};
	}

	public SuperBlob Blob => _logic.DataSource;

	public string AreaName => _logic.DataSource.AreaName ?? "---";

	public MonthDigestReportView(SuperBlob blob)
	{
		_logic = new MonthDigestReportLogic(blob);
		InitializeComponent();
		WriteBlobInformation();
		PopulateTable();
		PopulateWeekPeriods();
		PopulateVoltageInformation();
	}

	private void WriteBlobInformation()
	{
		TxtAreaName.Text = _logic.AreaName;
		TxtNumSerie.Text = _logic.EquipName + " " + _logic.Model + " " + _logic.Serial;
		TxtPeriodDate.Text = _logic.Period;
		TxtIntRegistros.Text = _logic.LogInterval.ToString();
		TxtTotalRecords.Text = _logic.ValidRecords.ToString();
	}

	private void PopulateTable()
	{
		for (var row = 1; row < 7; row++)
		{
			if (row == 3)
			{
				continue;
			}

			for (var i = 2; i < 7; i++)
			{
				var uiElement = GetChildByPosition(IndicatorsTable, row, i);
				
				if (uiElement is Grid grid)
				{
					if (row == 1)
					{
						if (GetChildByPosition(grid, 0, 0) is TextBlock text && GetChildByPosition(grid, 1, 0) is TextBlock text2)
						{
							text.Text = _logic.Drp[i - 2].ToF2StringAvoidNaN();
							text2.Text = _logic.Drc[i - 2].ToF2StringAvoidNaN();
						}
					}
					else if (row == 4)
					{
						for (var j = 0; j < 3; j++)
						{
							if (GetChildByPosition(grid, 0, j) is TextBlock text3)
							{
								text3.Text = _logic.Pst95[i - 3].GetValueByIndex(j).ToF2StringAvoidNaN();
							}
						}
					}
					else if (row == 5)
					{
						var gridAFirstWeek = GetChildByPosition(grid, 0, 0);
						var gridASecondWeek = GetChildByPosition(grid, 1, 0);
						var gridAThirdWeek = GetChildByPosition(grid, 2, 0);
						var gridAFourthWeek = GetChildByPosition(grid, 3, 0);

						if (i == 2 && gridAFirstWeek is TextBlock text6)
						{
							text6.Text = _logic.Dtt95[0].Limit.ToF2StringAvoidNaN();
							((TextBlock)gridASecondWeek).Text = _logic.Dttp95[0].Limit.ToF2StringAvoidNaN();
							((TextBlock)gridAThirdWeek).Text = _logic.Dtti95[0].Limit.ToF2StringAvoidNaN();
							((TextBlock)gridAFourthWeek).Text = _logic.Dtt395[0].Limit.ToF2StringAvoidNaN();

						}
						else if (gridAFirstWeek is Grid)
						{
							for (var k = 0; k < 3; k++)
							{
								((Grid)gridAFirstWeek).ColumnDefinitions.Add(new ColumnDefinition());
								((Grid)gridASecondWeek).ColumnDefinitions.Add(new ColumnDefinition());
								((Grid)gridAThirdWeek).ColumnDefinitions.Add(new ColumnDefinition());
								((Grid)gridAFourthWeek).ColumnDefinitions.Add(new ColumnDefinition());

								var text = new TextBlock
								{
									Text = _logic.Dtt95[i - 3].GetValueByIndex(k).ToF2StringAvoidNaN(),
									TextAlignment = TextAlignment.Center
								};

								Grid.SetRow(text, 0);
								Grid.SetColumn(text, k);

								((Grid)gridAFirstWeek).Children.Add(text);

								var text2 = new TextBlock
								{
									Text = _logic.Dttp95[i - 3].GetValueByIndex(k).ToF2StringAvoidNaN(),
									TextAlignment = TextAlignment.Center
								};

								Grid.SetRow(text2, 0);
								Grid.SetColumn(text2, k);

								((Grid)gridASecondWeek).Children.Add(text2);

								var text3 = new TextBlock
								{
									Text = _logic.Dtti95[i - 3].GetValueByIndex(k).ToF2StringAvoidNaN(),
									TextAlignment = TextAlignment.Center
								};

								Grid.SetRow(text3, 0);
								Grid.SetColumn(text3, k);

								((Grid)gridAThirdWeek).Children.Add(text3);

								var text4 = new TextBlock
								{
									Text = _logic.Dtt395[i - 3].GetValueByIndex(k).ToF2StringAvoidNaN(),
									TextAlignment = TextAlignment.Center
								};

								Grid.SetRow(text4, 0);
								Grid.SetColumn(text4, k);

								((Grid)gridAFourthWeek).Children.Add(text4);
							}
						}
					}
				}
				else if (uiElement is TextBlock)
				{
					switch (row)
					{
						case 2:
							((TextBlock)uiElement).Text = _logic.Fd95[i - 2].ToF2StringAvoidNaN();
							break;
						case 4:
							((TextBlock)uiElement).Text = _logic.Pst95[0].Limit.ToF2StringAvoidNaN();
							break;
						case 6:
							if (i <= 3)
							{
								if (i == 2)
								{
									((TextBlock)uiElement).Text = _logic.Fi[0].ToF2StringAvoidNaN();
								}
								else if (i == 3)
								{
									((TextBlock)uiElement).Text = _logic.Fi[1].ToF2StringAvoidNaN();
								}
							}
							break;
					}
				}
			}
		}
	}

	private UIElement GetChildByPosition(Grid grid, int row, int column)
	{
		var uiElement = grid.Children.Cast<UIElement>().FirstOrDefault((UIElement x) => Grid.GetRow(x) == row && Grid.GetColumn(x) == column);
		
		if (uiElement is Border border)
		{
			return border.Child;
		}

		return uiElement;
	}

	private void PopulateWeekPeriods()
	{
		for (var i = 0; i < 4; i++)
		{
			for (var j = 1; j < 4; j++)
			{
				var textBlock = (TextBlock)GetChildByPosition(PeriodGrid, i + 1, j);
				
				if (textBlock != null)
				{
					if (j == 1)
					{
						textBlock.Text = string.Equals(_logic.WeekInfos[i].Period, "---") ? _logic.WeekInfos[i].PqPeriod : _logic.WeekInfos[i].Period;
					}
					else if (j == 2)
					{
						textBlock.Text = _logic.WeekInfos[i].ValidRecords.ToString();
					}
					else if (j == 3)
					{
						textBlock.Text = _logic.WeekInfos[i].PqValidRecords.ToString();
					}
				}
			}
		}
	}

	private void PopulateVoltageInformation()
	{
		NominalVoltage.Text = Aneel.Default.NominalVoltage.ToString("F2");
		VoltageRange.Text = Aneel.Default.DisturbancesNominalVoltage switch
		{
			0 => "Tensão nominal igual ou inferior a 1kV", 
			1 => "Tensão nominal maior que 1kV e inferior a 69kV", 
			_ => "Tensão nominal igual ou maior que 69kV e inferior a 230kV", 
		};
	}

	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	public void InitializeComponent()
	{
		if (!_contentLoaded)
		{
			_contentLoaded = true;
			var resourceLocator = new Uri("/DorroVik;component/tools/dataview/reports/monthdigest/monthdigestreportview.xaml", UriKind.Relative);
			Application.LoadComponent(this, resourceLocator);
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	[DebuggerNonUserCode]
	[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
	void IComponentConnector.Connect(int connectionId, object target)
	{
		switch (connectionId)
		{
			case 1:
				txtDadosAnalise = (TextBlock)target;
				break;
			case 2:
				HeaderGrid = (Grid)target;
				break;
			case 3:
				TxtAreaName = (TextBlock)target;
				break;
			case 4:
				TxtNumSerie = (TextBlock)target;
				break;
			case 5:
				TxtPeriodDate = (TextBlock)target;
				break;
			case 6:
				TxtIntRegistros = (TextBlock)target;
				break;
			case 7:
				TxtTotalRecords = (TextBlock)target;
				break;
			case 8:
				ClientInfo = (TextBlock)target;
				break;
			case 9:
				NominalVoltage = (TextBlock)target;
				break;
			case 10:
				VoltageRange = (TextBlock)target;
				break;
			case 11:
				IndicatorsTable = (Grid)target;
				break;
			case 12:
				DrpLimit = (TextBlock)target;
				break;
			case 13:
				DrcLimit = (TextBlock)target;
				break;
			case 14:
				DrpFirstWeek = (TextBlock)target;
				break;
			case 15:
				DrcFirstWeek = (TextBlock)target;
				break;
			case 16:
				DrpSecondWeek = (TextBlock)target;
				break;
			case 17:
				DrcSecondWeek = (TextBlock)target;
				break;
			case 18:
				DrpThirdWeek = (TextBlock)target;
				break;
			case 19:
				DrcThirdWeek = (TextBlock)target;
				break;
			case 20:
				DrpFourthWeek = (TextBlock)target;
				break;
			case 21:
				DrcFourthWeek = (TextBlock)target;
				break;
			case 22:
				VoltageConformityComments = (TextBox)target;
				break;
			case 23:
				FdLimit = (TextBlock)target;
				break;
			case 24:
				FdFirstWeek = (TextBlock)target;
				break;
			case 25:
				FdSecondWeek = (TextBlock)target;
				break;
			case 26:
				FdThirdWeek = (TextBlock)target;
				break;
			case 27:
				FdFourthWeek = (TextBlock)target;
				break;
			case 28:
				UnbalanceComments = (TextBox)target;
				break;
			case 29:
				PstLimit = (TextBlock)target;
				break;
			case 30:
				PstAFirstWeek = (TextBlock)target;
				break;
			case 31:
				PstBFirstWeek = (TextBlock)target;
				break;
			case 32:
				PstCFirstWeek = (TextBlock)target;
				break;
			case 33:
				PstASecondWeek = (TextBlock)target;
				break;
			case 34:
				PstBSecondWeek = (TextBlock)target;
				break;
			case 35:
				PstCSecondWeek = (TextBlock)target;
				break;
			case 36:
				PstAThirdWeek = (TextBlock)target;
				break;
			case 37:
				PstBThirdWeek = (TextBlock)target;
				break;
			case 38:
				PstCThirdWeek = (TextBlock)target;
				break;
			case 39:
				PstAFourthWeek = (TextBlock)target;
				break;
			case 40:
				PstBFourthWeek = (TextBlock)target;
				break;
			case 41:
				PstCFourthWeek = (TextBlock)target;
				break;
			case 42:
				FlickerComments = (TextBox)target;
				break;
			case 43:
				DttLimit = (TextBlock)target;
				break;
			case 44:
				DttpLimit = (TextBlock)target;
				break;
			case 45:
				DttiLimit = (TextBlock)target;
				break;
			case 46:
				Dtt3Limit = (TextBlock)target;
				break;
			case 47:
				DttFirstWeek = (Grid)target;
				break;
			case 48:
				DttpFirstWeek = (Grid)target;
				break;
			case 49:
				DttiFirstWeek = (Grid)target;
				break;
			case 50:
				Dtt3FirstWeek = (Grid)target;
				break;
			case 51:
				DttSecondWeek = (Grid)target;
				break;
			case 52:
				DttpSecondWeek = (Grid)target;
				break;
			case 53:
				DttiSecondWeek = (Grid)target;
				break;
			case 54:
				Dtt3SecondWeek = (Grid)target;
				break;
			case 55:
				DttThirdWeek = (Grid)target;
				break;
			case 56:
				DttpThirdWeek = (Grid)target;
				break;
			case 57:
				DttiThirdWeek = (Grid)target;
				break;
			case 58:
				Dtt3ThirdWeek = (Grid)target;
				break;
			case 59:
				DttFourthWeek = (Grid)target;
				break;
			case 60:
				DttpFourthWeek = (Grid)target;
				break;
			case 61:
				DttiFourthWeek = (Grid)target;
				break;
			case 62:
				Dtt3FourthWeek = (Grid)target;
				break;
			case 63:
				HarmonicsComments = (TextBox)target;
				break;
			case 64:
				FiLimit = (TextBlock)target;
				break;
			case 65:
				FiValue = (TextBlock)target;
				break;
			case 66:
				DisturbanceComments = (TextBox)target;
				break;
			case 67:
				PeriodGrid = (Grid)target;
				break;
			case 68:
				FirstWeekPeriod = (TextBlock)target;
				break;
			case 69:
				SecondWeekPeriod = (TextBlock)target;
				break;
			case 70:
				ThirdWeekPeriod = (TextBlock)target;
				break;
			case 71:
				FourthWeekPeriod = (TextBlock)target;
				break;
			case 72:
				FirstWeekRecords = (TextBlock)target;
				break;
			case 73:
				SecondWeekRecords = (TextBlock)target;
				break;
			case 74:
				ThirdWeekRecords = (TextBlock)target;
				break;
			case 75:
				FourthWeekRecords = (TextBlock)target;
				break;
			case 76:
				FirstWeekRecordsPQ = (TextBlock)target;
				break;
			case 77:
				SecondWeekRecordsPQ = (TextBlock)target;
				break;
			case 78:
				ThirdWeekRecordsPQ = (TextBlock)target;
				break;
			case 79:
				FourthWeekRecordsPQ = (TextBlock)target;
				break;
			case 80:
				FooterPanel = (StackPanel)target;
				break;
			default:
				_contentLoaded = true;
				break;
		}
	}
}
public static class ExtensionHelpers
{
	public static string ToF2StringAvoidNaN(this float value)
	{
		if (!float.IsNaN(value))
		{
			return value.ToString("F2");
		}
		return "---";
	}

	public static string ToStringValue(this object value)
	{
		if (value is float f)
		{
			return f.ToF2StringAvoidNaN();
		}
		return value.ToString();
	}
}
