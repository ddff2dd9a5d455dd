using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace DorroVik.DataView
{
    /// <summary>
    /// Barra que desloca uma janela de tempo (em ticks) dentro do intervalo de um gráfico. A
    /// janela mantém sua largura ao ser arrastada; os comandos a levam ao início, uma janela para
    /// trás, uma para frente ou ao fim. Em FixedSize o passo dos comandos é RegisterWidth.
    /// </summary>
    public class WindowSlider : Grid
    {
        public static readonly RoutedUICommand MoveAllBack = new RoutedUICommand("MoveAllBack", "MoveAllBack", typeof(WindowSlider));
        public static readonly RoutedUICommand MoveBack = new RoutedUICommand("MoveBack", "MoveBack", typeof(WindowSlider));
        public static readonly RoutedUICommand MoveForward = new RoutedUICommand("MoveForward", "MoveForward", typeof(WindowSlider));
        public static readonly RoutedUICommand MoveAllForward = new RoutedUICommand("MoveAllForward", "MoveAllForward", typeof(WindowSlider));

        public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register("RangeStart", typeof(long), typeof(WindowSlider), new PropertyMetadata(0L, OnRangeChanged));
        public static readonly DependencyProperty RangeStopProperty = DependencyProperty.Register("RangeStop", typeof(long), typeof(WindowSlider), new PropertyMetadata(0L, OnRangeChanged));
        public static readonly DependencyProperty RangeStartSelectedProperty = DependencyProperty.Register("RangeStartSelected", typeof(long), typeof(WindowSlider),
            new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRangeChanged));
        public static readonly DependencyProperty RangeStopSelectedProperty = DependencyProperty.Register("RangeStopSelected", typeof(long), typeof(WindowSlider),
            new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnRangeChanged));

        private readonly Slider _slider = new Slider { IsMoveToPointEnabled = true };
        private bool _updating;

        public event RangeSelectionChangedEventHandler RangeSelectionChanged;

        public long RangeStart { get { return (long)GetValue(RangeStartProperty); } set { SetValue(RangeStartProperty, value); } }
        public long RangeStop { get { return (long)GetValue(RangeStopProperty); } set { SetValue(RangeStopProperty, value); } }
        public long RangeStartSelected { get { return (long)GetValue(RangeStartSelectedProperty); } set { SetValue(RangeStartSelectedProperty, value); } }
        public long RangeStopSelected { get { return (long)GetValue(RangeStopSelectedProperty); } set { SetValue(RangeStopSelectedProperty, value); } }

        /// <summary>Passo dos comandos no modo FixedSize, em ticks.</summary>
        public long RegisterWidth { get; set; }

        public WindowSliderDragMode DragMode { get; set; }

        public WindowSlider()
        {
            Children.Add(_slider);
            _slider.ValueChanged += (s, e) => { if (!_updating) MoveTo(RangeStart + (long)e.NewValue); };
            CommandBindings.Add(new CommandBinding(MoveAllBack, (s, e) => MoveTo(RangeStart)));
            CommandBindings.Add(new CommandBinding(MoveBack, (s, e) => MoveTo(RangeStartSelected - Step)));
            CommandBindings.Add(new CommandBinding(MoveForward, (s, e) => MoveTo(RangeStartSelected + Step)));
            CommandBindings.Add(new CommandBinding(MoveAllForward, (s, e) => MoveTo(RangeStop)));
        }

        private long SelectedWidth => RangeStopSelected - RangeStartSelected;

        private long Step => DragMode == WindowSliderDragMode.FixedSize && RegisterWidth > 0 ? RegisterWidth : Math.Max(SelectedWidth, 1);

        /// <summary>
        /// Leva o início da janela a start, mantida a largura e dentro do intervalo.
        /// </summary>
        private void MoveTo(long start)
        {
            long width = SelectedWidth;
            start = Math.Max(RangeStart, Math.Min(start, RangeStop - width));
            if (start == RangeStartSelected)
                return;
            RangeStartSelected = start;
            RangeStopSelected = start + width;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (WindowSlider)d;
            slider._updating = true;
            slider._slider.Minimum = 0;
            slider._slider.Maximum = Math.Max(0, slider.RangeStop - slider.RangeStart - slider.SelectedWidth);
            slider._slider.Value = slider.RangeStartSelected - slider.RangeStart;
            slider._updating = false;
            if (e.Property == RangeStartSelectedProperty || e.Property == RangeStopSelectedProperty)
                slider.RangeSelectionChanged?.Invoke(slider, new RangeSelectionChangedEventArgs(slider));
        }
    }

    /// <summary>Texto da data e hora de uma contagem de ticks.</summary>
    public class TicksToDateTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new DateTime(System.Convert.ToInt64(value)).ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.Parse((string)value, culture).Ticks;
        }
    }

    /// <summary>Data e hora de um gráfico em ticks, para a barra de janela, e de volta.</summary>
    public class DateTimeToLongConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((DateTime)value).Ticks;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return new DateTime((long)value);
        }
    }
}
