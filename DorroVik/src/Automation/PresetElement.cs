/*
 * Describes a preset slot as three register names and supplies its configuration grid. Like
 * inputs, presets accept no output targets: both target methods are empty.
 */
using DorroVik.Core;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.Schema;
using PnPAL.Register;
using DorroVik.Automation.Configuration;

namespace DorroVik.Automation
{
    public class PresetElement : Element
    {
        public string PresetValueRegister { get; set; }
        public string PresetDelayRegister { get; set; }
        public string PresetResetRegister { get; set; }

        public PresetElement() : base() { }
        /// <summary>
        /// Copies the three register names from the template; the index goes only to the base
        /// constructor.
        /// </summary>
        public PresetElement(PresetElement e, int i)
            : base(e, i)
        {
            this.PresetDelayRegister = e.PresetDelayRegister;
            this.PresetResetRegister = e.PresetResetRegister;
            this.PresetValueRegister = e.PresetValueRegister;
        }
        public override string LocalizableTitle
        {
            get
            {
                return "PRESET_ConfigEventNo";
            }
        }
        public override string LocalizableResetMessage
        {
            get
            {
                return "AUTOMACAO_DesejaZerarIndicadoresPreset";
            }
        }
        public override Element GetElementInstance(int i)
        {
            return new PresetElement(this, i);
        }

        public override Grid GetElementConfigurationGrid(Core.Meter eq)
        {
            return new PresetConfigurationGrid(eq, this);
        }

        /// <summary>
        /// Presets have no target register, so linking an output changes nothing on the meter.
        /// </summary>
        public override void SetTargetToElement(Output o)
        {
        }

        /// <summary>
        /// Likewise a no-op, so removal cannot fail.
        /// </summary>
        public override void RemoveElementFromTarget(Output o)
        {
        }

    }
}
