/*
 * Hosts a weather reader control. Start creates it, places it in the grid and hides its buttons,
 * and the resize and options callbacks forward to it. Neither callback uses its type argument, and
 * both need Start to have run because the control is created there.
 */
using System.ComponentModel;
using System.Windows.Controls;


namespace DorroVik.Welcome.Widgets
{
    /// <summary>
    /// Interaction logic for WidgetWeather.xaml
    /// </summary>
    public partial class WidgetWeather : UserControl, DorroVik.Gadget.IWidget, INotifyPropertyChanged, IWidgetDescriptor
    {
        #region PropertyChangedEvent

        public event PropertyChangedEventHandler PropertyChanged;

        public const string Name = "WidgetWeather";

        /// <summary>
        /// Null until Start creates it.
        /// </summary>
        private WeatherReaderMVC.WeatherReaderUI wdg;

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion


        #region Constructor

        public WidgetWeather()
        {
            InitializeComponent();
        }

        #endregion
        #region IWidget Membros

        public void Start()
        {
            wdg = new WeatherReaderMVC.WeatherReaderUI();
            grid.Children.Add(wdg);
            wdg.ShowButtons(false);
        }

        private bool _IsGadgetLarge;
        public void OnResize(DorroVik.Gadget.OptionButtonTypes type)
        {
            // Every option type triggers a resize of the hosted control.
            wdg.Resize();
        }

        public void OnShowOptions(DorroVik.Gadget.OptionButtonTypes type)
        {
            // Every option type, not one specific button, opens the hosted control's
            // configuration.
            wdg.Configure();
        }

        #endregion

        public System.Windows.Media.Brush WidgetColor
        {
            get { return System.Windows.Media.Brushes.LightGray; }
        }

        public string WidgetName
        {
            get { return Name; }
        }

        public string ImagePath
        {
            get
            { return "../../img/Widgets/32_weather.png"; }
        }


        public string WidgetToolTip
        {
            get
            { return Utils.StringLocalizavel("WIDGETS_Weather"); }
        }

        public bool CanBeDeattached
        {
            // Unlike the news feed and feedback widgets, this widget cannot be detached.
            get
            { return false; }
        }

        public bool HasAllDragMode
        {
            get
            { return false; }
        }
    }

}
