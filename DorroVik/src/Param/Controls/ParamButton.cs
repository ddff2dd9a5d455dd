/*
 * Builds a fixed-size button that pulses the bound register. Each click flips the register's
 * value, waits 100 ms, restores it unless JustInvert is true, and then raises
 * ParameterValueChanged.
 */
using PnPAL;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Param.Controls
{
    public class ParamButton : ParamControl
    {
        public string Content
        {
            get; set;
        }
        public bool? JustInvert
        {
            get; set;
        }
        [System.Xml.Serialization.XmlIgnore]
        public override System.Windows.Controls.Control Control { get; set; }


        public override void BuildControl(Meter e)
        {
            var reg = e.Registers[this.BindingName];
            Button b = new Button() { Height = 25, Width = 100, Content = Utils.StringLocalizavel(Content) };
            b.Click += (src, ev) => {
                // With value 0 and JustInvert unset, the register goes to 1 and back to 0 after
                // the pause. With JustInvert true it stays at 1. Any nonzero value takes the else
                // path.
                if (reg.Value == 0)
                {
                    reg.Value = 1;
                    // The sleep holds the click handler's thread for the length of the pulse.
                    System.Threading.Thread.Sleep(100);
                    if (!this.JustInvert.GetValueOrDefault())
                        reg.Value = 0;
                }
                else {
                    reg.Value = 0;
                    System.Threading.Thread.Sleep(100);
                    if (!this.JustInvert.GetValueOrDefault())
                        reg.Value = 1;
                }
                this.ParameterValueChanged?.Invoke(this, new EventArgs());
            };
            Control = b;
        }
        public override event EventHandler ParameterValueChanged;
    }
}
