/*
 * Builds Meter objects for a numeric equipment ID, attaches a matching protocol object, and
 * resolves capability files under the application folder. CreateMeter picks the equipment class
 * and protocol from the ID and the communication type, and for the generic family also from the
 * protocol kind. It returns null for an unknown ID. SetCapability fills the Capabilities map that
 * EquipmentBase later reads, using GetCapabilityAddress to choose the subfolder. The small
 * subclasses at the end give some devices their own type, and the Shark type unpacks its packed
 * date fields.
 */
using EquipmentCore;
using PnPAL.Physical;
using PnPAL.Physical.Layers;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.PVServer;
using System;
using System.IO;

namespace DorroVik.Core
{
    public abstract class Meter : EquipmentBase
    {
        // Caminho para onde os capabilities foram extraídos
        public const string EQUIP_FOLDER_NAME = "equip";

        /// <summary>
        /// Throws NullReferenceException if EquipmentData has not been set.
        /// </summary>
        public string EquipmentName => EquipmentData.PrettyName;
        public int EquipFamily { get; set; }

        public int Model { get; set; }
        public string SerialNo { get; set; }


        public object socketLogDownload { get; set; }
        public object socketLogRecording { get; set; }
        public object socketAlarms { get; set; }
        public object Descriptor { get; set; }
        public EquipmentData EquipmentData { get; set; }

