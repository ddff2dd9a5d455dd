/*
 * Shows a connection-scheme picture that follows the selection of another control: the integer
 * combo box whose BindingName equals SyncBindingName in the list given to BuildControl. The
 * combo's current value is looked up in Map to choose an image file, which is loaded from a
 * relative image folder. A check box above the image toggles its visibility. When the combo raises
 * ParameterChanged, the old image is removed and a new one is built. Control is a UserControl that
 * wraps a StackPanel holding the check box first and the image after it.
 */
using static DorroVik.Param.Parametrizacao;
using PnPAL.Register;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamImageDisplay : ParamControl
    {
        /// <summary>
        /// FindImage uses this name to pick the image out of the panel's children.
        /// </summary>
        [XmlIgnore]
        const string ImageElementName = "SchemeImage";

        [XmlIgnore]
        const string CheckBoxElementName = "ShowSchemeCheckBox";

        /// <summary>
        /// Control property of the
        /// <see cref="ParamControl"/> abstract class.
        /// </summary>
        [XmlIgnore]
        override public Control Control { get; set; }

        /// <summary>
        /// CheckBox that controls whether the scheme should be shown or not.
        /// </summary>
        [XmlIgnore]
        public System.Windows.Controls.CheckBox ShowConnScheme { get; set; }

        /// <summary>
        /// Binding that points to the Integer Combobox that
        /// configures the equipment connection type.
        /// </summary>
        public string SyncBindingName { get; set; }

        /// <summary>
        /// The map of integer values from the combobox item 
        /// and the expected value for the image selection.
        /// This is useful when the image selection is not clear 
        /// on the equipment manual, and greatly reduces the amount 
        /// of conversion efforts needed.
        /// </summary>
        public List<MapItem> Map { get; set; }

        public override event EventHandler ParameterValueChanged;

        Image GetImage(ParamControl syncControl)
        {
            // The sync combo box must already be built, because its Control is cast here and its
            // boxed value is unboxed to int.
            int newIndex = (int)((syncControl as ParamIntComboBox).Control as DorroVik.Controls.BindComboBox).ValueAsObject;

            // Map entries are matched as strings against the value's decimal text, so a value of 3
            // matches SourceValue "3". First throws InvalidOperationException when no entry
            // matches.
            string selection = Map.First(x => x.SourceValue == newIndex.ToString()).MapsTo;
            Image img = new Image
            {
                Margin = new Thickness(-180, 0, 0, 0),
                Source = new System.Windows.Media.Imaging.BitmapImage(
                    new Uri(@"..\..\img\EquipsConns\" + selection, UriKind.Relative)),
                Height = 450,
                Width = 450,
                Name = ImageElementName
            };
            // Each new image copies the check box state, so a rebuilt image keeps the user's show
            // or hide choice. ShowConnScheme must therefore exist before GetImage is called.
            img.Visibility = ShowConnScheme.IsChecked.Value ?
                Visibility.Visible : Visibility.Collapsed;
            return img;
        }

        override public void BuildControl(DorroVik.Core.Meter e, List<ParamControl> ctrlList)
        {
            // When several controls share the binding name, only the first one is used.
            ParamControl syncControl = ctrlList.FirstOrDefault(x => x.BindingName == SyncBindingName);
            // A missing sync control, or one of another type, ends in the
            // InvalidOperationException below.
            if (syncControl != null && syncControl is ParamIntComboBox)
            {
                (syncControl as ParamIntComboBox).ParameterChanged += ParamSyncComboBox_ParameterChanged;

                ShowConnScheme = new System.Windows.Controls.CheckBox
                {
                    Content = Utils.StringLocalizavel("PARAMShowConnScheme"),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(1)
                };
                // Starting unchecked means the first image is created collapsed.
                ShowConnScheme.IsChecked = false;
                ShowConnScheme.Name = CheckBoxElementName;
                // Hooked to Click, so the handler runs on user toggles.
                ShowConnScheme.Click += ShowConnScheme_Checked;

                // The check box is added before the image, and UpdateImage later appends the new
                // image after it.
                StackPanel sp = new StackPanel();
                sp.Children.Add(ShowConnScheme);
                sp.Children.Add(GetImage(syncControl));

                UserControl uc = new UserControl();
                uc.Content = sp;

                Control = uc;
            }
            else
            {
                throw new InvalidOperationException("ParamImageDisplay is only compatible with ParamIntComboBox controls.");
            }
        }

        Image FindImage()
        {
            // Returns the first Image child with the expected name, or null when there is none.
            foreach (UIElement item in ((Control as UserControl).Content as StackPanel).Children)
            {
                if (item is Image && (item as Image).Name == ImageElementName)
                {
                    return item as Image;
                }
            }
            return null;
        }

        void UpdateImage(ParamControl syncControl)
        {
            StackPanel sp = (Control as UserControl).Content as StackPanel;
            // This depends on an image being in the panel, which holds because BuildControl adds
            // one and every update adds a replacement right after removing.
            sp.Children.RemoveAt(sp.Children.IndexOf(FindImage()));
            sp.Children.Add(GetImage(syncControl));
        }

        /// <summary>
        /// Sets visibility from the check box's current IsChecked, and does nothing when no image
        /// is found.
        /// </summary>
        void ShowConnScheme_Checked(object sender, RoutedEventArgs e)
        {
            Image schemaImg = FindImage();
            if (schemaImg != null)
            {
                if (ShowConnScheme.IsChecked.Value)
                {
                    schemaImg.Visibility = Visibility.Visible;
                }
                else
                {
                    schemaImg.Visibility = Visibility.Collapsed;
                }
            }
        }

        void ParamSyncComboBox_ParameterChanged(object sender, ParameterChangedEventArgs args)
        {
            // The combo box raises ParameterChanged with itself as sender, so the sender is the
            // sync control.
            UpdateImage(sender as ParamControl);
        }
    }
}
