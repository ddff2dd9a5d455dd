/*
 * Edits a power factor that spans four registers: the main binding plus the maximum,
 * minimum-characteristic and maximum-characteristic bindings. EquipmentRegisters reports the three
 * extra names, and BuildControl looks up all four in the meter's register set. Commit,
 * invalidation and refresh then work through the control's two binding expressions for the minimum
 * and maximum power factor. Because those methods cast Control, BuildControl must have run before
 * any of them is called.
 */
using PnPAL.Register;
using DorroVik;
using DorroVik.Controls;
using DorroVik.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;

namespace DorroVik.Param.Controls
{
    public class ParamIMSPowerFactor : ParamControl
    {
        /// <summary>
        /// Control property of the
        /// <see cref="ParamControl"/> abstract class.
        /// </summary>
        [XmlIgnore]
        override public Control Control { get; set; }

        override public event EventHandler ParameterValueChanged;

        /// <summary>
        /// Accept Resistive factor as valid value.
        /// </summary>
        public bool AllowResistive { get; set; }

        /// <summary>
        /// Name of the maximum power factor binding.
        /// </summary>
        public string BindingNameMax { get; set; }

        /// <summary>
        /// Name of the minimum power factor characteristic binding.
        /// </summary>
        public string BindingCharacteristicMin { get; set; }

        /// <summary>
        /// Name of the maximum power factor characteristic binding.
        /// </summary>
        public string BindingCharacteristicMax { get; set; }

        /// <summary>
        /// Adds the three extra names to what the base returns, so the list covers every register
        /// BuildControl reads besides the main one.
        /// </summary>
        override public List<string> EquipmentRegisters(DorroVik.Core.Meter e)
        {
            List<string> bindings = base.EquipmentRegisters(e);
            bindings.Add(this.BindingCharacteristicMax);
            bindings.Add(this.BindingNameMax);
            bindings.Add(this.BindingCharacteristicMin);

            return bindings;
        }

        override public void BuildControl(DorroVik.Core.Meter e)
        {                       
            // Explicit trigger: nothing reaches the registers until CommitRegister pushes both
            // binding expressions.
            Control = new BindIMSPowerFactor(
                e.Registers[this.BindingName], 
                e.Registers[this.BindingNameMax],
                e.Registers[this.BindingCharacteristicMin],
                e.Registers[this.BindingCharacteristicMax],
                UpdateSourceTrigger.Explicit, 
                this.AllowResistive);
            Control.Width = 250;
            (Control as IMSPowerFactorControl).ValueChanged += ParamIMSPowerFactor_ValueChanged;
        }

        private void ParamIMSPowerFactor_ValueChanged(object sender, EventArgs e)
        {
            this.ParameterValueChanged?.Invoke(sender, e);
        }

        public override void InvalidateTarget()
        {
            // Each expression's parent binding is a MultiBinding whose child bindings have
            // RegisterBase sources, and every one of those sources is invalidated, for both
            // minimum and maximum.
            var bindMin = (Control as BindIMSPowerFactor).bindExpMinPF.ParentBindingBase;
            var bindMax = (Control as BindIMSPowerFactor).bindExpMaxPF.ParentBindingBase;
            foreach (Binding reg in (bindMin as MultiBinding).Bindings)
            {
                (reg.Source as RegisterBase).Invalidate();
            }
            foreach (Binding reg in (bindMax as MultiBinding).Bindings)
            {
                (reg.Source as RegisterBase).Invalidate();
            }
        }

        override public void CommitRegister()
        {
            var bindMin = (Control as BindIMSPowerFactor).bindExpMinPF;
            var bindMax = (Control as BindIMSPowerFactor).bindExpMaxPF;
            // Both expressions are pushed before either status is checked, so the maximum is still
            // written when the minimum failed. A failure in either one surfaces as a single
            // PnPALException.
            bindMin.UpdateSource();
            bindMax.UpdateSource();
            if (bindMin.Status == BindingStatus.UpdateSourceError || bindMax.Status == BindingStatus.UpdateSourceError)
            {
                throw new PnPAL.PnPALException();
            }
        }

        /// <summary>
        /// The refresh is delegated entirely to the control's UpdateView.
        /// </summary>
        override public void UpdateTarget()
        {
            (Control as BindIMSPowerFactor).UpdateView();
        }
    }
}
