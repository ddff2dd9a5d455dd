/*
 * Holds the display data that one row of CustomListView binds to: a group key, a header, short and
 * long descriptions, an icon, and a Tag pointing back to the source object. Static conversions
 * build items from EquipInfoBase equipment definitions, from Core.EquipmentData, and from
 * Core.Meter, which reuses the EquipmentData conversion and then swaps the Tag. Icons load through
 * pack URIs from the img folder inside the DorroVik assembly, with a generic equipment icon when
 * no path is set. Only ImageDescription raises PropertyChanged, so changes to the other properties
 * after binding are not pushed to the view.
 */
using DorroVik.DefEquipamentos;
using DorroVik.Projects.Networks;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorroVik
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class CustomListViewItem : INotifyPropertyChanged
    {
        [Obfuscation(Feature = "renaming")]
        public string Group { get; set; }
        [Obfuscation(Feature = "renaming")]
        public string Header { get; set; }
        public string Description { get; set; }
        public string _longDescription;
        public string LongDescription
        {
            get
            {
                // Falls back to Description while no long text is assigned; assigning null
                // restores the fallback.
                return _longDescription != null ? _longDescription : Description;
            }
            set
            {
                _longDescription = value;
            }
        }
        public System.Windows.Controls.Image Image { get; set; }

        private System.Windows.Controls.Image _imageDescription;
        public System.Windows.Controls.Image ImageDescription
        {
            get
            { return _imageDescription; }
            set
            {
                _imageDescription = value;

                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("ImageDescription"));
                }
            }
        }
        public object Tag { get; set; }

        /// <summary>
        /// Starts as Transparent, and setting it raises no change notification.
        /// </summary>
        private Brush _backgroundListItem = Brushes.Transparent;
        public Brush BackgroundListItem { get => _backgroundListItem; set => _backgroundListItem = value; }

        public CustomListViewItem()
        {

        }

        /// <summary>
        /// Header is "&lt;equipment&gt; &lt;model&gt;", Description is the firmware,
        /// LongDescription joins manufacturer, equipment, model and firmware with spaces, and the
        /// item is grouped by manufacturer. A null argument yields null.
        /// </summary>
        public static explicit operator CustomListViewItem(EquipInfoBase eqInfoBase)
        {
            if (eqInfoBase == null)
                return null;

            CustomListViewItem item = new CustomListViewItem();
            item.Header = string.Format("{0} {1}", eqInfoBase.Equipamento.Name, eqInfoBase.Modelo.Name);
            item.Description = eqInfoBase.Firmware;
            item.LongDescription = string.Format("{0} {1} {2} {3}", eqInfoBase.Fabricante, eqInfoBase.Equipamento.Name, eqInfoBase.Modelo.Name, eqInfoBase.Firmware);
            item.Tag = eqInfoBase;
            item.Group = eqInfoBase.Fabricante;
            item.Image = new Image()
            {
                Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/DorroVik;component/img/{0}", eqInfoBase.ImagePath ?? "Equipamento/32_equipGeneric.png"))),
            };

            return item;
        }

        /// <summary>
        /// Sets the same fields as the explicit conversion from EquipInfoBase, except that Group is
        /// the equipment name, so a list built this way groups by equipment type rather than by
        /// manufacturer.
        /// </summary>
        public static CustomListViewItem CustomListViewItemConvert(EquipInfoBase eqInfoBase)
        {
            if (eqInfoBase == null)
                return null;

            CustomListViewItem item = new CustomListViewItem();
            item.Header = string.Format("{0} {1}", eqInfoBase.Equipamento.Name, eqInfoBase.Modelo.Name);
            item.Description = eqInfoBase.Firmware;
            item.LongDescription = string.Format("{0} {1} {2} {3}", eqInfoBase.Fabricante, eqInfoBase.Equipamento.Name, eqInfoBase.Modelo.Name, eqInfoBase.Firmware);
            item.Tag = eqInfoBase;
            item.Group = eqInfoBase.Equipamento.Name;
            item.Image = new Image()
            {
                Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/DorroVik;component/img/{0}", eqInfoBase.ImagePath ?? "Equipamento/32_equipGeneric.png"))),
            };

            return item;
        }

        public static explicit operator CustomListViewItem(Core.Meter e)
        {
            // Built from the meter's EquipmentData, then Tag is replaced so it holds the meter
            // rather than its data.
            CustomListViewItem item = (CustomListViewItem)e.EquipmentData;
            item.Tag = e;
            return item;
        }

        public static explicit operator CustomListViewItem(Core.EquipmentData data)
        {
            CustomListViewItem item = new CustomListViewItem();
            item.Header = data.equipDef.Equipamento.Name;
            item.Description = ConnectionUtils.EquipmentDataStringInfo(data);
            item.LongDescription = ConnectionUtils.EquipmentDataLongStringInfo(data);
            item.Tag = data;
            // Uses the network's name, and falls back to the equipment name when that name is
            // null.
            item.Group = (data.Network as NetworkData).Name ?? data.equipDef.Equipamento.Name;

            // Only Modbus and Optisense data get an icon; for other data Image stays null.
            if (data is Core.ModbusEquipmentData || data is Core.OptisenseEquipmentData)
            {
                try
                {
                    item.Image = new Image()
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component/img/" + (data.equipDef.ImagePath ?? "Equipamento/32_equipGeneric.png"))),
                    };
                }
                catch
                {
                    // If building the URI or the bitmap throws, the path is written to the console
                    // and the generic icon is used.
                    Console.WriteLine("Não foi possível encontrar o arquivo " + data.equipDef.ImagePath);
                    item.Image = new Image()
                    {
                        Source = new BitmapImage(new Uri("pack://application:,,,/DorroVik;component/img/Equipamento/32_equipGeneric.png")),
                    };
                }
            }

            return item;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
