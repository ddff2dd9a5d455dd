/*
 * Shows a phasor as magnitude, unit and angle taken from a PhasorRepresentation. It has no
 * register encoding, so both hex properties return null.
 */
using System.Xml.Serialization;
using PnPAL;

namespace DorroVik.Instantanea
{
    public class PhasorValue : Grandeza
    {
        /// <summary>
        /// Both start at 0, so before the first update the text reads 0.000 and 0.0° rather than
        /// ---.
        /// </summary>
        private double _amp;
        private double _phase;

        public override void UpdateValue( object value )
        {
            // A value of any other type makes val null, and the next line then throws
            // NullReferenceException.
            var val = value as Phasors.PhasorRepresentation;

            _amp = val.Magnitude;
            _phase = val.Angle;
            OnPropertyChanged("ValueAsString");
        }

        protected override Grandeza DoSpecificClone()
        {
            return new PhasorValue();
        }

        public override string LocalizedName
        {
            get
            {
                // Returns _name as stored, with no localization lookup.
                return _name;
            }
        }

        public override string ValueAsString
        {
            get
            {
                if( !double.IsNaN(_amp) && !double.IsNaN(_phase) && !double.IsInfinity(_amp) && !double.IsInfinity(_phase) )
                {
                    return $"{_amp:F3} {Unit} ‚ {_phase:F1}°";
                }

                return "---";
            }
        }

        public override object ValueAsObject
        {
            get
            {
                // Gives the formatted text, not the numbers.
                return ValueAsString;
            }
        }

        public override int? ValueAsHex
        {
            get { return default(int?); }
        }

        public override int? DefaultValueAsHex
        {
            get { return default(int?); }
        }
    }
}
