using DorroVik.Controls;
using PnPAL;
using PnPAL.Register;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// The sliding switch of a parameter, bound to one register: checked is a non-zero value. The
    /// binding writes only when asked; a switch whose field writes at once hands each change to
    /// UpdateSourceHandler. A confirmation message, when set, is asked before the switch moves.
    /// Text values are "ON" and "OFF", as parameter files store them.
    /// </summary>
    public class BindSlidingToggleButton : SlideToggleButton, IBindableField, IValueConverter
    {
        private readonly UpdateSourceTrigger _trigger = UpdateSourceTrigger.Explicit;
        private readonly ParamSlidingToggleControl.ConfirmationMessage _message;

        public BindingExpressionBase bindExpression { get; set; }

        /// <summary>Writes the register, for a switch whose changes are written at once.</summary>
        public Action UpdateSourceHandler { get; set; }

        /// <summary>Tells the screen that the user changed the switch.</summary>
        public Action UpdateParam { get; set; }

        public BindSlidingToggleButton()
        {
        }

        public BindSlidingToggleButton(RegisterBase reg, UpdateSourceTrigger trigger, ParamSlidingToggleControl.ConfirmationMessage message)
        {
            _trigger = trigger;
            _message = message;
            bindExpression = SetBinding(IsCheckedProperty, new Binding
            {
                Source = reg,
                Path = new PropertyPath(Utils.ValuePath),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Converter = this
            });

            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        protected override void OnToggle()
        {
            string question = _message == null ? null : IsChecked == true ? _message.ToggleOff : _message.ToggleOn;
            if (!string.IsNullOrEmpty(question) && !Utils.AskQuestion(Utils.StringLocalizavel("WARNING_Aviso"), Utils.StringLocalizavel(question)))
                return;

            base.OnToggle();
            UpdateParam?.Invoke();
            if (_trigger == UpdateSourceTrigger.PropertyChanged)
                UpdateSourceHandler?.Invoke();
        }

        public object ValueAsObject
        {
            get { return IsChecked == true ? 1 : 0; }
            set { IsChecked = System.Convert.ToInt32(value) != 0; }
        }

        public string GetTextValue()
        {
            return IsChecked == true ? "ON" : "OFF";
        }

        public void SetTextValue(string s)
        {
            IsChecked = s == "ON";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DataConversionHub.HexToBool((int?)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DataConversionHub.BoolToHex((bool)value);
        }
    }
}
