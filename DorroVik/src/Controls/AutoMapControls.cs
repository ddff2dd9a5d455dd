/*
 * WPF controls that tie on-screen editors to device registers (RegisterBase) and translate between
 * raw register integers and what each control shows. Most classes build their binding in the
 * constructor against the property named by Utils.ValuePath, keep the resulting
 * BindingExpressionBase, and throw PnPALException if the binding reports UpdateTargetError
 * straight away. Controls spanning several registers use a MultiBinding whose converter is the
 * control itself, so the order of child bindings fixes which register each array slot or converter
 * argument belongs to. List selections pack the selection into an int?[] padded with 255 up to the
 * maximum count. Each control also implements IBindableField, offering a ';'-separated text form.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using PnPAL;
using PnPAL.Register;
using DorroVik.Param.Controls;

namespace DorroVik.Controls
{
    /// <summary>
    /// Reorderable, unique-only list selection whose Value holds one int? per register, in the
    /// swapped register order made by ReorderRegisters.
    /// </summary>
    internal class BindDoubleListSelection : DoubleListSelection, IBindableField, System.Windows.Data.IMultiValueConverter
    {
        public System.Windows.Data.BindingExpressionBase bindExpression { get; set; }

        /// <summary>
        /// Whenever the MultiBinding pushes fresh register values, ValueChanged rebuilds the
        /// visible selection from them.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(Utils.ValuePath, typeof(int?[]), typeof(BindDoubleListSelection), new PropertyMetadata(null, ValueChanged));

        IEnumerable<RegisterBase> regs;
        private int regCount;

        public int?[] Value
        {
            get { return (int?[])GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int NullValue { get; set; }

        public int RegisterCount
        {
            get { return regCount; }
        }

        /// <summary>
        /// A null array clears the selection. Otherwise each option whose Value appears anywhere in
        /// the array is selected and every other option is deselected. New items are appended in
        /// ItemsSource order, not array order. Example: options valued 1,2,3 and array [3,255,1]
        /// select options 1 and 3, provided no option carries 255.
        /// </summary>
        private static void ValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var doubleListSelection = o as BindDoubleListSelection;
            var newValues = e.NewValue as int?[];

            // unset
            if (newValues == null)
            {
                doubleListSelection.elMainControl.SelectedValues = null;
                return;
            }

            // update selections
            var intersection = ((doubleListSelection.ItemsSource as IList<object>).Select(x => (ParamDoubleListSelection.OptionValuePair)x).Where(x => newValues.Contains(x.Value))).ToList();
            foreach (var combItem in intersection)
            {
                if (!doubleListSelection.SelectedValues.Contains(combItem))
                {
                    doubleListSelection.SelectedValues.Add(combItem);
                }
            }

            // Items are collected first and removed afterwards because removing from
            // SelectedValues while enumerating it would break the foreach.
            var toRemove = new List<object>();
            foreach (var selectedItem in doubleListSelection.SelectedValues)
            {
                if (!intersection.Contains(selectedItem))
                {
                    toRemove.Add(selectedItem);
                }
            }
            foreach (var item in toRemove)
            {
                doubleListSelection.SelectedValues.Remove(item);
            }

            doubleListSelection.Refresh();
        }

        /// <summary>
        /// Rebuilds Value from the selected option values in list order, padded with 255 up to
        /// MaxSelectionCount. Example: max 4 and selected 7,2 give [7,2,255,255]. Enumerable.Repeat
        /// rejects a negative count, so the selection must not exceed MaxSelectionCount. Setting
        /// Value lets the two-way MultiBinding call ConvertBack and write each slot to its
        /// register.
        /// </summary>
        internal override void OnSelectionChanged()
        {
            base.OnSelectionChanged();
            var selectedValues = SelectedValues.Select(x => (int?)((ParamDoubleListSelection.OptionValuePair)x).Value);
            var nullValues = Enumerable.Repeat<int?>(255, MaxSelectionCount.Value - selectedValues.Count()).ToArray();
            Value = selectedValues.Concat(nullValues).ToArray();
        }

        /// <summary>
        /// The register count is taken before reordering; the swap keeps the count unchanged, so it
        /// remains the maximum number of selectable entries.
        /// </summary>
        public BindDoubleListSelection(IEnumerable<RegisterBase> in_regs, UpdateSourceTrigger u, IList<object> Options)
        {
            this.ShowReorder = true;
            this.UniqueOnly = true;

            ItemsSource = Options;

            regs = in_regs;

            //number of registers (used for the maximum selection count)
            regCount = regs.Count();

            var m = new MultiBinding()
            {
                UpdateSourceTrigger = u,
                Converter = this,
                Mode = BindingMode.TwoWay,
            };

            //read from device in specific order; this ordering needs to be preserved so that written values are also in this order
            regs = ReorderRegisters(regs);

            // Child bindings are added in the reordered sequence, so values[i] in Convert and slot
            // i returned by ConvertBack refer to the same register.
            foreach (var r in regs)
            {
                var reg = new System.Windows.Data.Binding()
                {
                    Mode = BindingMode.TwoWay,
                    Source = r,
                    Path = new PropertyPath(Utils.ValuePath),
                    ConverterCulture = CultureInfo.CurrentCulture,
                    NotifyOnTargetUpdated = true
                };
                m.Bindings.Add(reg);
            }
            bindExpression = SetBinding(ValueProperty, m);
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();

            MaxSelectionCount = RegisterCount;
        }

        /// <summary>
        /// Swaps each adjacent pair, leaving an odd last register in place. Example: [a,b,c,d,e]
        /// becomes [b,a,d,c,e], because 5/2 gives two swaps.
        /// </summary>
        IEnumerable<RegisterBase> ReorderRegisters(IEnumerable<RegisterBase> regs)
        {
            var regArray = regs.ToArray();
            RegisterBase tempReg;
            for (int i = 0; i < regs.Count() / 2; i++)
            {
                tempReg = regArray[2 * i];
                regArray[2 * i] = regArray[2 * i + 1];
                regArray[2 * i + 1] = tempReg;
            }

            return regArray.ToList();
        }

        #region IBindableField Implementation

        #region Text box value

        /// <summary>
        /// Assigning anything other than an int?[] sets Value to null, which clears the selection.
        /// </summary>
        public object ValueAsObject
        {
            get { return this.Value; }
            set { this.Value = value as int?[]; }
        }

        /// <summary>
        /// Null entries become empty pieces. Example: [3,null,255] gives "3;;255". Value must not
        /// be null here.
        /// </summary>
        public string GetTextValue()
        {
            return string.Join(";", Value.Select(x => x.ToString()).ToArray());
        }

        public void SetTextValue(string value)
        {
            // Each piece goes through int.Parse, so an empty piece from a null entry throws
            // FormatException.
            Value = value.Split(';').Select(x => (int?)int.Parse(x)).ToArray();
        }

        #endregion

        #endregion

        #region IMultiValueConverter Implementation

        /// <summary>
        /// Each bound value is cast to int?, in child-binding order. A boxed int or null passes;
        /// any other type makes Cast throw InvalidCastException.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var ret = values.Cast<int?>().ToArray();

            if (ret == null)
                throw new InvalidCastException();

            return ret;
        }

        /// <summary>
        /// Returns the slots as objects in the same order as the child bindings, so slot i is
        /// written back to register i.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var val = value as int?[];
            if (val == null)
                throw new InvalidCastException();

            return val.Cast<object>().ToArray();
        }
        #endregion

    }

    /// <summary>
    /// Shark variant of the list selection, with no WPF binding to registers. The selection is read
    /// from register values once, through UpdateSelectionList, and Value is a plain property filled
    /// by OnSelectionChanged.
    /// </summary>
    public class BindDoubleListSharkSelection : DoubleListSelectionShark, IBindableField
    {
        public System.Windows.Data.BindingExpressionBase bindExpression { get; set; }

        IEnumerable<RegisterBase> regs;
        /// <summary>
        /// The number of descriptor registers whose value is not 255 caps how many matching
        /// quantities UpdateSelectionList selects.
        /// </summary>
        IEnumerable<RegisterBase> descRegs;

        public BindDoubleListSharkSelection(IEnumerable<RegisterBase> bindingRegisters, IEnumerable<RegisterBase> descriptorBindingRegisters, RegisterBase intervalRegister, List<object> quantities)
        {
            this.DoubleListSelection.ShowReorder = true;
            this.DoubleListSelection.UniqueOnly = true;
            this.DoubleListSelection.ItemsSource = quantities;

            regs = bindingRegisters;
            descRegs = descriptorBindingRegisters;

            UpdateSelectionList();

            // FirstOrDefault yields a default pair (null key, value 0) when no interval matches
            // the register. The handler finds its owner through the combo box's Tag, so Tag must
            // hold this DoubleListSelectionShark.
            this.cbxInterval.SelectedItem = (this.cbxInterval.ItemsSource as Dictionary<string, int>).FirstOrDefault(x => x.Value == intervalRegister.Value);
            this.cbxInterval.SelectionChanged += (src, e) => {
                ((src as System.Windows.Controls.ComboBox).Tag as DoubleListSelectionShark).ChangesMade = true;
            };

            this.DoubleListSelection.MaxSelectionCount = regs.Count();
            UpdateProperties();
        }

        /// <summary>
        /// Selects quantities whose RegisterAddress equals any register value, in ItemsSource
        /// order, and keeps only as many as there are descriptor values other than 255. Example:
        /// matches A,B,C with descriptors [5,255,9] keep A,B.
        /// </summary>
        internal void UpdateSelectionList()
        {
            int?[] newValues = regs.Select(x => x.Value).ToArray();

            // unset
            if (newValues == null)
            {
                this.DoubleListSelection.elMainControl.SelectedValues = null;
                return;
            }

            // update selections
            var intersection = ((this.DoubleListSelection.ItemsSource as IList<object>).Select(x => (ParamDoubleListSelectionShark.SharkQuantity)x).Where(x => newValues.Contains(x.RegisterAddress))).ToList();

            // Take trims from the end of the ItemsSource-ordered matches, so later quantities are
            // the ones dropped.
            intersection = intersection.Take(descRegs.Select(x => x.Value).Where(y => y != 255).Count()).ToList();

            foreach (var combItem in intersection)
            {
                if (!this.DoubleListSelection.SelectedValues.Contains(combItem))
                {
                    this.DoubleListSelection.SelectedValues.Add(combItem);
                }
            }

            var toRemove = new List<object>();
            foreach (var selectedItem in this.DoubleListSelection.SelectedValues)
            {
                if (!intersection.Contains(selectedItem))
                {
                    toRemove.Add(selectedItem);
                }
            }

            foreach (var item in toRemove)
            {
                this.DoubleListSelection.SelectedValues.Remove(item);
            }

            this.DoubleListSelection.Refresh();
        }

        /// <summary>
        /// Same 255 padding as in BindDoubleListSelection, but built from RegisterAddress. The
        /// result is only stored in Value and is not written to the registers here.
        /// </summary>
        protected void OnSelectionChanged()
        {
            this.DoubleListSelection.OnSelectionChanged();
            var selectedValues = this.DoubleListSelection.SelectedValues.Select(x => (int?)((ParamDoubleListSelectionShark.SharkQuantity)x).RegisterAddress);
            var nullValues = Enumerable.Repeat<int?>(255, this.DoubleListSelection.MaxSelectionCount.Value - selectedValues.Count()).ToArray();
            Value = selectedValues.Concat(nullValues).ToArray();
            UpdateProperties();
        }

        #region IBindableField Implementation

        public int?[] Value { get; set; }

        #region Text box value

        public object ValueAsObject
        {
            get { return this.Value; }
            set { this.Value = value as int?[]; }
        }

        /// <summary>
        /// The interval index always comes first. Example: index 2 and addresses 16,32 give
        /// "2;16;32"; with nothing selected the text is just "2".
        /// </summary>
        public string GetTextValue()
        {
            if (this.DoubleListSelection.SelectedValues.Count == 0)
                return this.cbxInterval.SelectedIndex.ToString();

            return this.cbxInterval.SelectedIndex.ToString() + ";" + string.Join(";", this.DoubleListSelection.SelectedValues.Select(x => ((ParamDoubleListSelectionShark.SharkQuantity)x).RegisterAddress));
        }

        /// <summary>
        /// Inverse of GetTextValue: the first number becomes the interval index and the rest are
        /// matched against RegisterAddress. The selection follows ItemsSource order, not text
        /// order. Null or empty text is ignored, and non-numeric pieces throw FormatException.
        /// </summary>
        public void SetTextValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                var list = value.Split(';').Select(x => { return int.Parse(x); });
                this.cbxInterval.SelectedIndex = list.First();
                list = (Utils.SubArray(list.ToArray(), 1)).ToList();
                var temp = this.DoubleListSelection.ItemsSource.Cast<ParamDoubleListSelectionShark.SharkQuantity>().Where(x => list.Contains(x.RegisterAddress)).Cast<object>().ToList();
                this.DoubleListSelection.SelectedValues = temp;
                this.ChangesMade = true;
            }
        }

        #endregion


        #endregion

    }

    /// <summary>
    /// Double Up Down - Converts a decimal [0,.001,.002,.003...] to a [0,1,2,3,...]
    /// </summary>
    public class BindDoubleUpDown : DoubleUpDown, IValueConverter, IBindableField
    {
        public System.Windows.Data.BindingExpressionBase bindExpression { get; set; }

        public RegisterBase Reg { get; private set; }

        public string GetTextValue()
        {
            return base.Text;
        }

        public void SetTextValue(string s)
        {
            base.Text = s;
        }

        /// <summary>
        /// Assignments are discarded; the value changes only through the binding or SetTextValue.
        /// </summary>
        public object ValueAsObject
        {
            get { return base.Value; }
            set { ; }
        }

        /// <summary>
        /// Without Conv, the control converts itself, showing the register integer multiplied by
        /// Increment with two decimals.
        /// </summary>
        public BindDoubleUpDown(RegisterBase r, System.Windows.Data.UpdateSourceTrigger u, double Minimum, double Maximum, double Increment, IValueConverter Conv = null)
        {
            Reg = r;

            this.Increment = Increment;
            this.FormatString = "f2";
            this.Minimum = Minimum;
            this.Maximum = Maximum;

            bindExpression = base.SetBinding(ValueProperty, new Binding()
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Converter = Conv ?? this,
                Path = new PropertyPath(Utils.ValuePath)
            });
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        #region Value Converter

        /// <summary>
        /// A null register value counts as 0. Example: Increment 0.01 and register 250 show 2.5.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = ((int?)value ?? default(int));
            return d * Increment;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double d = (double)value;
            // Division can land just off an integer (2.5/0.01 may give 249.999…), so Math.Round
            // restores 250 before the int cast.
            return (int)Math.Round(d / Increment.Value);
        }
        #endregion

    }

    /// <summary>
    /// Range slider whose lower and upper thumbs each map a pair of registers: a power-factor value
    /// and a character register.
    /// </summary>
    public class BindIMSPowerFactor : IMSPowerFactorControl, IBindableField, System.Windows.Data.IMultiValueConverter
    {
        RegisterBase regFPMin;
        RegisterBase regFPMax;
        RegisterBase regFPCharMin;
        RegisterBase regFPCharMax;

        internal System.Windows.Data.BindingExpressionBase bindExpMinPF { get; private set; }
        internal System.Windows.Data.BindingExpressionBase bindExpMaxPF { get; private set; }

        public BindIMSPowerFactor(RegisterBase fpMin, RegisterBase fpMax, RegisterBase fpCharMin, RegisterBase fpCharMax, System.Windows.Data.UpdateSourceTrigger updateSourceTrigger, bool allowResistive) : base(allowResistive)
        {
            regFPMin = fpMin;
            regFPMax = fpMax;
            regFPCharMin = fpCharMin;
            regFPCharMax = fpCharMax;

            // The lower thumb uses the Min register pair and the upper thumb the Max pair; the
            // bindings stay reachable for UpdateView.
            bindExpMinPF = slider.SetBinding(RangeSlider.LowerValueProperty, SetMultiBinding(regFPMin, regFPCharMin, updateSourceTrigger));
            if (bindExpMinPF.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();

            bindExpMaxPF = slider.SetBinding(RangeSlider.UpperValueProperty, SetMultiBinding(regFPMax, regFPCharMax, updateSourceTrigger));
            if (bindExpMaxPF.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        /// <summary>
        /// Order matters: the power-factor binding is values[0] and the character binding values[1]
        /// in Convert, and ConvertBack returns them in that order.
        /// </summary>
        BindingBase SetMultiBinding(RegisterBase regPF, RegisterBase regFPChar, System.Windows.Data.UpdateSourceTrigger u)
        {
            var m = new MultiBinding()
            {
                UpdateSourceTrigger = u,
                Converter = this,
                Mode = BindingMode.TwoWay,
            };
            var reg1 = new System.Windows.Data.Binding()
            {
                Mode = BindingMode.TwoWay,
                Source = regPF,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true
            };
            m.Bindings.Add(reg1);

            var reg2 = new System.Windows.Data.Binding()
            {
                Mode = BindingMode.TwoWay,
                Source = regFPChar,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true
            };
            m.Bindings.Add(reg2);

            return m;
        }

        #region IBindableField Implementation

        public System.Windows.Data.BindingExpressionBase bindExpression { get; set; }

        /// <summary>
        /// Plain stored value, not connected to the slider or registers.
        /// </summary>
        public object ValueAsObject { get; set; }

        #region Text box value

        public string GetTextValue()
        {
            // Formatted with the current culture, which SetTextValue's Double.Parse also uses.
            // Text with fewer than two pieces throws IndexOutOfRangeException there.
            return string.Format("{0};{1}", slider.LowerValue, slider.UpperValue);
        }

        public void SetTextValue(string value)
        {
            var str = value.Split(';');
            slider.LowerValue = Double.Parse(str[0]);
            slider.UpperValue = Double.Parse(str[1]);
        }

        #endregion

        #endregion

        #region IMultiValueConverter Implementation

        /// <summary>
        /// Maps the pair onto a 0–2000 slider scale. A character other than 1 gives pf×1000 (0.85 →
        /// 850). Character 1 gives 1000+(1−pf)×1000 (0.85 → 1150).
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var fpValInt = (int?)values[0];
            var fpVal = fpValInt.HexToFloat();
            var charVal = ((int?)values[1]).HexToInt();

            if (charVal != 1)
                return ((double)fpVal) * 1000;
            else
                return (double)1000 + (1 - fpVal) * 1000;
        }

        /// <summary>
        /// Inverse of Convert. Below 1000 gives pf=v/1000 with character 2; exactly 1000 gives pf 1
        /// with character 0; above gives (2000−v)/1000 with character 1. Example: 1150 gives 0.85
        /// with character 1. Convert treats characters 0 and 2 alike, so 1000 round-trips.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            var fpVal = (double)value;
            int? fpValInt;
            int? fpCharVal;

            if (fpVal < 1000)
            {
                fpValInt = ((float)(fpVal / 1000.0)).FloatToHex();
                fpCharVal = 2;
            }
            else if (fpVal == 1000)
            {
                fpValInt = (1f).FloatToHex();
                fpCharVal = 0;
            }
            else
            {
                fpValInt = ((float)((2000.0 - fpVal) / 1000.0)).FloatToHex();
                fpCharVal = 1;
            }

            return new object[] { fpValInt, fpCharVal };
        }

        #endregion

        /// <summary>
        /// Forces both slider bindings to re-read their register pairs, for when the registers
        /// change without the slider being refreshed.
        /// </summary>
        internal void UpdateView()
        {
            BindingOperations.GetBindingExpressionBase(this.slider, RangeSlider.LowerValueProperty).UpdateTarget();
            BindingOperations.GetBindingExpressionBase(this.slider, RangeSlider.UpperValueProperty).UpdateTarget();
        }


    }

    /// <summary>
    /// Integer TextBox
    /// </summary>
    public class BindIntTextBox : TextBox, IBindableField, IValueConverter
    {
        /// <summary>
        /// Integer form of the text. ValueChanged writes it back as text, and OnTextChanged parses
        /// text into it, so the two stay in step.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(Utils.ValuePath, typeof(int?), typeof(BindIntTextBox), new PropertyMetadata(null, ValueChanged));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public RegisterBase Reg { get; private set; }

        public System.Windows.Data.BindingExpressionBase bindExpression { get; set; }

        public Type CastType { get; private set; }        

        public string GetTextValue()
        {
            return Text;
        }

        public void SetTextValue(string s)
        {
            Text = s;
        }

        public object ValueAsObject
        {
            get { return this.Value; }
            // The unboxing cast throws InvalidCastException for anything but an int or null.
            set { this.Value = (int?)value; }
        }

        /// <summary>
        /// Empty or unparsable text sets Value to null. Example: "12" gives 12, while "1.5" and
        /// "abc" give null. If that null replaces a number, ValueChanged clears the box, so an
        /// invalid entry wipes the text.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (string.IsNullOrEmpty(Text))
            {
                Value = null;
                return;
            }

            int val;
            if (int.TryParse(Text, out val))
            {
                Value = val;
                return;
            }

            Value = null;
        }

        private static void ValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var t = o as BindIntTextBox;
            var val = e.NewValue as int?;
            if (!val.HasValue)
            {
                t.Text = null;

                return;
            }

            t.Text = val.ToString();
        }

        /// <summary>
        /// Binds straight to the register with no converter. A call with only a register and
        /// trigger resolves here rather than to the optional-argument overload, since C# prefers
        /// overloads needing no default arguments.
        /// </summary>
        public BindIntTextBox(RegisterBase r, System.Windows.Data.UpdateSourceTrigger u)
        {
            Reg = r;

            var b = new System.Windows.Data.Binding()
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true
            };
            bindExpression = SetBinding(ValueProperty, b);
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        /// <summary>
        /// Reg stays null with this overload. The supplied converter must merge the register values
        /// into one int? and split it back; unlike the other constructors, the binding status is
        /// not checked.
        /// </summary>
        public BindIntTextBox(RegisterBase[] r, System.Windows.Data.UpdateSourceTrigger u, System.Windows.Data.IMultiValueConverter Conv = null, object param = null)
        {
            var m = new MultiBinding()
            {
                Converter = Conv,
                UpdateSourceTrigger = u,
                Mode = BindingMode.TwoWay,
                ConverterParameter = param,
                ConverterCulture = CultureInfo.CurrentCulture
            };

            foreach (var reg in r)
            {
                m.Bindings.Add(new System.Windows.Data.Binding()
                {
                    Source = reg,
                    Mode = BindingMode.TwoWay,
                    Path = new PropertyPath(Utils.ValuePath),
                    NotifyOnTargetUpdated = true
                });
            }

            bindExpression = SetBinding(ValueProperty, m);
        }

        /// <summary>
        /// With no converter given, the control's own pass-through converter is used.
        /// </summary>
        public BindIntTextBox(RegisterBase r, System.Windows.Data.UpdateSourceTrigger u, IValueConverter conv = null, object param = null)
        {
            Reg = r;
            
            var b = new System.Windows.Data.Binding()
            {
                Mode = BindingMode.TwoWay,
                Source = Reg,
                UpdateSourceTrigger = u,
                Path = new PropertyPath(Utils.ValuePath),
                ConverterCulture = CultureInfo.CurrentCulture,
                NotifyOnTargetUpdated = true,
                Converter = conv ?? this,
                ConverterParameter = param
            };
            bindExpression = SetBinding(ValueProperty, b);
            if (bindExpression.Status == BindingStatus.UpdateTargetError)
                throw new PnPALException();
        }

        #region Value Converter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-integer source values throw InvalidCastException; ConvertBack returns the value
            // unchanged.
            return (int?)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        #endregion

    }
}
