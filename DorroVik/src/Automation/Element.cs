/*
 * Defines the automation element base type. An element acts as a template whose GetElementInstance
 * produces per-index copies, with their register-name patterns filled in with the index. The copy
 * constructor carries the shared settings across and rebuilds the monitorable quantities so each
 * copy points at its own registers. Subclasses supply titles, the configuration grid for a meter,
 * and how to attach the element to or detach it from an output.
 */
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.StatusServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DorroVik.Automation
{
    using Grandeza = DorroVik.Instantanea.Grandeza;

    /// <summary>
    /// XmlInclude lets XmlSerializer store a template that is typed as Element as any of the listed
    /// subclasses.
    /// </summary>
    [XmlInclude(typeof(EventElement)), XmlInclude(typeof(AlarmElement)), XmlInclude(typeof(InputElement)), XmlInclude(typeof(PresetElement)), XmlInclude(typeof(ConsumptionAlarmElement))]
    public abstract class Element
    {
        public abstract String LocalizableTitle { get; }
        public abstract String LocalizableResetMessage { get; }

        public string ImagePath { get; set; }
        public Boolean IsSelectable { get; set; }
        [XmlIgnore]
        public int ElementIndex { get; set; }
        [XmlIgnore]
        public int ElementIndexLabel { get { return ElementIndex + 1; } }
        /// <summary>
        /// A format pattern rather than a resolved name. The reset handler fills it in with
        /// ElementIndex.
        /// </summary>
        public String AsynchronousReset { get; set; }
        public String ResetIcon { get; set; }
        public bool IsMonitorable { get; set; }
        public List<Bloco> MonitorableQuantities { get; set; }

        [XmlIgnore]
        public List<String> QuantityHeaders { get { return MonitorableQuantities.Select(x => x.Grandeza.First().LocalizedName).ToList(); } }

        /// <summary>
        /// Creates the element for index i. CategoryEditor calls it for each index from 0 to
        /// NumberOfElements - 1.
        /// </summary>
        public abstract Element GetElementInstance(int i);

        public abstract Grid GetElementConfigurationGrid(Meter eq);

        public abstract void SetTargetToElement(Output o);
        public abstract void RemoveElementFromTarget(Output o);

        public Element()
        {

        }

        public Element(Element e, int i)
        {
            this.ImagePath = e.ImagePath;
            this.IsSelectable = e.IsSelectable;
            this.ElementIndex = i;
            this.IsMonitorable = e.IsMonitorable;
            this.ResetIcon = e.ResetIcon;
            // Copied without formatting. The index is filled in later, when a reset is requested.
            this.AsynchronousReset = e.AsynchronousReset;

            // Runs after IsMonitorable is copied, because the rebuild checks that flag.
            OrganizeMonitorableQuantities(e, i);
        }

        protected virtual void OrganizeMonitorableQuantities(Element e, int i)
        {
            // If the template has no quantities or this element is not monitorable,
            // MonitorableQuantities stays null.
            if (e.MonitorableQuantities != null && this.IsMonitorable)
            {
                MonitorableQuantities = new List<Bloco>();

                foreach (Bloco monitorableQuantity in e.MonitorableQuantities)
                {
                    // Each block keeps its kind and its StartBinding is formatted with i, so a
                    // pattern "A{0}" with i = 4 gives "A4". Multiplier blocks also format Factor.
                    // Only the first Grandeza of each block is kept.
                    if (monitorableQuantity is BlocoMult)
                        MonitorableQuantities.Add(
                            new BlocoMult()
                            {
                                StartBinding = string.Format(monitorableQuantity.StartBinding, i),
                                Factor = string.Format((monitorableQuantity as BlocoMult).Factor, i),
                                Grandeza = new Grandeza[] { monitorableQuantity.Grandeza.First().Clone() }
                            }
                        );
                    else if (monitorableQuantity is BlocoTriState)
                    {
                        // For tri-state blocks, the cloned quantity's SecondBoolRegister pattern
                        // is also formatted with i. The cast assumes the quantity is a
                        // TriStateValue.
                        Grandeza[] g = new Grandeza[] { monitorableQuantity.Grandeza.First().Clone() };
                        (g[0] as TriStateValue).SecondBoolRegister = string.Format((g[0] as TriStateValue).SecondBoolRegister, i);

                        MonitorableQuantities.Add(
                            new BlocoTriState()
                            {
                                StartBinding = string.Format(monitorableQuantity.StartBinding, i),
                                Grandeza = g,
                            }
                        );
                    }
                    else
                        MonitorableQuantities.Add(
                            new Bloco()
                            {
                                StartBinding = string.Format(monitorableQuantity.StartBinding, i),
                                Grandeza = new Grandeza[] { monitorableQuantity.Grandeza.First().Clone() }
                            }
                        );
                }
            }
        }
    }

    /// <summary>
    /// Relay elements can be instanced per index and have titles, but they cannot be configured or
    /// assigned to outputs: those members throw NotSupportedException.
    /// </summary>
    public class RelayElement : Element
    {

        public RelayElement() { }

        public RelayElement(RelayElement e, int i)
            : base(e, i)
        {
        }

        public override string LocalizableTitle { get { return "INFO_Acionamentos"; } }
        public override string LocalizableResetMessage { get { return ""; } }

        public override Element GetElementInstance(int i)
        {
            return new RelayElement(this, i);
        }

        public override Grid GetElementConfigurationGrid(Meter eq)
        {
            throw new NotSupportedException();
        }

        public override void SetTargetToElement(Output o)
        {
            throw new NotSupportedException();
        }

        public override void RemoveElementFromTarget(Output o)
        {
            throw new NotSupportedException();
        }
    }
}
