/*
 * A two-option toggle control built on a Grid. Its header texts, large icons, selection flag and a
 * Name of its own are dependency properties, so they can be set and bound from XAML. The Checked
 * handlers of its two toggle buttons raise FirstButtonSelected or SecondButtonSelected for code
 * outside the control.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Controls {
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public partial class SuperToggleButton : Grid {

        /// <summary>
        /// Name is registered as a separate string dependency property owned by this class, with an
        /// empty-string default.
        /// </summary>
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register(nameof(Name),
                                                                                                typeof(string),
                                                                                                typeof(SuperToggleButton),
                                                                                                new PropertyMetadata(string.Empty));

        /// <summary>
        /// Header texts default to null, unlike Name and the icons.
        /// </summary>
        public static readonly DependencyProperty FirstHeaderProperty = DependencyProperty.Register(nameof(FirstHeader),
                                                                                                     typeof(string),
                                                                                                     typeof(SuperToggleButton),
                                                                                                     new PropertyMetadata(null));

        public static readonly DependencyProperty SecondHeaderProperty = DependencyProperty.Register(nameof(SecondHeader),
                                                                                                     typeof(string),
                                                                                                     typeof(SuperToggleButton),
                                                                                                     new PropertyMetadata(null));

        /// <summary>
        /// The icons are typed object so they can hold any content, yet they default to an empty
        /// string rather than null.
        /// </summary>
        public static readonly DependencyProperty FirstLargeIconProperty = DependencyProperty.Register(nameof(FirstLargeIcon),
                                                                                                       typeof(object),
                                                                                                       typeof(SuperToggleButton),
                                                                                                       new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SecondLargeIconProperty = DependencyProperty.Register(nameof(SecondLargeIcon),
                                                                                                        typeof(object),
                                                                                                        typeof(SuperToggleButton),
                                                                                                        new PropertyMetadata(string.Empty));
        /// <summary>
        /// Defaults to true, so the first option counts as selected until a setter or binding
        /// changes it.
        /// </summary>
        public static readonly DependencyProperty IsFirstOptionSelectedProperty = DependencyProperty.Register(nameof(IsFirstOptionSelected),
                                                                                                        typeof(bool),
                                                                                                        typeof(SuperToggleButton),
                                                                                                        new PropertyMetadata(true));

        /// <summary>
        /// This property hides the inherited FrameworkElement.Name. Code holding a
        /// SuperToggleButton reference reads and writes NameProperty above, not the element's
        /// framework name.
        /// </summary>
        public string Name {
            get => (string)GetValue(NameProperty);
            set => SetValue(NameProperty, value);
        }
        public string FirstHeader {
            get => (string) GetValue(FirstHeaderProperty);
            set => SetValue(FirstHeaderProperty, value);
        }
        public string SecondHeader {
            get => (string) GetValue(SecondHeaderProperty);
            set => SetValue(SecondHeaderProperty, value);
        }

        public object FirstLargeIcon {
            get => GetValue(FirstLargeIconProperty);
            set => SetValue(FirstLargeIconProperty, value);
        }
        public object SecondLargeIcon {
            get => GetValue(SecondLargeIconProperty);
            set => SetValue(SecondLargeIconProperty, value);
        }

        public bool IsFirstOptionSelected {
            get => (bool) GetValue(IsFirstOptionSelectedProperty);
            set => SetValue(IsFirstOptionSelectedProperty, value);
        }

        /// <summary>
        /// Raised with the toggle button as sender, not this control, and with the original Checked
        /// event arguments.
        /// </summary>
        public event RoutedEventHandler FirstButtonSelected;
        public event RoutedEventHandler SecondButtonSelected;



        public SuperToggleButton() {
            // The ContextMenu is cleared before InitializeComponent, so a ContextMenu set on this
            // control in its XAML still takes effect afterwards.
            this.ContextMenu = null;
            InitializeComponent();
        }

        /// <summary>
        /// Only forwards the event; nothing in this handler updates IsFirstOptionSelected.
        /// </summary>
        private void ToggleButton_Checked_1(object sender, RoutedEventArgs e) {
            if(FirstButtonSelected != null) {
                FirstButtonSelected(sender, e);
            }
        }

        /// <summary>
        /// The second toggle's counterpart of the handler above, raising SecondButtonSelected.
        /// </summary>
        private void ToggleButton_Checked_2(object sender, RoutedEventArgs e) {
            if (SecondButtonSelected != null) {
                SecondButtonSelected(sender, e);
            }
        }
    }
}
