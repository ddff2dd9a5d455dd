/*
 * Modbus register whose Value views a cached 16-bit word through RegBytePos: whole word, high
 * byte, low byte, swapped bytes, single bit or bit range. A read fetches only when nothing is
 * cached. A write merges the new value into the word, fetching the word first for partial
 * positions so that the other bits come from the device. It then raises a change notification,
 * which commits unless the type is Discrete or Input.
 */
using PnPAL.Protocol;
using System;
using System.Linq;

namespace PnPAL.Register
{
    public class ModbusRegister : RegisterBase
    {
        public ModbusRegister(string key) : base(key)
        {
        }

        /// <summary>
        /// Endereco float
        /// </summary>
        public int FloatAddr { get; set; }

        /// <summary>
        /// Endereco inteiro
        /// </summary>
        public int IntAddr { get; set; }

        /// <summary>
        /// Tipo do registrador
        /// </summary>
        public ModbusRegisterType RegType { get; set; }

        /// <summary>
        /// Tamanho do registrador
        /// </summary>
        public int RegLength { get; set; }

        /// <summary>
        /// Posicao dos bytes do registrador
        /// </summary>
        public ModbusRegBytePosition RegBytePos { get; set; }

        /// <summary>
        /// Indice bit a bit do valor lido
        /// </summary>
        public string RegBitIndex { get; set; }

        /// <summary>
        /// Intervalo de bits do valor lido
        /// </summary>
        public string RegBitRange { get; set; }

        public override int? Value
        {
            get
            {
                if (this.cachedValue == null)
                    Fetch.Invoke(AsEnumerable());

                switch (this.RegBytePos)
                {
                    case ModbusRegBytePosition.MSB:
                        // For a cached word of 0x1234, MSB gives 0x12 and LSB gives 0x34.
                        return (this.cachedValue & 0xFF00) >> 8;

                    case ModbusRegBytePosition.LSB:
                        return (this.cachedValue & 0x00FF);

                    case ModbusRegBytePosition.RevertBytes:
                        return DataConversionHub.SwapBytes(this.cachedValue);

                    case ModbusRegBytePosition.BIT:
                        // RegBitIndex is parsed on every read; word 0x0008 with index 3 gives 1.
                        int bitIndex = int.Parse(RegBitIndex);
                        return (this.cachedValue & (1 << bitIndex)) == 0 ? 0 : 1;

                    case ModbusRegBytePosition.BitRange:
                        // RegBitRange has the form "msb:lsb"; with "7:4" and word 0x00A5 the mask
                        // is 0xF0 and the result is 0xA.
                        int msb = int.Parse(this.RegBitRange.Split(':')[0]);
                        int lsb = int.Parse(this.RegBitRange.Split(':')[1]);

                        int bitRange = 0;

                        for (int i = lsb; i <= msb; i++)
                            bitRange += 1 << i;

                        return ((this.cachedValue & bitRange) >> lsb);

                    default:
                        return this.cachedValue;
                }
            }
            set
            {
                #region Verifica se houve alteracao no registrador
                if (this.RegBytePos == ModbusRegBytePosition.BIT)
                {
                    int bitIndex = int.Parse(RegBitIndex);
                    // After the shift, the value is compared at the bit's position rather than as
                    // 0 or 1.
                    value = value << bitIndex; // value deve ser 0 ou 1
                }

                // MSB, LSB and BitRange always proceed, because their partial value cannot be
                // compared with the whole word; other positions stop here when the value equals
                // the cached word.
                if (value != this.cachedValue || this.RegBytePos == ModbusRegBytePosition.MSB || this.RegBytePos == ModbusRegBytePosition.LSB || this.RegBytePos == ModbusRegBytePosition.BitRange)
                {
                    switch (this.RegBytePos)
                    {
                        case ModbusRegBytePosition.MSB:
                            // For cached 0x1234, writing 0xAB to MSB gives 0xAB34.
                            this.Fetch(this.AsEnumerable());
                            this.cachedValue = (this.cachedValue & 0x00FF) | ((value << 8) & 0xFF00);
                            break;
                        case ModbusRegBytePosition.LSB:
                            this.Fetch(this.AsEnumerable());
                            this.cachedValue = (this.cachedValue & 0xFF00) | (value & 0x00FF);
                            break;

                        case ModbusRegBytePosition.RevertBytes:
                            this.Fetch(this.AsEnumerable());
                            this.cachedValue = DataConversionHub.SwapBytes(value);
                            break;
                        case ModbusRegBytePosition.BIT:
                            int bitIndex = int.Parse(RegBitIndex);
                            int bit = 1 << bitIndex;
                            // If the bit is already in the requested state (index 3, value 1
                            // shifted to 8, cached word 0x0008), the setter returns with no
                            // notification and no commit.
                            if ((this.cachedValue & bit) != value)
                            {
                                this.Fetch(this.AsEnumerable());
                                if (((int?)value) != 0)
                                {
                                    this.cachedValue = this.cachedValue | (bit);
                                }
                                else
                                {
                                    // XOR with 0xFFFF builds a clear mask; for index 3 it is
                                    // 0xFFF7, which also drops any bits above 16.
                                    this.cachedValue = this.cachedValue & (0xFFFF ^ bit);
                                }
                            }
                            else
                                return;
                            break;
                        case ModbusRegBytePosition.BitRange:
                            this.Fetch(this.AsEnumerable());
                            int bitMsb = int.Parse(RegBitRange.Split(':')[0]);
                            int bitLsb = int.Parse(RegBitRange.Split(':')[1]);

                            int reg = 0;

                            for (int i = bitLsb; i <= bitMsb; i++)
                                reg += 1 << i;

                            // For "7:4", reg is 0xF0 and reset is 0xFF0F; writing 3 into 0x00A5
                            // gives 0x05 | 0x30 = 0x35.
                            int reset = reg ^ 0xFFFF;

                            // value is masked to the range, so bits wider than the range are
                            // dropped.
                            this.cachedValue = (this.cachedValue & reset) | ((value << bitLsb) & reg);
                            break;
                        default:
                            // Whole-word positions replace the cached word directly.
                            this.cachedValue = value;
                            break;
                    }

                    //Se for registrador de Input ou de Leitura, não fazer commit pois o commit é para escrita
                    OnPropertyChanged("Value");
                }
                #endregion
            }
        }

        /// <summary>
        /// Any call to OnPropertyChanged on this register, not only from the Value setter, raises
        /// the base notification first and then calls Commit for writable types.
        /// </summary>
        protected override void OnPropertyChanged(string name)
        {
            base.OnPropertyChanged(name);

            if (this.RegType != ModbusRegisterType.Discrete && this.RegType != ModbusRegisterType.Input)
                Commit(this);
        }
    }
}
