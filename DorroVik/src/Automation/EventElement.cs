/*
 * Describes one scheduled event slot as register-name templates and links outputs to it by setting
 * or clearing each output's bit in the slot's targets register. Register names are built by
 * formatting EventTargetsRegister with ElementIndex, so each instance made by GetElementInstance
 * addresses its own register.
 */
using DorroVik.Automation.Configuration;
using DorroVik.Core;
using PnPAL.Register;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DorroVik.Automation
{
    public class EventElement : Element
    {
        public string EventEnabledRegister { get; set; }
        public string EventTargetsRegister { get; set; }
        public string EventDaysOfWeekRegister { get; set; }
        public string EventBeginRegister { get; set; }
        public string EventEndRegister { get; set; }

        public EventElement() : base() { }
        /// <summary>
        /// Copies the template strings as they are; the index goes only to the base constructor.
        /// </summary>
        public EventElement(EventElement e, int i)
            : base(e, i)
        {
            this.EventEnabledRegister = e.EventEnabledRegister;
            this.EventTargetsRegister = e.EventTargetsRegister;
            this.EventDaysOfWeekRegister = e.EventDaysOfWeekRegister;
            this.EventBeginRegister = e.EventBeginRegister;
            this.EventEndRegister = e.EventEndRegister;
        }

        public override Element GetElementInstance(int i)
        {
            return new EventElement(this, i);
        }

        public override Grid GetElementConfigurationGrid(Meter eq)
        {
            return new EventConfigurationGrid(eq, this);
        }

        public override string LocalizableTitle
        {
            get { return "EVENT_ConfigEventNo"; }
        }

        public override string LocalizableResetMessage
        {
            get { return ""; }

        }

        /// <summary>
        /// Invalidates the formatted targets register, then ORs in 1 &lt;&lt; OutputBitAsTarget;
        /// for bit 0 a value of 6 becomes 7, and a bit already set stays set.
        /// </summary>
        public override void SetTargetToElement(Output o)
        {
            o._equipment.Registers[string.Format(EventTargetsRegister, this.ElementIndex)].Invalidate();
            o._equipment.Registers[string.Format(EventTargetsRegister, this.ElementIndex)].Value =
                o._equipment.Registers[string.Format(EventTargetsRegister, this.ElementIndex)].Value | (1 << o.OutputBitAsTarget);
        }

        /// <summary>
        /// Reverse of SetTargetToElement: ANDs with the inverted bit mask, so 7 with bit 0 cleared
        /// gives 6.
        /// </summary>
        public override void RemoveElementFromTarget(Output o)
        {
            o._equipment.Registers[string.Format(EventTargetsRegister, this.ElementIndex)].Invalidate();
            o._equipment.Registers[string.Format(EventTargetsRegister, this.ElementIndex)].Value =
                o._equipment.Registers[string.Format(EventTargetsRegister, this.ElementIndex)].Value & ~(1 << o.OutputBitAsTarget);
        }
    }
}
