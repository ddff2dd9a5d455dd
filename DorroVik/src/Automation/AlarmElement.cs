/*
 * Describes one alarm slot as register-name templates and links outputs to it by flipping each
 * output's bit in the slot's trigger-target register. The copy constructor clones a template for a
 * given index, which GetElementInstance uses to make per-slot instances, and the configuration
 * grid is built from the element and a meter.
 */
using DorroVik.Automation.Configuration;
using DorroVik.Core;
using PnPAL.Register;
using System.Windows.Controls;

namespace DorroVik.Automation
{
    public class AlarmElement : Element
    {
        /// <summary>
        /// Each string here is a register-name format template; the target template is filled with
        /// ElementIndex through string.Format before lookup, so it must hold whatever placeholder
        /// the register names need.
        /// </summary>
        public string AlarmEnabledRegister { get; set; }
        public string AlarmTriggerTarget { get; set; }
        public string AlarmTriggerMonitor { get; set; }
        public string AlarmTriggerPhases { get; set; }

        public string AlarmTriggerPreDelay { get; set; }
        public string AlarmTriggerPostDelay { get; set; }

        public string AlarmTriggerMinResetPoint { get; set; }
        public string AlarmTriggerMaxResetPoint { get; set; }

        public string AlarmTriggerMinAlarmPoint { get; set; }
        public string AlarmTriggerMaxAlarmPoint { get; set; }

        public AlarmElement() : base() { }
        /// <summary>
        /// Copies every template string unchanged; only the base constructor receives the index, so
        /// per-slot register names come from formatting later.
        /// </summary>
        public AlarmElement(AlarmElement e, int i)
            : base(e, i)
        {
            this.AlarmEnabledRegister = e.AlarmEnabledRegister;
            this.AlarmTriggerTarget = e.AlarmTriggerTarget;
            this.AlarmTriggerMonitor = e.AlarmTriggerMonitor;
            this.AlarmTriggerPhases = e.AlarmTriggerPhases;
            this.AlarmTriggerPreDelay = e.AlarmTriggerPreDelay;
            this.AlarmTriggerPostDelay = e.AlarmTriggerPostDelay;
            this.AlarmTriggerMinResetPoint = e.AlarmTriggerMinResetPoint;
            this.AlarmTriggerMaxResetPoint = e.AlarmTriggerMaxResetPoint;
            this.AlarmTriggerMinAlarmPoint = e.AlarmTriggerMinAlarmPoint;
            this.AlarmTriggerMaxAlarmPoint = e.AlarmTriggerMaxAlarmPoint;
        }

        public override Element GetElementInstance(int i)
        {
            return new AlarmElement(this, i);
        }

        public override Grid GetElementConfigurationGrid(Meter eq)
        {
            return new AlarmConfigurationGrid(eq, this);
        }

        public override string LocalizableTitle
        {
            get { return "ALARM_ConfigEventNo"; }
        }

        public override string LocalizableResetMessage
        {
            get { return "AUTOMACAO_DesejaZerarIndicadoresAlarme"; }
        }

        /// <summary>
        /// Adds the output to this alarm's targets by setting bit OutputBitAsTarget in the
        /// formatted register: with a value of 0b0001 and bit 2, 0b0001 | 0b0100 gives 0b0101. The
        /// register is invalidated first, then read and written back in one expression.
        /// </summary>
        public override void SetTargetToElement(Output o)
        {
            o._equipment.Registers[string.Format(AlarmTriggerTarget, this.ElementIndex)].Invalidate();
            o._equipment.Registers[string.Format(AlarmTriggerTarget, this.ElementIndex)].Value =
                o._equipment.Registers[string.Format(AlarmTriggerTarget, this.ElementIndex)].Value | (1 << o.OutputBitAsTarget);
        }

        /// <summary>
        /// Clears the same bit with AND NOT: 0b0101 &amp; ~0b0100 gives 0b0001; other bits, and a
        /// bit that is already clear, stay as they were.
        /// </summary>
        public override void RemoveElementFromTarget(Output o)
        {
            o._equipment.Registers[string.Format(AlarmTriggerTarget, this.ElementIndex)].Invalidate();
            o._equipment.Registers[string.Format(AlarmTriggerTarget, this.ElementIndex)].Value =
                o._equipment.Registers[string.Format(AlarmTriggerTarget, this.ElementIndex)].Value & ~(1 << o.OutputBitAsTarget);
        }
    }
}
