/*
 * Holds one alarm row: the measured quantity, the action, the minimum and maximum limits and the
 * enabled and triggered flags, and checks whether its limits are acceptable. Minimum and Maximum
 * raise PropertyChanged. Setting Parameter instead asks the shared Alarmes instance to re-apply
 * the limit column templates, so AlarmData has to be set before Parameter.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using DorroVik.Alarm;
using DorroVik.Controls;

namespace DorroVik.Alarm
{
    public class Alarm : INotifyPropertyChanged
    {
        private Grandeza _parameter;
        /// <summary>
        /// Boxed limit: IsValid expects a PowerFactor when Parameter.IsPF is true and a float
        /// otherwise.
        /// </summary>
        private object _minimum;
        private object _maximum;

        [Obfuscation(Feature = "renaming")]
        public bool IsSelected { get; set; }

        [Obfuscation(Feature = "renaming")]
        public int ID { get; set; }

        [Obfuscation(Feature = "renaming")]
        public Grandeza Parameter
        {
            get
            {
                return _parameter;
            }
            set
            {
                // Refreshes the grid templates rather than raising PropertyChanged; a null
                // AlarmData makes this setter throw.
                _parameter = value;

                AlarmData.UpdateMinMaxColumnTemplates();
            }
        }
        [Obfuscation(Feature = "renaming")]
        public Acao Action { get; set; }

        [Obfuscation(Feature = "renaming")]
        public object Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;

                OnPropertyChanged("Minimum");
            }
        }
        [Obfuscation(Feature = "renaming")]
        public object Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;

                OnPropertyChanged("Maximum");
            }
        }
        [Obfuscation(Feature = "renaming")]
        public bool IsEnabled { get; set; }

        [Obfuscation(Feature = "renaming")]
        public bool IsTriggered { get; set; }

        public Alarmes AlarmData{ get; set; }

        /// <summary>
        /// Float limits are unboxed as float?, so a null limit makes every comparison false. The
        /// order check then passes, and where a range exists the range check returns false.
        /// Example: with a range of 0..100, Minimum 10 and Maximum 50 gives true, while Minimum 50
        /// and Maximum 50 gives false.
        /// </summary>
        internal bool IsValid()
        {
            // IsPF is nullable, and null takes the float path.
            if (Parameter.IsPF == true)
            {
                if ((this.Minimum as PowerFactor).Value < 0.0f ||
                    (this.Maximum as PowerFactor).Value < 0.0f)
                {
                    return false;
                }

                return ((this.Minimum as PowerFactor).CompareTo(this.Maximum as PowerFactor) > 0);
            }
            else if ((float?)this.Minimum >= (float?)this.Maximum)
            {                
                return false;
            }
            else if (Parameter.MinValue != Parameter.MaxValue)
            {
                if (((float?)this.Minimum >= Parameter.MinValue) &&
                    ((float?)this.Maximum <= Parameter.MaxValue))
                {
                    return true;
                }

                return false;
            }
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
