/*
 * Holds one displayable signal entry (header, name, register binding, axis and render type) and
 * maps a bool to a WPF visibility value. Only the Axis and IsSelected setters raise
 * PropertyChanged, so bound views refresh on those two alone. HeaderUnit is recomputed on every
 * read from the shared MultiViewTab.dicUnitMeasures table, keyed by the current Axis.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik;
using DorroVik.Log;
using EquipmentCore;
using System.Windows.Threading;
using System.Linq.Expressions;
using System.Windows.Controls.Primitives;
using System.Windows.Resources;

namespace PluginTheEye
{
    public class AnalogPoint : System.ComponentModel.INotifyPropertyChanged
    {
        string name;
        public AnalogPoint(string hdrName, string name, string binding, string axis, RenderType type)
        {
            this.HeaderName = hdrName;
            this.Name = name;
            this.BindingRegister = binding;
            this.Axis = axis;
            this.Type = type;
        }

        string hdrName;
        public string HeaderName
        {
            get
            {
                return hdrName;
            }
            set
            {
                hdrName = value;
            }
        }
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        string bindingRegister;
        public string BindingRegister
        {
            get { return bindingRegister; }
            set { bindingRegister = value; }
        }
        public tagquantityunits HeaderUnit
        {
            get
            {
                // Looked up afresh on each read, so a changed Axis or table entry shows the next
                // time it is read, with no notification of its own; an axis with no entry yields
                // 0.
                return MultiViewTab.dicUnitMeasures.ContainsKey(this.Axis) ? MultiViewTab.dicUnitMeasures[this.Axis] : 0;
            }
        }
        string axis;
        public string Axis
        {
            get
            {
                return axis;
            }
            set
            {
                axis = value;
                // Raising only when a handler is attached keeps the setter usable before any view
                // binds.
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Axis"));
            }
        }
        bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsSelected"));
            }
        }
        /// <summary>
        /// This default is replaced in every case, because the only constructor assigns Type.
        /// </summary>
        RenderType type = RenderType.Analogs;
        public RenderType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        public override string ToString()
        {
            // For Name "Temp" and BindingRegister "R10" this gives "<Temp>    R10", with four
            // spaces after the closing bracket.
            return String.Format("<{0}>    {1}", this.Name, this.BindingRegister);
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

	public partial class BooleanVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Value must be a boxed bool: the unboxing cast throws for null or any other type, and
            // false maps to Collapsed, which takes no layout space, rather than Hidden.
            return ((bool)value == true) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
