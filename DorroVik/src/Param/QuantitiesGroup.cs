/*
 * Models groups of checkable quantities. QuantitiesGroup holds a display name, a list of
 * QuantityItem and an icon chosen either from the measured quantity and phase or from the unit and
 * criterion. Each QuantityItem binds its State two-way to either a register value or a header
 * flag. Every actual change of State raises StateChanged with the old value, the new value and the
 * item's Header, which lets listeners react to checks coming from the UI or from the source.
 */
using Fluent;
using DorroVik;
using PnPAL.Register;
using DorroVik.DataView.Charts;
using DorroVik.Log;
using DorroVik.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

using System.Windows.Media;

namespace DorroVik.Param
{
    using Header = DorroVik.Log.Header;

    /// <summary>
    /// Signature of QuantityItem.StateChanged.
    /// </summary>
    public delegate void StateChangedHandler(object sender, StateChangedEventArgs e);


    [Obfuscation(Feature = "renaming")] //excluding properties to prevent binding exception with the string name
    public class QuantitiesGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the name-and-unit constructor and the unit constructor that chains to it.
        /// Groups built by the other constructors keep the enum's default value.
        /// </summary>
        public tagquantityunits Unit { get; private set; }

        [Obfuscation(Feature = "renaming")] //excluding properties to prevent binding exception with the string name
        public string Name { get; set; }

        [Obfuscation(Feature = "renaming")]
        public List<QuantityItem> Quantities { get; set; }
        [Obfuscation(Feature = "renaming")]
        public System.Windows.Media.ImageSource ImgSource { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler first so that a subscriber removed between the null check and the
        /// call cannot cause a call on null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Catch-all group with the localized UNITS_Grandezas name. Its icon comes from ID_QU_NONE
        /// and Criterion.None, which have no case of their own in the unit switch.
        /// </summary>
        public QuantitiesGroup(List<QuantityItem> qts)
        {
            this.Name = Utils.StringLocalizavel("UNITS_Grandezas");
            ImgSource = GetHeaderIcon(tagquantityunits.ID_QU_NONE, Criterion.None);
            Quantities = qts;
        }

        /// <summary>
        /// Both the name and the icon come from the measured quantity and phase rather than from a
        /// unit.
        /// </summary>
        public QuantitiesGroup(tagquantitymeasured meas, tagphase pha, List<QuantityItem> qts)
        {
            Name = ChartView.GetHeaderUnit(meas, pha);
            ImgSource = GetHeaderIcon(meas, pha);
            Quantities = qts;
        }

        /// <summary>
        /// Voltage and current pick a phase-specific waveform icon for phases AN, BN and CN; for
        /// example, current with BN gives 32_Ib.png. Any other phase or measured quantity gets the
        /// 16_MemoriaMassa image.
        /// </summary>
        ImageSource GetHeaderIcon(tagquantitymeasured meas, tagphase pha)
        {
            string uri;

            if (meas == tagquantitymeasured.ID_QM_VOLTAGE)
            {
                switch (pha)
                {
                    case tagphase.ID_PHASE_AN:
                        uri = @"pack://application:,,,/DorroVik;component/img/WaveForm/32_Van.png";
                        break;
                    case tagphase.ID_PHASE_BN:
                        uri = @"pack://application:,,,/DorroVik;component/img/WaveForm/32_Vbn.png";
                        break;
                    case tagphase.ID_PHASE_CN:
                        uri = @"pack://application:,,,/DorroVik;component/img/WaveForm/32_Vcn.png";
                        break;
                    default:
                        uri = @"pack://application:,,,/DorroVik;component/img/Dados/16_MemoriaMassa.png";
                        break;
                }
            }
            else if (meas == tagquantitymeasured.ID_QM_CURRENT)
            {
                switch (pha)
                {
                    case tagphase.ID_PHASE_AN:
                        uri = @"pack://application:,,,/DorroVik;component/img/WaveForm/32_Ia.png";
                        break;
                    case tagphase.ID_PHASE_BN:
                        uri = @"pack://application:,,,/DorroVik;component/img/WaveForm/32_Ib.png";
                        break;
                    case tagphase.ID_PHASE_CN:
                        uri = @"pack://application:,,,/DorroVik;component/img/WaveForm/32_Ic.png";
                        break;
                    default:
                        uri = @"pack://application:,,,/DorroVik;component/img/Dados/16_MemoriaMassa.png";
                        break;
                }
            }
            else
                uri = @"pack://application:,,,/DorroVik;component/img/Dados/16_MemoriaMassa.png";

            // The URI must name a resource compiled into the DorroVik assembly, or creating
            // the bitmap throws.
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(uri));
        }

        /// <summary>
        /// A null or empty name is replaced by the localized UNITS_Outros text before the icon is
        /// chosen.
        /// </summary>
        public QuantitiesGroup(string name, List<QuantityItem> qts, tagquantityunits unit, Criterion crit)
        {
            Name = name;
            Unit = unit;
            if (string.IsNullOrEmpty(Name))
                Name = Utils.StringLocalizavel("UNITS_Outros");

            ImgSource = GetHeaderIcon(unit, crit);
            Quantities = qts;
        }

        /// <summary>
        /// Takes its name from ChartView.GetHeaderUnit, so a header that comes back empty also ends
        /// up labelled UNITS_Outros by the constructor it chains to.
        /// </summary>
        public QuantitiesGroup(tagquantityunits unit, List<QuantityItem> qts, Criterion crit)
            : this(ChartView.GetHeaderUnit(unit, crit), qts, unit, crit)
        {
        }

