using System;
using System.Linq;
using DorroVik.Controls;
using System.Windows.Controls;
using System.Windows;
using DorroVik.Core;
using System.Xml.Serialization;
using System.Windows.Data;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// Class responsible for managing the control thar allows setting the 
    /// initial and final triggers.
    /// </summary>
    public class ParamDateInterval : ParamControl
    {

        [XmlIgnore]
        public override Control Control
        {
            get;
            set;
        }

        public override event EventHandler ParameterValueChanged;

        /// <summary>
        /// Gets or sets the initial date converter object.
        /// </summary>
        public DateTimeConverterObject ConverterStart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the final date converter object.
        /// </summary>
        public DateTimeConverterObject ConverterStop
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the binding register containing
        /// the checked state of the controls.
        /// </summary>
        public string CheckedBinding
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if only final date must be shown.
        /// </summary>
        public bool OnlyEndDate
        {
            get;
            set;
        }

        public bool IsUTC { get; set; }

        /// <summary>
        /// Builds the control object.
        /// </summary>
        /// <param name="e"></param>
        public override void BuildControl(Meter e)
        {
            BindDateInterval dp;


            // ConverterStop is needed in both branches. ConverterStart is used only when
            // OnlyEndDate is false.
            if (OnlyEndDate)
                    dp = new BindDateInterval(e,
                        ConverterStop.Bindings.Select(x => e.Registers[x]).ToArray(), ConverterStop.ConverterType.AsConverter(),
                        System.Windows.Data.UpdateSourceTrigger.Explicit,
                        Utils.StringLocalizavel("HABILITAR_TriggerPorTensao"));
                else
                    dp = new BindDateInterval(e,
                        ConverterStart.Bindings.Select(x => e.Registers[x]).ToArray(), ConverterStart.ConverterType.AsConverter(),
                        ConverterStop.Bindings.Select(x => e.Registers[x]).ToArray(), ConverterStop.ConverterType.AsConverter(),
                        System.Windows.Data.UpdateSourceTrigger.Explicit,
                        Utils.StringLocalizavel("HABILITAR_TriggerPorData"));

            Control = dp;
            Control.IsEnabledChanged += Control_IsEnabledChanged;
        }

        private void Control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            BindDateInterval b = Control as BindDateInterval;

            // Acts only on becoming disabled. Re-enabling leaves the inner controls as
            // DisableControl left them.
            if ((bool)e.NewValue == false)
                b.DisableControl();
        }

        /// <summary>
        /// Left empty, so the interval's registers are not invalidated by this parameter.
        /// </summary>
        public override void InvalidateTarget()
        {
        }

        public override void UpdateTarget()
        {
            (Control as BindDateInterval).UpdateView();
        }

        public override void CommitRegister()
        {

            // DateStart is null when only the end date is shown, so only the stop binding is
            // always pushed.
            if ((Control as BindDateInterval).DateStart != null)
            {
                var bex0 = (Control as BindDateInterval).DateStart.bindExpression;
                bex0.UpdateSource();
                // Start is pushed before stop. A failure on stop throws after start has already
                // reached its source.
                if (bex0.Status == BindingStatus.UpdateSourceError)
                    throw new PnPAL.PnPALException();

            }

            var bex1 = (Control as BindDateInterval).DateStop.bindExpression;
            bex1.UpdateSource();
            if (bex1.Status == BindingStatus.UpdateSourceError)
                throw new PnPAL.PnPALException();

        }
    }

}
