/*
 * Estimates how long a device's memory lasts for the chosen data blocks. Each record costs
 * FixedSize plus the size of every active block. AvailableMemory divided by that cost gives
 * RegisterAutonomy, and the log interval turns the record count into hours or days.
 * CalculateAutonomy runs when LogInterval is set and whenever a block's Value changes, and its
 * results reach bindings through property-change notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Param
{
    /// <summary>
    /// Interação lógica para MemoryAutonomy.xaml
    /// </summary>
    public partial class ParamAutonomyView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Observable flag, so toggling a block can trigger a recalculation; the constructor sets
        /// the field directly and raises no event.
        /// </summary>
        public class SmartBool : INotifyPropertyChanged
        {
            private bool _value;

            [System.Reflection.Obfuscation(Feature = "renaming")]
            public bool Value
            {
                get => _value;
                set
                {
                    _value = value;
                    // Raised on every set, even when the value is unchanged.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public SmartBool(bool value)
            {
                _value = value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Keyed by block name; every key in ActiveBlocks must also exist in SizeBlocks, because
        /// CalculateAutonomy indexes it directly.
        /// </summary>
        public Dictionary<string, SmartBool> ActiveBlocks { get; set; }
        public Dictionary<string, int> SizeBlocks { get; set; }
        public int FixedSize { get; set; }

        private PnPAL.Register.RegisterBase _availableMemoryReg { get; set; }

        private int _availableMemory;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public int AvailableMemory
        {
            get => _availableMemory;
            set
            {
                _availableMemory = value;
                OnPropertyChanged("AvailableMemory");

                // AvailableMemoryInKB is derived from this value, so its change is announced here
                // too.
                OnPropertyChanged("AvailableMemoryInKB");
            }
        }

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public double AvailableMemoryInKB => AvailableMemory / 1000;

        private string _autonomyUnit = string.Empty;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public string AutonomyUnit
        {
            get => _autonomyUnit;
            set
            {
                _autonomyUnit = value;
                OnPropertyChanged("AutonomyUnit");
            }
        }

        private int _registerAutonomy;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public int RegisterAutonomy
        {
            get => _registerAutonomy;
            set
            {
                _registerAutonomy = value;
                OnPropertyChanged("RegisterAutonomy");
            }
        }

        /// <summary>
        /// NaN until the first calculation.
        /// </summary>
        private double _timeAutonomy = double.NaN;

        [System.Reflection.Obfuscation(Feature = "renaming")]
        public double TimeAutonomy
        {
            get => _timeAutonomy;
            set
            {
                _timeAutonomy = value;
                OnPropertyChanged("TimeAutonomy");
            }
        }

        private int _logInterval;

        /// <summary>
        /// CalculateAutonomy treats this as milliseconds; setting it recalculates but raises no
        /// change notification of its own.
        /// </summary>
        public int LogInterval
        {
            get => _logInterval;
            set
            {
                _logInterval = value;
                CalculateAutonomy();
            }
        }

        private void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        public ParamAutonomyView()
        {
            InitializeComponent();
        }

        public ParamAutonomyView(int availableMemory, Dictionary<string, SmartBool> activeBlocks, Dictionary<string, int> sizeBlocks, int fixedSizeByReg, int logInterval)
        {
            // The dictionaries must be assigned before LogInterval, because its setter already
            // calls CalculateAutonomy.
            ActiveBlocks = activeBlocks;
            SizeBlocks = sizeBlocks;

            AvailableMemory = availableMemory;
            FixedSize = fixedSizeByReg;
            LogInterval = logInterval;

            foreach (var block in ActiveBlocks)
            {
                // Every later toggle of a block reruns the calculation.
                block.Value.PropertyChanged += (src, ev) =>
                {
                    CalculateAutonomy();
                };
            }

            CalculateAutonomy();

            InitializeComponent();
        }

        public void CalculateAutonomy()
        {
            // For example, FixedSize 8 with active blocks of 4 and 12 bytes gives 24 bytes per
            // record.
            int registerBytes = FixedSize;

            foreach (var block in ActiveBlocks)
            {
                if (block.Value.Value)
                    registerBytes += SizeBlocks[block.Key];
            }

            // Integer division drops partial records: 10000 bytes / 24 = 416.
            RegisterAutonomy = AvailableMemory / registerBytes;

            // Records times the interval in hours: 416 records at 60000 ms is 416 × 1/60 ≈ 6.93
            // hours.
            TimeAutonomy = RegisterAutonomy * (LogInterval / 1000.0 / 60 / 60);

            // From 24 hours up, the value is shown in days, so 48 hours becomes 2.
            if (TimeAutonomy >= 24)
            {
                TimeAutonomy /= 24;
                AutonomyUnit = Utils.StringLocalizavel("UNIDADE_Dias");
            }
            else
            {
                AutonomyUnit = Utils.StringLocalizavel("UNIDADE_Horas");
            }
        }
    }
}
