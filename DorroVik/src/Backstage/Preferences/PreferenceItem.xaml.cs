/*
 * Wraps one preference editor in a content control with a header, an optional help hint and layout
 * flags. All of these are dependency properties, so XAML styles and bindings can set them. Owners
 * call CommitPreference to raise CommittedPreference, passing the hosted Content as the argument
 * so handlers receive the editor control itself; Preferences does this for each direct-child item
 * before saving settings. Clone copies the item by writing it to XAML text and parsing that text
 * back.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for PreferenceItem.xaml
    /// </summary>
    public partial class PreferenceItem : ContentControl, ICloneable
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(PreferenceItem),
                new PropertyMetadata(string.Empty));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>
        /// HelpHint defaults to null, whereas Header defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty HelpHintProperty =
            DependencyProperty.Register("HelpHint", typeof(string), typeof(PreferenceItem),
                new PropertyMetadata(null));

        public string HelpHint
        {
            get { return (string)GetValue(HelpHintProperty); }
            set { SetValue(HelpHintProperty, value); }
        }

        public static readonly DependencyProperty IsBoundToCurrentThemeProperty =
            DependencyProperty.Register("IsBoundToCurrentTheme", typeof(bool), typeof(PreferenceItem),
                new PropertyMetadata(false));

        public bool IsBoundToCurrentTheme
        {
            get { return (bool)GetValue(IsBoundToCurrentThemeProperty); }
            set { SetValue(IsBoundToCurrentThemeProperty, value); }
        }

        public static readonly DependencyProperty IsReceivingACustomControlProperty =
            DependencyProperty.Register("IsReceivingACustomControl", typeof(bool), typeof(PreferenceItem),
                new PropertyMetadata(false));

        public bool IsReceivingACustomControl
        {
            get { return (bool)GetValue(IsReceivingACustomControlProperty); }
            set { SetValue(IsReceivingACustomControlProperty, value); }
        }

        public static readonly DependencyProperty MaximizeControlSpaceProperty =
            DependencyProperty.Register("MaximizeControlSpace",
                typeof(bool), typeof(PreferenceItem), new PropertyMetadata(false));

        public bool MaximizeControlSpace
        {
            get { return (bool)GetValue(MaximizeControlSpaceProperty); }
            set { SetValue(MaximizeControlSpaceProperty, value); }
        }

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the default style keyed by
        /// typeof(PreferenceItem) instead of the ContentControl style.
        /// </summary>
        static PreferenceItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PreferenceItem),
                new FrameworkPropertyMetadata(typeof(PreferenceItem)));
        }

        public PreferenceItem()
        {
            this.InitializeComponent();
        }

        public event CommittedPreferenceEventHandler CommittedPreference;

        /// <summary>
        /// Does nothing when no handler is attached. The sender argument is Content, not this item,
        /// so handlers that cast it expect the editor control.
        /// </summary>
        public void CommitPreference()
        {
            if (CommittedPreference != null)
            {
                CommittedPreference(this.Content);
            }
        }

        /// <summary>
        /// Returns a new object tree built from the serialized XAML, typed as object, so callers
        /// must cast it. It reflects the property values present at the moment of the call.
        /// </summary>
        public object Clone()
        {
            return XamlReader.Load(
                XmlReader.Create(new StringReader(XamlWriter.Save(this))));
        }
    }
}
