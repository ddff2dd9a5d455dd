/*
 * Describes an input slot as register names plus limits for its name text, and supplies its
 * configuration grid. Inputs take no output targets: linking or unlinking an output is accepted
 * but changes no register.
 */
using DorroVik.Core;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Windows.Controls;
using PnPAL.Register;

namespace DorroVik.Automation
{
    public class InputElement : Element
    {
        public string InputEdgeDetectionRegister { get; set; }
        public string InputShowModeRegister { get; set; }
        public string InputScaleFactorRegister { get; set; }
        public string InputNameRegister { get; set; }
        public int InputNameMaxCharacters { get; set; }
        public int InputNameCharactersPerRegister { get; set; }

        public InputElement() : base() { }
        /// <summary>
        /// Copies all six settings from the template, strings and integers alike; the index goes
        /// only to the base constructor.
        /// </summary>
        public InputElement(InputElement e, int i)
            : base(e, i)
        {
            this.InputEdgeDetectionRegister = e.InputEdgeDetectionRegister;
            this.InputNameMaxCharacters = e.InputNameMaxCharacters;
            this.InputNameRegister = e.InputNameRegister;
            this.InputScaleFactorRegister = e.InputScaleFactorRegister;
            this.InputShowModeRegister = e.InputShowModeRegister;
            this.InputNameCharactersPerRegister = e.InputNameCharactersPerRegister;
        }

        public override string LocalizableTitle
        {
            get
            {
                return "INPUT_ConfigEventNo";
            }
        }

        public override string LocalizableResetMessage
        {
            get
            {
                return "AUTOMACAO_DesejaZerarIndicadoresEvento";
            }
        }

        public override Element GetElementInstance(int i)
        {
            return new InputElement(this, i);
        }

        public override Grid GetElementConfigurationGrid(Core.Meter eq)
        {
            return new Configuration.InputConfigurationGrid(eq,this);
        }

        /// <summary>
        /// Empty: inputs have no target register, so assigning an output has no effect on the
        /// meter.
        /// </summary>
        public override void SetTargetToElement(Output o)
        {
        }

        /// <summary>
        /// Also a no-op, so removing an output never fails and changes nothing.
        /// </summary>
        public override void RemoveElementFromTarget(Output o)
        {
        }
    }
}
