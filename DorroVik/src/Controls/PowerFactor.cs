/*
 * Models a power factor as a magnitude clamped to 0..1 plus a PFType characteristic (r, i or c).
 * The two setters keep these consistent: a magnitude of 1 means r, and r means 1. CompareTo ranks
 * instances on the single scale built by comparisonValue.
 */
using System;

namespace DorroVik.Controls
{
    public class PowerFactor : IComparable
    {
        public static readonly PowerFactor PureResistive = new PowerFactor { Value = 1, Characteristic = PFType.r };

        private float _value;
        private PFType _characteristic;

        public PowerFactor()
        {
            _value = 1.0f;
            _characteristic = PFType.r;
        }

        /// <summary>
        /// Value is set before Characteristic. For (0.8, c), the first step turns r into i and c
        /// then keeps 0.8. For (1.0, c), the first step forces r, and leaving r then resets the
        /// magnitude to 0.
        /// </summary>
        public PowerFactor(float Value, PFType type) : this()
        {
            this.Value = Value;
            this.Characteristic = type;
        }

        public PowerFactor(PowerFactor pf) : this(pf.Value, pf.Characteristic) { }

        /// <summary>
        /// Inductive maps to its magnitude (0..1), resistive to 1, and capacitive to 2 minus its
        /// magnitude, so 0.9 c gives 1.1.
        /// </summary>
        private float comparisonValue
        {
            get
            {
                switch (_characteristic)
                {
                    case PFType.c:
                        return 2.0f - _value;
                    case PFType.i:
                        return _value;
                    case PFType.r:
                        return 1.0f;
                    default:
                        return 1.0f;
                }
            }
        }
        public float Value
        {
            get { return _value; }
            set
            {
                // Negative input becomes 0 and anything from 1 up becomes 1. NaN fails both tests
                // and is stored as is.
                _value = value < 0.0f ? 0.0f : value >= 1.0f ? 1.0f : value;
                if (_value == 1.0f)
                    _characteristic = PFType.r;
                else if (_characteristic == PFType.r)
                    _characteristic = PFType.i;
            }
        }
        public PFType Characteristic
        {
            get { return _characteristic; }
            set
            {
                if (_characteristic != value && _characteristic == PFType.r)
                    _value = 0.0f;
                _characteristic = value;
                if (_characteristic == PFType.r)
                    _value = 1.0f;
            }
        }

        /// <summary>
        /// A larger key returns -1, so sorting puts larger keys first. obj must be a PowerFactor.
        /// </summary>
        public int CompareTo(object obj)
        {
            PowerFactor other = obj as PowerFactor;
            if (comparisonValue < other.comparisonValue)
                return 1;
            if (comparisonValue > other.comparisonValue)
                return -1;
            return 0;
        }
    }
}
