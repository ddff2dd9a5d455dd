/*
 * Protocol driver for a family of Modbus RTU devices that identifies the attached model from its
 * slave-ID reply and then reads its serial number. The constructor and IdentifyEquipment both set
 * a setup time of 50 on the physical layer. CreateRPCHandler binds an RPCBravazo handler's send
 * events to the inherited send methods, so RunFunction calls reach the line through this object.
 * IdentifyEquipment picks model data, swap mode and addressing from byte 5 of the reply, stores
 * them on the instance, and reads a serial-number register, creating that register if the loaded
 * dictionary lacks it.
 */
using EquipmentCore;
using System;
using System.Collections.Generic;
using System.Linq;


using PnPAL.Register;
using PnPAL.RPC;
using PnPAL.Physical.Layers;

namespace PnPAL.Protocol.Modbus
{
    public class ModbusBravazo : ModbusRTU
    {
        public ModbusBravazo(SwapMode sm, AddressingMode am, object address, string xmlPath, Type type, params object[] args) : base(sm, am, address, xmlPath, type, args)
        {
            PhysicalLayer.SetupTime = new Int32?(50);
        }

        protected override RPCBase CreateRPCHandler()
        {
            var handler = new RPCBravazo();
            handler.SendFrame += SendAndReceiveMessage;
            handler.SendBroadcastMessage += SendBroadcastFrame;
            handler.SendFrameOfUnknownResponseLength += SendMessageAndReceiveUnknownLengthResponse;
            return handler;
        }

        public override EquipmentIdentification IdentifyEquipment()
        {
            string NumSerie = "u32NSerie";
            PhysicalLayer.SetupTime = new Int32?(50);

            // Bytes 3 and 4 of the reply must each hold one of the accepted values, and byte 5
            // selects the model. This check runs before the try, so an exception from RunFunction
            // or a reply shorter than six bytes propagates instead of giving null.
            var Leitura = (byte[])RunFunction("SlaveID", new object[] { Address });

            if (!((Leitura[3] == 0x92 || Leitura[3] == 0x96) && (Leitura[4] == 0x13 || Leitura[4] == 0x10 || Leitura[4] == 0xFF)))
            {
                return null;
            }

            int ID = 0;
            int Versao = 0;
            string Firmware = null;
            string Tipo = null;
            SwapMode DefaultSwapMode = SwapMode.Byte;

            // Codes 0x07 and 0x10 share one identity but differ in firmware string, serial
            // register name and swap mode. Codes 0x15 and 0x18 give the same result, and any
            // unlisted code ends identification with null.
            switch (Leitura[5])
            {
                case 0x07:
                    ID = EquipmentUtils.M500;
                    Versao = 3;
                    Firmware = "0.8.3z";
                    Tipo = "VELLENO";
                    DefaultSwapMode = SwapMode.Byte;
                    break;
                case 0x0A:
                    ID = EquipmentUtils.BravazoE13;
                    Versao = 0;
                    Firmware = "1.011";
                    Tipo = "BRAVAZO";
                    DefaultSwapMode = SwapMode.Both;
                    break;
                case 0x10:
                    ID = EquipmentUtils.M500;
                    Versao = 3;
                    Firmware = "1.0.2z";
                    Tipo = "VELLENO";
                    NumSerie = "u32NumSerie";
                    DefaultSwapMode = SwapMode.None;
                    break;
                case 0x14:
                    ID = EquipmentUtils.BravazoE13;
                    Versao = 1;
                    Firmware = "2.000";
                    Tipo = "BRAVAZO";
                    DefaultSwapMode = SwapMode.Both;
                    break;
                case 0x15:
                case 0x18:
                    ID = EquipmentUtils.BravazoE13;
                    Versao = 1;
                    Firmware = "1.011";
                    Tipo = "BRAVAZO";
                    DefaultSwapMode = SwapMode.Both;
                    break;
                default:
                    return null;
            }


            int serialNumber = default(int);

            // The swap mode and addressing are stored on the instance before the serial read,
            // because register reads use them; only code 0x10 uses long addressing.
            this.SwapMode = DefaultSwapMode;

            if(Leitura[5] == 0x10)
                this.AddressingMode = AddressingMode.Long;
            else
                this.AddressingMode = AddressingMode.Short;

            // Reading a name that is absent from Registers throws KeyNotFoundException. The catch
            // then adds a 32-bit serial register and reads it: a holding register at int address
            // 804 for code 0x10, otherwise an input register at address 0.
            try
            {
                try
                {
                    Registers[NumSerie].Invalidate();
                    // The serial register is read with no byte swapping, and SwapMode is left at
                    // Both once a value has been read.
                    SwapMode = SwapMode.None; 
                    serialNumber = (int)Registers[NumSerie];
                    SwapMode = SwapMode.Both;
                }
                catch (KeyNotFoundException)
                {
                    //Interlocking outdated registers. Particularly useful for the IED.
                    if (Leitura[5] == 0x10)
                        Registers.Add(NumSerie, new ModbusRegister(NumSerie)
                        {
                            RegBytePos = ModbusRegBytePosition.None,
                            FloatAddr = 402,
                            IntAddr = 804,
                            RegType = ModbusRegisterType.Holding,
                            RegLength = 32,
                            Block = new ModbusBlock() { Name = "numserie" }              
                        });
                    else
                        Registers.Add(NumSerie, new ModbusRegister(NumSerie)
                        {
                            RegBytePos = ModbusRegBytePosition.None,
                            FloatAddr = 0,
                            IntAddr = 0,
                            RegType = ModbusRegisterType.Input,
                            RegLength = 32,
                            Block = new ModbusBlock() { Name = "numserie" }  
                        });
                    SwapMode = SwapMode.None;
                    LoadRegister(Registers.ElementAt(0).Value);
                    serialNumber = (int)Registers[NumSerie];
                    SwapMode = SwapMode.Both;
                }

                object[] extraData = null;

                // Only code 0x10 passes extra data, carrying no swapping and long addressing along
                // with the identification.
                if (Leitura[5] == 0x10) extraData = new object[] { SwapMode.None, AddressingMode.Long };

                return new EquipmentIdentification(new DorroVik.DefEquipamentos.EquipInfoBase(Tipo, ID, Versao, Firmware), serialNumber.ToString(), extraData);
            }
            catch
            {
                // Any exception from the serial read makes identification return null instead of
                // throwing.
                return null;
            }
        }
    }
}
