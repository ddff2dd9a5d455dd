/*
 * Describes equipment definitions and turns protocol arguments into per-equipment settings.
 * EquipInfo, serialized with protobuf-net, carries model metadata plus one string per capability;
 * GetCapability maps each EquipmentCapability to one of those strings, and a capability counts as
 * present only when its string is non-null. EquipInfoBase holds the identity fields compared by
 * Equals and is the protobuf base type, with EquipInfo included under field 600. Its Protocolo
 * field is skipped by both serializers, and a Protocol subclass read from XML builds the matching
 * EquipmentData subclass from caller arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DorroVik.Core;
using ProtoBuf;


namespace DorroVik.DefEquipamentos
{
    /// <summary>
    /// Stored as the numeric value, so renumbering a member changes what saved data decodes to;
    /// Develop sits apart at 999.
    /// </summary>
    public enum EquipInfoState
    {
        Develop = 999,
        Lite = 0,
        Standard = 1,
        Pro = 2,
    }

    /// <summary>
    /// Values 0 to 15 each have a case in GetCapability; None (16) reaches the default and yields
    /// null.
    /// </summary>
    public enum EquipmentCapability
    {
        DatalogHeaders = 0,
        ModbusRegisters = 1,
        Parameters = 2,
        Relays = 3,
        Automation = 4,
        Online = 5,
        Alarms = 6,
        TimeOfUse = 7,
        Events = 8,
        SelfRead = 9,
        Resets = 10,
        DigitalInputs = 11,
        Datalog = 12,
        ModbusHeaders = 13,
        StaticTable = 14,
        Upgrade = 15,
        None = 16,
    }

    /// <summary>
    /// SkipConstructor makes protobuf-net create instances without running a constructor, so the
    /// EquipInfoBase constructor that fills Equipamento and Modelo does not run; they stay null
    /// unless present in the data.
    /// </summary>
    [Serializable]
    [ProtoContract(SkipConstructor = true)]
    public class EquipInfo : EquipInfoBase
    {
        /// <summary>
        /// Status do Equipamento.
        /// </summary>        
        [ProtoMember(1)]
        public EquipInfoState State { get; set; }
        /// <summary>
        /// These field numbers may repeat the base class numbers because protobuf-net writes the
        /// subtype's fields in a nested message under 600; changing a number breaks reading
        /// existing data.
        /// </summary>
        [ProtoMember(2)]
        public String PSN { get; set; }
        [ProtoMember(3)]
        public ModBusConfig ModBus { get; set; }
        [ProtoMember(4)]
        public UInt32 ID { get; set; }

        /// <summary>
        /// Datalog Headers & Metadata
        /// </summary>
        [ProtoMember(5)]
        public string Headers { get; set; }

        /// <summary>
        /// Tabela de registradores
        /// </summary>
        [ProtoMember(6)]
        public string Tabela { get; set; }

        /// <summary>
        /// Parâmetros + operações bloqueadas
        /// </summary>
        [ProtoMember(7)]
        public string Param { get; set; }

        /// <summary>
        /// Acionamentos + operações bloqueadas
        /// </summary>
        [ProtoMember(8)]
        public string Acionamentos { get; set; }

        /// <summary>
        /// Automação 
        /// </summary>
        [ProtoMember(9)]
        public string Automation { get; set; }

        /// <summary>
        /// Leituras de variaveis online
        /// </summary>
        [ProtoMember(10)]
        public string Online { get; set; }

        /// <summary>
        /// Alarmes
        /// </summary>
        [ProtoMember(11)]
        public string Alarmes { get; set; }

        /// <summary>
        /// TOU
        /// </summary>
        [ProtoMember(12)]
        public string TimeOfUse { get; set; }
                
        /// <summary>
        /// Eventos
        /// </summary>
        [ProtoMember(13)]
        public string Eventos { get; set; }

        /// <summary>
        /// Returned for EquipmentCapability.SelfRead.
        /// </summary>
        [ProtoMember(14)]
        public string Closure { get; set; }

        /// <summary>
        /// Zeramentos
        /// </summary>
        [ProtoMember(15)]
        public string Zeramentos { get; set; }

        /// <summary>
        /// Leitura de entradas
        /// </summary>
        [ProtoMember(16)]
        public string DigitalInputs { get; set; }

        /// <summary>
        /// Leitura de Memória de Massa
        /// </summary>
        [ProtoMember(17)]
        public string MemoriaMassa { get; set; }

        [ProtoMember(18)]
        public string ModbusHeaders { get; set; }

        [ProtoMember(19)]
        public string StaticTable { get; set; }
        [ProtoMember(20)]
        public string Upgrade { get; set; }
        /// <summary>
        /// No EquipmentCapability maps here, so GetCapability and HasCapability never see this
        /// value.
        /// </summary>
        [ProtoMember(21)]
        public string Tarifacao { get; set; }

        /// <summary>
        /// Example: Relays returns Acionamentos and Datalog returns MemoriaMassa; the result is
        /// whatever string was loaded, or null.
        /// </summary>
        public string GetCapability(EquipmentCapability cap)
        {
            switch (cap)
            {
                case EquipmentCapability.DatalogHeaders:
                    return Headers;
                case EquipmentCapability.ModbusRegisters:
                    return Tabela;
                case EquipmentCapability.Parameters:
                    return Param;
                case EquipmentCapability.Relays:
                    return Acionamentos;
                case EquipmentCapability.Automation:
                    return Automation;
                case EquipmentCapability.Online:
                    return Online;
                case EquipmentCapability.Alarms:
                    return Alarmes;
                case EquipmentCapability.TimeOfUse:
                    return TimeOfUse;
                case EquipmentCapability.Events:
                    return Eventos;
                case EquipmentCapability.SelfRead:
                    return Closure;
                case EquipmentCapability.Resets:
                    return Zeramentos;
                case EquipmentCapability.DigitalInputs:
                    return DigitalInputs;
                case EquipmentCapability.Datalog:
                    return MemoriaMassa;
                case EquipmentCapability.ModbusHeaders:
                    return ModbusHeaders;
                case EquipmentCapability.StaticTable:
                    return StaticTable;
                case EquipmentCapability.Upgrade:
                    return Upgrade;
                // Reached by None and by any integer cast to the enum outside 0 to 15.
                default:
                    return null;
            }
        }

        /// <summary>
        /// An empty string still counts as present, since only null is tested.
        /// </summary>
        public bool HasCapability(EquipmentCapability cap)
        {
            return GetCapability(cap) != null;
        }
    }

    /// <summary>
    /// Each flag marks one swap mode as allowed; SwapList turns the true flags into names.
    /// </summary>
    public class SwapModeDeserialized
    {
        [System.Xml.Serialization.XmlElement("None")]
        public bool None { get; set; }
        [System.Xml.Serialization.XmlElement("Byte")]
        public bool Byte { get; set; }
        [System.Xml.Serialization.XmlElement("Word")]
        public bool Word { get; set; }
        [System.Xml.Serialization.XmlElement("Both")]
        public bool Both { get; set; }
    }

    public class AddressingModeDeserialized
    {
        [System.Xml.Serialization.XmlElement("Short")]
        public bool Short { get; set; }
        [System.Xml.Serialization.XmlElement("Long")]
        public bool Long { get; set; }
    }

    public class ModbusRTU : Protocol
    {
        [System.Xml.Serialization.XmlElement("SwapMode")]
        public SwapModeDeserialized SwapModes { get; set; }
        [System.Xml.Serialization.XmlElement("AddressingMode")]
        public AddressingModeDeserialized AddressingModes { get; set; }

        /// <summary>
        /// Names come out in the fixed order None, Byte, Word, Both. Example: Byte and Word true
        /// gives {"Byte","Word"}. SwapModes must be non-null, and with no flag set the array is
        /// empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string[] SwapList
        {
            get
            {
                var list = new List<string>();

                if (SwapModes.None)
                    list.Add("None");

                if (SwapModes.Byte)
                    list.Add("Byte");

                if (SwapModes.Word)
                    list.Add("Word");

                if (SwapModes.Both)
                    list.Add("Both");

                return list.ToArray();
            }
        }

        /// <summary>
        /// Order is Short then Long regardless of XML order; needs AddressingModes non-null.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string[] AddressingModeList
        {
            get
            {
                var list = new List<string>();

                if (AddressingModes.Short)
                    list.Add("Short");

                if (AddressingModes.Long)
                    list.Add("Long");

                return list.ToArray();
            }
        }

        /// <summary>
        /// Slot 0 of protocolArgs sets Swap, slot 1 Formato, slot 2 XModFunc, which must hold a
        /// boxed bool or the cast throws. A null array, short array or null slot falls back to the
        /// first allowed mode, or false. Example: {null, "Long"} gives the first SwapList entry,
        /// "Long", false. The fallback's First() throws InvalidOperationException when no flag of
        /// that group is set.
        /// </summary>
        public override DorroVik.Core.EquipmentData LoadProtocolDataForEquipment(object[] protocolArgs, params object[] args)
        {
            return new ModbusEquipmentData()
            {
                Swap = protocolArgs != null && protocolArgs.ElementAtOrDefault(0) != null ? protocolArgs[0].ToString() : SwapList.First(),
                Formato = protocolArgs != null && protocolArgs.ElementAtOrDefault(1) != null ? protocolArgs[1].ToString() : AddressingModeList.First(),
                XModFunc = protocolArgs != null && protocolArgs.ElementAtOrDefault(2) != null ? (bool)protocolArgs[2] : false
            };
        }
    }

    public class OptisenseCLI : Protocol
    {
        /// <summary>
        /// IP, UserName and Password are filled only when exactly three args are passed, each cast
        /// to string; any other count returns the object with them null.
        /// </summary>
        public override DorroVik.Core.EquipmentData LoadProtocolDataForEquipment(object[] protocolArgs, params object[] args)
        {
            var data = new OptisenseEquipmentData();

            if (args.Length == 3)
            {
                data.IP = (string)args[0];
                data.UserName = (string)args[1];
                data.Password = (string)args[2];
            }

            return data;
        }
    }

    /// <summary>
    /// XmlInclude lets XmlSerializer read a Protocol-typed element as either subclass via xsi:type.
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(ModbusRTU))]
    [System.Xml.Serialization.XmlInclude(typeof(OptisenseCLI))]
    public abstract class Protocol
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Nome { get; set; }

        /// <summary>
        /// Both shown implementations set only protocol fields, leaving EquipID, DefID, NetworkID,
        /// Address and the rest at defaults.
        /// </summary>
        public abstract DorroVik.Core.EquipmentData LoadProtocolDataForEquipment(object[] protocolArgs, params object[] args);
    }

    [Serializable]
    [ProtoContract(SkipConstructor = true)]
    [ProtoInclude(600, typeof(EquipInfo))]
    public class EquipInfoBase
    {
        /// <summary>
        /// Excluded from binary and protobuf serialization, so it is null after either kind of load
        /// until assigned.
        /// </summary>
        [NonSerialized]
        [ProtoIgnore]
        public Protocol Protocolo;

        [ProtoMember(1)]
        public string Fabricante { get; set; }
        [ProtoMember(2)]
        public EquipDesc Equipamento { get; set; }
        [ProtoMember(3)]
        public ModeloDesc Modelo { get; set; }
        [ProtoMember(4)]
        public string Firmware { get; set; }
        [ProtoMember(5)]
        public string FirmwareBuild { get; set; }
        [ProtoMember(6)]
        public string ImagePath { get; set; }

        /// <summary>
        /// Compares manufacturer, family, model and firmware, ignoring FirmwareBuild and ImagePath.
        /// Each of these on this instance must be non-null, since Equals is called on it. As an
        /// overload rather than an override of object.Equals, it applies only where the static type
        /// is EquipInfoBase.
        /// </summary>
        public bool Equals(EquipInfoBase compare)
        {
            if (!Fabricante.Equals(compare.Fabricante)) return false;
            if (!Equipamento.Equals(compare.Equipamento)) return false;
            if (!Modelo.Equals(compare.Modelo)) return false;
            if (!Firmware.Equals(compare.Firmware)) return false;

            return true;
        }

        /// <summary>
        /// Gives Equipamento and Modelo empty descriptors so reading their ID does not hit null.
        /// </summary>
        public EquipInfoBase()
        {
            Equipamento = new EquipDesc();
            Modelo = new ModeloDesc();
        }

        /// <summary>
        /// New descriptor objects are built, so later edits to this copy's descriptors leave the
        /// source alone; only Name and ID are copied, not ReadModelFromEquip, FirmwareBuild,
        /// ImagePath or Protocolo.
        /// </summary>
        public EquipInfoBase(EquipInfoBase copyFrom)
            : this()
        {
            this.Fabricante = copyFrom.Fabricante;
            this.Equipamento = new EquipDesc() { ID = copyFrom.Equipamento.ID, Name = copyFrom.Equipamento.Name };
            this.Modelo = new ModeloDesc() { ID = copyFrom.Modelo.ID, Name = copyFrom.Modelo.Name };
            this.Firmware = copyFrom.Firmware;
        }

        /// <summary>
        /// Does not chain to this(); it creates the descriptors itself with only ID set, so their
        /// Name stays null until assigned, and the descriptor Equals methods need it set.
        /// </summary>
        public EquipInfoBase(string factory, int EquipFamily, int Model, string Firmware)
        {
            this.Fabricante = factory;
            this.Equipamento = new EquipDesc() { ID = EquipFamily };
            this.Modelo = new ModeloDesc() { ID = Model };
            this.Firmware = Firmware;
        }
    }

    [Serializable]
    [ProtoContract]
    public class ModBusConfig
    {
        [ProtoMember(1)]
        public int SetupTime { get; set; }
    }

    [Serializable]
    [ProtoContract(SkipConstructor = true)]
    public class EquipDesc
    {
        [XmlAttribute]
        [ProtoMember(1)]
        public string Name { get; set; }
        [XmlAttribute]
        [ProtoMember(2)]
        public int ID { get; set; }

        /// <summary>
        /// Name on this instance must be non-null; string Equals compares ordinally and
        /// case-sensitively.
        /// </summary>
        public bool Equals(EquipDesc compare)
        {
            if (!Name.Equals(compare.Name)) return false;
            if (ID != compare.ID) return false;

            return true;
        }
    }

    [Serializable]
    [ProtoContract(SkipConstructor = true)]
    public class ModeloDesc
    {
        [XmlAttribute]
        [ProtoMember(1)]
        public string Name { get; set; }
        [XmlAttribute]
        [ProtoMember(2)]
        public int ID { get; set; }
        /// <summary>
        /// Not part of Equals, so two descriptors differing only here compare equal.
        /// </summary>
        [XmlAttribute]
        [ProtoMember(3)]
        public bool ReadModelFromEquip { get; set; }

        public bool Equals(ModeloDesc compare)
        {
            if (!Name.Equals(compare.Name)) return false;
            if (ID != compare.ID) return false;

            return true;
        }
    }
}
