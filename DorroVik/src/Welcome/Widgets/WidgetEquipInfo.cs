using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorroVik.Core;
using DorroVik.Gadget;
using DorroVik.Projects.Networks;

namespace DorroVik.Welcome.Widgets
{
    /// <summary>The welcome screen's widget of a connected meter: its name and the network it is reached through.</summary>
    public class WidgetEquipInfo : UserControl, IWidget, IWidgetDescriptor
    {
        public const string Name = "WidgetEquipInfo";

        private readonly TextBlock _networkInfo = new TextBlock { TextWrapping = TextWrapping.Wrap };

        public Meter Equip { get; private set; }

        public WidgetEquipInfo(Meter equip)
        {
            Equip = equip;
            var panel = new StackPanel { Margin = new Thickness(8), Width = 200 };
            panel.Children.Add(new TextBlock { Text = equip.EquipmentName, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            panel.Children.Add(_networkInfo);
            Content = panel;
            ChangeNetworkInfo(equip.EquipmentData.Network as NetworkData);
        }

        public void ChangeNetworkInfo(NetworkData network)
        {
            _networkInfo.Text = network == null ? string.Empty : network.LocalizedType + " " + network.StringInfo;
        }

        public void Start()
        {
        }

        public void OnShowOptions(OptionButtonTypes type)
        {
        }

        public Brush WidgetColor
        {
            get { return Brushes.SteelBlue; }
        }

        public string WidgetName
        {
            get { return Name; }
        }

        public string ImagePath
        {
            get { return "../../img/Widgets/32_equip.png"; }
        }

        public string WidgetToolTip
        {
            get { return Equip.EquipmentName; }
        }

        public bool CanBeDeattached
        {
            get { return true; }
        }

        public bool HasAllDragMode
        {
            get { return false; }
        }
    }
}