        /// <summary>
        /// For VA, W and var, the criterion chooses the icon: Demand gets the letter icons, and any
        /// other criterion gets the power icons. For example, ID_QU_WATTS with Criterion.Demand
        /// gives 32_LetraPd.png, and with Criterion.None gives 32_PotAtiva.png. Units without a
        /// case fall to 16_MemoriaMassa.
        /// </summary>
        ImageSource GetHeaderIcon(tagquantityunits unit, Criterion crit)
        {
            string uri;

            switch (unit)
            {
                case tagquantityunits.ID_QU_VOLTS:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraVU.png";
                    break;
                case tagquantityunits.ID_QU_AMPS:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_Corrente.png";
                    break;
                case tagquantityunits.ID_QU_VA:
                    uri = crit != Criterion.Demand ? @"pack://application:,,,/DorroVik;component/img/Instantanea/32_PotAparente.png" :
                                                    @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraSd.png";
                    break;
                case tagquantityunits.ID_QU_WATTS:
                    uri = crit != Criterion.Demand ? @"pack://application:,,,/DorroVik;component/img/Instantanea/32_PotAtiva.png" :
                                                    @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraPd.png";
                    break;
                case tagquantityunits.ID_QU_VARS:
                    uri = crit != Criterion.Demand ? @"pack://application:,,,/DorroVik;component/img/Instantanea/32_PotReativa.png" :
                                                    @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraQd.png";
                    break;
                case tagquantityunits.ID_QU_HERTZ:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraF.png";
                    break;
                case tagquantityunits.ID_QU_VARHOURS:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraQh.png";
                    break;
                case tagquantityunits.ID_QU_WATTHOURS:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraPh.png";
                    break;
                case tagquantityunits.ID_QU_VAHOURS:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_LetraSh.png";
                    break;
                case tagquantityunits.ID_QU_PERCENT:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_Porcento.png";
                    break;
                case tagquantityunits.ID_QU_CELCIUS:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_temperature.png";
                    break;
                case tagquantityunits.ID_QU_PERUNIT:
                    uri = @"pack://application:,,,/DorroVik;component/img/Instantanea/32_pu.png";
                    break;
                default:
                    uri = @"pack://application:,,,/DorroVik;component/img/Dados/16_MemoriaMassa.png";
                    break;
            }


            // A new BitmapImage is created on each call; nothing is cached between groups.
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(uri));
        }

    }


    [Obfuscation(Feature = "renaming")] //excluding properties to prevent binding exception with the string name
    public class StateChangedEventArgs
    {
        /// <summary>
        /// Carries the State values before and after the change, plus the item's Header. Header is
        /// null for items built from a register unless it was assigned afterwards.
        /// </summary>
        public bool OldState { get; private set; }
        public bool NewState { get; private set; }
        public Header Header { get; private set; }

        public StateChangedEventArgs(bool oldState, bool newState, Header hdr)
        {
            Header = hdr;
            OldState = oldState;
            NewState = newState;
        }
    }

    public class QuantityItem : DependencyObject, INotifyPropertyChanged
    {
        private string _name;
        [Obfuscation(Feature = "renaming")]
        public string Name
        {
            get { return _name; }
            // Raises PropertyChanged on every assignment, even when the value is the same.
            set
            {
                _name = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }
        /// <summary>
        /// Defaults to false. WPF calls StateChangedCallback only when the effective value really
        /// changes, so assigning the same value again raises no StateChanged.
        /// </summary>
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(bool), typeof(QuantityItem), new PropertyMetadata(false, StateChangedCallback));
        [Obfuscation(Feature = "renaming")]
        public event StateChangedHandler StateChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The register constructor sets Register and the header constructor sets Header. Each
        /// leaves the other null unless it is assigned later.
        /// </summary>
        public RegisterBase Register { get; set; }
        public Header Header { get; set; }
        /// <summary>
        /// Kept so callers can call UpdateSource. Both bindings use the Explicit trigger, so a new
        /// State reaches its source only through that call.
        /// </summary>
        public BindingExpressionBase BindingExpression { get; private set; }

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// The property is registered on QuantityItem, so o is always a QuantityItem or a subclass
        /// of it.
        /// </summary>
        static void StateChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as QuantityItem).RaiseEvent((bool)e.OldValue, (bool)e.NewValue);
        }

        void RaiseEvent(bool old, bool value)
        {
            // The event is raised with this item's Header even for register-based items, where
            // Header may be null.
            if (StateChanged != null)
                StateChanged(this, new StateChangedEventArgs(old, value, this.Header));
        }

        public QuantityItem(RegisterBase reg, string desc)
        {
            this.Register = reg;
            Name = desc;
            // Binds State to the register's Utils.ValuePath. Register values flow into State at
            // once, converted by IntToBoolConverter, while writing back waits for an explicit
            // UpdateSource.
            BindingExpression = BindingOperations.SetBinding(this, QuantityItem.StateProperty, new Binding()
            {
                Source = reg,
                Path = new PropertyPath(Utils.ValuePath),
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Converter = new IntToBoolConverter(),
                Mode = BindingMode.TwoWay
            }
        );
        }
        public QuantityItem(Header hdr, string desc)
        {
            this.Header = hdr;
            Name = desc;
            // Same binding scheme, but against the header's IsVisibleBind. There is no converter,
            // so that flag's value is used as the bool directly.
            BindingExpression = BindingOperations.SetBinding(this, QuantityItem.StateProperty, new Binding()
            {
                Source = hdr,
                Path = new PropertyPath("IsVisibleBind"),
                UpdateSourceTrigger = UpdateSourceTrigger.Explicit,
                Mode = BindingMode.TwoWay
            });
        }
    }
}
