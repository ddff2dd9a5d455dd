/*
 * Describes a consumption alarm as register names and links outputs to it by flipping each
 * output's bit in a single target register. Unlike the per-slot elements, the target register name
 * is used as it stands, not formatted with ElementIndex, so every instance addresses the same
 * register. It also narrows the monitorable quantities copied from a template to the first
 * quantity of each block.
 */
using DorroVik.Core;
using DorroVik.Instantanea;
using PnPAL.Register;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DorroVik.Automation.Configuration;

namespace DorroVik.Automation
{
    using Grandeza = DorroVik.Instantanea.Grandeza;

    public class ConsumptionAlarmElement : Element
    {
        public string ConsumptionAlarmIsEnabledRegister { get; set; }
        public string ConsumptionAlarmOutputTarget { get; set; }
        public string ConsumptionAlarmTriggerTarget { get; set; }
        public string ConsumptionAlarmMinValueRegister { get; set; }
        public string ConsumptionAlarmMaxValueRegister { get; set; }

        public ConsumptionAlarmElement() : base() { }
        public ConsumptionAlarmElement(ConsumptionAlarmElement e, int i)
            : base(e, i)
        {
            this.ConsumptionAlarmOutputTarget = e.ConsumptionAlarmOutputTarget;
            this.ConsumptionAlarmIsEnabledRegister = e.ConsumptionAlarmIsEnabledRegister;
            this.ConsumptionAlarmTriggerTarget = e.ConsumptionAlarmTriggerTarget;
            this.ConsumptionAlarmMinValueRegister = e.ConsumptionAlarmMinValueRegister;
            this.ConsumptionAlarmMaxValueRegister = e.ConsumptionAlarmMaxValueRegister;
        }

        /// <summary>
        /// Runs only when the source has monitorable quantities and this element is monitorable;
        /// otherwise the list is left untouched. Each source block becomes a new block with the
        /// same StartBinding and a one-item array holding a clone of its first Grandeza, so a block
        /// whose Grandeza array is empty makes First() throw.
        /// </summary>
        protected override void OrganizeMonitorableQuantities(Element e, int i)
        {
            if (e.MonitorableQuantities != null && IsMonitorable)
            {
               
                MonitorableQuantities = new List<Bloco>();
                foreach (Bloco b in e.MonitorableQuantities)
                {
                    MonitorableQuantities.Add(new Bloco() { StartBinding = b.StartBinding, Grandeza = new Grandeza[] { b.Grandeza.First().Clone() } });
                }
            }
        }

        public override string LocalizableTitle
        {
            get
            {
                return "ALARM_ConsumptionNo";
            }
        }

        public override string LocalizableResetMessage
        {
            get
            {
                return "AUTOMACAO_DesejaZerarIndicadoresAlarmeConsumo";
            }
        }

        public override Element GetElementInstance(int i)
        {
            return new ConsumptionAlarmElement(this, i);
        }

        public override Grid GetElementConfigurationGrid(Core.Meter eq)
        {
            return new ConsumptionAlarmConfigurationGrid(eq, this);
        }


        /// <summary>
        /// Sets bit OutputBitAsTarget in the shared output-target register after invalidating it;
        /// for output bit 3 a value of 0 becomes 8.
        /// </summary>
        public override void SetTargetToElement(Output o)
        {
            o._equipment.Registers[ConsumptionAlarmOutputTarget].Invalidate();
            o._equipment.Registers[ConsumptionAlarmOutputTarget].Value =
                o._equipment.Registers[ConsumptionAlarmOutputTarget].Value | (1 << o.OutputBitAsTarget);
        }

        /// <summary>
        /// Clears that bit and leaves the rest: 8 with bit 3 cleared gives 0.
        /// </summary>
        public override void RemoveElementFromTarget(Output o)
        {
            o._equipment.Registers[ConsumptionAlarmOutputTarget].Invalidate();
            o._equipment.Registers[ConsumptionAlarmOutputTarget].Value =
                o._equipment.Registers[ConsumptionAlarmOutputTarget].Value & ~(1 << o.OutputBitAsTarget);
        }
    }
}
