// Stand-in for the Xceed Extended WPF Toolkit's input primitives (InputBase, UpDownBase).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A control edited as text.</summary>
    public abstract class InputBase : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(InputBase),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((InputBase)d).OnTextChanged((string)e.OldValue, (string)e.NewValue);
        }
    }

    /// <summary>
    /// A value edited in a text box, with up and down buttons. Text and Value follow each other; the
    /// value is kept between Minimum and Maximum where those are set.
    /// </summary>
    public abstract class UpDownBase<T> : InputBase
    {
        public static readonly RoutedCommand IncreaseCommand = new RoutedCommand("Increase", typeof(UpDownBase<T>));
        public static readonly RoutedCommand DecreaseCommand = new RoutedCommand("Decrease", typeof(UpDownBase<T>));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(default(T), OnLimitChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T), typeof(UpDownBase<T>), new FrameworkPropertyMetadata(default(T), OnLimitChanged));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private bool _syncing;

        static UpDownBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownBase<T>), new FrameworkPropertyMetadata(typeof(UpDownBase<T>)));
            TemplateProperty.OverrideMetadata(typeof(UpDownBase<T>), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        protected UpDownBase()
        {
            CommandBindings.Add(new CommandBinding(IncreaseCommand, (s, e) => OnIncrement()));
            CommandBindings.Add(new CommandBinding(DecreaseCommand, (s, e) => OnDecrement()));
        }

        public T Value { get { return (T)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public T Minimum { get { return (T)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        public T Maximum { get { return (T)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>The text box of the template.</summary>
        protected TextBox TextBox { get; private set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBox = GetTemplateChild("PART_TextBox") as TextBox;
        }

        protected abstract T ConvertTextToValue(string text);

        protected abstract string ConvertValueToText();

        protected abstract void OnIncrement();

        protected abstract void OnDecrement();

        /// <summary>Writes the value again as text, as after a change of its format.</summary>
        protected void SyncTextWithValue()
        {
            _syncing = true;
            Text = ConvertValueToText();
            _syncing = false;
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            if (_syncing)
            {
                return;
            }
            _syncing = true;
            try
            {
                Value = ConvertTextToValue(newValue);
            }
            catch (System.FormatException)
            {
                // Text that is no value leaves the value as it was.
            }
            catch (System.OverflowException)
            {
            }
            finally
            {
                _syncing = false;
            }
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            T value = (T)baseValue;
            if (value == null)
            {
                return baseValue;
            }
            Comparer<T> comparer = Comparer<T>.Default;
            if (control.Minimum != null && comparer.Compare(value, control.Minimum) < 0)
            {
                return control.Minimum;
            }
            if (control.Maximum != null && comparer.Compare(value, control.Maximum) > 0)
            {
                return control.Maximum;
            }
            return baseValue;
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDownBase<T> control = (UpDownBase<T>)d;
            if (!control._syncing)
            {
                control.SyncTextWithValue();
            }
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        // A text box bound to Text, with an up and a down button beside it.
        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory up = new FrameworkElementFactory(typeof(RepeatButton));
            up.SetValue(ContentControl.ContentProperty, "\u25B2");
            up.SetValue(ButtonBase.CommandProperty, IncreaseCommand);
            up.SetValue(Control.FontSizeProperty, 6.0);
            FrameworkElementFactory down = new FrameworkElementFactory(typeof(RepeatButton));
            down.SetValue(ContentControl.ContentProperty, "\u25BC");
            down.SetValue(ButtonBase.CommandProperty, DecreaseCommand);
            down.SetValue(Control.FontSizeProperty, 6.0);
            FrameworkElementFactory buttons = new FrameworkElementFactory(typeof(UniformGrid));
            buttons.SetValue(UniformGrid.ColumnsProperty, 1);
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            buttons.AppendChild(up);
            buttons.AppendChild(down);

            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBox), "PART_TextBox");
            text.SetBinding(TextBox.TextProperty, new Binding("Text") { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            text.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);

            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.AppendChild(buttons);
            root.AppendChild(text);
            return new ControlTemplate(typeof(UpDownBase<T>)) { VisualTree = root };
        }
    }
}
