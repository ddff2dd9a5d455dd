/*
 * Describes a meter's event capabilities, loaded from its XML capability file: handler kind, event
 * limit, enable flag, relays and register blocks. It also picks the IEventHandler that reads and
 * writes events on the device. EventEquip loads the definition from the meter's Events capability
 * path. GetHandler maps HandlerType to a concrete handler and attaches this definition to it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using DorroVik.DefEquipamentos;
using DorroVik.Core;

namespace DorroVik.Eventos
{
    public class EventSerialization
    {
        public enum EventHandler
        {
            IMS,
            Renleto
        }

        public EventSerialization()
        {
        }

        #region Classes

        public class EventDefinitions
        {
            public EventHandler HandlerType { get; set; }
            public int MaxEventos {get; set; }

            public int ValorInvalido {get; set;}

            public bool Ativar {get;set;}

            public List<ReleType> Reles { get; set; }

            public List<Bloco> Blocos { get; set; }
            
            public IEventHandler GetHandler()
            {
                IEventHandler handler;
                // IMS maps to EventIMS and Renleto to EventBravazo.
                switch (HandlerType)
                {
                    case EventHandler.IMS:
                        handler = new EventIMS();
                        break;
                    case EventHandler.Renleto:
                        handler = new EventBravazo();
                        break;
                    default:
                        // Any other HandlerType value throws NotSupportedException instead of
                        // returning a handler.
                        throw new NotSupportedException();
                }

                // The handler is given this definition before it is returned, so callers receive
                // it ready to Read or Write.
                handler.Definition = this;
                return handler;
            }
            private EventDefinitions Evento
            {
                get;
                set;
            }

            public class Bloco
            {
                public string RegPrimeiro { get; set; }
                public string RegUltimo {get; set;}
                public int ValorRegPrimeiro{get;set;}
                public int ValorRegUltimo{get;set;}
                

            }

            #region FabricaDeEventDefinitions

            public static EventDefinitions EventEquip(Meter e)
            {

                // Yields null when the deserializer result is not an EventDefinitions. Both
                // branches below return that value unchanged, so callers must handle null.
                EventDefinitions ret = Utils.LoadXMLFile.GetDeserializedXML(e.GetCapabilityFullPath(EquipmentCapability.Events), typeof(EventDefinitions)) as EventDefinitions;

                if (ret != null)
                    return ret;

                
                return null;

            }

            #endregion
        }

        #endregion
    }
}
