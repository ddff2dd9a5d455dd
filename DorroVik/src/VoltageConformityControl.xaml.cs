/*
 * A control for editing voltage conformity limits: a nominal value, adequate and precarious lower
 * and upper limits, and a mode. Per the selection handler, the mode is 0 for percentages and 1 for
 * volts. The constructor binds IsConfigurationValid to all of these through a shared multi-value
 * converter, so validity is recomputed whenever any of them changes. When the user picks the other
 * unit in the combo box, the handler converts the current limits and writes them into the Aneel
 * settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DorroVik.Properties;

namespace DorroVik
{
    public partial class VoltageConformityControl : ContentControl
    {
        /// <summary>
        /// Limits default to NaN, and any comparison with NaN is false, so the configuration reads
        /// as invalid until all values are set.
        /// </summary>
        public static readonly DependencyProperty PrecariousInferiorProperty = DependencyProperty.Register("PrecariousInferior", typeof(double), typeof(VoltageConformityControl), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty IsConfigurationValidProperty = DependencyProperty.Register("IsConfigurationValid", typeof(Boolean), typeof(VoltageConformityControl), new PropertyMetadata(true));
        public static readonly DependencyProperty AdequateInferiorProperty = DependencyProperty.Register("AdequateInferior", typeof(double), typeof(VoltageConformityControl), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty NominalValueProperty = DependencyProperty.Register("NominalValue", typeof(double), typeof(VoltageConformityControl), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty AdequateSuperiorProperty = DependencyProperty.Register("AdequateSuperior", typeof(double), typeof(VoltageConformityControl), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty PrecariousSuperiorProperty = DependencyProperty.Register("PrecariousSuperior", typeof(double), typeof(VoltageConformityControl), new PropertyMetadata(Double.NaN));
        public static readonly DependencyProperty ConfigureValuesModeProperty = DependencyProperty.Register("ConfigureValuesMode", typeof(int), typeof(VoltageConformityControl), new PropertyMetadata(0));
        /// <summary>
        /// One instance serves every control; the converter has no fields, so sharing it carries no
        /// state between controls.
        /// </summary>
        private static VoltageConformityValuesConverter converter = new VoltageConformityValuesConverter();

        public double PrecariousInferior
        {
            get
            {
                return (double)GetValue(PrecariousInferiorProperty);
            }
            set
            {
                SetValue(PrecariousInferiorProperty, value);
            }
        }

        public Boolean IsConfigurationValid
        {
            get
            {
                return (Boolean)GetValue(IsConfigurationValidProperty);
            }
            set
            {
                SetValue(IsConfigurationValidProperty, value);
            }
        }

        public double AdequateInferior
        {
            get
            {
                return (double)GetValue(AdequateInferiorProperty);
            }
            set
            {
                SetValue(AdequateInferiorProperty, value);
            }
        }

        public double NominalValue
        {
            get
            {
                return (double)GetValue(NominalValueProperty);
            }
            set
            {
                SetValue(NominalValueProperty, value);
            }
        }

        public double AdequateSuperior
        {
            get
            {
                return (double)GetValue(AdequateSuperiorProperty);
            }
            set
            {
                SetValue(AdequateSuperiorProperty, value);
            }
        }

        public double PrecariousSuperior
        {
            get
            {
                return (double)GetValue(PrecariousSuperiorProperty);
            }
            set
            {
                SetValue(PrecariousSuperiorProperty, value);
            }
        }

        public int ConfigureValuesMode
        {
            get
            {
                return (int)GetValue(ConfigureValuesModeProperty);
            }
            set
            {
                SetValue(ConfigureValuesModeProperty, value);
            }
        }

        public VoltageConformityControl()
        {
            // OneWay is required because the converter's ConvertBack throws. The order of the
            // inner bindings fixes the positions the converter reads: mode, PrecariousInferior,
            // AdequateInferior, NominalValue, AdequateSuperior, PrecariousSuperior.
            MultiBinding binding = new MultiBinding() { Converter = converter, Mode = BindingMode.OneWay };
            binding.Bindings.Add(new Binding() { Source = this, Path = new PropertyPath(ConfigureValuesModeProperty) });
            binding.Bindings.Add(new Binding() { Source = this, Path = new PropertyPath(PrecariousInferiorProperty) });
            binding.Bindings.Add(new Binding() { Source = this, Path = new PropertyPath(AdequateInferiorProperty) });
            binding.Bindings.Add(new Binding() { Source = this, Path = new PropertyPath(NominalValueProperty) });
            binding.Bindings.Add(new Binding() { Source = this, Path = new PropertyPath(AdequateSuperiorProperty) });
            binding.Bindings.Add(new Binding() { Source = this, Path = new PropertyPath(PrecariousSuperiorProperty) });
            this.SetBinding(IsConfigurationValidProperty, binding);
            InitializeComponent();
        }

        /// <summary>
        /// The IsDropDownOpen check limits conversion to choices made in the open drop-down, so
        /// programmatic or initial selections leave the stored limits unchanged.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ComboBox)sender).SelectedIndex == 1 && ((ComboBox)sender).IsDropDownOpen) //Mudar para valor em volts
            {
                // Percent to volts: with NominalValue 220 and AdequateInferior 95, AdequateMinimum
                // becomes 220 * 95 / 100 = 209. The results go to the Aneel settings, not to this
                // control's properties.
                Aneel.Default.AdequateMinimum = ((NominalValue * AdequateInferior) / 100);
                Aneel.Default.AdequateMaximum = ((NominalValue * AdequateSuperior) / 100);
                Aneel.Default.PrecariousMinimum = ((NominalValue * PrecariousInferior) / 100);
                Aneel.Default.PrecariousMaximum = ((NominalValue * PrecariousSuperior) / 100);
            }
            else if (((ComboBox)sender).SelectedIndex == 0 && ((ComboBox)sender).IsDropDownOpen) //Mudar para porcentagem
            {
                // Volts to percent: 209 against 220 gives 100 * 209 / 220 = 95. A NominalValue of
                // zero gives infinite or NaN results rather than an exception, because this is
                // double division.
                Aneel.Default.AdequateMinimum = ((100 * AdequateInferior) / NominalValue);
                Aneel.Default.AdequateMaximum = ((100 * AdequateSuperior) / NominalValue);
                Aneel.Default.PrecariousMinimum = ((100 * PrecariousInferior) / NominalValue);
                Aneel.Default.PrecariousMaximum = ((100 * PrecariousSuperior) / NominalValue);
            }
        }
    }
}
