using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DorroVik.Controls
{
    /// <summary>
    /// A range on one track: LowerValue and UpperValue between Minimum and Maximum, each moved by its
    /// own slider (LowerSlider, UpperSlider); the lower value is kept at or below the upper one.
    /// </summary>
    public class RangeSlider : UserControl
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0d, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(1d, OnRangeChanged));

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register("LowerValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => d.CoerceValue(UpperValueProperty), CoerceLower));

        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register("UpperValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => d.CoerceValue(LowerValueProperty), CoerceUpper));

        public RangeSlider()
        {
            LowerSlider = NewSlider(LowerValueProperty);
            UpperSlider = NewSlider(UpperValueProperty);
            var grid = new Grid();
            grid.Children.Add(LowerSlider);
            grid.Children.Add(UpperSlider);
            Content = grid;
        }

        public Slider LowerSlider { get; private set; }

        public Slider UpperSlider { get; private set; }

        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }

        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        public double LowerValue { get { return (double)GetValue(LowerValueProperty); } set { SetValue(LowerValueProperty, value); } }

        public double UpperValue { get { return (double)GetValue(UpperValueProperty); } set { SetValue(UpperValueProperty, value); } }

        private Slider NewSlider(DependencyProperty value)
        {
            var slider = new Slider();
            slider.SetBinding(RangeBase.MinimumProperty, new Binding("Minimum") { Source = this });
            slider.SetBinding(RangeBase.MaximumProperty, new Binding("Maximum") { Source = this });
            slider.SetBinding(RangeBase.ValueProperty, new Binding(value.Name) { Source = this, Mode = BindingMode.TwoWay });
            return slider;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(LowerValueProperty);
            d.CoerceValue(UpperValueProperty);
        }

        private static object CoerceLower(DependencyObject d, object value)
        {
            var s = (RangeSlider)d;
            return System.Math.Max(s.Minimum, System.Math.Min((double)value, System.Math.Min(s.UpperValue, s.Maximum)));
        }

        private static object CoerceUpper(DependencyObject d, object value)
        {
            var s = (RangeSlider)d;
            return System.Math.Min(s.Maximum, System.Math.Max((double)value, System.Math.Max(s.LowerValue, s.Minimum)));
        }
    }
}
