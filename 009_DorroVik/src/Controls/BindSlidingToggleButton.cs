using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using PnPAL;
using PnPAL.Register;
using DorroVik.Param.Controls;

namespace DorroVik.Controls
{
    /// <summary>
    /// An on/off switch bound to a register (nonzero is on). With a confirmation message, the user
    /// confirms each change first; an accepted change is written at once through UpdateSourceHandler
    /// when the binding updates on change, else kept for the screen's commit (UpdateParam marks it).
    /// </summary>
    public class BindSlidingToggleButton : ToggleButton, IValueConverter, IBindableField
    {
        private readonly ParamSlidingToggleControl.ConfirmationMessage _message;

        public RegisterBase Reg { get; private set; }

        public Action UpdateSourceHandler { get; set; }

        public Action UpdateParam { get; set; }

        public BindingExpressionBase bindExpression { get; set; }

        public object ValueAsObject { get; set; }

        public BindSlidingToggleButton()
        {
        }

        public BindSlidingToggleButton(RegisterBase r, UpdateSourceTrigger u, ParamSlidingToggleControl.ConfirmationMessage message)
        {
            Reg = r;
            _message = message;
            bindExpression = SetBinding(IsCheckedProperty, new Binding
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u == UpdateSourceTrigger.PropertyChanged ? UpdateSourceTrigger.Explicit : u,
                Converter = this,
                Path = new PropertyPath(Utils.ValuePath)
            });
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
            _writeAtOnce = u == UpdateSourceTrigger.PropertyChanged;
        }

        private readonly bool _writeAtOnce;

        protected override void OnClick()
        {
            string question = _message == null ? null : (IsChecked == true ? _message.ToggleOff : _message.ToggleOn);
            if (!string.IsNullOrEmpty(question) && MessageWindow.Show(Utils.StringLocalizavel(question), MessageWindowType.YesOrNo) != MessageWindowResult.Yes)
                return;
            base.OnClick();
            if (Reg == null)
                return;
            if (_writeAtOnce && UpdateSourceHandler != null)
                UpdateSourceHandler();
            else if (_writeAtOnce)
                bindExpression.UpdateSource();
            else
                UpdateParam?.Invoke();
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
            return ((int?)value).HexToBool();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1 : 0;
        }
    }
}
