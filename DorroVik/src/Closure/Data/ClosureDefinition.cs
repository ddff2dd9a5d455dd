/*
 * Describes which closure features a meter supports, loaded from the XML file at the meter's
 * SelfRead capability path. It also maps HandlerType to the handler class that talks to that meter
 * family. GetHandler passes the definition to the handler, which uses flags such as HasManual to
 * decide what it may do.
 */
using System;
using PnPAL.Register;
using DorroVik.Closure.IMS;
using DorroVik.Closure.BRAVAZO;
using DorroVik.Closure.IMST500;
using DorroVik.Core;
using DorroVik.DefEquipamentos;

namespace DorroVik.Closure.Data
{
    public class ClosureDefinition
    {
        public bool HasGeneral { get; set; }
        public bool HasMonthly { get; set; }
        public bool HasDay { get; set; }
        public bool HasTime { get; set; }
        public bool HasDisable { get; set; }
        public bool HasManual { get; set; }

        public HandlerTypes HandlerType { get; set; }

        public static ClosureDefinition ClosureDefinitionForEquip(Meter e)
        {
            // A meter without the SelfRead capability raises NotSupportedException. A null return
            // means the file did not deserialize to a ClosureDefinition.
            if (!e.HasCapability(EquipmentCapability.SelfRead))
                throw new System.NotSupportedException("Equipment does not support Closure");

            ClosureDefinition ret = Utils.LoadXMLFile.GetDeserializedXML(e.GetCapabilityFullPath(EquipmentCapability.SelfRead), typeof(ClosureDefinition)) as ClosureDefinition;
            if (ret != null)
                return ret;
            return null;
        }

        public IClosureHandler GetHandler()
        {
            IClosureHandler ret = null;

            switch (this.HandlerType)
            {
                case HandlerTypes.IMS:
                    ret = new Closure.IMS.ClosureIMS();
                    break;
                case HandlerTypes.BRAVAZO:
                    ret = new Closure.BRAVAZO.ClosureBRAVAZO();
                    break;
                case HandlerTypes.IMST500:
                    ret = new Closure.IMST500.ClosureIMST500();
                    break;
                default:
                    throw new System.NotSupportedException();
            }

            // Each handler receives this definition, so calls like PerformClosure can check its
            // flags. An unknown HandlerType throws before this point.
            ret.Definition = this;

            return ret;
        }

    }
}
