/*
 * Builds a two-list selector over several registers, in which the user moves options between a
 * source list and a destination list. Each option is a localized name with an integer value. The
 * registers it reports for the meter are exactly the Bindings, without BindingName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DorroVik.Controls;
using DorroVik.Core;

namespace DorroVik.Param.Controls
{
    public class ParamDoubleListSelection : ParamControl
    {
        public class OptionValuePair
        {
            public LocalizedString LocalizedName { get; set; }
            public int Value
            {
                get; set;
            }
        }
        [XmlArrayItem("Binding")]
        public List<string> Bindings { get; set; }

        [XmlArrayItem("Option")]
        public List<OptionValuePair> Options
        {
            get; set;
        }

        public int? NullValue { get; set; }

        public bool? ShowReorder { get; set; }

        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        public override event EventHandler ParameterValueChanged;
        
        public override List<string> EquipmentRegisters(DorroVik.Core.Meter e)
        {
            List<string> retorno = new List<string>();

            retorno.AddRange(Bindings.Select((x) => x));
            return retorno;
        }
        public override void BuildControl(DorroVik.Core.Meter e)
        {
            // When unset, NullValue defaults to 0 and ShowReorder to false. The explicit trigger
            // means register updates wait for an explicit update call.
            var binder = new DorroVik.Controls.BindDoubleListSelection(Bindings.Select((o) => e.Registers[o]), System.Windows.Data.UpdateSourceTrigger.Explicit, Options.ToList<object>()) { Height = 250, DisplayMemberPath = "LocalizedName", NullValue = this.NullValue ?? 0, ShowReorder = this.ShowReorder ?? false };
            Control = binder;
            // Both lists get a width from the longest localized option name: 5 units per character
            // plus 30, so a 20-character name gives 130. An empty Options list makes Max throw.
            int width = (this.Options.Select(x => x.LocalizedName.Localized.Length).Max() * 5) + 30;
            (Control as DorroVik.Controls.DoubleListSelection).listDestination.Width = width;
            (Control as DorroVik.Controls.DoubleListSelection).listSource.Width = width;
        }
    }
}
