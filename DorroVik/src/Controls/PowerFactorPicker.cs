/*
 * Builds in code a UserControl that edits a PowerFactor through a TextBox for the magnitude and a
 * ComboBox for the characteristic. Typing and combo changes mutate the object already held in
 * Value rather than assigning a new one, so the property callback fires only when a different
 * object is set. Combo changes then call OnValueChanged by hand, which refreshes the text and
 * raises ValueChanged. Typing updates the combo and text directly and raises no event.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorroVik.Controls
{
    public class PowerFactorPicker : UserControl
    {
        /// <summary>
        /// The default is one PowerFactor object shared by every picker that keeps it, which is why
        /// the constructor gives each picker its own copy.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(Utils.ValuePath, typeof(PowerFactor), typeof(PowerFactorPicker),
            new PropertyMetadata(new PowerFactor(PowerFactor.PureResistive), ValueChangedCallback));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PowerFactorPicker));

        /// <summary>
        /// One optional digit, an optional comma, then up to two digits. "0,85" matches, but
        /// "0,855" and "0.85" do not. It only decides whether typed text is echoed as is.
        /// </summary>
        public const string controlRegex = "^\\d?,?\\d{0,2}$";
        public const float MaxValue = 1.0f;
        public const float MinValue = 0.0f;

        public double WidthValueBox
        {
            get { return PFValue.Width; }
            set { PFValue.Width = value; }
        }

        public double WidthTypeBox
        {
            get { return PFTypeCombo.Width; }
            set { PFTypeCombo.Width = value; }
        }

        public event RoutedEventHandler ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        public PowerFactor Value
        {
            get { return (PowerFactor)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void ValueChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PowerFactorPicker picker = o as PowerFactorPicker;
            picker.OnValueChanged();
        }

        /// <summary>
        /// Copies Value into the two inner controls and raises ValueChanged. Setting the combo
        /// selection can fire PFType_SelectionChanged, which calls back in once. On that second
        /// pass the selection already matches, so the recursion ends.
        /// </summary>
        private void OnValueChanged()
        {
            if (Value == null)
            {
                PFTypeCombo.SelectedIndex = 0;
                PFValue.Text = string.Empty;
            }
            else
            {
                PFTypeCombo.SelectedValue =
                dictPFType.Where(o => o.Value == Value.Characteristic).FirstOrDefault();
                if (float.IsNaN(Value.Value))
                    PFValue.Text = "---";
                else
                    PFValue.Text = Value.Value.ToString("0.###");
            }
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
        }

        // Keep in sync with PFType
        Dictionary<string, PFType> dictPFType = new Dictionary<string, PFType> { { "res", PFType.r }, { "ind", PFType.i }, { "cap", PFType.c } };

        TextBox PFValue = new TextBox();
        ComboBox PFTypeCombo = new ComboBox();

        private void InitializeComponent()
        {
            PFValue = new TextBox { Width = 50 };
            PFTypeCombo = new ComboBox { Width = 50 };
            PFTypeCombo.ItemsSource = dictPFType;
            PFTypeCombo.DisplayMemberPath = "Key";
            Grid panel = new Grid();
            panel.ColumnDefinitions.Add(new ColumnDefinition());
            panel.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetColumn(PFValue, 0);
            panel.Children.Add(PFValue);
            Grid.SetColumn(PFTypeCombo, 1);
            panel.Children.Add(PFTypeCombo);
            Content = panel;
            PFValue.PreviewKeyDown += PFValue_PreviewKeyDown;
            PFValue.PreviewTextInput += PFValue_PreviewTextInput;
            PFTypeCombo.SelectionChanged += PFType_SelectionChanged;
        }

        /// <summary>
        /// The new copy differs from the default object, so the callback runs and fills the text
        /// box and combo. SetCurrentValue leaves any binding on Value in place.
        /// </summary>
        public PowerFactorPicker()
        {
            InitializeComponent();
            SetCurrentValue(ValueProperty, new PowerFactor(PowerFactor.PureResistive));
        }

        private void PFValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Builds the text the box would hold after this keystroke, parses it, and writes the
        /// result into Value and into the box. e.Handled is set on every path, so the TextBox never
        /// inserts the text itself.
        /// </summary>
        private void PFValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            float pfValue;
            if (Value == null)
            {
                e.Handled = true;
                return;
            }
            TextBox tb = sender as TextBox; // Control being typed into
            // Example: "0,8" with the caret at the end and "5" typed gives "0,85", parsed as 0.85
            // where the comma is the decimal separator.
            string text = tb.Text.Remove(tb.SelectionStart, tb.SelectionLength).Insert(tb.CaretIndex, e.Text);
            if (float.TryParse(text, out pfValue))
            {
                if (float.IsNaN(pfValue))
                {
                    PFValue.Text = "---";
                }
                else
                {
                    // Setting Text moves the caret, so the intended position is taken first and
                    // later clamped to the new text length.
                    int index = PFValue.CaretIndex + e.Text.Length;
                    Value.Value = pfValue;
                    this.PFTypeCombo.SelectedValue =
                        dictPFType.Where(o => o.Value == Value.Characteristic).FirstOrDefault();
                    // If the input text does not match the regex, show the stored value instead.
                    if (!Regex.Match(text, controlRegex).Success)
                                    PFValue.Text = Value.Value.ToString("0.##");
                    else PFValue.Text = text;

                    if (index > PFValue.Text.Length)
                        PFValue.CaretIndex = PFValue.Text.Length;
                    else
                        PFValue.CaretIndex = index;
                }
            }
            else
            {
                if (float.IsNaN(Value.Value))
                    PFValue.Text = "---";
                else
                    PFValue.Text = Value.Value.ToString("0.##");
            }
            e.Handled = true;
        }

        /// <summary>
        /// Pushing the characteristic through the setter can change the magnitude (res to cap sets
        /// it to 0), so OnValueChanged rewrites the text afterwards.
        /// </summary>
        private void PFType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Value != null && e.AddedItems.Count > 0)
            {
                Value.Characteristic = ((KeyValuePair<string, PFType>)e.AddedItems[0]).Value;
                OnValueChanged();
            }
        }
    }
}
