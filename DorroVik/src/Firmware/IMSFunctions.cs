using DorroVik.Core;
using PnPAL;
using System.Collections.Generic;

namespace DorroVik.Firmware
{
    /// <summary>
    /// The hardware inputs of the meters: a register with their number, one that selects an input
    /// by its index, and the selected input's registers. A meter whose map has no such registers
    /// has no inputs to keep.
    /// </summary>
    public class IMSFunctions : IHwFunctions
    {
        private const string HW_INPUT_COUNT = "HwInputCount";
        private const string HW_INPUT_INDEX = "HwInputIndex";
        private const string HW_INPUT_TYPE = "HwInputType";
        private const string HW_INPUT_MAX = "HwInputMax";
        private const string HW_INPUT_MIN = "HwInputMin";
        private const string HW_INPUT_ERROR = "HwInputError";
        private const string HW_INPUT_ADJUSTED = "HwInputAdjusted";
        private const string HW_INPUT_GAIN = "HwInputGain";

        public Meter Equipment { get; private set; }

        public IMSFunctions(Meter equip)
        {
            Equipment = equip;
        }

        public List<HWInput> GetHwInputs()
        {
            var inputs = new List<HWInput>();
            if (!Equipment.Registers.ContainsKey(HW_INPUT_COUNT))
                return inputs;

            Equipment.Registers[HW_INPUT_COUNT].Invalidate();
            int count = DataConversionHub.HexToInt(Equipment.Registers[HW_INPUT_COUNT].Value);
            for (int i = 0; i < count; i++)
            {
                Equipment.Registers[HW_INPUT_INDEX].Value = i;
                inputs.Add(new HWInput()
                {
                    Idx = i,
                    Type = (FunctionType)Read(HW_INPUT_TYPE),
                    MaxValue = DataConversionHub.HexToFloat(Read(HW_INPUT_MAX)),
                    MinValue = DataConversionHub.HexToFloat(Read(HW_INPUT_MIN)),
                    Error = DataConversionHub.HexToFloat(Read(HW_INPUT_ERROR)),
                    Adjusted = DataConversionHub.HexToFloat(Read(HW_INPUT_ADJUSTED)),
                    GainIndex = Read(HW_INPUT_GAIN)
                });
            }
            return inputs;
        }

        public void SetHwInputs(List<HWInput> inputs)
        {
            if (!Equipment.Registers.ContainsKey(HW_INPUT_COUNT))
                return;

            foreach (HWInput input in inputs)
            {
                Equipment.Registers[HW_INPUT_INDEX].Value = input.Idx;
                Equipment.Registers[HW_INPUT_TYPE].Value = (int)input.Type;
                Equipment.Registers[HW_INPUT_MAX].Value = input.MaxValue.GetValueOrDefault().FloatToHex();
                Equipment.Registers[HW_INPUT_MIN].Value = input.MinValue.GetValueOrDefault().FloatToHex();
                Equipment.Registers[HW_INPUT_ERROR].Value = input.Error.GetValueOrDefault().FloatToHex();
                Equipment.Registers[HW_INPUT_ADJUSTED].Value = input.Adjusted.GetValueOrDefault().FloatToHex();
                Equipment.Registers[HW_INPUT_GAIN].Value = input.GainIndex.GetValueOrDefault();
            }
        }

        private int Read(string register)
        {
            Equipment.Registers[register].Invalidate();
            return DataConversionHub.HexToInt(Equipment.Registers[register].Value);
        }
    }
}
