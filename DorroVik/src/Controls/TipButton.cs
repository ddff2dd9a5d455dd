/*
 * Extends the Fluent ribbon button with five tip properties as dependency properties: shortcut,
 * text, maximum width, reason and image. Because they are dependency properties, markup can set,
 * style and bind them. The CLR properties only wrap GetValue and SetValue on the matching field.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace DorroVik.Controls
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public partial class TipButton : Fluent.Button
    {
        public static readonly DependencyProperty TipShortcutProperty =
            DependencyProperty.Register("TipShortcut", typeof(string), typeof(TipButton), new PropertyMetadata(null));

        public static readonly DependencyProperty TipTextProperty =
            DependencyProperty.Register("TipText", typeof(string), typeof(TipButton), new PropertyMetadata(null));

        /// <summary>
        /// The default is written as 300.0 because a dependency property's default value must match
        /// its registered type; an int literal would make registration throw.
        /// </summary>
        public static readonly DependencyProperty TipMaxWidthProperty =
            DependencyProperty.Register("TipMaxWidth", typeof(double), typeof(TipButton), new PropertyMetadata(300.0));

        public static readonly DependencyProperty TipReasonProperty =
            DependencyProperty.Register("TipReason", typeof(string), typeof(TipButton), new PropertyMetadata(null));

        /// <summary>
        /// Any ImageSource is accepted; null by default, like the string tips.
        /// </summary>
        public static readonly DependencyProperty TipImageProperty =
            DependencyProperty.Register("TipImage", typeof(ImageSource), typeof(TipButton), new PropertyMetadata(null));

        public string TipShortcut
        {
            get { return (string)GetValue(TipShortcutProperty); }
            set { SetValue(TipShortcutProperty, value); }
        }

        public string TipText
        {
            get { return (string)GetValue(TipTextProperty); }
            set { SetValue(TipTextProperty, value); }
        }

        public double TipMaxWidth
        {
            get { return (double)GetValue(TipMaxWidthProperty); }
            set { SetValue(TipMaxWidthProperty, value); }
        }

        public string TipReason
        {
            get { return (string)GetValue(TipReasonProperty); }
            set { SetValue(TipReasonProperty, value); }
        }

        public ImageSource TipImage
        {
            get { return (ImageSource)GetValue(TipImageProperty); }
            set { SetValue(TipImageProperty, value); }
        }

        public TipButton()
        {
            // Clears the context menu before the markup loads, so the button has none unless its
            // XAML assigns one.
            ContextMenu = null;
            InitializeComponent();
        }
    }
}