        /// <summary>
        /// protocolArgs needs at least seven entries: index 0 a SwapMode, index 1 an
        /// AddressingMode, index 5 a serial number string and index 6 a boxed bool. Indices 2 to 4
        /// are read and discarded. Branch order matters, since the first matching test wins.
        /// equipAddress is parsed as an int in every branch except ModbusTCP, so a non-numeric
        /// address throws FormatException.
        /// </summary>
        public static Meter CreateMeter(int equipID, string equipAddress, string equipFirmware, Type commType, object[] protocolArgs, object[] networkArgs, Protocols protocolType)
        {
            Meter equip = null;
            // The as casts yield null for a missing or wrongly typed value, so the branches fall
            // back to default(SwapMode) or to a per-branch AddressingMode. Index 6 is unboxed
            // directly and throws if it is null or not a bool.
            SwapMode? swap_mode = protocolArgs[0] as SwapMode?;
            AddressingMode? addr_mode = protocolArgs[1] as AddressingMode?;
            _ = protocolArgs[2];
            _ = protocolArgs[3];
            _ = protocolArgs[4];
            string equip_sn = protocolArgs[5] as string;
            bool useXModFunctions = (bool)protocolArgs[6];

            if (equipID == EquipmentUtils.P300)
            {
                equip = new EquipP300();
                equip.Protocol = new ModbusP300(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.P600 || equipID == EquipmentUtils.PCAP485)
            {
                equip = new EquipP600();
                equip.Protocol = new ModbusP600(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.SMCM)
            {
                equip = new EquipSMCM();
                equip.Protocol = new ModbusSMCM(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (EquipBravazo.IsBravazoCompatible(equipID, equipFirmware))
            {
                equip = new EquipBravazo();
                // Bravazo defaults to MSW_LSB word order and 0-based addressing when none is given.
                equip.Protocol = new ModbusBravazo(swap_mode ?? SwapMode.Byte, addr_mode.GetValueOrDefault(), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.Shark200)
            {
                equip = new EquipShark200();
                equip.Protocol = new ModbusShark(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.SCA4_06 || equipID == EquipmentUtils.SCA4_12 || equipID == EquipmentUtils.STRA || equipID == EquipmentUtils.SMIN500 || equipID == EquipmentUtils.SMCD || equipID == EquipmentUtils.SCAP200 || equipID == EquipmentUtils.SMCPF)
            {
                equip = new EquipVELLENOLegacy();
                equip.Protocol = new ModbusCAP485(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.T500)
            {
                equip = new EquipVELLENOLegacy();
                // This branch ignores protocolArgs[1] and always uses short addressing.
                equip.Protocol = new ModbusT500(swap_mode.GetValueOrDefault(), AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.PM210)
            {
                equip = new EquipSchneiderPM210();
                // The Schneider, SEL, M150, T160 and M050 branches ignore both the swap and the
                // addressing arguments; T160p ignores only the swap argument.
                equip.Protocol = new ModbusSchneider(SwapMode.Word, AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.ION7650)
            {
                equip = new EquipSchneiderION7650();
                equip.Protocol = new ModbusSchneider(SwapMode.Word, AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.SEL751)
            {
                equip = new ModbusEquipment();
                equip.Protocol = new ModbusSEL(SwapMode.Word, AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.M150)
            {
                equip = new ModbusEquipment();
                equip.Protocol = new ModbusM150(SwapMode.Word, AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.T160)
            {
                equip = new ModbusEquipment();
                equip.Protocol = new ModbusT160(SwapMode.Word, AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.T160p)
            {
                equip = new ModbusEquipment();
                equip.Protocol = new ModbusT160plus(SwapMode.Word, addr_mode.GetValueOrDefault(AddressingMode.Long), int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.M050)
            {
                equip = new ModbusEquipment();
                equip.Protocol = new ModbusM050(SwapMode.Word, AddressingMode.Short, int.Parse(equipAddress), null, commType, networkArgs);
            }
            else if (equipID == EquipmentUtils.M500 || equipID == EquipmentUtils.M200 || equipID == EquipmentUtils.M100 || equipID == EquipmentUtils.P600_2 || equipID == EquipmentUtils.PQ600 || equipID == EquipmentUtils.T500_2 || equipID == EquipmentUtils.P700 || equipID == EquipmentUtils.P300_2 || equipID == EquipmentUtils.PQA700 || equipID == EquipmentUtils.PQ700 || equipID == EquipmentUtils.PQ300 || equipID == EquipmentUtils.MQ700 || equipID == EquipmentUtils.M300 || equipID == EquipmentUtils.L600 || equipID == EquipmentUtils.L300)
            {
                equip = new ModbusEquipment();

                // commType is matched by exact Type equality, so a subclass of
                // EthernetCommunication or PVCommunication takes the plain RTU path.
                if (commType == typeof(EthernetCommunication))
                {
                    // Over Ethernet, protocolType chooses RTU framing or TCP, and any other value
                    // throws NotImplementedException; protocolType is ignored for other
                    // communication types.
                    switch (protocolType)
                    {
                        case Protocols.ModbusRTU:
                            equip.Protocol = new ModbusRTU(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), useXModFunctions, int.Parse(equipAddress), null, commType, networkArgs);
                            break;
                        case Protocols.ModbusTCP:
                            // ModbusTCP receives the address as a string and also as the first
                            // element of a new argument array that wraps networkArgs.
                            equip.Protocol = new ModbusTCP(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), useXModFunctions, equipAddress, null, commType, new object[] { equipAddress, networkArgs });
                            break;
                        default:
                            throw new NotImplementedException();
                    }
                }
                else
                {
                    if (commType == typeof(PVCommunication))
                    {
                        // The serial number from protocolArgs[5] must parse as an int; a null
                        // string throws ArgumentNullException.
                        PVMeter pv = new PVMeter() { SerialNumber = int.Parse(equip_sn) };

                        equip.Protocol = new ModbusPV(pv, swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), int.Parse(equipAddress), null, commType, networkArgs);

                    }
                    else
                    {
                        equip.Protocol = new ModbusRTU(swap_mode.GetValueOrDefault(), addr_mode.GetValueOrDefault(AddressingMode.Long), useXModFunctions, int.Parse(equipAddress), null, commType, networkArgs);
                    }
                }
            }
            // Null when no branch matched, so callers must check before using the result.
            return equip;
        }

        /// <summary>
        /// Stores an absolute path built from the base directory, the equip folder, the capability
        /// subfolder and then path. For example, ModbusRegisters with "p300.xml" gives
        /// &lt;base&gt;/equip/modbus/p300.xml. Adding the same capability twice throws
        /// ArgumentException. An unmapped capability throws from GetCapabilityAddress before
        /// anything is added. A rooted path argument makes Path.Combine discard the earlier parts.
        /// </summary>
        public void SetCapability(DefEquipamentos.EquipmentCapability cap, string path)
        {
            string app_dir = @AppDomain.CurrentDomain.BaseDirectory;

            Capabilities.Add(cap, Path.Combine(app_dir, EQUIP_FOLDER_NAME, GetCapabilityAddress(cap), path));
        }

        /// <summary>
        /// Maps each capability to its subfolder name under the equip folder; a capability without
        /// a case throws NotImplementedException.
        /// </summary>
        public static string GetCapabilityAddress(DefEquipamentos.EquipmentCapability cap)
        {
            switch (cap)
            {
                case DefEquipamentos.EquipmentCapability.Datalog:
                    return "memory";
                case DefEquipamentos.EquipmentCapability.ModbusRegisters:
                    return "modbus";
                case DefEquipamentos.EquipmentCapability.Parameters:
                    return "param";
                case DefEquipamentos.EquipmentCapability.Relays:
                    return "acion";
                case DefEquipamentos.EquipmentCapability.Automation:
                    return "automation";
                case DefEquipamentos.EquipmentCapability.Online:
                    return "online";
                case DefEquipamentos.EquipmentCapability.Alarms:
                    return "alarm";
                case DefEquipamentos.EquipmentCapability.TimeOfUse:
                    return "timeofuse";
                case DefEquipamentos.EquipmentCapability.Events:
                    return "eventos";
                case DefEquipamentos.EquipmentCapability.SelfRead:
                    return "closure";
                case DefEquipamentos.EquipmentCapability.Resets:
                    return "zeramentos";
                case DefEquipamentos.EquipmentCapability.DigitalInputs:
                    return "inputs";
                case DefEquipamentos.EquipmentCapability.DatalogHeaders:
                    return "memsettings";
                case DefEquipamentos.EquipmentCapability.ModbusHeaders:
                    return "modbusheaders";
                case DefEquipamentos.EquipmentCapability.StaticTable:
                    return "statictable";
                case DefEquipamentos.EquipmentCapability.Upgrade:
                    return "upgrade";
                default:
                    throw new NotImplementedException("Failed to find implementation for equipment capability: " + cap.ToString());
            }
        }
    }
    /// <summary>
    /// EquipP600 and EquipSMCM derive from this class, so type tests for EquipP300 also match them.
    /// </summary>
    public class EquipP300 : ModbusEquipment
    {
    }
    public class EquipP600 : EquipP300
    {
    }
    public class EquipSchneiderPM210 : ModbusEquipment { }
    public class EquipSchneiderION7650 : ModbusEquipment { }
    public class EquipShark200 : ModbusEquipment
    {
        public static readonly int SharkStandardPassword = 5555;
        /// <summary>
        /// Each argument packs two fields into its high and low bytes. YearMonth holds the year
        /// offset from 2000 in bits 8-14 and the month in bits 0-3. DayHour holds the day in bits
        /// 8-12 and the hour in bits 0-4. MinuteSecond holds the minute in bits 8-13 and the second
        /// in bits 0-5. For example, DayHour 0x0A0E gives day 10 and hour 14, and MinuteSecond
        /// 0x1E2D gives minute 30 and second 45. A field out of range, such as month 0, makes the
        /// DateTime constructor throw ArgumentOutOfRangeException.
        /// </summary>
        public static DateTime ConvertDateTime(int YearMonth, int DayHour, int MinuteSecond)
        {
            return new DateTime(2000 + ((YearMonth & 0x7F00) >> 8), YearMonth & 0x000f, (((DayHour & 0x1f00) >> 8)), DayHour & 0x1f, (((MinuteSecond & 0x00003f00) >> 8)), MinuteSecond & 0x0000003f);
        }
    }
}
