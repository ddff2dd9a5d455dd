// Stand-in for the Xceed Extended WPF Toolkit's numeric up-downs (IntegerUpDown, DoubleUpDown).
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>A number edited as text in FormatString, stepped by Increment.</summary>
    public abstract class NumericUpDown<T> : UpDownBase<T?> where T : struct, IFormattable, IComparable<T>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T?), typeof(NumericUpDown<T>), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(NumericUpDown<T>), new FrameworkPropertyMetadata(string.Empty, OnFormatStringChanged));

        private readonly Func<string, IFormatProvider, T> _parse;
        private readonly Func<T, T, T> _add;
        private readonly Func<T, T, T> _subtract;

        protected NumericUpDown(T increment, Func<string, IFormatProvider, T> parse, Func<T, T, T> add, Func<T, T, T> subtract)
        {
            Increment = increment;
            _parse = parse;
            _add = add;
            _subtract = subtract;
        }

        public T? Increment { get { return (T?)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }
        public string FormatString { get { return (string)GetValue(FormatStringProperty); } set { SetValue(FormatStringProperty, value); } }

        protected override T? ConvertTextToValue(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            return _parse(text, CultureInfo.CurrentCulture);
        }

        protected override string ConvertValueToText()
        {
            return Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override void OnIncrement()
        {
            Value = Value.HasValue ? _add(Value.Value, Increment ?? default(T)) : Minimum ?? default(T);
        }

        protected override void OnDecrement()
        {
            Value = Value.HasValue ? _subtract(Value.Value, Increment ?? default(T)) : Minimum ?? default(T);
        }

        private static void OnFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown<T>)d).SyncTextWithValue();
        }
    }

    /// <summary>An integer up-down.</summary>
    public class IntegerUpDown : NumericUpDown<int>
    {
        public IntegerUpDown() : base(1, (s, f) => int.Parse(s, NumberStyles.Integer, f), (a, b) => a + b, (a, b) => a - b)
        {
        }
    }

    /// <summary>A double up-down.</summary>
    public class DoubleUpDown : NumericUpDown<double>
    {
        public DoubleUpDown() : base(1d, (s, f) => double.Parse(s, NumberStyles.Float | NumberStyles.AllowThousands, f), (a, b) => a + b, (a, b) => a - b)
        {
        }
    }
}
