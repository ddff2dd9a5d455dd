using System;
using DorroVik.Controls;
using System.Windows.Controls;
using System.Windows;
using DorroVik.Core;
using System.Xml.Serialization;
using System.Windows.Data;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// Class responsible for managing the scroll control button.
    /// It does not control any register directly unlike its parent class, the control inherits the same graphical behavior only.
    /// </summary>
    public class ParamSlidingToggleControlNoRegister : ParamControl, IParamWithNoRegister
    {
        /// <summary>
        /// Gets or sets the WPF control object.
        /// </summary>
        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }

        public override event EventHandler ParameterValueChanged;

        /// <summary>
        /// These describe binding IsChecked through a boolean-to-integer converter. Nothing in this
        /// class binds the toggle.
        /// </summary>
        public DependencyProperty Property
        {
            get { return BindSlidingToggleButton.IsCheckedProperty; }
        }

        public IValueConverter Converter
        {
            get { return Utils.cvtBooleanToIntegerConverter; }
        }

        public override void BuildControl(Meter e)
        {
            // No register or binding is attached, so the toggle is display-only.
            Control = new BindSlidingToggleButton {Height = 18};
        }

        public override void InvalidateTarget()
        {
        }

        /// <summary>
        /// Empty because there is no register to write. The same holds for invalidate and update.
        /// </summary>
        public override void CommitRegister()
        {
        }

        public override void UpdateTarget()
        {
        }

        public override bool IgnoreControl()
        {
            return true;
        }
    }

}
