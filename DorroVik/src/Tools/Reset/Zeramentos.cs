/*
 * Loads the reset definitions an equipment supports from an XML file and runs one of them against
 * a meter. ResetDescriptor builds a meter from EquipmentData and its network, creates its register
 * dictionary, and loads Zeramentos when the definition names a Resets capability. The Reset
 * overloads choose a TipoZeramento by type and optional index, commit it, and return a
 * StatusResetHandler. StatusResetHandler combines results with + by keeping the larger status.
 */
using Microsoft.Win32;
using DorroVik.Core;
using DorroVik.DefEquipamentos;
using DorroVik.Projects.Networks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace DorroVik.Tools.Reset
{
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class Zeramentos
    {
        public Zeramentos()
        {
        }

        public List<TipoZeramento> TiposDeZeramento;

        public static Zeramentos GetForEquip(EquipInfo e)
        {
            // The path is appPath/equip/, then the folder for the Resets capability, then the file
            // named by the equipment's Resets capability. The result is null if deserialization
            // yields anything other than Zeramentos.
            return Utils.LoadXMLFile.GetDeserializedXML(Path.Combine(Utils.appPath, "equip", Core.Meter.GetCapabilityAddress(EquipmentCapability.Resets), e.GetCapability(EquipmentCapability.Resets)), typeof(Zeramentos)) as Zeramentos;
        }

        public static StatusResetHandler Reset(TipoZeramento reset, ResetDescriptor desc, bool isBroadcast = false)
        {
            // The cast assumes Commit returns a StatusResetHandler. Any other non-null result
            // throws InvalidCastException.
            return (StatusResetHandler)reset.Commit(desc.Equip, isBroadcast);
        }

        public static StatusResetHandler Reset(Type type, ResetDescriptor desc, bool isBroadcast = false, int? targetIndex = null)
        {
            // Picks the first reset whose Type matches. For an indexed reset, a targetIndex given
            // by the caller must also match. A null targetIndex accepts the first matching reset,
            // whatever its index.
            var reset = desc.Resets == null ? null : desc.Resets.TiposDeZeramento.FirstOrDefault(x =>
                {
                    if (x.Type == type)
                    {
                        if ((x is ITipoZeramentoIndex) && targetIndex != null)
                        {
                            var index = (x as ITipoZeramentoIndex).Index;
                            return (index == targetIndex);
                        }
                        return true;
                    }
                    return false;
                });

            if (reset != null)
                return (StatusResetHandler)reset.Commit(desc.Equip, isBroadcast);
            // Both cases, no resets loaded and no matching reset, report UnknownError instead of
            // throwing.
            return new StatusResetHandler()
            {
                Status = STATUS_RESET.UnknownError
            };
        }

        public static StatusResetHandler Reset(Type type, Meter equip, bool isBroadcast = false, int? targetIndex = null)
        {
            // Every call builds a fresh descriptor, which creates a new meter and reloads the
            // reset XML.
            var desc = new ResetDescriptor(equip.EquipmentData);
            return Reset(type, desc, isBroadcast, targetIndex);
        }
    }

    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class ResetDescriptor
    {
        public ResetDescriptor(EquipmentData e)
        {
            EquipData = e;
            // The meter is created before the Resets check, so it exists even for equipment
            // without resets. In that case Resets stays null.
            Equip = ConnectionUtils.AsMeter(e, EquipData.Network as NetworkData, false);
            Equip.CreateRegisterDictionary();
            if (!String.IsNullOrEmpty(e.equipDef.GetCapability(EquipmentCapability.Resets)))
            {
                Resets = Zeramentos.GetForEquip(e.equipDef);
            }
        }
        internal EquipmentData EquipData;
        public Zeramentos Resets { get; set; }
        public Meter Equip { get; set; }
    }

    public class StatusResetHandler
    {
        public STATUS_RESET Status { get; set; }

        static public StatusResetHandler operator +(StatusResetHandler original, StatusResetHandler newStatus)
        {
            // Keeps whichever status has the larger enum value, and a tie returns newStatus.
            // Adding up results from several meters therefore ends with the largest status seen.
            if (original.Status <= newStatus.Status)
                return newStatus;
            return original;
        }

        static public implicit operator StatusResetHandler(STATUS_RESET newStatus)
        {
            return new StatusResetHandler()
            {
                Status = newStatus
            };
        }


    }
}
