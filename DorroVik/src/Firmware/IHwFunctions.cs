using DorroVik.Core;
using System.Collections.Generic;

namespace DorroVik.Firmware
{
    /// <summary>
    /// Reads and writes the calibration of a meter's hardware inputs, which a firmware upgrade
    /// backs up and restores.
    /// </summary>
    public interface IHwFunctions
    {
        List<HWInput> GetHwInputs();

        void SetHwInputs(List<HWInput> inputs);
    }
}
