/*
 * WPF helpers for the parameter screens. There is an exception type for bad equipment, and a
 * converter that maps an observation kind to a Visibility using a bool[] parameter. A Grid serves
 * as a tab header showing the tab's icon and localized title, with a leading checkbox when IsPro
 * is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using System.Management;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace DorroVik.Param
{
	public class BadEquipmentException : Exception
	{
		public BadEquipmentException(string message) : base(message) { }
	}

	public class ObsToVisibilityConverter : IValueConverter
	{
		/// <summary>
		/// The parameter must be a bool[] of at least three entries: index 0 for Instantanea, 1 for
		/// Harmonicos and 2 for Flicker. Every other kind is collapsed.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			BlobSerializavel.Obs Observation = (BlobSerializavel.Obs)value;
			bool[] ObservationsEnabled = parameter as bool[];
			switch (Observation)
			{
				case BlobSerializavel.Obs.Instantanea:
					return ObservationsEnabled[0] ? Visibility.Visible : Visibility.Collapsed;
				case BlobSerializavel.Obs.Harmonicos:
					return ObservationsEnabled[1] ? Visibility.Visible : Visibility.Collapsed;
				case BlobSerializavel.Obs.Flicker:
					return ObservationsEnabled[2] ? Visibility.Visible : Visibility.Collapsed;
				default:
					return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// One-way binding only; converting back always gives null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

	public class HeaderGrid : Grid
	{
		private CheckBox _checkbox;
		private Image _image;
		private TextBlock _text;

		public bool IsChecked
		{
			// Without a checkbox (IsPro false), IsChecked always reads true and setting it has no
			// effect.
			get { return _checkbox == null ? true : _checkbox.IsChecked.Value; }
			set { if (_checkbox != null) _checkbox.IsChecked = value; }
		}

		public string TabName
		{
			get { return _text.Text; }
		}

		public HeaderGrid(DorroVik.Param.Controls.TabParametrizacao TabParam, bool IsPro = false)
		{
			// Builds an absolute pack URI to the icon resource inside the executing assembly.
			var image = "pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/" + TabParam.IconPath;
			var uriSource = new Uri(image, UriKind.Absolute);
			var bitmap = new BitmapImage(uriSource);
			_image = new Image { Source = bitmap, Height = 32, Width = 32 };
			_text = new TextBlock { Text = Utils.StringLocalizavel(TabParam.LocalizedHeader), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5, 2, 2, 2) };
			// col tracks the next free column. With IsPro the columns are checkbox 35, image 35
			// and text 105; without it they are image 35 and text 105, and the definitions are
			// added in that same order.
			int col = 0;
			if (IsPro)
			{
				_checkbox = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
				SetColumn(_checkbox, col++);
				ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
				Children.Add(_checkbox);
			}
			SetColumn(_image, col++);
			SetColumn(_text, col);
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(105) });
			Children.Add(_image);
			Children.Add(_text);
		}
	}
}
