using System;
using System.Globalization;

namespace PnPAL.Register
{
    /// <summary>
    /// Register of a device that answers its command line with text: the value is parsed from the
    /// reply ("key=value" or "key: value" on a line of its own) instead of being read as a word.
    /// </summary>
    public class OptisenseRegister : RegisterBase, IOptisenseRegister
    {
        public OptisenseRegister(string key) : base(key)
        {
        }

        public string ReadCommand { get; set; }

        public string WriteCommand { get; set; }

        public override int? Value
        {
            get
            {
                return this.cachedValue;
            }
            set
            {
                if (value != this.cachedValue)
                {
                    this.cachedValue = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// Keeps the reply and takes this register's value from it: an integer as it is, a decimal
        /// number as the bits of a float. The value stays empty when the reply does not name the
        /// register.
        /// </summary>
        public void LoadStream(string stream)
        {
            this.Stream = stream;
            if (stream == null)
            {
                return;
            }

            foreach (var line in stream.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOfAny(new[] { '=', ':' });
                if (separator <= 0 || line.Substring(0, separator).Trim() != this.Key)
                {
                    continue;
                }

                string text = line.Substring(separator + 1).Trim();
                int integer;
                float number;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                {
                    this.Value = integer;
                }
                else if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    this.Value = DataConversionHub.FloatToHex(number);
                }

                return;
            }
        }
    }
}
