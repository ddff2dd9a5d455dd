/*
 * Edits a meter's network settings in a BindIPParameters control. The settings are written with
 * one SetIPAddress function call rather than through register bindings. BuildControl stores the
 * meter, which CommitRegister and InvalidateTarget use later, so BuildControl must run first.
 */
using PnPAL;
using DorroVik.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamIPConfig : ParamControl
    {
        [XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }

        [XmlIgnore]
        private Core.Meter _equip;

        public override event EventHandler ParameterValueChanged;

        [XmlArrayItem("Binding")]
        public List<IPValuePair> Bindings { get; set; }
        /// <summary>
        /// The base list is not included, so only the binding registers are reported.
        /// </summary>
        public override List<string> EquipmentRegisters(Core.Meter e)
        {
            var ret = new List<string>();
            ret.AddRange(Bindings.Select(x => x.BindingRegister));
            return ret;
        }
        public override void BuildControl(Core.Meter e)
        {
            
            var control = new BindIPParameters( e, Bindings, UpdateSourceTrigger.Explicit);
            control.Height = 78;
            control.Width = 320;

            Control = control;
            _equip = e;
        }

        public override void CommitRegister()
        {
            // The control text is read as ';'-separated fields in this order: address, netmask,
            // gateway, factory flag, dhcp flag.
            var values = (Control as IBindableField).GetTextValue().Split(new char[]{';'});

            var address = new IPAddress(values[0]);
            var netmask = new IPAddress(values[1]);
            var gateway = new IPAddress(values[2]);

            // A flag that fails to parse becomes 0, which means false. Any nonzero integer means
            // true.
            int factory;
            int.TryParse(values[3], out factory);
            int dhcp;
            int.TryParse(values[4], out dhcp);

            _equip.RunFunction("SetIPAddress", address, netmask, gateway, factory != 0, dhcp != 0);
        }
        public override void InvalidateTarget()
        {
            Bindings.ForEach(x =>
                {
                    _equip.Registers[x.BindingRegister].Invalidate();
                    
                });
        }
        /// <summary>
        /// Refreshes only the address, netmask and gateway text boxes from their bound sources.
        /// </summary>
        public override void UpdateTarget()
        {
            
            var box = (Control as IPParameters);
            box.txtIPAddress.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateTarget();
            box.txtIPNetmask.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateTarget();
            box.txtIPGateway.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty).UpdateTarget();
        }
        public class IPValuePair
        {
            public LocalizedString LocalizedName { get; set; }
            public string BindingRegister { get; set; }

        }
    }
}
