using PnPAL.Block;
using System.Collections.Generic;
using System.ComponentModel;

namespace PnPAL.Register
{
    /// <summary>
    /// A named value of a device. It keeps the last value read or written; Fetch reads it from the
    /// device and Commit writes it back, both set by the protocol that owns the register.
    /// </summary>
    public abstract class RegisterBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The raw value last read or written; null until the register is fetched.
        /// </summary>
        public int? cachedValue;

        public FetchHandler Fetch;

        public CommitHandler Commit;

        protected RegisterBase(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }

        /// <summary>
        /// The block of the register map that the register belongs to.
        /// </summary>
        public BlockBase Block { get; set; }

        /// <summary>
        /// The text that a stream protocol last answered for this register; values of other
        /// registers can be parsed from it.
        /// </summary>
        public string Stream { get; set; }

        public abstract int? Value { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public int? GetCachedValue()
        {
            return this.cachedValue;
        }

        /// <summary>
        /// Drops the cached value, so the next read of Value fetches it from the device.
        /// </summary>
        public void Invalidate()
        {
            this.cachedValue = null;
        }

        public IEnumerable<RegisterBase> AsEnumerable()
        {
            return new RegisterBase[] { this };
        }

        public static implicit operator int(RegisterBase reg)
        {
            return reg.Value.Value;
        }

        /// <summary>
        /// Reads the value as the bits of an IEEE float; an empty value gives NaN.
        /// </summary>
        public static explicit operator float(RegisterBase reg)
        {
            return DataConversionHub.HexToFloat(reg.Value);
        }

        public static explicit operator bool(RegisterBase reg)
        {
            return reg.Value.HexToBool();
        }

        /// <summary>
        /// Reads the value as text, one character per byte, the first in the high byte (two in a
        /// 16-bit register).
        /// </summary>
        public static explicit operator string(RegisterBase reg)
        {
            ModbusRegister modbus = reg as ModbusRegister;
            return DataConversionHub.HexToString(reg.Value, modbus != null && modbus.RegLength > 0 ? modbus.RegLength / 8 : 2);
        }
    }
}
