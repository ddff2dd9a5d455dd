/*
 * Declares thin equipment subclasses that CreateMeter instantiates. Their only behavior is a
 * register post-pass for T500-family legacy devices and a Bravazo ID and firmware test, which
 * CreateMeter checks before its generic Modbus branch.
 */
using EquipmentCore;
using PnPAL;
using PnPAL.Physical;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.Register;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DorroVik.Core
{
    /// <summary>
    /// Deriving from EquipP300 means type tests for EquipP300 also match this class.
    /// </summary>
    public class EquipSMCM : EquipP300
    {
    }
    public class VirtualMeter : Meter
    {

    }
    public class EquipOptisense : Meter
    {
    }
    public class EquipVELLENOLegacy : ModbusEquipment
    {
        public override void CreateRegisterDictionary()
        {
            base.CreateRegisterDictionary();

            if (EquipFamily == EquipmentUtils.T500)
            {
                Registers["u16FloatAck"].Invalidate();

                // An acknowledgement value of 0xFF00 is reset to zero; any other value is left as
                // read.
                if (Registers["u16FloatAck"].Value == 0xFF00)
                {
                    Registers["u16FloatAck"].Value = 0;
                }

                // Every holding register's address is halved with integer division, so 100 and 101
                // both become 50. Every entry must be a ModbusRegister, or the cast inside the
                // filter throws InvalidCastException.
                foreach (ModbusRegister reg in Registers.Values.Cast<RegisterBase>().Where(x => ((ModbusRegister)x).RegType == ModbusRegisterType.Holding))
                {
                    reg.IntAddr /= 2;
                }
            }
        }
    }
    public class EquipBravazo : ModbusEquipment
    {
        public const int BravazoE13 = 10000;
        public const int M500 = 273;

        public static bool IsBravazoCompatible(int ID, string Firmware)
        {
            // Firmware must be non-null; ID 273 counts as Bravazo only when its firmware string ends
            // in "z", otherwise it falls through to the generic Modbus branch in CreateMeter.
            return ID == BravazoE13 || (Firmware.EndsWith("z") && ID == M500);
        }
    }
    public class ModbusEquipment : Meter
    {
    }
}
