/*
 * A button for backstage pages that carries an image, a title and a description as dependency
 * properties, plus a choice between two visual styles. The constructor applies the hover-only
 * style, and changing BackstageButtonStyle swaps Style through changeStyle. Style keys are not
 * literal: each is read through Utils.StringLocalizavel and then looked up in the application
 * resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroVik.Backstage
{
    /// <summary>
    /// Interaction logic for BackstageButton.xaml
    /// </summary>
    public partial class BackstageButton : Button
    {
        #region Dependency Properties
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register
            ("ImageSource", typeof(ImageSource), typeof(BackstageButton), new PropertyMetadata(null));
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register
            ("Title", typeof(string), typeof(BackstageButton), new PropertyMetadata(String.Empty));
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register
            ("Description", typeof(string), typeof(BackstageButton), new PropertyMetadata(String.Empty));
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        /// <summary>
        /// The callback runs only when the value changes, so leaving or setting ColorOnlyOnHover,
        /// the default, never calls changeStyle, and the style set in the constructor stays.
        /// </summary>
        public static readonly DependencyProperty BackstageButtonStyleProperty = DependencyProperty.Register
            ("BackstageButtonStyle", typeof(BackstageButtonStyle), typeof(BackstageButton),
            new PropertyMetadata(BackstageButtonStyle.ColorOnlyOnHover, new PropertyChangedCallback(changeStyle)));
        public BackstageButtonStyle BackstageButtonStyle
        {
            get { return (BackstageButtonStyle)GetValue(BackstageButtonStyleProperty); }
            set { SetValue(BackstageButtonStyleProperty, value); }
        }
        #endregion

        /// <summary>
        /// The callback is registered only for BackstageButton, so d is always a Button here.
        /// AlwaysColor picks the colour style, and every other value, including ColorOnlyOnHover,
        /// gets the hover style.
        /// </summary>
        private static void changeStyle(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            switch ((BackstageButtonStyle)e.NewValue)
            {
                case BackstageButtonStyle.ColorOnlyOnHover:
                    (d as Button).Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstage")] as Style;
                    break;
                case BackstageButtonStyle.AlwaysColor:
                    (d as Button).Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstageColor")] as Style;
                    break;
                default:
                    (d as Button).Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstage")] as Style;
                    break;
            }
        }

        public BackstageButton()
        {
            // Set before InitializeComponent so a button has the hover style even when
            // BackstageButtonStyle is never changed.
            Style = Application.Current.Resources[Utils.StringLocalizavel("STYLENAME_ButtonBackstage")] as Style;
            InitializeComponent();
        }
    }
}
