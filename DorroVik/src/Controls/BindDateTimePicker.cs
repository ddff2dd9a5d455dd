/*
 * Builds WPF date pickers that are bound to meter registers, and composes them into an optional
 * start/stop interval and into a picker with a clock-sync button. BindDateTimePicker binds its
 * Value in one of two ways: to several registers through a supplied multi-value converter, or to
 * one register through its own Convert/ConvertBack, which decode the register value and apply a
 * time zone and daylight offset read from other registers. BindDateInterval places one or two such
 * pickers in the base grid next to a checkbox, treats equal start and stop as the disabled state,
 * and serializes itself as "start;stop;checked" text. BindDateTimePickerSync wraps one picker in a
 * two-column grid and forwards its IBindableField and converter members to it. On a button click
 * or an Update call it writes the PC clock into the picker and pushes it to the source.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PnPAL.Register;
using DorroVik.Param.Controls;
using PnPAL;
using DorroVik.Param.Converters;
using DorroVik.Core;
using DorroVik.Param;
using Xceed.Wpf.Toolkit;

namespace DorroVik.Controls
{
    // Definido para ser usado nas tabelas destas telas
    internal class BindDateInterval : DateIntervalPicker, IBindableField
    {
        /// <summary>
        /// Null when the single-date constructor was used. The members that touch it check for null
        /// first and then work with DateStop alone.
        /// </summary>
        public BindDateTimePicker DateStart { get; set; }
        public BindDateTimePicker DateStop { get; set; }
        /// <summary>
        /// Checked means a real interval. Unchecked means the interval is collapsed to start equal
        /// to stop, and in the two-date form both pickers are disabled.
        /// </summary>
        public CheckBox Enabled { get; set; }
        public BindingExpressionBase bindExpression { get; set; }
        /// <summary>
        /// Each date is written as a TimeSpan built from its DateTime ticks, so 2 January of year 1
        /// at 03:00 becomes "1.03:00:00". The checkbox's bool? prints "True", "False", or an empty
        /// string when null. Without a start picker the first field is the literal "0". Value.Value
        /// throws if a picker holds no date.
        /// </summary>
        public string GetTextValue()
        {
            if (DateStart != null)
            {
                TimeSpan start = new TimeSpan(DateStart.Value.Value.Ticks);
                TimeSpan stop = new TimeSpan(DateStop.Value.Value.Ticks);
                return start.ToString() + ";" + stop.ToString() + ";" + Enabled.IsChecked.ToString();
            }
            else
            {
                TimeSpan stop = new TimeSpan(DateStop.Value.Value.Ticks);
                return "0;" + stop.ToString() + ";" + Enabled.IsChecked.ToString();
            }
        }
        private string _fakeText;
        public void SetTextValue(string value)
        {
            _fakeText = value;
            if (!string.IsNullOrEmpty(value))
            {
                // At least three ';'-separated fields are required, because ElementAt throws on
                // fewer. A field that fails TryParse silently leaves zero ticks or false.
                string[] texto = value.Split(new char[] { ';' });
                TimeSpan start;
                TimeSpan.TryParse(texto.ElementAt(0).ToString(), out start);
                TimeSpan stop;
                TimeSpan.TryParse(texto.ElementAt(1).ToString(), out stop);
                bool habilitado;
                bool.TryParse(texto.ElementAt(2).ToString(), out habilitado);
                // The checkbox is set before the dates because, in the two-date form, its
                // Unchecked handler copies the start into the stop. Assigning the parsed dates
                // afterwards keeps that copy from overwriting them.
                Enabled.IsChecked = habilitado;
                if (DateStart != null)
                    DateStart.Value = new DateTime(start.Ticks);
                DateStop.Value = new DateTime(stop.Ticks);
            }
        }
        /// <summary>
        /// Re-reads both pickers from their bound registers, then derives the checkbox from the
        /// data. Equal start and stop turns it off and any difference turns it on, and through the
        /// handlers that disables or enables the pickers. In single-date mode the checkbox is left
        /// as it is.
        /// </summary>
        internal void UpdateView()
        {
            BindingOperations.GetBindingExpressionBase(this.DateStop, BindDateTimePicker.ValueProperty).UpdateTarget();
            if (DateStart != null)
            {
                BindingOperations.GetBindingExpressionBase(this.DateStart, BindDateTimePicker.ValueProperty).UpdateTarget();
                if (DateStart.Value.Value.CompareTo(DateStop.Value.Value) == 0)
                {
                    Enabled.IsChecked = false;
                }
                else
                {
                    Enabled.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Single-date layout: row 0 of the base grid, where a start picker would go, is collapsed
        /// to zero height. The stop picker goes to row 1, column 1, and the checkbox spans row 2.
        /// Both checkbox events go to Enabled_Checked, so unchecking only disables the picker and
        /// does not change its date.
        /// </summary>
        public BindDateInterval(Meter e, RegisterBase[] stopDate, IMultiValueConverter stopConverter, UpdateSourceTrigger u, string habText) : base()
        {
            DateStop = new BindDateTimePicker(e, stopDate, u, stopConverter);
            DateStop.Height = 25;
            DateStop.Margin = new Thickness(5, 5, 5, 5);

            Enabled = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Content = habText,
                Margin = new Thickness(5, 5, 5, 5)
            };
            Enabled.Checked += Enabled_Checked;
            Enabled.Unchecked += Enabled_Checked;

            Main.RowDefinitions[0].Height = new GridLength(0);
            Grid.SetRow(DateStop, 1);
            Grid.SetColumn(DateStop, 1);
            Grid.SetRow(Enabled, 2);
            Grid.SetColumnSpan(Enabled, 2);
            Main.Children.Add(DateStop);
            Main.Children.Add(Enabled);
            Enabled.IsChecked = false;
        }
        /// <summary>
        /// Two-date layout: start in row 0, stop in row 1, checkbox in row 2. Both pickers start
        /// disabled. The checkbox is checked only when the bound values already differ, which fires
        /// Checked and enables them. Equal values, including both null, leave the control off.
        /// </summary>
        public BindDateInterval(Meter e, RegisterBase[] startDate, IMultiValueConverter startConverter, RegisterBase[] stopDate, IMultiValueConverter stopConverter, UpdateSourceTrigger u, string habText) : base()
        {
            DateStart = new BindDateTimePicker(e, startDate, u, startConverter);
            DateStart.Height = 25;
            DateStart.Margin = new Thickness(5, 5, 5, 5);
            DateStop = new BindDateTimePicker(e, stopDate, u, stopConverter);
            DateStop.Height = 25;
            DateStop.Margin = new Thickness(5, 5, 5, 5);

            // These two handlers keep start no later than stop. When one pushes the other, the
            // pushed picker's handler then sees equal values and changes nothing, so they do not
            // loop.
            DateStop.ValueChanged += DateStop_ValueChanged;
            DateStart.ValueChanged += DateStart_ValueChanged;

            Enabled = new CheckBox
            {
                VerticalAlignment = VerticalAlignment.Center,
                Content = habText,
                Margin = new Thickness(5, 5, 5, 5)
            };
            Enabled.Checked += Enabled_Checked;
            Enabled.Unchecked += Enabled_Unchecked;

            Grid.SetRow(DateStart, 0);
            Grid.SetColumn(DateStart, 1);
            Grid.SetRow(DateStop, 1);
            Grid.SetColumn(DateStop, 1);
            Grid.SetRow(Enabled, 2);
            Grid.SetColumnSpan(Enabled, 2);
            DateStart.IsEnabled = false; //Desabilitada por padrão
            DateStop.IsEnabled = false; //Desabilitada por padrão
            Main.Children.Add(DateStart);
            Main.Children.Add(DateStop);
            Main.Children.Add(Enabled);
            if (DateStart.Value != DateStop.Value)
            {
                Enabled.IsChecked = true;
            }
        }
        /// <summary>
        /// Moving the start past the stop drags the stop forward to it; for example, start set to
        /// 10:00 with stop at 08:00 makes stop 10:00. A null on either side makes the comparison
        /// false, and nothing changes.
        /// </summary>
        private void DateStart_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DateStart.Value > DateStop.Value)
            {
                DateStop.Value = new DateTime(DateStart.Value.Value.Ticks);
            }
        }
        /// <summary>
        /// Mirror of DateStart_ValueChanged: moving the stop before the start pulls the start back
        /// to it. It is skipped in single-date mode.
        /// </summary>
        private void DateStop_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DateStart != null)
                if (DateStart.Value > DateStop.Value)
                {
                    DateStart.Value = new DateTime(DateStop.Value.Value.Ticks);
                }
        }
        private void Enabled_Checked(object sender, RoutedEventArgs e)
        {
            EnableDateTimes(Enabled.IsChecked.Value);
        }
        /// <summary>
        /// Unchecking collapses the interval by copying start into stop, which is the same
        /// equal-dates state that UpdateView reads back as disabled, and then disables the pickers.
        /// </summary>
        private void Enabled_Unchecked(object sender, RoutedEventArgs e)
        {
            if (DateStart != null)
                DateStop.Value = new DateTime(DateStart.Value.Value.Ticks);
            EnableDateTimes(Enabled.IsChecked.Value);
        }
        private void EnableDateTimes(bool enabled)
        {
            if (DateStart != null)
                DateStart.IsEnabled = enabled;
            DateStop.IsEnabled = enabled;
        }
        public object ValueAsObject { get; set; }

        /// <summary>
        /// Setting IsChecked to false fires Unchecked only if the box was checked. The copy and the
        /// disabling are repeated here to cover a checkbox that was already unchecked.
        /// </summary>
        internal void DisableControl()
        {
            Enabled.IsChecked = false;
            if (DateStart != null)
                DateStop.Value = new DateTime(DateStart.Value.Value.Ticks);
            EnableDateTimes(Enabled.IsChecked.Value);
        }
    }

    /// <summary>
    /// Xceed DateTimePicker whose Value is bound to meter registers and shown in a localized custom
    /// format. In the single-register form it also acts as its own IValueConverter.
    /// </summary>
    public class BindDateTimePicker : DateTimePicker, IValueConverter, IBindableField
    {
        /// <summary>
        /// Set only by the single-register constructor. The multi-register constructor leaves it
        /// null and keeps its registers only inside the binding.
        /// </summary>
        public RegisterBase Reg { get; private set; }
        private Meter _equip;
        private TimeZoneDefinitions _timeZones;
        public Type CastType { get; private set; }
        /// <summary>
        /// Exposes the nullable DateTime Value untyped for IBindableField. The setter casts, so
        /// anything other than a DateTime or null throws InvalidCastException.
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                return Value;
            }

            set
            {
                Value = (DateTime?)value;
            }
        }
        public BindingExpressionBase bindExpression { get; set; }
        public BindingExpressionBase bindName { get; set; }
        public RegisterBase[] Regs { get; private set; }
        public string GetTextValue()
        {
            return Text;
        }
        public void SetTextValue(string s)
        {
            Text = s;
        }
        /// <summary>
        /// Multi-register form: each register's value becomes a TwoWay child of one MultiBinding,
        /// and the supplied converter combines them into the DateTime and splits it back. The first
        /// ValueChanged calls Invalidate on every register, and _invalidated blocks further calls
        /// until Revalidate clears it.
        /// </summary>
        public BindDateTimePicker(Meter e, RegisterBase[] r, UpdateSourceTrigger u, IMultiValueConverter dtpConverter) : base()
        {
            _equip = e;
            Format = DateTimeFormat.Custom;
            _invalidated = false;
            FormatString = Utils.StringLocalizavel("TABELA_DataTimeFormat");
            MultiBinding binding = new MultiBinding();
            binding.Converter = dtpConverter;
            binding.UpdateSourceTrigger = u;
            foreach (var item in r)
            {
                binding.Bindings.Add(new Binding
                {
                    Mode = BindingMode.TwoWay,
                    Source = item,
                    Path = new PropertyPath(Utils.ValuePath),
                    ConverterCulture = System.Globalization.CultureInfo.CurrentCulture,
                    NotifyOnTargetUpdated = true
                });
            }
            bindExpression = SetBinding(ValueProperty, binding);
            ValueChanged += (src, ev) =>
            {
                if ((src as BindDateTimePicker)._invalidated == false)
                {
                    foreach (var item in r)
                    {
                        item.Invalidate();
                    }
                    (src as BindDateTimePicker)._invalidated = true;
                }
            };
        }
        /// <summary>
        /// Set after the first value change has invalidated the registers; only Revalidate resets
        /// it. The single-register constructor never subscribes that handler, so the flag has no
        /// effect there.
        /// </summary>
        bool _invalidated;

        /// <summary>
        /// Single-register form: this picker is its own converter, so the register value passes
        /// through Convert and ConvertBack with the time zone correction. If the binding already
        /// reports UpdateTargetError right after SetBinding, construction fails with
        /// PnPALException.
        /// </summary>
        public BindDateTimePicker(Meter e, RegisterBase r, UpdateSourceTrigger u, TimeZoneDefinitions timeZones)
        {
            _equip = e;
            Reg = r;
            Format = DateTimeFormat.Custom;
            FormatString = Utils.StringLocalizavel("TABELA_DataTimeFormat");
            _timeZones = timeZones;
            Binding binding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Converter = this,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = System.Globalization.CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true
            };
            bindExpression = SetBinding(ValueProperty, binding);
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
            {
                throw new PnPALException();
            }
        }
        /// <summary>
        /// Evento disparado no Load da janela construída nessa classe.
        /// Aqui é criado o Binding do text deste controle, fazendo a formatação
        /// da DataTime pelo seu valor.
        /// </summary>
        private void BindDateTimePicker_Loaded(object sender, RoutedEventArgs e)
        {
            //Testado: a string é atualizada na propriedade do binding de texto
            if (TextBox != null)
            {
                Binding BindText = new Binding
                {
                    Source = TextBox,
                    Path = new PropertyPath(System.Windows.Controls.TextBox.TextProperty)
                };
                //Testado: o segundo Binding sobrescreve a propriedade do primeiro.
                BindingOperations.SetBinding(this, DateTimePicker.TextProperty, BindText);
            }
        }
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shifts the date by the meter's time zone offset in minutes, plus 60 when the daylight
        /// register is true. With add true it adds the offset (register to display); with add false
        /// it subtracts it (display to register). Example: zone offset -180 with daylight on gives
        /// -120, so Convert turns 12:00 into 10:00 and ConvertBack turns 10:00 back into 12:00.
        /// Without time zone definitions, or when no zone matches the register value, the date is
        /// returned unchanged, with no daylight shift either.
        /// </summary>
        private DateTime DateTimeCorrection(DateTime inputDate, bool add = false)
        {
            if (_timeZones == null)
            {
                return inputDate;
            }
            DateTime output = inputDate;
            //Correção de Timezone;
            int OffsetInMinutes = 0;
            if ((bool)_equip.Registers[_timeZones.DaylightBinding])
                OffsetInMinutes += 60;//Offset do dst é fixo em 60 minutos             


            int _valueTimeZone = (int)_equip.Registers[_timeZones.BindingName];
            // FirstOrDefault takes the first zone whose Value equals the register, so duplicate
            // values resolve to the earliest entry in the list.
            var selectedTimeZone = _timeZones.TimeZoneList.FirstOrDefault(x => x.Value == _valueTimeZone);
            if (selectedTimeZone != null)
            {
                OffsetInMinutes += selectedTimeZone.Offset;
                if (add)
                    output = inputDate.Add(new TimeSpan(0, OffsetInMinutes, 0));
                else
                    output = inputDate.Subtract(new TimeSpan(0, OffsetInMinutes, 0));
            }
            return output;
        }
        #region IValueConverter Members

        /// <summary>
        /// Register to control: the boxed value must be an int or null for the (int?) cast. It is
        /// decoded by DataConversionHub.HexToDateTime and then shifted forward by
        /// DateTimeCorrection.
        /// </summary>
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            var finalValue = new DateTime?(DataConversionHub.HexToDateTime((int?)value));

            return DateTimeCorrection((DateTime)finalValue, true);
        }

        /// <summary>
        /// Control to register: a cleared picker returns null to the binding. Otherwise the offset
        /// is removed before encoding, which undoes what Convert added.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;
            DateTime valorCorrigido = DateTimeCorrection(((DateTime?)value).Value, false);
            return DataConversionHub.DateTimeToHex(valorCorrigido);
        }
        #endregion

        /// <summary>
        /// Lets the next ValueChanged invalidate the multi-register picker's registers again.
        /// </summary>
        internal void Revalidate()
        {
            _invalidated = false;
        }
    }

    /// <summary>
    /// An ItemsControl whose only item is a grid holding the picker and a sync button. Its
    /// IBindableField and IValueConverter members delegate to that inner picker.
    /// </summary>
    public class BindDateTimePickerSync : ItemsControl, IBindableField, IValueConverter, IUpdateControl
    {
        private BindDateTimePicker dtPicker;
        public RegisterBase reg;
        private Meter _equip;
        public event EventHandler TimeZoneUpdated;
        public event EventHandler DateChanged;
        /// <summary>
        /// Control para selecionar data e hora com botão para sincronizar com a hora do PC
        /// </summary>
        /// <param name="e">Equipamento</param>
        /// <param name="r">Conjunto de registros que precisam de atualização</param>
        /// <param name="u">Opção quando o controle deve disparar o update da propriedade</param>
        /// <param name="dtpConverter">Converter para ordem dos dados do equipamento</param>
        /// <param name="IsUTC">Se sincroniza para hora UTC</param>
        public BindDateTimePickerSync(Meter e, RegisterBase[] r, UpdateSourceTrigger u, IMultiValueConverter dtpConverter, bool IsUTC)
        {
            _equip = e;
            dtPicker = new BindDateTimePicker(e, r, u, dtpConverter);
            dtPicker.ValueChanged += dtPicker_ValueChanged;
            //O Nome do controle é alterado de acordo com o nome do grupo de registros para casos de timezone
            Binding BindName = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Name,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath(NameProperty)
            };
            bindName = dtPicker.SetBinding(NameProperty, BindName);
            AddClockSyncButton(IsUTC, dtpConverter);
        }

        /// <summary>
        /// DateChanged is raised with the inner picker as sender for every value change, including
        /// the changes the sync button makes.
        /// </summary>
        private void dtPicker_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DateChanged != null)
                DateChanged.Invoke(sender, e);
        }
        /// <summary>
        /// Control para selecionar data e hora com botão para sincronizar com a hora do PC
        /// </summary>
        /// <param name="e">Equipamento</param>
        /// <param name="r">Conjunto de registros que precisam de atualização</param>
        /// <param name="u">Opção quando o controle deve disparar o update da propriedade</param>
        /// <param name="IsUTC">Se sincroniza para hora UTC</param>
        /// <param name="tz">TimeZoneDefinitions utilizado para ajustes de timeZone</param>
        public BindDateTimePickerSync(Meter e, RegisterBase r, UpdateSourceTrigger u, bool IsUTC, TimeZoneDefinitions tz)
        {
            _equip = e;
            dtPicker = new BindDateTimePicker(e, r, u, tz);
            dtPicker.ValueChanged += dtPicker_ValueChanged;
            //O Nome do controle é alterado de acordo com o nome do grupo de registros para casos de timezone
            Binding BindName = new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath(NameProperty)
            };
            // Binding the picker's Name TwoWay to this control's Name lets a rename of the outer
            // control reach the picker. bindName keeps the resulting expression.
            bindName = dtPicker.SetBinding(NameProperty, BindName);
            // No converter is passed here, so _converter stays null and the
            // BravazoDateTimeConverter check in SyncDtPicker_Click never blocks the immediate
            // source update.
            AddClockSyncButton(IsUTC);
        }
        // Botão com o click de syncronizar relógio
        private void AddClockSyncButton(bool IsUTC, IMultiValueConverter Converter = null)
        {
            // The flag and converter are stored for SyncDtPicker_Click. The picker takes the
            // 160-pixel column 0, and the 24-pixel button sits in the 28-pixel column 1.
            _isUTC = IsUTC;
            _converter = Converter;
            //Criar botão para sync data/hora
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(160) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(28) });
            grid.Children.Add(dtPicker);
            Button btnPlus = new Button()
            {
                Name = "btnSyncClock",
                Height = 24,
                Width = 24,
                Content = new Image()
                {
                    Source = ParamDateTimePickerWithSync.IMG_Info,
                    Width = 16,
                    Height = 16,
                },
                ToolTip = new LocalizedString("PARAM_SyncClock")
            };
            btnPlus.Click += SyncDtPicker_Click;
            Grid.SetColumn(btnPlus, 1);
            grid.Children.Add(btnPlus);
            Items.Add(grid);
        }

        private bool _isUTC;
        private IMultiValueConverter _converter;
        /// <summary>
        /// Evento do botão de sincronizar a hora, vem para esta classe para caso
        /// show renecessária alguma alteração do controle que exiba o relógio deste
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void SyncDtPicker_Click(object sender, EventArgs e)
        {
            // Writes the local PC time first. TimeZoneUpdated is raised before the optional UTC
            // conversion, so subscribers run while the picker still holds local time. Each
            // assignment can raise ValueChanged, and therefore DateChanged.
            dtPicker.Value = DateTime.Now;
            //Chama uma action específica de determinar a aba atual.
            if (TimeZoneUpdated != null)
            {
                TimeZoneUpdated(this, new EventArgs());
            }
            if (_isUTC)
            { // UTC
                dtPicker.Value = Utils.CorrectTimezone(dtPicker.Value.Value, true);
            }
            // Aplica na hora porque o picker acima não esta com UpdateSourceTrigger como LostFocus onde aplica
            if (Parametrizacao.ValidateParam(_equip, true) && !(_converter is BravazoDateTimeConverter))
                dtPicker.bindExpression.UpdateSource();
            if (UpdateInvoke != null)
                UpdateInvoke();
            // The success status is set on every call, whether or not UpdateSource ran.
            StatusServices.StatusHandler.Default.Status = new StatusServices.SuccessStatus() { Title = "MESSAGE_ClockUpdateSuccess", Description = "MESSAGE_ClockUpdateSuccess" };
        }
        /// <summary>
        /// Bind do controle de data/hora
        /// </summary>
        public BindingExpressionBase bindExpression { get { return dtPicker.bindExpression; } set { dtPicker.bindExpression = value; } }
        /// <summary>
        /// Binding a propriedade nome para mudar de nome CU X R1 para CU X R2
        /// </summary>
        public BindingExpressionBase bindName { get { return dtPicker.bindName; } set { dtPicker.bindName = value; } }
        /// <summary>
        /// Propriedade da Date/Time do controle IBindableField
        /// </summary>
        public object ValueAsObject { get { return dtPicker.ValueAsObject; } set { dtPicker.ValueAsObject = value; } }
        /// <summary>
        /// Leitura do texto formatado do controle IBindableField
        /// </summary>
        /// <returns></returns>
        public string GetTextValue()
        {
            return dtPicker.GetTextValue();
        }
        /// <summary>
        /// Set do texto formatado no controle
        /// </summary>
        public void SetTextValue(string value)
        {
            dtPicker.SetTextValue(value);
        }

        #region IValueConverter Members
        /// <summary>
        /// These delegate to the inner picker. In the multi-register form that picker has no time
        /// zone definitions, so they only decode and encode, without any offset.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return dtPicker.Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return dtPicker.ConvertBack(value, targetType, parameter, culture);
        }
        #endregion
        /// <summary>
        /// Sincroniza o relógio, implementação da interface IUpdateControl
        /// </summary>
        public void Update()
        {
            // The IUpdateControl path runs the same sync as the button, with this control as
            // sender.
            SyncDtPicker_Click(this, new EventArgs());
        }
        /// <summary>
        /// Register action da tela para chamar a validação quando clicar no botão
        /// </summary>
        public Action UpdateInvoke { get; set; }
    }
}
