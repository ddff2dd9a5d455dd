/*
 * Builds equipment records and meters from network settings, and reassigns device addresses by
 * serial number. IdentifyEquipment walks the candidate protocols that CreateGenericProtocol yields
 * for the network kind. For each one, VerifyEquipmentDataFromProtocol asks the protocol to
 * identify the device, matches the answer against the known equipment definitions and turns it
 * into EquipmentData through the two CreateEquipmentData overloads. AsMeter then turns such a
 * record into a Meter, real or virtual. SetRangeAddress drives address changes over a list of
 * serials and keeps the last working swap and addressing pair in static arrays, so the order it
 * tries carries over between calls. EquipmentList.Default and Settings.Default are read here and,
 * in quick projects, the list is also written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;

using DorroVik.DefEquipamentos;
using PnPAL.Protocol;
using PnPAL.Protocol.Modbus;
using PnPAL.Physical.Layers;

using DorroVik.Properties;

using DorroVik.Projects;
using DorroVik.Projects.Networks;
using DorroVik.Projects.Equipments;
                
using DorroVik.Core;
using PnPAL.PVServer;
using EquipmentCore;
using ModbusRTU = PnPAL.Protocol.Modbus.ModbusRTU;
using EquipmentIdentification = DorroVik.Projects.Networks.EquipmentIdentification;

namespace DorroVik {
	/// <summary>
	/// Holds only static members; its mutable shared state is DEFAULT_SERIAL_NUMBER and the swap
	/// and addressing arrays used by SetRangeAddress.
	/// </summary>
	[Obfuscation(Feature = "renaming")]
	public static class ConnectionUtils {
		/// <summary>
		/// Computed once when the class is first initialized, not on each read. It is built from
		/// the decimal digits of (year / 100 + year % 100), then the month padded to two digits,
		/// then three zeros, all parsed as one integer. The field is not readonly, so any code can
		/// overwrite it.
		/// </summary>
		[Obfuscation(Feature = "renaming")]
		public static int DEFAULT_SERIAL_NUMBER = int.Parse(((DateTime.Now.Year/100 + DateTime.Now.Year % 100).ToString()) + DateTime.Now.Month.ToString("0#") + "000");
		
		/// <summary>
		/// Lazily yields one candidate protocol per supported variant for the network kind, in the
		/// order callers try them; nothing is constructed until enumeration reaches it. Serial and
		/// serial-over-Ethernet candidates parse a string address with int.Parse, so a non-numeric
		/// string throws FormatException during enumeration. Ethernet candidates keep the address
		/// as given and also receive it as the first element of their communication arguments,
		/// ahead of network.Arguments. Any other network type yields an empty sequence.
		/// </summary>
		internal static IEnumerable<ProtocolBase> CreateGenericProtocol(NetworkData network, object address, params object[] protocolArgs) {
		    // These are the shared defaults for most candidates. The Schneider, Schneider ION, SEL
		    // and Bravazo variants below use Short addressing instead, and Schneider, Schneider
		    // ION and SEL pass SwapMode.None directly.
		    SwapMode swap = SwapMode.None;
		    AddressingMode addressing = AddressingMode.Long;
		    if (network is SerialNetworkData) {
		        yield return new ModbusRTU(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);		
		        yield return new ModbusT161plus(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);		
		        yield return new ModbusT160plus(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);		
		        yield return new ModbusT160(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);		
		        yield return new ModbusM050(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);		
		        yield return new ModbusM150(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
		        yield return new ModbusP600(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
		        yield return new ModbusP300(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
		        yield return new ModbusVeltebex(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
		        yield return new ModbusGARRITIX(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
		        yield return new ModbusShark(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
                yield return new ModbusSchneider(SwapMode.None, AddressingMode.Short, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
                yield return new ModbusSchneiderION(SwapMode.None, AddressingMode.Short, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
                yield return new ModbusBravazo(swap, AddressingMode.Short, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
                yield return new ModbusSEL(SwapMode.None, AddressingMode.Short, (address is string) ? int.Parse((string)address) : address, null, typeof(SerialCommunication), network.Arguments);
            }
            else if (network is EthernetNetworkData) {
                yield return new ModbusTCP(swap, addressing, address, null, typeof(EthernetCommunication), new object[] { address }.Concat(network.Arguments).ToArray());
                yield return new ModbusTCPVeltebex(swap, addressing, address, null, typeof(EthernetCommunication), new object[] { address }.Concat(network.Arguments).ToArray());
                yield return new ModbusTCPGarritix(swap, addressing, address, null, typeof(EthernetCommunication), new object[] { address }.Concat(network.Arguments).ToArray());
            }
            else if (network is SerialOverEthernetNetworkData)
            {
                // These use the same serial-style protocols but route them through
                // EthernetCommunication, with a shorter list than the pure serial case.
                yield return new ModbusRTU(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(EthernetCommunication), network.Arguments);
                yield return new ModbusM150(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(EthernetCommunication), network.Arguments);
                yield return new ModbusT160(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(EthernetCommunication), network.Arguments);
                yield return new ModbusT160plus(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(EthernetCommunication), network.Arguments);
                yield return new ModbusGARRITIX(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(EthernetCommunication), network.Arguments);
                yield return new ModbusP600(swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(EthernetCommunication), network.Arguments);
            }
            else if (network is PVCommunicationNetworkData)
            {
                // The PV meter identity comes from application settings rather than from the
                // network or address, so every PV candidate carries the same serial number and
                // connection string until the settings change.
                PVMeter pvMeter = new PVMeter() { SerialNumber = Settings.Default.QuickConnectionSerialNumber, ConnectionCode=Settings.Default.PVMeterConnectionString};

                yield return new ModbusPV(pvMeter, swap, addressing, (address is string) ? int.Parse((string)address) : address, null, typeof(PVCommunication), network.Arguments);
            }
		}

		/// <summary>
		/// Builds a meter with no physical connection for the given definition. The record has
		/// serial "0" and no network, which AsMeter accepts because its virtual path never reads
		/// networkData. The meter then gets a VirtualProtocol with an empty register dictionary,
		/// and only after that is CreateRegisterDictionary called, so both are in place when it
		/// runs.
		/// </summary>
		internal static Meter CreateVirtualEquipment(EquipInfo equipInfo) {
		    VirtualMeter virtualMeter = new VirtualMeter();
		    EquipmentData eqData = new EquipmentData() { SerialNumber = "0", Description = "Virtual" , equipDef = equipInfo };
		    Meter meter = AsMeter(eqData, eqData.Network as NetworkData, true);
		    meter.Descriptor = equipInfo;

		    meter.Protocol = new VirtualProtocol();
		    meter.Protocol.Registers = new Dictionary<string, PnPAL.Register.RegisterBase>();
		    meter.CreateRegisterDictionary();
		    return meter;
		}

		/// <summary>
		/// Returns true only when the record, its definition and the network are all present and no
		/// equipment already in EquipmentList.Default shares both NetworkID and Address. A missing
		/// list counts as no conflict, and addresses are compared as exact strings. With
		/// showMessages set, a failure posts an error status with one pair of keys for an occupied
		/// address and another for an incomplete record.
		/// </summary>
		internal static bool IsValidEquipmentData(EquipmentData eqData, NetworkData network, bool showMessages = false) {
		    if (ValidateEquipData(eqData, network)) {
		        if (EquipmentList.Default == null || 
                    EquipmentList.Default.Equipments.Where(x => x.NetworkID == eqData.NetworkID).Where(x => x.Address == eqData.Address).Count() == 0)  {
					return true;
				}
				else {
		            if (showMessages) {
		                StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus()
						{
							Title = "ERRO_RedeJaCadastrada",
							Description = "ERRO_RedeJaCadastradaDesc",
							Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
							InnerException = null,
							ErrorCode =
								StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.EquipmentList,
								                                        StatusServices.ErrorCodes.Operations.LocalizeEquip,
								                                        StatusServices.ErrorCodes.Error.EquipNotFound,
								                                        StatusServices.ErrorStatus.ErrorSeverity.Expected)
						};
					}
					return false;
				}
			}
			if (showMessages) {
		        StatusServices.StatusHandler.Default.Status = new StatusServices.ErrorStatus()
				{
					Title = "ERRO_NaoehPossivelIdentificarEsteEquipamento",
					Description = "ERRO_NaoehPossivelIdentificarEsteEquipamento_DESCRIPTION",
					Severity = StatusServices.ErrorStatus.ErrorSeverity.Expected,
					InnerException = null,
					ErrorCode =
						StatusServices.ErrorStatus.GetErrorCode(StatusServices.ErrorCodes.Modules.EquipmentList, StatusServices.ErrorCodes.Operations.LocalizeEquip,
						                                        StatusServices.ErrorCodes.Error.EquipNotFound, StatusServices.ErrorStatus.ErrorSeverity.Expected)
				};
			}
			return false;
		}

		
		/// <summary>
		/// Tries each candidate protocol in order and returns the first identified record, or null
		/// when none answers. Each protocol is disposed by the using block, including the one that
		/// succeeds, because break leaves the block. UnauthorizedAccessException,
		/// SerialPortException and EthernetException abort the whole search, while any other
		/// exception just moves on to the next candidate.
		/// </summary>
		public static EquipmentData IdentifyEquipment(NetworkData network, object address, bool showMessages = true)
		{
		    EquipmentData res = null;
		    // Passing address.ToString() makes the serial candidates parse the address with
		    // int.Parse. That parse runs inside the enumerator, outside the try below, so a
		    // non-numeric address escapes as FormatException and a null address throws before the
		    // loop starts.
		    foreach (ProtocolBase objProt in CreateGenericProtocol(network, address.ToString())) {

		        using (objProt) {
		            try {
		                res = VerifyEquipmentDataFromProtocol(network, address, objProt, showMessages);
		                if (res != null) {
		                    break;
		                }
		            }
		            catch (Exception ex) {
		                if (ex is UnauthorizedAccessException || ex is SerialPortException || ex is EthernetException)
		                    throw;

		                continue;
		            }
		        }
		    }

		    return res;
		}

		/// <summary>
		/// Asks the protocol to identify the device, then picks the best matching definition by
		/// manufacturer, family, model, firmware and firmware build. The record is built through
		/// the params overload, so a null descriptor yields a null record. In a quick project the
		/// record is also added to EquipmentList.Default, which is created if needed, unless an
		/// entry with the same network ID, address and equipment ID already exists. Returns null
		/// when the protocol identifies nothing.
		/// </summary>
		internal static EquipmentData VerifyEquipmentDataFromProtocol(NetworkData network, object address, ProtocolBase protocol,
                                                                      bool showMessages = false)
		{
            PnPAL.Protocol.EquipmentIdentification eqID = protocol.IdentifyEquipment();
            if (eqID != null)
            {
                var descriptor = Utils.GetAllEquipmentDefinitions().GetBestMatch(eqID.EquipInfoBase.Fabricante,
                                                                                 eqID.EquipInfoBase.Equipamento.ID,
                                                                                 eqID.EquipInfoBase.Modelo.ID,
                                                                                 eqID.EquipInfoBase.Firmware,
                                                                                 showMessages,
                                                                                 eqID.EquipInfoBase.FirmwareBuild
                    );
                // The argument order here must match the positional unpacking in
                // CreateEquipmentData(params object[]): network, descriptor, address, serial,
                // description, then protocol arguments.
                var eqData = CreateEquipmentData(network, descriptor, address, eqID.SerialNumber, string.Empty, eqID.Arguments);
                if(eqData != null && Settings.Default.IsQuickProject) {
                    if(EquipmentList.Default == null)
                        EquipmentList.Default = new EquipmentList() {
                            Equipments = new ObservableCollection<EquipmentData>()                     
                        };
                    if(EquipmentList.Default.Equipments.FirstOrDefault(
                        x => ((NetworkData)x.Network).ID == ((NetworkData)eqData.Network).ID && 
                        x.Address == eqData.Address && 
                        x.EquipID == eqData.EquipID) == null)
                        EquipmentList.Default.Equipments.Add(eqData);
                }
                return eqData;
            }
            return null;
		}

		/// <summary>
		/// Runs identification and then the checks of IsValidEquipmentData. showMessages reaches
		/// only the validity check; identification runs with its default of false, so GetBestMatch
		/// receives false.
		/// </summary>
		internal static EquipmentData IdentifyEquipmentDataFromProtocol(NetworkData network, object address, ProtocolBase protocol,
                                                                        bool showMessages = false)
		{
			EquipmentData eqData = VerifyEquipmentDataFromProtocol(network, address, protocol);
			if(!IsValidEquipmentData(eqData, network, showMessages))
				return null;
		    return eqData;
		}

        private static bool ValidateEquipData(EquipmentData eqData, NetworkData networkDef){
		    return eqData != null && eqData.equipDef != null && networkDef != null;
		}

		/// <summary>
		/// Unpacks six positional arguments, and fewer than six throws IndexOutOfRangeException.
		/// args[3] and args[4] are cast directly to string, so non-string values throw
		/// InvalidCastException while null is accepted; a null address throws on ToString. With no
		/// descriptor, no record is created and null is returned. The description given here
		/// replaces the empty one that the typed overload sets.
		/// </summary>
		internal static EquipmentData CreateEquipmentData(params object[] args)
		{
			EquipmentData eqData = null;
		    NetworkData networkDef = args[0] as NetworkData;
		    EquipInfo descriptor = args[1] as EquipInfo;
		    object address = args[2];
		    string serialNumber = (string)args[3];
		    string description = (string)args[4];
		    object[] protocolArgs = args[5] as object[];
		    
            if (descriptor != null)
            {
				eqData = CreateEquipmentData(descriptor, networkDef, address.ToString(), serialNumber, protocolArgs);
				if (eqData != null)
				{
					eqData.Description = description;
					return eqData;
				}
            }
			return eqData;
		}

		/// <summary>
		/// The definition's protocol builds the concrete record from the protocol and network
		/// arguments, and the assignments below bind it to the definition and the network. DefID
		/// holds the definition's own ID, EquipID the family ID from Equipamento, and NetworkID is
		/// kept alongside the Network object.
		/// </summary>
		internal static EquipmentData CreateEquipmentData(EquipInfo eq, NetworkData network, string address, string serialNumber, object[] protocolArgs)
		{
			EquipmentData eqData = eq.Protocolo.LoadProtocolDataForEquipment(protocolArgs, network.Arguments);
			
			eqData.DefID = (int)eq.ID;
			eqData.Address = address;
			eqData.equipDef = eq;
			eqData.EquipID = eq.Equipamento.ID;
			eqData.Description = string.Empty;
			eqData.NetworkID = network.ID;
			eqData.Network = network;
			eqData.SerialNumber = serialNumber;
			return eqData;
		}

		/// <summary>
		/// Builds a one-line summary: the description plus a comma only when one is present, then
		/// address, serial, manufacturer, family name and model name. For description "Panel A",
		/// address "5", serial "123", manufacturer F, family E and model M, the result is "Panel A,
		/// 5, 123, F E M"; with an empty description it starts at "5, ".
		/// </summary>
		internal static string EquipmentDataStringInfo(this EquipmentData equipData)
		{
			return string.Format("{0}{1}, {2}, {3} {4} {5}", 
			                     equipData.Description + (string.IsNullOrEmpty(equipData.Description) ? string.Empty : ", "),
			                     equipData.Address, equipData.SerialNumber,
			                     equipData.equipDef.Fabricante, equipData.equipDef.Equipamento.Name, equipData.equipDef.Modelo.Name
			                    );
		}

		/// <summary>
		/// Builds eight "label: value" lines separated by \n, with labels fetched through
		/// Utils.StringLocalizavel by key. They cover manufacturer, equipment, model, firmware,
		/// network address, network type, location (the Description) and serial number. Network
		/// type shows the network's Name, or is empty when no network is attached. equipDef must be
		/// set.
		/// </summary>
		internal static string EquipmentDataLongStringInfo(this EquipmentData equipData) {
			return string.Format("{0}: {1}\n{2}: {3}\n{4}: {5}\n{6}: {7}\n{8}: {9}\n{10}: {11}\n{12}: {13}\n{14}: {15}",
			                     Utils.StringLocalizavel("LABEL_Fabricante"), equipData.equipDef.Fabricante, Utils.StringLocalizavel("LABEL_Equipamento"),

			                     equipData.equipDef.Equipamento.Name, Utils.StringLocalizavel("LABEL_MODELO"), equipData.equipDef.Modelo.Name, Utils.StringLocalizavel("LABEL_FIRMWARE"), equipData.equipDef.Firmware, Utils.StringLocalizavel("LABEL_EndeRede"), equipData.Address,
			                     Utils.StringLocalizavel("LABEL_TipoRede"), (equipData.Network != null ? (equipData.Network as NetworkData).Name : string.Empty), Utils.StringLocalizavel("LABEL_Localizacao"), equipData.Description,
			                     Utils.StringLocalizavel("LABEL_NumSerie"), equipData.SerialNumber);
		}

		/// <summary>
		/// Address and serial number are compared as exact strings. With isFullCompare false, the
		/// same device on different networks counts as equal.
		/// </summary>
		public static bool IsEqualEquipData(EquipmentData eq1, EquipmentData eq2, bool isFullCompare = true) {
		    // EquipID, serial and address always take part in the comparison; NetworkID is checked
		    // only when isFullCompare is true.
		    if (eq1.EquipID == eq2.EquipID && (!isFullCompare || eq1.NetworkID == eq2.NetworkID) && eq1.SerialNumber == eq2.SerialNumber && eq1.Address == eq2.Address)
		        return true;
			return false;
		}

		/// <summary>
		/// Returns true only for the eight family constants listed; any other value, including an
		/// unknown one, gives false.
		/// </summary>
		public static bool IsAnalyzerEquipment(int EquipFamily) {
		    switch (EquipFamily) {
			    case EquipmentUtils.P600_2:
			    case EquipmentUtils.PQ600:
			    case EquipmentUtils.PQ700:
			    case EquipmentUtils.PQA700:
			    case EquipmentUtils.P300_2:
			    case EquipmentUtils.P700:
			    case EquipmentUtils.PQ300:
			    case EquipmentUtils.MQ700:
			        return true;
			}
			return false;
		}

		/// <summary>
        /// Cria um objeto Meter a partir do EquipmentData passado como parâmetro.
        /// </summary>
        /// <param name="equipData">Dados do equipamento.</param>
        /// <param name="networkData">Rede à qual o equipamento pertence.</param>
        /// <param name="virtualMeter">true para criar um medidor virtual.</param>
        /// <returns>O medidor criado, ou null se equipData for null.</returns>
        public static Meter AsMeter(this EquipmentData equipData, NetworkData networkData, bool virtualMeter = false)
		{
		    
            if (equipData == null)
                return null;
			Meter meter;
			if (!virtualMeter) {
			    // The physical layer type comes from the network, so networkData must be non-null
			    // on this non-virtual path.
			    Type PhysicalLayerType = networkData.GetPhysicalLayerType();

		        // Only Optisense records supply an IP, user name and password; for any other
		        // record these stay null.
		        string ethernetAddress = equipData is DorroVik.Core.OptisenseEquipmentData ? (equipData as DorroVik.Core.OptisenseEquipmentData).IP : null;
		        string userName = equipData is DorroVik.Core.OptisenseEquipmentData ? (equipData as DorroVik.Core.OptisenseEquipmentData).UserName : null;
		        string password = equipData is DorroVik.Core.OptisenseEquipmentData ? (equipData as DorroVik.Core.OptisenseEquipmentData).Password : null;

              // These are nullable so that records which are not Modbus pass null swap and
              // addressing to the meter, along with XModFunc false.
              SwapMode? swap = null;
              AddressingMode? adressing = null;
		        bool xModefunc = false;
                var mEquipData = equipData as DorroVik.Core.ModbusEquipmentData;
                if(mEquipData != null) {
                    // The stored strings must name an enum member; Enum.Parse here is
                    // case-sensitive and throws ArgumentException otherwise.
                    swap = ((SwapMode)Enum.Parse(typeof (SwapMode), mEquipData.Swap));
                    adressing = ((AddressingMode)Enum.Parse(typeof (AddressingMode), mEquipData.Formato));
                    xModefunc = mEquipData.XModFunc;
                }
		        // These arguments are positional: Meter.CreateMeter receives swap, addressing, IP,
		        // user, password, serial and XModFunc in exactly this order.
		        object[] protocolArgs = new object[] {swap, adressing, ethernetAddress, userName, password, equipData.SerialNumber, xModefunc};
				
				meter = Meter.CreateMeter(
				    equipData.EquipID, 
				    equipData.Address, 
				    equipData.equipDef.Firmware,
                    PhysicalLayerType as Type,
                    protocolArgs,
                    networkData.Arguments,
                    networkData.Protocol);
			}
            else
                meter = new VirtualMeter();

			// Copies every capability the definition declares; capabilities it lacks are left at
			// the meter's own values.
			foreach(EquipmentCapability e in Enum.GetValues(typeof(EquipmentCapability)))
				if(equipData.equipDef.HasCapability(e)) 
					meter.SetCapability(e, equipData.equipDef.GetCapability(e));
			
			// These assignments run for both real and virtual meters, so equipDef must be non-null
			// in either case.
			meter.EquipFamily = equipData.equipDef.Equipamento.ID;
			meter.Model = equipData.equipDef.Modelo.ID;
			meter.SerialNo = equipData.SerialNumber;
			meter.Descriptor = equipData.equipDef;
			meter.EquipmentData = equipData; 
			return meter;
		}

		/// <summary>
		/// Lookups from enum member name to value; the keys are exactly the member names.
		/// </summary>
		public static readonly Dictionary<string, SwapMode> SwapModeDict = new Dictionary<string, SwapMode>() { { "None", SwapMode.None }, { "Byte", SwapMode.Byte }, { "Word", SwapMode.Word }, { "Both", SwapMode.Both } };
        public static readonly Dictionary<string, AddressingMode> AddressingModeDict = new Dictionary<string, AddressingMode>() { { "Long", AddressingMode.Long }, { "Short", AddressingMode.Short } };
		/// <summary>
		/// Describes a batch address change for SetRangeAddress: the network, the first or only
		/// address to assign, and the serials to reach.
		/// </summary>
		public class NewAddressDescriptor
        {
		    public NetworkData Network { get; set; }
		    public int TargetAddress { get; set; }
		    public int[] SerialNumbers { get; set; }
	        public NewAddressDescriptor(NetworkData network, int[] serial, int target = 1)
		    {
		        this.Network = network;
		        this.TargetAddress = target;
		        this.SerialNumbers = serial;
		    }

            /// <summary>
            /// Works the same as the array form, except that the serials come from
            /// Utils.ParseIntRange applied to the text.
            /// </summary>
            public NewAddressDescriptor(NetworkData network, string serial, int target = 1)
            {
                this.Network = network;
                this.TargetAddress = target;
                this.SerialNumbers = Utils.ParseIntRange(serial);
            }
        }

        /// <summary>
        /// Sets the order in which SetRangeAddress tries combinations. When a combination works, it
        /// is swapped into index 0 of both arrays in place. Because the arrays are static, the new
        /// order carries over to later serials and later calls.
        /// </summary>
        private static SwapMode[] swap = new SwapMode[] { SwapMode.None, SwapMode.Byte, SwapMode.Word, SwapMode.Both };
		private static AddressingMode[] addressing = new AddressingMode[] { AddressingMode.Long, AddressingMode.Short };

        /// <summary>
        /// Assigns new addresses to the descriptor's serials. For each serial it tries swap modes
        /// against addressing modes until SetNewAddressFromSerialNumber returns without throwing,
        /// and it adds one element per serial that was addressed. A combination that throws is
        /// skipped silently, and a serial for which every combination fails gets no element. In
        /// Single mode, if no write succeeds, including when the serial list is empty,
        /// FormatException is thrown.
        /// </summary>
        public static List<NewAddressElement> SetRangeAddress(NEW_ADDRESS_MODE Mode, NewAddressDescriptor Descriptor, NEW_ADDRESS_TYPE Type = NEW_ADDRESS_TYPE.IMS ,bool tryReconnect = false)
        {
            List<NewAddressElement> result = new List<NewAddressElement>();
		    // Holds the current target address. Only Sequential advances it, and only after a
		    // successful write, so a failed serial uses up no address. For example, target 10 with
		    // three serials of which the second fails assigns 10 and 11.
		    int i = Descriptor.TargetAddress;
		    bool success = false;
			foreach (int ser in Descriptor.SerialNumbers)
			{
				for (int j = 0; j < swap.Count(); j++)
				{
					SwapMode swapMode = swap[j];
					// success is set by the inner loop after a working combination. Finding it set
					// here ends the search for this serial and clears the flag for the next one.
					if (success)
					{
						success = false;
						break;
					}
					for (int k = 0; k < addressing.Count(); k++)
					{
						AddressingMode addMode = addressing[k];
						try {
			                switch (Mode) {
			                    case NEW_ADDRESS_MODE.Sequential:
			                        // In Sequential mode each serial gets the current address,
			                        // which then increases by one.
			                        EquipmentIdentification.SetNewAddressFromSerialNumber(Descriptor.Network, ser, i, Type, tryReconnect, swapMode, addMode);
			                        result.Add(new NewAddressElement(ser, i));
			                        i++;
			                        break;
			                    case NEW_ADDRESS_MODE.Fixed:
			                        // In Fixed mode every serial is sent the same address, and
			                        // reconnection is never requested whatever tryReconnect says.
			                        EquipmentIdentification.SetNewAddressFromSerialNumber(Descriptor.Network, ser, i, Type, false, swapMode, addMode);
			                        result.Add(new NewAddressElement(ser, i));
			                        break;
			                    case NEW_ADDRESS_MODE.Hash:
			                        // In Hash mode the address comes from the serial alone, from 1
			                        // to 246 for a non-negative serial. Serial 1000 gives 1000 %
			                        // 246 = 16, plus 1, so address 17.
			                        int hashedAdd = ser%246 + 1;
			                        EquipmentIdentification.SetNewAddressFromSerialNumber(Descriptor.Network, ser, hashedAdd, Type, tryReconnect, swapMode, addMode);
			                        result.Add(new NewAddressElement(ser, hashedAdd));
			                        break;
			                    case NEW_ADDRESS_MODE.Single:
			                        // In Single mode the method returns right after the first
			                        // success, so later serials are never tried.
			                        EquipmentIdentification.SetNewAddressFromSerialNumber(Descriptor.Network, ser, i, Type, tryReconnect, swapMode, addMode);
			                        result.Add(new NewAddressElement(ser, i));
			                        return result;
			                }

							// This is reached only when the write did not throw. It swaps the
							// working addressing and swap modes with the current first entries, so
							// the next serial starts with them.
							success = true;
							AddressingMode tmp = addressing[0];
							addressing[0] = addressing[k];
							addressing[k] = tmp;

							SwapMode tmp2 = swap[0];
							swap[0] = swap[j];
							swap[j] = tmp2;
						}
						catch { continue; }
						// After a success this leaves the addressing loop; the swap loop then sees
						// success set and stops as well.
						break;
					}
				}
			}
			// Reaching this point in Single mode means no write succeeded, since success returns
			// earlier. The other modes return whatever list they built, which may be empty.
			if (Mode == NEW_ADDRESS_MODE.Single && !success)
				throw new FormatException();
			return result;
		}

        /// <summary>
        /// Records one completed assignment: the serial and the address it was given.
        /// </summary>
        public class NewAddressElement {
		    public int SerialNumber { get; set; }
		    public int Address { get; set; }

		    public NewAddressElement(int serial, int add) {
		        SerialNumber = serial;
		        Address = add;
		    }
		}
    }
}
