/*
 * Password input controls that can reveal their text and bind it to device registers.
 * UnsafePasswordBox holds a masked PasswordBox and a plain TextBox in the same cell, shows one at
 * a time through a checkbox, and keeps both in step through its Text dependency property.
 * BindStringPasswordBox spreads a string over several registers in fixed-width slices.
 * BindIntPasswordBox binds one integer register through a Value property kept in step with Text.
 * Both pass their text through EncData and DecData when it is saved or restored as text.
 */
using PnPAL;
using PnPAL.Register;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorroVik.Controls
{
	public class BindStringPasswordBox : UnsafePasswordBox, IBindableField, IMultiValueConverter
	{
		#region Properties
		public IEnumerable<RegisterBase> Regs { get; private set; }
		public BindingExpressionBase bindExpression { get; set; }
		public object ValueAsObject
		{
			get
			{
				return this.Text;
			}
			set
			{
				this.Text = (string)value;
			}
		}
		#endregion Properties

		#region Methods
		public string GetTextValue()
		{
			return Utils.LoadXMLFile.EncData(Text);
		}

		public void SetTextValue(string value)
		{
			Text = Utils.LoadXMLFile.DecData(value);
		}
		#endregion Methods

		#region Constructors
		public BindStringPasswordBox(IEnumerable<RegisterBase> regs, int MaximumLength, UpdateSourceTrigger updateSourceTrigger)
		{
			this.Regs = regs;
			// MaxLength is set before binding because ConvertBack sizes the slices from it.
			pass.MaxLength = MaximumLength;

			var multiBinding = new MultiBinding
			{
				Converter = this,
				UpdateSourceTrigger = updateSourceTrigger,
				Mode = BindingMode.TwoWay
			};

			// Bindings are added in the order of regs, so values[i] in Convert and slot i in
			// ConvertBack refer to the same register.
			foreach (RegisterBase reg in regs)
			{
				var bind = new Binding
				{
					Source = reg,
					Mode = BindingMode.TwoWay,
					Path = new PropertyPath(Utils.ValuePath),
					NotifyOnTargetUpdated = true
				};

				multiBinding.Bindings.Add(bind);
            }

			bindExpression = SetBinding(UnsafePasswordBox.TextProperty, multiBinding);

			// Construction fails with PnPALException if the initial register values cannot be
			// moved into Text.
			if (bindExpression.Status == BindingStatus.UpdateTargetError)
			{
				throw new PnPALException();
			}
        }
		#endregion Constructor

		#region Methods
		//Joga os valores no campo somados em uma string de padding 0.
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			int count = values.Count();
			var str = "";
			for (int i = 0; i < count; ++i)
			{
				str += DataConversionHub.HexToStringWithNullCharacter((int?)values[i], 2);
			}
			// Cutting at the first null character removes the zero padding, and it also drops
			// anything stored after it in later registers.
			var nullCharacterIndex = str.IndexOf('\0');
			if (nullCharacterIndex != -1)
			{
				str = str.Substring(0, nullCharacterIndex);
			}
			return str;
		}

		//Pega os valores da string, joga convertido em HEX e separa em vários ints no array.
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			// The string is padded with null characters up to MaxLength; a longer string is not
			// shortened.
			var str = ((string)value).PadRight(pass.MaxLength, (char)0);

			var Qty = Regs.Count();
			object[] HexedArray = new object[Qty];
			// Each register takes MaxLength / count characters, so regs must not be empty. For
			// example, MaxLength 8 with 4 registers gives slices 0-1, 2-3, 4-5 and 6-7. Characters
			// past count × stepper are not written.
			int stepper = (pass.MaxLength / Qty);
			for (int i = 0; i < Qty; i++)
			{
				// Only the first element returned by StringToHex is stored for each slice.
				HexedArray[i] = DataConversionHub.StringToHex(str.Substring(stepper * i, stepper), 2)[0];
			}
			return HexedArray;
		}
		#endregion Methods
	}

	public class UnsafePasswordBox : UserControl
	{
		/// <summary>
		/// pass and visiblePass overlap in row 0, and only one is visible at a time.
		/// </summary>
		protected PasswordBox pass = new PasswordBox { Margin = new Thickness(0, 0, 0, 3), Height = 23, FlowDirection = FlowDirection.LeftToRight };
		protected TextBox visiblePass = new TextBox { Visibility = Visibility.Collapsed, Margin = new Thickness(0, 0, 0, 3), Height = 23 };

		#region Components
		internal CheckBox showPassCheckBox;
		#endregion


		//Text
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(UnsafePasswordBox), new PropertyMetadata(string.Empty, TextChangedCallback));
		private static void TextChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var targetControl = o as UnsafePasswordBox;
			var str = (string)e.NewValue;

			// The comparison stops the loop in which setting Password raises PasswordChanged,
			// which would set Text again.
			if (targetControl.pass.Password != str)
				targetControl.pass.Password = str;
		}

		public event EventHandler PasswordChanged;

		public UnsafePasswordBox()
		{
			showPassCheckBox = new CheckBox { Content = Utils.StringLocalizavel("SHOW_Password"), Margin = new Thickness(0, 0, 0, 0), VerticalContentAlignment = VerticalAlignment.Center };
			showPassCheckBox.Checked += ShowPassBtn_Checked;
			showPassCheckBox.Unchecked += ShowPassBtn_Unchecked;

			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition());
			grid.RowDefinitions.Add(new RowDefinition());

			grid.Children.Add(pass);
			grid.Children.Add(visiblePass);
			grid.Children.Add(showPassCheckBox);

			Grid.SetRow(pass, 0);
			Grid.SetRow(visiblePass, 0);
			Grid.SetRow(showPassCheckBox, 1);

			Content = grid;

			pass.PasswordChanged += pass_PasswordChanged;
			visiblePass.TextChanged += VisiblePass_TextChanged;

			//BorderBrush Binding
			BorderBrush = pass.BorderBrush;
			// The control's BorderBrush starts as the inner box's default and is then bound
			// one-way into it, so setting BorderBrush on this control recolors the PasswordBox.
			pass.SetBinding(BorderBrushProperty, new Binding
			{
				Source = this,
				Path = new PropertyPath("BorderBrush"),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				Mode = BindingMode.OneWay
			});
		}

		private void ShowPassBtn_Unchecked(object sender, RoutedEventArgs e)
		{
			//Password Hidden
			pass.Visibility = Visibility.Visible;
			// Copies the current Text into the masked box when hiding.
			pass.Password = Text;
			visiblePass.Visibility = Visibility.Collapsed;
			showPassCheckBox.Content = Utils.StringLocalizavel("SHOW_Password");
		}

		private void ShowPassBtn_Checked(object sender, RoutedEventArgs e)
		{
			//Password Shown
			pass.Visibility = Visibility.Collapsed;
			// visiblePass is filled only here, when the box is checked, from the current Text.
			visiblePass.Text = Text;
			visiblePass.Visibility = Visibility.Visible;
			showPassCheckBox.Content = Utils.StringLocalizavel("HIDE_Password");
		}

		private void VisiblePass_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Edits in the visible box update Text, and the Text callback mirrors them into pass.
			Text = visiblePass.Text;
		}

		private void pass_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// Text follows every masked edit, and subscribers such as BindIntPasswordBox are then
			// notified.
			Text = pass.Password;
			if (PasswordChanged != null)
				PasswordChanged(sender, e);
		}
	}

	public class BindIntPasswordBox : UnsafePasswordBox, IBindableField, IValueConverter
	{
		#region Properties
		public RegisterBase Reg { get; private set; }

		public BindingExpressionBase bindExpression { get; set; }
		public object ValueAsObject
		{
			get
			{
				return this.Text;
			}
			set
			{
				this.Text = (string)value;
			}
		}
		#endregion Properties

		#region Methods
		public string GetTextValue()
		{
			return Utils.LoadXMLFile.EncData(Text);
		}

		public void SetTextValue(string value)
		{
			Text = Utils.LoadXMLFile.DecData(value);
		}
		#endregion Methods

		#region Dependency
		/// <summary>
		/// Registered under the name in Utils.ValuePath; this property, not Text, is the binding
		/// target for the register.
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(Utils.ValuePath, typeof(int?), typeof(BindIntPasswordBox), new PropertyMetadata(null, ValueChanged));
		private static void ValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
		{
			var targetControl = o as BindIntPasswordBox;
			var newValue = e.NewValue as int?;

			// A null register value clears the text; otherwise the number's string form is shown.
			if (newValue == null)
				targetControl.Text = null;
			else
				targetControl.Text = newValue.ToString();
		}
		#endregion Dependency

		#region Constructor
		public BindIntPasswordBox(RegisterBase r, int max, UpdateSourceTrigger u)
		{
			this.Reg = r;
			this.pass.MaxLength = max;
			// Typing in the box pushes parsed numbers back into Value, which the two-way binding
			// writes to the register.
			this.PasswordChanged += BindIntPasswordBox_PasswordChanged;

			Binding valueBinding = new Binding
			{
				Mode = BindingMode.TwoWay,
				Source = Reg,
				UpdateSourceTrigger = u,
				Path = new PropertyPath(Utils.ValuePath),
				ConverterCulture = System.Globalization.CultureInfo.CurrentCulture,
				Converter = this,
				NotifyOnTargetUpdated = true
			};

			bindExpression = SetBinding(BindIntPasswordBox.ValueProperty, valueBinding);

			if (bindExpression.Status == BindingStatus.UpdateTargetError)
			{
				throw new PnPALException();
			}
		}
		#endregion Constructor

		#region Methods
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Sets Text as a side effect and passes the value through unchanged, as ConvertBack
			// does in the other direction.
			Text = value == null ? null : value.ToString();
			return value;
		}

		private void BindIntPasswordBox_PasswordChanged(object sender, EventArgs e)
		{
			int parsed;
			// Empty text sets Value to null and a valid integer sets it to that number. Text that
			// does not parse leaves Value unchanged, so "12a" writes nothing. SetCurrentValue
			// keeps the binding in place.
			if (string.IsNullOrEmpty(Text))
				SetCurrentValue(ValueProperty, null);
			else if (int.TryParse(Text, out parsed))
				SetCurrentValue(ValueProperty, parsed);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value;
		}
		#endregion Methods
	}

}
